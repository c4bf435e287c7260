/*
 * Exposes a single read-only IRepository through the RootRepo property.
 */
namespace Lanmerel.Keep.DomainModel
{
    public interface IRootRepository
    {
        IRepository RootRepo { get; }
    }
}
