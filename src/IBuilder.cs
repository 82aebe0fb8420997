/*
 * Produces the APIParameters settings the implementer has collected.
 */
namespace Dratalor.API
{
    public interface IBuilder
    {
        APIParameters BuildAPIParameters();
    }
}
