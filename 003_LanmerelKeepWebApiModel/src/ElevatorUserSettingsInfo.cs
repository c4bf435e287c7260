using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ElevatorUserSettingsInfo : Item
    {
        public string ControllerKey { get; set; }
    }

    public class KoneElevatorUserSettingsInfo : ElevatorUserSettingsInfo
    {
        public KoneCardHolderFlags CardHolderFlags { get; set; }
        public KoneFloorDefaultType DefaultFloorType { get; set; }
        public int DefaultFloor { get; set; }
        public string KoneCabinAccessId { get; set; }
    }

    public class OtisElevatorUserSettingsInfo : ElevatorUserSettingsInfo
    {
        public OtisCardHolderFlags CardHolderFlags { get; set; }
        public OtisFloorDefaultType DefaultFloorType { get; set; }
        public int DefaultFloor { get; set; }
    }

    public class ThyssenKruppElevatorUserSettingsInfo : ElevatorUserSettingsInfo
    {
        public ThyssenKruppCardHolderFlags CardHolderFlags { get; set; }
        public int CarPreference { get; set; }
    }

    public class MitsubishiElevatorUserSettingsInfo : ElevatorUserSettingsInfo
    {
        public MitsubishiFloorDefaultType DefaultFloorType { get; set; }
        public int DefaultFloor { get; set; }
        public MitsubishiCardHolderFlags CardHolderFlags { get; set; }
    }
}
