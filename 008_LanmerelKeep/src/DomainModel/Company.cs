/*
 * Company adds no members; it carries only what KeepObject provides.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class Company : KeepObject
    {

    }
}
