/*
 * Builds OAuth-style signed request URLs and, for some operations, sends them and reads the reply.
 * Each builder fills an OAuthParameters with the consumer key, a per-call nonce and Unix
 * timestamp, the configured method and version, plus any token or extra parameters.
 * SignatureBase.Create and HmacSha1SigningProvider then sign them with the consumer secret and an
 * optional token secret, and the result becomes the query of the operation's base URI. Tokens flow
 * from GetRequestToken to GetAccessToken to BuildPostTransactionIdUri. Simple posts go through
 * SimplePostGetDratalorData and MakeUrlRequest, while the order-URL methods return the URL unsent.
 * The only shared state is the parameter set captured at construction.
 */
using System;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections.Specialized;

namespace Dratalor.API
{
    /// <summary>
    /// T only has to supply the parameter set; the builder itself is not kept after the constructor
    /// runs.
    /// </summary>
    public class APIHelper<T> where T:IBuilder
    {
        /// <summary>
        /// Fixed after construction; every call reads its endpoint, HTTP method and consumer
        /// credentials from here, so one helper always talks to one configured set of endpoints.
        /// </summary>
        private APIParameters apiParameters;

        public APIHelper(T builder)
        {
            // BuildAPIParameters throws InvalidOperationException when a required setting is
            // missing, so that failure surfaces here rather than on the first request.
            apiParameters = builder.BuildAPIParameters();
        }

        /// <summary>
        /// Builds a signed request token url containing the HTTP GET/POST parameters:
        /// consumer_key
        /// signature_method
        /// signature
        /// timestamp
        /// nonce
        /// version
        /// callback
        /// </summary>
        private Uri BuildRequestTokenUri()
        {
            // One timestamp from the local clock feeds both the nonce provider and
            // oauth_timestamp; invariant formatting keeps its digits culture-independent, so the
            // signed text matches what is sent.
            int timestamp = UnixTime.ToUnixTime(DateTime.Now);
            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;
            // Only this builder and PostGetDratalorOrderUrl send an OAuth callback; here the
            // escaped AbsoluteUri form is used.
            oauthParams.Callback = apiParameters.OAuthCallBackUri.AbsoluteUri;
            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            // Signed with a null token secret because no token exists yet. Signing must follow
            // every other assignment, since SignatureBase.Create reads the whole parameter set,
            // and must come before the query is built so the query carries the signature.
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(apiParameters.RequestTokenHttpMethod, apiParameters.RequestTokenBaseUri, oauthParams), apiParameters.ConsumerSecret, null);
            // Setting Query replaces any query already on the base URI; the signature base uses
            // only scheme, authority and path, so such a query would not have been signed either.
            UriBuilder uriBuilder = new UriBuilder(apiParameters.RequestTokenBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Second token step: adds the request token and verifier, omits the callback, and signs
        /// with the request token secret, which is not itself placed in the parameters that are
        /// sent.
        /// </summary>
        private Uri BuildAccessTokenUri(string requestToken, string requestTokenSecret, string verifier)
        {
            int timestamp = UnixTime.ToUnixTime(DateTime.Now);
            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;
            oauthParams.Token = requestToken;
            oauthParams.Verifier = verifier;
            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(apiParameters.AccessTokenHttpMethod, apiParameters.AccessTokenBaseUri, oauthParams), apiParameters.ConsumerSecret, requestTokenSecret);
            UriBuilder uriBuilder = new UriBuilder(apiParameters.AccessTokenBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Third step: signs a transaction with the access token and its secret, sending the six
        /// transaction fields as dratalor_* query parameters. The callback here comes from
        /// DrataLorCallBackUri and travels as dratalor_callback_uri, not as an OAuth callback.
        /// </summary>
        public Uri BuildPostTransactionIdUri(string accessToken, string accessTokenSecret,
            string transactionPaymentMethod, string transactionAmount,
            string transactionDescription, string transactionType,
            string merchantReference)
        {
            int timestamp = UnixTime.ToUnixTime(DateTime.Now);
            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;
            oauthParams.Token = accessToken;
            // Only a staging holder: each value is copied straight into the collection below, and
            // that collection is what gets signed and sent.
            DrataLorParameters dratalorParams = new DrataLorParameters();
            dratalorParams.TransactionAmount = transactionAmount;
            dratalorParams.Description = transactionDescription;
            dratalorParams.TransactionType = transactionType;
            dratalorParams.TransactionPaymentMethod = transactionPaymentMethod;
            dratalorParams.CallBackUri = apiParameters.DrataLorCallBackUri.AbsoluteUri;
            dratalorParams.MerchantReference = merchantReference;
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("dratalor_transaction_amount", dratalorParams.TransactionAmount);
            nvc.Add("dratalor_transaction_description", dratalorParams.Description);
            nvc.Add("dratalor_transaction_type", dratalorParams.TransactionType);
            nvc.Add("dratalor_transaction_payment_method", dratalorParams.TransactionPaymentMethod);
            nvc.Add("dratalor_callback_uri", dratalorParams.CallBackUri);
            nvc.Add("dratalor_merchant_reference", dratalorParams.MerchantReference);
            // Attached before signing so SignatureBase.Create sees the extra parameters when it
            // builds the base string.
            oauthParams.AdditionalParameters = nvc;
            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(apiParameters.PostTransactionHttpMethod, apiParameters.PostTransactionBaseUri, oauthParams), apiParameters.ConsumerSecret, accessTokenSecret);
            UriBuilder uriBuilder = new UriBuilder(apiParameters.PostTransactionBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Same signing as the field-based overload, but the whole order travels as a single XML
        /// parameter, so the URL grows with the number of line items.
        /// </summary>
        public Uri BuildPostTransactionIdUri(string accessToken, string accessTokenSecret, Order order)
        {
            if(order == null)
            {
                throw new InvalidOperationException("order cannot be null");
            }

            // An order with no line items is rejected before any signing work is done.
            if(order.LineItems.Count == 0)
            {
                throw new InvalidOperationException("order must have at least one line item");
            }

            int timestamp = UnixTime.ToUnixTime(DateTime.Now);
            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;
            oauthParams.Token = accessToken;
            var dratalorParams = new DrataLorParameters();

            // Whatever the serializer writes for the order becomes part of the signed query text.
            dratalorParams.OrderXMLData = BaseXmlDataObject<Order>.SerializeAsXML(order, true);

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("dratalor_order_xml_data", dratalorParams.OrderXMLData);

            oauthParams.AdditionalParameters = nvc;
            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(apiParameters.PostTransactionHttpMethod, apiParameters.PostTransactionBaseUri, oauthParams), apiParameters.ConsumerSecret, accessTokenSecret);
            UriBuilder uriBuilder = new UriBuilder(apiParameters.PostTransactionBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Sends the request-token URL with no body, so the parameters travel only in the query,
        /// and splits the first line of the reply on '&amp;': "a=1&amp;b=2" gives ["a=1", "b=2"].
        /// The pairs are neither decoded nor split into name and value. An error status makes
        /// GetResponse throw a WebException that reaches the caller unwrapped, unlike the errors
        /// from MakeUrlRequest.
        /// </summary>
        public string[] GetRequestToken()
        {
            string[] oauthParams = null;
            var requestUri = BuildRequestTokenUri();

            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            // Default credentials let the request answer an authentication challenge from the
            // server with the process's own identity.
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.Method = apiParameters.RequestTokenHttpMethod;
            httpWebRequest.ContentLength = 0;
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        oauthParams = reader.ReadLine().Split(new char[] { '&' });
                    }
                }
            }
            return oauthParams;
        }

        /// <summary>
        /// Exchanges the request token, its secret and the verifier for an access token, reading
        /// the reply the same way as GetRequestToken.
        /// </summary>
        public string[] GetAccessToken(string requestToken, string requestTokenSecret, string verifier)
        {
            string[] oauthParams = null;
            var requestUri = BuildAccessTokenUri(requestToken, requestTokenSecret, verifier);

            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.Method = apiParameters.AccessTokenHttpMethod;
            httpWebRequest.ContentLength = 0;
            using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        oauthParams = reader.ReadLine().Split(new char[] { '&' });
                    }
                }
            }
            return oauthParams;
        }
        
        /// <summary>
        /// Every simple post sends its payload under the same key, dratalor_request_data, so the
        /// gateway tells operations apart only by payload content. No token is used, so only the
        /// consumer secret signs it.
        /// </summary>
        private string SimplePostGetDratalorData(string extraParams)
        {
            // Only null is rejected; an empty payload is still signed and sent.
            if(extraParams == null)
            {
                throw new InvalidOperationException("extraParams cannot be null");
            }

            int timestamp = UnixTime.ToUnixTime(DateTime.Now);

            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("dratalor_request_data", extraParams);

            oauthParams.AdditionalParameters = nvc;

            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            // No token is involved, so the HMAC key comes from the consumer secret alone. Method
            // and endpoint are the simple-post pair, which the parameter builder copies from the
            // future-transaction settings.
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(
                    apiParameters.SimplePostHttpMethod, apiParameters.SimplePostBaseUri, oauthParams),
                apiParameters.ConsumerSecret, null);

            UriBuilder uriBuilder = new UriBuilder(apiParameters.SimplePostBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };

            // MakeUrlRequest throws on HTTP error statuses, so the body checked below comes from a
            // successful response.
            string responseFromServer = MakeUrlRequest(uriBuilder.Uri, apiParameters.SimplePostHttpMethod);
            // A successful reply must begin with "dratalor_response_data="; for
            // "dratalor_response_data=42" the method returns "42". Any other body is thrown as the
            // exception message.
            string responsePrefix = String.Format("{0}=", "dratalor_response_data");
            if (responseFromServer.StartsWith(responsePrefix))
            {
                return responseFromServer.Substring(responsePrefix.Length, responseFromServer.Length - responsePrefix.Length);
            }
            else
            {
                throw new Exception(responseFromServer);
            }
        }

        /// <summary>
        /// Wraps a successful payload as a name=value pair: payload "77" returns
        /// "ticket_transaction_tracking_id=77". A reply that is just the prefix gives an empty
        /// payload, and the method then returns string.Empty.
        /// </summary>
        public string PostGetDratalorDirectOrderInfo(DratalorDirectOrderInfo orderInfo)
        {
            if(orderInfo == null)
            {
                throw new InvalidOperationException("orderInfo cannot be null");
            }

            string requestData = BaseXmlDataObject<DratalorDirectOrderInfo>.SerializeAsXML(orderInfo, true);


            string ret = SimplePostGetDratalorData(requestData);

            if(!string.IsNullOrEmpty(ret))
            {
                return String.Format("{0}={1}", "ticket_transaction_tracking_id", ret);   
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends the bare tracking value as the payload; payload "X" returns "transaction_state=X",
        /// and an empty payload returns string.Empty.
        /// </summary>
        public string PostGetVerifyDratalorDirectOrderInfo(string paymentTrackingGuid)
        {
            if (paymentTrackingGuid == null)
            {
                throw new InvalidOperationException("paymentTrackingGuid cannot be null");
            }

            string ret = SimplePostGetDratalorData(paymentTrackingGuid);

            if (!string.IsNullOrEmpty(ret))
            {
                return String.Format("{0}={1}", "transaction_state", ret);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same as PostGetVerifyDratalorDirectOrderInfo but sends the merchant reference; the two
        /// requests differ only in the payload text.
        /// </summary>
        public string PostGetVerifyOrderByMerchantRef(string merchantReference)
        {
            if (merchantReference == null)
            {
                throw new InvalidOperationException("merchantReference cannot be null");
            }

            string ret = SimplePostGetDratalorData(merchantReference);

            if (!string.IsNullOrEmpty(ret))
            {
                return String.Format("{0}={1}", "transaction_state", ret);
            }

            return string.Empty;
        }

        /// <summary>
        /// The reply payload is deserialized into a new DratalorUserInfo rather than filling the
        /// argument; an empty payload returns null.
        /// </summary>
        public DratalorUserInfo PostGetDratalorUserInfo(DratalorUserInfo userInfo)
        {
            if(userInfo == null)
            {
                throw new InvalidOperationException("userInfo cannot be null");
            }

            string requestData = BaseXmlDataObject<DratalorUserInfo>.SerializeAsXML(userInfo, true);


            string ret = SimplePostGetDratalorData(requestData);

            if (!string.IsNullOrEmpty(ret))
            {
                return BaseXmlDataObject<DratalorUserInfo>.DeSerializeFromXML(ret, true);
            }

            return null;
        }

        /// <summary>
        /// The payload must parse as a long: "123" returns 123, while "" or "12a" throws with the
        /// payload in the message. The -1 start value is never returned, since TryParse overwrites
        /// it and a failed parse throws.
        /// </summary>
        public long PostGetDratalorPaymentRequestInfo(DratalorPaymentRequestInfo paymentRequestInfo)
        {
            if (paymentRequestInfo == null)
            {
                throw new InvalidOperationException("paymentRequestInfo cannot be null");
            }

            string requestData = BaseXmlDataObject<DratalorPaymentRequestInfo>.SerializeAsXML(paymentRequestInfo, true);

            string ret = SimplePostGetDratalorData(requestData);
            long result = -1;
            if (long.TryParse(ret, out result))
            {
                return result;
            }

            throw new Exception(string.Format("Invalid payment request tracking id: {0}", ret));
        }

        /// <summary>
        /// An empty payload yields a list whose Items is set to an empty list rather than null, so
        /// callers can enumerate the result without a null check.
        /// </summary>
        public DratalorPaymentRequestQueryList PostQueryDratalorAuthorizedPaymentsList(DratalorPaymentRequestQueryList dratalorPaymentRequestQueryList)
        {
            if (dratalorPaymentRequestQueryList == null)
            {
                throw new InvalidOperationException("dratalorPaymentRequestQueryList cannot be null");
            }

            string requestData = BaseXmlDataObject<DratalorPaymentRequestQueryList>.SerializeAsXML(dratalorPaymentRequestQueryList, true);

            string responseData = SimplePostGetDratalorData(requestData);

            if(!string.IsNullOrEmpty(responseData))
            {
                return BaseXmlDataObject<DratalorPaymentRequestQueryList>.DeSerializeFromXML(responseData, true);
            }

            return new DratalorPaymentRequestQueryList() { Items = new List<DratalorPaymentRequestRecepientDetailsInfo>() };
        }

        /// <summary>
        /// The key is sent as its decimal text, so 15 goes out as "15". An empty payload returns a
        /// new list whose key list starts empty.
        /// </summary>
        public DratalorInsurancePaymentsQueryList PostQueryInsurancePaymentsList(int lastQueryKey)
        {
            string responseData = SimplePostGetDratalorData(lastQueryKey.ToString());
            if(!string.IsNullOrEmpty(responseData))
            {
                return BaseXmlDataObject<DratalorInsurancePaymentsQueryList>.DeSerializeFromXML(responseData, true);
            }

            return new DratalorInsurancePaymentsQueryList();
        }

        /// <summary>
        /// An empty payload returns an item with every property at its default, rather than null.
        /// </summary>
        public DratalorInsurancePaymentItem PostQueryInsurancePaymentItem(int queryKey)
        {
            string responseData = SimplePostGetDratalorData(queryKey.ToString());
            if (!string.IsNullOrEmpty(responseData))
            {
                return BaseXmlDataObject<DratalorInsurancePaymentItem>.DeSerializeFromXML(responseData, true);
            }

            return new DratalorInsurancePaymentItem();
        }

        /// <summary>
        /// Echo check: returns true only when the payload matches the message exactly, by ordinal
        /// case-sensitive comparison, so sending "Hi" and getting back "hi" gives false.
        /// </summary>
        public bool PostGetLogIncomingSms(string message)
        {
            if(message == null)
            {
                throw new InvalidOperationException("message cannot be null");
            }

            string responseData = SimplePostGetDratalorData(message);

            return responseData.Equals(message);
        }

        /// <summary>
        /// Builds, without sending, an order URL carrying two XML parameters: the direct order
        /// under dratalor_request_data and the insurance data under dratalor_insurance_xml_data.
        /// </summary>
        public string PostGetDratalorInsuranceOrderUrl(
            DratalorDirectOrderInfo orderInfo, 
            DratalorInsuranceOrderInfo insuranceData)
        {
            NameValueCollection nvc = new NameValueCollection();
            if (orderInfo == null)
            {
                throw new InvalidOperationException("orderInfo cannot be null");
            }

            if (insuranceData == null)
            {
                throw new InvalidOperationException("insuranceData cannot be null");
            }

            string insuranceDataXML = BaseXmlDataObject<DratalorInsuranceOrderInfo>.SerializeAsXML(insuranceData, true);

            string requestData = BaseXmlDataObject<DratalorDirectOrderInfo>.SerializeAsXML(orderInfo, true);

            nvc.Add("dratalor_request_data", requestData);
            nvc.Add("dratalor_insurance_xml_data", insuranceDataXML);

            return PostGetDratalorOrderUrl(nvc);
        }

        /// <summary>
        /// Like the insurance variant but with only the direct-order XML.
        /// </summary>
        public string PostGetDratalorDirectOrderUrl(DratalorDirectOrderInfo orderInfo)
        {
            if (orderInfo == null)
            {
                throw new InvalidOperationException("orderInfo cannot be null");
            }

            string requestData = BaseXmlDataObject<DratalorDirectOrderInfo>.SerializeAsXML(orderInfo, true);

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("dratalor_request_data", requestData);

            return PostGetDratalorOrderUrl(nvc);
        }

        /// <summary>
        /// Returns a signed URL instead of sending it, so the timestamp starts aging as soon as it
        /// is built. It adds the OAuth callback, which SimplePostGetDratalorData does not.
        /// </summary>
        private string PostGetDratalorOrderUrl(NameValueCollection nvc)
        {
            int timestamp = UnixTime.ToUnixTime(DateTime.Now);

            OAuthParameters oauthParams = new OAuthParameters();
            oauthParams.ConsumerKey = apiParameters.ConsumerKey;
            oauthParams.Nonce = new GuidNonceProvider().GenerateNonce(timestamp);
            oauthParams.SignatureMethod = apiParameters.SignatureMethod;
            oauthParams.Timestamp = timestamp.ToString(CultureInfo.InvariantCulture);
            oauthParams.Version = apiParameters.OAuthVersion;
            // Uri.ToString gives the unescaped form, unlike the AbsoluteUri used in
            // BuildRequestTokenUri. For a callback containing %20, this value holds a space, and
            // that is the text that is signed and sent.
            oauthParams.Callback = apiParameters.OAuthCallBackUri.ToString();
            oauthParams.AdditionalParameters = nvc;

            HmacSha1SigningProvider signingProvider = new HmacSha1SigningProvider();
            // Signed with the consumer secret only, using the simple-post method and endpoint, the
            // same pair SimplePostGetDratalorData uses.
            oauthParams.Signature = signingProvider.ComputeSignature(SignatureBase.Create(
                apiParameters.SimplePostHttpMethod, apiParameters.SimplePostBaseUri, oauthParams),
                apiParameters.ConsumerSecret, null);

            UriBuilder uriBuilder = new UriBuilder(apiParameters.SimplePostBaseUri)
            {
                Query = oauthParams.ToQueryStringFormat()
            };
            return uriBuilder.Uri.AbsoluteUri;            
        }

        /// <summary>
        /// Sends a bodyless request and returns the whole response body. A WebException that
        /// carries a response becomes a plain Exception whose message is the WebException message,
        /// a space and the error body. One without a response, such as a connection failure, is
        /// rethrown, as is any other exception.
        /// </summary>
        private static string MakeUrlRequest(Uri requestUri, string requestMethod)
        {
            string responseBody = string.Empty;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Method = requestMethod;
                httpWebRequest.ContentLength = 0;
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // The reader is closed inside the stream action, then the stream itself is
                    // closed. Both helpers dispose in finally blocks, so the response stream is
                    // released even if reading throws.
                    WithStream(stream =>
                    {
                        WithStreamReader(
                            reader =>
                            {
                                responseBody = reader.ReadToEnd();
                            },
                            new StreamReader(stream)
                        );
                    },
                    response.GetResponseStream());
                }
                return responseBody;       
            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    string message = wex.Message + " ";
                    string errorBody = string.Empty;
                    WithStream(stream =>
                    {
                        WithStreamReader(
                            reader =>
                            {
                                errorBody = reader.ReadToEnd();
                            }, 
                            new StreamReader(stream)
                        );
                    },
                    wex.Response.GetResponseStream());
                   
                    message += errorBody;
                    throw new Exception(message);
                }
                throw wex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the action, then closes the reader; Dispose in the finally block releases it even
        /// when the action throws, and after a normal Close it is a repeated release.
        /// </summary>
        static void WithStreamReader(Action<StreamReader> action, StreamReader reader)
        {
            try
            {
                action.Invoke(reader);
                reader.Close();
            }
            finally
            {
                reader.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as WithStreamReader, applied to a raw stream.
        /// </summary>
        static void WithStream(Action<Stream> action, Stream stream)
        {
            try
            {
                action.Invoke(stream);
                stream.Close();
            }
            finally
            {
                stream.Dispose();
            }
        }
    }
}
