/*
 * OAuth versions; StringValue supplies "1.0", which no identifier can spell.
 */
namespace Dratalor.API
{
    public enum EOAuthVersion
    {
        [StringValue("1.0")]
        V1_0
    }
}
