/*
 * Controller model adding nothing to iStarControllerInfo beyond its heartbeat frequency.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class EdgeG2Info : iStarControllerInfo
    {
    }
}
