/*
 * A contract for checking an item and returning a value of the same type.
 */
namespace ValteMex.Orion.Topology.Framework.Common
{
    public interface IValidator<T>
    {
        T Check(T item);
    }
}
