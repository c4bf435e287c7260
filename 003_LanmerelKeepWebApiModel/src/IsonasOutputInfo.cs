/*
 * Output model adding no members to IsonasPeripheralInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasOutputInfo : IsonasPeripheralInfo
    {
    }
}
