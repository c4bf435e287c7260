/*
 * Groups the settings for a reader mode change: schedule key, action, access method, manager level
 * with its on/off flag, the active trigger and procedure, and an action list.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Dorvevia.Actions;

namespace Lanmerel.Keep.Windows {
    public class ReaderModeModel {
        public string ScheduleKey { get; set; }
        public ReaderModeAction Action { get; set; }
        public ReaderModeAccessMethod AccessMethod { get; set; }
        public bool UseManagerLevel { get; set; }
        public int ManagerLevel { get; set; }
        public HgTriggerInfo ActiveHgTrigger { get; set; }
        public HgProcedureInfo ActiveHgProcedure { get; set; }
        public ActionList ActionList { get; set; }
    }
}
