/*
 * Output peripheral of a panel with a nullable activation flag as status.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschOutput : BoschPanelPeripheral
    {
        public BoschOutputStatus Status { get; set; }
    }

    public class BoschOutputStatus
    {
        public bool? IsActivated { get; set; }
    }
}
