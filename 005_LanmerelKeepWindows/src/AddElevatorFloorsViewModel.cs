/*
 * Drives a modal dialog that edits which floors are linked to one elevator reader, and at which
 * floor number. ShowDialog builds the POCO view model, fills in the reader and view mode, and
 * blocks until the window closes. Each grid row is a FloorItemViewModel slot. FloorMap records the
 * floor each slot number held after the last load or save, so Saving can compare the grid against
 * it and send only the needed link and unlink calls. A RefreshRequired message reloads the floors
 * while keeping slot edits that are not yet saved.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.Hierarchy;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanmerel.Keep.Windows
{
    public class AddElevatorFloorsViewModel : DocumentViewModel<BaseInfo>
    {
        #region Properties
        AddElevatorFloorsView AddElevatorFloorsView { get; set; }
        public InstanceSettingsInfo Settings { get; set; }

        public virtual string Title { get; set; }
        public virtual int Columns { get; set; }
        public virtual int Floors { get; set; }
        public virtual bool UseBackAndFrontView { get; set; }
        public virtual bool IsCopying { get; set; }
        /// <summary>
        /// True while components are still loading or ShowLoading is set. Because it is computed,
        /// it gets no change notice of its own, so the AllComponentsLoaded setter raises one for
        /// it.
        /// </summary>
        public virtual bool Loading => !AllComponentsLoaded || ShowLoading;
        public virtual bool AllComponentsLoaded
        {
            get => GetProperty(() => AllComponentsLoaded);
            set
            {
                SetProperty(() => AllComponentsLoaded, value);
                RaisePropertyChanged(() => Loading);
            }
        }
        public DorveviaReaderInfo Reader { get; set; }
        public virtual ObservableCollection<FloorInfo> AllElevatorFloors { get; set; } = new ObservableCollection<FloorInfo>();
        /// <summary>
        /// Keyed by floor number and holding null for empty slots, this is the baseline that Saving
        /// and the refresh handler compare the grid against.
        /// </summary>
        public virtual Dictionary<int, FloorInfo> FloorMap { get; set; } = new Dictionary<int, FloorInfo>();
        public virtual ObservableCollection<FloorItemViewModel> AssignedFloors { get; set; } = new ObservableCollection<FloorItemViewModel>();
        /// <summary>
        /// Pairs of floor key and floor number for slot edits not yet saved. They are captured
        /// before a refresh reload, put back afterwards, and then cleared.
        /// </summary>
        public List<Tuple<string,int>> ChangedFloors { get; set; } = new List<Tuple<string, int>>();
        public FloorViewMode ViewMode { get; set; }
        public DorveviaElevatorType ElevatorType { get; set; } 

        #endregion

        #region Exposed Methods
        /// <summary>
        /// Returns only after the modal window closes, so the caller reads the final state from the
        /// returned view model. The back floor view gets two grid columns and other modes get one.
        /// </summary>
        public static AddElevatorFloorsViewModel ShowDialog(string title, FolderInfo folder, DorveviaReaderInfo reader, FloorViewMode viewMode, bool useBackFrontView = false)
        {
            var viewModelResult = ViewModelSource.Create(() => new AddElevatorFloorsViewModel());

            viewModelResult.Title = title;
            viewModelResult.Folder = folder;
            viewModelResult.Reader = reader;
            viewModelResult.ViewMode = viewMode;
            viewModelResult.UseBackAndFrontView = viewMode == FloorViewMode.BackFloorView;
            viewModelResult.Columns = viewModelResult.UseBackAndFrontView ? 2 : 1;
            viewModelResult.ElevatorType = reader.ElevatorType;

            viewModelResult.AddElevatorFloorsView = new AddElevatorFloorsView() { Owner = GlobalContext.MainView };
            viewModelResult.AddElevatorFloorsView.DataContext = viewModelResult;
            viewModelResult.AddElevatorFloorsView.ShowDialog();

            return viewModelResult;
        }


        public AddElevatorFloorsViewModel(BaseInfo item = null) : base(item)
        {
            // Reacts only to floor refreshes for this folder that carry an action. Loading shows
            // until the reload and the re-application of edits finish.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(FloorInfo) && !string.IsNullOrEmpty(x.Action))
                {
                    AllComponentsLoaded = false;

                    // Captures slots whose grid floor differs from the mapped floor, such as slot
                    // 2 changed from A to B, but only when nothing is pending. The reload below
                    // replaces AssignedFloors and would otherwise lose these edits.
                    if (x.Action == "AddedNewFloor" && !ChangedFloors.Any())
                    {
                        this.ChangedFloors = AssignedFloors.Where(y => FloorMap[y.FloorNumber]?.Key != y.Floor?.Key).Select(z => new Tuple<string, int>(z.Floor?.Key, z.FloorNumber)).ToList();
                    }

                    await LoadElevatorFloors();

                    //Updates mapping to ensure accurate future saving 
                    foreach (var assignedFloor in AssignedFloors)
                    {
                        FloorMap[assignedFloor.FloorNumber] = assignedFloor.Item;
                    }

                    var obj = x.Object;

                    // An int payload is a floor number. The floor whose key equals ItemKey goes
                    // into every slot with that number, so Object 3 puts that floor into slot 3.
                    if (obj is int)
                    {
                        var floorNumber = (int)obj;
                        var newFloorItem = AllElevatorFloors.SingleOrDefault(y => y.Key == x.ItemKey);

                        if (newFloorItem != null)
                        {
                            AssignedFloors.Where(y => y.FloorNumber == floorNumber).ForEach(z =>
                            {
                                z.Floor = newFloorItem;
                            });
                        }
                    }

                    // Re-applies the captured edits onto the fresh slots by key and floor number.
                    // Keys that are not among the reloaded floors are skipped.
                    if (ChangedFloors.Any())
                    {
                        foreach (var change in ChangedFloors)
                        {
                            var newFloorItem = AllElevatorFloors.SingleOrDefault(y => y.Key == change.Item1);

                            if (newFloorItem != null)
                            {
                                AssignedFloors.Where(y => y.FloorNumber == change.Item2).ForEach(z =>
                                {
                                    z.Floor = newFloorItem;
                                });
                            }
                        }
                    }

                    // Emptying the list lets the next AddedNewFloor message capture edits afresh.
                    ChangedFloors.Clear();
                    AllComponentsLoaded = true;
                }
            });
        }

        protected override async Task Initialize()
        {
            // Settings must load first, because LoadElevatorFloors reads MaxElevatorFloors from
            // them for SECO readers. The map is then built from the loaded slots so that Saving
            // has a baseline.
            await LoadInstanceSettings();
            await LoadElevatorFloors();

            //Updates mapping to ensure accurate future saving 
            foreach (var assignedFloor in AssignedFloors)
            {
                FloorMap[assignedFloor.FloorNumber] = assignedFloor.Item;
            }
        }

        async Task LoadInstanceSettings()
        {
            try
            {
                var client = GlobalContext.Client;
                var instance = await GlobalContext.GetInstanceForFolder(Folder);
                var settings = await client.GetSettingsForInstance(instance);
                Settings = settings;
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(AddElevatorFloorsViewModel), nameof(LoadInstanceSettings));
            }
        }

        public async Task LoadElevatorFloors()
        {
            try
            {
                // SECO_Integration readers use the instance setting, and HID_Relay and Relay
                // readers use the reader's own NumberOfFloors. Any other type, or a missing value,
                // gives 0, which adds no empty slots.
                var maximumFloors = Reader.ElevatorType == DorveviaElevatorType.SECO_Integration ? Settings?.MaxElevatorFloors ?? 0 : Reader.ElevatorType == DorveviaElevatorType.HID_Relay || Reader.ElevatorType == DorveviaElevatorType.Relay ? Reader.NumberOfFloors.GetValueOrDefault() : 0;
                var existingFloors = await GlobalContext.Client.GetFloorsAsync(Folder);

                AllElevatorFloors = new ObservableCollection<FloorInfo>(existingFloors.OrderBy(x => x.CommonName));

                // A floor counts as assigned when it has an ElevatorReader link to this reader.
                // Its slot number comes from that link's BSON metadata, and 0 is used if there is
                // none.
                AssignedFloors = new ObservableCollection<FloorItemViewModel>(AllElevatorFloors.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == Reader.Key)).Select(y => new FloorItemViewModel(Folder, y) { Type = ViewMode, FloorNumber = y.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == Reader.Key)?.MetaDataBson.FromBson<FloorStatus>().Floor ?? 0 }));

                // Fills the gaps with empty slots. For example, with a maximum of 5 and floors
                // linked at 2 and 4, empty slots 1, 3 and 5 are added.
                if (AssignedFloors.Count < maximumFloors)
                {
                    for (int i = 1; i <= maximumFloors; i++)
                    {
                        if (AssignedFloors.All(x => x.FloorNumber != i))
                        {                          
                            AssignedFloors.Add(new FloorItemViewModel(Folder) { Type = ViewMode, FloorNumber = i });
                        }
                    }
                }

                // Replaces the collection rather than sorting in place, so the grid receives rows
                // in floor-number order 1, 2, 3…
                AssignedFloors = new ObservableCollection<FloorItemViewModel>(AssignedFloors.OrderBy(x => x.FloorNumber));                
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(AddElevatorFloorsViewModel), nameof(LoadElevatorFloors));
            }
        }

        public override void Close()
        {
            AddElevatorFloorsView.Close();
        }

        /// <summary>
        /// Slots whose floor matches the map make no call. A slot swapped from A to B unlinks A,
        /// then links B with its floor number in FloorStatus, and a newly emptied slot only
        /// unlinks. The map is updated after each call, so a second save repeats nothing.
        /// </summary>
        public async override Task Saving()
        {
            try
            {
                //Now we need to inspect whats in the grid versus what was loaded, so we can properly remove or add assignments
                //We primarily use our mapping which was generated on load, and the order returned from the server
                foreach (var floor in AssignedFloors)
                {
                    //If the item is not null we know there is an assigned floor
                    if (floor.Item != null)
                    {
                        //If a previous floor assignment did not exist, we know a new one has appeared
                        if (FloorMap[floor.FloorNumber]?.Key == null) 
                        {
                            // Add the new floor assignment
                            await GlobalContext.Client.AssignConnectedObjectAsync(floor.Item, Reader, "ElevatorReader", false, new FloorStatus() { Floor = floor.FloorNumber });
                            // Floor returns the same value as Item, so the map now holds the floor
                            // just linked.
                            FloorMap[floor.FloorNumber] = floor.Floor;
                        }
                        else if (FloorMap[floor.FloorNumber]?.Key != floor.Item.Key)//If an assignment existed and it doesnt match our current floor, we know the item has been changed in this position.
                        {
                            //Remove previous assignment
                            await GlobalContext.Client.RemoveConnectedObjectAsync(FloorMap[floor.FloorNumber], Reader, "ElevatorReader");

                            //Add new assignment
                            await GlobalContext.Client.AssignConnectedObjectAsync(floor.Item, Reader, "ElevatorReader", false, new FloorStatus() { Floor = floor.FloorNumber });
                            FloorMap[floor.FloorNumber] = floor.Floor;
                        }
                    }
                    else
                    {
                        //if we have no item, we have nothing to assign in this spot. It could be that an assignment was removed,
                        //so we must check to see if there was a previous assignment assigned to it, and unassign it if so.
                        if (FloorMap[floor.FloorNumber]?.Key != null)
                        {
                            // Remove the previous floor assignment
                            await GlobalContext.Client.RemoveConnectedObjectAsync(FloorMap[floor.FloorNumber], Reader, "ElevatorReader");
                            FloorMap[floor.FloorNumber] = null;
                        }                        
                    }
                }

                // This dialog's own handler also receives the message and reloads. Closing happens
                // only after every call succeeds; on an exception the window stays open and shows
                // the error.
                Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(FloorInfo), Action = "AddedNewFloor" });
                AddElevatorFloorsView.Close();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AddElevatorFloorsViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only property names outside this list reach the base handler. A new view-only
            // property added here should be listed too, or its changes will also pass to the base.
            if(e.PropertyName != nameof(ElevatorType) && e.PropertyName != nameof(ViewMode) && e.PropertyName != nameof(Loading) && e.PropertyName != nameof(AllComponentsLoaded) && e.PropertyName != nameof(Floors) && e.PropertyName != nameof(FloorMap) && e.PropertyName != nameof(UseBackAndFrontView) && e.PropertyName != nameof(Columns) && e.PropertyName != nameof(AllElevatorFloors) && e.PropertyName != nameof(AssignedFloors) && e.PropertyName != nameof(Caption) && e.PropertyName != nameof(IsInitialized) && e.PropertyName != nameof(ShowLoading))
            {
                base.OnPropertyChanged(sender, e);
            }
        }

        public void UpdateView()
        {
            // Columns follows the back/front toggle, two when it is on. Both properties are raised
            // explicitly so the layout updates at once.
            Columns = UseBackAndFrontView ? 2 : 1;
            RaisePropertyChanged(() => Columns);
            RaisePropertyChanged(() => UseBackAndFrontView);
        }

        public async Task CopyFloor()
        {
            try
            {
                // Offers every other reader in the folder that has an elevator type; the reader
                // being edited and readers with type None are left out.
                var readers = (await GlobalContext.Client.GetDorveviaReadersAsync(Folder)).Where(x => x.ElevatorType != DorveviaElevatorType.None && x.Key != Reader.Key).Select(y => new AssociationViewModel(y, true)).ToList();

                var batchAssignmentViewModel = BatchAssignmentViewModel.ShowDialog(readers, new List<DorveviaReaderInfo>(), $"{Properties.Resources.Copy_Floors_from} {Reader.CommonName}");

                // Copying runs only if the selection dialog returns Ok and the user then confirms
                // the replacement warning.
                if (batchAssignmentViewModel.ButtonResult == PromptButtons.Ok && DXMessageBox.Show($"{Properties.Resources.You_are_about_to_copy_the_floor_layout_from} {Reader.CommonName} to selected readers. {Properties.Resources.this_will_replace_any_floor_currently_assigned_to}, {Properties.Resources.do_you_wish_to_continue}", $"{Properties.Resources.Copy_Floors_from} {Reader.CommonName}", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    IsCopying = true;

                    foreach (var batchAssignmentItem in batchAssignmentViewModel.BatchAssignmentItems)
                    {

                        if (batchAssignmentItem.IsSelected)
                        {
                            var targetReader = readers.SingleOrDefault(x => x.Key == batchAssignmentItem.Key)?.Item;

                            if (targetReader != null)
                            {
                                // Uses the floors as last loaded, so it removes the links that the
                                // target reader had at that time.
                                var floorsToRemove = AllElevatorFloors.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == targetReader.Key));

                                //Remove all assignments for the target reader
                                foreach (var floor in floorsToRemove)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(floor, targetReader, "ElevatorReader");
                                }

                                //Assign all floors to target reader
                                foreach (var floor in AssignedFloors.Where(x => !string.IsNullOrEmpty(x.Key)))
                                {
                                    // Copies the slots as they stand in the grid, including edits
                                    // that are not yet saved, and keeps the same floor numbers.
                                    // Slots with an empty Key are skipped.
                                    await GlobalContext.Client.AssignConnectedObjectAsync(floor.Item, targetReader, "ElevatorReader", false, new FloorStatus() { Floor = floor.FloorNumber });
                                }
                            }
                        }
                    }
                }

                IsCopying = false;
            }
            catch (Exception e)
            {
                // IsCopying is reset on both paths, so a failed copy does not leave the copying
                // state set.
                IsCopying = false;
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AddElevatorFloorsViewModel), nameof(CopyFloor)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public void AddFloor()
        {
            // Passes the current slots to the floor-creation dialog.
            CreateFloorViewModel.ShowDialog(Folder, null, AssignedFloors.ToArray());
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Saving is always allowed, because Saving itself makes no call for slots that have not
        /// changed.
        /// </summary>
        public override bool CanSave() => true;
        #endregion
    }
}
