/*
 * Loads a controller's configuration from the web client and reports its hardware status.
 * InitializeRepository starts most fetches at once, then loads downstreams and their peripherals
 * one downstream at a time. It waits on groups of fetches, each raced against
 * CancellationTokenTask, and turns any fetch that failed or had not finished into an empty list.
 * Readers must be collected before access levels, because only access levels that reference a
 * loaded reader are kept. PublishHardwareStatus sends status requests over consecutive index runs,
 * and ReceiveMessage queues messages that carry this machine's SCP id.
 */
namespace Lanmerel.Keep.Dorvevia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Channels;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using Messages;
    using Newtonsoft.Json;
    using Serilog;

    public partial class StateMachine
    {
        #region properties

        /// <summary>
        ///     Hydrate a keep repository with data from the client.
        /// </summary>
        public async Task InitializeRepository()
        {
            // This request is awaited before any fetch is started, so all later fetches begin only
            // after it returns.
            await this.TimezonesStatusRequest408();

            // These fetches start here and run alongside the downstream and peripheral loop below;
            // their results are read only after the later WhenAny waits.
            var schedulesTask = MessagePump.WebClient.GetSchedulesAsync(this.AssignedToClient);

            // When the client has opted in to Holiday2OptIn, no holiday fetch is made and the
            // result is an already completed empty sequence.
            var holidaysTask = this.AssignedToClient.Holiday2OptIn
                ? Task.FromResult(Enumerable.Empty<HolidayInfo>())
                : MessagePump.WebClient.GetHolidaysAsync(this.AssignedToClient);

            var aclTask = MessagePump.WebClient.GetAccessLevelsAsync(this.AssignedToClient);

            var cardFormatsTask = MessagePump.WebClient.GetCardFormatsForControllerAsync(this.ControllerModel);

            var localAreasTask = MessagePump.WebClient.GetLocalAreasForControllerAsync(this.ControllerModel);

            var triggersTask = MessagePump.WebClient.GetTriggersForControllerAsync(this.ControllerModel);

            var proceduresTask = MessagePump.WebClient.GetProceduresForControllerAsync(this.ControllerModel);

            var elevatorAclTask = MessagePump.WebClient.GetElevatorAccessLevelsAsync(this.AssignedToClient);

            try
            {
                var downstreams = await MessagePump.WebClient.GetDownstreamForControllerAsync(this.controllerModel);
                // Only downstreams of the Dorvevia type are kept; any other downstream kinds are
                // dropped here and get no peripheral fetch.
                this.Downstreams = downstreams.OfType<DorveviaDownstreamInfo>().ToList();
            }
            catch (FailedOutcomeException e)
            {
                // A failed downstream fetch leaves an empty list, so the loop below fetches no
                // peripherals and Readers, Inputs and Outputs stay empty.
                this.Downstreams = new List<DorveviaDownstreamInfo>();
            }

            // The three peripheral lists are replaced on each call and then filled across all
            // downstreams by the loop.
            this.Readers = new List<DorveviaReaderInfo>();
            this.Outputs = new List<DorveviaOutputInfo>();
            this.Inputs = new List<DorveviaInputInfo>();

            foreach (var downstreamInfo in this.Downstreams)
            {
                var peripheralsTask = MessagePump.WebClient.GetPeripheralsForDownstreamAsync(downstreamInfo);
                try
                {
                    // The peripheral fetch is raced against cancellation, so a cancelled token
                    // ends the wait even if the fetch is still running.
                    await Task.WhenAny(peripheralsTask, this.CancellationTokenTask);
                }
                catch (Exception e)
                {
                    /* stifle */
                }

                if (this.Token.IsCancellationRequested)
                {
                    // Returning here leaves Initialized unset and the repository partly filled.
                    return;
                }

                // Only a fetch that finished successfully contributes readers; a faulted,
                // cancelled or still running fetch adds nothing for this downstream.
                var readers = peripheralsTask.IsCompleted && !peripheralsTask.IsFaulted && !peripheralsTask.IsCanceled
                                  ? peripheralsTask.Result.OfType<DorveviaReaderInfo>().ToList()
                                  : new List<DorveviaReaderInfo>();

                if (readers.Any())
                    this.Readers.AddRange(readers.ToList());

                try
                {
                    // The same success check is repeated so inputs and outputs come from the same
                    // result as the readers.
                    var peripherals = peripheralsTask.IsCompleted && !peripheralsTask.IsFaulted
                                          && !peripheralsTask.IsCanceled ? peripheralsTask.Result : new List<PeripheralInfo>();
                    var inputs = peripherals.OfType<DorveviaInputInfo>().ToList();
                    if (inputs.Any())
                    {
                        this.Inputs.AddRange(inputs);
                    }

                    var outputs = peripherals.OfType<DorveviaOutputInfo>().ToList();
                    if (outputs.Any())
                    {
                        this.Outputs.AddRange(outputs);
                    }
                }
                catch (FailedOutcomeException e)
                {
                    /* stifle */
                }
            }

            try
            {
                // This waits for the six fetches in the group, or for cancellation if it comes
                // first; triggers and procedures are waited on separately further down.
                await Task.WhenAny(Task.WhenAll(schedulesTask, holidaysTask, aclTask, cardFormatsTask, localAreasTask, elevatorAclTask), this.CancellationTokenTask);
            }
            catch (Exception

            )
            {
                /* stifle */
            }

            try
            {
                // Awaiting a task already known to have completed successfully returns its result
                // at once.
                this.Schedules = schedulesTask.IsCompleted && !schedulesTask.IsCanceled && !schedulesTask.IsFaulted
                                     ? (await schedulesTask).ToList()
                                     : new List<ScheduleInfo>();
            }
            catch (FailedOutcomeException e)
            {
                this.Schedules = new List<ScheduleInfo>();
            }

            try
            {
                // Holidays are stored sorted by Key.
                this.Holidays = holidaysTask.IsCompleted && !holidaysTask.IsCanceled && !holidaysTask.IsFaulted
                                    ? (await holidaysTask).OrderBy(x => x.Key).ToList()
                                    : new List<HolidayInfo>();
            }
            catch (FailedOutcomeException e)
            {
                this.Holidays = new List<HolidayInfo>();
            }

            // If the access level fetch did not succeed, no access levels are kept.
            var acls = aclTask.IsCompleted && !aclTask.IsCanceled && !aclTask.IsFaulted ? await aclTask : new List<AccessLevelInfo>();

            // An access level is kept only if one of its regular or elevator entries names a
            // ReaderId that matches the Key of a loaded reader. For example, with reader keys 5
            // and 7, a level whose only entry is for reader 9 is dropped, and a level with an
            // elevator entry for reader 7 is kept. If Readers is empty, every level is dropped.
            this.AccessLevels = acls.Where(
                x => (x.AccessLevelEntries.Any() && x.AccessLevelEntries.Any(k => this.Readers.Select(j => j.Key).Contains(k.ReaderId)))
                     || (x.ElevatorAccessLevelEntries.Any() && x.ElevatorAccessLevelEntries.Any(k => this.Readers.Select(j => j.Key).Contains(k.ReaderId)))).ToList();

            this.CardFormats = cardFormatsTask.IsCompleted && !cardFormatsTask.IsCanceled && !cardFormatsTask.IsFaulted
                                   ? (await cardFormatsTask).ToList()
                                   : new List<ControllerCardFormatInfo>();

            try
            {
                // Local areas are read once the awaited group above has finished; a fetch that
                // failed, or was still running when cancellation won, yields an empty list.
                this.LocalAreas = localAreasTask.IsCompleted && !localAreasTask.IsCanceled && !localAreasTask.IsFaulted
                               ? localAreasTask.Result.ToList()
                               : new List<LocalAreaInfo>();
            }
            catch (FailedOutcomeException e) { this.LocalAreas = new List<LocalAreaInfo>(); }


            try
            {
                // This second wait covers triggers and procedures, again ending early on
                // cancellation.
                await Task.WhenAny(Task.WhenAll(triggersTask, proceduresTask), this.CancellationTokenTask);
            }
            catch (Exception)
            {
                /* stifle */
            }
            
            try
            {
                this.Triggers = triggersTask.IsCompleted && !triggersTask.IsCanceled && !triggersTask.IsFaulted
                                    ? triggersTask.Result.ToList()
                                    : new List<HgTriggerInfo>();
            }
            catch (FailedOutcomeException e) { this.Triggers = new List<HgTriggerInfo>(); }

            try
            {
                this.Procedures = proceduresTask.IsCompleted && !proceduresTask.IsCanceled && !proceduresTask.IsFaulted
                                      ? proceduresTask.Result.ToList()
                                      : new List<HgProcedureInfo>();
            }
            catch (FailedOutcomeException e) { this.Procedures = new List<HgProcedureInfo>(); }

            try 
            {
                this.ElevatorAccessLevels = elevatorAclTask.IsCompleted && !elevatorAclTask.IsFaulted && !elevatorAclTask.IsCanceled
                ? (await elevatorAclTask).ToList()
                : new List<ElevatorAccessLevelInfo>();
            }
            catch (FailedOutcomeException e) { this.ElevatorAccessLevels = new List<ElevatorAccessLevelInfo>(); }

            // Cabin access data is fetched only when the controller's destination dispatch
            // settings are of this specific type.
            if (this.controllerModel.DestinationDispatchSettings is KoneDestinationDispatchSettings)
            {
                try
                {
                    var cabins = await MessagePump.WebClient.GetKoneCabinAccessAsync(this.AssignedToClient);

                    foreach (var koneCabinAccessInfo in cabins)
                    {
                        // Dictionary.Add throws on a key that is already present; the bare catch
                        // below then stops the loop, and entries added before that point stay in
                        // the dictionary.
                        this.KoneCabinAccessDictionary.Add(koneCabinAccessInfo.Key, koneCabinAccessInfo.Index);
                    }
                }
                catch {/* stifle */}
            }

            // Initialized is set only when cancellation was not requested, even though the lists
            // above may already hold data.
            if (this.Token.IsCancellationRequested)
            {
                return;
            }

            this.Initialized = true;
        }

        /// <summary>
        /// In this code only InitializeRepository sets this, as its last step.
        /// </summary>
        public bool Initialized { get; set; }

        public bool AcquiredSemaphore { get; set; }

        public bool AcquiredActiveSlot { get; set; }

        public DateTime LastReportedBacklog { get; set; }

        // OTIS SPECIFIC
        public int OtisDefaultFloorIndex { get; set; }

        // TK AND OTIS SPECIFIC
        public int EnableLargeEncodedNumberIndex { get; set; }

        // OTIS AND TK SPECIFIC
        public int OtisCardHolderFlagsIndex { get; set; }

        public int TkCardHolderFlagsIndex { get; set; }

        // TK SPECIFIC
        public int TkCardHolderCarPreferenceIndex { get; set; }

        // KONE SPECIFIC
        public int KoneDefaultFloorFlagsIndex { get; set; }

        public int KoneCardHolderFlagsIndex { get; set; }

        public int KoneCabAccessNumberIndex { get; set; }

        #endregion

        #region reporting

        /// <summary>
        /// Sends status requests for downstreams, readers, inputs and outputs, then an SCP id
        /// request. Each index list is split by DataHelpers.FindConsecutiveList, and one request
        /// goes out per group, using the group's first value and its count.
        /// </summary>
        async Task<bool> PublishHardwareStatus()
        {
            if (this.ControllerModel != null)
            {
                try
                {
                    var downstreams = (await MessagePump.WebClient.GetDownstreamForControllerAsync(this.ControllerModel)).OfType<DorveviaDownstreamInfo>()
                        .ToList();

                    if (downstreams.Count != 0)
                    {
                        // Unlike the peripheral indices below, the SIO numbers are passed in the
                        // order the fetch returned them.
                        var sioLists = DataHelpers.FindConsecutiveList(downstreams.Select(x => x.SioNumber));


                        foreach (var group in sioLists)
                        {
                            // Each request covers a group's first SIO number and its count.
                            await this.SIOStatusRequest404(group.FirstOrDefault(), group.Count);
                        }
                    }
                }
                catch (Exception e)
                {
                    /* stifle */
                }

                // This fetch is not inside a try, so a failure here reaches the caller and skips
                // all remaining reports.
                var peripherals = (await MessagePump.WebClient.GetPeripheralsForControllerAsync(this.ControllerModel)).OfType<DorveviaPeripheralInfo>().ToList();

                var readers = peripherals.OfType<DorveviaReaderInfo>().ToList();
                var inputs = peripherals.OfType<DorveviaInputInfo>().ToList();
                var outputs = peripherals.OfType<DorveviaOutputInfo>().ToList();

                if (readers.Count != 0)
                {
                    var readersList = DataHelpers.FindConsecutiveList(readers.Select(x => x.ControllerIndex).OrderBy(x => x).ToList());
                    foreach (var group in readersList)
                    {
                        await this.ACRStatusReport407(
                            group.FirstOrDefault(),
                            group.Count);
                    }
                }

                if (inputs.Count != 0)
                {
                    // Inputs that have a link with relation "Reader" are left out of this report;
                    // the same filter applies to outputs below.
                    var inputsList = DataHelpers.FindConsecutiveList(inputs.Where(x => x.ObjectLinks.All(j => j.Relation != "Reader")).Select(x => x.ControllerIndex).OrderBy(x => x).ToList());
                    foreach (var group in inputsList)
                    {
                        await this.MonitorPointStatusReport405(
                            group.FirstOrDefault(),
                            group.Count,
                            false);
                    }
                }

                if (outputs.Count != 0)
                {
                    var outputsList = DataHelpers.FindConsecutiveList(outputs.Where(x => x.ObjectLinks.All(j => j.Relation != "Reader")).Select(x => x.ControllerIndex).OrderBy(x => x).ToList());
                    foreach (var group in outputsList)
                    {
                        await this.ControlPointStatusReport406(
                            group.FirstOrDefault(),
                            group.Count);
                    }
                }

                // The SCP id request is sent after all the status reports have been sent.
                await this.SCPIdRequest401();
            }
            // True is returned whenever the method completes, including when ControllerModel is
            // null and nothing was sent.
            return true;
        }

        #endregion

        /// <summary>
        /// Accepts a message only if its ScpId matches this state machine's; a mismatch is logged
        /// and false is returned.
        /// </summary>
        public bool ReceiveMessage(Message message)
        {
            if (message.ScpId != this.ScpId)
            {
                Log.Error(
                    "{instance}/{macAddress} Received a message tagged for SCP {scp} but this statemachine is for scpid:{scp2}",
                    this.AssignedToClient?.CommonName,
                    this.MacAddress,
                    message.ScpId,
                    this.ScpId);

                return false;
            }
            else
            {
                // The result of TryWrite is not checked, so true is returned whether or not the
                // channel accepted the message.
                this.IncomingMessages.Writer.TryWrite(message);
                return true;
            }
        }
    }
}
