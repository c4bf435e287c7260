/*
 * Holiday record listing its date spans, which are an empty array by default.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class HolidayInfo : BaseInfo
    {
        public HolidayDurationItem[] HolidayDurations { get; set; } = new HolidayDurationItem[] { };
    }
}
