/*
 * Extends the door model with shunt, unlock and relock times, unlock and shunt flags, grace and
 * debounce times, and a group flag. None of these values are range-checked, so zero or negative
 * times pass through unchanged.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarDoorInfo : DoorInfo
    {
        public int ShuntTime { get; set; }
        public int UnlockTime { get; set; }
        public bool IsContinuousActive { get; set; }
        public bool UnlockOnRTE { get; set; }
        public bool ShuntOnRTE { get; set; }
        public bool NonAlarmToHost { get; set; }

        public int RelockDelay { get; set; }
        public int DoorCloseDebounceTime { get; set; }
        public int DoorOpenGraceTime { get; set; }
        public int DoorUnlockGraceTime { get; set; }
        public int AltShuntTime { get; set; }

        public bool IsGroup { get; set; }
    }
}
