/*
 * HTTP methods, each carrying its wire text in a StringValue attribute.
 */
namespace Dratalor.API
{
    public enum EHttpMethod
    {
        [StringValue("GET")]
        GET,
        [StringValue("POST")]
        POST
    }
}
