/*
 * Controller model adding no members to those inherited from AcreControllerInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class AupIsonasInfo : AcreControllerInfo
    {

    }
}
