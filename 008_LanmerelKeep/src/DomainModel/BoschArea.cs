/*
 * Area peripheral of a panel whose status holds a readiness flag and arm state.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschArea : BoschPanelPeripheral
    {
        public AreaStatus Status { get; set; }
    }

    public class AreaStatus
    {
        public bool? IsReadyToArm { get; set; }

        public AreaStatusEnum ArmStatus { get; set; }
    }
}
