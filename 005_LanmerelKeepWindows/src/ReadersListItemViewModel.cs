/*
 * Wraps one reader of any supported family as a grid row. Each column property applies only to
 * certain reader types and gives an empty string or null for the others. The list view model
 * supplies the matching Engage gateway, which ConnectedTo uses for Engage readers. For Isonas and
 * Safr readers, the constructor also rewrites the wrapped item's CommonName.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class ReadersListItemViewModel : InfoViewModel<BaseInfo>
    {

        /// <summary>
        /// This is the gateway whose links point at this reader. It is null when there is none or
        /// when the user can't read gateways.
        /// </summary>
        EngageIpGatewayInfo Gateway;
        /// <summary>
        /// Each reader family finds its connection differently: Dorvevia via its "Downstream" link,
        /// Engage via the gateway passed in, Isonas, iStar and Safr via their "Controller" link.
        /// Any other type yields null. SingleOrDefault throws if a reader has more than one link of
        /// that relation.
        /// </summary>
        public string ConnectedTo => Item is DorveviaReaderInfo ? ((DorveviaReaderInfo)Item).ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName :
             Item is EngageReaderInfo ? Gateway?.CommonName : Item is IsonasReaderInfo ? ((IsonasReaderInfo)Item).ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName : Item is iStarReaderInfo ? ((iStarReaderInfo)Item).ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName : Item is SafrReaderInfo ? ((SafrReaderInfo)Item).ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName : (string)null;

        // Dorvevia specifics
        public string OnlineAccessMethod => Item is DorveviaReaderInfo ? GlobalContext.GetOnlineAccessMethod((DorveviaReaderInfo)Item) : string.Empty;

        /// <summary>
        /// Non-Dorvevia readers show an empty string rather than null for these Dorvevia-only
        /// columns.
        /// </summary>
        public string OfflineAccessMethod => Item is DorveviaReaderInfo ? GlobalContext.GetOfflineAccessMethod((DorveviaReaderInfo)Item) : string.Empty;

        /// <summary>
        /// Like the other Dorvevia-only string columns, this delegates to GlobalContext only for
        /// Dorvevia readers.
        /// </summary>
        public string DorveviaReaderType => Item is DorveviaReaderInfo ? GlobalContext.GetDorveviaReaderType((DorveviaReaderInfo)Item) : string.Empty;

        public string ElevatorType => Item is DorveviaReaderInfo ? GlobalContext.GetElevatorType((DorveviaReaderInfo)Item) : string.Empty;

        public string DorveviaAntiPassbackType => Item is DorveviaReaderInfo ? GlobalContext.GetDorveviaAntiPassbackType((DorveviaReaderInfo)Item) : string.Empty;

        public string DorveviaKeypadType => Item is DorveviaReaderInfo ? GlobalContext.GetDorveviaKeypadType((DorveviaReaderInfo)Item) : string.Empty;

        /// <summary>
        /// This tests for OsdpReaderInfo rather than a specific family, so any OSDP reader type
        /// fills this column.
        /// </summary>
        public string VersionNumber => Item is OsdpReaderInfo ? GlobalContext.GetOSDPVersionNumber((OsdpReaderInfo)Item) : string.Empty;

        public ReadersListItemViewModel(BaseInfo reader, EngageIpGatewayInfo gateway) : base(reader)
        {
            // Gateway is assigned before anything below can read ConnectedTo.
            Gateway = gateway;

            // This sets the name on the shared model object, not just on this row. If an Isonas or
            // Safr reader has no Controller link, its CommonName becomes null.
            if (Item is IsonasReaderInfo || Item is SafrReaderInfo)
                Item.CommonName = ConnectedTo;
        }
        /// <summary>
        /// With the as-cast, a non-Dorvevia reader gives null here, so these nullable columns show
        /// blank cells rather than a default of 0 or false.
        /// </summary>
        public int? AntiPassbackTimeout => (Item as DorveviaReaderInfo)?.AntiPassbackTimeout;

        public int? StrikeMode => (Item as DorveviaReaderInfo)?.StrikeMode;

        public bool? AssumeDoorUsed => (Item as DorveviaReaderInfo)?.AssumeDoorUsed;

        public int? NumberOfFloors => (Item as DorveviaReaderInfo)?.NumberOfFloors;

        /// <summary>
        /// Only Ad300, Le, Ad400 and Aperio readers have a lock function; their enum value is shown
        /// by name. Any other type gives null.
        /// </summary>
        public string LockFunctionMode => Item is Ad300ReaderInfo ? ((Ad300ReaderInfo)Item).LockFunction.ToString() : Item is LeReaderInfo ?
            ((LeReaderInfo)Item).LockFunction.ToString() : Item is Ad400ReaderInfo ? ((Ad400ReaderInfo)Item).LockFunction.ToString() : Item is AperioReaderInfo ? ((AperioReaderInfo)Item).LockFunction.ToString() : Item is LeReaderInfo ? ((LeReaderInfo)Item).LockFunction.ToString() : null;

        public int? DoorHeldTime => (Item as DorveviaReaderInfo)?.DoorHeldTime;

        public bool? RexUnlockDoor => (Item as DorveviaReaderInfo)?.RexUnlockDoor;

        public int? NormalGrantAccessTime => (Item as DorveviaReaderInfo)?.NormalGrantAccessTime;

        public int? ExtendedGrantAccessTime => (Item as DorveviaReaderInfo)?.ExtendedGrantAccessTime;

        public int? DoorPreHeldTime => (Item as DorveviaReaderInfo)?.DoorPreHeldTime;

        public bool? IsTurnstile => (Item as DorveviaReaderInfo)?.IsTurnstile;

        public bool? RecordRexEvents => (Item as DorveviaReaderInfo)?.RecordRexEvents;

        public bool? TwoCardControl => (Item as DorveviaReaderInfo)?.TwoCardControl;

        /// <summary>
        /// Filled only when the item is an IsonosModel; otherwise it is null.
        /// </summary>
        public string IpAddress => (Item as IsonosModel)?.IpAddress;
    }
}
