/*
 * Loads and refreshes the lists that the controller editing view model binds to: downstream
 * devices that reference the controller, card formats and input scanner tables from the folder's
 * instance scope, local areas, BACnet peripherals, installed packages and destination dispatch
 * choices. Each loader fetches through GlobalContext.Client or reads Item, then replaces the whole
 * collection property. Before IsInitialized is set, loader errors are rethrown to the caller;
 * after that, they are reported through GlobalContext.HandleException and the property keeps its
 * previous value. LoadAssignedResistanceTables looks up Item's links in CustomResistanceTables, so
 * LoadResistanceTables must have filled that collection first. UpdateResistanceTables later merges
 * a fresh search into the collection and clears slots whose tables disappeared.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel : DocumentViewModel<DorveviaControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Fetches objects whose "Controller" relation points at Item and wraps each one in a
        /// BaseViewModel. An unsaved item, meaning one with a null Key, is skipped and
        /// AssignedDownstreams stays unchanged.
        /// </summary>
        async Task LoadAssignedDownstreams()
        {
            try
            {
                if (Item.Key != null)
                {
                    var downstreams = await GlobalContext.Client.GetReferencingObjectsAsync<DorveviaDownstreamInfo>(Item, relation: "Controller");
                    AssignedDownstreams = new ObservableCollection<BaseViewModel<DorveviaDownstreamInfo>>(downstreams.Select(x => new BaseViewModel<DorveviaDownstreamInfo>(x)));
                }
            }
            catch (Exception e)
            {
                // During initialization the failure propagates so the caller sees it. Afterwards
                // it is reported and swallowed, and this pattern repeats in every loader below.
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadAssignedDownstreams));
            }
        }

        async Task LoadCardFormats()
        {
            try
            {
                if (Folder != null)
                {
                    // A non-shared InstanceInfo folder is used directly. Otherwise the single
                    // InstanceInfo connected through "InstanceScope" is used, with Folder itself
                    // as the fallback. More than one connected instance makes SingleOrDefault
                    // throw, and the catch below handles that.
                    var instance = ((Folder is InstanceInfo instanceInfo && !instanceInfo.IsSharedInstance()) ?
                        Folder as InstanceInfo :
                        (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope")).OfType<InstanceInfo>().SingleOrDefault() ?? Folder);

                    if (instance != null)
                    {
                        var cardFormats = await GlobalContext.Client.SearchAsync(instance, "type:CardFormat", 0, 1000, true, false);
                        // OfType drops any search result that is not a CardFormatInfo.
                        CardFormats = new ObservableCollection<AssociationViewModel>(cardFormats.OfType<CardFormatInfo>().Select(x => new AssociationViewModel(x, true)));
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadCardFormats));
            }
        }

        /// <summary>
        /// Runs synchronously from the links already on Item. Any matching link needs
        /// CustomResistanceTables to be non-null, otherwise the lookup below throws.
        /// </summary>
        private void LoadAssignedResistanceTables()
        {
            try
            {
                // Ordering by relation handles slots in the order "InputScanner.0" to
                // "InputScanner.3".
                var tables = Item.ObjectLinks?
                    .Where(x => x.Relation.Contains("InputScanner"))
                    ?.OrderBy(x => x.Relation)
                    ?.ToArray();

                // For an unsaved controller the method returns before Tables is rebuilt.
                if (Item.Key == null)
                    return;
                if (tables != null)
                foreach (var resistanceTable in tables)
                {
                    // The relation suffix picks the slot, so "InputScanner.2" sets Table3. A
                    // suffix outside 0 to 3 is ignored. A slot with no link keeps its earlier
                    // value. A link whose key is missing from CustomResistanceTables sets the slot
                    // to null.
                    switch (resistanceTable.Relation)
                    {
                        case "InputScanner.0":
                            Table1 = CustomResistanceTables.SingleOrDefault(x => x.Key == resistanceTable.LinkedObjectKey);
                            break;
                        case "InputScanner.1":
                            Table2 = CustomResistanceTables.SingleOrDefault(x => x.Key == resistanceTable.LinkedObjectKey);
                            break;
                        case "InputScanner.2":
                            Table3 = CustomResistanceTables.SingleOrDefault(x => x.Key == resistanceTable.LinkedObjectKey);
                            break;
                        case "InputScanner.3":
                            Table4 = CustomResistanceTables.SingleOrDefault(x => x.Key == resistanceTable.LinkedObjectKey);
                            break;
                    }
                }
                // Tables always holds four entries in slot order, with null for any empty slot.
                Tables = new ObservableCollection<InputScannerInfo> { Table1, Table2, Table3, Table4 };
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadAssignedResistanceTables));
            }
        }

        async Task LoadResistanceTables()
        {
            try
            {
                if (Folder != null)
                {
                    var instance = ((Folder is InstanceInfo instanceInfo && !instanceInfo.IsSharedInstance()) ?
                        Folder as InstanceInfo :
                        (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope")).OfType<InstanceInfo>().SingleOrDefault() ?? Folder);

                    if (instance != null)
                    {
                        var tables = await GlobalContext.Client.SearchAsync(instance, "type:InputScanner", 0, 1000, true, false);
                        CustomResistanceTables = new ObservableCollection<InputScannerInfo>(tables.Cast<InputScannerInfo>());
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadResistanceTables));
            }
        }

        /// <summary>
        /// Skipped for an unsaved controller or when read permission on "LocalArea" is lacking, and
        /// LocalAreas then stays as it was.
        /// </summary>
        async Task LoadLocalAreas()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission(new[] { "LocalArea" }))
                {
                    var localAreas = await GlobalContext.Client.GetLocalAreasForControllerAsync(Item);
                    LocalAreas = new ObservableCollection<LocalAreaViewModel>(localAreas.Select(x => LocalAreaViewModel.Create(x)));
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadLocalAreas));
            }
        }

        /// <summary>
        /// Entries are appended to whatever Settings already holds. Vendor entries appear only when
        /// the matching Has flag is set.
        /// </summary>
        void LoadDestinationDispatch()
        {
            // The "None" entry has a null Item and is added first, so it is the fallback
            // selection.
            Settings.Add(new DispatchSettings()
            {
                Item = null,
                Name = Properties.Resources.None
            });
            if (HasOtis)
            {
                Settings.Add(new DispatchSettings()
                {
                    Item = new OtisDestinationDispatchSettings(),
                    Name = Properties.Resources.Otis_Destination_Dispatch_System
                });
            }
            if (HasKone)
            {
                Settings.Add(new DispatchSettings()
                {
                    Item = new KoneDestinationDispatchSettings(),
                    Name = Properties.Resources.Kone_Destination_Dispatch
                });
            }
            if (HasThyssenKrupp)
            {
                Settings.Add(new DispatchSettings()
                {
                    Item = new ThyssenKruppDestinationDispatchSettings(),
                    Name = Properties.Resources.ThyssenKrupp_Destination_Dispatch
                });
            }
            if (HasMitsubishi)
            {
                Settings.Add(new DispatchSettings()
                {
                    Item = new MitsubishiDestinationDispatchSettings(),
                    Name = Properties.Resources.Mitsubishi_Destination_Dispatch
                });
            }

            // Matches on the runtime type of the current DestinationDispatchSettings. When that is
            // null, both sides are null and the "None" entry matches. If the current type is
            // KoneDestinationDispatchSettings but HasKone is false, nothing matches and
            // FirstOrDefault falls back to "None".
            AssignedSetting = Settings.SingleOrDefault(x =>
                x.Item?.GetType() == DestinationDispatchSettings?.GetType()
            ) ?? Settings.FirstOrDefault();
        }

        /// <summary>
        /// Refreshes CustomResistanceTables in place instead of replacing it, so anything bound to
        /// the existing instance keeps working. The first call just assigns the search result.
        /// </summary>
        async Task UpdateResistanceTables()
        {
            try
            {
                if (Folder != null)
                {
                    var instance = ((Folder is InstanceInfo instanceInfo && !instanceInfo.IsSharedInstance()) ?
                        Folder as InstanceInfo :
                        (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope")).OfType<InstanceInfo>().SingleOrDefault() ?? Folder);

                    if (instance != null)
                    {
                        var tables = new ObservableCollection<InputScannerInfo>((await GlobalContext.Client.SearchAsync(instance, "type:InputScanner", 0, 1000, true, false)).Cast<InputScannerInfo>());
                        if (CustomResistanceTables == null)
                        {
                            CustomResistanceTables = tables;
                            return;
                        }
                        // Adding runs before removing. For example, with existing {A,B} and fresh
                        // {B,C}, adding gives {A,B,C}, then removing A gives {B,C}, and any TableN
                        // slot that held A becomes null.
                        AddRangeToCollection(CustomResistanceTables, tables);
                        RemoveRangeFromCollection(CustomResistanceTables, tables);
                    }
                }

            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadResistanceTables));
                return;
            }
        }

        /// <summary>
        /// Matches by Key. Items already present are kept as they are rather than replaced by the
        /// freshly fetched copies.
        /// </summary>
        private void AddRangeToCollection(ObservableCollection<InputScannerInfo> baseCollection, ObservableCollection<InputScannerInfo> rangeCollection)
        {
            foreach (var rangeItem in rangeCollection)
            {
                if (!baseCollection.Any(x => x.Key == rangeItem.Key))
                {
                    baseCollection.Add(rangeItem);
                }
            }
        }

        private void RemoveRangeFromCollection(ObservableCollection<InputScannerInfo> baseCollection, ObservableCollection<InputScannerInfo> rangeCollection)
        {
            // ToList snapshots the items to remove, so removing inside the loop does not change
            // the sequence being enumerated.
            foreach (var baseItem in baseCollection.Select(x => x as InputScannerInfo).Where(x => !rangeCollection.Select(y => y.Key).Contains(x.Key)).ToList())
            {
                // Clears every slot that referenced the removed table, so no slot keeps an item
                // that is no longer in the list.
                Table1 = Table1?.Key == baseItem.Key ? null : Table1;
                Table2 = Table2?.Key == baseItem.Key ? null : Table2;
                Table3 = Table3?.Key == baseItem.Key ? null : Table3;
                Table4 = Table4?.Key == baseItem.Key ? null : Table4;
                baseCollection.Remove(baseItem);
            }
        }

        /// <summary>
        /// Runs only for a saved controller with HasBACNet. Readers, and peripherals linked through
        /// a "Reader" relation, are excluded. Inputs come first, then outputs, then the rest, each
        /// group ordered by CommonName. For example, input "B", output "A" and input "A" come out
        /// as input A, input B, output A.
        /// </summary>
        async Task LoadPeripherals()
        {
            try
            {
                if (Item.Key != null && HasBACNet)
                {
                    var peripherals = await GlobalContext.Client.GetPeripheralsForControllerAsync(Item);
                    Peripherals = new ObservableCollection<PeripheralViewModel>(peripherals.Where(x => x is not DorveviaReaderInfo && !x.ObjectLinks.Any(y => y.Relation == "Reader")).OfType<DorveviaPeripheralInfo>().OrderByDescending(x => x is DorveviaInputInfo).ThenByDescending(x => x is DorveviaOutputInfo).ThenBy(x => x.CommonName).Select(x => PeripheralViewModel.Create(x)));
                    // Called after each assignment because every load creates a new collection
                    // instance.
                    this.AddCollectionChangedEventHandler(Peripherals);
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadPeripherals));
            }
        }

        /// <summary>
        /// Reads InstalledPackages directly from Item without a server call, and only when the key
        /// is set and IsEp4502 is true.
        /// </summary>
        void LoadPackages()
        {
            try
            {
                if (Item.Key != null && IsEp4502)
                {
                    if (Item is Lp4502Info)
                    {
                        // A null package list becomes an empty collection, so the bound list is
                        // never null for these item types.
                        if ((Item as Lp4502Info).InstalledPackages == null)
                        {
                            ControllerPackages = new ObservableCollection<BaseViewModel<ControllerPackage>>();
                        }
                        else
                        {
                            ControllerPackages = new ObservableCollection<BaseViewModel<ControllerPackage>>((Item as Lp4502Info).InstalledPackages.Select(x => new BaseViewModel<ControllerPackage>(x)));
                        }
                    }
                    else if (Item is Ep4502Info)
                    {
                        // Any other item type leaves ControllerPackages unchanged.
                        if ((Item as Ep4502Info).InstalledPackages == null)
                        {
                            ControllerPackages = new ObservableCollection<BaseViewModel<ControllerPackage>>();
                        }
                        else
                        {
                            ControllerPackages = new ObservableCollection<BaseViewModel<ControllerPackage>>((Item as Ep4502Info).InstalledPackages.Select(x => new BaseViewModel<ControllerPackage>(x)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ControllerViewModel), nameof(LoadPackages));
            }
        }
    }
}
