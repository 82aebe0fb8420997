/*
 * Plain settings read by the API classes: the OAuth signing choices, the HTTP method and base URI
 * for each kind of request, and two callback URIs. IBuilder.BuildAPIParameters returns one.
 */
using System;

namespace Dratalor.API
{
    public class APIParameters
    {
        public string OAuthVersion { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string SignatureMethod { get; set; }
        public string RequestTokenHttpMethod { get; set; }
        public string AccessTokenHttpMethod { get; set; }
        public string PostTransactionHttpMethod { get; set; }
        public string PostFutureTransactionHttpMethod { get; set; }
        public string SimplePostHttpMethod { get; set; }
        public Uri OAuthCallBackUri { get; set; }
        public Uri RequestTokenBaseUri { get; set; }
        public Uri AccessTokenBaseUri { get; set; }
        public Uri PostTransactionBaseUri { get; set; }
        public Uri PostFutureTransactionBaseUri { get; set; }
        public Uri SimplePostBaseUri { get; set; }
        public Uri DrataLorCallBackUri { get; set; }
    }
}
