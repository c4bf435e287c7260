/*
 * Backs an editor document for one station record stored as a generic item whose JSON values hold
 * display text, node number, directory number and line state. The constructor seeds those fields
 * and subscribes to refresh messages, then Initialize loads readers, cameras and views in parallel
 * before resolving the parent exchange, the linked reader and that reader's controller. Saving
 * writes the item, reconciles the reader link, replays queued camera and view association changes,
 * then broadcasts a refresh message. The command methods publish reader commands tied to the
 * resolved controller, and GetErrors supplies the display-name validation that gates Saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using Lanmerel.Keep.WebApi.Model;
using Keep.Zenitel.Model;
using Newtonsoft.Json;
using CommandBase = DevExpress.Mvvm.CommandBase;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Document view model over a GenericInfo item that also reports validation errors to WPF
    /// bindings through INotifyDataErrorInfo.
    /// </summary>
    public class ZenitelStationViewModel : DocumentViewModel<GenericInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; it switches display-name validation on.
        /// </summary>
        private bool isSubmitting;

        #region Observable properties

        /// <summary>
        /// Reads and writes CommonName through the item property helpers rather than keeping its
        /// own value, so the name shown and the name saved are the same field.
        /// </summary>
        public virtual string DisplayName
        {
            get => GetItemProperty(() => CommonName);
            set => SetItemProperty(() => CommonName, value);
        }

        public virtual string DisplayText { get; set; }

        public virtual byte NodeNumber { get; set; }

        public virtual string DirectoryNumber { get; set; }

        public virtual LineStates LineState { get; set; }

        /// <summary>
        /// Parent exchange record, resolved from the first ParentNode object link during
        /// Initialize; it stays null when no such link exists.
        /// </summary>
        public virtual GenericInfo Exchange { get; set; }
        /// <summary>
        /// Display copy of the exchange's common name, set at the same time as Exchange.
        /// </summary>
        public virtual string ConnectedExchange { get; set; }
        /// <summary>
        /// Controller of the assigned reader, filled by LoadController; the reader commands pass it
        /// to IsValidTarget and use it as the linked controller.
        /// </summary>
        public ControllerInfo Controller { get; set; }

        /// <summary>
        /// Key of the reader linked to this station; Saving uses it to decide whether to add or
        /// remove the reader link.
        /// </summary>
        public virtual string AssignedReaderKey
        {
            get => GetProperty(() => AssignedReaderKey);
            set => SetProperty(() => AssignedReaderKey, value);
        }

        /// <summary>
        /// Computed from AssignedReaderKey, so it raises no change by itself; Initialize and Saving
        /// raise HasReader explicitly after the key may have moved.
        /// </summary>
        public virtual bool HasReader => AssignedReaderKey != null;

        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }
        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }

        /// <summary>
        /// Every reader in the folder, sorted by name; lookups by AssignedReaderKey in
        /// LoadController, Saving and the commands only succeed against this list.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<DorveviaReaderInfo>> Readers { get; set; } = new ObservableCollection<BaseViewModel<DorveviaReaderInfo>>();

        /// <summary>
        /// Cameras and Views hold every candidate in the folder, while AssignedCameras and
        /// AssignedViews hold only those linked to this station.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Cameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedCameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedViews { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// True only when the current folder's license allows at least one camera; a count of 0
        /// hides video management.
        /// </summary>
        public virtual bool EnableVideoManagement => GlobalContext.GetLicenseCameraCount(GlobalContext.CurrentFolder) > 0;

        #endregion Observable properties

        #region Constructors

        /// <summary>
        /// Protected so instances come from Create through ViewModelSource, which generates the
        /// subclass that raises change notifications for the virtual properties.
        /// </summary>
        protected ZenitelStationViewModel(GenericInfo item) : base(item)
        {
            // The item's Values string is JSON; only the four station fields copied below are kept
            // from it.
            var zenitelStationInfo = JsonConvert.DeserializeObject<ZenitelStationInfo>(item.Values);
            DisplayText = zenitelStationInfo.DisplayText;
            NodeNumber = zenitelStationInfo.NodeNumber;
            DirectoryNumber = zenitelStationInfo.DirectoryNumber;
            LineState = zenitelStationInfo.LineState;

            // Runs for every RefreshRequired broadcast; the folder check applies to the first
            // three reactions but not to the rename step further down.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Folder is read when each message arrives, so it only needs to be set before the
                // first broadcast, as Create does right after construction.
                if (x.FolderKey == Folder.Key)
                {
                    // When the parent exchange is deleted the station document closes without
                    // saving.
                    if (x.ItemKey == Exchange?.Key && x.Action == "Delete")
                        CloseWithoutSaving();

                    // Any camera change in this folder reloads the full camera list; a generic
                    // change reloads views only when its type name is View.
                    if (x.ForType == typeof(CameraInfo))
                        await LoadCameras();

                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View")
                        await LoadViews();
                }

                // Renames are applied to assigned cameras and views with a matching key, whatever
                // folder the message names.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var camera in AssignedCameras.Where(y => y.Key == x.ItemKey))
                        camera.CommonName = x.CommonName;

                    foreach (var view in AssignedViews.Where(y => y.Key == x.ItemKey))
                        view.CommonName = x.CommonName;
                }
            });
        }

        /// <summary>
        /// Hides the base factory; construction is synchronous and the result is wrapped in a
        /// completed task to fit the asynchronous signature.
        /// </summary>
        public new static Task<ZenitelStationViewModel> Create(FolderInfo folder, GenericInfo station)
        {
            var viewModel = ViewModelSource.Create(() => new ZenitelStationViewModel(station));
            // The caption starts as the stored name; OnPropertyChanged keeps it current
            // afterwards.
            viewModel.Caption = viewModel.CommonName;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BOContact_16x16.png");
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// A failure anywhere here shows an error box and closes the document, so a station never
        /// stays open half loaded.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // The five loads run together, and while IsInitialized is false each rethrows its
                // exception, which WhenAll passes on to the catch below.
                await Task.WhenAll(new[]
                {
                    LoadReaders(),
                    LoadAssignedCameras(),
                    LoadCameras(),
                    LoadAssignedViews(),
                    LoadViews()
                });

                // Only the first ParentNode link is followed. With InFolderHref "folders/F1" and
                // linked key "K7", the request goes to "folders/F1/generics/K7".
                if (Item.ObjectLinks.Any(x => x.Relation == "ParentNode"))
                {
                    Exchange = await GlobalContext.Client.GetByHrefAsync<GenericInfo>($"{Item.InFolderHref}/generics/{Item.ObjectLinks.FirstOrDefault(x => x.Relation == "ParentNode")?.LinkedObjectKey}");
                    ConnectedExchange = Exchange.CommonName;
                }
                // SingleOrDefault throws when the item carries two reader links, which ends in the
                // catch and closes the document.
                AssignedReaderKey = Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "ZenitelConnectedReader")?.LinkedObjectKey;

                // LoadController must come after the WhenAll above, because it looks up the reader
                // in Readers.
                if (AssignedReaderKey != null)
                {
                    await LoadController();
                    RaisePropertyChanged(nameof(HasReader));
                }
                // Hooked only after the loads have replaced AssignedCameras and AssignedViews, so
                // the handlers attach to the collections that remain in use.
                AddCollectionChangedEventHandler(AssignedCameras);
                AddCollectionChangedEventHandler(AssignedViews);
            }
            catch (Exception ex)
            {
                // HandleException turns the exception into the message text shown before the
                // document is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }


        /// <summary>
        /// Leaves Readers as it was when there is no folder or no reader read permission, so in
        /// that case no reader lookup can succeed.
        /// </summary>
        private async Task LoadReaders()
        {
            try
            {
                if (Folder != null && GlobalContext.HasReadPermission("DorveviaReader"))
                {
                    // Sorted by common name before each reader is wrapped in its own view model.
                    var result = (await GlobalContext.Client.GetDorveviaReadersAsync(Folder)).OrderBy(x => x.CommonName);
                    Readers = new ObservableCollection<BaseViewModel<DorveviaReaderInfo>>(result.Select(x => new BaseViewModel<DorveviaReaderInfo>(x)));
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so Initialize can close the
                // document; afterwards it is only reported and the previous list is kept.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(LoadReaders));
            }
        }

        /// <summary>
        /// Public so the refresh message handler can reload it; replacing the collection raises a
        /// Cameras change, which OnPropertyChanged keeps from the base handler.
        /// </summary>
        public async Task LoadCameras()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Camera"))
                {
                    var result = await GlobalContext.Client.GetCamerasAsync(Folder);
                    // The camera list is kept in server order; the assigned lists are sorted by
                    // name.
                    Cameras = new ObservableCollection<AssociationViewModel>(result.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(LoadCameras));
            }
        }

        /// <summary>
        /// Skipped for an item without a key, since such an item has no links to fetch yet.
        /// </summary>
        public async Task LoadAssignedCameras()
        {
            try
            {
                if (Item.Key != null)
                {
                    var result = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    // OfType keeps only camera results from the connected objects before sorting
                    // them by name.
                    AssignedCameras = new ObservableCollection<AssociationViewModel>(result.OfType<CameraInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(LoadAssignedCameras));
            }
        }

        /// <summary>
        /// Loads every View generic in the folder, provided the user may read generics.
        /// </summary>
        public async Task LoadViews()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var result = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                    Views = new ObservableCollection<AssociationViewModel>(result.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(LoadViews));
            }
        }

        /// <summary>
        /// Same pattern as LoadAssignedCameras, keeping only GenericInfo results linked as View.
        /// </summary>
        public async Task LoadAssignedViews()
        {
            try
            {
                if (Item.Key != null)
                {
                    var result = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "View");
                    AssignedViews = new ObservableCollection<AssociationViewModel>(result.OfType<GenericInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(LoadAssignedViews));
            }
        }

        #endregion Protected methods


        /// <summary>
        /// Finds the assigned reader among the loaded readers and fetches the controller from that
        /// reader's href. If the reader is not in the list, the lookup yields null, the exception
        /// is only reported and Controller keeps its previous value.
        /// </summary>
        private async Task LoadController()
        {
            try
            {
                var href = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey).Item.ControllerHref;
                Controller = await GlobalContext.Client.GetByHrefAsync<ControllerInfo>(href);
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LoadController));
            }
        }

        #region Commands

        // Documents command
        public async override Task Saving()
        {
            try
            {
                // Turning this on first makes GetErrors check the display name, so HasErrors below
                // reflects an empty name.
                IsSubmitting = true;
                // With errors nothing is sent and the dirty state is kept, so the user can correct
                // the name and save again.
                if (!HasErrors)
                {
                    // The item itself is written before any link changes are made.
                    await GlobalContext.Client.UpdateGenericAsync(Item);

                    // A key that matches a loaded reader means a reader is selected; otherwise,
                    // any reader link already on the item is removed below.
                    var reader = Readers?.SingleOrDefault(x => x.Key == AssignedReaderKey)?.Item;
                    if (reader != null)
                    {
                        // After linking the reader, the controller is fetched again so the
                        // commands target the newly selected reader's controller.
                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, reader, "ZenitelConnectedReader", true);
                        await LoadController();
                    }
                    else if (reader == null)
                    {
                        if (Item.ObjectLinks.Any(x => x.Relation == "ZenitelConnectedReader"))
                        {
                            // The reader to unlink is found through the item's existing link key.
                            // If that reader is not among the loaded readers, the link is left in
                            // place.
                            var linkedReader = Readers.SingleOrDefault(y => y.Item.Key == Item.ObjectLinks.SingleOrDefault(z => z.Relation == "ZenitelConnectedReader").LinkedObjectKey)?.Item;
                            if (linkedReader != null)
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, linkedReader, "ZenitelConnectedReader");
                        }                        
                    }

                    // Raised here because the reader link may have changed in either direction
                    // above.
                    RaisePropertyChanged(nameof(HasReader));
                    RefreshCameraAssociationsCommand?.Execute(null);
                    RefreshViewAssociationsCommand?.Execute(null);

                    // Iterates a copy because each tracker is removed from ChangeTrackers inside
                    // the loop. Trackers that are not associations are removed without any server
                    // call.
                    foreach (var changeTracker in ChangeTrackers.ToList())
                    {
                        if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            if (changeTracker.KeepObject is AssociationViewModel association)
                            {
                                // Camera associations use the Camera relation and generic ones use
                                // View. An Update is replayed as removing PreviousItem and then
                                // assigning Item.
                                if (association.Item is CameraInfo)
                                {
                                    if (changeTracker.ChangeType == ChangeType.Add)
                                    {
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item,
                                            (CameraInfo)association.Item, "Camera");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Update)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item,
                                            (CameraInfo)association.PreviousItem, "Camera");

                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item,
                                            (CameraInfo)association.Item, "Camera");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item,
                                            (CameraInfo)association.Item, "Camera");
                                    }
                                }
                                else if (association.Item is GenericInfo)
                                {
                                    if (changeTracker.ChangeType == ChangeType.Add)
                                    {
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item,
                                            (GenericInfo)association.Item, "View");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Update)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item,
                                            (GenericInfo)association.PreviousItem, "View");

                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item,
                                            (GenericInfo)association.Item, "View");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item,
                                            (GenericInfo)association.Item, "View");
                                    }
                                }
                                // Cleared so a later update of the same row starts from its newly
                                // saved value.
                                association.PreviousItem = null;
                            }
                        }
                        ChangeTrackers.Remove(changeTracker);
                    }

                    // Tells other open documents in this folder that the station changed.
                    // ParentKey names the exchange, and CommonName carries the name for any rename
                    // handlers.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        ItemKey = Item.Key,
                        ParentKey = Exchange?.Key,
                        CommonName = Item.CommonName,
                        Object = "ZenitelStation",
                        GenericTypeName = "ZenitelStationInfo"
                    });

                    // Clears anything left in ChangeTrackers after the loop before the document is
                    // marked clean.
                    if (ChangeTrackers.Any())
                    {
                        ChangeTrackers.Clear();
                    }
                    // Marked clean only when every call above succeeded; an exception skips this
                    // line and leaves the document dirty.
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                // Save failures show an error box but leave the document open and dirty.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ZenitelStationViewModel), nameof(Saving)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The five command methods below share one pattern. Each looks up the assigned reader and
        /// requires a valid controller and a keyed reader, then publishes a command event stamped
        /// with the current UTC time and linked to both the controller and the reader.
        /// </summary>
        public async Task Pulse()
        {
            try
            {
                var AssignedReader = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey);
                // When the controller fails IsValidTarget, the method does nothing and shows no
                // message.
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    if (AssignedReader?.Item?.Key != null)
                    {
                        // Readers with an elevator type do not get the pulse event; the elevator
                        // pulse dialog opens instead and the method returns.
                        if (AssignedReader.Item.ElevatorType != DorveviaElevatorType.None)
                        {
                            PulseElevatorReaderViewModel.ShowDialog(Folder, AssignedReader.Item);
                            return;
                        }

                        await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-pulse"
                        }, DateTime.UtcNow, new
                        {
                            AssignedReader.Item.CommonName,
                            ReaderKey = AssignedReader.Item.Key,
                            AssignedReader.Item.ControllerCommonName,
                            AssignedReader.Item.ControllerKey
                        }, Controller.AsObjectLink("Controller"), AssignedReader.Item.AsObjectLink("Reader"));
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(Pulse)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the reader's current access method, so the reader is put back into its configured
        /// mode.
        /// </summary>
        public async Task OnlineMode()
        {
            try
            {
                var AssignedReader = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey);
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    if (AssignedReader?.Item?.Key != null)
                    {
                        await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-onlineMode"
                        }, DateTime.UtcNow, new
                        {
                            AssignedReader.Item.CommonName,
                            ReaderKey = AssignedReader.Item.Key,
                            AssignedReader.Item.DorveviaReaderAccessMethod,
                            AssignedReader.Item.ControllerCommonName,
                            AssignedReader.Item.ControllerKey
                        }, Controller.AsObjectLink("Controller"), AssignedReader.Item.AsObjectLink("Reader"));
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(OnlineMode)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Unlike OnlineMode, this sends the fixed Unlocked access method instead of the reader's
        /// stored one.
        /// </summary>
        public async Task Unlock()
        {
            try
            {
                var AssignedReader = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey);
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    if (AssignedReader?.Item?.Key != null)
                    {
                        await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-unlock"
                        }, DateTime.UtcNow, new
                        {
                            AssignedReader.Item.CommonName,
                            ReaderKey = AssignedReader.Item.Key,
                            DorveviaReaderAccessMethod = DorveviaReaderAccessMethods.Unlocked,
                            AssignedReader.Item.ControllerCommonName,
                            AssignedReader.Item.ControllerKey
                        }, Controller.AsObjectLink("Controller"), AssignedReader.Item.AsObjectLink("Reader"));
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(Unlock)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the fixed LockDown access method for the assigned reader.
        /// </summary>
        public async Task LockDown()
        {
            try
            {
                var AssignedReader = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey);
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    if (AssignedReader?.Item?.Key != null)
                    {
                        await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                            new MonikerItem
                            {
                                Namespace = "DorveviaServiceCommands",
                                Nickname = "dorvevia:command-lockDown"
                            }, DateTime.UtcNow, new
                            {
                                AssignedReader.Item.CommonName,
                                ReaderKey = AssignedReader.Item.Key,
                                DorveviaReaderAccessMethod = DorveviaReaderAccessMethods.LockDown,
                                AssignedReader.Item.ControllerCommonName,
                                AssignedReader.Item.ControllerKey
                            }, Controller.AsObjectLink("Controller"), AssignedReader.Item.AsObjectLink("Reader"));
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(LockDown)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The payload carries only the reader and controller names and keys, with no access
        /// method.
        /// </summary>
        public async Task Reset()
        {
            try
            {
                var AssignedReader = Readers.SingleOrDefault(x => x.Key == AssignedReaderKey);
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    if (AssignedReader?.Item?.Key != null)
                    {
                        await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem
                        {
                            Namespace = "DorveviaServiceCommands",
                            Nickname = "dorvevia:command-reset"
                        }, DateTime.UtcNow, new
                        {
                            AssignedReader.Item.CommonName,
                            ReaderKey = AssignedReader.Item.Key,
                            AssignedReader.Item.ControllerCommonName,
                            AssignedReader.Item.ControllerKey
                        }, Controller.AsObjectLink("Controller"), AssignedReader.Item.AsObjectLink("Reader"));
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(Reset)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion Commands

        #region Events

        /// <summary>
        /// The four excluded properties change when lists are reloaded or the license is checked;
        /// those changes are not forwarded to the base handler, while every other change is.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Cameras) && e.PropertyName != nameof(Views) && e.PropertyName != nameof(EnableVideoManagement) && e.PropertyName != nameof(Readers))
            {
                base.OnPropertyChanged(sender, e);
            }

            // Keeps the document caption in step with renames; a blank name shows the new-station
            // resource instead.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? DisplayName : Properties.Resources.New_Station;
            }
        }

        #endregion Events


        #region Observable Properties

        /// <summary>
        /// Not virtual, so it raises its own notifications; it also raises DisplayName so bindings
        /// on the name read it again once validation has turned on.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        #endregion Observable Properties

        #region Data Error Info

        /// <summary>
        /// A null property name asks for errors on the whole object, which HasErrors relies on.
        /// Example: with IsSubmitting true and an empty DisplayName, it returns a one-element
        /// array; before submitting, it returns null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(DisplayName)))
            {
                if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            return null;
        }
        /// <summary>
        /// True exactly when the display-name error is present, since that is the only error
        /// GetErrors produces.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Notifies bindings that the errors for the named property should be read again.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion Data Error Info
    }
}
