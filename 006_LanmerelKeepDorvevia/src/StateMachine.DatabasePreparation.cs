/*
 * Prepares one controller's database. It publishes a start event, then loads the controller's
 * configuration from the web API in stages: ports and downstreams, holidays and schedules,
 * peripherals, access levels, triggers, procedures and cards. Each item is passed to a numbered
 * command method with the database flag set, in a fixed order. The per-controller queue in
 * ControllerDatabaseUpdates, keyed by MacAddress, is cleared at the start. At the end the method
 * waits until the queue's last entry has Command 211, saves the queue, and publishes a finished or
 * failed event.
 */
namespace Lanmerel.Keep.Dorvevia
{
    using Commands;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Newtonsoft.Json;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using WebApi.Wrapper;
    using CommandQueueSegment = System.Collections.Concurrent.ConcurrentQueue<Commands.CommandQueueEntry>;

    public partial class StateMachine
    {
        /// <summary>
        /// Returns true only after every stage has run. It returns false early if the first or
        /// second batch of fetches faults or loses to CancellationTokenTask; in that case no
        /// finished or failed event is published. It also returns false when an exception reaches
        /// the outer catch, which publishes the failed event.
        /// </summary>
        private async Task<bool> PrepareDatabaseForPush()
        {
            EventParams e;

            try
            {
            Log.Information("{instance}/{macAddress} Prepare queue of commands for Controller", this.AssignedToClient?.CommonName, this.MacAddress);

            // Start event. The finished and failed events below use the same shape and differ only
            // in Nickname and Data.
            e = new EventParams();
            e.Instance = this.InFolder;
            e.AppKey = "DorveviaService";
            e.Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-prepareforpush" };
            e.OccuredOn = DateTime.UtcNow;
            // Both timestamps get Unspecified kind. ControllerTimestamp is the current wall-clock
            // time in CurrentTimeZone and ServerTimestamp is UTC, so neither is tagged with a
            // zone.
            e.Data = new
            {
                Message = "Started Preparing Controller Database",
                ControllerName = this.ControllerModel.CommonName,
                ControllerTimestamp = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.CurrentTimeZone), DateTimeKind.Unspecified),
                ServerTimestamp = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
            };
            e.LinkedObjects = new[] { this.controllerModel.AsObjectLink("Controller") };
            MessagePump.Publish(e);

            // The continuation turns a faulted or cancelled lookup into an empty sequence.
            // Awaiting it therefore never throws, and a failed refresh just keeps the current
            // model.
            var resultsTask = MessagePump.WebClient.GetByIdsAsync(new[] { this.ControllerModel.Key }).ContinueWith(t => (t.IsCompleted && !t.IsCanceled && !t.IsFaulted) ? t.Result : Enumerable.Empty<BaseInfo>());

            var results = await resultsTask.ConfigureAwait(false);
            if (results.Any())
            {
                // SingleOrDefault throws if the lookup returns more than one
                // DorveviaControllerInfo, and the outer catch then reports failure. If none is
                // returned, the existing model is kept.
                this.controllerModel = results.OfType<DorveviaControllerInfo>().SingleOrDefault() ?? this.controllerModel;
            }
            
            // Started here but awaited only just before cards are assigned, so it runs alongside
            // every other stage. If it faults, the error surfaces at that await.
            var cardAccessTask = MessagePump.WebClient.GetCardAssignmentsForControllerAsync(this.ControllerModel);
            
            CommandQueueSegment junk;
            // Drops any queue left for this MacAddress, so the completion check near the end sees
            // only entries added by this run.
            StateMachine.ControllerDatabaseUpdates.TryRemove(this.MacAddress, out junk);

            // Timed from here, so the elapsed time in the finished event leaves out the controller
            // refresh above.
            var timer = new Stopwatch();
            timer.Start();

            // Awaited before the four hardware fetches are started.
            await this.SetDemandPollMode214(1, true).ConfigureAwait(false);

            var locationsTask = MessagePump.WebClient.GetLocalAreasForControllerAsync(this.ControllerModel);
            var hardwareConfigurationsTask = MessagePump.WebClient.GetCommunicationPortDefinitionsAsync(this.controllerModel);
            var portStatusesTask = MessagePump.WebClient.GetActivePortsAsync(this.controllerModel);
            var downstreamsTask = MessagePump.WebClient.GetDownstreamForControllerAsync(this.controllerModel);

            // If CancellationTokenTask finishes first, WhenAny returns while these fetches may
            // still be running. The status check below then aborts the preparation.
            var validateHardwaresConfigs = Task.WhenAll(hardwareConfigurationsTask, portStatusesTask, downstreamsTask, locationsTask);

            try
            {
                await Task.WhenAny(validateHardwaresConfigs, this.CancellationTokenTask).ConfigureAwait(false);
            }
            catch (Exception)
            {
                //We'll handle this think below
            }

            if (!validateHardwaresConfigs.IsCompleted || validateHardwaresConfigs.IsFaulted || validateHardwaresConfigs.IsCanceled)
                return false;

            // Local areas are configured before any port or downstream command.
            foreach (var localArea in locationsTask.Result.ToList())
                await this.ConfigureAccessArea1121(localArea, isForDb: true).ConfigureAwait(false);

            var commPorts = hardwareConfigurationsTask.Result.ToList();
            var activePorts = portStatusesTask.Result;

            var downstreams = downstreamsTask.Result.OfType<DorveviaDownstreamInfo>().ToList();
            this.Downstreams = downstreams;

            foreach (var port in activePorts)
            {
                // Active ports are matched to their definitions by DriverNumber. A port with no
                // matching definition gets no MSP108 call.
                var commPort = commPorts.FirstOrDefault(p => p.DriverNumber == port.DriverNumber);

                if (commPort != null)
                {
                    var protocol = GetPortProtocol(downstreams, commPort);
                    // Protocol 1 always uses 9600. Otherwise network or internal ports get 0, and
                    // other ports use their own BaudRate, or 38400 when that is 0. For example, a
                    // serial port with protocol 2 and BaudRate 0 gets 38400.
                    var baudRate = (protocol == 1) ? 9600 : ((commPort.IsNetwork || commPort.IsInternal) ? 0 : (port.BaudRate == 0 ? 38400 : port.BaudRate));

                    await this.MSP108(null, commPort.DriverNumber, commPort.PhysicalNumber, baudRate, protocol, true).ConfigureAwait(false);
                }
            }

            foreach (var downstream in downstreams)
            {
                // The FnNl4Info check below is a runtime type test on each downstream. Only those
                // entries also get WebServicesLogin2250 with their stored credentials.
                dynamic someDownstreams = downstream;

                await this.SIONetworkConfiguration128(downstream, isForDb: true).ConfigureAwait(false);

                if (someDownstreams is FnNl4Info)
                {
                    var fn4Down = (someDownstreams as FnNl4Info);
                    await this.WebServicesLogin2250(0, fn4Down.Username, fn4Down.Password, 2, isForDb: true).ConfigureAwait(false);
                }

                // Each downstream gets SIOPanelsCmd109 with 0 here. It gets it again with 1 only
                // after access levels have been configured.
                await this.SIOPanelsCmd109(downstream, 0, isForDb: true).ConfigureAwait(false);
            }

            await this.ReaderLED122(12, 2, 2, true).ConfigureAwait(false);
            await this.ReaderLED122(2, 2, 2, true).ConfigureAwait(false);

            // Not awaited here; it is joined with the second batch of fetches below.
            var updateCardFormats = this.UpdateCardFormats(null, isForDb: true);

            // Holiday2OptIn chooses which holiday source is fetched. The other becomes an
            // already-completed empty task, so both can sit in the same WhenAll.
            var holidayDefinitionsTask = this.AssignedToClient.Holiday2OptIn ? Task.FromResult<IEnumerable<HolidayInfo>>(Enumerable.Empty<HolidayInfo>()) : MessagePump.WebClient.GetHolidaysAsync(this.AssignedToClient);
            var holidayDayDefinitionsTask = !this.AssignedToClient.Holiday2OptIn ? Task.FromResult<IEnumerable<HolidayDayInfo>>(Enumerable.Empty<HolidayDayInfo>()) : MessagePump.WebClient.GetHolidayDaysAsync(this.AssignedToClient);
            var schedulesTask = MessagePump.WebClient.GetSchedulesAsync(this.AssignedToClient);
            var peripheralsTask = MessagePump.WebClient.GetPeripheralsForControllerAsync(this.controllerModel);

            var cascadeToModulesTask = Task.WhenAll(updateCardFormats, holidayDefinitionsTask, schedulesTask, peripheralsTask, holidayDayDefinitionsTask);

            try
            {
                await Task.WhenAny(cascadeToModulesTask, this.CancellationTokenTask).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            if (!cascadeToModulesTask.IsCompleted || cascadeToModulesTask.IsFaulted || cascadeToModulesTask.IsCanceled)
                return false;

            var holidayDefinitions = holidayDefinitionsTask.Result;
            // OrderBy is deferred, so the ordering is reapplied each time the sequence is
            // enumerated. That happens once for Holidays1104 and once per schedule in
            // TimeZones1103.
            holidayDefinitions = holidayDefinitions.OrderBy(x => x.Key);

            if (!this.AssignedToClient.Holiday2OptIn)
            {
                await this.Holidays1104(holidayDefinitions, true).ConfigureAwait(false);
            }
            else
            {
                foreach (var holidayDay in holidayDayDefinitionsTask.Result)
                {
                    // Holiday days with HolidayExceptionType 0 are not sent.
                    if (holidayDay.HolidayExceptionType != 0)
                        await this.HolidaysV21104(holidayDay, true).ConfigureAwait(false);
                }
            }

            await this.PushInputScannerTables(true).ConfigureAwait(false);

            var schedule = schedulesTask.Result;
            var peripherals = peripheralsTask.Result;

            var peripheralsList = peripherals.ToList();
            var readers = peripheralsList.OfType<DorveviaReaderInfo>().ToList();
            // For each reader, its rex, contact and strike peripherals are looked up at the same
            // time. A failed or faulted lookup leaves that peripheral null, and the reader is
            // still configured. The peripherals that are found are removed from peripheralsList
            // before the aux loops run.
            foreach (var reader in readers)
            {
                var peripheralsOfReader = MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Rex);
                var peripheralOfReader = MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Contact);
                var peripheralOfStrike = MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Strike);

                DorveviaInputInfo rex = null;
                DorveviaInputInfo dc = null;
                DorveviaOutputInfo strike = null;

                try
                {
                    // Failures are swallowed here because each lookup's status is checked on its
                    // own below.
                    await Task.WhenAll(peripheralsOfReader, peripheralOfReader, peripheralOfStrike).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }

                try
                {
                    var data = (peripheralsOfReader.IsCompleted && !peripheralsOfReader.IsFaulted) ? peripheralsOfReader.Result : null;
                    rex = data as DorveviaInputInfo;

                    // Peripherals bound to a reader are removed by Key so the aux input and
                    // output loops below do not configure them a second time.
                    if (rex != null)
                        peripheralsList.RemoveAll(x => x.Key == rex.Key);
                }
                catch (FailedOutcomeException)
                {
                    rex = null;
                }

                try
                {
                    var data = (peripheralOfReader.IsCompleted && !peripheralOfReader.IsFaulted) ? peripheralOfReader.Result : null;
                    dc = data as DorveviaInputInfo;

                    if (dc != null)
                        peripheralsList.RemoveAll(x => x.Key == dc.Key);
                }
                catch (FailedOutcomeException)
                {
                    dc = null;
                }

                try
                {
                    var data = (peripheralOfStrike.IsCompleted && !peripheralOfStrike.IsFaulted) ? peripheralOfStrike.Result : null;
                    strike = data as DorveviaOutputInfo;

                    if (strike != null)
                        peripheralsList.RemoveAll(x => x.Key == strike.Key);
                }
                catch (FailedOutcomeException)
                {
                    strike = null;
                }

                // Order per reader: contact input, then rex input, then strike output, then
                // ACR115, which receives all three, null or not.
                await this.Inputs110(dc, "dc", isForDb: true).ConfigureAwait(false);
                await this.Inputs110(rex, "rex", isForDb: true).ConfigureAwait(false);

                await this.Outputs111(strike, isForDb: true).ConfigureAwait(false);

                await this.ACR115(reader, dc, rex, strike, true, null, true).ConfigureAwait(false);
            }

            // Deferred over peripheralsList, so it holds only the inputs left after the reader
            // loop removed reader-bound ones. The trigger switch enumerates it again with the same
            // contents.
            var inputs = peripheralsList.OfType<DorveviaInputInfo>();
            foreach (var input in inputs)
            {
                await this.Inputs110(input, "aux", isForDb: true).ConfigureAwait(false);
                await this.MonitorPointConfig113(input, isForDb: true).ConfigureAwait(false);
            }

            var outputs = peripheralsList.OfType<DorveviaOutputInfo>();
            foreach (var output in outputs)
            {
                await this.Outputs111(output, isForDb: true).ConfigureAwait(false);
                await this.ControlPointConfig114(output, isForDb: true).ConfigureAwait(false);
            }

            var accessLevelDataTask = MessagePump.WebClient.GetAccessLevelsAsync(this.AssignedToClient);
            var floorsTask = MessagePump.WebClient.GetElevatorAccessLevelsAsync(this.AssignedToClient);

            var secondaryCascadeToModeulesTask = Task.WhenAll(accessLevelDataTask, floorsTask);

            try
            {
                await Task.WhenAny(secondaryCascadeToModeulesTask, this.CancellationTokenTask).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            // Unlike the earlier batches, a failed, cancelled or unfinished fetch does not abort
            // here. It just falls back to an empty list, so no floors or access levels are
            // configured.
            var floors = (floorsTask.IsCompleted && !floorsTask.IsFaulted) ? floorsTask.Result : new List<ElevatorAccessLevelInfo>();
            foreach (var floor in floors)
                await this.ElevatorAccessLevelConfig502(floor, schedule, isForDb: true).ConfigureAwait(false);

            var accessLevels = (accessLevelDataTask.IsCompleted && !accessLevelDataTask.IsFaulted) ? accessLevelDataTask.Result : new List<AccessLevelInfo>();
            foreach (var accessLevel in accessLevels)
                await this.AccessLevels116(accessLevel, readers, schedule, floors, isForDb: true).ConfigureAwait(false);

            var dorveviaDownstreams = downstreams;
            foreach (var downstream in dorveviaDownstreams)
            {
                var someDownstream = downstream;

                // Second SIOPanelsCmd109 pass, with 1, after all access levels are in place.
                await this.SIOPanelsCmd109(someDownstream, 1, isForDb: true).ConfigureAwait(false);
            }

            // Fetched in sequence and awaited directly, so a failure here goes straight to the
            // outer catch.
            var triggers = await MessagePump.WebClient.GetTriggersForControllerAsync(this.ControllerModel).ConfigureAwait(false);

            var procedures = await MessagePump.WebClient.GetProceduresForControllerAsync(this.ControllerModel).ConfigureAwait(false);

            // Keeps the result as a list, so the SingleOrDefault lookup done for each trigger does
            // not enumerate the source again.
            var proceduresV2 = procedures as List<HgProcedureInfo> ?? procedures.ToList();

            var securities2 = triggers as List<HgTriggerInfo> ?? triggers.ToList();
            foreach (var security in securities2)
            {
                var eventSource = security.ObjectLinks.SingleOrDefault(x => x.Relation == "EventSource");
                var scheduleLink = security.ObjectLinks.SingleOrDefault(x => x.Relation == "Schedule");
                var procedureLink = security.ObjectLinks.SingleOrDefault(x => x.Relation == "Procedure");
                var index = -1;

                // Triggers without an EventSource link or a Schedule link are skipped.
                if (eventSource == null || scheduleLink == null)
                    continue;

                // -1 means no procedure with the linked key was found among this controller's
                // procedures.
                var procedureEntry = proceduresV2.SingleOrDefault(x => x.Key == procedureLink.LinkedObjectKey)?.ControllerIndex ?? -1;

                var targetType = security.EventTrigger.SourceType;
                // Resolves the source's index on the controller. Inputs, readers and outputs use
                // ControllerIndex, and downstreams use SioNumber. If such a source is not found,
                // the index stays -1. Because inputs and outputs hold only aux peripherals, a
                // trigger on a reader-bound input also stays -1. Schedules and areas come from
                // this.Schedules and this.LocalAreas and fall back to 0. Any other SourceType
                // stays -1.
                switch (targetType)
                {

                    case "Input":
                        {
                            var input = inputs.SingleOrDefault(x => eventSource.LinkedObjectKey == x.Key);
                            if (input != null)
                                index = input.ControllerIndex;

                            break;
                        }
                    case "Reader":
                        {
                            var reader = readers.SingleOrDefault(x => eventSource.LinkedObjectKey == x.Key);
                            if (reader != null)
                                index = reader.ControllerIndex;

                            break;
                        }
                    case "Output":
                        {
                            var reader = outputs.SingleOrDefault(x => eventSource.LinkedObjectKey == x.Key);
                            if (reader != null)
                                index = reader.ControllerIndex;

                            break;
                        }
                    case "Downstream":
                        {
                            var reader = downstreams.SingleOrDefault(x => eventSource.LinkedObjectKey == x.Key);
                            if (reader != null)
                                index = reader.SioNumber;

                            break;
                        }
                    case "Schedule":
                        {
                            var schedObj = this.Schedules.SingleOrDefault(x => x.Key == eventSource.LinkedObjectKey);
                            index = schedObj?.Index ?? 0;

                            break;
                        }
                    case "Area":
                        {
                            var areaObj = this.LocalAreas.SingleOrDefault(x => x.Key == eventSource.LinkedObjectKey);
                            index = areaObj?.Index ?? 0;

                            break;
                        }
                }


                // Readers whose first transaction is 5 or 6 send ManagerIndex and MangerLevel.
                // Every other trigger sends EventArg and 0. EventTransactions must have at least
                // one element.
                var eventSourceIsReader = (security.EventTrigger.SourceType == "Reader" && (security.EventTrigger.EventTransactions[0] == 5 || security.EventTrigger.EventTransactions[0] == 6));
                // The mask is 2 raised to EventCode. Up to code 30 it fits in an int: 30 gives
                // 1073741824. Code 31 gives 2147483648, which exceeds int.MaxValue, so codes above
                // 30 use TriggerSpecification1117 with a long pair whose second element is 0. The
                // schedule index comes from the fetched schedules, 0 if absent.
                if (security.EventTrigger.EventCode > 30)
                {
                    await this.TriggerSpecification1117(null, true, security.ControllerIndex, procedureEntry, security.EventTrigger.EventSource, index, security.EventTrigger.EventTransactions[0],
                       new[] { (long)Math.Pow(2, security.EventTrigger.EventCode), 0 }, (schedule.SingleOrDefault(x => x.Key == scheduleLink.LinkedObjectKey)?.Index) ?? 0,
                       eventSourceIsReader ? security.ManagerIndex : security.EventTrigger.EventArg, eventSourceIsReader ? security.MangerLevel : 0).ConfigureAwait(false);
                }
                else
                {
                    await this.TriggerSpecification117(null, true, security.ControllerIndex, procedureEntry, security.EventTrigger.EventSource, index, security.EventTrigger.EventTransactions[0],
                        (int)Math.Pow(2, security.EventTrigger.EventCode), ((schedule.SingleOrDefault(x => x.Key == scheduleLink.LinkedObjectKey)?.Index) ?? 0), 
                        eventSourceIsReader ? security.ManagerIndex : security.EventTrigger.EventArg, eventSourceIsReader ? security.MangerLevel : 0).ConfigureAwait(false);
                }

            }


            var proceduresFiltered = proceduresV2.ToList();
            // An exception for one procedure is swallowed, so the remaining procedures are still
            // sent.
            foreach (var procedure in proceduresFiltered)
            {
                try
                {
                    await this
                        .ActionSpecification118(procedure.ControllerIndex, procedure.Actions, false, isForDb: true).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Runs only when the dispatch settings are of the type tested here. Any exception
                // in this block is swallowed, which can leave the cabin dictionary partly filled.
                if (this.controllerModel.DestinationDispatchSettings is KoneDestinationDispatchSettings)
                {
                    IEnumerable<KoneCabinAccessInfo> cabins;
                    cabins = await MessagePump.WebClient.GetKoneCabinAccessAsync(this.AssignedToClient).ConfigureAwait(false);
                    foreach (var cabin in cabins)
                    {
                        // Each cabin's Key to Index mapping is recorded before that cabin is
                        // configured.
                        this.KoneCabinAccessDictionary[cabin.Key] = cabin.Index;

                        await this.ElevatorCabinConfig504(cabin, isForDb: true).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
            }

            await this.UpdateBacnet(null, true);

            // Time zones are sent after the holidays, using the same ordered holiday sequence.
            foreach (var timezone in schedule)
                await this.TimeZones1103(timezone, holidayDefinitions, isForDb: true).ConfigureAwait(false);

            // A fault from the card fetch started at the beginning is raised here and handled by
            // the outer catch.
            var cardAccess = await cardAccessTask.ConfigureAwait(false);
            var cardsToAssign = cardAccess.ToList();
            if (cardsToAssign.Any())
            {
                // An access level is authorized if a reader on this controller grants it. Failing
                // that, it is authorized if any local area (APB zone) links one of these readers, except for
                // access level 1.
                Func<AccessLevelInfo, bool> accessLevelFilter = (accessLevel) =>
                {
                    var result = accessLevel.AccessLevelEntries.Any(entry => readers.Any(x => x.Key == entry.ReaderId));

                    if (!result)
                        result = this.LocalAreas.Any(area => area.ObjectLinks?.Any(link => readers.Any(reader => reader.Key == link.LinkedObjectKey)) == true) && accessLevel.Index != 1;


                    return result;
                };

                // Where is deferred, so the filter runs again for every card. If the access-level
                // fetch fell back to an empty list, no level is authorized. Once any local area
                // links one of these readers, every level other than 1 passes, even with no
                // entries on these readers.
                var authorizedLevels = accessLevels.Where((accessLevelFilter));

                foreach (var cardAssignment in cardsToAssign)
                {
                    await this.AddModCard7304(cardAssignment, authorizedLevels, isForDbPush: true).ConfigureAwait(false);
                }
            }

            // These three commands run last, after all cards, in this order.
            await this.ApbExemption3319(isForDb: true);

            await this.StartAutoSave211(isForDb: true);

            await this.SaveCardDatabase211(isForDb: true);

            // A short pause before polling for the end of the queue.
            await Task.Delay(100).ConfigureAwait(false);

            // Spins until this controller's queue exists and its last entry has Command 211. If
            // the token is cancelled, the loop exits and the queue is still saved.
            while (!this.Token.IsCancellationRequested)
            {
                if (StateMachine.ControllerDatabaseUpdates.TryGetValue(this.MacAddress, out var x))
                {
                    var result = x.Last();
                    if (result.Command == 211)
                        break;
                }
            }

            // Saves whatever the queue holds at this point.
            await this.SaveQueueToDatabase().ConfigureAwait(false);

            timer.Stop();

            Log.Information("{instance}/{macAddress} Finished Preparing Database for controller. Total Elapased time. {elapsedMilliseconds}", this.AssignedToClient?.CommonName, this.MacAddress, timer.ElapsedMilliseconds);

            // Finished event. Unlike the start event, it also carries the elapsed time.
            e = new EventParams();
            e.Instance = this.InFolder;
            e.AppKey = "DorveviaService";
            e.Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-prepareforpushfinished" };
            e.OccuredOn = DateTime.UtcNow;
            e.Data = new
            {
                Message = "Finished Preparing Controller Database",
                ControllerName = this.ControllerModel.CommonName,
                ControllerTimestamp = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.CurrentTimeZone), DateTimeKind.Unspecified),
                ServerTimestamp = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
                ElapsedTimeSpan = timer.Elapsed
            };
            e.LinkedObjects = new[] { this.controllerModel.AsObjectLink("Controller") };
            MessagePump.Publish(e);

            return true;
        }
        catch (Exception ex)
        {
            // Reached by any exception not handled inside a stage. The failed event carries no
            // Message field.
            Log.Error(ex, "{instance}/{macAddress} Unexpected exception in PrepareDatabaseForPush", this.AssignedToClient?.CommonName, this.MacAddress);

            e = new EventParams();
            e.Instance = this.InFolder;
            e.AppKey = "DorveviaService";
            e.Moniker = new MonikerItem {Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-prepareforpushfailed"};
            e.OccuredOn = DateTime.UtcNow;
            e.Data = new
            {
                ControllerName = this.ControllerModel.CommonName,
                ControllerTimestamp = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.CurrentTimeZone), DateTimeKind.Unspecified),
                ServerTimestamp = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
            };
            e.LinkedObjects = new [] { this.controllerModel.AsObjectLink("Controller") } ;
            MessagePump.Publish(e);

            return false;
        }
    }
}
}
