using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Hardware status for the hardware panel and the floor plans, and the hardware facts the editors need.
    /// </summary>
    public static partial class GlobalContext
    {
        public const string ONLINE_COLOR = "#28B542";

        public const string OFFLINE_COLOR = "#E53935";

        private static bool IsPinging(DateTime? lastPing) =>
            lastPing.HasValue && DateTime.UtcNow - lastPing.Value.ToUniversalTime() < TimeSpan.FromMilliseconds(CHECK_LAST_PING_INTERVAL);

        /// <summary>
        /// Shows a pinging device online or offline and, with connected set, every listed item linked to it as connected to it
        /// (offline with it when it is offline).
        /// </summary>
        private static void SetPingStatus(IHardwareStatus status, DateTime? lastPing, IEnumerable<IHardwareStatus> hardware, bool connected)
        {
            if (status?.Hardware == null)
                return;
            var online = IsPinging(lastPing);
            status.StatusText = online ? string.Empty : Properties.Resources.Controller_Is_Offline;
            status.StatusColor = online ? ONLINE_COLOR : OFFLINE_COLOR;
            if (!connected || hardware == null)
                return;
            foreach (var child in hardware.Where(x => x?.Hardware?.ObjectLinks != null && x.Hardware.Key != status.Hardware.Key &&
                                                      x.Hardware.ObjectLinks.Any(y => y.LinkedObjectKey == status.Hardware.Key)))
            {
                child.ConnectedTo = status.Hardware.CommonName;
                child.StatusText = status.StatusText;
                child.StatusColor = status.StatusColor;
            }
        }

        public static void SetControllerStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetPingStatus(status, (status?.Hardware as ControllerInfo)?.LastPing, hardware, connected);

        public static void SetKioskControllerStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetControllerStatus(status, hardware, connected);

        public static void SetIstarControllerStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetControllerStatus(status, hardware, connected);

        public static void SetSafrControllerStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetControllerStatus(status, hardware, connected);

        public static void SetPanelStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetPingStatus(status, (status?.Hardware as BoschPanelInfo)?.LastPing, hardware, connected);

        public static void SetGatewayStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware, bool connected) =>
            SetPingStatus(status, (status?.Hardware as EngageIpGatewayInfo)?.LastPing, hardware, connected);

        /// <summary>
        /// An Isonas controller, downstream or reader: online while the Isonas controller it belongs to pings.
        /// </summary>
        public static void SetIsonasStatus(IHardwareStatus status, IEnumerable<IHardwareStatus> hardware)
        {
            if (status?.Hardware == null)
                return;
            var controller = status.Hardware as ControllerInfo ?? hardware?
                .Select(x => x?.Hardware).OfType<IsonasRCInfo>()
                .FirstOrDefault(x => status.Hardware.ObjectLinks?.Any(y => y.LinkedObjectKey == x.Key) == true);
            SetPingStatus(status, controller?.LastPing, hardware, false);
            if (controller != null && status.Hardware != controller)
                status.ConnectedTo = controller.CommonName;
        }

        /// <summary>
        /// Sets the status of every listed item from the devices that ping (controllers, intrusion panels, gateways) and
        /// returns them as the list the panel shows.
        /// </summary>
        public static ObservableCollection<IHardwareStatus> SetHardwareStatus(IEnumerable<IHardwareStatus> hardware, bool connected)
        {
            var items = hardware.ToList();
            foreach (var item in items.Where(x => !(x?.Hardware is ControllerInfo || x?.Hardware is BoschPanelInfo || x?.Hardware is EngageIpGatewayInfo)))
            {
                item.StatusText = string.Empty;
                item.StatusColor = ONLINE_COLOR;
            }
            foreach (var item in items)
            {
                if (item?.Hardware is IsonasRCInfo || item?.Hardware is IsonasDownstreamInfo || item?.Hardware is IsonasReaderInfo)
                    SetIsonasStatus(item, items);
                else if (item?.Hardware is BoschPanelInfo)
                    SetPanelStatus(item, items, connected);
                else if (item?.Hardware is EngageIpGatewayInfo)
                    SetGatewayStatus(item, items, connected);
                else if (item?.Hardware is ControllerInfo)
                    SetControllerStatus(item, items, connected);
            }
            return new ObservableCollection<IHardwareStatus>(items);
        }

        /// <summary>
        /// A hardware status event: the items it links to get its message as their latest status.
        /// </summary>
        public static void SetHardwareStatus(EventMessageReceived message, IEnumerable<IHardwareStatus> hardware)
        {
            var data = message?.Data;
            if (data?.ObjectLinks == null || data.EventTypeKey == null ||
                !new[] { HardwareStatusChangedEventType?.Key, BoschHardwareStatusChangedEventType?.Key, EngageHardwareStatusChangedEventType?.Key }.Contains(data.EventTypeKey))
                return;
            foreach (var item in hardware.Where(x => x?.Hardware != null && data.ObjectLinks.Any(y => y.LinkedObjectKey == x.Hardware.Key)))
            {
                item.Status.Insert(0, new HardwareStatus { Text = data.MessageShort, Type = item.HardwareType });
                item.StatusText = data.MessageShort;
            }
        }

        /// <summary>
        /// A series 3 board (its firmware version starts with 3), which takes the "_3" firmware.
        /// </summary>
        public static bool IsSeries3(DorveviaDownstreamInfo downstream) => downstream?.Version?.StartsWith("3") ?? false;

        /// <summary>
        /// How many readers, inputs and outputs a downstream board has, and their addresses (as the driver sets the boards up).
        /// </summary>
        public static HardwareMappingModel GetHardwareMappingForDownstream(DownstreamInfo downstream)
        {
            int inputs, outputs, readers;
            switch (downstream?.GetType().Name)
            {
                case "Ep1501OnBoardInfo": case "Lp1501OnBoardInfo": case "Mp1501OnBoardInfo": inputs = 2; outputs = 2; readers = 2; break;
                case "Ep1502OnBoardInfo": case "Lp3202OnBoardInfo": case "Mp1502OnBoardInfo": inputs = 8; outputs = 4; readers = 2; break;
                case "Ep4502OnBoardInfo": case "Lp4502OnBoardInfo": case "Mp4502OnBoardInfo": inputs = 8; outputs = 4; readers = 2; break;
                case "Mr50Info": inputs = 2; outputs = 2; readers = 1; break;
                case "Mr52Info": inputs = 8; outputs = 6; readers = 2; break;
                case "Mr51EInfo": inputs = 4; outputs = 2; readers = 2; break;
                case "Mr16InInfo": inputs = 16; outputs = 2; readers = 0; break;
                case "Mr16OutInfo": inputs = 0; outputs = 16; readers = 0; break;
                case "FnM510InInfo": inputs = 10; outputs = 0; readers = 0; break;
                case "FnM52RpInfo": case "FnM52SrpInfo": inputs = 4; outputs = 6; readers = 2; break;
                case "FnM516DoInfo": case "FnM516DorInfo": inputs = 0; outputs = 16; readers = 0; break;
                case "FnM58RpInfo": inputs = 16; outputs = 8; readers = 8; break;
                case "FnM5_2KInfo": inputs = 18; outputs = 12; readers = 4; break;
                case "Pw5K1R1Info": case "Pro32R1Info": inputs = 2; outputs = 2; readers = 1; break;
                case "Pw6K1R2Info": inputs = 8; outputs = 6; readers = 2; break;
                case "Pw6K1InInfo": inputs = 16; outputs = 2; readers = 0; break;
                case "Pw6K1OutInfo": inputs = 0; outputs = 16; readers = 0; break;
                case "AperioHubInfo": inputs = 24; outputs = 8; readers = 8; break;
                case "Pim400Info": inputs = 32; outputs = 16; readers = 16; break;
                case "NdeGatewayInfo": inputs = 20; outputs = 10; readers = 10; break;
                case "Ac_1PInfo": inputs = 5; outputs = 2; readers = 1; break;
                case "Ac_1Info": inputs = 3; outputs = 2; readers = 1; break;
                default: inputs = 0; outputs = 0; readers = 0; break;
            }
            return new HardwareMappingModel
            {
                MaxInputs = inputs,
                MaxOutputs = outputs,
                MaxReaders = readers,
                InputMappings = Enumerable.Range(0, inputs).Select(x => new HardwareMappingItemModel { PeripheralAddress = x, PeripheralType = "Input" }).ToArray(),
                OutputMappings = Enumerable.Range(0, outputs).Select(x => new HardwareMappingItemModel { PeripheralAddress = x, PeripheralType = "Output" }).ToArray(),
                ReaderMappings = Enumerable.Range(0, readers).Select(x => new HardwareMappingItemModel { ReaderAddress = x, PeripheralAddress = x, PeripheralType = "Reader" }).ToArray()
            };
        }

        /// <summary>
        /// The alarm priorities the folder's instance defines (generic objects of type AlarmPriorityDefault).
        /// </summary>
        public static async Task<ObservableCollection<AlarmPriorityDefaultItemViewModel>> GetAlarmPriorityDefaults(FolderInfo folder)
        {
            var items = await Client.GetGenericsAsync(folder, "AlarmPriorityDefault");
            return new ObservableCollection<AlarmPriorityDefaultItemViewModel>(items.Select(x => new AlarmPriorityDefaultItemViewModel(x)));
        }

        /// <summary>
        /// Adds an Engage device found on a site or gateway to the folder: readers as Engage readers, anything else as a gateway.
        /// </summary>
        public static async Task<EngageDeviceInfo> AddEngageDevice(FolderInfo folder, EngageDeviceInfo device)
        {
            if (device is EngageIpGatewayInfo gateway)
                return await Client.AddEngageIpGatewayAsync(folder, gateway);
            return await Client.AddEngageReaderAsync(folder, (EngageReaderInfo)device);
        }

        /// <summary>
        /// The web address of a camera a plug-in imported: the plug-in's camera (kept in the camera's metadata under the
        /// plug-in's name) carries it as its Metadata.
        /// </summary>
        public static string GetUrl(CameraInfo camera)
        {
            var values = camera?.Metadata?.FirstOrDefault(x => x.Application == camera.PluginId)?.Values;
            return values == null ? null : JsonConvert.DeserializeObject<Camera>(values)?.Metadata;
        }
    }
}
