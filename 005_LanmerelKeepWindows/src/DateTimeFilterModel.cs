/*
 * Pairs a date-time filter type with a time frame that is kept as text.
 */
namespace Lanmerel.Keep.Windows
{
    public class DateTimeFilterModel
    {
        public DateTimeFilterType DateTimeFilterType { get; set; }
        public string TimeFrame { get; set; }
    }
}
