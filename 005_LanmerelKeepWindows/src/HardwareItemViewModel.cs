/*
 * Wraps one hardware record from the web API model as a view model row for the hardware grid. It
 * carries status text, colour, connection and a status list, and derives a display category,
 * HardwareType, from the record's runtime type. Instances come only through Create, which uses the
 * DevExpress POCO ViewModelSource so the virtual properties raise change notifications.
 * HardwareView filters rows by comparing HardwareType to the same resource strings, so the labels
 * here and there must stay in step.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class HardwareItemViewModel : InfoViewModel<BaseInfo>, IHardwareStatus
    {
        #region Public Properties
        /// <summary>
        /// Exposes the base class Item under a hardware-specific name; it is read-only and has no
        /// separate storage.
        /// </summary>
        public BaseInfo Hardware
        {
            get { return Item; }
        }

        public virtual string StatusText { get; set; }

        public virtual string StatusColor { get; set; }

        public bool IsOtisDestinationDownstream { get; set; }

        public bool IsThyssenkruppDestinationDownstream { get; set; }

        public virtual string ConnectedTo { get; set; }

        /// <summary>
        /// Starts as an empty collection, so readers can enumerate it without a null check unless
        /// something assigns null.
        /// </summary>
        public virtual ObservableCollection<HardwareStatus> Status { get; set; } = new ObservableCollection<HardwareStatus>();

        public virtual bool IsAdded { get; set; }

        public string HardwareType
        {
            get
            {
                // Checks run in order and the first match wins, so a type that passed two tests
                // would get the earlier label.
                if (Item is ControllerInfo)
                    return Properties.Resources.Controllers;
                if (Item is DownstreamInfo)
                    return Properties.Resources.Downstreams;
                if (Item is DorveviaReaderInfo ||
                    Item is EngageReaderInfo ||
                    Item is IsonasReaderInfo ||
                    Item is iStarReaderInfo ||
                    Item is iStarDoorInfo ||
                    Item is SafrReaderInfo)
                    return Properties.Resources.Readers;
                if (Item is DorveviaInputInfo)
                    return Properties.Resources.Inputs;
                if (Item is DorveviaOutputInfo)
                    return Properties.Resources.Outputs;
                if (Item is BoschPanelInfo)
                    return Properties.Resources.Panels;
                if (Item is BoschAreaInfo)
                    return Properties.Resources.Areas;
                if (Item is BoschPointInfo)
                    return Properties.Resources.Points;
                if (Item is BoschOutputInfo)
                    return Properties.Resources.Intrusion_Outputs;
                if (Item is CameraInfo)
                    return Properties.Resources.Cameras;
                if (Item is EngageIpGatewayInfo)
                    return Properties.Resources.Gateways;
                // A GenericInfo counts as a station only when its TypeName equals
                // "ZenitelStationInfo"; any other GenericInfo falls through to Unknown.
                if (Item is GenericInfo genaricItem && genaricItem.TypeName == "ZenitelStationInfo")
                    return Properties.Resources.Stations;
                return Properties.Resources.Unknown;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so Image is reachable only through an IHardwareStatus
        /// reference and not on the view model itself.
        /// </summary>
        byte[] IHardwareStatus.Image { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected so that callers go through Create rather than building an instance without the
        /// generated notifying subclass.
        /// </summary>
        protected HardwareItemViewModel(BaseInfo hardware) : base(hardware) { }

        /// <summary>
        /// Create instance of HardwareItemViewModel
        /// </summary>
        /// <param name="hardware">Hardware item</param>
        /// <returns>new instance</returns>
        public static HardwareItemViewModel Create(BaseInfo hardware)
        {
            return ViewModelSource.Create(() => new HardwareItemViewModel(hardware));
        }
        #endregion
    }
}
