/*
 * Door base class adding no members to BaseInfo; specific door models extend it.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class DoorInfo : BaseInfo
    {
    }
}
