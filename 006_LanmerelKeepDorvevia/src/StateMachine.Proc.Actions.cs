/*
 * Turns a JSON list of procedure actions into command-118 entries for this controller and queues
 * them, one entry per action, for a given procedure number. ActionSpecification118 first runs
 * EnsureActionTypes over the raw JSON to check that every "$type" tag names a type from the
 * assembly holding Actions.ActionList. Json.NET then builds the typed action objects from those
 * tags. A header-only entry with action_type 0 for the procedure is always queued before any
 * action entry; on delete or an empty list, that entry is the only thing sent. Each action is
 * matched by ActionType and SubActionType, and its target is found by Key in the class's Inputs,
 * Outputs, Readers, Procedures, Schedules or LocalAreas collections. The resulting CC_ACTN is
 * queued through EnqueueCommand, and JSON errors are logged and reported as false.
 */
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        /// <summary>
        /// Returns false only when a JsonException is caught, which covers malformed JSON and a tag
        /// rejected by EnsureActionTypes. On the delete path it returns what EnqueueCommand
        /// returns; otherwise it returns true whatever the individual EnqueueCommand calls
        /// returned. Every queued entry carries Command 118, the caller's lastUpdatedOn and isForDb
        /// values, and hdr.proc_number taken from procNum. Other exceptions are not caught here and
        /// reach the caller, for example from the casts, from short.Parse, or from SingleOrDefault
        /// finding two entries with one key.
        /// </summary>
        public async Task<bool> ActionSpecification118(int procNum, string actions, bool delete,
            DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // The catch handles only JsonException. Both the JsonReaderException that JToken.Parse
            // throws for malformed text and the JsonSerializationException thrown by
            // EnsureActionTypes derive from it, so both end at the log call and a false result.
            try
            {
                // The tag check runs before deserialization because, with
                // TypeNameHandling.Objects, Json.NET builds the type each "$type" tag names.
                // Checking first means a rejected tag stops the call before any action object is
                // created. Null or empty input skips the check and goes straight to the delete
                // path.
                if (!string.IsNullOrEmpty(actions))
                    EnsureActionTypes(actions);

                // TypeNameHandling.Objects reads each object's "$type" tag, so the Actions list
                // holds the concrete subclasses the switch below casts to, such as
                // Actions.MaskMonitorPoint or Actions.Delay. Without it those casts would throw.
                // DeserializeObject gives null for the JSON literal null, which the next check
                // treats like empty input.
                var actionsList = string.IsNullOrEmpty(actions) ? null : JsonConvert.DeserializeObject<Actions.ActionList>(actions,
                    new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Objects,
                        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full
                    });

                // Four conditions lead to the delete-only path: null or empty text, JSON that
                // deserializes to null, a list with no actions, or delete set to true. Only this
                // path passes EnqueueCommand's result back to the caller.
                if (string.IsNullOrEmpty(actions) || actionsList == null || !actionsList.Actions.Any() || delete)
                {
                    //DELETE ACTION ALL THE TIME
                    var actionSpec = new CC_ACTN(0)
                    {
                        hdr = new CC_ACTN_HDR
                        {
                            lastModified = 0,
                            scp_number = (short)ScpId,
                            proc_number = Convert.ToInt16(procNum),
                            action_type = 0
                        }
                    };

                    // The entry has only a header: action_type 0, lastModified 0, the controller
                    // number and the procedure number. Convert.ToInt16 throws OverflowException
                    // when procNum is outside the short range.
                    return await EnqueueCommand(new CommandEntry
                    {
                        Command = 118,
                        CommandData = actionSpec,
                        LastUpdatedOn = lastUpdatedOn,
                        IsForDatabasePreparation = isForDb
                    });
                }

                //Delete this action FIRST. 
                var actionFirstRemove = new CC_ACTN(0)
                {
                    hdr = new CC_ACTN_HDR
                    {
                        lastModified = 0,
                        scp_number = (short)ScpId,
                        proc_number = Convert.ToInt16(procNum),
                        action_type = 0
                    }
                };
                // The same header-only entry is queued and awaited before the loop, so it sits
                // ahead of every action entry. Its result is not checked, so the actions are
                // queued even if this call reports failure.
                await EnqueueCommand(new CommandEntry
                {
                    Command = 118,
                    CommandData = actionFirstRemove,
                    LastUpdatedOn = lastUpdatedOn,
                    IsForDatabasePreparation = isForDb
                });

                // Actions are sent in list order, one EnqueueCommand call each. An action is
                // skipped, with no log entry, when its type is not handled, its sub-type is not
                // matched or its target key is not found; each of these leaves actionSpec null.
                // Every inner payload below that sets scp_number sets it to 0, while the header
                // carries ScpId.
                foreach (var action in actionsList.Actions)
                {
                    // **** Set actionSpec to null so that the else actionSpec != null condition at the time end of for-each loop works fine.

                    CC_ACTN actionSpec = null;

                    // The outer switch selects on the numeric ActionType, and most types have an
                    // inner switch on SubActionType. The cast in each inner case assumes the
                    // "$type" tag and the sub-type agree; when they don't, an InvalidCastException
                    // leaves the method. LedModeAction, TemporaryLedModeAction and Delay have no
                    // inner switch.
                    switch (action.ActionType)
                    {
                        // Both monitor point sub-types find the input in Inputs by InputKey and
                        // send mp_mask with the input's ControllerIndex. They differ only in
                        // set_clear: 1 for MaskMonitorPoint and 0 for Unmask.
                        case (int)Actions.ActionType.MonitorPointAction:
                            switch (action.SubActionType)
                            {
                                // SingleOrDefault returns null when no input has the key and
                                // throws when two inputs share it; the same holds for every lookup
                                // below.
                                case (int)Actions.MonitorPointActionType.MaskMonitorPoint:
                                    Actions.MaskMonitorPoint maskInput = (Actions.MaskMonitorPoint)action;
                                    DorveviaInputInfo inputToMask =
                                        Inputs.SingleOrDefault(x => x.Key == maskInput.InputKey);
                                    // A missing input leaves actionSpec null, so no command is
                                    // produced. In every built spec, the header's action_type
                                    // repeats the value passed to the CC_ACTN constructor.
                                    if (inputToMask != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.MonitorPointAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.MonitorPointAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            mp_mask = new CC_MPMASK
                                            {
                                                scp_number = 0,
                                                mp_number = (short)inputToMask.ControllerIndex,
                                                set_clear = 1
                                            }
                                        };
                                    break;
                                // This case mirrors the mask case with set_clear 0. An input whose
                                // ControllerIndex is 5 gives mp_number 5 and set_clear 0.
                                case (int)Actions.MonitorPointActionType.Unmask:
                                    Actions.UnMaskMonitorPoint unMaskInput = (Actions.UnMaskMonitorPoint)action;
                                    DorveviaInputInfo inputToUnMask =
                                        Inputs.SingleOrDefault(x => x.Key == unMaskInput.InputKey);
                                    if (inputToUnMask != null)
                                        actionSpec =
                                            new CC_ACTN((short)Actions.ActionType.MonitorPointAction)
                                            {
                                                hdr = new CC_ACTN_HDR
                                                {
                                                    action_type = (short)Actions.ActionType.MonitorPointAction,
                                                    scp_number = (short)ScpId,
                                                    proc_number = (short)procNum
                                                },

                                                mp_mask = new CC_MPMASK
                                                {
                                                    scp_number = 0,
                                                    mp_number = (short)inputToUnMask.ControllerIndex,
                                                    set_clear = 0
                                                }
                                            };

                                    break;
                            }

                            // An unmatched SubActionType under a known ActionType leaves the inner
                            // switch with actionSpec still null, so that action is dropped.
                            break;
                        // Each output sub-type finds the output in Outputs by OutputKey and sends
                        // cp_ctl with its ControllerIndex and a command code: 2 for Activate, 1
                        // for Deactivate, 3 for Pulse and 4 for PulseMultiple. Only the two pulse
                        // cases fill timing fields.
                        case (int)Actions.ActionType.ControlPointAction:
                            switch (action.SubActionType)
                            {
                                // Activate sends command 2 with on_time, off_time and repeat all
                                // 0.
                                case (int)Actions.ControlPointActionType.Activate:
                                    Actions.ActivateOutput activateOutput = (Actions.ActivateOutput)action;
                                    DorveviaOutputInfo output = Outputs.SingleOrDefault(x => x.Key == activateOutput.OutputKey);
                                    if (output != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ControlPointAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ControlPointAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            cp_ctl = new CC_CPCTL
                                            {
                                                scp_number = 0,
                                                cp_number = (short)output.ControllerIndex,
                                                command = 2,
                                                on_time = 0,
                                                off_time = 0,
                                                repeat = 0
                                            }
                                        };
                                    break;
                                // Deactivate differs from Activate only in command 1.
                                case (int)Actions.ControlPointActionType.Deactivate:
                                    Actions.DeactivateOutput deActivateOutput = (Actions.DeactivateOutput)action;
                                    DorveviaOutputInfo dOutput = Outputs.SingleOrDefault(x => x.Key == deActivateOutput.OutputKey);
                                    if (dOutput != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ControlPointAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ControlPointAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            cp_ctl = new CC_CPCTL
                                            {
                                                scp_number = 0,
                                                cp_number = (short)dOutput.ControllerIndex,
                                                command = 1,
                                                on_time = 0,
                                                off_time = 0,
                                                repeat = 0
                                            }
                                        };
                                    break;
                                // Pulse casts OnTime to short and copies it into on_time, leaving
                                // off_time and repeat at 0. An OnTime of 20 is sent as on_time 20
                                // with command 3.
                                case (int)Actions.ControlPointActionType.Pulse:
                                    Actions.PulseOutputOnce pulseOutput = (Actions.PulseOutputOnce)action;
                                    DorveviaOutputInfo outputToPulse = Outputs.SingleOrDefault(x => x.Key == pulseOutput.OutputKey);
                                    if (outputToPulse != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ControlPointAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ControlPointAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            cp_ctl = new CC_CPCTL
                                            {
                                                scp_number = 0,
                                                cp_number = (short)outputToPulse.ControllerIndex,
                                                command = 3,
                                                on_time = (short)pulseOutput.OnTime,
                                                off_time = 0,
                                                repeat = 0
                                            }
                                        };
                                    break;
                                // PulseMultiple fills all three timing fields. OnTime 10, OffTime
                                // 5 and Count 3 become on_time 10, off_time 5 and repeat 3 under
                                // command 4.
                                case (int)Actions.ControlPointActionType.PulseMultiple:
                                    Actions.PulseOutputRepeatedly pulseOutputRepeatedly = (Actions.PulseOutputRepeatedly)action;
                                    DorveviaOutputInfo outputToPulseRep = Outputs.SingleOrDefault(x => x.Key == pulseOutputRepeatedly.OutputKey);
                                    if (outputToPulseRep != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ControlPointAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ControlPointAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            cp_ctl = new CC_CPCTL
                                            {
                                                scp_number = 0,
                                                cp_number = (short)outputToPulseRep.ControllerIndex,
                                                command = 4,
                                                on_time = (short)pulseOutputRepeatedly.OnTime,
                                                off_time = (short)pulseOutputRepeatedly.OffTime,
                                                repeat = (short)pulseOutputRepeatedly.Count
                                            }
                                        };

                                    break;
                            }

                            break;
                        // Both reader-mode sub-types find the reader in Readers by ReaderKey and
                        // send an acr_mode payload against its ControllerIndex.
                        case (int)Actions.ActionType.AcrAction:
                            switch (action.SubActionType)
                            {
                                // ChangeAcrMode casts the requested Mode to short and sends it as
                                // acr_mode.
                                case (int)Actions.AcrActionType.ChangeAcrMode:
                                    Actions.ChangeACRMode changeAcrMode = (Actions.ChangeACRMode)action;
                                    DorveviaReaderInfo readerToChangeMode =
                                        Readers.SingleOrDefault(x => x.Key == changeAcrMode.ReaderKey);
                                    if (readerToChangeMode != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AcrAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AcrAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            acr_mode = new CC_ACRMODE
                                            {
                                                scp_number = 0,
                                                acr_number = (short)readerToChangeMode.ControllerIndex,
                                                acr_mode = (short)changeAcrMode.Mode,
                                            }
                                        };
                                    break;
                                // ChangeLockMode builds its command in steps rather than in one
                                // initializer: the header, then an acr_mode payload, then the
                                // extended feature block. short.Parse throws for LockMode text
                                // that is not a whole number in the short range, and this method
                                // does not catch that exception.
                                case (int)Actions.AcrActionType.ChangeLockMode:
                                    Actions.ChangeExtendedFeatures changeSchlageMode = (Actions.ChangeExtendedFeatures)action;
                                    DorveviaReaderInfo schlageReader = Readers.SingleOrDefault(x => x.Key == changeSchlageMode.ReaderKey);
                                    if (schlageReader != null)
                                    {
                                        // Only the header is set here; acr_mode is attached at the
                                        // end, once the payload is complete.
                                        CC_ACTN acrModeDispatchCompleteCommand = new CC_ACTN((short)Actions.ActionType.AcrAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AcrAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                        };

                                        // For this sub-type acr_mode is fixed at 31, and the lock
                                        // mode travels in nExtFeatureType. A LockMode of "4" gives
                                        // nExtFeatureType 4.
                                        CC_ACRMODE acrMode = new CC_ACRMODE
                                        {
                                            scp_number = 0,
                                            acr_number = (short)schlageReader.ControllerIndex,
                                            acr_mode = 31,
                                            nExtFeatureType = short.Parse(changeSchlageMode.LockMode),
                                        };

                                        // The overrides are written into eoption1 before eoption1
                                        // is written into acrMode, and acrMode is written before
                                        // it goes into the command. Each outer assignment
                                        // therefore takes an inner value that is already filled.
                                        // If any of these types is a value type, reordering these
                                        // steps would send default fields.
                                        EXT_FEATURE_INFO eoption1 = new EXT_FEATURE_INFO();
                                        // Both sio fields are -1 and the other three fields are 0,
                                        // the same values for every lock mode change.
                                        IPBoverrides eoption2 = new IPBoverrides
                                        {
                                            iIPB_sio = -1,
                                            iIPB_number = 0,
                                            iIPB_long_press = 0,
                                            iIPB_out_sio = -1,
                                            iIPB_out_num = 0
                                        };

                                        eoption1.sIPBoverrides = eoption2;

                                        acrMode.uExtFeatureInfo = eoption1;

                                        acrModeDispatchCompleteCommand.acr_mode = acrMode;

                                        // actionSpec is set only inside the reader check, so an
                                        // unknown ReaderKey skips this action like the others.
                                        actionSpec = acrModeDispatchCompleteCommand;
                                    }

                                    break;
                            }

                            break;
                        // Both forced-open sub-types find the reader by ReaderKey and send fo_mask
                        // against its ControllerIndex.
                        case (int)Actions.ActionType.ForceholdAction:
                            switch (action.SubActionType)
                            {
                                // MaskForcedOpen sends set_clear 1.
                                case (int)Actions.ForceHoldActionType.MaskForcedOpen:
                                    Actions.MaskForcedOpen maskFo = (Actions.MaskForcedOpen)action;
                                    DorveviaReaderInfo readerToMaskFo =
                                        Readers.SingleOrDefault(x => x.Key == maskFo.ReaderKey);
                                    if (readerToMaskFo != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ForceholdAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ForceholdAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            fo_mask = new CC_FOMASK
                                            {
                                                scp_number = 0,
                                                acr_number = (short)readerToMaskFo.ControllerIndex,
                                                set_clear = 1
                                            }
                                        };
                                    break;
                                // UnMaskForcedOpen sends set_clear 0 and is otherwise the same as
                                // the mask case.
                                case (int)Actions.ForceHoldActionType.UnMaskForcedOpen:
                                    Actions.UnMaskForcedOpen unMaskFo = (Actions.UnMaskForcedOpen)action;
                                    DorveviaReaderInfo readerToUnMaskFo =
                                        Readers.SingleOrDefault(x => x.Key == unMaskFo.ReaderKey);
                                    if (readerToUnMaskFo != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ForceholdAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ForceholdAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            fo_mask = new CC_FOMASK
                                            {
                                                scp_number = 0,
                                                acr_number = (short)readerToUnMaskFo.ControllerIndex,
                                                set_clear = 0
                                            }
                                        };
                                    break;
                            }

                            break;
                        // Held-open masking follows the forced-open pattern with ho_mask:
                        // set_clear 1 for MaskHeldOpen and 0 for UnMaskHeldOpen, both against the
                        // reader's ControllerIndex.
                        case (int)Actions.ActionType.HeldoffAction:
                            switch (action.SubActionType)
                            {
                                case (int)Actions.HeldOpenActionType.MaskHeldOpen:
                                    Actions.MaskHeldOpen maskHo = (Actions.MaskHeldOpen)action;
                                    DorveviaReaderInfo readerToMaskHo =
                                        Readers.SingleOrDefault(x => x.Key == maskHo.ReaderKey);
                                    if (readerToMaskHo != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.HeldoffAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.HeldoffAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            ho_mask = new CC_HOMASK
                                            {
                                                scp_number = 0,
                                                acr_number = (short)readerToMaskHo.ControllerIndex,
                                                set_clear = 1
                                            }
                                        };
                                    break;
                                case (int)Actions.HeldOpenActionType.UnMaskHeldOpen:
                                    Actions.UnMaskHeldOpen unMaskHo = (Actions.UnMaskHeldOpen)action;
                                    DorveviaReaderInfo readerToUnMaskHo =
                                        Readers.SingleOrDefault(x => x.Key == unMaskHo.ReaderKey);
                                    if (readerToUnMaskHo != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.HeldoffAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.HeldoffAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            ho_mask = new CC_HOMASK
                                            {
                                                scp_number = 0,
                                                acr_number = (short)readerToUnMaskHo.ControllerIndex,
                                                set_clear = 0
                                            }
                                        };
                                    break;
                            }

                            break;
                        // Both unlock sub-types send an unlock payload for the reader's
                        // ControllerIndex; only sub-type Pulse also fills floor_number.
                        case (int)Actions.ActionType.ReaderAction:
                            switch (action.SubActionType)
                            {
                                // PulseReader leaves floor_number at its default.
                                case (int)Actions.ReaderActionType.PulseReader:
                                    Actions.MomentarilyUnlockReader pulseReader = (Actions.MomentarilyUnlockReader)action;
                                    DorveviaReaderInfo reader = Readers.SingleOrDefault(x => x.Key == pulseReader.ReaderKey);
                                    if (reader != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ReaderAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ReaderAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            unlock = new CC_UNLOCK
                                            {
                                                scp_number = 0, //is server by TZ handler
                                                acr_number = (short)reader.ControllerIndex,
                                            }
                                        };
                                    break;

                                // Pulse casts to Actions.MomentarilyUnlockElevatorReader and sends
                                // its FloorNumber, so floor 3 becomes floor_number 3 for the
                                // reader found by ReaderKey.
                                case (int)Actions.ReaderActionType.Pulse:
                                    Actions.MomentarilyUnlockElevatorReader pulseElevator = (Actions.MomentarilyUnlockElevatorReader)action;
                                    DorveviaReaderInfo elevator = Readers.SingleOrDefault(x => x.Key == pulseElevator.ReaderKey);
                                    if (elevator != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ReaderAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ReaderAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            unlock = new CC_UNLOCK
                                            {
                                                scp_number = 0, //is server by TZ handler
                                                acr_number = (short)elevator.ControllerIndex,
                                                floor_number = (short)pulseElevator.FloorNumber
                                            }
                                        };
                                    break;
                            }

                            break;
                        // The target procedure is found in Procedures by ProcedureKey, and its
                        // ControllerIndex is sent with command 1 for AbortProcedure, 3 for
                        // ResumeDelayedProcedure and 2 for ExecuteProcedure. hdr.proc_number holds
                        // the procedure being built; proc.proc_number holds the procedure being
                        // acted on.
                        case (int)Actions.ActionType.ProcedureAction:
                            switch (action.SubActionType)
                            {
                                case (int)Actions.ProcedureActionType.AbortProcedure:
                                    Actions.AbortDelayedProcedure procToAbort = (Actions.AbortDelayedProcedure)action;
                                    // procedure is declared in this case, but a switch block
                                    // shares one scope, so the two cases below reuse it. Each case
                                    // assigns it before reading it.
                                    HgProcedureInfo procedure =
                                        Procedures.SingleOrDefault(x => x.Key == procToAbort.ProcedureKey);
                                    if (procedure != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ProcedureAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ProcedureAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            proc = new CC_PROCEDURE
                                            {
                                                scp_number = 0,
                                                proc_number = (short)procedure.ControllerIndex,
                                                command = 1
                                            }
                                        };
                                    break;
                                case (int)Actions.ProcedureActionType.ResumeDelayedProcedure:
                                    Actions.ResumeDelayedProcedure procToResume = (Actions.ResumeDelayedProcedure)action;
                                    // This case reuses the procedure variable declared in the
                                    // AbortProcedure case and overwrites it before the null check.
                                    procedure = Procedures.SingleOrDefault(x => x.Key == procToResume.ProcedureKey);
                                    if (procedure != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ProcedureAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ProcedureAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            proc = new CC_PROCEDURE
                                            {
                                                scp_number = 0,
                                                proc_number = (short)procedure.ControllerIndex,
                                                command = 3
                                            }
                                        };
                                    break;
                                case (int)Actions.ProcedureActionType.ExecuteProcedure:
                                    Actions.ExecuteProcedure procCall = (Actions.ExecuteProcedure)action;
                                    procedure = Procedures.SingleOrDefault(x => x.Key == procCall.ProcedureKey);
                                    if (procedure != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ProcedureAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ProcedureAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            proc = new CC_PROCEDURE
                                            {
                                                scp_number = 0,
                                                proc_number = (short)procedure.ControllerIndex,
                                                command = 2
                                            }
                                        };
                                    break;
                            }

                            break;
                        // Every schedule sub-type finds the schedule in Schedules by ScheduleKey
                        // and sends tz_ctl with the schedule's Index, not a ControllerIndex. The
                        // command codes are 1 for TempActiveTimezone, 2 for TempInactiveTimezone,
                        // 4 for OverTempInactiveTimezone, 3 for OverTempActiveTimezone, 5 for
                        // ReleaseTimezone and 6 for RefreshTimezoneStates.
                        case (int)Actions.ActionType.ScheduleAction:
                            switch (action.SubActionType)
                            {
                                // TempActiveTimezone is read as an
                                // Actions.TemporarilyDeactivateTimeZone and sends command 1 for
                                // the matched schedule's Index.
                                case (int)Actions.ScheduleActionType.TempActiveTimezone:
                                    Actions.TemporarilyDeactivateTimeZone tempDeactivateTz =
                                          (Actions.TemporarilyDeactivateTimeZone)action;
                                    ScheduleInfo timeZoneToDeactivate =
                                        Schedules.SingleOrDefault(x => x.Key == tempDeactivateTz.ScheduleKey);
                                    if (timeZoneToDeactivate != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 1,
                                                tz_number = (short)timeZoneToDeactivate.Index
                                            }
                                        };
                                    break;
                                // TempInactiveTimezone is read as an
                                // Actions.TemporarilyActivateTimeZone and sends command 2.
                                case (int)Actions.ScheduleActionType.TempInactiveTimezone:
                                    Actions.TemporarilyActivateTimeZone tempActivateTz =
                                            (Actions.TemporarilyActivateTimeZone)action;
                                    ScheduleInfo timeZoneToActivate =
                                        Schedules.SingleOrDefault(x => x.Key == tempActivateTz.ScheduleKey);
                                    if (timeZoneToActivate != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 2,
                                                tz_number = (short)timeZoneToActivate.Index
                                            }
                                        };
                                    break;
                                // OverTempInactiveTimezone is read as an
                                // Actions.OverrideActivateTimeZone and sends command 4.
                                case (int)Actions.ScheduleActionType.OverTempInactiveTimezone:
                                    Actions.OverrideActivateTimeZone overrideActivateTz =
                                           (Actions.OverrideActivateTimeZone)action;
                                    ScheduleInfo timeZoneToOverActivate =
                                        Schedules.SingleOrDefault(x => x.Key == overrideActivateTz.ScheduleKey);
                                    if (timeZoneToOverActivate != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 4,
                                                tz_number = (short)timeZoneToOverActivate.Index
                                            }
                                        };
                                    break;
                                // OverTempActiveTimezone is read as an
                                // Actions.OverrideDeactivateTimeZone and sends command 3.
                                case (int)Actions.ScheduleActionType.OverTempActiveTimezone:
                                    Actions.OverrideDeactivateTimeZone overrideDectivateTz =
                                           (Actions.OverrideDeactivateTimeZone)action;
                                    ScheduleInfo timeZoneToOverDectivate =
                                        Schedules.SingleOrDefault(x => x.Key == overrideDectivateTz.ScheduleKey);
                                    if (timeZoneToOverDectivate != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 3,
                                                tz_number = (short)timeZoneToOverDectivate.Index
                                            }
                                        };
                                    break;
                                // ReleaseTimezone sends command 5. A schedule with Index 8 gives
                                // tz_number 8.
                                case (int)Actions.ScheduleActionType.ReleaseTimezone:
                                    Actions.ReleaseTimeZone releaseTz = (Actions.ReleaseTimeZone)action;
                                    ScheduleInfo timeZoneToRelease =
                                        Schedules.SingleOrDefault(x => x.Key == releaseTz.ScheduleKey);
                                    if (timeZoneToRelease != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 5,
                                                tz_number = (short)timeZoneToRelease.Index
                                            }
                                        };
                                    break;
                                // RefreshTimezoneStates sends command 6 and still needs
                                // ScheduleKey to match a schedule.
                                case (int)Actions.ScheduleActionType.RefreshTimezoneStates:
                                    Actions.RefreshTimeZone refreshTz = (Actions.RefreshTimeZone)action;
                                    ScheduleInfo timeZoneToRefresh =
                                        Schedules.SingleOrDefault(x => x.Key == refreshTz.ScheduleKey);
                                    if (timeZoneToRefresh != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.ScheduleAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.ScheduleAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            tz_ctl = new CC_TZCOMMAND
                                            {
                                                scp_number = 0,
                                                command = 6,
                                                tz_number = (short)timeZoneToRefresh.Index
                                            }
                                        };
                                    break;
                            }
                            break;
                        // LED mode has no sub-type switch, so any action with this ActionType is
                        // cast to Actions.ChangeLedMode. Its Mode string goes through short.Parse:
                        // "2" becomes led_mode 2, and non-numeric text throws out of the method.
                        case (int)Actions.ActionType.LedModeAction:
                            Actions.ChangeLedMode changeLedMode = (Actions.ChangeLedMode)action;
                            DorveviaReaderInfo readerToChangeLed =
                                Readers.SingleOrDefault(x => x.Key == changeLedMode.ReaderKey);
                            if (readerToChangeLed != null)
                                actionSpec = new CC_ACTN((short)Actions.ActionType.LedModeAction)
                                {
                                    hdr = new CC_ACTN_HDR
                                    {
                                        action_type = (short)Actions.ActionType.LedModeAction,
                                        scp_number = (short)ScpId,
                                        proc_number = (short)procNum
                                    },
                                    led_mode = new CC_ACRLEDMODE
                                    {
                                        scp_number = 0,
                                        acr_number = (short)readerToChangeLed.ControllerIndex,
                                        led_mode = short.Parse(changeLedMode.Mode)
                                    }
                                };
                            break;
                        // Both anti-passback sub-types send apb_free with cardholder_id -1 and
                        // differ only in apb_area.
                        case (int)Actions.ActionType.GeneralOperationAction:
                            switch (action.SubActionType)
                            {
                                // ClearGlobalAPB needs no lookup and so is always queued, with
                                // apb_area 0.
                                case (int)Actions.GeneralOperationActionType.ClearGlobalAPB:
                                    actionSpec = new CC_ACTN((short)Actions.ActionType.GeneralOperationAction)
                                    {
                                        hdr = new CC_ACTN_HDR
                                        {
                                            action_type = (short)Actions.ActionType.GeneralOperationAction,
                                            scp_number = (short)ScpId,
                                            proc_number = (short)procNum
                                        },
                                        apb_free = new CC_APBFREEPASS
                                        {
                                            scp_number = 0,
                                            apb_area = 0,
                                            cardholder_id = -1
                                        }
                                    };
                                    break;
                                // ResetAPBArea sends the Index of the area found in LocalAreas as
                                // apb_area; an area with Index 7 gives apb_area 7. An unknown
                                // AreaKey drops the action.
                                case (int)Actions.GeneralOperationActionType.ResetAPBArea:
                                    Actions.ResetAntiPassBackForArea resetAPBForArea =
                                          (Actions.ResetAntiPassBackForArea)action;
                                    LocalAreaInfo area =
                                        LocalAreas.SingleOrDefault(x => x.Key == resetAPBForArea.AreaKey);
                                    if (area != null)
                                        actionSpec =
                                            new CC_ACTN((short)Actions.ActionType.GeneralOperationAction)
                                            {
                                                hdr = new CC_ACTN_HDR
                                                {
                                                    action_type = (short)Actions.ActionType.GeneralOperationAction,
                                                    scp_number = (short)ScpId,
                                                    proc_number = (short)procNum
                                                },
                                                apb_free = new CC_APBFREEPASS
                                                {
                                                    scp_number = 0,
                                                    apb_area = (short)area.Index,
                                                    cardholder_id = -1
                                                }
                                            };
                                    break;
                            }

                            break;
                        // Area sub-types send area_set with the Index of the area found in
                        // LocalAreas: command 2 for Enable, 1 for Disable, 7 for SetMOcForArea, 6
                        // for ResetMOcForArea and 3 for SetAreaOcc. occ_set is 0 except for
                        // SetAreaOcc.
                        case (int)Actions.ActionType.AreaAction:
                            switch (action.SubActionType)
                            {
                                // Enable sends command 2 with occ_set 0.
                                case (int)Actions.AreaActionType.Enable:
                                    Actions.EnableArea enableArea = (Actions.EnableArea)action;
                                    LocalAreaInfo areaToEnable = LocalAreas.SingleOrDefault(x => x.Key == enableArea.AreaKey);
                                    if (areaToEnable != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AreaAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AreaAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            area_set = new CC_AREASET
                                            {
                                                scp_number = 0,
                                                area_number = (short)areaToEnable.Index,
                                                command = 2,
                                                occ_set = 0
                                            }
                                        };
                                    break;
                                // Disable sends command 1 with occ_set 0.
                                case (int)Actions.AreaActionType.Disable:
                                    Actions.DisableArea disableArea = (Actions.DisableArea)action;
                                    LocalAreaInfo areaToDisable =
                                        LocalAreas.SingleOrDefault(x => x.Key == disableArea.AreaKey);
                                    if (areaToDisable != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AreaAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AreaAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            area_set = new CC_AREASET
                                            {
                                                scp_number = 0,
                                                area_number = (short)areaToDisable.Index,
                                                command = 1,
                                                occ_set = 0
                                            }
                                        };
                                    break;
                                // SetMOcForArea sends command 7, and ResetMOcForArea below sends
                                // command 6, both with occ_set 0.
                                case (int)Actions.AreaActionType.SetMOcForArea:
                                    Actions.EnableMultiOccupancyForArea enableMultiOc =
                                            (Actions.EnableMultiOccupancyForArea)action;
                                    LocalAreaInfo areaToEnableMOc =
                                        LocalAreas.SingleOrDefault(x => x.Key == enableMultiOc.AreaKey);
                                    if (areaToEnableMOc != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AreaAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AreaAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            area_set = new CC_AREASET
                                            {
                                                scp_number = 0,
                                                area_number = (short)areaToEnableMOc.Index,
                                                command = 7,
                                                occ_set = 0
                                            }
                                        };
                                    break;
                                case (int)Actions.AreaActionType.ResetMOcForArea:
                                    Actions.DisableMultiOccupancyForArea disableMultiOc =
                                            (Actions.DisableMultiOccupancyForArea)action;
                                    LocalAreaInfo areaToDisableMOc =
                                        LocalAreas.SingleOrDefault(x => x.Key == disableMultiOc.AreaKey);
                                    if (areaToDisableMOc != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AreaAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AreaAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            area_set = new CC_AREASET
                                            {
                                                scp_number = 0,
                                                area_number = (short)areaToDisableMOc.Index,
                                                command = 6,
                                                occ_set = 0
                                            }
                                        };
                                    break;
                                // SetAreaOcc copies Occupancy into occ_set. Setting 12 on an area
                                // with Index 2 sends area_number 2, command 3 and occ_set 12.
                                case (int)Actions.AreaActionType.SetAreaOcc:
                                    Actions.SetOccupancyForArea setAreaOccupancy =
                                          (Actions.SetOccupancyForArea)action;
                                    LocalAreaInfo areaToModify =
                                        LocalAreas.SingleOrDefault(x => x.Key == setAreaOccupancy.AreaKey);
                                    if (areaToModify != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.AreaAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.AreaAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },

                                            area_set = new CC_AREASET
                                            {
                                                scp_number = 0,
                                                area_number = (short)areaToModify.Index,
                                                command = 3,
                                                occ_set = setAreaOccupancy.Occupancy
                                            }
                                        };
                                    break;
                            }

                            break;
                        // This action type and the four after it build no command, so actions of
                        // these types are not sent.
                        case (int)Actions.ActionType.AlarmAction:

                            break;
                        case (int)Actions.ActionType.MisCTRLAction:

                            break;
                        case (int)Actions.ActionType.VideoAction:
                            break;
                        case (int)Actions.ActionType.DisplayPropmtAndInput:
                            break;
                        case (int)Actions.ActionType.AnotherAdvancedAction:
                            break;
                        // Like LedModeAction, this type has no sub-type switch. Each colour is
                        // picked from the first letter of its string, compared case-sensitively:
                        // "R" gives 1, "G" gives 2, "A" gives 3 and anything else 0. OnColour
                        // "Green" and OffColour "Red" give color_on 2 and color_off 1, while
                        // "green" gives 0. A null colour string throws. Ticks, beeps and repeat
                        // are copied with short casts.
                        case (int)Actions.ActionType.TemporaryLedModeAction:
                            Actions.TemporaryLedMode tempLEDMode = (Actions.TemporaryLedMode)action;
                            DorveviaReaderInfo readerToChangeLedMode =
                                Readers.SingleOrDefault(x => x.Key == tempLEDMode.ReaderKey);
                            if (readerToChangeLedMode != null)
                                actionSpec = new CC_ACTN((short)Actions.ActionType.TemporaryLedModeAction)
                                {
                                    hdr = new CC_ACTN_HDR
                                    {
                                        action_type = (short)Actions.ActionType.TemporaryLedModeAction,
                                        scp_number = (short)ScpId,
                                        proc_number = (short)procNum
                                    },
                                    rled_tmp = new CC_RLED_TMP
                                    {
                                        scp_number = 0,
                                        acr_number = (short)readerToChangeLedMode.ControllerIndex,
                                        color_on = (short)(tempLEDMode.OnColour.StartsWith("R") ? 1 : tempLEDMode.OnColour.StartsWith("G") ? 2 : tempLEDMode.OnColour.StartsWith("A") ? 3 : 0),
                                        color_off = (short)(tempLEDMode.OffColour.StartsWith("R") ? 1 : tempLEDMode.OffColour.StartsWith("G") ? 2 : tempLEDMode.OffColour.StartsWith("A") ? 3 : 0),
                                        ticks_on = (short)tempLEDMode.TicksOn,
                                        ticks_off = (short)tempLEDMode.TicksOff,
                                        beeps = (short)tempLEDMode.BeepCount,
                                        repeat = (short)tempLEDMode.RepeatCount
                                    }
                                };
                            break;
                        // Both temporary reader-mode sub-types send temp_acr_mode with
                        // nAuthModFlags 0 against the reader's ControllerIndex.
                        case (int)Actions.ActionType.TemporaryAcrModeAction:
                            switch (action.SubActionType)
                            {
                                // time is derived from TimeInterval and Time. "2" sends -32768
                                // whatever Time is. "1" adds 16384, so Time 30 gives 16414. Any
                                // other TimeInterval, including null, sends Time unchanged. The
                                // result is cast to short.
                                case (int)Actions.TemporaryAcrModeActionType.SetAcrMode:
                                    Actions.TemporaryReaderMode readerToOverrideMode = (Actions.TemporaryReaderMode)action;
                                    DorveviaReaderInfo readerModel =
                                        Readers.SingleOrDefault(x => x.Key == readerToOverrideMode.ReaderKey);
                                    if (readerModel != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.TemporaryAcrModeAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.TemporaryAcrModeAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            temp_acr_mode = new CC_TEMP_ACR_MODE
                                            {
                                                acr_number = (short)readerModel.ControllerIndex,
                                                acr_mode = (short)readerToOverrideMode.Mode,
                                                nAuthModFlags = 0,
                                                scp_number = 0,
                                                time = (short)(readerToOverrideMode.TimeInterval == "2"
                                                    ? -32768
                                                    : readerToOverrideMode.TimeInterval == "1" ? 16384 + readerToOverrideMode.Time : readerToOverrideMode.Time)
                                            }
                                        };
                                    break;
                                // The cancel case sends the same payload shape with acr_mode 0 and
                                // time 0 for the reader.
                                case (int)Actions.TemporaryAcrModeActionType.CancelTemporaryAcrModeActivation:
                                    Actions.CancelTemporaryReaderMode cancelTempAcr =
                                        (Actions.CancelTemporaryReaderMode)action;
                                    DorveviaReaderInfo readerToCancelAcr =
                                        Readers.SingleOrDefault(x => x.Key == cancelTempAcr.ReaderKey);
                                    if (readerToCancelAcr != null)
                                        actionSpec = new CC_ACTN((short)Actions.ActionType.TemporaryAcrModeAction)
                                        {
                                            hdr = new CC_ACTN_HDR
                                            {
                                                action_type = (short)Actions.ActionType.TemporaryAcrModeAction,
                                                scp_number = (short)ScpId,
                                                proc_number = (short)procNum
                                            },
                                            temp_acr_mode = new CC_TEMP_ACR_MODE
                                            {
                                                acr_number = (short)readerToCancelAcr.ControllerIndex,
                                                acr_mode = 0,
                                                nAuthModFlags = 0,
                                                scp_number = 0,
                                                time = 0
                                            }
                                        };
                                    break;
                            }

                            break;
                        // A Delay needs no lookup and is always queued. delay_time is Time cast to
                        // short and dummy is fixed at 1, so Time 5 gives delay_time 5.
                        case (int)Actions.ActionType.Delay:
                            Actions.Delay delay = (Actions.Delay)action;
                            actionSpec = new CC_ACTN((short)Actions.ActionType.Delay)
                            {
                                hdr = new CC_ACTN_HDR
                                {
                                    action_type = (short)Actions.ActionType.Delay,
                                    scp_number = (short)ScpId,
                                    proc_number = (short)procNum
                                },
                                delay = new CC_DELAY
                                {
                                    delay_time = (short)delay.Time,
                                    dummy = 1
                                }
                            };
                            break;
                        // ActionType values with no case leave actionSpec null and are skipped.
                        default:
                            break;
                    }

                    // Only built specs are queued. Each one is awaited before the next action is
                    // examined, so entries reach the queue in list order; their results are not
                    // checked.
                    if (actionSpec != null)
                    {
                        await EnqueueCommand(new CommandEntry
                        {
                            Command = 118,
                            CommandData = actionSpec,
                            LastUpdatedOn = lastUpdatedOn,
                            IsForDatabasePreparation = isForDb
                        });
                    }
                }

                // true means every action was examined. It does not say how many were queued or
                // whether queuing succeeded.
                return true;
            }
            catch (JsonException ex)
            {
                // The log entry carries the exception, the assigned client's CommonName (null when
                // no client is assigned) and the MacAddress.
                Log.Error(ex, "{instance}/{macAddress} Exception in De-serialization of Actions",
                    AssignedToClient?.CommonName, MacAddress);
            }
            // This line is reached only through the catch, since every path inside the try
            // returns.
            return false;
        }

        /// <summary>
        /// Throws JsonSerializationException when any "$type" tag names something outside the
        /// assembly that defines Actions.ActionList; the caller's catch turns that into false. It
        /// returns without error when the root is a plain value rather than an object or array, and
        /// when there are no "$type" properties at all.
        /// </summary>
        private static void EnsureActionTypes(string json)
        {
            // A tag is allowed only when its type's Assembly is this one; for a generic type, each
            // generic argument must come from it as well.
            var assembly = typeof(Actions.ActionList).Assembly;
            // JToken.Parse throws JsonReaderException for malformed text. A root that is a bare
            // value, such as a number or a string, is not a JContainer, so the check ends here.
            var root = JToken.Parse(json) as JContainer;
            if (root == null)
                return;

            // DescendantsAndSelf visits the root and every nested token, so tags at any depth,
            // including inside the Actions array, are checked. Only properties named exactly
            // "$type" are examined.
            foreach (var property in root.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                Type type;
                try
                {
                    // With throwOnError false, Type.GetType returns null for an unknown name. A
                    // name without an assembly part is looked up only in the calling assembly and
                    // the core library.
                    type = Type.GetType(property.Value.ToString(), false);
                }
                catch (Exception)
                {
                    // Other failures here, such as a malformed name or an assembly that cannot be
                    // loaded, are treated like an unknown type.
                    type = null;
                }

                // A null type, a type from another assembly or a generic type with an argument
                // from another assembly stops the whole check at the first such tag. The exception
                // message includes the tag text.
                if (type == null || type.Assembly != assembly ||
                    (type.IsGenericType && type.GetGenericArguments().Any(a => a.Assembly != assembly)))
                    throw new JsonSerializationException($"Type '{property.Value}' is not an action type.");
            }
        }
    }
}
