/*
 * Plain settings bag for a users-by-group report; both arrays stay null until set.
 */
namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AllUsersByGroupMetadata : ReportMetadataBase
    {
        public string[] Groups { get; set; }
        public string[] FilterByKeys { get; set; }
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }
}
