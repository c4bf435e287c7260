/*
 * Point peripheral of a panel; its status combines nullable bypass and fault flags with an enum
 * state.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschPoint : BoschPanelPeripheral
    {
        public PointStatus Status { get; set; }
    }

    public class PointStatus
    {
        public bool? IsBypassed { get; set; }

        public bool? IsFaulted { get; set; }

        public PointStatusEnum Status { get; set; }
    }
}
