using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class PanelStatusItem
    {
        public bool? IsOnline { get; set; }
        public bool? IsBatteryLow { get; set; }
    }

    public class AreaStatusItem
    {
        public bool? IsReadyToArm { get; set; }
        public AreaStatusEnum ArmStatus { get; set; }
    }

    public class PointStatusItem
    {
        public bool? IsBypassed { get; set; }
        public bool? IsFaulted { get; set; }
        public PointStatusEnum Status { get; set; }
    }

    public class BoschDoorStatusItem
    {
        public bool? IsUnlocked { get; set; }
        public bool? IsFaulted { get; set; }
        public bool? IsInLearnMode { get; set; }
        public bool? IsInDiagnosticMode { get; set; }
    }

    public class BoschOutputStatusItem
    {
        public bool? IsActivated { get; set; }
    }
}
