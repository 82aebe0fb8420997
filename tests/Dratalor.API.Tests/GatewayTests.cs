/*
 * Each test builds a helper for one path, calls it against the shared gateway and checks the
 * answer. Some tests also open a returned URL with WebClient so the gateway records the order it
 * carries. The gateway looks up a token secret only for access_token and post_transaction, so
 * simple posts need no token flow. Because the gateway is shared, each test uses its own merchant
 * references. The single-item checks rely on no other test adding payment requests or insurance
 * payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Dratalor.API.Tests
{
    public class GatewayTests : IClassFixture<GatewayFixture>
    {
        private readonly GatewayFixture gateway;

        public GatewayTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// The gateway's tokens and secrets are 32 hex digits from Guid.ToString("N"), so none
        /// holds an '=' that would cut the value short.
        /// </summary>
        private static Dictionary<string, string> Pairs(string[] response)
        {
            return response.Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        /// <summary>
        /// The gateway's post_transaction and order-URL paths answer a bare tracking Guid. A 400 or
        /// 401 answer makes WebClient throw WebException.
        /// </summary>
        private static Guid Open(string url)
        {
            return Guid.Parse(new WebClient().DownloadString(url));
        }

        /// <summary>
        /// The gateway accepts any non-empty verifier, so a fixed one will do.
        /// </summary>
        private string[] AccessToken(APIHelper<APIParametersBuilder> helper)
        {
            Dictionary<string, string> requestToken = Pairs(helper.GetRequestToken());
            return helper.GetAccessToken(requestToken["oauth_token"], requestToken["oauth_token_secret"], "verifier-from-user");
        }

        [Fact]
        public void RequestTokenThenAccessToken()
        {
            Dictionary<string, string> accessToken = Pairs(AccessToken(gateway.Helper("api/DirectOrderInfo")));

            // Guid.ToString("N") gives 32 hex digits without hyphens.
            Assert.Equal(32, accessToken["oauth_token"].Length);
            Assert.Equal(32, accessToken["oauth_token_secret"].Length);
        }

        [Fact]
        public void TransactionUrlsFromFieldsAndFromAnOrderAreAccepted()
        {
            // With VerifyOrderByMerchantRef as its simple-post path, this helper can both build
            // transaction URLs and check by reference the orders they record.
            var helper = gateway.Helper("api/VerifyOrderByMerchantRef");
            Dictionary<string, string> accessToken = Pairs(AccessToken(helper));
            // The '&' is escaped by XmlSerializer and then percent-encoded, so it cannot split the
            // query the gateway parses.
            var order = new Order() { Amount = "12.50", Description = "Two books", Reference = "order-xml", LineItems = new List<LineItem>() { new LineItem() { Description = "Book & pen", Amount = "12.50" } } };

            Open(helper.BuildPostTransactionIdUri(accessToken["oauth_token"], accessToken["oauth_token_secret"], "CARD", "9.99", "One book: ~50% off", "SALE", "order-fields").AbsoluteUri);
            Open(helper.BuildPostTransactionIdUri(accessToken["oauth_token"], accessToken["oauth_token_secret"], order).AbsoluteUri);

            // The gateway answers dratalor_response_data=PENDING. The helper is expected to hand
            // this back as transaction_state=PENDING.
            Assert.Equal("transaction_state=PENDING", helper.PostGetVerifyOrderByMerchantRef("order-fields"));
            Assert.Equal("transaction_state=PENDING", helper.PostGetVerifyOrderByMerchantRef("order-xml"));
            order.LineItems.Clear();
            // With no line items, the Order overload is expected to throw.
            Assert.Throws<InvalidOperationException>(() => helper.BuildPostTransactionIdUri(accessToken["oauth_token"], accessToken["oauth_token_secret"], order));
        }

        [Fact]
        public void DirectOrderInfoIsPendingByGuidAndByMerchantReference()
        {
            string trackingId = gateway.Helper("api/DirectOrderInfo").PostGetDratalorDirectOrderInfo(
                new DratalorDirectOrderInfo() { Amount = "30.00", Description = "Ticket", Type = "SALE", PaymentMethod = "CARD", Reference = "direct-1" });

            Assert.StartsWith("ticket_transaction_tracking_id=", trackingId);
            var byGuid = gateway.Helper("api/VerifyDirectOrderInfo");
            // The gateway answers PENDING for any Guid it has recorded and INVALID for any other
            // text.
            Assert.Equal("transaction_state=PENDING", byGuid.PostGetVerifyDratalorDirectOrderInfo(trackingId.Split('=')[1]));
            Assert.Equal("transaction_state=INVALID", byGuid.PostGetVerifyDratalorDirectOrderInfo(Guid.NewGuid().ToString()));
            var byReference = gateway.Helper("api/VerifyOrderByMerchantRef");
            // Lookup by reference matches an order recorded by any test, which is why references
            // stay unique per test.
            Assert.Equal("transaction_state=PENDING", byReference.PostGetVerifyOrderByMerchantRef("direct-1"));
            Assert.Equal("transaction_state=INVALID", byReference.PostGetVerifyOrderByMerchantRef("direct-unknown"));
        }

        [Fact]
        public void UserInfoIsRegisteredAndReturned()
        {
            var helper = gateway.Helper("api/UserInfo");
            helper.PostGetDratalorUserInfo(new DratalorUserInfo() { FirstName = "Zoë", Email = "zoe@example.com" });

            // The gateway keeps the first user posted under an email and returns that one. "Zoë"
            // also checks that non-ASCII text survives both ways.
            DratalorUserInfo user = helper.PostGetDratalorUserInfo(new DratalorUserInfo() { FirstName = "Other", Email = "zoe@example.com" });

            Assert.Equal("Zoë", user.FirstName);
        }

        [Fact]
        public void AuthorizedPaymentsListOnlyAuthorizedRequests()
        {
            var recipient = new DratalorPaymentRequestRecepientDetailsInfo() { Name = "Bo", Email = "bo@example.com", Amount = "5.00" };
            // The id is the request's 1-based position in the gateway's list.
            long id = gateway.Helper("api/PaymentRequestInfo").PostGetDratalorPaymentRequestInfo(
                new DratalorPaymentRequestInfo() { Amount = "5.00", Reference = "split-1", Recepients = new List<DratalorPaymentRequestRecepientDetailsInfo>() { recipient } });
            var authorizedPayments = gateway.Helper("api/AuthorizedPayments");
            // The gateway ignores the posted query list for this path.
            var query = new DratalorPaymentRequestQueryList() { Items = new List<DratalorPaymentRequestRecepientDetailsInfo>() };

            Assert.Empty(authorizedPayments.PostQueryDratalorAuthorizedPaymentsList(query).Items);
            gateway.Gateway.AuthorizePaymentRequest(id);
            // Single holds because only this request, with its one recipient, is authorized.
            Assert.Equal("bo@example.com", authorizedPayments.PostQueryDratalorAuthorizedPaymentsList(query).Items.Single().Email);
        }

        [Fact]
        public void InsuranceOrderUrlThenPaymentsListAndItem()
        {
            var order = new DratalorDirectOrderInfo() { Amount = "120.00", Description = "Car cover", PaymentMethod = "CARD", Reference = "policy-1" };
            var insurance = new DratalorInsuranceOrderInfo() { Registration = "AB12 CDE", Options = new List<InsuranceItem>() { new InsuranceItem() { Name = "Breakdown", Amount = "20.00" } } };

            // Opening the returned URL reaches /api/InsuranceOrderUrl, where the gateway records
            // the order and an insurance payment and answers the tracking Guid.
            Guid trackingGuid = Open(gateway.Helper("api/InsuranceOrderUrl", EHttpMethod.GET).PostGetDratalorInsuranceOrderUrl(order, insurance));
            // Keys count up from 1, so asking for keys after 0 lists them all.
            int key = gateway.Helper("api/InsurancePayments").PostQueryInsurancePaymentsList(0).InsurancePaymentItems.Single();
            DratalorInsurancePaymentItem item = gateway.Helper("api/InsurancePaymentItem").PostQueryInsurancePaymentItem(key);

            Assert.Equal(trackingGuid, item.TrackingGuid);
            Assert.Equal(120.00m, item.Amount);
            Assert.Equal("Breakdown", item.DratalorInsuranceOrderInfo.Options.Single().Name);
            // An unknown key gets an empty answer. The helper is expected to turn it into an item
            // whose TrackingGuid is Guid.Empty.
            Assert.Equal(Guid.Empty, gateway.Helper("api/InsurancePaymentItem").PostQueryInsurancePaymentItem(key + 1000).TrackingGuid);
        }

        [Fact]
        public void DirectOrderUrlIsAccepted()
        {
            string url = gateway.Helper("api/DirectOrderUrl", EHttpMethod.GET).PostGetDratalorDirectOrderUrl(
                new DratalorDirectOrderInfo() { Amount = "8.00", Description = "Lunch", Reference = "direct-url-1" });

            // This reaches /api/DirectOrderUrl, which records the order.
            Open(url);
            Assert.Equal("transaction_state=PENDING", gateway.Helper("api/VerifyOrderByMerchantRef").PostGetVerifyOrderByMerchantRef("direct-url-1"));
        }

        [Fact]
        public void IncomingSmsIsLogged()
        {
            Assert.True(gateway.Helper("api/LogIncomingSms").PostGetLogIncomingSms("PAY 42 to shop+co"));
        }

        [Fact]
        public void WrongConsumerSecretReachesTheCallerWithTheGatewaysReason()
        {
            // The signature, made with the wrong secret, does not match, so the gateway answers
            // 401 with the body "invalid signature". Assert.Throws demands exactly Exception, not
            // a subclass such as WebException.
            var exception = Assert.Throws<Exception>(() => gateway.Helper("api/LogIncomingSms", EHttpMethod.POST, "wrong-secret").PostGetLogIncomingSms("hello"));

            Assert.EndsWith("invalid signature", exception.Message);
        }
    }
}
