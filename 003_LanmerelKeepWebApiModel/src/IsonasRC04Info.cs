/*
 * Controller model that inherits all of its members from IsonasRCInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasRC04Info : IsonasRCInfo
    {
    }
}
