/*
 * Implements the controller editor's save, delete, controller-type switch and field validation
 * against the remote Keep API client held in GlobalContext. Saving first validates the editor,
 * then writes the controller, its input-scanner tables and custom form metadata. It then replays
 * each pending ChangeTracker entry: card formats, peripherals, local areas and COM ports. Delete
 * and the type switch each finish by telling other views to refresh through Messenger
 * RefreshRequired messages. Validation is exposed through INotifyDataErrorInfo and reports errors
 * only while IsSubmitting is true, so fields stay quiet until a save is attempted.
 */
using Flurl.Http;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;


namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Runs the whole save and, when validation fails, switches the view to the tab that holds
        /// the error instead of saving. Nothing is sent to the server unless both the controller
        /// and every local area are free of errors.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // Reset before the awaited MAC validation, so that a result from an earlier save
                // is not kept; GetErrors reports the MAC as unavailable only while this flag is
                // false.
                IsMacAddressAvailable = true;

                // validate the mac address
                await ValidateMacAddress();

                // GetErrors sets BACNetHasError as a side effect when FdAddress is invalid, so it
                // is cleared here before HasErrors is evaluated; otherwise an error fixed since
                // the last attempt would still steer the view to the BACnet tab.
                BACNetHasError = false;
                // Turning IsSubmitting on makes GetErrors start reporting, both here and in every
                // local area, whose flag the setter updates as well.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (!LocalAreas.Any(x => x.HasErrors))
                    {
                        if (IsDirty)
                        {
                            // An empty Href means the controller has never been stored, so it is
                            // created in Folder; otherwise the existing record is updated in
                            // place.
                            if (string.IsNullOrEmpty(Href))
                            {
                                var newOutput = await GlobalContext.Client.AddControllerAsync(Folder, Item) as DorveviaControllerInfo;
                                // The server's copy replaces Item so that later steps in this save
                                // have its Key and Href, which the tracker and port calls depend
                                // on.
                                Item = newOutput;
                                RaisePropertyChanged(() => IsControllerAdded);

                                // Port definitions are only available once the controller exists
                                // on the server, which is why they are loaded right after the add.
                                await LoadCommunicationPortDefinitions();
                            }
                            else
                            {
                                await GlobalContext.Client.UpdateControllerAsync(Item);

                            }
                        }

                        // Each of the four table slots maps to the link relation "InputScanner."
                        // plus its index, so Table3 becomes "InputScanner.2". A set slot is
                        // (re)assigned; an empty slot whose link still exists has that link
                        // removed, looked up in CustomResistanceTables by the linked object's key.
                        var tables = new[] { Table1, Table2, Table3, Table4 };
                        for (int i = 0; i < 4; i++)
                        {
                            if (tables[i] != null)
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, tables[i], "InputScanner." + i, true);
                            else if (tables[i] == null && Item.ObjectLinks.Any(x => x.Relation == "InputScanner." + i))
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, CustomResistanceTables.SingleOrDefault(x => x.Key == Item.ObjectLinks.SingleOrDefault(y => y.Relation == "InputScanner." + i).LinkedObjectKey), "InputScanner." + i);
                        }

                        // Sent on every successful validation, even when nothing was dirty, so
                        // listeners reload behaviors for controllers in this folder.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ControllerInfo), Action= "LoadBehaviors" });

                        // Custom form data is saved only when the custom form was edited, and only
                        // once the controller has a key.
                        if (IsCustomFormDirty)
                        {
                            if (Item != null && Item.Key != null && CustomFormItems != null)
                            {
                                // get the newest csutom item data added
                                await LoadItem();

                                foreach(CustomFormItemViewModel customFormItem in CustomFormItems)
                                {
                                    // Entries with no custom data are skipped. Metadata is written
                                    // only when Item has no metadata yet, or when no stored entry
                                    // matches both the application name and the values string.
                                    if(customFormItem.CustomData?.Count() > 0)
                                    {
                                        if (Item.Metadata == null || (Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString())))
                                        {
                                            await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                        }
                                    }

                                }

                                // The flag is cleared only inside the key and null check, so a
                                // save without a key keeps the custom form marked as edited.
                                IsCustomFormDirty = false;
                            }
                        }

                        // Tracked child changes all need the controller's key in their requests,
                        // so they are skipped while Item has no Key.
                        if (Item.Key != null)
                        {
                            RefreshAssociationsCommand?.Execute(null);

                            // The loop runs over a copy because it removes each tracker from
                            // ChangeTrackers as it goes; removing from the list being enumerated
                            // would throw.
                            foreach (var changeTracker in ChangeTrackers.ToList())
                            {
                                // save the associations
                                if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                                {
                                    var association = changeTracker.KeepObject as AssociationViewModel;
                                    if (association != null)
                                    {
                                        // A changed card format is applied as a link change: Add
                                        // links the new format, Update removes the previous format
                                        // and links the new one, and Delete removes the current
                                        // one. The removal request is addressed by an Href built
                                        // from the folder, controller and card format keys.
                                        if (association.Item is CardFormatInfo || association.Item is ControllerCardFormatInfo)
                                        {
                                            if (changeTracker.ChangeType == ChangeType.Add)
                                            {
                                                await GlobalContext.Client.AddCardFormatToControllerAsync(Item, (CardFormatInfo)association.Item);
                                            }
                                            else if (changeTracker.ChangeType == ChangeType.Update)
                                            {
                                                var cardFormat = new ControllerCardFormatInfo()
                                                {
                                                    Href = $"/api/f/{Folder.Key}/controllers/{Item.Key}/cardformats/{((CardFormatInfo)association.PreviousItem).Key}",
                                                    CardFormatInfo = (CardFormatInfo)association.PreviousItem
                                                };

                                                // remove the old and add the new
                                                await GlobalContext.Client.RemoveCardFormatFromControllerAsync(cardFormat);
                                                await GlobalContext.Client.AddCardFormatToControllerAsync(Item, (CardFormatInfo)association.Item);
                                            }
                                            else if (changeTracker.ChangeType == ChangeType.Delete)
                                            {
                                                var cardFormat = new ControllerCardFormatInfo()
                                                {
                                                    Href = $"/api/f/{Folder.Key}/controllers/{Item.Key}/cardformats/{((CardFormatInfo)association.Item).Key}",
                                                    CardFormatInfo = (CardFormatInfo)association.Item
                                                };

                                                await GlobalContext.Client.RemoveCardFormatFromControllerAsync(cardFormat);
                                            }
                                        }

                                        // Cleared for every association tracker, card format or
                                        // not, so a later Update does not act on a stale previous
                                        // value.
                                        association.PreviousItem = null;
                                    }
                                }

                                // A peripheral update is sent only when that peripheral's key is
                                // still present in Peripherals.
                                if (changeTracker.KeepObject is PeripheralViewModel && changeTracker.ChangeType == ChangeType.Update && Peripherals.Any(x => x.Key == ((PeripheralViewModel)changeTracker.KeepObject).Key))
                                {
                                    await GlobalContext.Client.UpdatePeripheralAsync(((PeripheralViewModel)changeTracker.KeepObject).Item);
                                }

                                // save the local areas
                                if (changeTracker.KeepObject is LocalAreaViewModel)
                                {
                                    // Each local area tracker is replayed according to its change
                                    // type. After an add, the view model's Item is replaced by the
                                    // server's result so it holds the stored record. A
                                    // RefreshRequired for that area is sent whatever the change
                                    // type.
                                    var localArea = ((LocalAreaViewModel)changeTracker.KeepObject).Item;
                                    if (changeTracker.ChangeType == ChangeType.Add)
                                    {
                                        var la = ((LocalAreaViewModel)changeTracker.KeepObject);
                                        la.Item = await GlobalContext.Client.AddLocalAreaToControllerAsync(Item, localArea);
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Update)
                                    {
                                        await GlobalContext.Client.UpdateLocalAreaAsync(localArea);
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.DeleteLocalAreaAsync(localArea);
                                    }

                                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(LocalAreaInfo), ItemKey = localArea.Key, CommonName = localArea.CommonName });
                                }

                                // update the com port
                                if (changeTracker.KeepObject is PortItemViewModel port)
                                {
                                    // if active
                                    if (port.IsActive)
                                    {
                                        // An active port is stored with its current baud rate and
                                        // driver number.
                                        await GlobalContext.Client.SetActivePortAsync(Item, new ActivePortItem { BaudRate = port.BaudRate, DriverNumber = port.Item.DriverNumber});
                                    }
                                    else
                                    {
                                        // An inactive port is cleared with a raw HTTP DELETE on
                                        // the controller's activeports/{DriverNumber} resource,
                                        // sent through the client's Flurl client and base address.
                                        await $"{GlobalContext.Client.BaseAddress}{Item.Href}/activeports/{port.Item.DriverNumber}".WithClient(GlobalContext.Client.FlurlClient).DeleteAsync();

                                        // set the original baud rate for the non-active, non-internal, non-network com ports so we know it is a port that can be stored
                                        if (!port.Item.IsInternal && !port.Item.IsNetwork)
                                        {
                                            // Per the existing note, only physical serial ports
                                            // (neither internal nor network) get their baud rate
                                            // reset to 38400 once they are deactivated.
                                            port.BaudRate = 38400;
                                        }
                                    }

                                    // Both derived port properties depend on the new active state
                                    // and baud rate, so the port's bindings are told to re-read
                                    // them.
                                    port.RaisePropertyChanged("IsActiveEnabled");
                                    port.RaisePropertyChanged("IsBaudRateReadOnly");

                                }

                                ChangeTrackers.Remove(changeTracker);
                            }

                            // Tells other views showing this controller to reload it under its
                            // possibly new key and name.
                            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ControllerInfo), ItemKey = Item.Key, CommonName = Item.CommonName });

                            // Trackers are cleared only after every tracked change has been sent.
                            // An exception leaves the unsent ones to be retried on the next save.
                            ChangeTrackers.Clear();
                            IsDirty = false;
                        }

                        // Leaves early after a successful pass, so the error-navigation code below
                        // runs only when validation failed.
                        return;
                    }
                }

                // Picks the tab to show from BACNetHasError, which GetErrors set during the
                // HasErrors check. For example, an empty name plus an invalid FdAddress returns
                // the name error first, so the flag stays false and the controller tab is shown.
                if (HasErrors)
                {
                    if (!BACNetHasError)
                        ViewController = true;
                    else
                        ViewBACNet = true;
                }

                // Local area errors are checked separately, so the areas tab may be requested as
                // well as one of the tabs above.
                if (LocalAreas.Any(x => x.HasErrors))
                {
                    ViewArea = true;
                }
            }
            catch (FailedOutcomeException e)
            {
                // API failure outcomes are shown through GlobalContext.DisplayError; any other
                // exception is turned into message text by HandleException and shown in an error
                // box.
                GlobalContext.DisplayError(nameof(ControllerViewModel), nameof(Save), e);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The incoming action is replaced by an async lambda that does the delete, and that lambda
        /// is what base.Delete receives. Since the lambda runs as an async void, its own try/catch
        /// is the only place where its failures are reported.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteControllerAsync(Item);
                    // Reaches the open workspaces through the main view's DataContext, which is
                    // cast to MainViewModel.
                    var workspaces = ((MainViewModel)((FrameworkElement)GlobalContext.MainView).DataContext).Workspaces;
                    // Looks for open windows tied to this controller: downstream and reader
                    // windows by their Controller key, input and output windows by a link on their
                    // Downstream, and triggers and procedures by their own links, where null links
                    // count as no match. A match only shows a warning here.
                    if (workspaces.Any(x => x is DownstreamViewModel ? ((DownstreamViewModel)x).Controller.Key == Key :
                                             x is ReaderViewModel ? ((ReaderViewModel)x).Controller.Key == Key :
                                             x is InputViewModel ? ((InputViewModel)x).Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == Key) :
                                             x is OutputViewModel ? ((OutputViewModel)x).Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == Key) :
                                             x is TriggerAndProcedureViewModel ? ((TriggerAndProcedureViewModel)x).Item.ObjectLinks?.Any(y => y.LinkedObjectKey == Key) ?? false : false))
                    {
                        DXMessageBox.Show($"{Properties.Resources.All_hardware_windows_associated_with_this_controller_will_now_close}", $"{Properties.Resources.Controller_Deleted}", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    // Two refreshes are sent: one that removes this controller and one for
                    // instances in the folder, both with Action "Delete"; the editor then closes.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ControllerInfo), ItemKey = Item.Key, Action = "Delete" });
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(InstanceInfo), Action = "Delete" });

                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        #region Change Controller Type

        /// <summary>
        /// These lists decide which controllers can switch type: EP and LP models can, while MP
        /// models are recognised but CanChangeController excludes them.
        /// </summary>
        public bool IsEpController => Item is Ep1502Info || Item is Ep2500Info || Item is Ep4502Info || Item is Ep1501Info;
        public bool IsLpController => Item is Lp3202Info || Item is Lp3200Info || Item is Lp4502Info || Item is Lp1501Info;
        public bool IsMpController => Item is Mp1502Info || Item is Mp1501Info || Item is Mp2500Info || Item is Mp4502Info;
        public bool CanChangeController => IsEpController || IsLpController;

        public virtual string ChangeControllerType
        {
            get
            {
                if (!CanChangeController)
                    return "";

                // Labels the action with the family it would switch to; for example an Lp3200Info
                // gives "Change To EP" followed by nothing else, and an Ep2500Info gives the LP
                // label.
                return $"{Properties.Resources.Change_To} {(IsLpController ? "EP" : "LP")}";
            }
        }

        /// <summary>
        /// Maps known controller types to fixed display labels by matching the class name.
        /// </summary>
        public string GetTypeName(Type type)
        {
            switch (type.Name)
            {
                case nameof(Ep1501Info):
                    return "FN-C1501 (EP1501)";
                case nameof(Ep1502Info):
                    return "FN-C3202 (EP1502)";
                case nameof(Ep2500Info):
                    return "FN-C3200 (EP2500)";
                case nameof(M5_ICInfo):
                    return "FN-M5-IC (M5-IC)";
                case nameof(Ep4502Info):
                    return "FN-C4502 (EP4502)";
                case nameof(Pw6k1IcInfo):
                    return "Dorvevia - PW6K1IC";
                case nameof(Pim400_1501Info):
                    return "Dorvevia - PIM400-1501";
                case nameof(Pro32IcInfo):
                    return "Dorvevia - PRO32IC";
                case nameof(Pro42IcInfo):
                    return "Dorvevia - PRO42IC";
                case nameof(Ax_SscInfo):
                    return "AccessXpert - AX-SSC";
                case nameof(MS_ICSInfo):
                    return "FN-MS-ICS (MS-ICS)";
                case nameof(Lp1501Info):
                    return "FN-LP1501 (LP1501)";
                case nameof(Lp3202Info):
                    return "FN-LP3202 (LP1502)";
                case nameof(Lp3200Info):
                    return "FN-LP3200 (LP2500)";
                case nameof(Lp4502Info):
                    return "FN-LP4502 (LP4502)";
                case nameof(Mp1502Info):
                    return "MP1502";
                case nameof(Mp4502Info):
                    return "MP4502";
                case nameof(Mp1501Info):
                    return "MP1501";
                case nameof(Mp2500Info):
                    return "MP2500";
                default:
                    return Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence(true);
            }
        }

        /// <summary>
        /// Pairs each EP model with its LP counterpart in both directions, for example Ep2500Info
        /// with Lp3200Info. Any other type is returned unchanged, so applying it twice gives back
        /// the starting type.
        /// </summary>
        public Type InvertType(Type type)
        {
            switch (type.Name)
            {
                case nameof(Ep1501Info):
                    return typeof(Lp1501Info);
                case nameof(Ep1502Info):
                    return typeof(Lp3202Info);
                case nameof(Ep2500Info):
                    return typeof(Lp3200Info);
                case nameof(Ep4502Info):
                    return typeof(Lp4502Info);
                case nameof(Lp1501Info):
                    return typeof(Ep1501Info);
                case nameof(Lp3202Info):
                    return typeof(Ep1502Info);
                case nameof(Lp3200Info):
                    return typeof(Ep2500Info);
                case nameof(Lp4502Info):
                    return typeof(Ep4502Info);
                default:
                    return type;
            }
        }

        /// <summary>
        /// Switches an EP controller to LP or back, and only when there are no unsaved edits, since
        /// the item is reloaded from the server and pending trackers are thrown away.
        /// </summary>
        public async Task ChangeController()
        {
            if (!IsDirty)
            {
                var newType = InvertType(Type);


                if (DXMessageBox.Show($"{Properties.Resources.You_are_about_to_change_the_controller} {TypeName} to {GetTypeName(newType)}. {Properties.Resources.Are_You_Sure_You_Want_To_Procede}", Properties.Resources.Change_Controller, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {

                    // The server receives only the first two letters of the target class name, so
                    // switching to Lp3202Info sends "Lp" and switching to Ep1502Info sends "Ep".
                    await GlobalContext.Client.ChangeControllerTypeAsync(Item, newType.Name.Substring(0, 2));

                    // reload it
                    await LoadItem();

                    // After the reload Item is an instance of the new class, so Type and the
                    // displayed TypeName are taken from it.
                    Type = Item.GetType();
                    RaisePropertyChanged(() => TypeName);

                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }
            else
            {
                DXMessageBox.Show($"{Properties.Resources.Unsaved_Changes_Must_Be_Saved}", Properties.Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
        #region Context Menu

        /// <summary>
        /// Opens the controller data dialog only when there are no pending trackers and no dirty
        /// state, so the dialog reflects what is stored on the server.
        /// </summary>
        public void DorveviaControllerDataDocument()
        {
            if (ChangeTrackers.Any() || IsDirty)
            {
                DXMessageBox.Show($"{Properties.Resources.Unsaved_changes_must_be_saved_before_viewing_the_ID_Report}", Properties.Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                DorveviaControllerDataViewModel.ShowDialog(Folder, Item);
            } 
        }

        /// <summary>
        /// Pairs destination dispatch settings with a display name.
        /// </summary>
        public class DispatchSettings
        {
            public virtual DestinationDispatchSettings Item { get; set; }
            public virtual string Name { get; set; }
        }

        #endregion

        #region Properties and Methods

        /// <summary>
        /// Beside storing the flag, the setter copies it to every local area and raises change
        /// notifications for the three validated properties, whose errors depend on this flag.
        /// </summary>
        public bool IsSubmitting {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                foreach (var area in LocalAreas)
                    area.IsSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => MacAddress);
                RaisePropertyChanged(() => FdAddress);
            }
        }

        #endregion

        #region INotifyDataErrorInfo members

        /// <summary>
        /// Returns at most one message: the first rule that fails, checked in the order name, MAC
        /// format, MAC availability, FdAddress. A null property name runs all the checks, which is
        /// how HasErrors uses it. Nothing is reported while IsSubmitting is false.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            if (propertyName == null || propertyName == nameof(MacAddress))
            {
                // Requires six uppercase hex pairs joined by colons, for example
                // "00:1A:2B:3C:4D:5E". Lowercase hex or dashes fail, and an empty MAC passes this
                // check.
                if (IsSubmitting && !string.IsNullOrEmpty(MacAddress) && !Regex.IsMatch(MacAddress, @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$"))
                {
                    return new[] { Properties.Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                }
                if (IsSubmitting && !IsMacAddressAvailable)
                {
                    return new[] { Properties.Resources.Mac_address_is_not_available };
                }
            }

            if (propertyName == null || propertyName == nameof(FdAddress))
            {
                if (IsSubmitting && !string.IsNullOrEmpty(FdAddress) && !Regex.IsMatch(FdAddress, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))
                {
                    // Marks the error as belonging to the BACnet settings, which Saving reads to
                    // decide which tab to show.
                    BACNetHasError = true;
                    return new[] { Properties.Resources.The_value_entered_does_not_appear_to_be_a_valid_ip_address };
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the full validation on each read, so reading it can also set BACNetHasError.
        /// </summary>
        public bool HasErrors => (GetErrors(null) != null);

        #region Events

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region Private event-related

        /// <summary>
        /// Raises ErrorsChanged for one property so bound controls query GetErrors for it again.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        #endregion
    }
}
