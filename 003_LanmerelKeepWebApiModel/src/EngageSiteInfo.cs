/*
 * Holds a site reference and a site key kept as a Base64 string.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class EngageSiteInfo : BaseInfo
    {
        public string? SiteReference { get; set; }
        public string? SiteKeyBase64 { get; set; }
    }
}
