using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The applications and event types the client recognises events by, looked up once after
    /// login. An application or event type the server does not hold stays null.
    /// </summary>
    public static partial class GlobalContext
    {
        public static AppInfo KeepApiApp { get; private set; }
        public static AppInfo DorveviaServiceApp { get; private set; }
        public static AppInfo DorveviaCommandsApp { get; private set; }
        public static AppInfo BoschServiceApp { get; private set; }
        public static AppInfo EngageServiceApp { get; private set; }
        public static AppInfo ZenitelServiceApp { get; private set; }
        public static AppInfo KeepImageCaptureApp { get; private set; }

        public static EventTypeInfo ObjectModifiedEvent { get; private set; }
        public static EventTypeInfo AddedAlarmAckEventType { get; private set; }
        public static EventTypeInfo VisitorStatusChanged { get; private set; }
        public static EventTypeInfo EnabledTFAEventType { get; private set; }
        public static EventTypeInfo RemovedTFAEventType { get; private set; }
        public static EventTypeInfo FolderObliterated { get; private set; }
        public static EventTypeInfo AccessGrantedEventType { get; private set; }
        public static EventTypeInfo AccessDeniedEventType { get; private set; }
        public static EventTypeInfo HardwareStatusChangedEventType { get; private set; }
        public static EventTypeInfo PulseEventType { get; private set; }
        public static EventTypeInfo WaitingForHostConfirmationEventType { get; private set; }
        public static EventTypeInfo OsdpCommandExecuted { get; private set; }
        public static EventTypeInfo OsdpCommandReturnEvent { get; private set; }
        public static EventTypeInfo IntegrationServiceAccessGranted { get; private set; }
        public static EventTypeInfo IntegrationServiceAccessDenied { get; private set; }
        public static EventTypeInfo BoschHardwareStatusChangedEventType { get; private set; }
        public static EventTypeInfo BoschStartImportEventType { get; private set; }
        public static EventTypeInfo BoschFinsihedImportEventType { get; private set; }
        public static EventTypeInfo EngageHardwareStatusChangedEventType { get; private set; }
        public static EventTypeInfo EngageScanStartedEventType { get; private set; }
        public static EventTypeInfo EngageScanFinishedEventType { get; private set; }

        private static async Task LoadEventTypes()
        {
            var apps = (await Client.GetAppsAsync(RootInstance)).ToList();
            AppInfo App(string apiKey) => apps.FirstOrDefault(x => x.ApiKey == apiKey);

            KeepApiApp = App("KeepApi");
            DorveviaServiceApp = App("DorveviaService");
            DorveviaCommandsApp = App("DorveviaCommands");
            BoschServiceApp = App("BoschService");
            EngageServiceApp = App("EngageService");
            ZenitelServiceApp = App("ZenitelService");
            KeepImageCaptureApp = App("KeepImageCapture");

            ObjectModifiedEvent = await EventType(KeepApiApp, "KeepApiEvents", "ObjectMod");
            AddedAlarmAckEventType = await EventType(KeepApiApp, "KeepApiEvents", "AddedAlarmAck");
            VisitorStatusChanged = await EventType(KeepApiApp, "KeepApiEvents", "VisitorStatusChanged");
            EnabledTFAEventType = await EventType(KeepApiApp, "KeepApiEvents", "EnabledTFA");
            RemovedTFAEventType = await EventType(KeepApiApp, "KeepApiEvents", "RemovedTFA");
            FolderObliterated = await EventType(KeepApiApp, "KeepApiEvents", "ObliterateFolder");
            AccessGrantedEventType = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:granted");
            AccessDeniedEventType = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:denied");
            HardwareStatusChangedEventType = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:hardwareStatus");
            PulseEventType = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:pulse");
            WaitingForHostConfirmationEventType = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:waitingForHost");
            OsdpCommandExecuted = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:osdpStatus");
            OsdpCommandReturnEvent = await EventType(DorveviaServiceApp, "DorveviaServiceEvents", "dorvevia:osdpPassthrough");
            IntegrationServiceAccessGranted = await EventType(KeepApiApp, "KeepApiEvents", "IntegrationAccessGranted");
            IntegrationServiceAccessDenied = await EventType(KeepApiApp, "KeepApiEvents", "IntegrationAccessDenied");
            BoschHardwareStatusChangedEventType = await EventType(BoschServiceApp, "BoschServiceEvents", "bosch:hardwareStatus");
            BoschStartImportEventType = await EventType(BoschServiceApp, "BoschServiceEvents", "bosch:startImport");
            BoschFinsihedImportEventType = await EventType(BoschServiceApp, "BoschServiceEvents", "bosch:finishedImport");
            EngageHardwareStatusChangedEventType = await EventType(EngageServiceApp, "EngageServiceEvents", "engage:hardwareStatus");
            EngageScanStartedEventType = await EventType(EngageServiceApp, "EngageServiceEvents", "engage:scanStarted");
            EngageScanFinishedEventType = await EventType(EngageServiceApp, "EngageServiceEvents", "engage:scanFinished");
        }

        private static async Task<EventTypeInfo> EventType(AppInfo app, string ns, string nickname)
        {
            if (app == null)
                return null;
            try
            {
                return await Client.GetEventTypeForAppByMonikerAsync(app, new MonikerItem { Namespace = ns, Nickname = nickname });
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), $"{nameof(EventType)} {nickname}");
                return null;
            }
        }
    }
}
