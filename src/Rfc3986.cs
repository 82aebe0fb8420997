using System;

namespace Dratalor.API
{
    /// <summary>
    /// RFC 3986 percent-encoding, as OAuth 1.0 signs it: the UTF-8 bytes of every character but
    /// A-Z a-z 0-9 - . _ ~ are escaped, in upper case hex.
    /// </summary>
    public static class Rfc3986
    {
        /// <summary>
        /// Null encodes to empty text.
        /// </summary>
        public static string Encode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        public static string Decode(string value)
        {
            return Uri.UnescapeDataString(value);
        }
    }
}
