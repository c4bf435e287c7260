/*
 * Empty subclass of KeepObject that adds no members of its own.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class Peripheral : KeepObject
    {
    }
}
