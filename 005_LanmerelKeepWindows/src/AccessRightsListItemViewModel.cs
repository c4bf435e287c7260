/*
 * Holds one row of an access-rights list: the wrapped item plus display names for its schedule,
 * access level and elevator access level. Each name is stored through GetProperty/SetProperty, and
 * the constructor fills all three after the base wraps the item.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AccessRightsListItemViewModel : InfoViewModel<BaseInfo>
    {
        public string ScheduleCommonName
        {
            get { return GetProperty(() => ScheduleCommonName); }
            set { SetProperty(() => ScheduleCommonName, value); }
        }
        public string AccessLevelCommonName
        {
            get { return GetProperty(() => AccessLevelCommonName); }
            set { SetProperty(() => AccessLevelCommonName, value); }
        }
        public string ElevatorAccessLevelCommonName
        {
            get { return GetProperty(() => ElevatorAccessLevelCommonName); }
            set { SetProperty(() => ElevatorAccessLevelCommonName, value); }
        }

        /// <summary>
        /// Callers pass null for whichever name does not apply. Door rows have no elevator access
        /// level name, and elevator rows have no schedule name.
        /// </summary>
        public AccessRightsListItemViewModel(BaseInfo item, string scheduleCommonName, string accessLevelCommonName, string elevatorAccessLevelCommonName) : base(item)
        {
            ScheduleCommonName = scheduleCommonName;
            AccessLevelCommonName = accessLevelCommonName;
            ElevatorAccessLevelCommonName = elevatorAccessLevelCommonName;
        }
    }
}
