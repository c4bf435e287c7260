using System;
using Newtonsoft.Json;
using Xunit;

namespace Lanmerel.Keep.JobRunner.Jobs.Tests
{
    public class ReportMetadataTests
    {
        [Fact]
        public void A_reports_metadata_as_the_client_sets_it_reads_back_as_the_job_runners_values()
        {
            var metadata = new AccessRequestMetadata
            {
                Readers = new[] { "r1", "r2" },
                FilterBy = AccessRequestFilters.AccessLevels,
                FilterByKeys = new[] { "al1" },
                DateTimeFilterBy = AccessRequestDateTimeFilters.StartAndEnd,
                StartDateTime = new DateTime(2024, 1, 1),
                EndDateTime = new DateTime(2024, 1, 31),
                TimeFrame = "7d",
                CustomFormDateFilterType = CustomFormDateFilter.Range,
                CustomFormStartDateFilter = new DateTime(2023, 12, 1),
                IncludeChildFolders = true,
                HidePersonalInfo = true
            };

            var read = JsonConvert.DeserializeObject<AccessRequestMetadata>(JsonConvert.SerializeObject(metadata));

            Assert.Equal(AccessRequestFilters.AccessLevel, read.FilterBy);
            Assert.Equal(AccessRequestDateTimeFilters.StartAndEndDateTime, read.DateTimeFilterBy);
            Assert.Equal(CustomFormDateFilter.StartAndEndDateTime, read.CustomFormDateFilterType);
            Assert.Equal(new DateTime(2023, 12, 1), read.CustomFormStartDateFilter);
            Assert.Equal(new[] { "r1", "r2" }, read.Readers);
            Assert.Equal("7d", read.TimeFrame);
            Assert.True(read.IncludeChildFolders && read.HidePersonalInfo);
        }

        [Fact]
        public void Work_week_rounding_named_by_the_client_is_the_job_runners_rounding()
        {
            var read = JsonConvert.DeserializeObject<WorkWeekMetadata>(JsonConvert.SerializeObject(new WorkWeekMetadata { TimeAdjustment = WorkWeekTimeAdjustmentOptions.NearestHalf }));
            Assert.Equal(WorkWeekTimeAdjustmentOptions.NearestHalfHour, read.TimeAdjustment);
            Assert.Equal(DayOfWeek.Monday, read.StartOfWeekDay);
        }

        [Theory]
        [InlineData("12M")]
        [InlineData(null)]
        public void A_valid_time_frame_is_kept(string timeFrame)
        {
            Assert.Equal(timeFrame, new AccessRequestMetadata { CustomFormTimeFrame = timeFrame }.CustomFormTimeFrame);
        }

        [Fact]
        public void An_invalid_time_frame_is_refused_and_the_old_one_kept()
        {
            var metadata = new AccessRequestMetadata { TimeFrame = "1w" };
            Assert.Throws<ArgumentException>(() => metadata.TimeFrame = "week");
            Assert.IsType<ArgumentException>(Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<AccessRequestMetadata>("{\"TimeFrame\":\"5x\"}")).InnerException);
            Assert.Equal("1w", metadata.TimeFrame);
        }
    }
}
