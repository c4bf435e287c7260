namespace Lanmerel.Keep.Windows
{
    // Choices the screens offer; the members are those the screens name.

    public enum AddressType { Home, Work }

    /// <summary>What an input of an AC-1/AC-1P downstream does (stored as a number in the input's Behaviour).</summary>
    public enum BehaviourAC1
    {
        NoFunction, RequestToExit, EgressSwitch, GeneralSupervised, Intrusion, Duress,
        DryRelayContacts0, DryRelayContacts1, DryRelayContacts2, DryRelayContacts3
    }

    public enum CardFormatPresets
    {
        NoCardFormatPreset, HID26BitFormat, HID34BitFormat, HID35BitCorporate1000, HID48BitCorporate1000, HIDManaged37BitFormat,
        Allegion37HBitNoFacilityCode, Allegion40BitXceedIDCardtrax, Infinity37Bit, Infinity37BitNoParity, RS2_33BitFormat,
        Vanderbilt_26BitFormat, Vanderbilt_32BitFormat, Vanderbilt_34BitFormat, WaveLynx32BitMobileFormat, WaveLynx37BitLanmerelFormat
    }

    public enum CardFormatTypes { Proximity, MagneticStripe }

    public enum CardSizeType { CR80_Standard, CR79_Edge_to_Edge, CR80_Over_the_Edge, Custom }

    public enum CardStatusType { All, Active, Inactive }

    /// <summary>Whom a notification goes to.</summary>
    public enum ContactMethod { All, Person, AccessLevel, BadgeType, CustomForm, Tags }

    /// <summary>How a notification is sent.</summary>
    public enum ContactType { EmailSMS, Email, SMS, Mobile, LanmerelOne }

    public enum DateFilterType { GreaterThan, LessThan }

    public enum DialogButtons { Ok, Cancel }

    /// <summary>An instance's duress setting (stored as a number in InstanceSettingsInfo.DuressMode).</summary>
    public enum DuressMode { }

    public enum EntryExitReport { ThisWeek, LastWeek, AnyTime, DateRange }

    public enum ExpiryDateType { ExactExpiry, SlidingExpiry }

    /// <summary>Which side(s) of an elevator car the floor list shows.</summary>
    public enum FloorViewMode { Single, FrontAndRear, BackFloorView }

    public enum HorizontalAlignmentType { None, Left, Center, Right }

    public enum VerticalAlignmentType { None, Top, Center, Bottom }

    /// <summary>How an intrusion panel's object compares with Keep's.</summary>
    public enum IntrusionSyncType { Synced, NotSynced, NeedsUpdate, Missing, NotMonitored }

    public enum InviteStatus { Pending, Accepted }

    /// <summary>An instance's issue code size (stored as a byte in InstanceSettingsInfo.IssueCodeSize).</summary>
    public enum IssueCodeSize { }

    /// <summary>The letter the people list is filtered by (None for all).</summary>
    public enum Letter { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public enum LicenseItemPurposes { }

    public enum MessageType { Template, Custom }

    public enum PhotoCaptureState { Webcam, Cropping, DisplayPhoto }

    /// <summary>The access method a reader mode sets (a ChangeACRMode's Mode, numbered as DorveviaReaderAccessMethods).</summary>
    public enum ReaderModeAccessMethod { None = -1, Unlock = 5 }

    /// <summary>What a reader mode's trigger does.</summary>
    public enum ReaderModeAction { NoAction, UseCard, ToggleMode, FirstPersonIn, DoubleTapUnlockOnline, DoubleTapUnlockOnlineReset, Free }

    public enum RelativeDateFilter { Today, TimeFrame }

    public enum SortingMethods { None, Alphabetical }

    /// <summary>What kind of object fires a trigger (parsed from the trigger's SourceType name).</summary>
    public enum SourceType { NoSourceType, Controller, Downstream, Reader, Input, Output, Schedule, Area }

    public enum StrikeMode { OneShot }

    public enum TimeAdjusted { Exact, NearestQuarter, NearestHalf, NearestFull }

    public enum WeekendException { None, Friday, Monday, Split }

    /// <summary>The days of an Engage schedule's day mask.</summary>
    [System.Flags]
    public enum ScheduleDays { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    /// <summary>The cars of an elevator group, one bit each (a preference is their sum).</summary>
    [System.Flags]
    public enum ElevatorCar
    {
        Car1 = 1, Car2 = 2, Car3 = 4, Car4 = 8, Car5 = 16, Car6 = 32, Car7 = 64, Car8 = 128,
        Car9 = 256, Car10 = 512, Car11 = 1024, Car12 = 2048, Car13 = 4096, Car14 = 8192, Car15 = 16384, Car16 = 32768
    }

    /// <summary>The unit of a contact tracing report's contact window (kept as a number in its metadata).</summary>
    public static class TimeMode
    {
        public const int Minutes = 0;
        public const int Hours = 1;
    }

    /// <summary>Where the client's own images are.</summary>
    public static class Images
    {
        public const string IconResourceUri16 = "/Lanmerel.Keep.Windows;component/Images/16/";
    }
}
