/*
 * Plain settings bag; ExpiringInDays is 0 and IncludeChildFolders is false until set.
 */
namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class ActiveCardHoldersMetadata : ReportMetadataBase
    {
        public bool IncludeChildFolders { get; set; }
        public int ExpiringInDays { get; set; }
    }
}
