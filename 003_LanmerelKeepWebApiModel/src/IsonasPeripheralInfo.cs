/*
 * Peripheral base class adding no members to PeripheralInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasPeripheralInfo : PeripheralInfo
    {
    }
}
