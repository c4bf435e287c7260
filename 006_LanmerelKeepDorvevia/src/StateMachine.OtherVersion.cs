/*
 * Turns incoming control requests into commands placed on the state machine's queue through
 * EnqueueCommand. Each method first looks up its target by key in a local collection (Procedures,
 * Schedules, LocalAreas or ReadersAndKeypads) and returns ErrorNotFound if it is absent; the async
 * ones also log at verbose level. Otherwise it updates fields on the loaded entity and builds a
 * push command from them. The async methods await EnqueueCommand and map a false result to
 * ErrorTimedOutWaitingForDevice. The two procedure methods are synchronous: they validate the call
 * against list snapshots, then hand EnqueueCommand a delegate-based entry without awaiting it.
 */
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;
using Dorvevia.ScpdNet.Wrapper;
using Microsoft.AspNet.SignalR.Client;
using MongoDB.Bson;
using Newtonsoft.Json;
using Polly;
using SCPWrap;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lanmerel.Keep.AwsClient;

namespace Lanmerel.Keep.Dorvevia
{
   public partial class StateMachine : IDisposable
   {
      /// <summary>
      /// Executes a RBE procedure
      /// </summary>
      public ResumeDelayedProcedureResult ResumeDelayedProcedure(ResumeDelayedProcedure procToResume)
      {
         // The lookup matches on Key alone and takes the first hit. A null here means the
         // procedure is not in the local collection, so nothing is built or queued.
         var proc = Procedures.FirstOrDefault(x => x.Key == procToResume.ProcedureKey);
         if (proc == null)
         {
            // proc is not in db, please resync
            return ResumeDelayedProcedureResult.ErrorNotFound;
         }
         // The call info is rebuilt from the stored procedure rather than taken from the request.
         // Only the Delay from the request is copied onto it, so every other setting comes from
         // the stored record.
         var procCall = proc.BuildProcedureCallInfo();
         procCall.Delay = procToResume.Delay;

         // Enumerable.ToList copies each collection into a list, so validation runs against a
         // snapshot taken at this moment. An invalid call returns before anything is queued.
         var result = procCall.Validate(Enumerable.ToList(Procedures), Enumerable.ToList(ReadersAndKeypads), Enumerable.ToList(InputsAndAlarms));
         if (!result.IsValid)
         {
            // procCall is not valid, please check again
            return ResumeDelayedProcedureResult.ErrorValidation;
         }
         // GetProcedureAndRelatedItems fills completeProcList, which starts empty, with this
         // procedure and its related items. The list is only read later, to decide whether the
         // event is published.
         var completeProcList = new List<HgProcedureInfo>();
         Actions.ExecuteProcedure.GetProcedureAndRelatedItems(completeProcList, proc, Enumerable.ToList(Procedures));
         proc.TwoLevelDeep(Enumerable.ToList(Procedures));

         // The entry carries an Execute delegate rather than a result, so the procedure runs only
         // when that delegate is invoked. PublishEvent is true when any collected procedure's
         // lowercased name contains CyberTerms.EventMask. The displayed event is built from a
         // second lookup by ProcedureKey.
         MethodCommandEntry redoProc = new MethodCommandEntry()
         {
            Execute = () => DataHelpers.ProcessResultsForScp(ExecuteProcedure(procCall), CommunicationQueue.Writer != null),
            EventModel = new ProcedureExecutedEvent() { Procedure = Procedures.FindOneById(procToResume.ProcedureKey).BuildDisplayableEvent(), PublishEvent = completeProcList.Any(y => y.Name.ToLowerInvariant().Contains(CyberTerms.EventMask)) },
            IsForDatabasePreparation = false
         };
         // The task returned by EnqueueCommand is not awaited, so Ok is returned once the entry is
         // handed over, whatever its outcome.
         EnqueueCommand(redoProc);
         return ResumeDelayedProcedureResult.Ok;
      }

      /// <summary>
      /// Executes a RBE procedure
      /// </summary>
      public ExecuteProceduralResult ExecuteProcedure(ExecuteProcedure procCall)
      {
         // This is the same not-found check as in ResumeDelayedProcedure, but here the request's
         // own procCall is used as is, with no rebuilt call info and no delay copied.
         var proc = Procedures.FirstOrDefault(x => x.Key == procCall.ProcedureKey);
         if (proc == null)
         {
            //proc is not in db, please resync
            return ExecuteProceduralResult.ErrorNotFound;
         }
         // Validation uses list snapshots of procedures, readers and keypads, and inputs and
         // alarms. A failure returns ErrorValidation before any processing or queuing.
         var result = procCall.Validate(Enumerable.ToList(Procedures), Enumerable.ToList(ReadersAndKeypads), Enumerable.ToList(InputsAndAlarms));
         if (!result.IsValid)
         {
            //procCall is not valid, please check again
            return ExecuteProceduralResult.ErrorValidation;
         }

         // The value this method returns is computed here, before the entry is queued, so the
         // caller's result does not depend on when or whether the queued entry runs.
         var returnValue = Actions.ExecuteProcedure.ProcessExecutedProcedureCall(procCall, Procedures);
         var completeProcList = new List<HgProcedureInfo>();
         // Unlike the resume path, this passes the Procedures collection directly rather than a
         // ToList snapshot.
         Actions.ExecuteProcedure.GetProcedureAndRelatedItems(completeProcList, proc, Procedures);

         // This entry is built the same way as in ResumeDelayedProcedure: a deferred Execute
         // delegate, and PublishEvent set when any related procedure's lowercased name contains
         // CyberTerms.EventMask.
         MethodCommandEntry executeProc = new MethodCommandEntry()
         {
            Execute = () => DataHelpers.ProcessResultsForScp(ExecuteProcedure(procCall), CommunicationQueue.Writer != null),
            EventModel = new ProcedureExecutedEvent() { Procedure = Procedures.FindOneById(procCall.ProcedureKey).BuildDisplayableEvent(), PublishEvent = completeProcList.Any(y => y.Name.ToLowerInvariant().Contains(CyberTerms.EventMask)) },
            IsForDatabasePreparation = false
         };
         // EnqueueCommand is not awaited here either, so returnValue is passed back without
         // waiting for the queued entry.
         EnqueueCommand(executeProc);
         return returnValue;

      }

      /// <summary>
      /// Activates a time zone in a temporary Grant mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> TemporarilyActivateTimeZone(TemporarilyActivateTimeZone tempActivateTz)
      {
         // The schedule is fetched asynchronously by Key. A missing schedule is logged and
         // reported as ErrorNotFound without queuing anything.
         var schedule = await Schedules.FindOneAsync(x => x.Key == tempActivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {tempActivateTz.ScheduleKey} to temporarily activate in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         // The Grant mode and PermanentRestore option are written to the loaded entity. The same
         // values are also passed explicitly to GenerateSchedulePushCommand below.
         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         UpdatePush5110Command entry;
         // UntilNextTimeZoneChange builds the command without an end time. Every other duration
         // passes an explicit UTC end time as the final argument.
         if (tempActivateTz.ActivateFor == TemporaryDuration.UntilNextTimeZoneChange)
         {
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Grant, 1);
         }
         else
         {
            // The end time is the current UTC time plus the duration's TimeSpan. For example, if
            // ToTimeSpan gives 30 minutes at 10:00 UTC, the command carries 10:30 UTC.
            var tempTime = DateTime.UtcNow.Add(tempActivateTz.ActivateFor.ToTimeSpan());
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Grant, 1, tempTime);

         }

         // A false result from the awaited enqueue is reported as a device timeout rather than a
         // generic failure.
         var result = await EnqueueCommand(entry).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Activates a time zone in a temporary Deny mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> TemporarilyDeactivateTimeZone(TemporarilyDeactivateTimeZone tempDeactivateTz)
      {
         // This mirrors TemporarilyActivateTimeZone, except that Deny replaces Grant in both the
         // entity fields and the command arguments.
         var schedule = await Schedules.FindOneAsync(x => x.Key == tempDeactivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {tempDeactivateTz.ScheduleKey} to temporarily activate in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Deny;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         UpdatePush5110Command entry;
         // UntilNextTimeZoneChange omits the end time. Other durations add their TimeSpan to the
         // current UTC time, exactly as in the Grant version.
         if (tempDeactivateTz.DeactivateFor == TemporaryDuration.UntilNextTimeZoneChange)
         {
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Deny, 1);
         }
         else
         {
            var tempTime = DateTime.UtcNow.Add(tempDeactivateTz.DeactivateFor.ToTimeSpan());
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Deny, 1, tempTime);
         }

         var result = await EnqueueCommand(entry).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }
      /// <summary>
      /// Activates a time zone in an Override Grant mode. 
      /// </summary>
      public async Task<TemporaryTimeZoneResult> OverrideActivateTimeZone(OverrideActivateTimeZone overrideActivateTz)
      {
         // Override requests take no duration. The command is built with Indefinitely,
         // OverrideIndefinitely and ScheduleType.Override instead of a timed normal-state push.
         var schedule = await Schedules.FindOneAsync(x => x.Key == overrideActivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {overrideActivateTz.ScheduleKey} to override the activation of in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.OverrideIndefinitely;
         // The only difference from OverrideDeactivateTimeZone is the Grant activation mode passed
         // here and set on the entity.
         var upsert = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.Indefinitely, TemporaryScheduleSelectedOption.OverrideIndefinitely, ScheduleType.Override, TemporaryScheduleActivationMode.Grant, 1);

         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Activates a time zone in an Override Deny mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> OverrideDeactivateTimeZone(OverrideDeactivateTimeZone overrideDectivateTz)
      {
         // This is the Deny counterpart of OverrideActivateTimeZone, with the same indefinite
         // override settings.
         var schedule = await Schedules.FindOneAsync(x => x.Key == overrideDectivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose("Cannot find schedule {0} to override the deactivation of in the database", overrideDectivateTz.ScheduleKey);
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Deny;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.OverrideIndefinitely;
         var upsert = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.Indefinitely, TemporaryScheduleSelectedOption.OverrideIndefinitely, ScheduleType.Override, TemporaryScheduleActivationMode.Deny, 1);

         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Forces the controller to 'let go' of the time zone and evaluate it based on real time.
      /// </summary>
      /// <param name="releaseTz"></param>
      public async Task<TemporaryTimeZoneResult> ReleaseTimeZone(ReleaseTimeZone releaseTz)
      {
         // Release builds a ScheduleType.Normal command with Grant, PermanentRestore and
         // Indefinitely. This moves the schedule off the Override type used by the override
         // methods.
         var schedule = await Schedules.FindOneAsync(x => x.Key == releaseTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose("Cannot find schedule {0} to release in the database", releaseTz.ScheduleKey);
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         // These arguments are identical to RefreshTimeZone's, so for the same schedule both
         // methods queue the same command.
         var entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.Indefinitely, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.Normal, TemporaryScheduleActivationMode.Grant, 1);

         var result = await EnqueueCommand(entry).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Forces the controller to 'release, then take' control of the schedule again.
      /// </summary>
      /// <param name="refreshTz"></param>
      public async Task<TemporaryTimeZoneResult> RefreshTimeZone(RefreshTimeZone refreshTz)
      {
         // The body matches ReleaseTimeZone step for step, including the log text, so the queued
         // command does not differ between the two.
         var schedule = await Schedules.FindOneAsync(x => x.Key == refreshTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose("Cannot find schedule {0} to release in the database", refreshTz.ScheduleKey);
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         // The same Normal, Grant, PermanentRestore and Indefinitely combination as in
         // ReleaseTimeZone is used here.
         var entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.Indefinitely, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.Normal, TemporaryScheduleActivationMode.Grant, 1);

         var result = await EnqueueCommand(entry).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Resets APB Status for an area.
      /// </summary>
      /// <param name="resetAPBForArea"></param>
      public async Task<AreaControlActionResult> ResetAntiPassBackForArea(ResetAntiPassBackForArea resetAPBForArea)
      {
         // Every area method looks the area up in LocalAreas by Key and returns ErrorNotFound,
         // after a verbose log, when it is absent.
         var area = await LocalAreas.FindOneAsync(x => x.Key == resetAPBForArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", resetAPBForArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

         // Resetting anti-passback on an area with no members is rejected before any command is
         // sent. A device timeout on the enqueue is reported as an error.
         if (area.LocalMemberCount == 0)
         {
            return AreaControlActionResult.ErrorAreaHasNoMembers;
         }

         // The state is written to the entity first because GenerateLocalAreaStateCommand is
         // passed that same field as its state argument.
         area.LocalAreaState = LocalAreaState.RestoreAPBState;
         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);

         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }


      /// <summary>
      /// Sets the area state to Enabled or Disabled. This prevents access into or out of the area. 
      /// </summary>
      /// <param name="enableArea"></param>
      public async Task<AreaControlActionResult> EnableArea(EnableArea enableArea)
      {
         // Enabling an area has no precondition beyond the area existing. The state is set to
         // Enabled and pushed with a fresh UTC header.
         var area = await LocalAreas.FindOneAsync(x => x.Key == enableArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", enableArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }
         // The state is set on the loaded entity before the command is generated from it, as in
         // the other area methods.
         area.LocalAreaState = LocalAreaState.Enabled;
         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;

      }
      /// <summary>
      /// Sets the area state to Enabled or Disabled. This prevents access into or out of the area. 
      /// </summary>
      /// <param name="disableArea"></param>
      public async Task<AreaControlActionResult> DisableArea(DisableArea disableArea)
      {
         // Disabling follows the same lookup, set and push sequence as EnableArea, with
         // LocalAreaState.Disabled.
         var area = await LocalAreas.FindOneAsync(x => x.Key == disableArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", disableArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

         // Unlike ResetAntiPassBackForArea, there is no member-count check, so an area with no
         // members can still be disabled.
         area.LocalAreaState = LocalAreaState.Disabled;
         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Sets the area state to override the occupant limit (even if more than one Access Level is granted)
      /// </summary>
      /// <param name="enableMultiOc"></param>
      public async Task<AreaControlActionResult> EnableMultiOccupancyForArea(EnableMultiOccupancyForArea enableMultiOc)
      {
         // Enabling multi-occupancy applies no check on the area's current state before pushing
         // MultiOccupancy.
         var area = await LocalAreas.FindOneAsync(x => x.Key == enableMultiOc.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change multi-occupancy settings in the database", enableMultiOc.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

         // MultiOccupancy is pushed through the same area-state command used for Enabled and
         // Disabled.
         area.LocalAreaState = LocalAreaState.MultiOccupancy;

         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Sets the area state to NOT override the occupant limit (despit more than one Access Level is granted)
      /// </summary>
      /// <param name="DisableMultiOc"></param>
      public async Task<AreaControlActionResult> DisableMultiOccupancyForArea(DisableMultiOccupancyForArea DisableMultiOc)
      {
         // The action taken depends on the area's current isMultiOccupancy flag as stored in the
         // local collection.
         var area = await LocalAreas.FindOneAsync(x => x.Key == DisableMultiOc.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change multi-occupancy settings in the database", DisableMultiOc.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }


         // If the flag is not set, the area is simply pushed as Enabled, so calling this on an
         // area without multi-occupancy re-enables it.
         if (area.isMultiOccupancy)
         {
            area.LocalAreaState = LocalAreaState.RestoreAPBState;  //< -- The only way to really turn it off in the panel firmware... is to reset the APB state... since the feature flag is built into the APB table.
         }
         else
         {
            area.LocalAreaState = LocalAreaState.Enabled;
         }

         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Sets the count for the given occupancy total
      /// </summary>
      /// <param name="setAreaOccupancy"></param>
      public async Task<AreaControlActionResult> SetOccupancyForArea(SetOccupancyForArea setAreaOccupancy)
      {
         //verify area; 
         var area = await LocalAreas.FindOneAsync(x => x.Key == setAreaOccupancy.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change multi-occupancy settings in the database", setAreaOccupancy.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

         // The occupancy limit is converted into the count the controller is expected to report. A
         // limit of 0 maps to 1001, and any other limit adds one, so a limit of 50 expects a count
         // of 51.
         int validCurrentOccupancy = 0;
         if (setAreaOccupancy.OccupancyLimit == 0)
            validCurrentOccupancy = 1001; //< when zero it is converted to 1001 or special case "unmonitored"  
         else
            validCurrentOccupancy = setAreaOccupancy.OccupancyLimit + 1; //< -- add one when enforcing the actual violation occupancy, this is SCP firmware reality.

         // Thread.Sleep blocks the current thread for one second inside this async method before
         // the occupancy request is queued.
         Thread.Sleep(1000);

         // The request entry is awaited, but its boolean result is ignored. A timeout does not
         // stop the method, which goes on to read the current count.
         await EnqueueCommand(area.GetAreaOccupancyMessageResult(TransmissionType.Request)).ConfigureAwait(false);

         // The comparison reads whatever Scp.CurrentEncodedCardCount holds after the request has
         // been awaited.
         CC_CRD_CNT currentOccupancy = Scp.CurrentEncodedCardCount;
         // The new count is written only when the reported area_count equals the derived value.
         // For example, with a limit of 50, a reported 51 proceeds and a reported 40 returns
         // ErrorInvalidState.
         if (currentOccupancy.area_count != validCurrentOccupancy)
         {
            logger.Verbose("The {0} area is not in a valid state (occupancy below limit) to change occupancy from {1} to {2}", area.CommonName, currentOccupancy.area_count, validCurrentOccupancy);
            return AreaControlActionResult.ErrorInvalidState;
         }

         // The message targets this area by its Index within the parent controller's ScpId. It
         // carries the requested OccupancyTarget as cnt.
         CC_CRD_CNT message = new CC_CRD_CNT
         {
            lastModified = 0,
            area_cnt = 1,
            code = 1,
            cnt = setAreaOccupancy.OccupancyTarget,
            index = (short)area.Index,
            nScpID = area.ParentController.ScpId
         };

         // The write runs through a delegate that calls Scp.SetAreaCount. The occupancy event
         // records the target count and the area's CommonName.
         var result = await EnqueueCommand(new MethodCommandEntry() { Execute = () => Scp.SetAreaCount(message), EventModel = new LocalAreaOccupancyEvent() { OccupancyCounter = setAreaOccupancy.OccupancyTarget, AreaName = area.CommonName }, IsForDatabasePreparation = false }).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Places the reader into a temporarily overridden state.
      /// </summary>
      /// <param name="readerToOverrideMode"></param>
      public async Task<TemporaryReaderControlResult> TemporaryReaderMode(TemporaryReaderMode readerToOverrideMode)
      {
         // The reader or keypad is looked up by Key. When it is missing, the method logs and
         // returns ErrorNotFound.
         var reader = await ReadersAndKeypads.FindOneAsync(x => x.Key == readerToOverrideMode.ReaderKey).ConfigureAwait(false);
         if (reader == null)
         {
            logger.Verbose("Cannot find reader {0} to change mode in the database", readerToOverrideMode.ReaderKey);
            return TemporaryReaderControlResult.ErrorNotFound;
         }

         // The requested mode and the ForSpecificTime activation are written to the entity.
         // GenerateReaderPushCommand then builds the push from the reader itself.
         reader.ReaderMode = readerToOverrideMode.ReaderMode;
         reader.TemporaryActivationMode = TemporaryActivationMode.ForSpecificTime;
         var upsert = reader.GenerateReaderPushCommand(new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryReaderControlResult.Ok : TemporaryReaderControlResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Removes the override of a reader mode, thus returning it to default behavior.
      /// </summary>
      /// <param name="cancelTempAcr"></param>
      public async Task<TemporaryReaderControlResult> CancelTemporaryReaderMode(CancelTemporaryReaderMode cancelTempAcr)
      {
         // Cancelling uses the same lookup and not-found handling as TemporaryReaderMode.
         var reader = await ReadersAndKeypads.FindOneAsync(x => x.Key == cancelTempAcr.ReaderKey).ConfigureAwait(false);
         if (reader == null)
         {
            logger.Verbose("Cannot find reader {0} to change mode in the database", cancelTempAcr.ReaderKey);
            return TemporaryReaderControlResult.ErrorNotFound;
         }

         // Only the activation mode is reset to None. ReaderMode keeps whatever value was last
         // stored on the entity.
         reader.TemporaryActivationMode = TemporaryActivationMode.None;
         var upsert = reader.GenerateReaderPushCommand(new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryReaderControlResult.Ok : TemporaryReaderControlResult.ErrorTimedOutWaitingForDevice;
      }


      /// <summary>
      /// Configures the pulse width and period for the output
      /// Only used for Ep1501 and Lp1501 controllers
      /// </summary>
      /// <param name="output"></param>
      /// <param name="lastUpdatedOn"></param>
      /// <param name="isForDb"></param>
      private async Task<bool> UpdateOutputForSingleType1108(DorveviaOutputInfo output, DateTime? lastUpdatedOn, bool isForDb)
      {
         // The message fills only the first output slot from this output: its index, type and
         // pulse width. The delay fields come from the pulse-cycle off time in
         // AdditionalOutputSettings. The second slot gets
         // InvalidControllerValueConstants.DefaultInt as its number and zeros elsewhere. ScpId is
         // cast to short for nScpID.
         var data = new CC_OP
         {
            nScpID = (short)ScpId,
            type = (int)OutputType.Single,
            op_number_1 = (short)output.Index,
            op_type_1 = (short)output.OutputType1,
            pulse_width_1 = output.PulseWidth,
            pulse_width_multiplier_1 = output.PulseWidthMultiplier,
            delay = output.AdditionalOutputSettings.PulseCycleOffTime,
            delay_multiplier = output.AdditionalOutputSettings.PulseCycleOffTimeMultiplier,
            op_number_2 = InvalidControllerValueConstants.DefaultInt,
            pulse_width_multiplier_2 = 0,
            pulse_width_2 = 0,
            op_type_2 = 0
         };

         // The command number 1108 is sent with the message, linking the output as "Output".
         // lastUpdatedOn and isForDb are passed through unchanged, and the awaited enqueue result
         // is returned as this method's result.
         return await EnqueueCommand(new CommandEntry
         {
            Command = 1108,
            CommandData = data,
            EventModel = new DorveviaOutputEvent { OutputName = output.CommonName, PulseWidth = output.PulseWidth },
            LinkedItems = new[] { output.AsObjectLink("Output") },
            LastUpdatedOn = lastUpdatedOn,
            IsForDatabasePreparation = isForDb
         }).ConfigureAwait(false);
      }
   }
}
