/*
 * Plain settings bag for a cards-by-access-level report; all four flags start false until a caller
 * sets them.
 */
namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AllCardsByAccessLevelMetadata : ReportMetadataBase
    {
        public bool IncludeChildFolders { get; set; }
        public bool ActiveCardsOnly { get; set; }
        public bool ShowPeopleWithoutCards { get; set; }
        public bool HidePersonalInfo { get; set; }
    }
}
