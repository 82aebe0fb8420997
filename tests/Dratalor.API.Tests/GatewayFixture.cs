/*
 * Starts one gateway on a loopback port chosen by the operating system and stops it on Dispose.
 * GatewayTests receives it through xUnit's IClassFixture, so all of its tests share one gateway,
 * along with its in-memory tokens, orders and payments. Helper builds an APIHelper whose every URL
 * hangs off BaseUri, with the simple-post path, method and secret chosen per call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using DratalorGateway;

namespace Dratalor.API.Tests
{
    /// <summary>
    /// Starts the gateway stand-in on a free loopback port, and builds helpers as a caller would.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        public GatewayFixture()
        {
            // Binding port 0 makes the operating system pick a free port. The probe is stopped at
            // once so the gateway's HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // BaseUri ends in '/', as HttpListener prefixes must. This also makes new Uri(BaseUri,
            // "request_token") append that segment instead of replacing the last one.
            BaseUri = new Uri("http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
            probe.Stop();
            // The key and secret here must match those Helper signs with. A different
            // consumerSecret makes the signature check answer 401.
            Gateway = new Gateway(BaseUri.AbsoluteUri, "test-key", "test-secret");
            Gateway.Start();
        }

        public Uri BaseUri { get; private set; }

        public Gateway Gateway { get; private set; }

        /// <summary>
        /// The simple posts and order URLs go to PostFutureTransactionBaseUri, so each job names
        /// its own path.
        /// </summary>
        public APIHelper<APIParametersBuilder> Helper(string simplePostPath, EHttpMethod simplePostMethod = EHttpMethod.POST, string consumerSecret = "test-secret")
        {
            // For example, simplePostPath "api/UserInfo" gives a base of BaseUri plus
            // api/UserInfo, which is the path the gateway dispatches on. Only the two token legs
            // and post_transaction keep fixed paths.
            return new APIHelper<APIParametersBuilder>(new APIParametersBuilder()
                .OAuthVersion(EOAuthVersion.V1_0)
                .ConsumerKey("test-key")
                .ConsumerSecret(consumerSecret)
                .SignatureMethod(ESignatureMethod.HMACSHA1)
                .RequestTokenHttpMethod(EHttpMethod.POST)
                .AccessTokenHttpMethod(EHttpMethod.POST)
                .PostTransactionHttpMethod(EHttpMethod.GET)
                .PostFutureTransactionHttpMethod(simplePostMethod)
                .OAuthCallBackUri(new Uri(BaseUri, "merchant/oauth_callback"))
                .RequestTokenBaseUri(new Uri(BaseUri, "request_token"))
                .AccessTokenBaseUri(new Uri(BaseUri, "access_token"))
                .PostTransactionBaseUri(new Uri(BaseUri, "post_transaction"))
                .PostFutureTransactionBaseUri(new Uri(BaseUri, simplePostPath))
                .DrataLorCallBackUri(new Uri(BaseUri, "merchant/dratalor_callback")));
        }

        /// <summary>
        /// Closing the listener makes GetContext throw in the gateway's serving thread, which ends
        /// its loop.
        /// </summary>
        public void Dispose()
        {
            Gateway.Stop();
        }
    }
}
