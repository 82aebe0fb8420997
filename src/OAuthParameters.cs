/*
 * Collects OAuth 1.0 values and writes them, together with any other request parameters, as one
 * ordered parameter string for signing or for a query. Each named property becomes the matching
 * oauth_ pair. AdditionalParameters contributes every value of every name. ToQueryStringFormat is
 * ToNormalizedString with nothing excluded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Dratalor.API
{
    public class OAuthParameters
    {
        public string ConsumerKey { get; set; }
        public string Nonce { get; set; }
        public string SignatureMethod { get; set; }
        public string Timestamp { get; set; }
        public string Version { get; set; }
        public string Callback { get; set; }
        public string Token { get; set; }
        public string Verifier { get; set; }
        public string Signature { get; set; }
        public NameValueCollection AdditionalParameters { get; set; }

        /// <summary>
        /// Every parameter that is set, less the excluded names, as encoded name=value pairs
        /// sorted by name then value and joined with '&amp;'.
        /// </summary>
        public string ToNormalizedString(string[] excluded)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            Add(pairs, "oauth_consumer_key", ConsumerKey);
            Add(pairs, "oauth_nonce", Nonce);
            Add(pairs, "oauth_signature_method", SignatureMethod);
            Add(pairs, "oauth_timestamp", Timestamp);
            Add(pairs, "oauth_version", Version);
            Add(pairs, "oauth_callback", Callback);
            Add(pairs, "oauth_token", Token);
            Add(pairs, "oauth_verifier", Verifier);
            Add(pairs, "oauth_signature", Signature);
            if (AdditionalParameters != null)
            {
                // Each value of a repeated name becomes a pair of its own. For example, a=2 and
                // a=1 come out as a=1&a=2 after sorting.
                foreach (string name in AdditionalParameters.AllKeys)
                {
                    // GetValues can give null, which adds no pair.
                    foreach (string value in AdditionalParameters.GetValues(name) ?? new string[0])
                    {
                        Add(pairs, name, value);
                    }
                }
            }

            // excluded must not be null, and it matches raw names, before encoding. Sorting uses
            // the encoded text in ordinal order, so upper case sorts before lower: Zeta=1, alpha=2
            // and oauth_nonce=x give Zeta=1&alpha=2&oauth_nonce=x.
            return string.Join("&", pairs
                .Where(pair => !excluded.Contains(pair.Key))
                .Select(pair => new KeyValuePair<string, string>(Rfc3986.Encode(pair.Key), Rfc3986.Encode(pair.Value)))
                .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                .ThenBy(pair => pair.Value, StringComparer.Ordinal)
                .Select(pair => pair.Key + "=" + pair.Value));
        }

        /// <summary>
        /// The same pairs, the signature included, for UriBuilder.Query.
        /// </summary>
        public string ToQueryStringFormat()
        {
            // oauth_signature is kept here, since nothing is excluded.
            return ToNormalizedString(new string[0]);
        }

        private static void Add(List<KeyValuePair<string, string>> pairs, string name, string value)
        {
            // Null marks a value as unset and drops it. An empty string stays, written as name=.
            if (value != null)
            {
                pairs.Add(new KeyValuePair<string, string>(name, value));
            }
        }
    }
}
