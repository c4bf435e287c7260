using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// An active card of a person or visitor, with the access levels and elevator settings a
    /// controller needs for it.
    /// </summary>
    public class CardAccessItem
    {
        public CardAssignmentInfo CardAssignment { get; set; }
        public String[] AccessLevels { get; set; } = new String[0];
        public ElevatorUserSettingsInfo ElevatorUserSettings { get; set; }
    }
}
