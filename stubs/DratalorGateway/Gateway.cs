// A stand-in for the Dratalor gateway, which can't be had here: it checks each request's OAuth
// signature with the library's own classes and answers from what it keeps in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Dratalor.API;

namespace DratalorGateway
{
    public class Gateway
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string consumerKey;
        private readonly string consumerSecret;
        private readonly object sync = new object();
        private readonly Dictionary<string, string> requestTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<Guid, DratalorDirectOrderInfo> orders = new Dictionary<Guid, DratalorDirectOrderInfo>();
        private readonly Dictionary<string, DratalorUserInfo> users = new Dictionary<string, DratalorUserInfo>();
        private readonly List<DratalorPaymentRequestInfo> paymentRequests = new List<DratalorPaymentRequestInfo>();
        private readonly HashSet<long> authorizedPaymentRequests = new HashSet<long>();
        private readonly List<DratalorInsurancePaymentItem> insurancePayments = new List<DratalorInsurancePaymentItem>();

        public Gateway(string prefix, string consumerKey, string consumerSecret)
        {
            listener.Prefixes.Add(prefix);
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// The stand-in never takes a payment: only this call marks a payment request authorized.
        /// </summary>
        public void AuthorizePaymentRequest(long paymentRequestId)
        {
            lock (sync)
            {
                authorizedPaymentRequests.Add(paymentRequestId);
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                HttpStatusCode status = HttpStatusCode.OK;
                string body;
                try
                {
                    lock (sync)
                    {
                        body = Answer(context.Request);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    status = HttpStatusCode.Unauthorized;
                    body = ex.Message;
                }
                catch (Exception ex)
                {
                    status = HttpStatusCode.BadRequest;
                    body = ex.Message;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            var query = new NameValueCollection();
            string rawQuery = request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : string.Empty;
            foreach (string pair in rawQuery.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new char[] { '=' }, 2);
                query.Add(Rfc3986.Decode(nameValue[0]), nameValue.Length > 1 ? Rfc3986.Decode(nameValue[1]) : string.Empty);
            }

            string path = request.Url.AbsolutePath;
            string token = query["oauth_token"];
            string tokenSecret = null;
            if (query["oauth_consumer_key"] != consumerKey)
            {
                throw new UnauthorizedAccessException("unknown consumer key");
            }
            // The request token stays in requestTokens after it is exchanged, so it can be
            // exchanged again. An OAuth 1.0 provider refuses temporary credentials that have
            // already been used.
            if ((path == "/access_token" && !requestTokens.TryGetValue(token ?? string.Empty, out tokenSecret))
                || (path == "/post_transaction" && !accessTokens.TryGetValue(token ?? string.Empty, out tokenSecret)))
            {
                throw new UnauthorizedAccessException("unknown token");
            }
            string signatureBase = SignatureBase.Create(request.HttpMethod, request.Url, new OAuthParameters() { AdditionalParameters = query });
            if (!new HmacSha1SigningProvider().CheckSignature(signatureBase, query["oauth_signature"] ?? string.Empty, consumerSecret, tokenSecret))
            {
                throw new UnauthorizedAccessException("invalid signature");
            }

            string data = query["dratalor_request_data"];
            switch (path)
            {
                case "/request_token":
                    return IssueToken(requestTokens);
                case "/access_token":
                    // Only the verifier's presence is checked, not its value or which request
                    // token it belongs to. An OAuth 1.0 provider rejects a verifier other than the
                    // one it issued for that token.
                    if (string.IsNullOrEmpty(query["oauth_verifier"]))
                    {
                        throw new UnauthorizedAccessException("oauth_verifier is required");
                    }
                    return IssueToken(accessTokens);
                case "/post_transaction":
                    if (query["dratalor_order_xml_data"] != null)
                    {
                        Order order = Order.DeSerializeFromXML(query["dratalor_order_xml_data"], true);
                        return RecordOrder(new DratalorDirectOrderInfo() { Amount = order.Amount, Description = order.Description, Type = order.Type, PaymentMethod = order.PaymentMethod, Reference = order.Reference }).ToString();
                    }
                    return RecordOrder(new DratalorDirectOrderInfo()
                    {
                        Amount = query["dratalor_transaction_amount"],
                        Description = query["dratalor_transaction_description"],
                        Type = query["dratalor_transaction_type"],
                        PaymentMethod = query["dratalor_transaction_payment_method"],
                        Reference = query["dratalor_merchant_reference"]
                    }).ToString();
                case "/api/DirectOrderUrl":
                    return RecordOrder(DratalorDirectOrderInfo.DeSerializeFromXML(data, true)).ToString();
                case "/api/InsuranceOrderUrl":
                    DratalorDirectOrderInfo insuredOrder = DratalorDirectOrderInfo.DeSerializeFromXML(data, true);
                    Guid trackingGuid = RecordOrder(insuredOrder);
                    insurancePayments.Add(new DratalorInsurancePaymentItem()
                    {
                        MerchantTransactionKey = insurancePayments.Count + 1,
                        Amount = decimal.Parse(insuredOrder.Amount, CultureInfo.InvariantCulture),
                        Description = insuredOrder.Description,
                        Reference = insuredOrder.Reference,
                        PaymentMethod = insuredOrder.PaymentMethod,
                        TransactionState = "PENDING",
                        TrackingGuid = trackingGuid,
                        DateCreated = DateTime.Now,
                        DratalorInsuranceOrderInfo = DratalorInsuranceOrderInfo.DeSerializeFromXML(query["dratalor_insurance_xml_data"], true)
                    });
                    return trackingGuid.ToString();
            }
            return "dratalor_response_data=" + AnswerSimplePost(path, data);
        }

        private string AnswerSimplePost(string path, string data)
        {
            switch (path)
            {
                case "/api/DirectOrderInfo":
                    return RecordOrder(DratalorDirectOrderInfo.DeSerializeFromXML(data, true)).ToString();
                case "/api/VerifyDirectOrderInfo":
                    Guid trackingGuid;
                    return Guid.TryParse(data, out trackingGuid) && orders.ContainsKey(trackingGuid) ? "PENDING" : "INVALID";
                case "/api/VerifyOrderByMerchantRef":
                    return orders.Values.Any(order => order.Reference == data) ? "PENDING" : "INVALID";
                case "/api/UserInfo":
                    DratalorUserInfo user = DratalorUserInfo.DeSerializeFromXML(data, true);
                    string email = user.Email ?? string.Empty;
                    if (!users.ContainsKey(email))
                    {
                        users[email] = user;
                    }
                    return DratalorUserInfo.SerializeAsXML(users[email], true);
                case "/api/PaymentRequestInfo":
                    paymentRequests.Add(DratalorPaymentRequestInfo.DeSerializeFromXML(data, true));
                    return paymentRequests.Count.ToString(CultureInfo.InvariantCulture);
                case "/api/AuthorizedPayments":
                    var authorized = new DratalorPaymentRequestQueryList()
                    {
                        Items = paymentRequests.Where((paymentRequest, index) => authorizedPaymentRequests.Contains(index + 1))
                            .SelectMany(paymentRequest => paymentRequest.Recepients ?? new List<DratalorPaymentRequestRecepientDetailsInfo>()).ToList()
                    };
                    return DratalorPaymentRequestQueryList.SerializeAsXML(authorized, true);
                case "/api/InsurancePayments":
                    int lastQueryKey = int.Parse(data, CultureInfo.InvariantCulture);
                    var keys = new DratalorInsurancePaymentsQueryList()
                    {
                        InsurancePaymentItems = insurancePayments.Select(item => item.MerchantTransactionKey).Where(key => key > lastQueryKey).ToList()
                    };
                    return DratalorInsurancePaymentsQueryList.SerializeAsXML(keys, true);
                case "/api/InsurancePaymentItem":
                    int queryKey = int.Parse(data, CultureInfo.InvariantCulture);
                    DratalorInsurancePaymentItem found = insurancePayments.FirstOrDefault(item => item.MerchantTransactionKey == queryKey);
                    return found == null ? string.Empty : DratalorInsurancePaymentItem.SerializeAsXML(found, true);
                case "/api/LogIncomingSms":
                    Console.WriteLine("incoming SMS: " + data);
                    return data;
            }
            throw new InvalidOperationException("unknown path " + path);
        }

        private Guid RecordOrder(DratalorDirectOrderInfo order)
        {
            Guid trackingGuid = Guid.NewGuid();
            orders[trackingGuid] = order;
            return trackingGuid;
        }

        private static string IssueToken(Dictionary<string, string> tokens)
        {
            string token = Guid.NewGuid().ToString("N");
            string secret = Guid.NewGuid().ToString("N");
            tokens[token] = secret;
            return "oauth_token=" + token + "&oauth_token_secret=" + secret;
        }
    }
}
