/*
 * Reader subclass with no members of its own, so it differs from its base only in its type.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AperioReader : DorveviaReader
    {
    }
}
