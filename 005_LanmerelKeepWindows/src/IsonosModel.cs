/*
 * Extends BaseInfo with an IP address, a card format, a schedule and a time zone kept as text.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class IsonosModel : BaseInfo
    {
        public string IpAddress { get; set; }
        public CardFormatInfo CardFormat { get; set; }
        public ScheduleInfo Schedule { get; set; }
        public string Timezone { get; set; }
    }
}
