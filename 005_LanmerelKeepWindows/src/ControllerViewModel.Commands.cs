/*
 * Handles live event messages for one controller document and turns user actions into command
 * events. Events that modify this controller either take a new firmware version and reload
 * packages, or are dropped when they only concern image pointers or active ports. Hardware-status
 * events for this controller set IsUpdating from a JSON status payload. Command methods publish to
 * the controller's folder with this controller's item linked; the firmware, OEM and package
 * commands set IsUpdating before publishing. Downstream and local-area actions change local state
 * or send messenger requests instead, and CanSave and CanSaveClose share one rule.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Events that change this controller's version, or that carry image-pointer or active-port
        /// data, return early and never reach the base handler; every other message, including
        /// hardware-status events, reaches base.OnEventMessageReceived at the end.
        /// </summary>
        protected override void OnEventMessageReceived(EventMessageReceived message)
        {
            // EventModifiedItem
            var modified = new ObjectModifiedModel(message);
            // Both the message's own key and the modified object's key must equal this document's
            // Key. A null MessageKey skips the block even when Key is also null.
            if (modified.MessageKey != null && modified.MessageKey == this.Key &&
                modified.Key == this.Key)
            {
                // Firmware Version
                string version = modified.Data.Any(x => x.Key == "Version" && x.Value is string) ?
                    (string)modified.Data.Single((x) => x.Key == "Version").Value : null;
                // A version is used only when a "Version" entry holds a string and differs from
                // the current one. For example, "2.1" arriving while Version is "2.0" updates it
                // and reloads packages; the same "2.0" falls through to the image-pointer check.
                if (version != null && version != this.Version)
                {
                    // The assignment is queued through the dispatcher service and runs later. If
                    // that service is null the version is not set, but LoadPackages below still
                    // runs.
                    this.DispatcherService?.BeginInvoke(new Action(() => this.Version = version));
                    this.LoadPackages();
                    return;
                }
                else
                {
                    // Image Pointer
                    if (ObjectPersistence.BsonBase64To<System.Dynamic.ExpandoObject>(
                        message.Data.EventDataBsonBase64).Any(x => (x.Key == "Types" &&
                        x.Value is IEnumerable<object> && ((IEnumerable<object>)x.Value).Contains("ImagePointer")) ||
                        (x.Value is IEnumerable<object> && ((IEnumerable<object>)x.Value).Contains("ActivePort"))))
                    {
                        // The raw event data is matched in two ways: a "Types" list containing
                        // "ImagePointer", or any list-valued entry containing "ActivePort". A
                        // match ends handling here.
                        return;
                    }
                }
            }
            // When the hardware-status event type is null, this block is skipped and the message
            // goes straight to the base handler.
            if (GlobalContext.HardwareStatusChangedEventType != null &&
                message.Data.EventTypeKey == GlobalContext.HardwareStatusChangedEventType.Key)
            {
                var data = ObjectPersistence.BsonBase64To<dynamic>(
                    message.Data.EventDataBsonBase64);
                // A missing HardwareKey becomes an empty string, so it can only match an empty
                // Key.
                var hardwareKey = ((string)data["HardwareKey"]) ?? string.Empty;
                // ToString turns a non-string Status into text. A null or empty status leaves
                // IsUpdating unchanged.
                string status = ((string)data["Status"]?.ToString());
                if (hardwareKey == Key && !string.IsNullOrEmpty(status))
                {
                    // The status text is parsed as JSON into ControllerStatusItem. A missing
                    // IsUpdating counts as false, which ends an update started by the command
                    // methods.
                    var item = JsonConvert.DeserializeObject<ControllerStatusItem>(status);
                    IsUpdating = item.IsUpdating ?? false;
                }
            }
            base.OnEventMessageReceived(message);
        }

        /// <summary>
        /// Each controller command publishes to the "DorveviaCommands" event type with a moniker
        /// naming the command, linked to this controller as "Controller". A failed publish is shown
        /// to the user and not rethrown.
        /// </summary>
        public async Task ClearAndReloadCards()
        {
            try
            {
                // The clear-and-reload payload names the controller by both common name and key,
                // in addition to the link.
                await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-clearAndReload" }, DateTime.UtcNow,
                        new
                        {
                            DorveviaController = base.Item.CommonName,
                            DorveviaControllerKey = base.Item.Key
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ControllerViewModel", "ClearAndReloadCards"),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task RebootController()
        {
            try
            {
                // Reboot sends an empty payload, so the "Controller" link is the only thing that
                // identifies the target.
                await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:reboot" }, DateTime.UtcNow,
                        new { },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ControllerViewModel", "RebootController"),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task PushControllerDatabase()
        {
            try
            {
                // This uses the same payload shape as clear-and-reload and differs only in the
                // command moniker.
                await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-downloadDB" }, DateTime.UtcNow,
                        new
                        {
                            DorveviaController = base.Item.CommonName,
                            DorveviaControllerKey = base.Item.Key
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ControllerViewModel", "PushControllerDatabase"),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public void AddDownstream(CommunicationPortDefinitionItem communicationPortDefinition, Type downstreamType)
        {
            // The refresh request for communication port definitions under this controller's key
            // is sent before the document request.
            Messenger.Default.Send(new RefreshRequired { FolderKey = Item.Key, ForType = typeof(CommunicationPortDefinitionItem) });
            // No document key is given here, while ViewDownstream passes the existing downstream's
            // key. The factory builds the new downstream from the port definition and the type
            // chosen by the caller.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await DownstreamViewModel.Create(Folder, (ControllerInfo)Item, communicationPortDefinition, downstreamType)
            });
        }

        public void ViewDownstream(CommunicationPortDefinitionItem communicationPortDefinition, DorveviaDownstreamInfo downstream)
        {
            // The factory receives the existing downstream object instead of a type. The
            // controller item is cast to ControllerInfo for both methods.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = downstream.Key,
                ViewModelFactory = async () => await DownstreamViewModel.Create(Folder, (ControllerInfo)Item, communicationPortDefinition, downstream)
            });
        }

        public void AddLocalArea()
        {
            // New areas start enabled. They are only added to the local collection; nothing is
            // published here.
            this.LocalAreas.Add(LocalAreaViewModel.Create(new LocalAreaInfo { IsEnabled = true }));
        }
        public void DeleteLocalArea(LocalAreaViewModel localArea)
        {
            // Removal affects only the local collection.
            this.LocalAreas.Remove(localArea);
        }

        public async Task SetOccupancy(LocalAreaViewModel localArea)
        {
            // Only an Ok result publishes the command, so a cancelled dialog sends nothing.
            var vm = InputDialogViewModel<OccupancyModel>.ShowDialog(Properties.Resources.Set_Occupancy, new OccupancyModel(), true);
            if (vm.ButtonResult == PromptButtons.Ok)
            {
                // The command links both the controller and the chosen area, and the count comes
                // from the dialog. There is no try/catch, so a failed publish reaches the caller.
                await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-setAreaOccupancy" }, DateTime.UtcNow, new
                {
                    Count = vm.Model.Occupancy
                },
                new ObjectLinkItem[] { Item.AsObjectLink("Controller"), localArea.Item.AsObjectLink("LocalArea") });
            }
        }

        public async Task UpdateFirmware()
        {
            // IsUpdating becomes true before the dialog opens and stays true while it is shown. A
            // non-Ok result sets it back to false.
            IsUpdating = true;
            var viewModel = await UpdateControllerFirmwareViewModel.ShowDialog(this.Folder, this.Version, this.Item);
            try
            {
                if (viewModel.Result == PromptButtons.Ok)
                {
                    // The payload carries the version picked in the dialog, not the controller's
                    // current Version.
                    await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-updateController" }, DateTime.UtcNow,
                        new
                        {
                            DorveviaController = base.Item.CommonName,
                            DorveviaControllerKey = base.Item.Key,
                            Version = viewModel.Version
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
                }
                else { IsUpdating = false; }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ControllerViewModel", "UpdateFirmware"),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task UpdateOEM()
        {
            try
            {
                // IsUpdating is set inside the try, so the catch below can reset it.
                IsUpdating = true;
                if (Item != null)
                {
                    await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:Change-OEM-Code" }, DateTime.UtcNow,
                        new
                        {
                            DorveviaController = base.Item.CommonName,
                            DorveviaControllerKey = base.Item.Key
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
                    // The 1500 ms pause gives the OEM-code change time to land before the metadata
                    // is read back. The wait is awaited, so the calling thread stays free.
                    await Task.Delay(1500);
                    // After the pause, the "OEM Code" metadata is read back from the server for
                    // this item.
                    var item = await GlobalContext.Client.GetMetadataAsync<System.Dynamic.ExpandoObject>(Item, "OEM Code");
                    // The value of the first metadata entry becomes the OEM code, and its change
                    // is raised explicitly.
                    this.OemCode = item?.FirstOrDefault().Value.ToString() ?? null;
                    RaisePropertiesChanged(nameof(OemCode));
                    // IsDirty is cleared after the read-back, so the refreshed code alone does not
                    // enable Save.
                    if (this.IsDirty) { this.IsDirty = false; }
                    IsUpdating = false;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only passed to HandleException, and no message box is shown,
                // unlike the other commands.
                GlobalContext.HandleException(ex, "ControllerViewModel", "UpdateOEM");
                IsUpdating = false;
            }
        }

        public async Task InstallHIDEmbeddedAuthenticationModule()
        {
            IsUpdating = true;
            // The package name is fixed. IsUpdating is not reset here; the hardware-status handler
            // above sets it again from the reported status. There is no catch, so publish failures
            // reach the caller.
            await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:installPackage" }, DateTime.UtcNow,
                        new
                        {
                            PackageName = "pivCLASS-Embedded-Auth"
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
        }

        public async Task RemoveHIDEmbeddedAuthenticationModule()
        {
            IsUpdating = true;
            // This mirrors the install command with the remove moniker and the same fixed package
            // name.
            await GlobalContext.Client.PublishEventAsync(this.Folder, "DorveviaCommands",
                        new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:removePackage" }, DateTime.UtcNow,
                        new
                        {
                            PackageName = "pivCLASS-Embedded-Auth"
                        },
                        new ObjectLinkItem[] { Item.AsObjectLink("Controller") });
        }

        public override bool CanSave()
        {
            // IsDirty or any change tracker makes this true on its own. Otherwise the custom form
            // must be dirty, no save or delete may be running, and the user needs create
            // permission when Key is null or update permission when Key is set. For example, a
            // clean new controller with a dirty custom form and create permission can be saved.
            return this.IsDirty || this.ChangeTrackers.Any() ||
                (this.IsCustomFormDirty && !this.IsSaving && !this.IsDeleting &&
                ((this.Key == null && GlobalContext.HasCreatePermission("Controller")) ||
                (this.Key != null && GlobalContext.HasUpdatePermission("Controller"))));
        }

        public override bool CanSaveClose()
        {
            // This is the same expression as CanSave, so both commands are enabled together.
            return this.IsDirty || this.ChangeTrackers.Any() ||
                (this.IsCustomFormDirty && !this.IsSaving && !this.IsDeleting &&
                ((this.Key == null && GlobalContext.HasCreatePermission("Controller")) ||
                (this.Key != null && GlobalContext.HasUpdatePermission("Controller"))));
        }
    }
}
