/*
 * Named holiday span given by start and end date-times.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class HolidayDurationItem
    {
        public String CommonName { get; set; }
        public DateTime StartingOn { get; set; }
        public DateTime EndingOn { get; set; }
    }
}
