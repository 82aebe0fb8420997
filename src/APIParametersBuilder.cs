/*
 * Collects OAuth credentials, HTTP methods and endpoint URIs through chained setters and turns
 * them into the APIParameters that APIHelper reads in its constructor. Each setter stores one
 * value and returns the same builder, so calls chain in any order and a repeated call keeps the
 * last value; enum settings are stored as their GetStringValue strings. BuildAPIParameters checks
 * the required values, throws InvalidOperationException for the first one missing, and copies
 * everything into a new APIParameters, so each call returns a separate object.
 */
using System;

namespace Dratalor.API
{
    /// <summary>
    /// APIHelper&lt;T&gt; accepts this type as T and calls BuildAPIParameters once in its
    /// constructor.
    /// </summary>
    public class APIParametersBuilder:IBuilder
    {
        private string oAuthVersion;
        private string consumerKey;
        private string consumerSecret;
        private string signatureMethod;
        private string requestTokenHttpMethod;
        private string accessTokenHttpMethod;
        private string postTransactionHttpMethod;
        /// <summary>
        /// Optional: BuildAPIParameters does not check it, and its value also becomes
        /// SimplePostHttpMethod, which the simple-post and order-URL calls in APIHelper use.
        /// </summary>
        private string postFutureTransactionHttpMethod;
        private Uri oAuthCallBackUri;
        private Uri requestTokenBaseUri;
        private Uri accessTokenBaseUri;
        private Uri postTransactionBaseUri;
        private Uri drataLorCallBackUri;
        /// <summary>
        /// Optional in the same way, and copied into SimplePostBaseUri as well.
        /// </summary>
        private Uri postFutureTransactionBaseUri;

        public APIParametersBuilder()
        {
        }

        /// <summary>
        /// Values are stored as given; emptiness is checked only when BuildAPIParameters runs.
        /// </summary>
        public APIParametersBuilder ConsumerKey(string consumerKey)
        {
            this.consumerKey = consumerKey;
            return this;
        }

        public APIParametersBuilder ConsumerSecret(string consumerSecret)
        {
            this.consumerSecret = consumerSecret;
            return this;
        }

        /// <summary>
        /// The enum is turned into its string when it is set, so later code only ever sees the
        /// string.
        /// </summary>
        public APIParametersBuilder OAuthVersion(EOAuthVersion eOAuthVersion)
        {
            this.oAuthVersion = eOAuthVersion.GetStringValue();
            return this;
        }

        public APIParametersBuilder SignatureMethod(ESignatureMethod eSignatureMethod)
        {
            this.signatureMethod = eSignatureMethod.GetStringValue();
            return this;
        }

        /// <summary>
        /// Each HTTP-method setter stores the string that APIHelper later uses both as
        /// HttpWebRequest.Method and as the first part of the signature base.
        /// </summary>
        public APIParametersBuilder RequestTokenHttpMethod(EHttpMethod eRequestTokenHttpMethod)
        {
            this.requestTokenHttpMethod = eRequestTokenHttpMethod.GetStringValue();
            return this;
        }

        public APIParametersBuilder AccessTokenHttpMethod(EHttpMethod eAccessTokenHttpMethod)
        {
            this.accessTokenHttpMethod = eAccessTokenHttpMethod.GetStringValue();
            return this;
        }

        public APIParametersBuilder PostTransactionHttpMethod(EHttpMethod postTransactionHttpMethod)
        {
            this.postTransactionHttpMethod = postTransactionHttpMethod.GetStringValue();
            return this;
        }

        public APIParametersBuilder PostFutureTransactionHttpMethod(EHttpMethod postFutureTransactionHttpMethod)
        {
            this.postFutureTransactionHttpMethod = postFutureTransactionHttpMethod.GetStringValue();
            return this;
        }

        /// <summary>
        /// The URI object is kept by reference; APIHelper reads its AbsoluteUri or ToString form
        /// when signing.
        /// </summary>
        public APIParametersBuilder OAuthCallBackUri(Uri callBackUri)
        {
            this.oAuthCallBackUri = callBackUri;
            return this;
        }

        public APIParametersBuilder RequestTokenBaseUri(Uri requestTokenBaseUri)
        {
            this.requestTokenBaseUri = requestTokenBaseUri;
            return this;
        }

        public APIParametersBuilder AccessTokenBaseUri(Uri accessTokenBaseUri)
        {
            this.accessTokenBaseUri = accessTokenBaseUri;
            return this;
        }

        public APIParametersBuilder PostTransactionBaseUri(Uri postTransactionBaseUri)
        {
            this.postTransactionBaseUri = postTransactionBaseUri;
            return this;
        }

        public APIParametersBuilder PostFutureTransactionBaseUri(Uri postFutureTransactionBaseUri)
        {
            this.postFutureTransactionBaseUri = postFutureTransactionBaseUri;
            return this;
        }

        public APIParametersBuilder DrataLorCallBackUri(Uri drataLorCallBackUri)
        {
            this.drataLorCallBackUri = drataLorCallBackUri;
            return this;
        }

        /// <summary>
        /// Checks run one at a time and stop at the first gap: with both the version and the
        /// consumer key unset, only the version is named. String settings count an empty value as
        /// missing, while URIs count only null as missing.
        /// </summary>
        public APIParameters BuildAPIParameters()
        {
            if (string.IsNullOrEmpty(oAuthVersion))
            {
                throw new InvalidOperationException("oAuthVersion is required");
            }

            if (string.IsNullOrEmpty(consumerKey))
            {
                throw new InvalidOperationException("consumerKey is required");
            }

            if (string.IsNullOrEmpty(consumerSecret))
            {
                throw new InvalidOperationException("consumerSecret is required");
            }

            if (string.IsNullOrEmpty(signatureMethod))
            {
                throw new InvalidOperationException("signatureMethod is required");
            }

            if (string.IsNullOrEmpty(requestTokenHttpMethod))
            {
                throw new InvalidOperationException("requestTokenHttpMethod is required");
            }

            if (string.IsNullOrEmpty(accessTokenHttpMethod))
            {
                throw new InvalidOperationException("accessTokenHttpMethod is required");
            }

            if (string.IsNullOrEmpty(postTransactionHttpMethod))
            {
                throw new InvalidOperationException("postTransactionHttpMethod is required");
            }

            if (oAuthCallBackUri == null)
            {
                throw new InvalidOperationException("oAuthCallBackUri is required");
            }

            if (requestTokenBaseUri == null)
            {
                throw new InvalidOperationException("requestTokenBaseUri is required");
            }

            if (accessTokenBaseUri == null)
            {
                throw new InvalidOperationException("accessTokenBaseUri is required");
            }

            if (postTransactionBaseUri == null)
            {
                throw new InvalidOperationException("postTransactionBaseUri is required");
            }

            if (drataLorCallBackUri == null)
            {
                throw new InvalidOperationException("drataLorCallBackUri is required");
            }

            // The simple-post pair is an alias of the future-transaction pair, so those two
            // setters decide where every simple post and order URL goes. Because they are not
            // among the checks above, leaving them unset puts null into both.
            var apiParameters = new APIParameters()
            {
                OAuthVersion = oAuthVersion,
                ConsumerKey = consumerKey,
                ConsumerSecret = consumerSecret,
                SignatureMethod = signatureMethod,
                RequestTokenHttpMethod = requestTokenHttpMethod,
                AccessTokenHttpMethod = accessTokenHttpMethod,
                PostTransactionHttpMethod = postTransactionHttpMethod,
                PostFutureTransactionHttpMethod = postFutureTransactionHttpMethod,
                SimplePostHttpMethod = postFutureTransactionHttpMethod,
                OAuthCallBackUri = oAuthCallBackUri,
                RequestTokenBaseUri = requestTokenBaseUri,
                AccessTokenBaseUri = accessTokenBaseUri,
                PostTransactionBaseUri = postTransactionBaseUri,
                PostFutureTransactionBaseUri = postFutureTransactionBaseUri,
                SimplePostBaseUri = postFutureTransactionBaseUri,
                DrataLorCallBackUri = drataLorCallBackUri,
            };

            return apiParameters;
        }
    }
}
