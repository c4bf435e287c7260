/*
 * Downstream base class adding no members to BaseInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class DownstreamInfo : BaseInfo
    {
    }
}
