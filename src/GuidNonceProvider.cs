using System;

namespace Dratalor.API
{
    public class GuidNonceProvider
    {
        /// <summary>
        /// A new Guid on each call, so the nonce is unique whatever the timestamp.
        /// </summary>
        public string GenerateNonce(int timestamp)
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
