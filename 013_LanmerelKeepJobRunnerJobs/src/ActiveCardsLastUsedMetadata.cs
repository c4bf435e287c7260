namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Options for the report on active cards and when they were last used.
    /// </summary>
    public class ActiveCardsLastUsedMetadata : ReportMetadataBase
    {
        public ActiveCardsLastUsedFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        /// <summary>
        /// A default of 30 applies when no value is supplied. An explicit 0 replaces it.
        /// </summary>
        public int DaysNotUsed { get; set; } = 30; // default if none provided
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum ActiveCardsLastUsedFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        People = Person,
        Persons = Person,
        AccessLevels = AccessLevel,
        BadgeTypes = BadgeType,
        Certificates = 3
    }
}
