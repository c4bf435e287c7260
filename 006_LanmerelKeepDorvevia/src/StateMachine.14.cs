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
         var proc = Procedures.FirstOrDefault(x => x.Key == procToResume.ProcedureKey);
         if (proc == null)
         {
            // proc is not in db, please resync
            return ResumeDelayedProcedureResult.ErrorNotFound;
         }
         // The stored delay is replaced by the requested one before validation, so validation sees
         // the resumed timing.
         var procCall = proc.BuildProcedureCallInfo();
         procCall.Delay = procToResume.Delay;

         var result = procCall.Validate(Enumerable.ToList(Procedures), Enumerable.ToList(ReadersAndKeypads), Enumerable.ToList(InputsAndAlarms));
         if (!result.IsValid)
         {
            // procCall is not valid, please check again
            return ResumeDelayedProcedureResult.ErrorValidation;
         }
         var completeProcList = new List<HgProcedureInfo>();
         Actions.ExecuteProcedure.GetProcedureAndRelatedItems(completeProcList, proc, Enumerable.ToList(Procedures));
         // The queued command runs the ExecuteProcedure overload at execution time, not this
         // method, and validates again against the state it sees then.
         proc.TwoLevelDeep(Enumerable.ToList(Procedures));

         MethodCommandEntry redoProc = new MethodCommandEntry()
         {
            Execute = () => DataHelpers.ProcessResultsForScp(ExecuteProcedure(procCall), CommunicationQueue.Writer != null),
            EventModel = new ProcedureExecutedEvent() { Procedure = Procedures.FindOneById(procToResume.ProcedureKey).BuildDisplayableEvent(), PublishEvent = completeProcList.Any(y => y.Name.ToLowerInvariant().Contains(CyberTerms.EventMask)) },
            IsForDatabasePreparation = false
         };
         EnqueueCommand(redoProc);
         return ResumeDelayedProcedureResult.Ok;
      }

      /// <summary>
      /// Executes a RBE procedure
      /// </summary>
      public ExecuteProceduralResult ExecuteProcedure(ExecuteProcedure procCall)
      {
         var proc = Procedures.FirstOrDefault(x => x.Key == procCall.ProcedureKey);
         if (proc == null)
         {
            //proc is not in db, please resync
            return ExecuteProceduralResult.ErrorNotFound;
         }
         var result = procCall.Validate(Enumerable.ToList(Procedures), Enumerable.ToList(ReadersAndKeypads), Enumerable.ToList(InputsAndAlarms));
         if (!result.IsValid)
         {
            //procCall is not valid, please check again
            return ExecuteProceduralResult.ErrorValidation;
         }

         // The call is processed here first, and its result is returned regardless of whether the
         // queued command later succeeds.
         var returnValue = Actions.ExecuteProcedure.ProcessExecutedProcedureCall(procCall, Procedures);
         var completeProcList = new List<HgProcedureInfo>();
         Actions.ExecuteProcedure.GetProcedureAndRelatedItems(completeProcList, proc, Procedures);

         MethodCommandEntry executeProc = new MethodCommandEntry()
         {
            Execute = () => DataHelpers.ProcessResultsForScp(ExecuteProcedure(procCall), CommunicationQueue.Writer != null),
            EventModel = new ProcedureExecutedEvent() { Procedure = Procedures.FindOneById(procCall.ProcedureKey).BuildDisplayableEvent(), PublishEvent = completeProcList.Any(y => y.Name.ToLowerInvariant().Contains(CyberTerms.EventMask)) },
            IsForDatabasePreparation = false
         };
         EnqueueCommand(executeProc);
         return returnValue;

      }

      /// <summary>
      /// Activates a time zone in a temporary Grant mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> TemporarilyActivateTimeZone(TemporarilyActivateTimeZone tempActivateTz)
      {
         var schedule = await Schedules.FindOneAsync(x => x.Key == tempActivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {tempActivateTz.ScheduleKey} to temporarily activate in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         UpdatePush5110Command entry;
         // UntilNextTimeZoneChange sends no end time, so the change lasts until the schedule's
         // next transition. Any other duration ends at UTC now plus that span.
         if (tempActivateTz.ActivateFor == TemporaryDuration.UntilNextTimeZoneChange)
         {
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Grant, 1);
         }
         else
         {
            var tempTime = DateTime.UtcNow.Add(tempActivateTz.ActivateFor.ToTimeSpan());
            entry = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.SpecificTime, TemporaryScheduleSelectedOption.PermanentRestore, ScheduleType.StateNormal, TemporaryScheduleActivationMode.Grant, 1, tempTime);

         }

         var result = await EnqueueCommand(entry).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Activates a time zone in a temporary Deny mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> TemporarilyDeactivateTimeZone(TemporarilyDeactivateTimeZone tempDeactivateTz)
      {
         var schedule = await Schedules.FindOneAsync(x => x.Key == tempDeactivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {tempDeactivateTz.ScheduleKey} to temporarily activate in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Deny;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
         UpdatePush5110Command entry;
         // UntilNextTimeZoneChange sends no end time. Any other duration ends at UTC now plus that
         // span.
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
         var schedule = await Schedules.FindOneAsync(x => x.Key == overrideActivateTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose($"Cannot find schedule {overrideActivateTz.ScheduleKey} to override the activation of in the database");
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         // An override is sent as Indefinitely with ScheduleType.Override, so it stays until a
         // release or refresh.
         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.OverrideIndefinitely;
         var upsert = schedule.GenerateSchedulePushCommand(TempDurationForDatabaseUpsert.Indefinitely, TemporaryScheduleSelectedOption.OverrideIndefinitely, ScheduleType.Override, TemporaryScheduleActivationMode.Grant, 1);

         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryTimeZoneResult.Ok : TemporaryTimeZoneResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Activates a time zone in an Override Deny mode.
      /// </summary>
      public async Task<TemporaryTimeZoneResult> OverrideDeactivateTimeZone(OverrideDeactivateTimeZone overrideDectivateTz)
      {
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
         var schedule = await Schedules.FindOneAsync(x => x.Key == releaseTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose("Cannot find schedule {0} to release in the database", releaseTz.ScheduleKey);
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         // Release and refresh send the same command: a permanent-restore Normal schedule that
         // returns control to the real-time evaluation.
         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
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
         var schedule = await Schedules.FindOneAsync(x => x.Key == refreshTz.ScheduleKey).ConfigureAwait(false);
         if (schedule == null)
         {
            logger.Verbose("Cannot find schedule {0} to release in the database", refreshTz.ScheduleKey);
            return TemporaryTimeZoneResult.ErrorNotFound;
         }

         schedule.TemporaryScheduleActivationMode = TemporaryScheduleActivationMode.Grant;
         schedule.TemporaryScheduleSelectedOption = TemporaryScheduleSelectedOption.PermanentRestore;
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
         var area = await LocalAreas.FindOneAsync(x => x.Key == resetAPBForArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", resetAPBForArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

         // Resetting anti-passback on an area with no members is rejected before any command is
         // sent. The result of the enqueue is ignored, so a device timeout still returns Ok.
         if (area.LocalMemberCount == 0)
         {
            return AreaControlActionResult.ErrorAreaHasNoMembers;
         }

         area.LocalAreaState = LocalAreaState.RestoreAPBState;
         var upsert = area.GenerateLocalAreaStateCommand(area.LocalAreaState, new MessageKitHeader(0L, DateTime.UtcNow, true));
         await EnqueueCommand(upsert);

         return AreaControlActionResult.Ok;
      }


      /// <summary>
      /// Sets the area state to Enabled or Disabled. This prevents access into or out of the area. 
      /// </summary>
      /// <param name="enableArea"></param>
      public async Task<AreaControlActionResult> EnableArea(EnableArea enableArea)
      {
         var area = await LocalAreas.FindOneAsync(x => x.Key == enableArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", enableArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }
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
         var area = await LocalAreas.FindOneAsync(x => x.Key == disableArea.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change status in the database", disableArea.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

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
         var area = await LocalAreas.FindOneAsync(x => x.Key == enableMultiOc.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change multi-occupancy settings in the database", enableMultiOc.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }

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
         var area = await LocalAreas.FindOneAsync(x => x.Key == DisableMultiOc.AreaKey).ConfigureAwait(false);
         if (area == null)
         {
            logger.Verbose("Cannot find area {0} to change multi-occupancy settings in the database", DisableMultiOc.AreaKey);
            return AreaControlActionResult.ErrorNotFound;
         }


         // While multi-occupancy is on, only a reset of the anti-passback state clears it, because
         // the flag lives in the anti-passback table. Otherwise the area is simply enabled.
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

         int validCurrentOccupancy = 0;
         if (setAreaOccupancy.OccupancyLimit == 0)
            validCurrentOccupancy = 1001; //< when zero it is converted to 1001 or special case "unmonitored"  
         else
            validCurrentOccupancy = setAreaOccupancy.OccupancyLimit + 1; //< -- add one when enforcing the actual violation occupancy, this is SCP firmware reality.

         // The thread is blocked for one second before the occupancy request is queued.
         Thread.Sleep(1000);

         // The request refreshes Scp.CurrentEncodedCardCount, which the next line reads. The
         // target is written only if the panel's area_count matches the expected encoded limit.
         await EnqueueCommand(area.GetAreaOccupancyMessageResult(TransmissionType.Request)).ConfigureAwait(false);

         CC_CRD_CNT currentOccupancy = Scp.CurrentEncodedCardCount;
         if (currentOccupancy.area_count != validCurrentOccupancy)
         {
            logger.Verbose("The {0} area is not in a valid state (occupancy below limit) to change occupancy from {1} to {2}", area.CommonName, currentOccupancy.area_count, validCurrentOccupancy);
            return AreaControlActionResult.ErrorInvalidState;
         }

         // area_cnt and code are 1 and cnt holds the target occupancy, set on the area at this
         // index on the parent controller.
         CC_CRD_CNT message = new CC_CRD_CNT
         {
            lastModified = 0,
            area_cnt = 1,
            code = 1,
            cnt = setAreaOccupancy.OccupancyTarget,
            index = (short)area.Index,
            nScpID = area.ParentController.ScpId
         };

         var result = await EnqueueCommand(new MethodCommandEntry() { Execute = () => Scp.SetAreaCount(message), EventModel = new LocalAreaOccupancyEvent() { OccupancyCounter = setAreaOccupancy.OccupancyTarget, AreaName = area.CommonName }, IsForDatabasePreparation = false }).ConfigureAwait(false);
         return result ? AreaControlActionResult.Ok : AreaControlActionResult.ErrorTimedOutWaitingForDevice;
      }

      /// <summary>
      /// Places the reader into a temporarily overridden state.
      /// </summary>
      /// <param name="readerToOverrideMode"></param>
      public async Task<TemporaryReaderControlResult> TemporaryReaderMode(TemporaryReaderMode readerToOverrideMode)
      {
         var reader = await ReadersAndKeypads.FindOneAsync(x => x.Key == readerToOverrideMode.ReaderKey).ConfigureAwait(false);
         if (reader == null)
         {
            logger.Verbose("Cannot find reader {0} to change mode in the database", readerToOverrideMode.ReaderKey);
            return TemporaryReaderControlResult.ErrorNotFound;
         }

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
         var reader = await ReadersAndKeypads.FindOneAsync(x => x.Key == cancelTempAcr.ReaderKey).ConfigureAwait(false);
         if (reader == null)
         {
            logger.Verbose("Cannot find reader {0} to change mode in the database", cancelTempAcr.ReaderKey);
            return TemporaryReaderControlResult.ErrorNotFound;
         }

         reader.TemporaryActivationMode = TemporaryActivationMode.None;
         var upsert = reader.GenerateReaderPushCommand(new MessageKitHeader(0L, DateTime.UtcNow, true));
         var result = await EnqueueCommand(upsert).ConfigureAwait(false);
         return result ? TemporaryReaderControlResult.Ok : TemporaryReaderControlResult.ErrorTimedOutWaitingForDevice;
      }


      /// <summary>
      /// Adds or modifies an access card on the SCP, including a PIN, access level, start date and expiration date.
      /// </summary>
      /// <param name="cardItem"></param>
      /// <param name="accessLevels"></param>
      /// <param name="lastUpdatedOn"></param>
      /// <param name="person"></param>
      /// <param name="isModification"></param>
      /// <param name="publishEvent"></param>
      /// <param name="isForDbPush"></param>
      private async Task<bool> AddOrUpdateCard3304(
        CardAccessItem cardItem,
        IEnumerable<AccessLevelInfo> accessLevels,
        DateTime? lastUpdatedOn,
        BaseInfo person,
        bool isModification,
        bool publishEvent,
        bool isForDbPush)
      {
         // Only access levels that the card references and that exist in accessLevels are kept. An
         // unknown key is skipped without any error.
         var accessLevelsForCard = accessLevels.Where(x => cardItem.AccessLevels.Contains(x.Key)).ToList();
         var accessLevelsIndexes = accessLevelsForCard.Select(x => x.Index);
         List<int> accessLevelsIndex;
         if (accessLevelsIndexes is List<int> list)
         {
            accessLevelsIndex = list;
         }
         else
         {
            accessLevelsIndex = accessLevelsIndexes.ToList();
         }

         //Cards cannot contain any access levels if they have expired.
         if (accessLevelsIndex.Count <= 0 || cardItem.CardAssignment.ExpiresOn <= DateTime.UtcNow.AddMinutes(2))
         {
            return await DeleteCard3305(cardItem.CardAssignment.EncodedCardNumber, lastUpdatedOn, null, isForDbPush);
         }
         else
         {
            var card = cardItem.CardAssignment;

            // The PIN is converted to a 16-character array. A null PIN is treated as empty.
            var pin = StringToCharArray(card.PinCode ?? string.Empty, 16);

            var comraDate = new DateTime(1970, 1, 1);
            var startDateInUtc = DateTime.SpecifyKind(card.ActiveOn, DateTimeKind.Utc);

            var startDateInController = TimeZoneInfo.ConvertTime(startDateInUtc, CurrentTimeZone);
            // ActiveOn is treated as UTC, converted to CurrentTimeZone, then stripped of its kind
            // so the subtraction counts local wall-clock seconds. For example, 1970-01-02 00:00
            // local gives 86400.
            var activeDateTime = (int)DateTime.SpecifyKind(startDateInController, DateTimeKind.Unspecified).Subtract(comraDate).TotalSeconds;

            var expirationDateInUtc = DateTime.SpecifyKind(card.ExpiresOn, DateTimeKind.Utc);

            var expirationDateInController = TimeZoneInfo.ConvertTime(expirationDateInUtc, CurrentTimeZone);
            var expiredOnSeconds = (long)DateTime.SpecifyKind(expirationDateInController, DateTimeKind.Unspecified).Subtract(comraDate).TotalSeconds;
            // The controller takes active and expiry times as seconds since 1970 in its own local
            // time zone, not UTC. Expiry is capped at 2085978495 seconds so the value fits the int
            // field; a far-future expiry such as 9999-12-31 is written as the cap rather than
            // overflowing.
            var inactiveDateTime = (int)(expiredOnSeconds > 2085978495L ? 2085978495L : expiredOnSeconds);

            // Only the first of the eight user-level slots is used, and it holds the manager
            // level.
            var managerLevelArray = new short[8];
            managerLevelArray[0] = (short)cardItem.CardAssignment.ManagerLevel;

            // The card struct holds at most 255 access-level slots. Indexes beyond the 255th are
            // dropped without any error, and unused slots stay 0.
            var accessLevelArray = new short[255];
            var i = 0;
            foreach (int index in accessLevelsIndex)
            {
               if (i <= 254)
               {
                  accessLevelArray[i] = (short)index;
               }
               else
               {
                  break;
               }

               ++i;
            }

            // Flag bits: 0x0001 is set only when the card is not disabled, 0x0004 marks
            // anti-passback exempt, 0x0008 extended access, 0x0010 PIN exempt and 0x0020 a
            // modification. A card that is enabled, PIN exempt and being modified gives 0x0001 +
            // 0x0010 + 0x0020 = 0x0031.
            var flagValue = cardItem.CardAssignment.IsDisabled ? 0 : 0x0001;
            flagValue += cardItem.CardAssignment.AntiPassbackExempt ? 0x0004 : 0;
            flagValue += cardItem.CardAssignment.ExtendedAccess ? 0x0008 : 0;
            flagValue += cardItem.CardAssignment.PinExempt ? 0x0010 : 0;
            flagValue += isModification ? 0x0020 : 0;

            // Bit 0x0080 is added only when use counting is on, an original count exists, the
            // original is at least the current count and the current count is exactly 0.
            var useCount = InstanceSettings?.UseCountIsEnabled == true && cardItem.CardAssignment.OriginalUseCount != null && cardItem.CardAssignment.OriginalUseCount.Value >= cardItem.CardAssignment.CurrentUseCount &&
            cardItem.CardAssignment.CurrentUseCount == 0 ? 0x0080 : 0x0000; //SCP Value 128 marks it as MaxUseCountZero
            flagValue += useCount;

            // Use limit: 255 when use counting is off, -1 when the card has no original count, 0
            // once the current count has reached the original, and otherwise the original count.
            // For example, original 5 and current 2 gives 5; original 5 and current 5 gives 0.
            var setUseLimit = InstanceSettings?.UseCountIsEnabled == true
                        ? (cardItem.CardAssignment.OriginalUseCount != null
                        ? (cardItem.CardAssignment.CurrentUseCount >= cardItem.CardAssignment.OriginalUseCount ? 0 : cardItem.CardAssignment.OriginalUseCount.Value)
                        : -1) //if you cannot adjust it; then squash it negative to stop the system from messing further with it
                        : 255; //set it to 255, when feature is disabled, thus we can backout of it

            var cardStruct = new CC_ADBC_I64DTIC32A255FF
            {
               lastModified = 0x00000000,
               scp_number = (short)ScpId,
               flags = (short)flagValue,
               card_number = card.EncodedCardNumber,
               issue_code = -1,
               pin = pin,
               alvl = accessLevelArray,
               apb_loc = 0x0000,
               use_count = (short)setUseLimit,
               act_time = activeDateTime,
               dact_time = inactiveDateTime,
               vac_date = 0x0000,
               vac_days = 0x0000,
               tmp_date = 0x0000,
               tmp_days = 0x0000,
               user_level = managerLevelArray,
               alvl_prec = StateMachine.AlvPrec,
               asset_group = 0x00
            };

            //We will use the large encoded card number index and populate it if the controller model supports it.
            if (ControllerModel.EnableLargeEncodedCardNumber && !string.IsNullOrWhiteSpace(card.HexValue))
            {
               try
               {
                  var ba = DataHelpers.StringToByteArrayFastest(card.HexValue);
                  for (var j = 0; j < ba.Length; j++)
                  {
                     cardStruct.freeform[EnableLargeEncodedNumberIndex, j] = ba[j];
                  }

               }
               catch (Exception)
               {
               }
            }

            // Destination dispatch data is written only for Ep4502 and Lp4502 models, and only
            // when the cardholder's elevator settings belong to this controller. Each vendor block
            // writes its own freeform rows.
            var dds = (ControllerModel as Ep4502Info)?.DestinationDispatchSettings ?? (ControllerModel as Lp4502Info)?.DestinationDispatchSettings;
            if (cardItem.ElevatorUserSettings != null && dds != null)
            {
               if (dds is OtisDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is OtisElevatorUserSettingsInfo otisElevatorUserSettings)
               {
                  /*
                   An Otis destination dispatch uses the following card configuration
                   First floor byte = type
                   second floor byte = floor
                   Next floor byte = flags
                  */

                  ////STYPE
                  cardStruct.freeform[OtisDefaultFloorIndex, 0] = (byte)(otisElevatorUserSettings.DefaultFloorType == OtisFloorDefaultType.None ? 0x00 : 0x01);
                  ////SFLOOR
                  cardStruct.freeform[OtisDefaultFloorIndex, 1] = (byte)(otisElevatorUserSettings.DefaultFloor > 128 ? 0 : otisElevatorUserSettings.DefaultFloor);
                  ////FLAGS
                  var flags = 0x00;
                  // The Egress flag chooses between 0x02 and 0x01, so exactly one of these two
                  // bits is always set. The other flags each add their own bit.
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Egress) == OtisCardholderFlags.Egress ? 0x02 : 0x01;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Handicap) != 0 ? 0x04 : 0x00;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Temporary) != 0 ? 0x08 : 0x00;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Supervisor) != 0 ? 0x10 : 0x00;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Override) != 0 ? 0x20 : 0x00;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.Valet) != 0 ? 0x40 : 0x00;
                  flags += (otisElevatorUserSettings.CardHolderFlags & OtisCardholderFlags.HigherSecurity) != 0 ? 0x80 : 0x00;

                  cardStruct.freeform[OtisCardHolderFlagsIndex, 0] = (byte)flags;
               }
               if (dds is ThyssenKruppDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is ThyssenKruppElevatorUserSettingsInfo thyssenKruppElevatorUserSettings)
               {
                  /*
                   A TK destination dispatch uses the following card configuration
                   First byte = Flags
                   Second byte = Car preference LSB
                   Third byte = Car preference MSB
                  */

                  ////FLAGS
                  var flags = 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Enable) == ThyssenKruppCardholderFlags.Enable ? 0x01 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Handicap) != 0 ? 0x02 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Temporary) != 0 ? 0x04 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Supervisor) != 0 ? 0x08 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Override) != 0 ? 0x10 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.Valet) != 0 ? 0x20 : 0x00;
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.HigherSecurity) != 0 ? 0x40 : 0x00;
                  // Each TK flag maps to its own bit from 0x01 to 0x80, and the Enable bit is set
                  // only when every bit of Enable is present.
                  flags += (thyssenKruppElevatorUserSettings.CardHolderFlags & ThyssenKruppCardholderFlags.NotSet) != 0 ? 0x80 : 0x00;

                  cardStruct.freeform[TkCardHolderFlagsIndex, 0] = (byte)flags;

                  ////CAR PREFERENCE
                  var carPreferenceBytes = DataHelpers.GetThyssenKruppCarPreferenceBytes(thyssenKruppElevatorUserSettings.CarPreference);
                  cardStruct.freeform[TkCardHolderCarPreferenceIndex, 0] = carPreferenceBytes[0];
                  cardStruct.freeform[TkCardHolderCarPreferenceIndex, 1] = carPreferenceBytes[1];
               }
               if (dds is KoneDestinationDispatchSettings && cardItem.ElevatorUserSettings.ControllerKey == ControllerModel.Key && cardItem.ElevatorUserSettings is KoneElevatorUserSettingsInfo koneElevatorUserSettings)
               {
                  /*
                   An Kone destination dispatch uses the following card configuration
                   First floor byte = type
                   second floor byte = floor
                   Next floor byte = flags
                   CAB ACCESS IDX: LSB = Cab Access Id index 0 (HEX), MSB = Cab Access Id index 1 (HEX)
                  */

                  ////STYPE
                  cardStruct.freeform[KoneDefaultFloorFlagsIndex, 0] = (byte)(koneElevatorUserSettings.DefaultFloorType == KoneFloorDefaultType.None ? 0x00 : 0x01);
                  ////SFLOOR
                  cardStruct.freeform[KoneDefaultFloorFlagsIndex, 1] = (byte)(koneElevatorUserSettings.DefaultFloor > 128 ? 0 : koneElevatorUserSettings.DefaultFloor);
                  ////Flags
                  cardStruct.freeform[KoneCardHolderFlagsIndex, 0] = (byte)koneElevatorUserSettings.CardHolderFlags;
                  ////Cab Access Id index

                  if (!string.IsNullOrEmpty(koneElevatorUserSettings.KoneCabinAccessId) && KoneCabinAccessDictionary.TryGetValue(koneElevatorUserSettings.KoneCabinAccessId, out var indexNumber))
                  {
                     var cabinAccessIndexBytes = DataHelpers.GetKoneCabinAccessBytes(indexNumber);
                     cardStruct.freeform[KoneCabAccessNumberIndex, 0] = cabinAccessIndexBytes[0];
                     cardStruct.freeform[KoneCabAccessNumberIndex, 1] = cabinAccessIndexBytes[1];
                  }
               }
            }

            // This enqueue is not awaited for its result, so the method returns true even if the
            // device does not confirm the card.
            await EnqueueCommand(new CommandEntry
            {
               Command = 8304,
               CommandData = cardStruct,
               EventModel = new CardAddedEvent
               {
                  EncodedCardNumber = card.EncodedCardNumber,
                  DisplayedCardNumber = card.DisplayCardNumber,
                  Person = person?.CommonName,
                  PublishEvent = publishEvent
               },
               LastUpdatedOn = lastUpdatedOn,
               IsForDatabasePreparation = isForDbPush

            });

            //Configure use limits
            if (InstanceSettings?.UseCountIsEnabled == true && isModification && cardItem.CardAssignment.OriginalUseCount != null && cardItem.CardAssignment.CurrentUseCount == 0)
               await SetCardholderUseLimit3323(card.EncodedCardNumber, cardItem.CardAssignment.OriginalUseCount.Value);

            return true;
         }

      }

      /// <summary>
      /// Configures the input scanner for SD2080 hardware.
      /// </summary>
      /// <param name="tableNumber"></param>
      /// <param name="inputScanner"></param>
      /// <param name="lastUpdatedOn"></param>
      /// <param name="isForDb"></param>
      private async Task<bool> UpdateInputScannerPriority1101(int tableNumber, InputScannerInfo inputScanner, DateTime? lastUpdatedOn, bool isForDb)
      {
         var newResPriorityTable = new CC_SCP_ICVT
         {
            nScpID = (short)ScpId,
            number = (short)tableNumber,
            pri_5pr = (short)inputScanner.NonSettlingErrorPriority,
            sts_5pr = (short)inputScanner.NonSettlingErrorStatus
         };

         // Copying stops at whichever is shorter, the table or the configured priorities. Extra
         // priorities are dropped, and unfilled table rows keep their defaults.
         for (var i = 0; i < newResPriorityTable.table.Length && i < inputScanner.InputScannerReportingPriorities.Length; i++)
         {
            newResPriorityTable.table[i].priority = (short)inputScanner.InputScannerReportingPriorities[i].Priority;
            newResPriorityTable.table[i].status_code =
               (short)inputScanner.InputScannerReportingPriorities[i].StatusCode;
            newResPriorityTable.table[i].res_code_1 =
               (short)inputScanner.InputScannerReportingPriorities[i].MinResistanceCode; //res_code_1
            newResPriorityTable.table[i].res_code_2 =
               (short)inputScanner.InputScannerReportingPriorities[i].MaxResistanceCode; //res_code_2
         }

         return await EnqueueCommand(new CommandEntry
         {
            Command = 1101,
            CommandData = newResPriorityTable,
            EventModel = new InputScannerEvent { EOLTable = inputScanner.CommonName },
            LinkedItems = new[] { inputScanner.AsObjectLink("InputScanner") },
            LastUpdatedOn = lastUpdatedOn,
            IsForDatabasePreparation = isForDb
         });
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
         // The second output is marked with the invalid-value constant, so only output 1 is
         // configured in single mode.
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

         return await EnqueueCommand(new CommandEntry
         {
            Command = 0x0458,
            CommandData = data,
            EventModel = new DorveviaOutputEvent { OutputName = output.CommonName, PulseWidth = output.PulseWidth },
            LinkedItems = new[] { output.AsObjectLink("Output") },
            LastUpdatedOn = lastUpdatedOn,
            IsForDatabasePreparation = isForDb
         }).ConfigureAwait(false);
      }
   }
}
