/*
 * Saves the reader being edited, but only when validation passes and something has changed. The
 * reader is created or updated on the server first, so later calls can use its Key and links.
 * Then, in order, it syncs the lock ID metadata, elevator floor, downstream and
 * override-access-level links, and the rex, contact and strike sub-models. It also syncs local
 * area In/Out links, the default reader-mode procedure, per-mode triggers and procedures from
 * ChangeTrackers, camera and view associations, and custom-form metadata. Each server call is
 * awaited in turn, so a failure stops the remaining steps while earlier ones stay stored. Other
 * views are told to reload through Messenger RefreshRequired messages, and the dirty flags are
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Action = Lanmerel.Keep.Dorvevia.Actions.Action;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, System.ComponentModel.INotifyDataErrorInfo
    {

        /// <summary>
        /// Runs the whole save as one awaited sequence. A failed validation only switches the UI to
        /// the tab that holds the error. Any exception is caught at the end and shown in a message
        /// box, so the method itself does not throw to its caller.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // The two error flags are cleared before validation so that only flags raised in
                // this pass decide which view the else branch at the end opens.
                IsSubmitting = true;
                ElevatorHasError = false;
                AreaHasError = false;
                // A missing Rex, Contact or Strike counts as error-free, because null != true
                // holds. ReaderModes must have no mode with errors; an empty collection passes.
                if (!HasErrors && (Rex?.HasErrors != true) && (Contact?.HasErrors != true) && (Strike?.HasErrors != true) &&
                    ReaderModes.All(x => !x.HasErrors))
                {
                    // A clean document saves nothing, sends no refresh message and leaves every
                    // flag except the error flags as it was.
                    if (IsDirty)
                    {
                        // Taken when this reader hangs under another reader (MasterReader set and
                        // not the item itself). Otherwise it is a standalone reader on the
                        // downstream.
                        if (MasterReader != null && Item != MasterReader)
                        {
                            // An alternate reader is stored on the downstream like a normal reader
                            // and then tied to the master by a "Secondary Reader" link.
                            if (IsAlternateReader)
                            {
                                // An empty Href means the reader has not been stored yet. Item is
                                // replaced by the object the server returns, which is what later
                                // steps use for Key and ObjectLinks.
                                if (string.IsNullOrEmpty(Item.Href))
                                {
                                    Item = await GlobalContext.Client.AddPeripheralToDownStreamAsync(Downstream, Item);

                                    // The link must come after the add, because it needs the
                                    // stored reader returned by the call above.
                                    await GlobalContext.Client.AssignConnectedObjectAsync(MasterReader, Item, "Secondary Reader");

                                    // Asks the master reader's view to reload its alternate reader
                                    // so the new child shows there.
                                    Messenger.Default.Send(new RefreshRequired
                                    {
                                        ItemKey = MasterReader.Key,
                                        Action = "LoadAlternateReader"
                                    });
                                }
                                else
                                {
                                    // An existing alternate reader is updated in place; its link
                                    // to the master is left as it is.
                                    await GlobalContext.Client.UpdatePeripheralAsync(Item);
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(Item.Href))
                                {
                                    // A slave reader is added directly under the master reader,
                                    // and the returned peripheral is cast back to the reader type.
                                    Item = (DorveviaReaderInfo)await GlobalContext.Client.AddPeripheralToReaderAsync(MasterReader,
                                        ReaderPeripheralTypes.Slave, Item);

                                    // Asks the master reader's view to reload its slave reader
                                    // after the add.
                                    Messenger.Default.Send(new RefreshRequired
                                    {
                                        ItemKey = MasterReader.Key,
                                        Action = "LoadSlaveReader"
                                    });
                                }
                                else
                                {
                                    // An existing slave reader is updated in place; its link to
                                    // the master is left as it is.
                                    await GlobalContext.Client.UpdatePeripheralAsync(Item);
                                }
                            }
                        }
                        else if (string.IsNullOrEmpty(Href))
                        {
                            // A standalone new reader is added to the downstream. The returned
                            // object replaces Item so it carries the server's Href and Key.
                            Item = await GlobalContext.Client.AddPeripheralToDownStreamAsync(Downstream, Item);
                            // IsReaderAdded is raised here because Item has just been replaced by
                            // the stored reader.
                            RaisePropertyChanged(() => IsReaderAdded);
                        }
                        else
                        {
                            // The reader is already stored, so only its fields are updated.
                            await GlobalContext.Client.UpdatePeripheralAsync(Item);
                        }

                        // The lock ID is synced only for readers of the Aperio type on an AH40
                        // downstream. It is kept as "LockID" metadata on the saved reader.
                        if (IsReaderTypeAperio && IsDownstreamAH40)
                        {
                            // Collects the JSON Values text of every metadata entry whose
                            // Application is "LockID". Only the first one is read below.
                            IEnumerable<string> lockId = Item?.Metadata?.Where(x => x.Application == "LockID")?.Select(y => y.Values);

                            string currentLockIdValue;
                            // No metadata, no LockID entry or an empty first value all count as no
                            // current lock ID.
                            if (lockId == null || string.IsNullOrEmpty(lockId.FirstOrDefault()))
                            {
                                currentLockIdValue = string.Empty;
                            }
                            else
                            {
                                // The first entry's JSON is parsed into the meta type, and its
                                // LockIDValue is the value stored on the server.
                                currentLockIdValue = JsonConvert.DeserializeObject<Aperiohub40LockIDMeta>(lockId.FirstOrDefault())
                                    .LockIDValue;
                            }

                            // Writes when a stored value differs from the edited LockID. Trace:
                            // stored "A", edited "" gives "A" != "", so the meta is written with
                            // an empty LockIDValue.
                            if (!string.IsNullOrEmpty(currentLockIdValue) && currentLockIdValue != LockID)
                            {
                                // The whole meta object is rebuilt around the new value rather
                                // than changing the parsed one.
                                Aperiohub40LockIDMeta lockTypes = new Aperiohub40LockIDMeta();
                                lockTypes.LockIDValue = LockID;
                                await GlobalContext.Client.SetMetadataAsync(Item, "LockID", lockTypes);
                            }
                            else if (string.IsNullOrEmpty(currentLockIdValue) && !string.IsNullOrEmpty(LockID))
                            {
                                // No stored value and a non-empty edited one: the lock ID is
                                // written for the first time. If both are empty, nothing is
                                // written.
                                Aperiohub40LockIDMeta lockTypes = new Aperiohub40LockIDMeta();
                                lockTypes.LockIDValue = LockID;
                                await GlobalContext.Client.SetMetadataAsync(Item, "LockID", lockTypes);
                            }
                        }

                        // Compares the stored reader's elevator type (Item.ElevatorType) with the
                        // edited one (ElevatorType). It trims floor links only when the stored
                        // reader already has an elevator type.
                        if (Item.ElevatorType != DorveviaElevatorType.None)
                        {
                            // This is the highest floor number a linked floor may keep after the
                            // save.
                            int maxElevatorFloors; 
                            if (ElevatorType == DorveviaElevatorType.None)
                            {
                                // With the elevator removed the cap is 0, so every link whose
                                // floor number is above 0 is removed below.
                                maxElevatorFloors = 0;
                            }
                            else if (ElevatorType == DorveviaElevatorType.Dorvevia8Floor ||
                                     ElevatorType == DorveviaElevatorType.HtiPlus12Floor)
                            {
                                // These two types take their floor count from the reader's
                                // NumberOfFloors; a missing value counts as 0.
                                maxElevatorFloors = Item.NumberOfFloors ?? 0;
                            }
                            else
                            {
                                // Every other elevator type uses the MaxElevatorFloors setting;
                                // missing settings give 0.
                                maxElevatorFloors = Settings?.MaxElevatorFloors ?? 0;
                            }

                            // Loads every floor in the folder and keeps those that hold an
                            // "ElevatorReader" link to this reader.
                            var elevators = (await GlobalContext.Client.GetFloorsAsync(Folder))
                                .Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == Item.Key));

                            foreach (var floor in elevators)
                            {
                                // SingleOrDefault throws if a floor holds two such links to this
                                // reader, and the general catch then ends the save.
                                var linkItem = floor.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == Item.Key);
                                // The floor number comes from the link's BSON metadata. Example:
                                // cap 8, link floor 10 gives 10 > 8, so the link is removed; floor
                                // 8 stays. A null link makes the lifted comparison false, so it is
                                // kept.
                                if (linkItem?.MetaDataBson.FromBson<FloorStatus>().Floor > maxElevatorFloors)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(floor, Item, "ElevatorReader");
                                }
                            }
                        }

                        // Sub-models are saved after the reader so their Reader points at the
                        // stored item. IsSaving is set around their own Saving call.
                        if (Rex != null)
                        {
                            Rex.Reader = Item;
                            Rex.IsSaving = true;
                            await Rex.Saving();
                            Rex.IsSaving = false;
                        }

                        // Same pattern for the contact sub-model: it gets the stored reader, then
                        // saves with IsSaving set.
                        if (Contact != null)
                        {
                            Contact.Reader = Item;
                            Contact.IsSaving = true;
                            await Contact.Saving();
                            Contact.IsSaving = false;
                        }

                        // Same pattern for the strike sub-model, which is saved last of the three.
                        if (Strike != null)
                        {
                            Strike.Reader = Item;
                            Strike.IsSaving = true;
                            await Strike.Saving();
                            Strike.IsSaving = false;
                        }

                        // Asks the downstream's view to reload its used addresses, since the
                        // reader may have taken or changed one.
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ItemKey = Downstream.Key,
                            Action = "LoadUsedAddresses"
                        });

                        // Area links are rebuilt only when the area choice changed. Every existing
                        // In or Out link of this reader is removed, then the chosen areas are
                        // linked anew.
                        if (IsAreaDirty)
                        {
                            // Uses the local areas the server reports as referencing this reader.
                            var localAreas =
                                await GlobalContext.Client.GetReferencingObjectsAsync<LocalAreaInfo>(Item);

                            foreach (var localArea in localAreas)
                            {
                                // Picks the area's single "Reader" link to this view model's Key;
                                // more than one such link throws.
                                var readerLink = localArea.ObjectLinks.SingleOrDefault(x => x.Relation == "Reader" && x.LinkedObjectKey == Key);
                                if (readerLink != null)
                                {
                                    // Reads Direction from the link metadata, using an anonymous
                                    // template whose default is an empty string.
                                    var megaArea = readerLink.MetaDataBson.FromBsonAnonymousType(new
                                        {Direction = string.Empty});

                                    // Failures while removing an "Out" link are swallowed, so one
                                    // bad link does not stop the rebuild.
                                    if (megaArea.Direction == "Out")
                                    {
                                        try
                                        {
                                            await GlobalContext.Client.RemoveReaderFromLocalAreaAsync(localArea,
                                                readerLink);
                                        }
                                        catch
                                        {
                                            //nothing
                                        }
                                    }

                                    // "In" links are removed the same way. Links with any other
                                    // Direction are left in place.
                                    if (megaArea.Direction == "In")
                                    {
                                        try
                                        {
                                            await GlobalContext.Client.RemoveReaderFromLocalAreaAsync(localArea,
                                                readerLink);
                                        }

                                        catch
                                        {
                                            //nothing
                                        }
                                    }
                                }
                            }

                            // The "from" area gets the reader as an In reader. A null key or an
                            // area not in LocalAreas adds nothing.
                            var inArea = LocalAreas.SingleOrDefault(x => x.Key == AssignedFromAreaKey);
                            if (inArea != null)
                            {
                                // Links the chosen "from" area's item to the reader with the In
                                // direction.
                                await GlobalContext.Client.AddReaderToLocalAreaAsync(inArea.Item, Item,
                                    LocalAreaReaderDirections.In);
                            }

                            // The "to" area gets the reader as an Out reader under the same rules.
                            var outArea = LocalAreas.SingleOrDefault(x => x.Key == AssignedToAreaKey);
                            if (outArea != null)
                            {
                                // Links the chosen "to" area's item to the reader with the Out
                                // direction.
                                await GlobalContext.Client.AddReaderToLocalAreaAsync(outArea.Item, Item,
                                    LocalAreaReaderDirections.Out);
                            }

                            // Cleared only after the adds succeed; a throw leaves it set so the
                            // areas are rebuilt on the next save.
                            IsAreaDirty = false;
                        }

                        // A chosen input downstream is linked with FirstInputAddress as its input
                        // number. A cleared choice removes an existing "ElevatorInputDownstream"
                        // link.
                        if (AssignedElevatorInputDownstreamKey != null)
                        {
                            // The key must match a downstream of the reader's controller; if none
                            // matches, nothing is linked.
                            var downstream =
                                DownstreamsForController.OfType<DorveviaDownstreamInfo>().SingleOrDefault(x => x.Key == AssignedElevatorInputDownstreamKey);

                            if (downstream != null)
                            {
                                // The link carries the input number in its metadata, built from
                                // the first input address.
                                await GlobalContext.Client.AddElevatorInputDownstreamAsync(Item, downstream
                                    , new ElevatorInputMeta
                                    {
                                        InputNumber = FirstInputAddress
                                    });
                            }
                        }
                        else
                        {
                            // Single throws if the reader holds more than one
                            // "ElevatorInputDownstream" link. A linked downstream not found among
                            // the controller's downstreams is left linked.
                            if (Item.ObjectLinks.Any(x => x.Relation == "ElevatorInputDownstream"))
                            {
                                var inputDownstream = DownstreamsForController.OfType<DorveviaDownstreamInfo>()
                                    .SingleOrDefault(x => x.Key ==
                                                          Item.ObjectLinks.Single(y => y.Relation ==
                                                              "ElevatorInputDownstream").LinkedObjectKey);

                                if (inputDownstream != null)
                                {
                                    // Removes the link to the downstream that was found among the
                                    // controller's downstreams.
                                    await GlobalContext.Client.RemoveElevatorInputDownstreamAsync(Item,
                                        inputDownstream);
                                }
                            }
                        }

                        // Output side of the same rule. The link metadata carries the relay
                        // number, ElevatorRelayTime as RelayTimeMin and ElevatorPushButtonTime as
                        // RelayTimeMax.
                        if (AssignedElevatorOutputDownstreamKey != null)
                        {
                            // As on the input side, the key must match one of the controller's
                            // downstreams or nothing is linked.
                            var downstream =
                                DownstreamsForController.OfType<DorveviaDownstreamInfo>().SingleOrDefault(x => x.Key == AssignedElevatorOutputDownstreamKey);
                            
                            if (downstream != null)
                            {
                                // Adds the output link with the relay settings described above.
                                await GlobalContext.Client.AddElevatorOutputDownstreamAsync(Item, downstream
                                    , new ElevatorOutputMeta
                                    {
                                        RelayNumber = FirstOutputAddress,
                                        RelayTimeMin = ElevatorRelayTime,
                                        RelayTimeMax = ElevatorPushButtonTime
                                    });
                            }
                        }
                        else
                        {
                            // A cleared output choice removes the current
                            // "ElevatorOutputDownstream" link, found the same way as on the input
                            // side.
                            if (Item.ObjectLinks.Any(x => x.Relation == "ElevatorOutputDownstream"))
                            {
                                var outputDownstream = DownstreamsForController.OfType<DorveviaDownstreamInfo>()
                                    .SingleOrDefault(x => x.Key ==
                                                          Item.ObjectLinks.Single(y => y.Relation ==
                                                              "ElevatorOutputDownstream").LinkedObjectKey);

                                if (outputDownstream != null)
                                {
                                    // Removes the link to the output downstream that was found
                                    // among the controller's downstreams.
                                    await GlobalContext.Client.RemoveElevatorOutputDownstreamAsync(Item,
                                        outputDownstream);
                                }
                            }
                        }

                        // When CheckElevatorFloors returns true, the chosen override access level
                        // is committed. Otherwise the last committed one is restored and the user
                        // is shown the floors it has selected.
                        if (CheckElevatorFloors())
                        {
                            // Records the committed choice. The else branch reads this value to
                            // roll back.
                            CurrentElevatorOverrideAccessLevelKey = AssignedOverrideElevatorAccessLevelKey;

                            if (AssignedOverrideElevatorAccessLevelKey != null)
                            {
                                var accessLevel = ElevatorAccessLevels.SingleOrDefault(x =>
                                    x.Key == AssignedOverrideElevatorAccessLevelKey);

                                if (accessLevel != null)
                                {
                                    // Links the chosen access level under the
                                    // "OverrideElevatorAccessLevel" relation.
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, accessLevel,
                                        "OverrideElevatorAccessLevel", true);
                                }
                            }
                            else
                            {
                                // A cleared choice removes the existing override link. Single
                                // throws if the reader holds more than one.
                                if (Item.ObjectLinks.Any(x => x.Relation == "OverrideElevatorAccessLevel"))
                                {
                                    var accessLevel = ElevatorAccessLevels.SingleOrDefault(x =>
                                        x.Key ==
                                        Item.ObjectLinks.Single(y => y.Relation == "OverrideElevatorAccessLevel")
                                            .LinkedObjectKey);

                                    if (accessLevel != null)
                                    {
                                        // Removes the override link to the access level that was
                                        // found.
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, accessLevel,
                                            "OverrideElevatorAccessLevel");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Builds the floor map 1 to 128, each number keyed to its own text:
                            // {1:"1", 2:"2", ..., 128:"128"}.
                            var allowedElevatorFloors = Enumerable.Range(1, 128)
                                .ToDictionary(x => x, y => y.ToString());

                            // Takes the committed override access level and its "Schedule" link
                            // named "Always" to AlwaysSchedule. That link's metadata holds the
                            // floors it grants.
                            var overrideElevatorInfo = ElevatorAccessLevels?.SingleOrDefault(x =>
                                    x.Key == CurrentElevatorOverrideAccessLevelKey)
                                ?.ObjectLinks
                                ?.Where(x => x.Relation == "Schedule" && x.CommonName == "Always" &&
                                            x.LinkedObjectKey == AlwaysSchedule.Key)
                                .FirstOrDefault();

                            // No such link gives an empty floor meta, so no floor is selected and
                            // no message appears.
                            var metaData = overrideElevatorInfo == null
                                ? new ElevatorFloorsMeta()
                                : overrideElevatorInfo?.MetaDataBson?.FromBson<ElevatorFloorsMeta>();

                            // Marks in the 1 to 128 map the floors stored in the metadata; the
                            // Selected entries are the floors to report.
                            var floorNumbersEntry = ElevatorFloorEntryViewModel.Create(allowedElevatorFloors,
                                metaData.Floors.ToList());

                            if (floorNumbersEntry.FloorMap.Any(a => a.Selected))
                            {
                                // Joins the selected floor numbers with commas. Example: floors 3
                                // and 5 selected give "3,5".
                                var floorList = String.Join
                                    (",", floorNumbersEntry.FloorMap.Where(x => x.Selected).Select(y => y.Floor)
                                        .ToList().ToArray());

                                // The message is made of the first error text, the floor resource,
                                // "(s)", the floor list and the second error text.
                                DXMessageBox.Show
                                    (Properties.Resources.Change_Override_Accesslevel_Error + " " +
                                     Properties.Resources.Floor + "(s) " + floorList +
                                     " " + Properties.Resources
                                         .Change_Override_Accesslevel_Error_Part_2,
                                        Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error,
                                        MessageBoxResult.OK);
                            }

                            // Puts the edited choice back to the committed key, so the UI shows
                            // what is still stored.
                            AssignedOverrideElevatorAccessLevelKey = CurrentElevatorOverrideAccessLevelKey;
                        }

                        // The offline override level follows the same set or remove rule. It is
                        // not gated by CheckElevatorFloors.
                        if (AssignedOfflineOverrideElevatorAccessLevelKey != null)
                        {
                            var accessLevel = ElevatorAccessLevels.SingleOrDefault(x => x.Key == AssignedOfflineOverrideElevatorAccessLevelKey);

                            if (accessLevel != null)
                            {
                                // Links the chosen access level under the
                                // "OfflineOverrideElevatorAccessLevel" relation.
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, accessLevel, "OfflineOverrideElevatorAccessLevel", true);
                            }
                        }
                        else
                        {
                            // A cleared offline choice removes the existing link. Single throws if
                            // the reader holds more than one.
                            if (Item.ObjectLinks.Any(x => x.Relation == "OfflineOverrideElevatorAccessLevel"))
                            {
                                var accessLevel = ElevatorAccessLevels.SingleOrDefault(x =>
                                    x.Key ==
                                    Item.ObjectLinks.Single(y =>
                                        y.Relation == "OfflineOverrideElevatorAccessLevel").LinkedObjectKey);

                                if (accessLevel != null)
                                {
                                    // Removes the offline override link to the access level that
                                    // was found.
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, accessLevel, "OfflineOverrideElevatorAccessLevel");
                                }
                            }
                        }

                        // Reloads when any elevator assignment is set, or when Item.ObjectLinks
                        // still lists a relation whose choice is now null. Item then shows the
                        // server's links before later steps read it.
                        if (AssignedElevatorInputDownstreamKey != null || AssignedElevatorOutputDownstreamKey != null ||
                            AssignedOverrideElevatorAccessLevelKey != null ||
                            (AssignedElevatorInputDownstreamKey == null &&
                             Item.ObjectLinks.Any(x => x.Relation == "ElevatorInputDownstream")) ||
                            (AssignedElevatorOutputDownstreamKey == null && Item.ObjectLinks.Any(x =>
                                x.Relation == "ElevatorOutputDownstream")) ||
                            (AssignedOverrideElevatorAccessLevelKey == null && Item.ObjectLinks.Any(x =>
                                x.Relation == "OverrideElevatorAccessLevel")) ||
                            (AssignedOfflineOverrideElevatorAccessLevelKey == null && Item.ObjectLinks.Any(x =>
                                x.Relation == "OfflineOverrideElevatorAccessLevel")))
                        {
                            await LoadItem();
                        }

                        // Builds the default reader-mode action list: one ChangeACRMode for this
                        // reader, with ModeForBinding from ConvertReaderModeAccessMethod.
                        var action = new ActionList
                        {
                            Actions = new Action[]
                            {
                                new ChangeACRMode
                                {
                                    DisplayText = "Change the reader mode",
                                    ReaderKey = Item.Key,
                                    ModeForBinding = ConvertReaderModeAccessMethod()
                                }
                            }
                        };

                        // TypeNameHandling.Auto writes a type name where the runtime type differs
                        // from the declared one, so each Action entry reads back as its concrete
                        // type.
                        string actions = JsonConvert.SerializeObject(action, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });

                        // No stored procedure (null or no Href): one is created on the controller
                        // with the reader's name and these actions. It is linked as
                        // "DefaultReaderMode" and marked read-only through metadata.
                        if (string.IsNullOrEmpty(InactiveHgProcedure?.Href))
                        {
                            InactiveHgProcedure = await GlobalContext.Client.AddProcedureToControllerAsync(Controller, new HgProcedureInfo
                            {
                                CommonName = CommonName,
                                Actions = actions
                            });

                            // The link needs the stored procedure returned by the call above, so
                            // these steps keep this order.
                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, InactiveHgProcedure, "DefaultReaderMode", true);
                            
                            // Marks the new procedure read-only through "IsReadOnly" metadata.
                            await GlobalContext.Client.SetMetadataAsync(InactiveHgProcedure, "IsReadOnly", new { IsReadOnly = true });
                        }
                        else if (InactiveHgProcedure != null && IsDorveviaReaderAccessMethodChanged)
                        {
                            // An existing procedure is rewritten only when the access method
                            // changed. Otherwise it is left as stored.
                            var currentActions = InactiveHgProcedure.Actions;
                            var oldActions = DeserializeActionList(currentActions);

                            // Only ChangeACRMode entries get the new mode. Every other action in
                            // the stored list is serialized back unchanged.
                            var relevantChange = oldActions.Actions.OfType<ChangeACRMode>();

                            foreach (var mode in relevantChange)
                            {
                                mode.ModeForBinding = ConvertReaderModeAccessMethod();
                            }
                           
                            // Serialized with the same settings as the new list, so the stored
                            // form stays readable by DeserializeActionList.
                            InactiveHgProcedure.Actions = JsonConvert.SerializeObject(oldActions, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });

                            // Sends the rewritten actions to the server.
                            await GlobalContext.Client.UpdateProcedureAsync(InactiveHgProcedure);
                        }

                        // Cleared even when no procedure was touched, so an unchanged access
                        // method does not trigger a rewrite next time.
                        IsDorveviaReaderAccessMethodChanged = false;

                        // Both refresh commands are optional; a null command is skipped.
                        RefreshCameraAssociationsCommand?.Execute(null);
                        RefreshViewAssociationsCommand?.Execute(null);

                        // Applies each tracked change in turn. Reader-mode changes drive triggers
                        // and procedures; association changes drive camera and view links.
                        foreach (var change in ChangeTrackers)
                        {
                            if (change.KeepObject is ReaderModeViewModel)
                            {
                                ReaderModeViewModel mode = change.KeepObject as ReaderModeViewModel;
                                // The shared event triggers are matched on fixed EventArg,
                                // EventCode, EventSource, transaction and SourceType values. Each
                                // is null if none matches and throws if several do.
                                var accessGranted = HgEventTriggers.SingleOrDefault(x =>
                                    x.EventArg == 0 && x.EventCode == 1 && x.EventSource == 15 && x.EventTransactions.Contains(12) && x.SourceType == "Schedule");

                                // Matched the same way; this is the trigger the double-tap actions
                                // use as their active trigger.
                                var accessDenied = HgEventTriggers.SingleOrDefault(x =>
                                    x.EventArg == 0 && x.EventCode == 31 && x.EventSource == 9 && x.EventTransactions.Contains(6) && x.SourceType == "Reader");

                                // Matched the same way; this is the trigger the double-tap actions
                                // use as their extra trigger.
                                var accessReset = HgEventTriggers.SingleOrDefault(x =>
                                    x.EventArg == 0 && x.EventCode == 32 && x.EventSource == 9 && x.EventTransactions.Contains(6) && x.SourceType == "Reader");

                                var currentMode = mode.Item;
                                // The mode's schedule is null when its ScheduleKey is in no loaded
                                // schedule.
                                var schedule = Schedules.SingleOrDefault(x => x.Key == currentMode.ScheduleKey);

                                // A new mode is created through AddReaderMode, with the event
                                // triggers and sources picked by its Action.
                                if (change.ChangeType == ChangeType.New)
                                {
                                    switch (currentMode.Action)
                                    {
                                        case ReaderModeAction.NoAction:
                                            // The NoAction trigger is matched by its own fixed
                                            // values, read only in this case.
                                            var noActionTrigger = HgEventTriggers.SingleOrDefault(x =>
                                                x.EventArg == 0 && x.EventCode == 2 && x.EventSource == 15 && x.EventTransactions.Contains(12) && x.SourceType == "Schedule");

                                            // Passes the mode's schedule in both source slots and
                                            // AlwaysSchedule as the last schedule. This matches
                                            // how the Update branch wires NoAction.
                                            await AddReaderMode(currentMode, noActionTrigger, accessGranted, schedule, schedule, AlwaysSchedule, false);
                                            break;
                                        case ReaderModeAction.FirstPersonIn:
                                            // FirstPersonIn's trigger must list all three
                                            // transactions 6, 22 and 38.
                                            var activeTrigger = HgEventTriggers.SingleOrDefault(x =>
                                                x.EventArg == 0 && x.EventCode == 13 && x.EventSource == 9 && x.EventTransactions.Contains(6) && x.EventTransactions.Contains(22) && x.EventTransactions.Contains(38) && x.SourceType == "Reader");

                                            // FirstPersonIn passes the reader Item where NoAction
                                            // passes the schedule, as the Update branch does for
                                            // its EventSource.
                                            await AddReaderMode(currentMode, activeTrigger, accessGranted, Item, schedule, AlwaysSchedule, false);
                                            break;
                                        case ReaderModeAction.DoubleTapUnlockOnline:
                                            // Both double-tap actions pass the denied and reset
                                            // triggers with the reader as source and the mode's
                                            // schedule twice. Only the last flag tells them apart.
                                            await AddReaderMode(currentMode, accessDenied, accessReset, Item, schedule, schedule, true, true, false);
                                            break;
                                        case ReaderModeAction.DoubleTapUnlockOnlineReset:
                                            // Same as the plain double-tap call, except the last
                                            // flag is true.
                                            await AddReaderMode(currentMode, accessDenied, accessReset, Item, schedule, schedule, true, true, true);
                                            break;
                                    }
                                }
                                else if (change.ChangeType == ChangeType.Update)
                                {
                                    // An updated mode reuses its stored triggers: the extra
                                    // triggers are those linked from the active trigger as
                                    // "InactiveTrigger".
                                    HgTriggerInfo extraTrigger = null;
                                    var resetTriggers =
                                        (await GlobalContext.Client.GetConnectedObjectsAsync(currentMode.ActiveHgTrigger, "InactiveTrigger"))
                                        .OfType<HgTriggerInfo>().ToList()
                                        ?? new List<HgTriggerInfo>();

                                    // Picks one extra trigger. With at most one linked, that one
                                    // (or null) is used. With more, the one matching the reset
                                    // trigger's values stays and the rest are deleted. Example:
                                    // three linked, one match gives two deleted.
                                    if (currentMode.Action == ReaderModeAction.DoubleTapUnlockOnlineReset && resetTriggers.Count <= 1)
                                    {
                                        // Count is at most one here, so SingleOrDefault cannot
                                        // throw.
                                        extraTrigger = resetTriggers.SingleOrDefault();
                                    }
                                    else if (resetTriggers.Count > 1)
                                    {
                                        // If several linked triggers match, this throws. If none
                                        // matches, extraTrigger is null and every linked trigger
                                        // is deleted by the loop.
                                        extraTrigger = resetTriggers.SingleOrDefault(x => x.EventTrigger.EventArg == 0 && x.EventTrigger.EventCode == 32 && x.EventTrigger.EventSource == 9 && x.EventTrigger.EventTransactions.Contains(6) && x.EventTrigger.SourceType == "Reader");

                                        foreach (var assignedTrigger in resetTriggers)
                                        {
                                            if (assignedTrigger != extraTrigger)
                                            {
                                                // Deletes each linked trigger other than the one
                                                // kept.
                                                await GlobalContext.Client.DeleteTriggerAsync(assignedTrigger);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Count is at most one here, so SingleOrDefault cannot
                                        // throw.
                                        extraTrigger = resetTriggers.SingleOrDefault();
                                    }

                                    // Without an extra trigger this mode's triggers and procedure
                                    // are left untouched.
                                    if (extraTrigger != null)
                                    {
                                        // The active trigger is linked to the mode's schedule for
                                        // every action.
                                        await GlobalContext.Client.AssignConnectedObjectAsync(
                                            currentMode.ActiveHgTrigger, schedule, "Schedule", true);

                                        // The extra trigger's EventSource is the reader for both
                                        // double-tap actions and the schedule otherwise. The
                                        // switch below relinks it as each action needs.
                                        await GlobalContext.Client.AssignConnectedObjectAsync(extraTrigger,
                                            currentMode.Action == ReaderModeAction.DoubleTapUnlockOnlineReset || currentMode.Action == ReaderModeAction.DoubleTapUnlockOnline ? Item : schedule, "EventSource", true);
                                        
                                        switch (currentMode.Action)
                                        {
                                            case ReaderModeAction.NoAction:
                                                // The NoAction trigger is looked up again here with
                                                // the same fixed values used in the New branch.
                                                var noActionTrigger = HgEventTriggers.SingleOrDefault(x =>
                                                    x.EventArg == 0 && x.EventCode == 2 && x.EventSource == 15 && x.EventTransactions.Contains(12) && x.SourceType == "Schedule");

                                                // NoAction runs on the schedule's event, with the
                                                // access-granted trigger as the extra one.
                                                currentMode.ActiveHgTrigger.EventTrigger = noActionTrigger;
                                                extraTrigger.EventTrigger = accessGranted;

                                                // An index of -1 and a level of 0 are the values
                                                // this method writes when no manager level applies.
                                                currentMode.ActiveHgTrigger.ManagerIndex = -1;
                                                currentMode.ActiveHgTrigger.MangerLevel = 0;
                                                extraTrigger.ManagerIndex = -1;
                                                extraTrigger.MangerLevel = 0;

                                                // NoAction's active trigger takes the schedule as
                                                // its event source, and the extra trigger takes
                                                // AlwaysSchedule as its schedule.
                                                await GlobalContext.Client.AssignConnectedObjectAsync(currentMode.ActiveHgTrigger, schedule, "EventSource", true);
                                                await GlobalContext.Client.AssignConnectedObjectAsync(extraTrigger, AlwaysSchedule, "Schedule", true);
                                                break;
                                            case ReaderModeAction.FirstPersonIn:
                                                // FirstPersonIn's trigger is matched by the same
                                                // three transactions as in the New branch.
                                                var activeTrigger = HgEventTriggers.SingleOrDefault(x =>
                                                    x.EventArg == 0 && x.EventCode == 13 && x.EventSource == 9 && x.EventTransactions.Contains(6) && x.EventTransactions.Contains(22) && x.EventTransactions.Contains(38) && x.SourceType == "Reader");

                                                // FirstPersonIn runs on the reader event, with the
                                                // access-granted trigger as the extra one.
                                                currentMode.ActiveHgTrigger.EventTrigger = activeTrigger;
                                                extraTrigger.EventTrigger = accessGranted;

                                                // Only the active trigger takes the manager level.
                                                // Example: UseManagerLevel true, ManagerLevel 3
                                                // gives index 0 and level 3; false gives -1 and 0.
                                                currentMode.ActiveHgTrigger.ManagerIndex = currentMode.UseManagerLevel ? 0 : -1;
                                                currentMode.ActiveHgTrigger.MangerLevel = currentMode.UseManagerLevel ? currentMode.ManagerLevel : 0;

                                                // FirstPersonIn's extra trigger never takes the
                                                // manager level.
                                                extraTrigger.ManagerIndex = -1;
                                                extraTrigger.MangerLevel = 0;

                                                // The active trigger takes the reader as its event
                                                // source, and the extra trigger takes AlwaysSchedule
                                                // as its schedule.
                                                await GlobalContext.Client.AssignConnectedObjectAsync(currentMode.ActiveHgTrigger, Item, "EventSource", true);
                                                await GlobalContext.Client.AssignConnectedObjectAsync(extraTrigger, AlwaysSchedule, "Schedule", true);
                                                break;
                                            case ReaderModeAction.DoubleTapUnlockOnline:
                                                // Double-tap uses the denied event as the active
                                                // trigger and the reset event as the extra one.
                                                currentMode.ActiveHgTrigger.EventTrigger = accessDenied;
                                                extraTrigger.EventTrigger = accessReset;

                                                // Unlike FirstPersonIn, both double-tap triggers
                                                // take the manager level when it is used.
                                                currentMode.ActiveHgTrigger.ManagerIndex = currentMode.UseManagerLevel ? 0 : -1;
                                                currentMode.ActiveHgTrigger.MangerLevel = currentMode.UseManagerLevel ? currentMode.ManagerLevel : 0;

                                                extraTrigger.ManagerIndex = currentMode.UseManagerLevel ? 0 : -1;
                                                extraTrigger.MangerLevel = currentMode.UseManagerLevel ? currentMode.ManagerLevel : 0;

                                                // Double-tap's extra trigger is scheduled by the
                                                // mode's schedule, not by AlwaysSchedule.
                                                await GlobalContext.Client.AssignConnectedObjectAsync(currentMode.ActiveHgTrigger, Item, "EventSource", true);
                                                await GlobalContext.Client.AssignConnectedObjectAsync(extraTrigger, schedule, "Schedule", true);
                                                break;
                                            case ReaderModeAction.DoubleTapUnlockOnlineReset:
                                                // The reset variant takes the same triggers as plain
                                                // double-tap.
                                                currentMode.ActiveHgTrigger.EventTrigger = accessDenied;
                                                extraTrigger.EventTrigger = accessReset;

                                                // As with plain double-tap, both triggers take the
                                                // manager level when it is used.
                                                currentMode.ActiveHgTrigger.ManagerIndex = currentMode.UseManagerLevel ? 0 : -1;
                                                currentMode.ActiveHgTrigger.MangerLevel = currentMode.UseManagerLevel ? currentMode.ManagerLevel : 0;
                                                extraTrigger.ManagerIndex = currentMode.UseManagerLevel ? 0 : -1;
                                                extraTrigger.MangerLevel = currentMode.UseManagerLevel ? currentMode.ManagerLevel : 0;

                                                // The reset variant uses the same links as plain
                                                // double-tap, with the mode's schedule on the extra
                                                // trigger.
                                                await GlobalContext.Client.AssignConnectedObjectAsync(currentMode.ActiveHgTrigger, Item, "EventSource", true);
                                                await GlobalContext.Client.AssignConnectedObjectAsync(extraTrigger, schedule, "Schedule", true);

                                                // Only the reset variant then also calls
                                                // AssignExtraTrigger with the active trigger.
                                                await AssignExtraTrigger(currentMode.ActiveHgTrigger, currentMode, schedule, currentMode.UseManagerLevel);
                                                break;
                                        }

                                        // The trigger fields set above reach the server only
                                        // through these updates, after the links are in place.
                                        await GlobalContext.Client.UpdateTriggerAsync(currentMode.ActiveHgTrigger);
                                        await GlobalContext.Client.UpdateTriggerAsync(extraTrigger);

                                        // No action skips the procedure update. More than one
                                        // throws, and an action that is not a ChangeACRMode fails
                                        // the cast. Both end in the general catch.
                                        var modeAction = currentMode.ActionList.Actions.SingleOrDefault();

                                        if (modeAction != null)
                                        {
                                            var acrMode = (ChangeACRMode) modeAction;
                                            // The mode is stored as the integer value of
                                            // AccessMethod in text. Example: an enum value of 2
                                            // becomes "2".
                                            acrMode.ModeForBinding = ((int) currentMode.AccessMethod).ToString();
                                            // Uses the same serializer settings as the default
                                            // procedure, then updates the mode's procedure on the
                                            // server.
                                            currentMode.ActiveHgProcedure.Actions = JsonConvert.SerializeObject(currentMode.ActionList, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });
                                            await GlobalContext.Client.UpdateProcedureAsync(currentMode.ActiveHgProcedure);
                                        }
                                    }
                                    
                                    extraTrigger = null;
                                }
                                else if (change.ChangeType == ChangeType.Delete)
                                {
                                    // A deleted mode's linked extra triggers are read through its
                                    // active trigger, so they must be fetched before that trigger
                                    // is deleted.
                                    var triggers =
                                        (await GlobalContext.Client.GetConnectedObjectsAsync(currentMode.ActiveHgTrigger, "InactiveTrigger"))
                                        .OfType<HgTriggerInfo>().ToList()
                                        ?? new List<HgTriggerInfo>();

                                    if (triggers.Any())
                                    {
                                        foreach (var trigger in triggers)
                                        {
                                            await GlobalContext.Client.DeleteTriggerAsync(trigger);
                                        }
                                    }

                                    // The active trigger and then the procedure are deleted after
                                    // the extra triggers.
                                    await GlobalContext.Client.DeleteTriggerAsync(currentMode.ActiveHgTrigger);

                                    await  GlobalContext.Client.DeleteProcedureAsync(currentMode.ActiveHgProcedure);
                                }
                            }

                            // Matches the exact type, so an object of a type derived from
                            // AssociationViewModel is skipped.
                            if (change.KeepObject.GetType() == typeof(AssociationViewModel))
                            {
                                var association = change.KeepObject as AssociationViewModel;

                                if (association != null)
                                {
                                    // Cameras use the "Camera" relation. An Update removes the
                                    // link to PreviousItem, then links the new item.
                                    if (association.Item is CameraInfo)
                                    {
                                        if (change.ChangeType == ChangeType.New)
                                        {
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (CameraInfo) association.Item, "Camera");
                                        }
                                        else if (change.ChangeType == ChangeType.Update)
                                        {
                                            // PreviousItem must still hold the old camera here; it
                                            // is cleared only after the change is applied.
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (CameraInfo) association.PreviousItem, "Camera");
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (CameraInfo) association.Item, "Camera");
                                        }
                                        else if (change.ChangeType == ChangeType.Delete)
                                        {
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (CameraInfo)association.Item, "Camera");
                                        }
                                    }
                                    else if (association.Item is GenericInfo)
                                    {
                                        if (change.ChangeType == ChangeType.New)
                                        {
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                        }
                                        else if (change.ChangeType == ChangeType.Update)
                                        {
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (GenericInfo)association.PreviousItem, "View");
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                        }
                                        else if (change.ChangeType == ChangeType.Delete)
                                        {
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                        }
                                    }

                                    // Cleared so a later change on the same association starts
                                    // from the current item.
                                    association.PreviousItem = null;
                                }
                            }
                        }

                        // The reader is reloaded first, so the compare below uses the server's
                        // metadata. An entry is written only when it has data and no metadata
                        // entry has the same application name and value text.
                        if (IsCustomFormDirty)
                        {
                            if (Item != null && Item.Key != null && CustomFormItems != null)
                            {
                                await LoadItem();

                                foreach (var customFormItem in CustomFormItems)
                                {
                                    // Entries with no CustomData are never written. A null
                                    // Metadata list makes every entry with data count as changed.
                                    if (customFormItem.CustomData?.Count() > 0 && (Item.Metadata == null || (Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString()))))
                                    {
                                        // Each changed entry is written with its own
                                        // ShouldPublishUpdateEvents setting.
                                        await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                    }
                                }

                                // Stays set when Item, its Key or CustomFormItems is null, so the
                                // form is tried again on the next save.
                                IsCustomFormDirty = false;
                            }
                        }

                        // Tells views of the folder to refresh this reader, with its current name
                        // and parent downstream.
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(DorveviaReaderInfo),
                            ItemKey = Item.Key,
                            CommonName = Item.CommonName,
                            ParentKey = Downstream.Key
                        });

                        // Reader modes are reloaded before the trackers are cleared, so the list
                        // shows the stored triggers and procedures and the changes are not applied
                        // twice.
                        if (ChangeTrackers.Any())
                        {
                            await LoadReaderModes();
                            ChangeTrackers.Clear();
                        }

                        // Cleared only after every step succeeds; an exception leaves the document
                        // dirty.
                        IsDirty = false;
                    }
                   
                }
                else
                {
                    // Validation failed: the view holding the error is opened. The reader view
                    // opens only when the error is neither an area nor an elevator one.
                    if (HasErrors)
                    {
                        if (!AreaHasError && !ElevatorHasError)
                        {
                            ViewReader = true;
                        }

                        if (AreaHasError)
                        {
                            ViewArea = true;
                        }

                        if (ElevatorHasError)
                        {
                            ViewElevator = true;
                        }
                    }

                    // ContactHasErrors is consumed here, so it opens the contact view once and
                    // then clears.
                    if ((Contact?.HasErrors ?? false) || ContactHasErrors)
                    {
                        ContactHasErrors = false;
                        ViewContact = true;
                    }

                    // Opens the rex view when that sub-model reports errors; a missing one counts
                    // as no errors.
                    if (Rex?.HasErrors ?? false)
                    {
                        ViewRex = true;
                    }

                    // Opens the strike view when that sub-model reports errors; a missing one
                    // counts as no errors.
                    if (Strike?.HasErrors ?? false)
                    {
                        ViewStrike = true;
                    }

                    // Any reader mode with errors opens the modes view.
                    if (ReaderModes.Any(x => x.HasErrors))
                    {
                        ViewModes = true;
                    }
                }
            }
            catch (FailedOutcomeException fEx)
            {
                // Server rejections are read as JSON with an Error field. A body that is not valid
                // JSON leaves error empty and falls through to the general display.
                var error = "";
                if (GlobalContext.IsValidJson(fEx.ResponseString))
                {
                    var obj = JsonConvert.DeserializeAnonymousType(fEx.ResponseString, new
                    {
                        Error = ""
                    });

                    error = obj.Error;
                }

                // The license-limit code gets its own message; every other server error goes to
                // the shared error display.
                if (error == "LicenseLimitViolation")
                {
                    DXMessageBox.Show(Properties.Resources.Unable_to_add_reader_The_license_limit_has_been_reached_Please_increase_reader_licenses_to_add_another_reader, Properties.Resources.License_Limit_Reached, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
                else
                {
                    GlobalContext.DisplayError("ReaderViewModel", "Saving", fEx);
                }
            }
            catch (Exception e)
            {
                // Any other exception, including those from SingleOrDefault, Single or casts
                // above, is formatted by HandleException and shown.
                DXMessageBox.Show(GlobalContext.HandleException(e, "ReaderViewModel", "Saving"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
         }
    }
}
