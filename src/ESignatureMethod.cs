/*
 * Signature methods; StringValue holds the hyphenated name an identifier cannot spell.
 */
namespace Dratalor.API
{
    public enum ESignatureMethod
    {
        [StringValue("HMAC-SHA1")]
        HMACSHA1
    }
}
