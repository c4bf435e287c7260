/*
 * Edits one camera as a document tab. It loads the camera item, its plugin metadata, the objects
 * already linked to it and several lists of candidate hardware from the server in parallel, then
 * merges the candidates into one Hardware list. Association edits are recorded as change trackers,
 * and Saving first adds or updates the camera so it has a key, then replays each tracker as link
 * assign or remove calls. A messenger subscription reloads only the lists that a RefreshRequired
 * for the same folder affects, and renames matching hardware entries whenever a new name arrives.
 * Validation reports a missing display name only once a save has been submitted.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// HasErrors and GetErrors are worked out from current state on each call, not stored, so the
    /// view sees the display-name error as soon as IsSubmitting and CommonName change.
    /// </summary>
    public class CameraViewModel : DocumentViewModel<CameraInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; it becomes true when Saving starts, which switches name
        /// validation on.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Close casts this to IDisposable and disposes it when it is not null.
        /// </summary>
        public virtual IVideoPlayerPlugin VideoPlayerPlugin { get; set; }
        /// <summary>
        /// These three values live on the edited item through GetItemProperty and SetItemProperty,
        /// not on this class; PluginId is also sent with the metadata request in LoadCamera.
        /// </summary>
        public string PluginId { get => GetItemProperty(() => PluginId); set => SetItemProperty(() => PluginId, value); }
        public int PostEventDefault { get => GetItemProperty(() => PostEventDefault); set => SetItemProperty(() => PostEventDefault, value); }
        public int PreEventDeafult { get => GetItemProperty(() => PreEventDeafult); set => SetItemProperty(() => PreEventDeafult, value); }

        /// <summary>
        /// Metadata loaded by LoadCamera; it keeps its previous value, null at first, when the
        /// server answers NotFound.
        /// </summary>
        public Camera Camera { get; set; }

        /// <summary>
        /// Set once in the constructor from whether the item's plugin id equals one fixed id; it
        /// does not follow later PluginId changes.
        /// </summary>
        public virtual bool IsWeb { get => GetProperty(() => IsWeb); set => SetProperty(() => IsWeb, value); }

        /// <summary>
        /// Each candidate list is replaced with a new collection by its loader, never changed in
        /// place, so SetHardware must run again after a reload for Hardware to hold the new
        /// entries.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Readers { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Inputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Outputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Areas { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Points { get; set; }
        public virtual ObservableCollection<AssociationViewModel> IntrusionOutputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> EngageReaders { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Stations { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Hardware { get; set; }
        /// <summary>
        /// Objects currently linked to this camera; after the first load it is passed to
        /// AddCollectionChangedEventHandler so later edits to it are tracked.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedHardware { get; set; }

        /// <summary>
        /// Executed with a null argument before the link updates in Saving, when it has been set.
        /// </summary>
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        /// <summary>
        /// Protected so instances come from Create, where ViewModelSource builds the proxy that
        /// raises change notifications for the virtual properties.
        /// </summary>
        protected CameraViewModel(CameraInfo item) : base(item)
        {
            IsWeb = Item.PluginId == "YourSix";

            // Messages that arrive before initialization are ignored, because the lists they would
            // reload do not exist yet.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (!IsInitialized)
                    return;

                // Only messages for this camera's folder trigger reloads; the rename step at the
                // end runs for messages from any folder.
                if (x.FolderKey == Folder.Key)
                {
                    // A controller or downstream change reloads all Dorvevia lists only when the
                    // item no longer exists on the server, so a deleted parent drops its readers,
                    // inputs and outputs.
                    var shouldRefresh = x.ForType == typeof(ControllerInfo) || x.ForType == typeof(DownstreamInfo);

                    try
                    {
                        // A non-empty lookup means the parent still exists and no reload is
                        // needed. Example: deleting a controller sends its key, the lookup returns
                        // nothing, so shouldRefresh stays true and readers, inputs and outputs
                        // reload together.
                        if (shouldRefresh)
                            shouldRefresh = !(await GlobalContext.Client.GetByIdsAsync(new[] { x.ItemKey })).Any();

                        if (shouldRefresh)
                            await Task.WhenAll(LoadReaders(), LoadInputs(), LoadOutputs());

                        // Each item type reloads only the candidate lists built from that type.
                        if (x.ForType == typeof(DorveviaReaderInfo))
                            await LoadReaders();

                        if (x.ForType == typeof(DorveviaInputInfo))
                            await LoadInputs();

                        if (x.ForType == typeof(DorveviaOutputInfo))
                            await LoadOutputs();

                        if (x.ForType == typeof(BoschPanelInfo))
                            await Task.WhenAll(LoadAreas(), LoadPoints(), LoadIntrusionOutputs());

                        if (x.ForType == typeof(EngageReaderInfo))
                            await LoadEngageReader();

                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")
                            await LoadStations();

                        // Hardware is rebuilt for the same types that can trigger a reload,
                        // because the loaders replaced the collections it was concatenated from;
                        // for controller and downstream messages this also runs when the lookup
                        // skipped the reload.
                        if (
                            x.ForType == typeof(ControllerInfo)
                            || x.ForType == typeof(DownstreamInfo)
                            || x.ForType == typeof(DorveviaReaderInfo)
                            || x.ForType == typeof(DorveviaInputInfo)
                            || x.ForType == typeof(DorveviaOutputInfo)
                            || x.ForType == typeof(BoschPanelInfo)
                            || x.ForType == typeof(EngageReaderInfo)
                            || (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")
                            )
                            SetHardware();
                    }
                    catch (Exception ex)
                    {
                        // Errors here are only passed to the handler; no message box is shown and
                        // the tab stays open.
                        GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(RefreshRequired));
                    }
                }

                // Renames reach each hardware entry with the same key once Hardware has been
                // built, even when the message came from another folder.
                if (x.ItemKey != null && x.CommonName != null && Hardware != null)
                    foreach (var hardware in Hardware.Where(y => y.Key == x.ItemKey))
                        hardware.CommonName = x.CommonName;
            });
        }

        /// <summary>
        /// Returns an already completed task. Folder is set here because every loader reads it
        /// during Initialize.
        /// </summary>
        public static Task<CameraViewModel> Create(FolderInfo folder, CameraInfo camera)
        {
            var vm = ViewModelSource.Create(() => new CameraViewModel(camera));
            vm.Caption = vm.CommonName;
            // The caption icon is a fixed image resource from the application assembly.
            vm.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png"));
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        /// <summary>
        /// Notifications for the reloaded lists and the plugin are not forwarded to the base
        /// handler, so reloading or assigning them stays out of its processing.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Readers) && e.PropertyName != nameof(Inputs) && e.PropertyName != nameof(Outputs) && e.PropertyName != nameof(Areas) && e.PropertyName != nameof(Points) && e.PropertyName != nameof(IntrusionOutputs) && e.PropertyName != nameof(EngageReaders) && e.PropertyName != nameof(Hardware) && e.PropertyName != nameof(VideoPlayerPlugin))
                base.OnPropertyChanged(sender, e);

            // An empty or whitespace name shows "New Camera" as the caption.
            if (e.PropertyName == nameof(CameraInfo.CommonName))
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : "New Camera";
        }

        /// <summary>
        /// All loaders run at the same time. While IsInitialized is false each loader rethrows its
        /// error, Task.WhenAll then faults, the message is shown and the document closes.
        /// SetHardware needs all eight candidate lists, so it runs only after every loader has
        /// finished.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(
                    LoadItem(),
                    LoadCurrentUser(),
                    LoadCamera(),
                    LoadAssignedHardware(),
                    LoadReaders(),
                    LoadInputs(),
                    LoadOutputs(),
                    LoadPoints(),
                    LoadAreas(),
                    LoadIntrusionOutputs(),
                    LoadEngageReader(),
                    LoadStations()
                    );

                SetHardware();

                AddCollectionChangedEventHandler(AssignedHardware);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        async Task LoadCurrentUser()
        {
            try
            {
                // The current user is stored on the shared GlobalContext, not on this view model.
                GlobalContext.CurrentUser = await GlobalContext.Client.GetCurrentUserAsync();
            }
            catch (Exception ex)
            {
                // During the first load the error reaches Initialize, which closes the document;
                // after that it is only reported and the previous value stays.
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                // The value HandleException returns is not awaited, so reporting does not hold up
                // the loader.
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadCurrentUser));
#pragma warning restore CS4014
            }
        }

        async Task LoadCamera()
        {
            try
            {
                Camera = await GlobalContext.Client.GetMetadataAsync<Camera>(Item, PluginId);
            }
            catch (Exception ex)
            {
                // A camera with no stored metadata is not treated as an error: a NotFound answer
                // returns quietly and leaves Camera unchanged.
                if (ex is WebApi.Wrapper.FailedOutcomeException outcomeException)
                    if (outcomeException.HttpStatus is System.Net.HttpStatusCode.NotFound)
                        return;

                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadCamera));
#pragma warning restore CS4014
            }
        }

        public async Task LoadAssignedHardware()
        {
            try
            {
                // A new camera (no key yet) has nothing linked to it.
                var referencingObjects = Item.Key != null ? (await GlobalContext.Client.GetReferencingObjectsAsync<BaseInfo>(Item, "Camera")) : Enumerable.Empty<BaseInfo>();

                // Sorted by name before being wrapped, so linked objects show in alphabetical
                // order.
                AssignedHardware = new ObservableCollection<AssociationViewModel>(referencingObjects.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadAssignedHardware));
#pragma warning restore CS4014
            }
        }

        public async Task LoadReaders()
        {
            try
            {
                // Candidates come from a type query against the server instance found for this
                // camera's folder.
                var readers = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:DorveviaReader");

                Readers = new ObservableCollection<AssociationViewModel>(readers.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadReaders));
#pragma warning restore CS4014
            }
        }

        async Task LoadInputs()
        {
            try
            {
                var inputs = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:DorveviaInput");

                // Inputs already linked with the "Reader" relation are left out, so only inputs
                // not attached to a reader are offered.
                Inputs = new ObservableCollection<AssociationViewModel>(inputs.Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadInputs));
#pragma warning restore CS4014
            }
        }

        async Task LoadOutputs()
        {
            try
            {
                var outputs = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:DorveviaOutput");

                // Same filter as for inputs: outputs linked with the "Reader" relation are left
                // out.
                Outputs = new ObservableCollection<AssociationViewModel>(outputs.Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadOutputs));
#pragma warning restore CS4014
            }
        }

        async Task LoadAreas()
        {
            try
            {
                var areas = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:BoschArea");

                Areas = new ObservableCollection<AssociationViewModel>(areas.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadAreas));
#pragma warning restore CS4014
            }
        }

        async Task LoadPoints()
        {
            try
            {
                var points = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:BoschPoint");

                Points = new ObservableCollection<AssociationViewModel>(points.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadPoints));
#pragma warning restore CS4014
            }
        }

        async Task LoadIntrusionOutputs()
        {
            try
            {
                var intrusionOutputs = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:BoschOutput");

                IntrusionOutputs = new ObservableCollection<AssociationViewModel>(intrusionOutputs.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadIntrusionOutputs));
#pragma warning restore CS4014
            }
        }

        async Task LoadEngageReader()
        {
            try
            {
                var engageReaders = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:EngageReader");

                EngageReaders = new ObservableCollection<AssociationViewModel>(engageReaders.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadEngageReader));
#pragma warning restore CS4014
            }
        }

        async Task LoadStations()
        {
            try
            {
                // Stations are read as folder generics by their type name rather than through an
                // instance search.
                var station = await GlobalContext.Client.GetGenericsAsync(Folder, "ZenitelStationInfo");

                Stations = new ObservableCollection<AssociationViewModel>(station.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
#pragma warning disable CS4014
                GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(LoadStations));
#pragma warning restore CS4014
            }
        }

        void SetHardware()
        {
            // The order of the Concat calls sets the display order: readers, engage readers,
            // inputs, outputs, areas, points, intrusion outputs, then stations. Every list must
            // already be set; after a failed reload the previous collection is used.
            Hardware = new ObservableCollection<AssociationViewModel>(Readers.Concat(EngageReaders).Concat(Inputs).Concat(Outputs).Concat(Areas).Concat(Points).Concat(IntrusionOutputs).Concat(Stations));
        }

        public override async Task Saving()
        {
            try
            {
                // Switches name validation on, so an empty CommonName makes HasErrors true and the
                // whole save is skipped while the view shows the error.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    // A new camera (no key) is added to the folder; a stored one is sent only when
                    // edited, but association changes are still pushed.
                    if (Item.Key == null)
                        Item = await GlobalContext.Client.AddCameraAsync(Folder, Item);
                    else if (IsDirty)
                        await GlobalContext.Client.UpdateCameraAsync(Item);

                    RefreshAssociationsCommand?.Execute(null);

                    // ToList takes a copy because handled trackers are removed from ChangeTrackers
                    // inside the loop.
                    foreach (var changeTracker in ChangeTrackers.ToList())
                    {
                        // The type check matches AssociationViewModel exactly, so trackers for
                        // other object types, subclasses included, are left alone.
                        if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            var association = changeTracker.KeepObject as AssociationViewModel;

                            if (association != null)
                            {
                                if (changeTracker.ChangeType == ChangeType.Add)
                                {
                                    await GlobalContext.Client.AssignConnectedObjectAsync(association.Item, Item, "Camera");
                                }
                                else if (changeTracker.ChangeType == ChangeType.Update)
                                {
                                    // An update is sent as removing the old link and then
                                    // assigning the new one. Example: changing the linked reader
                                    // from A to B removes A's link to this camera, then links B.
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(association.PreviousItem, Item, "Camera");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(association.Item, Item, "Camera");
                                }
                                else if (changeTracker.ChangeType == ChangeType.Delete && Hardware.Any(x => x.Key == association.Key))
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(association.Item, Item, "Camera");
                                }

                                // Clearing PreviousItem lets a later edit of this association
                                // start from the link that now exists.
                                association.PreviousItem = null;
                                ChangeTrackers.Remove(changeTracker);
                            }
                        }
                    }

                    // Other open views get this camera's key and its current name, so they can
                    // reload and rename matching entries.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CameraInfo), ItemKey = Item.Key, CommonName = Item.CommonName });

                    // Trackers and dirty flag are reset only after every call succeeded; on an
                    // exception the unsent trackers stay, so a retry resends only the pending changes.
                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                // On failure the document stays open and keeps its dirty flag and any trackers not
                // yet sent.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The action passed in is replaced, so base.Delete always gets this server delete.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteCameratAsync(Item);

                    // Sent before Close with no CommonName, so receivers may reload but rename
                    // nothing.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CameraInfo), ItemKey = Item.Key });

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CameraViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        /// <summary>
        /// The plugin is disposed before the base close runs.
        /// </summary>
        public override void Close()
        {
            ((IDisposable)VideoPlayerPlugin)?.Dispose();

            base.Close();
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            // Raising CommonName as well makes bindings on the name field ask GetErrors again, so
            // the error appears as soon as a save starts.
            set
            {
                isSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null property name asks for errors on the whole object, which here is the same name
        /// check. Example: with IsSubmitting true and CommonName empty, one message is returned;
        /// before any save, null is returned.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };

            return null;
        }

        /// <summary>
        /// Computed on each read by asking for whole-object errors.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
