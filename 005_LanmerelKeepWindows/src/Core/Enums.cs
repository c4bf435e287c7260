namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// What a ChangeTracker records for an item. An added row is recorded as Create; Add, New and Insert are other
    /// names of the same value, under which some saves read it.
    /// </summary>
    public enum ChangeType
    {
        None,
        Create,
        Add = Create,
        New = Create,
        Insert = Create,
        Update,
        Delete
    }

    /// <summary>
    /// Which people a report's filter selects. The picked people are People, the value a new filter opens on; Person and
    /// AssignedPeople are other names of it, under which some filters read it.
    /// </summary>
    public enum PeopleFilterType
    {
        People,
        Person = People,
        AssignedPeople = People,
        All,
        Individual,
        AccessLevels,
        BadgeType,
        Badges,
        Cardholder,
        Cardholders,
        Visitor,
        Users,
        Group,
        UserGroups,
        Site,
        Folder,
        Certificates,
        Assoc,
        AssocChildren
    }

    /// <summary>
    /// How a report filter's dates are chosen (0 none, 1 time frame, 2 date range, as the filters cast them).
    /// </summary>
    public enum DateTimeFilterType
    {
        None = 0,
        TimeFrame = 1,
        DateRange = 2,
        Today,
        NoFilter,
        Normal,
        AllDates
    }

    /// <summary>
    /// How a custom form's labels become property names: 0 PascalCase, anything else camelCase.
    /// </summary>
    public enum NamingConvention
    {
        PascalCase = 0,
        CamelCase = 1
    }

    public enum DateTimeFormat
    {
        DefaultFormat,
        EventReport
    }

    /// <summary>
    /// How many events the event history keeps loaded: none as the limit, or ten thousand.
    /// </summary>
    public enum EventMaximum
    {
        Infinite = 0,
        Max10 = 10000
    }

    /// <summary>
    /// Which application's audit entries the audit log shows.
    /// </summary>
    public enum AuditLogsFilterType
    {
        All,
        KeepAPI,
        DorveviaCommands
    }

    /// <summary>
    /// The server a login goes to: one of the hosted regions, or a private address the user types.
    /// </summary>
    public enum GobEndpoint
    {
        Canada,
        USA,
        EU,
        Private
    }
}
