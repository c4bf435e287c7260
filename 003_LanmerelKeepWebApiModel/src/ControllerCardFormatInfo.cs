/*
 * Stored record that embeds one card format definition.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class ControllerCardFormatInfo : BaseInfo
    {
        public CardFormatInfo CardFormatInfo { get; set; }
    }
}
