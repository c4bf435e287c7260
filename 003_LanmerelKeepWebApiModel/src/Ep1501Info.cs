/*
 * Controller model adding no members to DorveviaControllerInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class Ep1501Info : DorveviaControllerInfo
    {
    }
}
