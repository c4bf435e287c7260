/*
 * App record for mobile apps that adds nothing to AppInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class MobileAppInfo : AppInfo
    {
    }
}
