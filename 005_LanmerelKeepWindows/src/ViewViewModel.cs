/*
 * Edits a "View" item, which is a grid of camera slots plus links to hardware in one folder.
 * Initialize loads the item, the folder's cameras and each hardware list in parallel, then merges
 * the hardware lists into Hardware; a new item also gets default event times and a 2x2 template.
 * The slot contents live in AssignedCameraKeys, and each change to them is written into
 * GenericModel and serialized as JSON into Values. Saving validates the name and checks for
 * duplicate slots, writes the item, makes its "Camera{i}" object links match the slots, applies
 * the hardware change trackers and then broadcasts RefreshRequired. The RefreshRequired handler
 * registered in the constructor reloads whichever lists a message concerns.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;


using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

using Newtonsoft.Json;

#endregion

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Also implements INotifyDataErrorInfo, and its only rule is that the display name is required
    /// once a save has started.
    /// </summary>
    public class ViewViewModel : GenericDocumentViewModel<GenericInfo, View>, INotifyDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Backing field for IsSubmitting; it gates the empty-name error in GetErrors.
        /// </summary>
        private bool isSubmitting;

        #endregion

        #region Properties

        /// <summary>
        /// Stored through the generic model like the other item values; a new item starts at 15, as
        /// does PreEventDefault.
        /// </summary>
        public int PostEventDefault
        {
            get => GetGenericProperty(() => PostEventDefault);
            set => SetGenericProperty(() => PostEventDefault, value);
        }

        public int PreEventDefault
        {
            get => GetGenericProperty(() => PreEventDefault);
            set => SetGenericProperty(() => PreEventDefault, value);
        }

        /// <summary>
        /// The setter calls OnTemplateChanged after storing, so every assignment replaces the slot
        /// collection and discards previously chosen cameras, even when the same template is set
        /// again.
        /// </summary>
        public TemplateType Template
        {
            get => GetGenericProperty(() => Template);
            set
            {
                SetGenericProperty(() => Template, value);
                OnTemplateChanged();
            }
        }

        /// <summary>
        /// Builds a slot collection whose size is set by the template: _2x2 gives 4 slots, _1x5
        /// gives 6 and _3x3 gives 9. Each slot starts null, which means an empty slot.
        /// </summary>
        public void OnTemplateChanged()
        {
            if (Template == TemplateType._2x2)
            {
                AssignedCameraKeys = new ObservableCollection<string>(new string[4]);
            }

            else if (Template == TemplateType._1x5)
            {
                AssignedCameraKeys = new ObservableCollection<string>(new string[6]);
            }

            else if (Template == TemplateType._3x3)
            {
                AssignedCameraKeys = new ObservableCollection<string>(new string[9]);
            }

            // Re-serializes Values on every add, remove or replace in the slots, so picking a
            // camera for a slot marks the stored JSON at once.
            AssignedCameraKeys.CollectionChanged += (sender, e) =>
            {
                UpdateAssignedCameraKeys();
            };

            // Called right away so Values holds the fresh empty slots before any edit is made.
            UpdateAssignedCameraKeys();
        }

        /// <summary>
        /// A slot's position is its number: Saving links index 0 as "Camera0", index 1 as
        /// "Camera1", and so on.
        /// </summary>
        public ObservableCollection<string> AssignedCameraKeys
        {
            get => GetGenericProperty(() => AssignedCameraKeys);
            set => SetGenericProperty(() => AssignedCameraKeys, value);
        }

        /// <summary>
        /// Starts empty because LoadAssignedHardware only replaces it for an item that already has
        /// a key, and Initialize attaches its change handler to this collection either way.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedHardware { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Readers through EngageReaders are lookup lists that are reloaded as a whole; SetHardware
        /// joins them into Hardware.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Readers { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Inputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Outputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Areas { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Points { get; set; }
        public virtual ObservableCollection<AssociationViewModel> IntrusionOutputs { get; set; }
        public virtual ObservableCollection<AssociationViewModel> EngageReaders { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Hardware { get; set; }
        /// <summary>
        /// Not assigned here; Saving invokes it through a null check.
        /// </summary>
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }
        /// <summary>
        /// The folder's cameras, minus those whose PluginId is "YourSix". Saving uses this list to
        /// decide which slot keys are still valid.
        /// </summary>
        public virtual ObservableCollection<CameraItemViewModel> Cameras { get; set; }

        #endregion


        #region Constructors

        /// <summary>
        /// Protected so that instances come from Create through ViewModelSource. The handler below
        /// runs for every RefreshRequired message sent after registration.
        /// </summary>
        protected ViewViewModel(GenericInfo item) : base(item)
        {
            this.Register<RefreshRequired>(async x =>
            {
                // AXIS: Special Case - Validate the folder first, then only reload cameras if folder is the same previously selected.
                if (x.FolderKey == Folder.Key)
                {
                    // Cameras are reloaded only for camera messages that come from this view's
                    // folder.
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(CameraInfo))
                    {
                        await LoadCameras();
                    }

                    try
                    {
                        // For a controller or downstream message, the three lists are reloaded
                        // only when GetByIdsAsync returns nothing for the key. A failure here is
                        // reported, and the type checks after it still run.
                        if ((x.ForType == typeof(ControllerInfo) || x.ForType == typeof(DownstreamInfo)) && !(await GlobalContext.Client.GetByIdsAsync(new string[] { x.ItemKey })).Any())
                        {
                            await Task.WhenAll(
                                LoadReaders(),
                                LoadInputs(),
                                LoadOutputs());
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(RefreshRequired));
                    }

                    if (x.ForType == typeof(DorveviaReaderInfo))
                    {
                        await LoadReaders();
                    }

                    if (x.ForType == typeof(DorveviaInputInfo))
                    {
                        await LoadInputs();
                    }
                    if (x.ForType == typeof(DorveviaOutputInfo))
                    {
                        await LoadOutputs();
                    }
                    // A panel change reloads all three lists that hang off it: Areas, Points and
                    // IntrusionOutputs.
                    if (x.ForType == typeof(BoschPanelInfo))
                    {
                        await Task.WhenAll(
                            LoadAreas(),
                            LoadPoints(),
                            LoadIntrusionOutputs());
                    }
                    if (x.ForType == typeof(EngageReaderInfo))
                    {
                        await LoadEngageReader();
                    }

                    // Hardware is a copy built by concatenation, so it is rebuilt after any of its
                    // source lists may have been replaced; camera messages do not touch it.
                    if (
                        x.ForType == typeof(ControllerInfo) ||
                        x.ForType == typeof(DownstreamInfo) ||
                        x.ForType == typeof(DorveviaReaderInfo) ||
                        x.ForType == typeof(DorveviaInputInfo) ||
                        x.ForType == typeof(DorveviaOutputInfo) ||
                        x.ForType == typeof(BoschPanelInfo) || 
                        x.ForType == typeof(EngageReaderInfo))
                    {
                        SetHardware();
                    }
                }

                // Sits outside the folder check, so a rename from any folder updates the names of
                // matching entries in Hardware.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var h in Hardware.Where(y => y.Key == x.ItemKey))
                    {
                        h.CommonName = x.CommonName;
                    }
                }
                
            });
        }

        /// <summary>
        /// ViewModelSource builds the POCO proxy, so the virtual properties raise change
        /// notifications. Folder is assigned after construction, and the constructor's handler
        /// reads Folder only when a message arrives. The task is already completed when it is
        /// returned.
        /// </summary>
        public static Task<ViewViewModel> Create(FolderInfo folder, GenericInfo view = null)
        {
            var c = ViewModelSource.Create(() => new ViewViewModel(view));
            c.Caption = c.CommonName ?? Resources.New_View;
            c.CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png"));
            c.Folder = folder;
            return Task.FromResult(c);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The loads run in parallel. Until IsInitialized is set, each loader rethrows, so any
        /// single failure lands in the catch below, which shows the error and closes the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(
                    LoadItem(),
                    LoadCameras(),
                    LoadAssignedHardware(),
                    LoadReaders(),
                    LoadInputs(),
                    LoadOutputs(),
                    LoadPoints(),
                    LoadAreas(),
                    LoadIntrusionOutputs(),
                    LoadEngageReader()
                );

                // Needs every one of its seven source lists to be non-null, so it runs only after
                // all the loads have finished.
                SetHardware();
                // Attached after LoadAssignedHardware has swapped in the loaded collection, so the
                // handler sits on the instance that the UI edits.
                AddCollectionChangedEventHandler(AssignedHardware);

                // An item without a key is new. Assigning Template builds the slots and hooks
                // their handler. An existing item keeps the AssignedCameraKeys it already has and
                // only gets the handler.
                if (Item.Key == null)
                {
                    PreEventDefault = 15;
                    PostEventDefault = 15;
                    Template = TemplateType._2x2;
                }

                else
                {
                    AssignedCameraKeys.CollectionChanged += (sender, e) =>
                    {
                        UpdateAssignedCameraKeys();
                    };
                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Shares the collection reference with GenericModel, then serializes the whole model, so
        /// Values always carries the complete current state and not only the slots.
        /// </summary>
        private void UpdateAssignedCameraKeys()
        {
            GenericModel.AssignedCameraKeys = AssignedCameraKeys;
            Values = JsonConvert.SerializeObject(GenericModel);
        }

        /// <summary>
        /// Replacing the lookup lists, Hardware or Cameras does not reach the base handling; only
        /// the edited properties do. A change to CommonName also refreshes the caption.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Readers) &&
                    e.PropertyName != nameof(Inputs) &&
                    e.PropertyName != nameof(Outputs) && 
                    e.PropertyName != nameof(Areas) &&
                    e.PropertyName != nameof(Points) && 
                    e.PropertyName != nameof(IntrusionOutputs) &&
                    e.PropertyName != nameof(EngageReaders) &&
                    e.PropertyName != nameof(Hardware) && 
                    e.PropertyName != nameof(Cameras) )
            {
                base.OnPropertyChanged(sender, e);
            }
            if (e.PropertyName == nameof(CommonName))
            {
                // A blank or whitespace-only name, such as "  ", shows the default
                // Resources.New_View caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_View;
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                var x = await GlobalContext.Client.GetCamerasAsync(Folder);
                Cameras = new ObservableCollection<CameraItemViewModel>(x.Where(x => x.PluginId != "YourSix").Select(x => new CameraItemViewModel(x)));
            }

            catch (Exception ex)
            {
                // During initialization the error is rethrown so that Initialize can abort.
                // Afterwards it is only reported, and the previous Cameras list stays in place.
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadCameras));
            }
        }

        public async Task LoadAssignedHardware()
        {
            try
            {
                // A new item has no key, so nothing can reference it yet; the empty collection
                // from the field initializer stays. Loaded entries are sorted by CommonName.
                if (Item.Key != null)
                {
                    var hardware = await GlobalContext.Client.GetReferencingObjectsAsync<BaseInfo>(Item);
                    AssignedHardware = new ObservableCollection<AssociationViewModel>(hardware.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadAssignedHardware));
            }
        }
        public async Task LoadReaders()
        {
            try
            {
                var dorveviaReaders = await GlobalContext.Client.GetDorveviaReadersAsync(Folder);
                // Every loader wraps its items in AssociationViewModel the same way, passing true
                // as the second argument.
                Readers = new ObservableCollection<AssociationViewModel>(dorveviaReaders.Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadReaders));
            }
        }

        private async Task LoadInputs()
        {
            try
            {
                var result = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaInput");
                // Inputs with any object link whose relation is "Reader" are left out. LoadOutputs
                // applies the same filter.
                Inputs = new ObservableCollection<AssociationViewModel>(result.OfType<DorveviaInputInfo>().Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadInputs));
            }
        }

        private async Task LoadOutputs()
        {
            try
            {
                var result = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaOutput");
                Outputs = new ObservableCollection<AssociationViewModel>(result.OfType<DorveviaOutputInfo>().Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadOutputs));
            }
        }

        private async Task LoadAreas()
        {
            try
            {
                var result = await GlobalContext.Client.SearchAsync(Folder, "type:BoschArea");
                // OfType keeps only BoschAreaInfo results; any other type the search returns is
                // dropped.
                Areas = new ObservableCollection<AssociationViewModel>(result.OfType<BoschAreaInfo>().Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadAreas));
            }
        }

        private async Task LoadPoints()
        {
            try
            {
                var result = await GlobalContext.Client.SearchAsync(Folder, "type:BoschPoint");
                Points = new ObservableCollection<AssociationViewModel>(result.OfType<BoschPointInfo>().Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadPoints));
            }
        }

        private async Task LoadIntrusionOutputs()
        {
            try
            {
                var result = await GlobalContext.Client.SearchAsync(Folder, "type:BoschOutput");
                IntrusionOutputs = new ObservableCollection<AssociationViewModel>(result.OfType<BoschOutputInfo>().Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadIntrusionOutputs));
            }
        }

        private async Task LoadEngageReader()
        {
            try
            {
                // Engage readers are searched on the folder's instance, with child folders included,
                // rather than on the folder itself.
                var result = await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder), "type:EngageReader", includeChildFolders: true);
                // Unlike the other loaders, it applies no OfType filter, so every search result
                // becomes an entry.
                EngageReaders = new ObservableCollection<AssociationViewModel>(result.Select(x => new AssociationViewModel(x, true)));
            }

            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(LoadEngageReader));
            }
        }

        /// <summary>
        /// The order of the Concat calls sets the order of the combined list. The result is a new
        /// collection, so later edits to the source lists do not reach it.
        /// </summary>
        private void SetHardware()
        {
            // The order here sets the order shown in the combined list: Dorvevia readers, Engage
            // readers, inputs, outputs, areas, points, then intrusion outputs.
            Hardware = new ObservableCollection<AssociationViewModel>(Readers.Concat(EngageReaders).Concat(Inputs).Concat(Outputs).Concat(Areas).Concat(Points).Concat(IntrusionOutputs));
        }

        /// <summary>
        /// Null slots are ignored, so any number of empty slots is allowed. For example, ["a",
        /// null, "a", null] groups "a" twice, so the method shows the error itself and returns
        /// true.
        /// </summary>
        private bool HasDuplicateViews()
        {
            if (AssignedCameraKeys.Where(x => x != null).GroupBy(x => x).Any(x => x.Count() > 1))
            {
                DXMessageBox.Show(Resources.View_must_not_contain_duplicate_cameras, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validation first, then the item and its camera links (only when dirty), then the
        /// hardware change trackers and a refresh broadcast. An exception at any step is shown, and
        /// the steps after it do not run.
        /// </summary>
        public async override Task Saving()
        {
            try
            {
                // Raises a change on CommonName, so an empty name now reports an error through
                // GetErrors and HasErrors.
                IsSubmitting = true;

                if (!HasErrors && !HasDuplicateViews())
                {
                    // When nothing on the item changed, the item write is skipped, but the
                    // trackers and the refresh message below still run.
                    if (IsDirty)
                    {
                        //null out item if it dne
                        for (var index = 0; index < AssignedCameraKeys.Count(); index++)
                        {
                            // A slot whose camera is no longer in the loaded Cameras list is
                            // emptied. Each assignment fires the slot handler and re-serializes
                            // Values before the item is written.
                            if (!Cameras.Any(y => y.Item.Key == AssignedCameraKeys[index]))
                                AssignedCameraKeys[index] = null;
                        }

                        // Link calls are gathered and awaited together, and objectLinksToAdd
                        // mirrors them locally so Item.ObjectLinks can be updated without a
                        // reload.
                        var connectedObjects = new List<Task>();
                        var objectLinksToAdd = new List<ObjectLinkItem>();


                        // The index goes up for every slot, including empty ones, so relation
                        // names follow positions: the third slot is always "Camera2".
                        var i = 0;

                        // A new item is given its type name and an empty JSON object for Values if
                        // it has none, and is added. The returned item, which now has a key,
                        // replaces Item before any link is made.
                        if (Item.Key == null)
                        {
                            Item.TypeName = "View";
                            if (Item.Values == null)
                            {
                                Item.Values = "{}";
                            }

                            Item = await GlobalContext.Client.AddGenericAsync(Folder, Item);

                            foreach (var key in AssignedCameraKeys)
                            {
                                if (key != null)
                                {
                                    var cam = Cameras.SingleOrDefault(x => x.Item.Key == key);
                                    if (cam != null)
                                    {
                                        connectedObjects.Add(GlobalContext.Client.AssignConnectedObjectAsync(Item, cam.Item, $"Camera{i}"));
                                        objectLinksToAdd.Add(cam.Item.AsObjectLink($"Camera{i}"));
                                    }
                                    i++;
                                }
                                else
                                {
                                    i++;
                                }

                            }

                            await Task.WhenAll(connectedObjects);
                            // Appends the new camera links to the returned item's links, so the
                            // local copy matches what was just assigned.
                            Item.ObjectLinks = Item.ObjectLinks.Concat(objectLinksToAdd).ToArray();
                        }
                        else
                        {
                            // Where captures the current ObjectLinks array, so later reassignments
                            // of Item.ObjectLinks in the loop do not change what this query
                            // enumerates. It matches any relation that contains "Camera".
                            var cameras = Item.ObjectLinks.Where(x => x.Relation.Contains("Camera"));
                            await GlobalContext.Client.UpdateGenericAsync(Item, false);

                            var cameraLink = new ObjectLinkItem();
                            foreach (var key in AssignedCameraKeys)
                            {
                                // There are three cases per slot. An emptied slot with a link is
                                // unlinked. A filled slot without a link is linked. A filled slot
                                // whose link points at another key is relinked. A filled slot
                                // already linked to the same key is left alone.
                                if (key == null && cameras.Any(x => x.Relation == $"Camera{i}"))
                                {
                                    // Finds the camera through the old link's key; if that camera
                                    // is not in Cameras, null is passed as the object to unlink.
                                    connectedObjects.Add(GlobalContext.Client.RemoveConnectedObjectAsync(Item, Cameras.SingleOrDefault(x => x.Item.Key == cameras.SingleOrDefault(x => x.Relation == $"Camera{i}").LinkedObjectKey)?.Item, $"Camera{i}"));
                                    Item.ObjectLinks = Item.ObjectLinks.Where(x => x.Relation != $"Camera{i}").ToArray();
                                }
                                else if (key != null && !cameras.Any(x => x.Relation == $"Camera{i}"))
                                {
                                    connectedObjects.Add(GlobalContext.Client.AssignConnectedObjectAsync(Item, Cameras.SingleOrDefault(c => c.Item.Key == key)?.Item, $"Camera{i}"));
                                    objectLinksToAdd.Add(Cameras.SingleOrDefault(c => c.Item.Key == key)?.Item?.AsObjectLink($"Camera{i}"));
                                }
                                else if (key != null && cameras.SingleOrDefaultAndCompare(out cameraLink, y => y.Relation == $"Camera{i}", y => y.LinkedObjectKey != key))
                                {
                                    connectedObjects.Add(GlobalContext.Client.AssignConnectedObjectAsync(Item, Cameras.SingleOrDefault(c => c.Item.Key == key)?.Item, $"Camera{i}"));
                                    // cameraLink is set by the out argument of the preceding test,
                                    // and its key is moved to the newly chosen camera.
                                    cameraLink.LinkedObjectKey = key;
                                }
                                i++;
                            }

                            await Task.WhenAll(connectedObjects);
                            Item.ObjectLinks = Item.ObjectLinks.Concat(objectLinksToAdd).ToArray();
                        }
                    }



                    RefreshAssociationsCommand?.Execute(null);

                    // The list is copied because each tracker is removed from ChangeTrackers
                    // inside the loop.
                    foreach (var tracker in ChangeTrackers.ToList())
                    {
                        // AXIS: Ensure that Key Device relations are added/removed
                        if (tracker.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            if ((tracker.KeepObject as AssociationViewModel) is AssociationViewModel association)
                            {
                                if (tracker.ChangeType == ChangeType.Add)
                                {
                                    // Links the hardware item to this view under the "View"
                                    // relation.
                                    await GlobalContext.Client.AssignConnectedObjectAsync(association.Item, Item, "View", enforceUniqueReferenceCount: false);
                                }
                                else if (tracker.ChangeType == ChangeType.Update)
                                {
                                    // The old hardware is unlinked before the new one is linked,
                                    // so a changed association never keeps both.
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(association.PreviousItem, Item, "View");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(association.Item, Item, "View", enforceUniqueReferenceCount: false);
                                }
                                else if (tracker.ChangeType == ChangeType.Delete)
                                {
                                    // A deletion is sent only for hardware that is still in the
                                    // current Hardware list.
                                    if (Hardware.Any(x => x.Key == association.Key))
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(association.Item, Item, "View");
                                    }
                                }

                                // Cleared so that a later update does not unlink an item that has
                                // already been replaced.
                                association.PreviousItem = null;
                            }
                        }

                        ChangeTrackers.Remove(tracker);
                    }

                    // Broadcasts the saved key and name; handlers that match on ItemKey, including
                    // this class's own, use it to update displayed names.
                    this.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        GenericTypeName = "View",
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName,
                    });

                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public async void SetCameraObjectLink(CameraInfo camera, int index)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// The action passed in by the caller is replaced, so base.Delete always receives this
        /// deletion routine. The lambda is async and void, so it catches its own errors. The
        /// refresh message still carries the key of the deleted item.
        /// </summary>
        public override void Delete(Action action)
        {

            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteGenericAsync(Item);
                    this.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        GenericTypeName = "View",
                        ItemKey = Item.Key,
                    });
                    Close();
                }

                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ViewViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        #endregion

        #region Repository Validation

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);

            }
        }

        /// <summary>
        /// A null property name is treated as a request for the whole object. The result is one
        /// message only while submitting with a null or empty name; a whitespace-only name passes
        /// this check, although the caption treats it as blank.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
