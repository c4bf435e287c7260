/*
 * Sends reader commands as events and adds peripherals, slave readers and alternate readers from a
 * reader's document view. Most command methods first await GlobalContext.IsValidTarget on
 * Controller. They then publish one event carrying a command moniker, the current UTC time, a
 * payload built from Item's fields, and links to the controller and the reader. Failures pass
 * through GlobalContext.HandleException into an error box. Peripheral methods build input or
 * output view models at an address looked up in ReaderMappings for this reader's SioIndex. Slave
 * methods open a new reader document through a messenger request whose factory calls Create with
 * Folder, a downstream and Item.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Dorvevia Reader ViewModel
    /// </summary>
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Sends an request to the driver to have it unlock the reader.
        /// </summary>
        public async Task Unlock()
        {
            // Every command method follows the same shape: check that the controller is a valid
            // target, publish one event to the "DorveviaCommands" stream, and show any exception in
            // an error box instead of letting it escape to the caller.
            try
            {
                // When the controller check returns false, nothing is published and no message is
                // shown, so the command silently does nothing.
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // The payload names the reader and its controller by common name and key, and
                    // asks for UnlockForDefaultWaitTime. The link array tags the controller and
                    // the reader with the role names "Controller" and "Reader" on the published
                    // event.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem 
                        { 
                            Namespace = "DorveviaServiceCommands", 
                            Nickname = "dorvevia:command-unlock" 
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            ReaderAccessMethod = DorveviaReaderAccessMethods.UnlockForDefaultWaitTime,
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                // HandleException receives the class and method name as context, and its returned
                // text becomes the body of the error box.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Unlock"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends an request to the driver to have it lock down the reader.
        /// </summary>
        public async Task LockDown()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Differs from Unlock only in the command nickname and in the LockDown access
                    // method; the links and identifying fields are the same.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-lockDown"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            ReaderAccessMethod = DorveviaReaderAccessMethods.LockDown,
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey
                        },
                    new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "LockDown"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>Sends an request to the driver to have it reset the reader.</summary>
        public async Task Reset()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // The payload carries no ReaderAccessMethod, so the nickname alone tells the
                    // receiver which command this is.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-reset"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Reset"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends an request to the driver to put the reader into linking mode using deperecated instructions.
        /// </summary>
        public async Task StartLinkingMode()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Uses the same payload shape as Reset and differs only in the nickname.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-startLinkingMode"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Reset"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sends an request to the driver to exit linking mode for the reader using deprecated instructions.
        /// </summary>
        public async Task AbortLinkingMode()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Identical to StartLinkingMode except for the abort nickname, so the two
                    // calls pair by moniker rather than by payload.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-abortLinkingMode"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Reset"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Displays the OSDP Passthrough dialog for the reader.
        /// </summary>
        public async Task OSDPPassthrough()
        {
            try
            {
                // The cast uses "as", so a reader of any other type reaches ShowDialog as null
                // rather than throwing here. No controller check is made before the dialog opens.
                await OSDPPassthroughViewModel.ShowDialog(Item as OsdpReaderInfo, Folder);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Reset"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>Displays the Simulate Card Read dialog for the reader</summary>
        public async void SimulateCardRead()
        {
            // Returns void, so callers cannot await it or observe its completion. The dialog opens
            // only after the controller check passes.
            if (await GlobalContext.IsValidTarget(Controller))
            {
                SimulateCardReadViewModel.ShowDialog(Folder, Item);
            }
        }

        /// <summary>
        /// Masks the door forced open.
        /// </summary>
        public async Task MaskDoorForcedOpen()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Forced-open and held-open masking use different nicknames. Masking and
                    // unmasking share a nickname and differ only by the MaskState string, here
                    // "Mask".
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:forced-open-masking"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey,
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            MaskState = "Mask"
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Unlock"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Masks the door held open.
        /// </summary>
        public async Task MaskDoorHeldOpen()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Same nickname as UnmaskDoorHeldOpen; the "Mask" value in MaskState is what
                    // separates the two requests.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:held-open-masking"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey,
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            MaskState = "Mask"
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Unlock"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Unmasks the door forced open.
        /// </summary>
        public async Task UnmaskDoorForcedOpen()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // Reuses the forced-open masking nickname from MaskDoorForcedOpen, with
                    // MaskState "Unmask" telling the receiver to clear the mask.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:forced-open-masking"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey,
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            MaskState = "Unmask"
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Unlock"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Unmasks the door held open.
        /// </summary>
        public async Task UnmaskDoorHeldOpen()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    // The held-open counterpart of the forced-open unmask: same payload fields,
                    // with MaskState "Unmask".
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:held-open-masking"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            ControllerCommonName = Item.ControllerCommonName,
                            ControllerKey = Item.ControllerKey,
                            CommonName = Item.CommonName,
                            ObjectKey = Item.Key,
                            MaskState = "Unmask"
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "Unlock"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Updates the firmware for the reader.
        /// </summary>
        public async Task UpdateFirmware()
        {
            try
            {
                // No controller check is made here. The payload depends on the reader's runtime
                // type, and a reader that is neither type publishes nothing and shows no message.
                if (Item is Ad300ReaderInfo)
                {
                    // For this reader type the payload holds only the common name, with no key or
                    // component choice.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-updateReaderFirmware"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
                else if (Item is Ad400ReaderInfo)
                {
                    // before sending the update, we must know if they want to update just the reader
                    // or the door controller as well.
                    var viewModel = SelectAdFirmwareViewModel.ShowDialog();
                    // Cancelling the selection dialog returns before anything is published.
                    if (viewModel.IsCanceled)
                    {
                        return;
                    }

                    // The component chosen in the dialog is forwarded unchanged as the Reader
                    // field of the payload.
                    var reader = viewModel.Reader;

                    // Same moniker and links as the other branch; only the extra Reader field
                    // differs.
                    await GlobalContext.Client.PublishEventAsync(
                        Folder,
                        "DorveviaCommands",
                        new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-updateReaderFirmware"
                        },
                        DateTime.UtcNow,
                        new
                        {
                            CommonName = Item.CommonName,
                            Reader = reader
                        },
                        new[] { Controller.AsObjectLink("Controller"), Item.AsObjectLink("Reader") });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "UpdateFirmware"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        #region Peripheral Methods

        /// <summary>
        /// Adds the request to exit to the current reader.
        /// </summary>
        public async Task AddRex()
        {
            // The address comes from GetPeripheralAddress("REX") and is null when no mapping
            // matches this reader. The fourth argument is passed as null, and Downstream is passed
            // as it stands.
            var rex = await InputViewModel.Create(
                Folder,
                Item,
                ReaderPeripheralTypes.Rex,
                null,
                Downstream, GetPeripheralAddress("REX"));
            // Loading is awaited before the view model is stored in Rex, so the property is set
            // only after Loaded completes.
            await rex.Loaded();

            Rex = rex;
            // The name is the resource prefix, a space, and this reader's CommonName at the time
            // of the call.
            Rex.CommonName = $"{Resources.Rex_for} {CommonName}";

            // IsInitialized separates a user action, which switches to the new tab, from startup
            // loading, which leaves the peripheral marked clean.
            if (IsInitialized)
            {
                SelectedTab = Tab.REX;
            }
            else
            {
                // if we're loading the view at startup we dont need to mark this as dirty, we want to revert
                // to "clean" sattus
                Rex.IsDirty = false;
            }
        }

        /// <summary>
        /// Adds the door contact to the current reader.
        /// </summary>
        public async Task AddContact()
        {
            var contact = await InputViewModel.Create(
                Folder,
                Item,
                ReaderPeripheralTypes.Contact,
                null,
                Downstream, GetPeripheralAddress("Door Contact"));

            // The enabled or disabled text is taken from AssumeDoorUsed before the await, so it
            // reflects the value at the moment AddContact was called.
            var assumeDoorUsedState = AssumeDoorUsed ? Resources.Enabled : Resources.Disabled;

            // Awaited before assigning Contact, so the property holds a fully loaded view model.
            await contact.Loaded();

            Contact = contact;
            // Built the same way as the other peripherals: resource prefix, a space, then the
            // reader's CommonName.
            Contact.CommonName = $"{Resources.Door_Contact_for} {CommonName}";

            // Only a user-initiated add shows the reminder. The state text is lowercased and
            // placed after the reminder text, ending with a period.
            if (IsInitialized)
            {
                SelectedTab = Tab.DoorContact;
                DXMessageBox.Show(
                    $"{Resources.Assume_Door_Used_Reminder} {assumeDoorUsedState.ToLower()}.", 
                    Resources.Reminder,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.OK);
            }
            else
            {
                // if we're loading the view at startup we dont need to mark this as dirty, we want to revert
                // to "clean" sattus
                Contact.IsDirty = false;
            }
        }

        /// <summary>
        /// Adds the strike to the current reader.
        /// </summary>
        public async Task AddStrike()
        {
            // Strikes use OutputViewModel, where REX and door contact use InputViewModel. The
            // address is looked up under the "Strike" mapping type.
            var strike = await OutputViewModel.Create(
                Folder,
                Item,
                ReaderPeripheralTypes.Strike,
                null,
                Downstream, GetPeripheralAddress("Strike"));

            // Awaited before assigning Strike, matching the order used by AddRex and AddContact.
            await strike.Loaded();

            Strike = strike;
            Strike.CommonName = $"{Resources.Strike_for} {CommonName}";

            // As with the other peripherals, startup loading clears IsDirty instead of switching
            // tabs.
            if (IsInitialized)
            {
                SelectedTab = Tab.Strike;
            }
            else
            {
                // if we're loading the view at startup we dont need to mark this as dirty, we want to revert
                // to "clean" sattus
                Strike.IsDirty = false;
            }
        }

        /// <summary>
        /// Gets the address of the peripheral.
        /// </summary>
        public int? GetPeripheralAddress(string peripheralType)
        {
            // Matches mappings by exact peripheral type string and by ReaderAddress equal to this
            // reader's SioIndex. For example, with "Strike" mappings at reader addresses 0 and 1
            // and a SioIndex of 1, the second mapping is chosen. SingleOrDefault gives null when
            // nothing matches and throws InvalidOperationException when more than one matches.
            var mapping = ReaderMappings.Where(x => 
                x.PeripheralType == peripheralType && 
                x.ReaderAddress == SioIndex).SingleOrDefault();

            // No match gives a null address, which the Add methods pass straight to Create.
            return mapping == null ? (int?)null : mapping.PeripheralAddress;
        }

        #endregion

        #region Slave Methods

        /// <summary>
        /// Add slave as an async command.
        /// </summary>
        public async void AddSlave()
        {
            try
            {
                // Downstream is fetched only when it was not supplied and is stored back, so later
                // calls skip the lookup.
                if (Downstream == null)
                {
                    // we weren't passed a downstrean, likely because this reader is an old one and doesnt have an neon
                    // entry for its downstream yet; grab it from the DB... If the AD400 is Series 2 and not prweviously
                    // connected then the add slave button will be disabled in the DetailsView.cs
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Downstream");
                    // Keeps the connected objects that are DorveviaDownstreamInfo. None gives
                    // null, and more than one throws, which the catch below turns into an error
                    // box.
                    Downstream = objects.OfType<DorveviaDownstreamInfo>().SingleOrDefault();
                }

                // The factory runs when the receiver invokes it, not now. It reads the Downstream
                // property at that time, passes null as the third argument, and passes this Item
                // as the fourth.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = null,
                    ViewModelFactory = async () =>
                        await Create(Folder, Downstream, null, Item, null, Tab.Default)
                });
            }
            catch (Exception ex)
            {
                
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "AddSlave"),
                Resources.Error,
                MessageBoxButton.OK,
                MessageBoxImage.Error,
                MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Returns true when at least one address from 0 to MaxReaders - 1 is not taken by an
        /// existing reader's SioIndex and is not excluded for this downstream type.
        /// </summary>
        public async Task<bool> DownstreamHasAvailableAddress(DorveviaDownstreamInfo downstream)
        {
            try
            {
                // The peripherals are materialised once, so the type-specific branch below
                // enumerates a list rather than repeating the call.
                var peripherals = (await GlobalContext.Client.GetPeripheralsForDownstreamAsync(downstream)).ToList();
                // MaxReaders from this mapping sets the size of the address range checked below.
                var mapping = GlobalContext.GetHardwareMappingForDownstream(downstream);
                bool hasAvailableAddress = false;

                // For this type, address 1 is never counted as free. For example, with MaxReaders
                // 2 and a reader at 0, the range {0,1} loses 0 and then 1, leaving nothing, so the
                // result is false.
                if (downstream is Ep1501OnBoardInfo)
                {
                    hasAvailableAddress = Enumerable.Range(0, mapping.MaxReaders)
                        .Except(peripherals.OfType<DorveviaReaderInfo>().Select(x => (x as DorveviaPeripheralInfo).SioIndex))
                        .Except(new[] { 1 })
                        .Any();
                }
                else if (downstream is Rim2EInfo)
                {
                    // Addresses 2 and 3 are excluded. For example, with MaxReaders 4 and readers
                    // at 0 and 1, every address is removed, so the result is false.
                    hasAvailableAddress = Enumerable.Range(0, mapping.MaxReaders)
                        .Except(peripherals.OfType<DorveviaReaderInfo>().Select(x => (x as DorveviaPeripheralInfo).SioIndex))
                        .Except(new[] { 2, 3 })
                        .Any();
                }
                else if (downstream is Mr52Info mr52 && GlobalContext.IsSeries3(mr52))
                {
                    // Only a Series 3 unit of this type excludes 2 and 3. Any other unit of this
                    // type falls through to the final branch with no exclusions.
                    hasAvailableAddress = Enumerable.Range(0, mapping.MaxReaders)
                        .Except(peripherals.OfType<DorveviaReaderInfo>().Select(x => (x as DorveviaPeripheralInfo).SioIndex))
                        .Except(new[] { 2, 3 })
                        .Any();
                }
                else
                {
                    // No reserved addresses: any index in range without a reader counts as free.
                    hasAvailableAddress = Enumerable.Range(0, mapping.MaxReaders)
                        .Except(peripherals.OfType<DorveviaReaderInfo>().Select(x => (x as DorveviaPeripheralInfo).SioIndex))                       
                        .Any();
                }
                return hasAvailableAddress;
            }
            catch (Exception ex)
            {
                // The exception is logged through HandleException, and its returned text is
                // discarded, so no error box appears here.
                GlobalContext.HandleException(ex, "ReaderViewModel", "DownstreamHasAvailableAddress");
                // A failure reads as "no free address", which makes the caller show the address
                // error message.
                return false;
            }
        }

        public async Task AddAlternateReader()
        {
            try
            {
                // A null or empty Downstreams list skips the dialog and shows the no-downstream
                // error instead.
                if (Downstreams != null && Downstreams.Any())
                {
                    // The icon is loaded from a pack URI inside the application's own assembly
                    // resources.
                    var icon = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png"));
                    // The user picks the downstream that will host the alternate reader.
                    var viewModel = SelectItemViewModel.ShowDialog(Downstreams,Resources.Select_Downstream, icon);
                    // Any result other than Ok ends the method without a message.
                    if (viewModel.ButtonResult == PromptButtons.Ok)
                    {
                        // A direct cast, so a selected item of another type throws
                        // InvalidCastException, which the catch below reports.
                        var downstream = (DorveviaDownstreamInfo)viewModel.SelectedItem;

                        // Checked before opening the document, so a full downstream never gets a
                        // new reader view.
                        if (await DownstreamHasAvailableAddress(downstream))
                        {

                            // The new reader starts with AlternativeReader set and is handed to
                            // Create as the item to edit.
                            var alternateReader = new DorveviaReaderInfo()
                            {
                                AlternativeReader = true
                            };
                            
                            // The factory captures the local downstream chosen in the dialog, not
                            // the Downstream property used by AddSlave.
                            Messenger.Default.Send(new ShowDocumentRequest
                            {
                                Key = null,
                                ViewModelFactory = async () =>
                                    await Create(Folder, downstream, alternateReader, Item, null, Tab.Default)
                            });
                        }
                        else
                        {
                            // Shown when the chosen downstream has no free address, including when
                            // the address check itself failed.
                            DXMessageBox.Show(
                                Resources.Downstream_Address_Error,
                                Resources.Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error,
                                MessageBoxResult.OK);
                        }
                    }
                }
                else
                {
                    // Shown when there are no downstreams to choose from.
                    DXMessageBox.Show(
                        Resources.Downstream_Available_Error,
                        Resources.Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK);
                }
            }
            catch (Exception ex )
            {
                // Dialog or cast failures are shown with the method name as context.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "AddAlternateReader"),
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Like AddSlave, this returns void, so callers cannot await it.
        /// </summary>
        public async void AddOSDPSlave()
        {
            try
            {
                // Same lazy downstream lookup as AddSlave, and the result is stored back in
                // Downstream for reuse.
                if (Downstream == null)
                {
                    // we weren't passed a downstrean, likely because this reader is an old one and doesnt have an neon
                    // entry for its downstream yet; grab it from the DB... If the AD400 is Series 2 and not prweviously
                    // connected then the add slave button will be disabled in the DetailsView.cs
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Downstream");
                    Downstream = objects.OfType<DorveviaDownstreamInfo>().SingleOrDefault();
                }

                // Differs from AddSlave only in passing typeof(OsdpReaderInfo) as the fifth
                // argument to Create.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = null,
                    ViewModelFactory = async () =>
                        await Create(Folder, Downstream, null, Item, typeof(OsdpReaderInfo), Tab.Default)
                });
            }
            catch (Exception ex)
            {

                // Failures are reported in the same error box as AddSlave.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", "AddSlave"),
                Resources.Error,
                MessageBoxButton.OK,
                MessageBoxImage.Error,
                MessageBoxResult.OK);
            }
        }
        #endregion


        /// <summary>
        /// Adds the reader mode.
        /// </summary>
        public void AddReaderMode()
        {
            // Appends a view model wrapping a new, default ReaderModeModel to the end of
            // ReaderModes.
            ReaderModes.Add(ReaderModeViewModel.Create(new ReaderModeModel()));
        }

    }
}
