/*
 * Turns domain objects such as local areas, people, card formats, outputs, readers, schedules and
 * elevator settings into controller command structures and queues them through EnqueueCommand.
 * Each async method follows the same path. It fills one structure stamped with ScpId narrowed to
 * short, then wraps it in a CommandEntry with the numeric command code, an optional event model
 * and optional object links. It passes lastUpdatedOn and the database-preparation flag through
 * unchanged and returns EnqueueCommand's bool. Overloads that share a code, such as the four
 * anti-passback exemptions or the two 211 dual-port commands, differ only in the fields they set.
 * DaylightSavingsTimeConfig1116 and KoneElevatorFloorConfig can return before anything is queued,
 * and StringToCharArray is a standalone padding helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.Dorvevia.Models;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// This partial class ensures all the methods always have corresponding name of command.
    /// </summary>
    public partial class StateMachine
    {
        /// <summary>
        /// Pads the string on the right with NUL characters to the requested width, e.g. "12" with
        /// length 4 gives '1','2','\0','\0'. PadRight never shortens, so a string longer than
        /// length comes back at its full length.
        /// </summary>
        public static char[] StringToCharArray(string str, int length)
        {
            // Only width 16 has this shortcut: a null or empty string returns EmptyPin instead of
            // a padded array, while other widths turn an empty string into all NULs.
            if (length == 16 && string.IsNullOrEmpty(str)) return EmptyPin;
            return str.PadRight(length, '\0').ToCharArray();
        }

        /// <summary>
        /// Anti-passback Reset for entire system
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ApbExemption3319(DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Card holder -1 with area 0 is the system-wide form; the area and person overloads
            // below replace one or both of these fields.
            var command = new CC_APBFREEPASSI64
            {
                scp_number = (short)ScpId,
                cardholder_id = -1,
                apb_area = 0
            };

            // No link is attached because this reset names no area or person; the result is
            // whatever EnqueueCommand reports.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3319,
                CommandData = command,
                EventModel = new CommandEventModel("Global Anti-Passback Reset"),
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }
        /// <summary>
        /// Anti-passback Reset for specific local area
        /// </summary>
        /// <param name="area">Local area</param>
        /// <returns></returns>
        public async Task<bool> ApbExemption3319(LocalAreaInfo area, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Uses CC_APBFREEPASS rather than the 64-bit cardholder structure the other three
            // overloads use; cardholder_id stays -1 and area.Index is narrowed to short.
            var command = new CC_APBFREEPASS
            {
                scp_number = (short)ScpId,
                cardholder_id = -1,
                apb_area = (short)area.Index
            };

            // The area is attached as a LocalArea link alongside the event text.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3319,
                CommandData = command,
                EventModel = new CommandEventModel("One Free APB at Area"),
                LinkedItems = new[] { area.AsObjectLink("LocalArea") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }
        /// <summary>
        /// Anti-passback Reset for specific person
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ApbExemption3319(long cardNumber, PersonInfo person, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Targets one card number with apb_area 0 and sets flags 0x01, which both person
            // overloads set and the two non-person overloads leave unset.
            var command = new CC_APBFREEPASSI64
            {
                scp_number = (short)ScpId,
                cardholder_id = cardNumber,
                apb_area = 0,
                flags = 0x01
            };

            // The link refers to the PersonInfo, while the controller itself only receives
            // cardNumber.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3319,
                CommandData = command,
                EventModel = new CommandEventModel("One Free APB for Person"),
                LinkedItems = new[] { person.AsObjectLink("Person") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Combines the two narrower cases: one card number limited to one local area, with flags
        /// 0x01 as in the person-only overload.
        /// </summary>
        public async Task<bool> ApbExemption3319(LocalAreaInfo localArea, long cardNumber, PersonInfo person, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            var command = new CC_APBFREEPASSI64
            {
                scp_number = (short)ScpId,
                cardholder_id = cardNumber,
                apb_area = (short)localArea.Index,
                flags = 0x01
            };

            // Both objects are linked, person first and local area second.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3319,
                CommandData = command,
                EventModel = new CommandEventModel("One Free APB for a Person at a Local Area"),
                LinkedItems = new[] { person.AsObjectLink("Person"), localArea.AsObjectLink("LocalArea") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Clear/Apply RAM Config & Reboot
        /// </summary>
        public async Task<bool> ApplyAndReboot913(DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // Only the controller number is sent, and no event model is set for this command.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 913,
                CommandData = new CC_WEB_CONFIG_APPLY_REBOOT
                {
                    scp_number = (short)ScpId
                },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// function_id selects the operation: 0 when toBeDeleted, 2 for magnetic formats, 1
        /// otherwise. A facilityCodeValue of null or 0 both mean no facility code, so facility
        /// becomes -1 and the 0x02 flag is set in whichever branch below runs.
        /// </summary>
        public async Task<bool> CardFormatsCmd1102(CardFormatInfo cardFormat, int number, int? facilityCodeValue, bool toBeDeleted, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            var cardFormatter = new CC_SCP_CFMT
            {
                lastModified = 0,
                nScpID = (short)ScpId,
                number = (short)number,
                facility = facilityCodeValue.GetValueOrDefault() == 0 ? -1 : facilityCodeValue.Value,
                offset = cardFormat.Offset,
                function_id = (short)(toBeDeleted ? 0 : (cardFormat.MagneticFormat ? 2 : 1))
            };
            // For a deletion arg is left at its default value and only the header fields above are
            // filled.
            if (!toBeDeleted)
                if (!cardFormat.MagneticFormat)
                {
                    // Each option adds its own bit, so they combine independently. Example: no
                    // facility code, reversed bit stream and reversed bytes gives 0x02 + 0x0100 +
                    // 0x0400 = 0x0502.
                    var flags = facilityCodeValue.GetValueOrDefault() == 0 ? 0x02 : 0;
                    flags += cardFormat.ReverseBitStream ? 0x0100 : 0;
                    flags += cardFormat.ReverseBytes ? 0x0400 : 0;
                    flags += cardFormat.CardFieldAsLargeEncodedNumber ? 0x0200 : 0;
                    flags += cardFormat.EnableSpecial37BitParityCheck ? 0x0800 : 0;
                    // Every bit length and start position is copied one-to-one from cardFormat and
                    // narrowed to short, covering even and odd parity, facility code, card number
                    // and issue code.
                    cardFormatter.arg = new SCP_CARD_FORMAT
                    {
                        sensor = new CardFormatWGND
                        {
                            flags = (short)flags,
                            bits = (short)cardFormat.NumberOfBits,
                            pe_ln = (short)cardFormat.EvenParityBitsLength,
                            pe_loc = (short)cardFormat.EvenParityBitsStartingAt,
                            po_ln = (short)cardFormat.OddParityBitsLength,
                            po_loc = (short)cardFormat.OddParityBitsStartingAt,
                            fc_ln = (short)cardFormat.FacilityCodeLength,
                            fc_loc = (short)cardFormat.FacilityCodeStartingAt,
                            ch_ln = (short)cardFormat.CardNumberLength,
                            ch_loc = (short)cardFormat.CardNumberStartingAt,
                            ic_ln = (short)cardFormat.IssueCodeLength,
                            ic_loc = (short)cardFormat.IssueCodeStartingAt
                        }
                    };
                }
                else
                {
                    // The magnetic layout has no parity fields, reuses NumberOfBits as max_digits
                    // next to MinCardNumberDigits, and carries only the 0x02 no-facility flag,
                    // none of the bit-order options.
                    cardFormatter.arg = new SCP_CARD_FORMAT
                    {
                        mt2_acs = new CardFormatMT2
                        {
                            flags = facilityCodeValue.GetValueOrDefault() == 0 ? (short)0x02 : (short)0,
                            min_digits = (short)cardFormat.MinCardNumberDigits,
                            max_digits = (short)cardFormat.NumberOfBits,
                            fc_ln = (short)cardFormat.FacilityCodeLength,
                            fc_loc = (short)cardFormat.FacilityCodeStartingAt,
                            ch_ln = (short)cardFormat.CardNumberLength,
                            ch_loc = (short)cardFormat.CardNumberStartingAt,
                            ic_ln = (short)cardFormat.IssueCodeLength,
                            ic_loc = (short)cardFormat.IssueCodeStartingAt
                        }
                    };
                }
            // A card format without CommonName is still sent, but with neither event model nor
            // link, since both depend on the name being non-empty.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 1102,
                CommandData = cardFormatter,
                EventModel = string.IsNullOrEmpty(cardFormat.CommonName) ? null : new CardFormatEvent { CardFormat = cardFormat.CommonName },
                LinkedItems = !string.IsNullOrEmpty(cardFormat.CommonName) ? new[] { cardFormat.AsObjectLink("CardFormat") } : null,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Configures access areas
        /// </summary>
        public async Task<bool> ConfigureAccessArea1121(LocalAreaInfo area, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // access_control is 2 when enabled and 1 when not, multi_occupancy is 1 or 0, and
            // area_flags is 3 for an airlock or 0. Occupancy control and the preset count are
            // always sent as 0, while the maximum and log counts are narrowed to short.
            var areaConfig = new CC_AREA_SPC
            {
                scp_number = (short)ScpId,
                area_number = (short)area.Index,
                multi_occupancy = (short)(area.IsMultipleOccupancy ? 1 : 0),
                access_control = (short)(area.IsEnabled ? 2 : 1),
                occ_control = 0,
                occ_set = 0,
                occ_max = (short)area.MaximumOccupancy,
                occ_up = (short)area.LogCountUp,
                occ_down = (short)area.LogCountDown,
                area_flags = (short)(area.IsAirLock ? 3 : 0)
            };

            // Unlike most commands here, no event model or link is attached.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 1121,
                CommandData = areaConfig,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Sends a control point command to an output
        /// </summary>
        public async Task<bool> ControlPointCmd307(DorveviaOutputInfo output, int cmd, int onTime = 0, int offTime = 0, int repeat = 0, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // cmd, onTime, offTime and repeat pass straight through after narrowing to short; an
            // int outside the short range is truncated by the unchecked cast, not rejected.
            var ctrPointCmd = new CC_CPCTL
            {
                scp_number = (short)ScpId,
                cp_number = (short)output.ControllerIndex,
                command = (short)cmd,
                on_time = (short)onTime,
                off_time = (short)offTime,
                repeat = (short)repeat
            };

            // The event is named after the output's CommonName whatever cmd was sent, and the
            // output is linked under the Output relation.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 307,
                CommandData = ctrPointCmd,
                EventModel = new OutputPointCommand { Output = output.CommonName },
                LinkedItems = new[] { output.AsObjectLink("Output") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Configures a control point
        /// </summary>
        public async Task<bool> ControlPointConfig114(DorveviaOutputInfo output, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Binds controller point ControllerIndex to the output at SioNumber and SioIndex, with
            // ActivationTime as the default pulse; lastModified is always sent as 0.
            var ctrPointConfig = new CC_CP
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                cp_number = (short)output.ControllerIndex,
                sio_number = (short)output.SioNumber,
                op_number = (short)output.SioIndex,
                dflt_pulse = (short)output.ActivationTime
            };

            // Uses the same Output link relation as ControlPointCmd307, so configuration and
            // commands for one output share that link.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 114,
                CommandData = ctrPointConfig,
                EventModel = new ControlPointConfigEvent { Output = output.CommonName },
                LinkedItems = new[] { output.AsObjectLink("Output") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        public async Task<bool> ControlPointStatusReport406(int first, int count, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Requests status for count control points starting at first; neither value is checked
            // here, both are only narrowed to short.
            var ControlPointStatusReport = new CC_CPSRQ
            {
                scp_number = (short)ScpId,
                first = (short)first,
                count = (short)count
            };
            return await EnqueueCommand(new CommandEntry
            {
                Command = 406,
                CommandData = ControlPointStatusReport,
                EventModel = new CommandEventModel("Control Point Status Requested"),
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Daylight Savings Time Configuration
        /// </summary>
        /// <param name="year">Year is used to configure next year's transition date. Outside daylight savings time is required when year is zero</param>
        public async Task<bool> DaylightSavingsTimeConfig1116(int year = 0, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Both transitions start at their default value and stay that way when year is 0, in
            // which case every month, day and time field below is sent as 0.
            var startTransition = new TimeZoneInfo.TransitionTime();
            var endTransition = new TimeZoneInfo.TransitionTime();

            // A nonzero year needs the transition rules from TimeZoneHelper; when both are still
            // default the method returns false and queues nothing.
            if (year != 0)
            {
                if (TimeZoneHelper.StartTransitionTime == default(TimeZoneInfo.TransitionTime) && TimeZoneHelper.EndTransitionTime == default(TimeZoneInfo.TransitionTime))
                    return false;

                startTransition = TimeZoneHelper.StartTransitionTime;
                endTransition = TimeZoneHelper.EndTransitionTime;
            }
            // nSYear and nEYear both carry year, so start and end fall in the same year. Only
            // hour, minute and second of TimeOfDay are used; milliseconds are dropped.
            var daylight = new CC_SCP_DAYLIGHT
            {
                nScpID = (short)ScpId,
                nSYear = (short)year,
                nSMonth = year == 0 ? (short)0 : (short)startTransition.Month,
                nSDay = year == 0 ? (short)0 : (short)GetDay(year, startTransition.Month, startTransition.DayOfWeek, startTransition.Week),
                nSHh = year == 0 ? (short)0 : (short)startTransition.TimeOfDay.Hour,
                nSMm = year == 0 ? (short)0 : (short)startTransition.TimeOfDay.Minute,
                nSSs = year == 0 ? (short)0 : (short)startTransition.TimeOfDay.Second,
                nEYear = (short)year,
                nEMonth = year == 0 ? (short)0 : (short)endTransition.Month,
                nEDay = year == 0 ? (short)0 : (short)GetDay(year, endTransition.Month, endTransition.DayOfWeek, endTransition.Week),
                nEHh = year == 0 ? (short)0 : (short)endTransition.TimeOfDay.Hour,
                nEMm = year == 0 ? (short)0 : (short)endTransition.TimeOfDay.Minute,
                nESs = year == 0 ? (short)0 : (short)endTransition.TimeOfDay.Second
            };

            // No event model or link is attached.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 1116,
                CommandData = daylight,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Converts a floating rule into a day of month by listing every date in the month and
        /// keeping those on dayOfWeek. Example: in a month whose first Sunday is the 3rd, instance
        /// 2 gives the 10th; instance 5 gives the 31st in a 31-day month and the 24th in a 30-day
        /// one.
        /// </summary>
        private static int GetDay(int year, int month, DayOfWeek dayOfWeek, int instance)
        {
            var dates = Enumerable.Range(1, DateTime.DaysInMonth(year, month))
                .Select(d => new { day = d, sample = new DateTime(year, month, d) })
                .Where(d => d.sample.DayOfWeek == dayOfWeek)
                .Select(d => d.sample);

            // instance is 1-based, so 1 skips nothing; any value above 4 takes the last match, in
            // line with TimeZoneInfo.TransitionTime using week 5 for the last occurrence.
            return instance > 4 ? dates.Last().Day : dates.Skip(instance - 1).Take(1).First().Day;
        }


        /// <summary>
        /// Delete a card
        /// </summary>
        public async Task<bool> DeleteCard3305(long cardNumber, DateTime? lastUpdatedOn, PersonInfo person = null, bool isForDbPush = false)
        {
            // Deletion is keyed on the card number alone; the optional person only supplies a name
            // for the event, and a null person leaves that name null.
            var deleteCard = new CC_CARDDELETEI64
            {
                scp_number = (short)ScpId,
                cardholder_id = cardNumber
            };

            // PublishEvent is false on this CardDeleted model, and isForDbPush fills the same
            // IsForDatabasePreparation field that isForDb fills elsewhere.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3305,
                CommandData = deleteCard,
                EventModel = new CardDeleted
                {
                    EncodedCardNumber = cardNumber,
                    Person = person?.CommonName,
                    PublishEvent = false
                },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDbPush
            });
        }

        /// <summary>
        /// Force the SCP to detach from the network
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DetachScp208(DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // Detaching reuses the CC_ATTACHSCP structure with only nSCPId filled; command code
            // 208 is what distinguishes this request.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 208,
                CommandData = new CC_ATTACHSCP
                {
                    nSCPId = (short)ScpId
                },
                EventModel = new CommandEventModel("Disconnect Controller"),
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        public async Task<bool> StartAutoSave211(DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // StartAutoSave211 and SaveCardDatabase211 send the same command 211 structure with
            // driver 0 and differ only in the command byte, 0x04 here and 0x05 below.
            var control = new CC_DUALPORTCONTROL
            {
                scp_number = (short)ScpId,
                nHcpDriver = 0x00,
                command = 0x04
            };
            return await EnqueueCommand(new CommandEntry
            {
                Command = 211,
                CommandData = control,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        public async Task<bool> SaveCardDatabase211(DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Same shape as StartAutoSave211 but with command 0x05; neither method attaches an
            // event model.
            var control = new CC_DUALPORTCONTROL
            {
                scp_number = (short)ScpId,
                nHcpDriver = 0x00,
                command = 0x05
            };
            return await EnqueueCommand(new CommandEntry
            {
                Command = 211,
                CommandData = control,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Download Elevator Access Level
        /// </summary>
        public async Task<bool> ElevatorAccessLevelConfig502(ElevatorAccessLevelInfo elevatorAcl, IEnumerable<ScheduleInfo> schedules, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // tz holds one schedule index per floor; floors named by no link keep whatever the
            // array held when the structure was created.
            var elevatorAclSpec = new CC_ELALVL
            {
                scp_number = (short)ScpId,
                el_number = (short)elevatorAcl.Index
            };

            // Only links with relation Schedule are read; each carries its floor list in BSON
            // metadata and points at a schedule through LinkedObjectKey.
            foreach (var entry in elevatorAcl.ObjectLinks.Where(x => x.Relation == "Schedule"))
            {
                // Any exception inside one entry is swallowed, so only that entry is skipped while
                // the rest still apply. This covers failed BSON parsing and SingleOrDefault
                // finding two schedules with the same key.
                try
                {
                    var floors = entry.MetaDataBson.FromBson<ElevatorFloorsMeta>().Floors;
                    var schedule = schedules.SingleOrDefault(x => x.Key == entry.LinkedObjectKey);

                    // A link whose schedule is not in the supplied collection contributes nothing.
                    if (schedule == null)
                        continue;

                    // Floor numbers are 1-based, and values below 1 or beyond tz.Length are
                    // ignored. Example: floor 3 writes tz[2]. When two links name the same floor,
                    // the later link wins.
                    foreach (var floor in floors.Where(f => f > 0 && (f - 1) < elevatorAclSpec.tz.Length))
                    {
                        elevatorAclSpec.tz[floor - 1] = (short)schedule.Index;
                    }
                }
                catch (Exception)
                {
                    // If this fails, parsing the metadata failed
                }
            }

            // Neither an event model nor a link to elevatorAcl is attached.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 502,
                CommandData = elevatorAclSpec,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Configures Elevator Cabin Access
        /// </summary>
        public async Task<bool> ElevatorCabinConfig504(KoneCabinAccessInfo cabinAccess, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Copies each allowed flag as 1 or 0, stopping at whichever array is shorter; extra
            // entries on either side are ignored.
            var elevatorCabAccessConfig = new CC_EL_CAB_ACCESS
            {
                scp_number = (short)ScpId,
                el_cbc_num = (short)cabinAccess.Index
            };

            for (int i = 0; i < elevatorCabAccessConfig.el_cab_access.Length && i < cabinAccess.ElevatorCabinAllowed.Length; i++)
            {
                elevatorCabAccessConfig.el_cab_access[i] = cabinAccess.ElevatorCabinAllowed[i] ? (short)1 : (short)0;
            }

            return await EnqueueCommand(new CommandEntry
            {
                Command = 504,
                CommandData = elevatorCabAccessConfig,
                EventModel = new KoneCabinAccessEvent { KoneCabinAccess = cabinAccess.CommonName },
                LinkedItems = new[] { cabinAccess.AsObjectLink("KoneCabinAccess") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// This command configures specific types of elevators
        /// </summary>
        private async Task<bool> ElevatorFloorConfiguration503(CC_EL_FLOOR_CONFIG elevatorConfig, string commandName, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // Shared by KoneElevatorFloorConfig and ClearKoneMasks; an empty commandName leaves
            // the entry without an event model.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 503,
                CommandData = elevatorConfig,
                EventModel = string.IsNullOrEmpty(commandName) ? null : new CommandEventModel(commandName),
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Manual Kone Floor Configuration Access
        /// </summary>
        public async Task<bool> KoneElevatorFloorConfig(KoneGlobalMaskConfiguration config, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Returns true with nothing queued when config or its flag array is null or empty, so
            // callers see success for a no-op.
            if (config?.FloorsFlags == null || !config.FloorsFlags.Any()) return true;

            var elevatorConfig = new CC_EL_FLOOR_CONFIG
            {
                scp_number = (short)ScpId,
                elev_config = 7 // This request is KONE Specific
            };

            // Copies flags into elev_data up to the shorter array length; each int is narrowed to
            // short, keeping only its low 16 bits.
            for (int i = 0; i < elevatorConfig.elev_data.Length && i < config.FloorsFlags.Length; i++)
            {
                elevatorConfig.elev_data[i] = (short)config.FloorsFlags[i];
            }

            return await ElevatorFloorConfiguration503(elevatorConfig, "Set KONE Global Masks", lastUpdatedOn, isForDb);
        }

        public async Task<bool> ClearKoneMasks(bool isDopMask, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            var elevatorConfig = new CC_EL_FLOOR_CONFIG
            {
                scp_number = (short)ScpId,
                elev_config = 7 // This request is KONE Specific
            };

            // Only elev_data[0] is set, to 0x80 for the DOP mask or 0x8000 for the COP mask.
            // 0x8000 exceeds short's maximum, so the unchecked cast stores it as -32768, the same
            // 16-bit pattern.
            elevatorConfig.elev_data[0] = (short)(isDopMask ? 0x80 : 0x8000);
            // The event name follows the choice, giving "Clear KONE Global DOP Mask" when
            // isDopMask is true and the COP wording otherwise.
            return await ElevatorFloorConfiguration503(elevatorConfig, "Clear KONE Global " + (isDopMask ? "DOP" : "COP") + " Mask", lastUpdatedOn, isForDb);
        }

        /// <summary>
        /// Configures Forced Open Mask
        /// </summary>
        public async Task<bool> ForcedOpenMask309(DorveviaReaderInfo reader, int clear, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // clear is narrowed to short and sent as set_clear unchanged, so the controller gets
            // the raw value.
            var maskForcedOpen = new CC_FOMASK
            {
                scp_number = (short)ScpId,
                acr_number = (short)reader.ControllerIndex,
                set_clear = (short)clear
            };
            // The event labels 0 as Clear and any other value, not only 1, as Set.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 309,
                CommandData = maskForcedOpen,
                EventModel = new SetForcedOpenMask { Reader = reader.CommonName, Action = (clear == 0 ? "Clear" : "Set") },
                LinkedItems = new[] { reader.AsObjectLink("Reader") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }
    }
}
