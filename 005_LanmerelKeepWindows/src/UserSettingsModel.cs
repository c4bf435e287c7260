/*
 * Stores one user's interface preferences: theme, startup windows and floor plan, working hours,
 * navigation and close behaviour, event and audit log filters, and visual verification items.
 */
using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows {
    public class UserSettingsModel {

        // Properties
        public string Theme { get; set; }
        public string StartupDocumentWindow { get; set; }
        /// <summary>
        /// Defaults to an empty string, unlike StartupDocumentWindow, which starts null.
        /// </summary>
        public string StartupFloorPlan { get; set; } = string.Empty;
        public List<object> StartupPanelWindow { get; set; }
        /// <summary>
        /// Working hours default to 09:00 through 17:00, held as time-of-day spans.
        /// </summary>
        public TimeSpan WorkingHoursStartTime { get; set; } = TimeSpan.FromHours(9);
        public TimeSpan WorkingHoursEndTime { get; set; } = TimeSpan.FromHours(17);
        /// <summary>
        /// The nullable flags keep null as a separate not-yet-set state beside true and false.
        /// </summary>
        public bool? ObjectModifiedEvents { get; set; }
        public bool EnableNavigation { get; set; }
        public bool? AlwaysShowCloseConfirmation { get; set; }
        public bool AlwaysShowNavigation { get; set; }
        public bool CloseAllWindowsOnSetCurrentInstance { get; set; }
        public string[] VisualVerificationItems { get; set; }
        public bool IsReader { get; set; }
        public DateTimeFilterModel DateTimeFilter { get; set; }
        public AuditLogsFilterType AuditLogsFilterType { get; set; }
        public EventMaximum EventHistoryMaximumEvents { get; set; }
        public bool IncludeChildFolder { get; set; }
        public bool SpanScope { get; set; }
    }
}
