/*
 * Builds an OAuth signature base string for a GET request, signs it with HMAC-SHA1, and checks
 * that the provider accepts the computed signature and rejects an altered one.
 */
using System;
using System.Collections.Specialized;
using Xunit;

namespace Dratalor.API.Tests
{
    public class SignatureTests
    {
        /// <summary>
        /// The published OAuth Core 1.0 example request (appendix A.5).
        /// </summary>
        [Fact]
        public void SignsAndChecksThePublishedExample()
        {
            var oauthParams = new OAuthParameters()
            {
                ConsumerKey = "dpf43f3p2l4k3l03",
                Token = "nnch734d00sl2jdk",
                SignatureMethod = "HMAC-SHA1",
                Timestamp = "1191242096",
                Nonce = "kllo9940pd9333jh",
                Version = "1.0",
                AdditionalParameters = new NameValueCollection() { { "size", "original" }, { "file", "vacation.jpg" } }
            };
            string signatureBase = SignatureBase.Create("GET", new Uri("http://photos.example.net/photos"), oauthParams);
            var signingProvider = new HmacSha1SigningProvider();

            string signature = signingProvider.ComputeSignature(signatureBase, "kd94hf93k423kf44", "pfsferu6ol9j7j98");

            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            // CheckSignature gets the signature percent-encoded, because the raw value holds '+',
            // '/' and '=' characters that the encoding changes.
            Assert.True(signingProvider.CheckSignature(signatureBase, Rfc3986.Encode(signature), "kd94hf93k423kf44", "pfsferu6ol9j7j98"));
            // The base and secrets are the same, but this signature differs in its first
            // character, so the check must fail.
            Assert.False(signingProvider.CheckSignature(signatureBase, Rfc3986.Encode("uR3+Ty81lMeYAr/Fid0kMTYa/WM="), "kd94hf93k423kf44", "pfsferu6ol9j7j98"));
        }
    }
}
