// The caller's part of Dratalor.API, against the gateway whose base URL is the first argument.
using System;
using System.Collections.Generic;
using System.Linq;
using Dratalor.API;

namespace DratalorExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseUri = new Uri(args.Length > 0 ? args[0] : "http://localhost:8088/");

            // The simple posts and the order URLs all go to PostFutureTransactionBaseUri, so each
            // gets a helper of its own.
            APIHelper<APIParametersBuilder> Helper(string path, EHttpMethod method)
            {
                return new APIHelper<APIParametersBuilder>(new APIParametersBuilder()
                    .OAuthVersion(EOAuthVersion.V1_0)
                    .ConsumerKey("example-key")
                    .ConsumerSecret("example-secret")
                    .SignatureMethod(ESignatureMethod.HMACSHA1)
                    .RequestTokenHttpMethod(EHttpMethod.POST)
                    .AccessTokenHttpMethod(EHttpMethod.POST)
                    .PostTransactionHttpMethod(EHttpMethod.GET)
                    .PostFutureTransactionHttpMethod(method)
                    .OAuthCallBackUri(new Uri(baseUri, "merchant/oauth_callback"))
                    .RequestTokenBaseUri(new Uri(baseUri, "request_token"))
                    .AccessTokenBaseUri(new Uri(baseUri, "access_token"))
                    .PostTransactionBaseUri(new Uri(baseUri, "post_transaction"))
                    .PostFutureTransactionBaseUri(new Uri(baseUri, path))
                    .DrataLorCallBackUri(new Uri(baseUri, "merchant/dratalor_callback")));
            }

            // The token legs answer name=value pairs, split on '&' by APIHelper.
            Dictionary<string, string> Pairs(string[] response)
            {
                return response.Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
            }

            var helper = Helper("api/DirectOrderInfo", EHttpMethod.POST);
            var requestToken = Pairs(helper.GetRequestToken());
            Console.WriteLine("request token: " + requestToken["oauth_token"]);

            // The verifier comes back to the OAuth callback once the user has approved at the gateway.
            var accessToken = Pairs(helper.GetAccessToken(requestToken["oauth_token"], requestToken["oauth_token_secret"], "user-approved"));
            Console.WriteLine("access token: " + accessToken["oauth_token"]);

            Console.WriteLine("transaction URL: " + helper.BuildPostTransactionIdUri(accessToken["oauth_token"], accessToken["oauth_token_secret"],
                "CARD", "25.00", "Concert ticket", "SALE", "example-order-1").AbsoluteUri);

            var order = new DratalorDirectOrderInfo() { Amount = "25.00", Description = "Concert ticket", Type = "SALE", PaymentMethod = "CARD", Reference = "example-order-1" };
            string trackingId = helper.PostGetDratalorDirectOrderInfo(order);
            Console.WriteLine(trackingId);
            Console.WriteLine(Helper("api/VerifyDirectOrderInfo", EHttpMethod.POST).PostGetVerifyDratalorDirectOrderInfo(trackingId.Split('=')[1]));

            Console.WriteLine("direct order URL: " + Helper("api/DirectOrderUrl", EHttpMethod.GET).PostGetDratalorDirectOrderUrl(order));
        }
    }
}
