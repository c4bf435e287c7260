/*
 * Input model adding no members to IsonasPeripheralInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasInputInfo : IsonasPeripheralInfo
    {
    }
}
