/*
 * Door peripheral of a panel; each status flag is nullable, so any single state can stay unset.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschDoor : BoschPanelPeripheral
    {
        public BoschDoorStatus Status { get; set; }
    }

    public class BoschDoorStatus
    {
        public bool? IsUnlocked { get; set; }

        public bool? IsFaulted { get; set; }

        public bool? IsInLearnMode { get; set; }

        public bool? IsInDiagnosticMode { get; set; }
    }
}
