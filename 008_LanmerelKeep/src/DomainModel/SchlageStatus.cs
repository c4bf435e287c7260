/*
 * Plain bool flags for lock conditions such as deadbolt, motor stall, clutch, low and critical
 * battery, tamper, keyswitch and RFLoss; unlike the nullable status types, each one is false when
 * unset.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class SchlageStatus
    {
        public bool IsIPBActive { get; set; }
        public bool IsDeadboltActive { get; set; }
        public bool IsRequesttoEnterActive { get; set; }
        public bool IsMotorStallActive { get; set; }
        public bool IsLockClutchActive { get; set; }
        public bool IsLowBatteryActive { get; set; }
        public bool IsCriticalBatteryActive { get; set; }
        public bool IsBezelTamperActive { get; set; }
        public bool IsKeyswitchActive { get; set; }
        public bool IsRFLossActive { get; set; }
        public bool IsMagneticTamperActive { get; set; }
    }
}
