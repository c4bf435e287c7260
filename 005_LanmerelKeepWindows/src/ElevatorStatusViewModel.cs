/*
 * Shows elevator floors with their readers' status for one folder, either as one row per floor
 * listing its readers or, when IsReaderViewMode is set, as one row per reader listing its floors,
 * and exposes commands to pulse a reader or to lock and unlock a floor. Create sets the folder and
 * icons. Initialize then runs LoadFloors, LoadReaders and LoadData in that order, because LoadData
 * builds ItemsCollection from the Floors and Readers that the two loads store. A RefreshRequired
 * message for this folder either repeats that full reload or patches one floor in place through
 * UpdateObject. Locking and unlocking rewrite the floor list kept on the access level's link to
 * the read-only "Always" schedule by removing the link and adding it back. Unlocking also takes
 * the floor off the first other schedule that lists it and records that in a
 * "PreviousFloorSchedule" link, which locking later reads to give the floor back.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Each item in ItemsCollection is an ElevatorStatusItemViewModel that holds either Floor and
    /// Readers (floor view) or Reader and Floors (reader view). The mode that built the rows
    /// decides which pair is set, so code that reads them branches on IsReaderViewMode first.
    /// </summary>
    public class ElevatorStatusViewModel : ListViewModel<ElevatorStatusItemViewModel>
    {
        /// <summary>
        /// Built from the type name plus GlobalContext.CurrentFolder.Key. That key is read when the
        /// instance is constructed, which happens inside Create before Create assigns Folder.
        /// </summary>
        public override string Key { get; set; } = $"{nameof(ElevatorStatusViewModel)}{GlobalContext.CurrentFolder.Key}";
        /// <summary>
        /// Replaced as a whole by LoadFloors, while the RefreshRequired handler swaps a single
        /// floor by key. It starts empty, so LoadData run before any load yields no rows.
        /// </summary>
        public IEnumerable<FloorInfo> Floors { get; set; } = new List<FloorInfo>();
        

        /// <summary>
        /// Set by LoadReaders. LoadData and UpdateObject look readers up here with SingleOrDefault
        /// by Key, so two readers with one key would throw there.
        /// </summary>
        public IEnumerable<DorveviaReaderInfo> Readers { get; set; } = new List<DorveviaReaderInfo>();
        /// <summary>
        /// Holds only the controllers whose Key appears as some reader's ControllerKey. Refresh
        /// sends a status request to each of them.
        /// </summary>
        public IEnumerable<BaseInfo> Controllers { get; set; } = new List<BaseInfo>();
        /// <summary>
        /// False builds one row per floor and true builds one row per reader. ChangeLayout flips it
        /// and raises the change notifications for it and for the properties derived from it.
        /// </summary>
        public bool IsReaderViewMode { get; set; }

        public ImageSource ReaderLayout { get; set; }
        public ImageSource FloorLayout { get; set; }

        /// <summary>
        /// Img and HeaderImg always hold opposite icons. In floor view Img is ReaderLayout and
        /// HeaderImg is FloorLayout, and the reader view swaps them.
        /// </summary>
        public ImageSource Img => IsReaderViewMode ? FloorLayout : ReaderLayout;
        public ImageSource HeaderImg => !IsReaderViewMode ? FloorLayout : ReaderLayout;


        /// <summary>
        /// Button text naming the view that ChangeLayout would switch to, not the current one.
        /// </summary>
        public string Layout => !IsReaderViewMode ? Properties.Resources.Switch_To_Readers_View : Properties.Resources.Switch_To_Floors_View;


        /// <summary>
        /// Registers this instance's refresh handling. The handler is an async lambda, so each
        /// failure is caught inside it and passed to GlobalContext.HandleException rather than
        /// escaping to the sender.
        /// </summary>
        public ElevatorStatusViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                try
                {
                    // Only messages for this view's folder about floors or elevator access levels
                    // reach this block. The lock and unlock methods send ElevatorAccessLevelInfo
                    // messages with Action FloorStatus, which take the full reload path.
                    if (x.FolderKey == Folder.Key && (x.ForType == typeof(FloorInfo) || x.ForType == typeof(ElevatorAccessLevelInfo)))
                    {
                        // These two actions rebuild every row. LoadData runs after both awaits
                        // because it reads both Floors and Readers.
                        if (new string[] { "AddedNewFloor", "FloorStatus" }.Contains(x.Action))
                        {
                            await LoadFloors();
                            await LoadReaders();
                            LoadData();
                        }
                        else
                        {
                            // Any other action is treated as a change to one object, which is
                            // fetched by ItemKey. If the result holds no FloorInfo, the floor's
                            // rows are dropped instead of patched. Without an ItemKey nothing
                            // happens in this block.
                            if (x.ItemKey != null)
                            {
                                IEnumerable<BaseInfo> res = await GlobalContext.Client.GetByIdsAsync(x.ItemKey);
                                FloorInfo item = res.OfType<FloorInfo>().FirstOrDefault();
                                if (item == null)
                                {
                                    if (!IsReaderViewMode)
                                    {
                                        // The floor view has one row per floor, so the matching
                                        // row is removed. SingleOrDefault throws if two rows share
                                        // that floor key.
                                        ItemsCollection.Remove(ItemsCollection.SingleOrDefault(y => y.Floor.Key == x.ItemKey));
                                    }
                                    else
                                    {
                                        // The reader view keeps floors inside each reader row, so
                                        // the floor's entry is removed from every reader row that
                                        // lists it.
                                        ItemsCollection.Where(y => y.Floors.Any(floor => floor.Item.Key == x.ItemKey)).ForEach(status => status.Floors.Remove(status.Floors.SingleOrDefault(info => info.Item.Key == x.ItemKey)));
                                    }
                                    // Leaves the whole handler, so the reload block below is
                                    // skipped for this message even when ForType is
                                    // ElevatorAccessLevelInfo.
                                    return;
                                }
                                else
                                {
                                    // Patches the visible rows first, then replaces the stored
                                    // floor that has the same key. The fresh copy is appended, so
                                    // it moves to the end of Floors.
                                    UpdateObject(item);
                                    Floors = Floors.Where(y => y.Key != item?.Key).Concat(new FloorInfo[] { item });
                                }
                            }
                        }
                    }
                    // Reader changes, and every access-level message that did not return above,
                    // rebuild all rows from a fresh load.
                    if (x.FolderKey == Folder.Key && (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(ElevatorAccessLevelInfo)))
                    {
                        await LoadFloors();
                        await LoadReaders();
                        LoadData();
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(RefreshRequired));
                }
            });
        }


        /// <summary>
        /// Takes a floor-view item, where Item is the reader and Secondary is the floor. The floor
        /// number comes from the floor's link to this reader, whose metadata holds a FloorStatus;
        /// with no such link the number is 0 and is still sent. The pulse is published as a
        /// dorvevia:command-pulse event on DorveviaCommands, linked to the reader's controller and
        /// to the reader itself.
        /// </summary>
        public async Task PulseReader(ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo> item)
        {

            try
            {
                var reader = item.Item;
                // The link is matched on LinkedObjectKey alone, not on Relation. SingleOrDefault
                // throws if the floor has two links to this reader, and that error lands in the
                // catch below.
                var floor = item.Secondary.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>().Floor ?? 0;
                // Single requires exactly one Controller link on the reader; none or several
                // throw, and the error is shown in the message box.
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                                 new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-pulse" }, DateTime.UtcNow,
                                 new
                                 {
                                     readerName = reader.CommonName,
                                     readerKey = reader.Key,
                                     controllerName = reader.ControllerCommonName,
                                     controllerKey = reader.ControllerKey,
                                     floor = floor,
                                 }, reader.ObjectLinks.Where(x => x.Relation == "Controller").Single(), reader.AsObjectLink("Reader"));
            }
            catch (Exception ex)
            {
                // The text returned by HandleException becomes the message shown in the error box.
                DXMessageBox.Show(GlobalContext.HandleException(ex,"PulseElevatorReaderViewModel","PulseReader"), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Does the same pulse as PulseReader for a reader-view item, where the roles flip: Item is
        /// the floor and Secondary is the reader, so the floor number is read from item.Item's
        /// links.
        /// </summary>
        public async Task PulseFloor(ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo> item)
        {
            try
            {
                var reader = item.Secondary;
                var floor = item.Item.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>().Floor ?? 0;
                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                                 new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-pulse" }, DateTime.UtcNow,
                                 new
                                 {
                                     readerName = reader.CommonName,
                                     readerKey = reader.Key,
                                     controllerName = reader.ControllerCommonName,
                                     controllerKey = reader.ControllerKey,
                                     floor = floor,
                                 }, reader.ObjectLinks.Where(x => x.Relation == "Controller").Single(), reader.AsObjectLink("Reader"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "PulseElevatorReaderViewModel", "PulseFloor"), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Unlock entry point for the reader view, using the FloorNumber that LoadData stored on
        /// the item. The reader's first OverrideElevatorAccessLevel link names the access level to
        /// edit. Its Schedule-connected schedules, the folder's read-only schedule named Always and
        /// the access level's Always link are gathered and handed to UnLockAction.
        /// </summary>
        public async Task UnLockFloorReaderView(ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo> item)
        {
            try
            {
                DorveviaReaderInfo reader = item.Secondary;
                // Takes the key of the first OverrideElevatorAccessLevel link. A reader without
                // one yields null and gets the No_Override_Access_Level_error message instead.
                string override1 = reader?.ObjectLinks?.Where(x => x?.Relation == "OverrideElevatorAccessLevel")?.Select(x => x?.LinkedObjectKey)?.FirstOrDefault()?.ToString();
                var floor = item.FloorNumber;

                if (!string.IsNullOrEmpty(override1))
                {

                    var folders = await GlobalContext.Client.GetByIdsAsync(override1);
                    // Fetching by key may return objects of other types, so only the first
                    // ElevatorAccessLevelInfo counts. A null here flows on into the calls below.
                    var elevatorLevel = folders?.OfType<ElevatorAccessLevelInfo>().FirstOrDefault();
                    var elevatorSchedules = (await GlobalContext.Client.GetConnectedObjectsAsync(elevatorLevel, "Schedule"))?.OfType<ScheduleInfo>();
                    // The doubled braces in this interpolated string put single braces into the
                    // query, giving type:Schedule followed by a JSON filter on CommonName. Only
                    // read-only matches are kept, and the first one is used.
                    var alwaysSched = (await GlobalContext.Client.SearchAsync(Folder, $"type:Schedule{{\"CommonName\":\"Always\"}}"))?.OfType<ScheduleInfo>()?.Where(x=>x.IsReadOnly)?.FirstOrDefault();

                    // The link must be a Schedule relation named Always that points at that
                    // read-only schedule. alwaysSched.Key is read once per link, so a null
                    // alwaysSched throws here as soon as the access level has any link.
                    var alwaysScheduleObjectLink = elevatorLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.CommonName == "Always" && x.LinkedObjectKey == alwaysSched.Key)?.FirstOrDefault();
                    // Maps each floor from 1 to 128 to its decimal text, so 7 maps to "7". It is
                    // built fresh for each call because CheckForFloorInScheduleAsync removes
                    // entries from the dictionary it is given.
                    var floorOverrideMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());

                    // A FloorNumber of 0 means no floor number was found in the link metadata, so
                    // nothing is changed.
                    if (floor > 0)
                    {
                        await UnLockAction(elevatorSchedules, alwaysScheduleObjectLink, null, floorOverrideMap, floor, elevatorLevel, alwaysSched);
                        // Sent after UnLockAction returns, even if that method showed a message or
                        // swallowed an error. The constructor's handler then reloads floors,
                        // readers and rows.
                        Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), Action = "FloorStatus" });
                    }
                    else
                    {
                        DXMessageBox.Show(Properties.Resources.No_Floor_Found, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                }
                else
                {
                    DXMessageBox.Show(Properties.Resources.No_Override_Access_Level_error, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LockFloorReaderView));
            }
        }

        /// <summary>
        /// Unlock entry point for the floor view, where Item is the reader and Secondary is the
        /// floor. The floor number is read from the floor's link to the reader; the rest matches
        /// UnLockFloorReaderView.
        /// </summary>
        public async Task UnLockFloor(ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo> item)
        {
            try
            {
                DorveviaReaderInfo reader = item.Item;
                string override1 = reader?.ObjectLinks?.Where(x => x?.Relation == "OverrideElevatorAccessLevel")?.Select(x => x?.LinkedObjectKey)?.FirstOrDefault()?.ToString();
                // Computed before the override check and through null-conditionals, so a missing
                // floor or link gives 0 and leads to the No_Floor_Found message.
                var floor = item.Secondary?.ObjectLinks?.SingleOrDefault(x => x.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>()?.Floor ?? 0;

                if (!string.IsNullOrEmpty(override1))
                {

                    var folders = await GlobalContext.Client.GetByIdsAsync(override1);
                    var elevatorLevel = folders?.OfType<ElevatorAccessLevelInfo>().FirstOrDefault();
                    var elevatorSchedules = (await GlobalContext.Client.GetConnectedObjectsAsync(elevatorLevel, "Schedule"))?.OfType<ScheduleInfo>();
                    var alwaysSched = (await GlobalContext.Client.SearchAsync(Folder, $"type:Schedule{{\"CommonName\":\"Always\"}}"))?.OfType<ScheduleInfo>()?.Where(x=>x.IsReadOnly)?.FirstOrDefault();

                    var alwaysScheduleObjectLink = elevatorLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.CommonName == "Always" && x.LinkedObjectKey == alwaysSched.Key)?.FirstOrDefault();
                    var floorOverrideMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());
                    if (floor > 0)
                    {
                        await UnLockAction(elevatorSchedules, alwaysScheduleObjectLink, null, floorOverrideMap, floor, elevatorLevel, alwaysSched);
                        Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), Action = "FloorStatus" });
                    }
                    else
                    {
                        DXMessageBox.Show(Properties.Resources.No_Floor_Found, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                }
                else
                {
                    DXMessageBox.Show(Properties.Resources.No_Override_Access_Level_error, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }       
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LockFloor));
            }
        }

        /// <summary>
        /// Lock entry point for the floor view. It gathers the same access level, schedules and
        /// Always link as the unlock methods and hands them to LockAction. Unlike UnLockFloor, it
        /// does not null-check item.Secondary, so a null floor throws into the catch.
        /// </summary>
        public async Task LockFloor(ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo> item)
        {

            try
            {
                DorveviaReaderInfo reader = item.Item;
                string override1 = reader?.ObjectLinks?.Where(x => x?.Relation == "OverrideElevatorAccessLevel")?.Select(x => x?.LinkedObjectKey)?.FirstOrDefault()?.ToString();

                if (!string.IsNullOrEmpty(override1))
                {

                    var folders = await GlobalContext.Client.GetByIdsAsync(override1);
                    var elevatorLevel = folders?.OfType<ElevatorAccessLevelInfo>().FirstOrDefault();
                    var floor = item.Secondary.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>()?.Floor ?? 0;
                    var elevatorSchedules = (await GlobalContext.Client.GetConnectedObjectsAsync(elevatorLevel, "Schedule"))?.OfType<ScheduleInfo>();
                    var alwaysSched = (await GlobalContext.Client.SearchAsync(Folder, $"type:Schedule{{\"CommonName\":\"Always\"}}"))?.OfType<ScheduleInfo>()?.Where(x=>x.IsReadOnly)?.FirstOrDefault();

                    var alwaysScheduleObjectLink = elevatorLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.CommonName == "Always" && x.LinkedObjectKey == alwaysSched.Key)?.FirstOrDefault();
                    var floorOverrideMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());
                    if (floor > 0)
                    {
                        // LockAction sends its own refresh message as well, so a successful lock
                        // sends two.
                        await LockAction(elevatorSchedules, alwaysScheduleObjectLink,floorOverrideMap,floor,elevatorLevel, alwaysSched);
                        Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), Action = "FloorStatus" });
                    }
                    else
                    {
                        DXMessageBox.Show(Properties.Resources.No_Floor_Found, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                }
                else
                {
                    DXMessageBox.Show(Properties.Resources.No_Override_Access_Level_error, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(UnLockFloor));
            }
        }


        /// <summary>
        /// Lock entry point for the reader view, using the FloorNumber stored on the item the same
        /// way UnLockFloorReaderView does.
        /// </summary>
        public async Task LockFloorReaderView(ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo> item)
        {

            try
            {

                DorveviaReaderInfo reader = item.Secondary;
                string override1 = reader?.ObjectLinks?.Where(x => x?.Relation == "OverrideElevatorAccessLevel")?.Select(x => x?.LinkedObjectKey)?.FirstOrDefault()?.ToString();
                var floor = item.FloorNumber;

                if (!string.IsNullOrEmpty(override1))
                {

                    var folders = await GlobalContext.Client.GetByIdsAsync(override1);
                    var elevatorLevel = folders?.OfType<ElevatorAccessLevelInfo>().FirstOrDefault();
                    var elevatorSchedules = (await GlobalContext.Client.GetConnectedObjectsAsync(elevatorLevel, "Schedule"))?.OfType<ScheduleInfo>();
                    var alwaysSched = (await GlobalContext.Client.SearchAsync(Folder, $"type:Schedule{{\"CommonName\":\"Always\"}}"))?.OfType<ScheduleInfo>()?.Where(x=>x.IsReadOnly)?.FirstOrDefault();

                    var alwaysScheduleObjectLink = elevatorLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.CommonName == "Always" && x.LinkedObjectKey == alwaysSched.Key)?.FirstOrDefault();
                    var floorOverrideMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());
                    if (floor > 0)
                    {
                        await LockAction(elevatorSchedules, alwaysScheduleObjectLink, floorOverrideMap, floor, elevatorLevel, alwaysSched);
                        Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), Action = "FloorStatus" });
                    }
                    else
                    {
                        DXMessageBox.Show(Properties.Resources.No_Floor_Found, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    }
                }
                else
                {
                    DXMessageBox.Show(Properties.Resources.No_Override_Access_Level_error, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(UnLockFloorReaderView));
            }
        }


        /// <summary>
        /// Removes one floor from the floor list on the access level's Always link. That list is
        /// the ElevatorFloorsMeta in the link's metadata, and a floor missing from it counts as
        /// already locked. With no Always schedule or no Always link there is no unlocked floor, so
        /// a notification is shown and nothing changes.
        /// </summary>
        private async Task LockAction(IEnumerable<ScheduleInfo> elevatorSchedules, ObjectLinkItem alwaysScheduleObjectLink, Dictionary<int, string> FloorMap, int floor, ElevatorAccessLevelInfo elevatorAccessLevel, ScheduleInfo alwaysSchedule)
        {
            try
            {
                if(alwaysSchedule != null && alwaysScheduleObjectLink != null)
                {
                    var floorMeta = alwaysScheduleObjectLink.MetaDataBson.FromBson<ElevatorFloorsMeta>();
                    if (floorMeta != null)
                    {
                        var floorArray = ElevatorFloorEntryViewModel.Create(FloorMap, floorMeta.Floors.ToList());
                        // The floor must be in the current list. If it is not, the error box
                        // reports it as already locked and the method stops before any write.
                        if (!floorArray.Floors.Contains(floor))
                        {
                            DXMessageBox.Show($"{Properties.Resources.Floor_Already_Locked}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            return;
                        }
                        floorArray.Floors.Remove(floor);
                        // The predicate assigns false and returns false, so FirstOrDefault never
                        // stops early. Every FloorMap entry for this floor is visited and
                        // deselected, and the return value is discarded.
                        floorArray.FloorMap.Where(x => x.Floor == floor).FirstOrDefault(y => y.Selected = false);

                        // The link is rewritten by removing it and then adding it back, but only
                        // if some entry is still selected. Locking 5 out of [2, 5] re-adds the
                        // link with [2], while locking 2 out of [2] leaves the access level with
                        // no Always link at all.
                        await GlobalContext.Client.RemoveFloorScheduleAsync(elevatorAccessLevel, alwaysSchedule); // Remove previous floor schedule
                        if (floorArray.FloorMap.Where(x => x.Selected)?.Count() > 0)
                        {
                            await GlobalContext.Client.AddFloorScheduleAsync(elevatorAccessLevel, alwaysSchedule, new ElevatorFloorsMeta { Floors = floorArray.FloorMap.Where(y => y.Selected).Select(z => z.Floor).Distinct().ToArray() }); // Assign new floor schedule
                        }

                        // A PreviousFloorSchedule link whose stored FloorList holds this floor
                        // marks the schedule the floor was taken from when it was unlocked, and
                        // the first such link is used. ObjectLinks here is the copy fetched before
                        // the writes above.
                        var prevFloorSchedule = elevatorAccessLevel.ObjectLinks.Where(x => x.Relation == "PreviousFloorSchedule" && x.MetaDataBson.FromBson<PreviousScheduleObject>().FloorList.Contains(floor)).Select(x => x).FirstOrDefault();

                        if(prevFloorSchedule != null)
                        {
                            // Gives the floor back to that schedule and trims it from the saved
                            // record.
                            await ReassignFloorToPreviousSched(prevFloorSchedule, floor, alwaysSchedule, elevatorAccessLevel);
                        }

                        Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), Action = "FloorStatus" });
                    }
                }
                else
                {
                    // Shown as information rather than as an error, using the Floor_Already_Locked
                    // text.
                    DXMessageBox.Show($"{Properties.Resources.Floor_Already_Locked}", $"{Properties.Resources.Notification}", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LockAction));
            }
        }

        /// <summary>
        /// Adds one floor to the floor list on the access level's Always link. If another schedule
        /// already lists the floor, CheckForFloorInScheduleAsync takes it off that schedule and
        /// returns its key. The floor is then recorded in that schedule's PreviousFloorSchedule
        /// link so LockAction can return it. The floorArray argument is replaced before it is read,
        /// and callers pass null.
        /// </summary>
        private async Task UnLockAction(IEnumerable<ScheduleInfo> elevatorSchedules, ObjectLinkItem alwaysScheduleObjectLink, ElevatorFloorEntryViewModel floorArray,  Dictionary<int, string> FloorMap, int floor, ElevatorAccessLevelInfo elevatorAccessLevel, ScheduleInfo alwaysSchedule)
        {
            // Holds either the sentinel "true", meaning no other schedule held the floor, or the
            // key of the schedule the floor was taken from.
            string canUnlock = "true";
            try
            {
                // Without the read-only Always schedule there is nowhere to add the floor, so the
                // method returns silently.
                if (alwaysSchedule == null)
                {
                    return;
                }

                if (alwaysSchedule != null && alwaysScheduleObjectLink != null)
                {
                    var floorMeta = alwaysScheduleObjectLink.MetaDataBson.FromBson<ElevatorFloorsMeta>();
                    // If the metadata deserializes to null, floorArray keeps the null passed in,
                    // and the final AddFloorScheduleAsync throws into the catch.
                    if (floorMeta != null)
                    {
                        floorArray = ElevatorFloorEntryViewModel.Create(FloorMap, floorMeta.Floors.ToList());
                        // A floor that is already in the list is reported as unlocked, and nothing
                        // is written.
                        if (floorArray.Floors.Contains(floor))
                        {
                            DXMessageBox.Show($"{Properties.Resources.Floor_Already_Unlocked}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            return;
                        }
                        else
                        {
                            floorArray.Floors.Add(floor);
                            // Here the predicate assigns true and returns true, so FirstOrDefault
                            // stops at the first entry for this floor and only that entry is
                            // selected.
                            floorArray.FloorMap.Where(x => x.Floor == floor)?.FirstOrDefault(y => y.Selected = true);

                            // The old Always link is removed now and re-added with the new list at
                            // the end of the method. If an exception is thrown in between, the
                            // access level is left without that link.
                            await GlobalContext.Client.RemoveFloorScheduleAsync(elevatorAccessLevel, alwaysSchedule); // Remove previous floor schedule
                        }
                    }
                }
                else
                {
                    // With no Always link yet, the list starts with just this floor, and no
                    // removal is needed.
                    var floorList = new List<int> { floor };
                    floorArray = ElevatorFloorEntryViewModel.Create(FloorMap, floorList);
                }

                // Searches the other schedules linked to the access level for this floor, skipping
                // the Always link's target. The first schedule found loses the floor.
                if (elevatorSchedules!= null)
                {
                    string readOnlyIfNotNull = await CheckForFloorInScheduleAsync(elevatorSchedules, elevatorAccessLevel, alwaysScheduleObjectLink?.LinkedObjectKey, FloorMap, floor);
                    canUnlock = readOnlyIfNotNull;
                }

                // Only a real schedule key that differs from the Always key gets a record.
                // Example: unlocking floor 4, held by a schedule whose existing record is [2],
                // yields [2, 4]; with no existing record, a new PreviousScheduleObject gets [4].
                if (canUnlock != "true" && !string.IsNullOrEmpty(canUnlock) && alwaysSchedule.Key != canUnlock)
                {
                    // Previous Floors Update
                    var meta = elevatorAccessLevel.ObjectLinks.Where(x => x.LinkedObjectKey == canUnlock && x.Relation == "PreviousFloorSchedule")?.Select(x => x.MetaDataBson.FromBson<PreviousScheduleObject>())?.FirstOrDefault();

                    var metaValue = meta ?? new PreviousScheduleObject();

                    if (!metaValue.FloorList.Contains(floor))
                    {
                        metaValue.FloorList.Add(floor);
                    }

                    // An existing record is removed before the updated one is assigned, so the
                    // updated record replaces the old link instead of sitting beside it.
                    if (meta != null)
                    {
                        await GlobalContext.Client.RemoveConnectedObjectAsync(elevatorAccessLevel, elevatorSchedules.Where(x => x.Key == canUnlock).FirstOrDefault(), "PreviousFloorSchedule");
                    }

                    await GlobalContext.Client.AssignConnectedObjectAsync(elevatorAccessLevel, elevatorSchedules.Where(x => x.Key == canUnlock).FirstOrDefault(), "PreviousFloorSchedule", false, metaValue);
                }

                // Runs in both branches above and writes the selected floors of floorArray, which
                // now include this floor, as the Always link's list.
                await GlobalContext.Client.AddFloorScheduleAsync(elevatorAccessLevel, alwaysSchedule, new ElevatorFloorsMeta { Floors = floorArray.FloorMap.Where(y => y.Selected).Select(z => z.Floor).Distinct().ToArray() }); // Assign new floor schedule
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(UnLockAction));
            }
        }

        /// <summary>
        /// Walks the schedules in order and reads each one's floor list from the access level's
        /// Schedule link to it, skipping the link whose target is linkedObjectKey. At the first
        /// schedule whose list contains the floor, the floor is taken off that schedule's link and
        /// the schedule key is returned. If no schedule lists the floor, the sentinel "true" is
        /// returned.
        /// </summary>
        private async Task<string> CheckForFloorInScheduleAsync(IEnumerable<ScheduleInfo> elevatorSchedules, ElevatorAccessLevelInfo elevatorAccessLevel, string linkedObjectKey, Dictionary<int, string> floorMap, int floor)
        {

            // Find the floor number in the schedules
            foreach (var elevatorSchedule in elevatorSchedules)
            {
                var floorsMeta = elevatorAccessLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.LinkedObjectKey == elevatorSchedule.Key && x.LinkedObjectKey != linkedObjectKey)?.FirstOrDefault()?.MetaDataBson.FromBson<ElevatorFloorsMeta>();
                var floorArray = floorsMeta != null ? ElevatorFloorEntryViewModel.Create(floorMap, floorsMeta.Floors.ToList()) : ElevatorFloorEntryViewModel.Create(floorMap, new List<int>() { });

                if (floorArray.Floors.Contains(floor))
                {
                    // Removes the floor's entry from the caller's dictionary itself, not from a
                    // copy, before the list is rebuilt without that floor.
                    floorMap.Remove(floor);
                    floorArray = ElevatorFloorEntryViewModel.Create(floorMap, floorsMeta.Floors.Where(z => z != floor).ToList());

                    // Errors inside this call are swallowed there, so the key is still returned
                    // even if the rewrite failed.
                    await RemoveFloorFromElevatorSchedule(floorArray, elevatorSchedule, elevatorAccessLevel);
                    return elevatorSchedule.Key;
                }
            }
            return "true";

        }


        /// <summary>
        /// Rewrites a schedule's floor link by removing it and re-adding it with the selected
        /// floors. If no floor is selected, the link stays removed.
        /// </summary>
        private async Task RemoveFloorFromElevatorSchedule(ElevatorFloorEntryViewModel floorArray, ScheduleInfo elevatorSchedule, ElevatorAccessLevelInfo elevatorAccessLevel)
        {
            try
            {
                await GlobalContext.Client.RemoveFloorScheduleAsync(elevatorAccessLevel, elevatorSchedule); // Remove previous floor schedule
                if (floorArray.FloorMap.Where(x => x.Selected)?.Count() > 0)
                {
                    await GlobalContext.Client.AddFloorScheduleAsync(elevatorAccessLevel, elevatorSchedule, new ElevatorFloorsMeta { Floors = floorArray.FloorMap.Where(y => y.Selected).Select(z => z.Floor).Distinct().ToArray() }); // Assign new floor schedule
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(RemoveFloorFromElevatorSchedule));
            }
        }

        /// <summary>
        /// Puts a floor back on the schedule it was taken from at unlock time. metadata is the
        /// access level's PreviousFloorSchedule link: its LinkedObjectKey names the schedule, and
        /// its FloorList holds the floors being kept for that schedule. The schedule's Schedule
        /// link gets the floor added, and then the record is rewritten without that floor.
        /// </summary>
        private async Task ReassignFloorToPreviousSched(ObjectLinkItem metadata, int floor, ScheduleInfo alwaysSchedule , ElevatorAccessLevelInfo elevatorAccessLevel)
        {
            try
            {
                // Get the linked prev
                string prevScheduleKey = metadata.LinkedObjectKey;

                var floorMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());

                // If your Previous Schedule link is not NULL, Reassign/Update the linked Schedule.FloorList && PreviousScheduleObject.FloorList (Update Floors which were previously locked)
                if (!string.IsNullOrEmpty(prevScheduleKey))
                {
                    // Get Meta for previous floor
                    var elevatorSchedules = (await GlobalContext.Client.GetConnectedObjectsAsync(elevatorAccessLevel, "Schedule"))?.OfType<ScheduleInfo>();
                    // Falls back to fetching the previous schedule by key only when the
                    // connected-objects call returned null.
                    if (elevatorSchedules == null)
                    {
                        elevatorSchedules = (await GlobalContext.Client.GetByIdsAsync(prevScheduleKey))?.OfType<ScheduleInfo>();
                    }
                    var prevSchedule = prevScheduleKey != null ? elevatorSchedules.Where(x => x.Key == prevScheduleKey).FirstOrDefault() : null;

                    // Also fetched by key when the schedule is not among the connected schedules.
                    if (prevSchedule == null)
                    {
                        var folders = await GlobalContext.Client.GetByIdsAsync(prevScheduleKey);
                        prevSchedule = folders?.OfType<ScheduleInfo>().FirstOrDefault();
                    }

                    // The current floor list comes from the access level's Schedule link to that
                    // schedule. With no link the list starts empty, and the floor becomes its only
                    // entry.
                    var floorMeta = elevatorAccessLevel?.ObjectLinks?.Where(x => x.Relation == "Schedule" && x.LinkedObjectKey == prevScheduleKey)?.FirstOrDefault()?.MetaDataBson.FromBson<ElevatorFloorsMeta>();

                    var floorArray = floorMeta != null ? ElevatorFloorEntryViewModel.Create(floorMap, floorMeta.Floors.ToList()) : ElevatorFloorEntryViewModel.Create(floorMap, new List<int>() { });

                    // This guard keeps the Always schedule itself from being written here.
                    if (prevSchedule != null && prevSchedule.Key != alwaysSchedule.Key && elevatorAccessLevel != null)
                    {
                        await GlobalContext.Client.RemoveFloorScheduleAsync(elevatorAccessLevel, prevSchedule); // Remove previous floor schedule
                        floorArray.Floors.Add(floor);
                        // The predicate returns true, so only the first FloorMap entry for the
                        // floor is selected.
                        floorArray.FloorMap.Where(x => x.Floor == floor).FirstOrDefault(y => y.Selected = true);
                        await GlobalContext.Client.AddFloorScheduleAsync(elevatorAccessLevel, prevSchedule, new ElevatorFloorsMeta { Floors = floorArray.FloorMap.Where(y => y.Selected).Select(z => z.Floor).Distinct().ToArray() }); // Assign new floor schedule

                        // Reassign the previous schedule.meta to the new schedule without the floor converted from "ALWAYS" to original schedule.

                        PreviousScheduleObject meta = new PreviousScheduleObject();

                        // Example: a record whose FloorList is [3, 7] becomes [3] when floor 7 is
                        // returned.
                        meta.FloorList = metadata.MetaDataBson.FromBson<PreviousScheduleObject>().FloorList.Where(x => x != floor).Select(x=>x).ToList();

                        // filter to make sure its not the floor that was passed
                        await UpdatePreviousScheduleMeta(elevatorAccessLevel, prevSchedule, meta);
                    }
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(ReassignFloorToPreviousSched));
            }
            
        }

        /// <summary>
        /// Replaces the PreviousFloorSchedule link to the schedule with one that carries metadata.
        /// When FloorList is empty the link is only removed, so the record disappears once every
        /// held floor has been returned.
        /// </summary>
        private async Task UpdatePreviousScheduleMeta(ElevatorAccessLevelInfo elevatorAccessLevel, ScheduleInfo scheduleDuration, PreviousScheduleObject metadata)
        {
            try
            {                               
                    await GlobalContext.Client.RemoveConnectedObjectAsync(elevatorAccessLevel, scheduleDuration, "PreviousFloorSchedule");
                if (metadata.FloorList.Count > 0)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(elevatorAccessLevel, scheduleDuration, "PreviousFloorSchedule", false, metadata);                    
                }
            }
            catch(Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(UpdatePreviousScheduleMeta));
            }
        }

        /// <summary>
        /// Asks every controller in Controllers for its status by publishing a
        /// dorvevia:command-getStatus event with an empty payload. Each publish gets a continuation
        /// that passes its fault to HandleException and marks every inner exception handled. That
        /// continuation then completes normally, so WhenAll does not throw for failed publishes.
        /// </summary>
        public async Task Refresh()
        {
            string failed = string.Empty;
            if (Controllers.Count() > 0)
            {
                await Task.WhenAll(Controllers.Select(x => GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                                   new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-getStatus" },
                                   DateTime.UtcNow, new { }, x.AsObjectLink("Controller")).ContinueWith(t => { if (t.IsFaulted) { t.Exception.Handle(e => { failed = GlobalContext.HandleException(e, nameof(HardwareViewModel), nameof(Refresh)); return true; }); } })));
            }
        }


        /// <summary>
        /// Builds the view model through ViewModelSource, so the returned instance is the
        /// DevExpress POCO proxy. It then assigns the folder, icons and caption and returns an
        /// already-completed task.
        /// </summary>
        public static Task<ElevatorStatusViewModel> Create(FolderInfo folder)
        {
            var vm = ViewModelSource.Create<ElevatorStatusViewModel>();
            vm.Folder = folder;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Snap/RowIndex_16x16.png");
            // A pack URI pointing at an image resource compiled into the Lanmerel.Keep.Windows
            // assembly.
            vm.ReaderLayout = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png"));
            vm.FloorLayout = DXImageHelper.GetImageSource("/Images/Snap/RowIndex_16x16.png"); 
            vm.Folder = folder;
            vm.Caption = Windows.Properties.Resources.Elevator_Floor_Status;
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Loads floors, then readers, then builds the rows. While IsInitialized is false the load
        /// methods rethrow, so a failure lands here, is shown in a message box and closes the view.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await LoadFloors();
                await LoadReaders();
                LoadData();
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(Initialize)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                this.Close();
            }
        }

        /// <summary>
        /// Rebuilds every row from Floors and Readers according to IsReaderViewMode. It clears
        /// ItemsCollection first and adds all new rows at once at the end.
        /// </summary>
        private void LoadData()
        {           
            try
            {
                ItemsCollection.Clear();
                List<ElevatorStatusItemViewModel> statuses = new List<ElevatorStatusItemViewModel>();
                if (!IsReaderViewMode)
                {
                    // In floor view there is one row per floor that has at least one
                    // ElevatorReader link. Each such link becomes a reader entry whose reader is
                    // looked up in Readers (null when not loaded). Its status comes from the
                    // link's FloorStatus metadata and is "Unknown" when that metadata is absent.
                    foreach (var floor in Floors.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader")))
                    {
                        var readersInfoStatus = floor.ObjectLinks.Where(x => x.Relation == "ElevatorReader")
                                                                .Select(y => new Tuple<DorveviaReaderInfo, byte[]>(Readers.SingleOrDefault(z => z.Key == y.LinkedObjectKey) ?? null, y.MetaDataBson));

                        var readersStatus = readersInfoStatus.Select(x => new ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>
                        {
                            Item = x.Item1,
                            Secondary = floor,
                            Status = x.Item2?.FromBson<FloorStatus>()?.Status ?? "Unknown",
                            StatusColor = GetStatusBrush(x.Item2?.FromBson<FloorStatus>()?.Status)
                        });

                        statuses.Add(new ElevatorStatusItemViewModel(null)
                        {
                            CommonName = floor.CommonName,
                            Floor = floor,
                            Readers = new ObservableCollection<ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>>(readersStatus)
                        });
                    }
                }
                else
                {
                    // In reader view there is one row per reader whose ElevatorType is not None.
                    // Each row lists every floor linked to that reader by an ElevatorReader link,
                    // ordered by the FloorNumber read from the link, or 0 when missing.
                    foreach (var reader in Readers.Where(x=>x.ElevatorType != DorveviaElevatorType.None))
                    {
                        var floorsInfoStatus = Floors.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == reader.Key))
                                              .Select(x => new ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>
                                              {
                                                  Item = x,
                                                  Secondary = reader,
                                                  Status = x.ObjectLinks.SingleOrDefault(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>()?.Status ?? "Unknown",
                                                  StatusColor = GetStatusBrush(x.ObjectLinks.SingleOrDefault(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>()?.Status),
                                                  FloorNumber = x.ObjectLinks.SingleOrDefault(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>()?.Floor ?? 0
                                              });

                        statuses.Add(new ElevatorStatusItemViewModel(null)
                        {
                            CommonName = reader.CommonName,
                            Reader = reader,
                            Floors = new ObservableCollection<ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>>(floorsInfoStatus.OrderBy(x=>x.FloorNumber))
                        });
                    }
                }

                // Reader rows with no floors are dropped; floor rows were already limited to
                // floors that have readers.
                ItemsCollection.AddRange(IsReaderViewMode ? statuses.Where(x => x.Floors.Any()) : statuses);
            }
            catch(Exception ex)
            {
                // Before initialization completes, the error is rethrown so Initialize can report
                // it and close the view. Afterwards it is only logged, and the rows built so far
                // are not added, since AddRange comes last.
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LoadData));
            }
        }


        /// <summary>
        /// Loads every DorveviaReader in the folder, then keeps only the folder's
        /// DorveviaController objects whose Key is some reader's ControllerKey.
        /// </summary>
        private async Task LoadReaders()
        {

            try
            {
                Readers = (await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaReader")).OfType<DorveviaReaderInfo>();
                var controllerKeys = Readers.Select(x => x.ControllerKey).ToList();
                Controllers = (await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaController"))?.OfType<BaseInfo>().Where(x => controllerKeys.Contains(x.Key)).ToList();
            }
            catch(Exception ex)
            {
               // Follows the same rethrow-during-initialization rule as LoadData.
               if(!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LoadReaders));
            }

        }
        /// <summary>
        /// Fetches the folder's floors through GetFloorsAsync, and its errors follow the same rule
        /// as LoadReaders.
        /// </summary>
        private async Task LoadFloors()
        {
            try
            {
                Floors = await GlobalContext.Client.GetFloorsAsync(Folder);
            }
            catch(Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ElevatorStatusViewModel), nameof(LoadReaders));
            }
        }
        /// <summary>
        /// Maps a floor status to a row colour. "Public" is yellow and "Secure" is a fixed colour
        /// parsed from its hex string. Anything else, including null and "Unknown", is gray. A new
        /// BrushConverter is created on each call.
        /// </summary>
        public Brush GetStatusBrush(string status)
        {
            var converter = new BrushConverter();
            switch (status)
            {
                case "Public": return new SolidColorBrush(Colors.Yellow);
                case "Secure": return (SolidColorBrush)converter.ConvertFromString("#28B542");
                default: return Brushes.Gray;
            }
        }

        /// <summary>
        /// Flips the view and rebuilds every row. Layout, Img and HeaderImg are computed
        /// properties, so their change notifications are raised here by hand.
        /// </summary>
        public void ChangeLayout()
        {
            IsReaderViewMode = !IsReaderViewMode;
            LoadData();
            RaisePropertyChanged(()=>Layout);
            RaisePropertyChanged(()=>Img);
            RaisePropertyChanged(()=>HeaderImg);
            RaisePropertyChanged(()=>IsReaderViewMode);
        }

        /// <summary>
        /// Patches the rows for one changed floor without a reload; a null floor does nothing.
        /// </summary>
        public void UpdateObject(FloorInfo floor = null)
        {
            if (floor != null)
            {
                if (!IsReaderViewMode)
                {
                    var readerStatusMapping = floor.ObjectLinks.Where(x => x.Relation == "ElevatorReader")
                                                  .Select(y => new Tuple<DorveviaReaderInfo, byte[]>(Readers.SingleOrDefault(z => z.Key == y.LinkedObjectKey) ?? null, y.MetaDataBson))
                                                  .Select(x => new ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>
                                                  {
                                                      Item = x.Item1,
                                                      Secondary = floor,
                                                      Status = x.Item2?.FromBson<FloorStatus>()?.Status ?? "Unknown",
                                                      StatusColor = GetStatusBrush(x.Item2?.FromBson<FloorStatus>()?.Status)
                                                  });

                    // In floor view, rebuilds the floor's reader entries the way LoadData does and
                    // hands a new row to UpdateFloor on each existing row with that key. A floor
                    // that has no row yet gets none here.
                    ItemsCollection.Where(x => x.Floor.Key == floor.Key).ForEach(y => y.UpdateFloor(new ElevatorStatusItemViewModel(null)
                    {
                        CommonName = floor.CommonName,
                        Floor = floor,
                        Readers = new ObservableCollection<ElevatorStatusItemViewModel.ElevatorStatusItem<DorveviaReaderInfo, FloorInfo>>(readerStatusMapping)
                    }));
                }
                else
                {
                    // In reader view, each reader row that the floor links to gets the floor's
                    // entry, refreshed through UpdateReader if already listed or added otherwise.
                    // Rows for readers the floor no longer links to receive UpdateReader(null,
                    // floor.Key).
                    foreach (var readerItem in ItemsCollection)
                    {
                        if (floor.ObjectLinks.Any(x => x.Relation == "ElevatorReader" && x.LinkedObjectKey == readerItem.Reader.Key))
                        {
                            var statusData = floor.ObjectLinks.SingleOrDefault(x => x.Relation == "ElevatorReader" && x.LinkedObjectKey == readerItem.Reader.Key)?.MetaDataBson;

                            var floorStatus = new ElevatorStatusItemViewModel.ElevatorStatusItem<FloorInfo, DorveviaReaderInfo>
                            {
                                Item = floor,
                                Secondary = readerItem.Reader,
                                Status = statusData?.FromBson<FloorStatus>()?.Status ?? "Unknown",
                                StatusColor = GetStatusBrush(statusData?.FromBson<FloorStatus>()?.Status),
                                FloorNumber = statusData?.FromBson<FloorStatus>()?.Floor ?? 0
                            };
                            if (readerItem.Floors.Any(x => x.Item.Key == floor.Key))
                            {
                                readerItem.UpdateReader(floorStatus);
                            }
                            else
                            {
                                // Added at the end of the row's list, not sorted by FloorNumber
                                // the way LoadData sorts them.
                                readerItem.Floors.Add(floorStatus);
                            }
                        }
                        else
                        {
                            readerItem.UpdateReader(null, floor.Key);
                        }
                    }
                }
            }
        }
    }
}
