/*
 * Derives directly from JobMetadataBase rather than ReportMetadataBase. Holds an action, a
 * TimeFrame string that is checked on set, and a message template string.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class DisasbleUnusedCardsMetadata : JobMetadataBase
    {
        private string timeFrame;

        /// <summary>
        /// Defaults to Disable, the enum's value 0.
        /// </summary>
        public DisableActions Action { get; set; }

        public string TimeFrame
        {
            get { return timeFrame; }
            set
            {
                if (!IsValidTimeFrame(value))
                {
                    throw new ArgumentException(value + " is not a valid time frame value");
                }
                timeFrame = value;
            }
        }

        public string NotifyCardholderMessageTemplate { get; set; }
    }

    public enum DisableActions
    {
        Disable,
        Deactivate
    }
}
