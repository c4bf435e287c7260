/*
 * Adds no members, so it stores only what KeepObject defines.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class AreaAssignment : KeepObject
    {
    }
}
