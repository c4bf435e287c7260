using System.Text.RegularExpressions;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Base for all job settings objects; holds the shared check used by every time-frame setter.
    /// </summary>
    public class JobMetadataBase
    {
        /// <summary>
        /// Null counts as valid, so a setter can clear a time frame.
        /// </summary>
        protected bool IsValidTimeFrame(string timeFrameValue)
        {
            if (timeFrameValue == null)
            {   // no time frame so all is well
                return true;
            }

            // Case-sensitive, so "m" and "M" are different units. Accepts values with digits then
            // one unit letter, e.g. "7d" or "12M".
            var reportTimeFreame = new Regex(@"(?<measure>\d+)(?<selector>[mhdwMy])");
            if (reportTimeFreame.Match(timeFrameValue).Success)
            {   // valid time frame
                return true;
            }
            else
            {   // invalid time frame
                return false;
            }
        }
    }
}
