/*
 * Downstream model adding no members to DownstreamInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasDownstreamInfo : DownstreamInfo
    {
    }
}
