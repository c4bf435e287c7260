using System;
using Lanmerel.Keep.Windows;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The holiday presets' dates, as the holiday generator asks for them year by year.
    /// </summary>
    public class HolidayModelTests
    {
        [Fact]
        public void NearestDayFallsInTheRequestedYear()
        {
            // 4 July 2020 is a Saturday: the nearest Friday is 3 July 2020.
            var preset = new HolidayPresetsInfo { Type = HolidayPresetsInfo.HolidayType.NearestDay, StartingMonth = 7, StartingDay = 4, DayOfWeek = (int)DayOfWeek.Friday };

            Assert.Equal(new DateTime(2020, 7, 3), preset.Generate(2020));
        }
    }
}
