using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Dratalor.API
{
    public class HmacSha1SigningProvider
    {
        /// <summary>
        /// Gets name of the signature method. HMAC-SHA1.
        /// </summary>
        public string SignatureMethod
        {
            get { return "HMAC-SHA1"; }
        }

        /// <summary>
        /// Always returns true; no request is rejected by this check.
        /// </summary>
        public virtual bool CheckRequest(HttpRequest request)
        {
            return true;
        }

        /// <summary>
        /// Computes hash value of the specified signature base string.
        /// </summary>
        /// <param name="signatureBase">The signature base.</param>
        /// <param name="consumerSecret">The consumer secret.</param>
        /// <param name="tokenSecret">The token secret.</param>
        /// <returns>A base64 string of hash value.</returns>
        public virtual string ComputeSignature(string signatureBase, string consumerSecret, string tokenSecret)
        {
            using (HMACSHA1 hmacsha1 = new HMACSHA1())
            {
                // The key is consumerSecret&tokenSecret; with no token secret it ends in a bare
                // "&", provided Rfc3986.Encode returns empty text for null.
                string key = Rfc3986.Encode(consumerSecret) + "&" + Rfc3986.Encode(tokenSecret);
                // ASCII encoding turns any non-ASCII character into '?', so secrets and bases must
                // stay ASCII to match the server.
                hmacsha1.Key = Encoding.ASCII.GetBytes(key);
                string signature = System.Convert.ToBase64String(hmacsha1.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                hmacsha1.Clear();
                return signature;
            }
        }

        public virtual bool CheckSignature(string signatureBase, string signature, string consumerSecret, string tokenSecret)
        {
            string digest = ComputeSignature(signatureBase, consumerSecret, tokenSecret);
            string decodedSignature = Rfc3986.Decode(signature);
            // Plain string equality, after the incoming signature has been percent-decoded.
            return (digest == decodedSignature);
        }
    }
}
