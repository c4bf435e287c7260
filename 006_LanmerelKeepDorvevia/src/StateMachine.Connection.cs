/*
 * Handles the connection-level messages for one controller's state machine. A communication
 * failure shuts the machine down, marks the controller offline and publishes disconnect events
 * unless another connection has claimed the controller. An ID report either refreshes the status
 * of a controller that is already assigned, or onboards a new one: it looks the controller up by
 * MAC address, resolves its instance, scope and folder, then configures it and starts listeners,
 * or reboots it. Control point reports update output statuses. The ConnectionMeta UniqueId written
 * during onboarding is what the disconnect path and its timer compare against to tell whether a
 * later connection has taken over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Messages;
using Lanmerel.Keep.Dorvevia.Models;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Microsoft.IO;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        /// <summary>
        /// Reacts to a communication status report for this machine's SCP. A status other than Ok
        /// starts Shutdown and, when a client is assigned, records the controller as offline.
        /// Disconnect events are published only if no other connection has written its own
        /// ConnectionMeta in the meantime.
        /// </summary>
        public async Task CommStatusChanged(CommunicationStatus message)
        {
            int? scpId = this.ScpId;
            int? messageScpId = message.ScpId;
            // Continues only when both SCP ids are null, or both have values and the values are
            // equal. For example, 5 and 5 continues, while null and 0 returns: GetValueOrDefault
            // gives 0 for both, but HasValue differs.
            if (!(scpId.GetValueOrDefault() == messageScpId.GetValueOrDefault() & scpId.HasValue == messageScpId.HasValue))
                return;
            if (message.Status != CommunicationStatusEnum.Ok)
            {
                Log.Information("{instance}/{macAddress} is now flagged as disconnected", AssignedToClient?.CommonName, (object)MacAddress);
                // Shutdown is started without being awaited, so the offline flagging and the
                // events below run alongside it.
                Task.Run(() => Shutdown());
                // With no assigned client there is no instance or folder to report against, so the
                // method stops after the shutdown is started.
                if (AssignedToClient == null)
                    return;
                if (ControllerModel.Status == null)
                    ControllerModel.Status = new ControllerStatusItem();
                ControllerModel.Status.IsOnline = new bool?(false);
                // The metadata read happens at least three seconds after the disconnect, which
                // gives a connection that identified in the meantime time to write its own
                // ConnectionMeta.
                await Task.Delay(TimeSpan.FromSeconds(3.0));
                // ContinueWith with an async lambda yields a nested task, and only the outer one
                // is awaited. This method can therefore return while the lambda is still
                // publishing events or updating status.
                await MessagePump.WebClient.GetMetadataAsync<ConnectionMeta>(ControllerModel, "DorveviaService").ContinueWith(async t =>
                {
                    // Counts as reconnected only when the metadata read succeeded and the stored
                    // UniqueId belongs to a different connection. A faulted or cancelled read
                    // counts as not reconnected, so the disconnect is still reported.
                    var reconnected = t.IsCompleted && !t.IsFaulted && !t.IsCanceled && t.Result.UniqueId != UniqueId;
                    if (!reconnected)
                    {
                        // DisconnectedFrom is the current time in the controller's time zone, or
                        // in the local zone when none is set. TimeDisconnected is the UTC time
                        // with its Kind cleared.
                        var eventParams = new EventParams
                        {
                            Instance = InFolder,
                            AppKey = "DorveviaService",
                            Data = new
                            {
                                ControllerName = ControllerModel.CommonName,
                                DisconnectedFrom = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone ?? TimeZoneInfo.Local),
                                TimeDisconnected = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified)
                            },
                            LinkedObjects = new[] { ControllerModel.AsObjectLink("Controller") },
                            Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "status:ControllerDisconnected" },
                            OccuredOn = DateTime.UtcNow
                        };
                        MessagePump.Publish(eventParams);

                        try
                        {
                            // A failed status update is only logged, so the hardwareStatus event
                            // below is still published with IsOnline false.
                            await MessagePump.WebClient.UpdateControllerStatusAsync(ControllerModel, ControllerModel.Status);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "{instance}/{macAddress} Failed to update Controller Status", AssignedToClient?.CommonName, (object)MacAddress);
                        }
                        var statusEvent = new EventParams
                        {
                            Instance = InFolder,
                            AppKey = "DorveviaService",
                            OccuredOn = DateTime.UtcNow,
                            Moniker = new MonikerItem
                            {
                                Namespace = "DorveviaServiceEvents",
                                Nickname = "dorvevia:hardwareStatus",
                            },
                            Data = new
                            {
                                EventType = "Controller",
                                ControllerName = ControllerModel.CommonName,
                                Status = ControllerModel.Status,
                                Id = ControllerModel.Key
                            },
                            LinkedObjects = new[] { ControllerModel.AsObjectLink("Controller") },
                        };
                        MessagePump.Publish(statusEvent);

                        // A missing settings object or a missing or zero DisconnectTimeout gives
                        // 0, and then no long-disconnect timer is started.
                        var timeout = InstanceSettings?.DisconnectTimeout ?? default(int);
                        if (timeout > 0)
                        {
                            // With a timeout of 300, for example, this callback is started through
                            // StartTimer with an interval of 300 seconds. The action is registered
                            // under the controller's key.
                            var callback = new Monitor.IntervalAction(async () =>
                                {
                                    // Any failure in the read or the publish is swallowed, so a
                                    // failed check publishes nothing.
                                    try
                                    {
                                        var metaData = await MessagePump.WebClient.GetMetadataAsync<ConnectionMeta>(ControllerModel, "DorveviaService");
                                        // An unchanged UniqueId means no later connection has
                                        // claimed the controller, so it is still disconnected and
                                        // longDisconnect is published with intervalInSeconds set
                                        // to the timeout.
                                        if (metaData.UniqueId == UniqueId)
                                        {
                                            var longTimeoutEvent = new EventParams
                                            {
                                                Instance = InFolder,
                                                AppKey = "DorveviaService",
                                                Data = new
                                                {
                                                    controllerName = ControllerModel.CommonName,
                                                    disconnectedFrom = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone ?? TimeZoneInfo.Local),
                                                    timeDisconnected = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
                                                    intervalInSeconds = timeout,
                                                },
                                                LinkedObjects = new[] { ControllerModel.AsObjectLink("Controller") },
                                                Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:longDisconnect" },
                                                OccuredOn = DateTime.UtcNow
                                            };
                                            MessagePump.Publish(longTimeoutEvent);
                                        }
                                    }
                                    // ReSharper disable once EmptyGeneralCatchClause
                                    catch(Exception) {}
                                },
                                ControllerModel.Key);
                            var monitorService = Monitor.MonitorService.Instance;
                            monitorService.StartTimer(callback, TimeSpan.FromSeconds(timeout));
                        }
                    }
                });
            }
            else
                Log.Error("{instance}/{macAddress} Unexpected error in Controller Event Processing --- statemachine and message do not have the same SCP Id", AssignedToClient?.CommonName, (object)MacAddress);
        }

        /// <summary>
        /// Handles an ID report in one of two ways. If a client is already assigned, it only
        /// rebuilds and publishes the controller status. Otherwise, when the report's SCP id
        /// matches this machine, it runs the full onboarding sequence, which ends either in a
        /// reboot or in configuration followed by StartListeners.
        /// </summary>
        public async Task ControllerIdentified(IDReport idReport)
        {
            if (AssignedToClient != null)
            {
                Log.Information("{instance}/{macAddress} {@idReport}", AssignedToClient.CommonName, MacAddress, idReport);
                //Check the status2 to make sure that the battery is ok.
                if (ControllerModel != null)
                {
                    // Index 0 of the result is compared with "Active" to set IsFaulted, and index
                    // 1 with "Low" to set IsBatteryLow. Ep1501 models never report either flag,
                    // and Lp1501 models never report IsFaulted.
                    var batteryStatus = DataHelpers.GetControllerBatteryStatus(idReport.Status2);
                    // A new status object replaces the old one, so any field not set here is
                    // reset.
                    ControllerModel.Status = new ControllerStatusItem
                    {
                        IsOnline = true,
                        IsBatteryLow = !(ControllerModel is Ep1501Info) && batteryStatus[1] == "Low" ? true : false,
                        IsFaulted = !(ControllerModel is Ep1501Info) && !(ControllerModel is Lp1501Info) && batteryStatus[0] == "Active" ? true : false,
                        IsTampered = (idReport.Status1 & 0x7) == 1,
                        IsUpdating = idReport.FirmwareAdvisory == 2
                    };
                    // A failed status update is only logged, and the hardwareStatus event is
                    // published anyway.
                    try
                    {
                        await MessagePump.WebClient.UpdateControllerStatusAsync(ControllerModel, ControllerModel.Status).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "{instance}/{macAddress} Failed to update Controller Status", AssignedToClient?.CommonName, (object)MacAddress);
                    }
                    EventParams eventParams = new EventParams
                    {
                        Instance = InFolder,
                        AppKey = "DorveviaService",
                        OccuredOn = DateTime.UtcNow,
                        Moniker = new MonikerItem
                        {
                            Namespace = "DorveviaServiceEvents",
                            Nickname = "dorvevia:hardwareStatus",
                        },
                        Data = new
                        {
                            EventType = "Controller",
                            ControllerName = ControllerModel.CommonName,
                            Status = ControllerModel.Status,
                            Id = ControllerModel.Key
                        },
                        LinkedObjects = new[] { ControllerModel.AsObjectLink("Controller") },
                    };
                    MessagePump.Publish(eventParams);
                }
            }
            else if (idReport.ScpId.HasValue && ScpId == idReport.ScpId)
            {
                // A report from a different MAC than the one stored means another controller has
                // identified, so the old client assignment is cleared.
                if (!String.IsNullOrEmpty(MacAddress) && MacAddress != idReport.MACAddress)
                {
                    AssignedToClient = null;
                }
                // This flag records that this machine holds a slot of
                // MaximumNewConnectionsSemaphore. Every early return below clears it and releases
                // the slot, so the slot is not lost. The active slot the pump took for this report
                // is given back with it where the connection is refused, and by Shutdown otherwise.
                AcquiredSemaphore = true;
                // Marks that this machine holds an active slot. GiveBackActiveSlot returns it on
                // each refusal path below.
                AcquiredActiveSlot = true;
                MacAddress = idReport.MACAddress;
                DorveviaControllerInfo dorveviaController;
                try
                {
                    // The as cast yields null both when no controller is returned and when the
                    // returned object is not a DorveviaControllerInfo, and both cases are refused
                    // like an unknown controller.
                    dorveviaController = await MessagePump.WebClient.GetControllerByMacAddressAsync(MessagePump.Root, idReport.MACAddress).ConfigureAwait(false) as DorveviaControllerInfo;
                    if (dorveviaController == null || dorveviaController.IsDisabled)
                    {
                        // Only a disabled controller is kept as ControllerModel and has its
                        // disabled metadata written. An unknown controller is just refused.
                        if (dorveviaController?.IsDisabled ?? false)
                        {
                            ControllerModel = dorveviaController;
                            Log.Information("Dorvevia Controller {macAddress} is marked as disabled. The service will not accept the connection.", idReport.MACAddress);
                            await SetDisabledMetaDataAsync();
                        }
                        // The refused MAC address is stored in LocalCache under itself as both key
                        // and value.
                        LocalCache.AddOrUpdate(idReport.MACAddress, idReport.MACAddress);
                        AcquiredSemaphore = false;
                        MessagePump.MaximumNewConnectionsSemaphore.Release();
                        GiveBackActiveSlot();
                        return;
                    }
                }
                catch (FailedOutcomeException exception)
                {
                    // A FailedOutcomeException from the lookup is treated as an unknown controller
                    // and takes the same refusal path as a null result.
                    Log.Error(exception, "Dorvevia Controller {macAddress} does not exist in any database.", idReport.MACAddress);
                    LocalCache.AddOrUpdate(idReport.MACAddress, idReport.MACAddress);
                    AcquiredSemaphore = false;
                    MessagePump.MaximumNewConnectionsSemaphore.Release();
                    GiveBackActiveSlot();
                    return;
                }

                try
                {
                    //Assign to instance this controller belongs to; needed to tell the server it is connected.
                    AssignedToClient = await MessagePump.WebClient.GetInstanceForController(dorveviaController).ConfigureAwait(false);
                }
                catch (FailedOutcomeException exn)
                {
                    // MacAddress has already been stored at this point, but AssignedToClient stays
                    // unset because the assignment above threw.
                    Log.Error(exn, "{macAddress} Unable to get instance for Controller {@controller}", idReport.MACAddress, dorveviaController);
                    AcquiredSemaphore = false;
                    MessagePump.MaximumNewConnectionsSemaphore.Release();
                    GiveBackActiveSlot();
                    return;
                }

                try
                {
                    // When the instance does not link to itself through InstanceScope, the scope
                    // is read from its connected objects and must be exactly one InstanceInfo.
                    // Single throws InvalidOperationException on zero or several, and that case,
                    // like a failed call, falls back to the assigned instance.
                    ScopedInstance = !AssignedToClient.ObjectLinks.Any(x => x.Relation == "InstanceScope" && x.LinkedObjectKey == AssignedToClient.Key)
                        ? (await MessagePump.WebClient.GetConnectedObjectsAsync(AssignedToClient, "InstanceScope")).OfType<InstanceInfo>().Single()
                        : AssignedToClient;
                }
                catch (FailedOutcomeException exception)
                {
                    ScopedInstance = AssignedToClient;
                }
                catch (InvalidOperationException ioexn)
                {
                    ScopedInstance = AssignedToClient;
                }

                try
                {
                    // A controller filed directly under its instance uses the instance as its
                    // folder. Otherwise the folder is read by href, and any failure falls back to
                    // the instance.
                    InFolder = dorveviaController.InFolderKey != AssignedToClient.Key
                        ? await MessagePump.WebClient.GetByHrefAsync<FolderInfo>(dorveviaController.InFolderHref)
                        : AssignedToClient;
                }
                catch (FailedOutcomeException exception)
                {
                    InFolder = AssignedToClient;
                }
                catch (InvalidOperationException ioexn)
                {
                    InFolder = AssignedToClient;
                }
                Log.Information("{instance}/{macAddress} controller is assigned to a client {@idReport}", AssignedToClient.CommonName, MacAddress, idReport);
                ControllerModel = dorveviaController;
                // The time-zone helper is built from the controller's own TimeZone setting.
                this.TimeZoneHelper = DataHelpers.GetTimeZoneHelper(dorveviaController.TimeZone);

                // A disconnect during the lookups above ends onboarding here. Only the
                // new-connection slot is released on this path.
                if (IsDisconnected)
                {
                    if (AcquiredSemaphore)
                    {
                        AcquiredSemaphore = false;
                        MessagePump.MaximumNewConnectionsSemaphore.Release();
                    }
                    return;
                }

                // SCPDeviceSpec1107 runs while the new-connection slot is still held. The slot is
                // released as soon as it finishes, so the remaining steps do not hold it.
                await SCPDeviceSpec1107().ConfigureAwait(false);
                if (AcquiredSemaphore)
                {
                    AcquiredSemaphore = false;
                    MessagePump.MaximumNewConnectionsSemaphore.Release();
                }

                if (IsDisconnected)
                {
                    return;
                }

                // Stores this machine's UniqueId as the controller's ConnectionMeta. The checks in
                // CommStatusChanged and its timer compare against this value.
                await MessagePump.WebClient.SetMetadataAsync(ControllerModel, "DorveviaService", new ConnectionMeta { CreatedOn = DateTime.UtcNow, UniqueId = UniqueId });
                // A mismatch between the reported device id and the stored controller type only
                // logs a warning and publishes an event. Onboarding continues either way.
                Tuple<bool, string> checkControllerTypeTuple = DataHelpers.CheckControllerTypeMatch(dorveviaController, idReport.DeviceId);
                if (!checkControllerTypeTuple.Item1)
                {
                    Log.Warning("{instance}/{macAddress} Reported controller Device ID does not match the controller type in the database ({type}): {message}", AssignedToClient.CommonName, MacAddress, dorveviaController.GetType().Name, checkControllerTypeTuple.Item2);
                    MessagePump.Publish(new EventParams
                    {
                        Instance = InFolder,
                        AppKey = "DorveviaService",
                        Moniker = new MonikerItem
                        {
                            Namespace = "DorveviaServiceEvents",
                            Nickname = "dorvevia:controllerTypeMismatch",
                        },
                        OccuredOn = DateTime.UtcNow,
                        Data = new
                        {
                            Message = checkControllerTypeTuple.Item2, 
                            ControllerName = ControllerModel.CommonName,
                            ControllerTime = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone), DateTimeKind.Unspecified),
                            TimeReceived = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified)
                        }
                    });

                }
                // Publishes the connected event before the status update and before any
                // configuration is sent.
                var connectMessage = new EventParams
                {
                    Instance = InFolder,
                    AppKey = "DorveviaService",
                    Moniker = new MonikerItem {Namespace = "DorveviaServiceEvents", Nickname = "status:ControllerConnected"},
                    OccuredOn = DateTime.UtcNow,
                    Data = new
                    {
                        ControllerName = ControllerModel.CommonName,
                        ControllerTime = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone), DateTimeKind.Unspecified),
                        TimeReceived = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified)
                    },
                    LinkedObjects = new[] { dorveviaController.AsObjectLink("Controller") },
                };
                MessagePump.Publish(connectMessage);

                // The stored status may be null, so one is created here. Unlike the
                // assigned-client branch, the existing object is updated in place rather than
                // replaced.
                if (ControllerModel.Status == null)
                {
                    ControllerModel.Status = new ControllerStatusItem();
                }
                // Uses the same battery, fault, tamper and firmware rules as the assigned-client
                // branch.
                var batteryStatus = DataHelpers.GetControllerBatteryStatus(idReport.Status2);
                //Set controller status
                ControllerModel.Status.IsOnline = true;
                ControllerModel.Status.IsUpdating = idReport.FirmwareAdvisory == 2;
                ControllerModel.Status.IsBatteryLow = !(ControllerModel is Ep1501Info) && batteryStatus[1] == "Low" ? true : false;
                ControllerModel.Status.IsFaulted = !(ControllerModel is Ep1501Info) && !(ControllerModel is Lp1501Info) && batteryStatus[0] == "Active" ? true : false;
                ControllerModel.Status.IsTampered = (idReport.Status1 & 0x7) == 1;
                try
                {
                    await MessagePump.WebClient.UpdateControllerStatusAsync(ControllerModel, ControllerModel.Status).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The failure is logged without the exception, and onboarding continues.
                    Log.Error(LoggingName + " Failed to update Controller Status");
                }

                var statusEvent = new EventParams
                {
                    Instance = InFolder,
                    AppKey = "DorveviaService",
                    OccuredOn = DateTime.UtcNow,
                    Moniker = new MonikerItem
                    {
                        Namespace = "DorveviaServiceEvents",
                        Nickname = "dorvevia:hardwareStatus",
                    },
                    Data = new
                    {
                        EventType = "Controller",
                        ControllerName = ControllerModel.CommonName,
                        Status = ControllerModel.Status,
                        Id = ControllerModel.Key
                    },
                    LinkedObjects = new[] { ControllerModel.AsObjectLink("Controller") },
                };
                MessagePump.Publish(statusEvent);

                // Times InitializeRepository alone, and the elapsed milliseconds are logged.
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                await InitializeRepository().ConfigureAwait(false);
                sw.Stop();
                Log.Information("{instance}/{macAddress} Initialize Repository Took {InitializeTime}", AssignedToClient.CommonName, MacAddress, sw.ElapsedMilliseconds);
                // Runs one call with no year, then one call for each of the current and next
                // calendar years, for two year calls in all.
                await DaylightSavingsTimeConfig1116();
                for (int year = DateTime.Now.Year; year < DateTime.Now.Year + 2; year++)
                {
                    await DaylightSavingsTimeConfig1116(year);
                }

                // A controller with no LastUpdatedOn value is rebooted instead of configured. Its
                // configuration, full queue and listeners are set up when it identifies again after
                // the reboot.
                if (!dorveviaController.LastUpdatedOn.HasValue)
                {
                    // Preparing is what the check further down reads when the controller
                    // identifies again after this reboot. Listeners are not started on this path.
                    RebuildMode = RebuildModes.Preparing;
                    RebootBoard301();
                }
                else
                {
                    // Configuration is sent in this order: elevator access levels, access
                    // database, then time.
                    await ElevatorAccessLevelSpec501();
                    await AccessDatabase1105();
                    await SetTime302(true);
                    //We want to update the firmwareversion in the dorveviacontroller if it is not the same
                    var versionNumber = dorveviaController.Version;
                    // A firmware version reported by the controller that differs from the stored
                    // one is written both to the local model and to the server.
                    if (idReport.Version != versionNumber)
                    {
                        ControllerModel.Version = idReport.Version;
                        await MessagePump.WebClient.SetVersionForControllerAsync(dorveviaController, idReport.Version)
                            .ConfigureAwait(false);
                    }
                    // By this point the controller has been accepted, so any disabled metadata
                    // left from an earlier refusal is removed.
                    await RemoveDisabledMetaDataAsync();
                    // DateTime.MinValue marks a controller whose database is blank after a reboot,
                    // and Preparing one that comes back from a reboot the driver asked for. The full
                    // queue is sent, and LastUpdatedOn is then set to the current time.
                    if (dorveviaController.LastUpdatedOn.Value == DateTime.MinValue || RebuildMode == RebuildModes.Preparing)
                    {
                        Log.Information("{instance}/{macAddress} database on controller is blank after reboot", AssignedToClient?.CommonName, (object)MacAddress);
                        // Waits three seconds, and stops without sending the queue if the token
                        // was cancelled or the controller disconnected during the wait.
                        await Task.Delay(TimeSpan.FromSeconds(3));

                        if (Token.IsCancellationRequested || IsDisconnected)
                        {
                            return;
                        }

                        await SendQueue();
                        // ControllerModel and dorveviaController refer to the same object after
                        // the assignment above, so this also changes the value the check above
                        // reads.
                        ControllerModel.LastUpdatedOn = DateTime.UtcNow;
                    }
                    // Only Ep4502 and Lp4502 controllers have their package info read.
                    if (dorveviaController is Ep4502Info || dorveviaController is Lp4502Info)
                    {
                        await ReadPackageInfo1854("pivCLASS-Embedded-Auth");
                    }
                    // Sets the transaction log index before the listeners start.
                    await SetTransactionLogIndex303(-2);
                    StartListeners();
                }
            }
        }

        /// <summary>
        /// Applies a batch of control point statuses to this controller's outputs. Entry i belongs
        /// to the output whose ControllerIndex is First + i. Each matched output gets its status
        /// updated on the server and published as a hardwareStatus event.
        /// </summary>
        public async Task ControlPointStatusEvent(ControlPointStatus message)
        {
            // An empty Statuses array skips the batch. Otherwise the loop runs Count times, from
            // index First through First + Count - 1.
            if (message.Statuses.Length != 0)
            {
                int i = 0;
                while (i < message.Count)
                {
                    int currentIndex = message.First + i;
                    short status = message.Statuses[i];
                    // An index with no matching output is skipped. SingleOrDefault throws if two
                    // outputs share the same ControllerIndex.
                    DorveviaOutputInfo output = Outputs.SingleOrDefault(x => x.ControllerIndex == currentIndex);
                    if (output != null)
                    {
                        // A null status, or a status of another type, is replaced with a new
                        // OutputStatusItem before it is decoded.
                        if (!(output.Status is OutputStatusItem))
                        {
                            output.Status = new OutputStatusItem();
                        }
                        // The value 80 must be tested first. Its 0x08 bit is clear and its low
                        // three bits are 0, so without this test it would decode as a normal
                        // inactive output. Otherwise 0x08 means Offline, low bits 0 mean inactive,
                        // low bits 1 mean active, and any other low bits fault with the message
                        // from GetDoorStatus. For example, 0x0A is Offline and 0x02 is faulted.
                        if (status == 80)
                        {
                            ((OutputStatusItem)output.Status).IsFaulted = true;
                            ((OutputStatusItem)output.Status).FaultMessage = "Not Attached";
                        }
                        else if ((status & 8) != 0)
                        {
                            ((OutputStatusItem)output.Status).IsFaulted = true;
                            ((OutputStatusItem)output.Status).FaultMessage = "Offline";
                        }
                        else if ((status & 7) == 0)
                        {
                            ((OutputStatusItem)output.Status).IsFaulted = false;
                            ((OutputStatusItem)output.Status).FaultMessage = string.Empty;
                            ((OutputStatusItem)output.Status).IsActivated = false;
                        }
                        else if ((status & 7) == 1)
                        {
                            ((OutputStatusItem)output.Status).IsFaulted = false;
                            ((OutputStatusItem)output.Status).FaultMessage = string.Empty;
                            ((OutputStatusItem)output.Status).IsActivated = true;
                        }
                        else
                        {
                            ((OutputStatusItem)output.Status).IsFaulted = true;
                            ((OutputStatusItem)output.Status).FaultMessage = DataHelpers.GetDoorStatus(status)[0];
                        }
                        // A failed server update is ignored, and the event below is still
                        // published with the locally decoded status.
                        try
                        {
                            await MessagePump.WebClient.UpdatePeripheralStatusAsync(output, output.Status);
                        }
                        catch (Exception)
                        {}
                        // The ControllerName field carries the output's own name. The event links
                        // both the output and its controller.
                        EventParams statusEvent = new EventParams
                        {
                            Instance = InFolder,
                            AppKey = "DorveviaService",
                            OccuredOn = DateTime.UtcNow,
                            Moniker = new MonikerItem
                            {
                                Namespace = "DorveviaServiceEvents",
                                Nickname = "dorvevia:hardwareStatus",
                            },
                            Data = new
                            {
                                EventType = "Output",
                                ControllerName = output.CommonName,
                                Status = output.Status,
                                Id = output.Key
                            },
                            LinkedObjects = new[]
                            {
                                output.AsObjectLink("Output"), 
                                ControllerModel.AsObjectLink("Controller")
                            },
                        };
                        MessagePump.Publish(statusEvent);
                    }
                    i++;
                }
            }
        }

        public void LogNegativeAcknowledgment(NegativeAcknowledgement message)
        {
            // Only logs the negative acknowledgement, with no change to state.
            Log.Information("{instance}/{macAddress} Negative Acknowledgement {message}", AssignedToClient?.CommonName, (object)MacAddress, message);
        }
    }
}
