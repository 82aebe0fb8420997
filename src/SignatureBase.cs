/*
 * Builds the OAuth signature base string that APIHelper signs: the encoded HTTP method, the
 * encoded URL without its query, and the encoded normalized parameters, joined by '&'.
 */
using System;
using System.Text;

namespace Dratalor.API
{
    public static class SignatureBase
    {
        public static string Create(string httpMethod, Uri requestUrl, OAuthParameters parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Rfc3986.Encode(httpMethod)).Append("&");
            sb.Append(Rfc3986.Encode(requestUrl.Scheme));
            sb.Append(Rfc3986.Encode("://"));
            sb.Append(Rfc3986.Encode(requestUrl.Authority.ToLowerInvariant()));
            sb.Append(Rfc3986.Encode(requestUrl.AbsolutePath));
            sb.Append("&");
            // The listed names are passed for ToNormalizedString to leave out, which is why the
            // Signature field can be set after the base is created.
            sb.Append(Rfc3986.Encode(parameters.ToNormalizedString(new string[] { "realm", "oauth_signature", "oauth_token_secret" })));
            return sb.ToString();
        }
    }
}
