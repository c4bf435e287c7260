/*
 * Builds controller commands for time zones, status and transaction-log requests, triggers,
 * trigger variables and web-service logins, and turns reader status messages into a stored reader
 * status and a published event. Each command method fills a native struct stamped with ScpId,
 * wraps it in a CommandEntry with a numeric command code and returns the bool from EnqueueCommand.
 * GetDurations rewrites a schedule's intervals so none crosses midnight before TimeZonesV21103
 * packs them. AccessControlReaderStatusEvent decodes the status bits, pushes the status through
 * MessagePump's web client and then publishes a hardware status event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Lanmerel.Keep.WebApi.Model;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.Dorvevia.Messages;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        #region V 21.0.11.03
        /// <summary>
        /// Returns false without queuing anything when the split intervals exceed the struct's 12
        /// slots; otherwise queues command 2103 linked to the schedule.
        /// </summary>
        private async Task<bool> TimeZonesV21103(ScheduleInfo schedule, DateTime? lastUpdatedOn, bool isForDb)
        {
            CC_SCP_TZEX tz = new CC_SCP_TZEX();
            tz.nScpID = (short)ScpId;
            tz.number = (short)schedule.Index;

            // After GetDurations, each item's Duration holds the interval's end time of day, not
            // its length, so it is used below as an end minute.
            var durations = GetDurations(schedule);

            // Counts intervals after the midnight split, so a schedule of 7 entries that all cross
            // midnight becomes 14 and is rejected.
            if (durations.Count() <= 12)
            {
                for (int i = 0; i < durations.Count(); i++)
                {
                    var duration = durations[i];
                    var tzInt = new tz_int();
                    ushort days = duration.DayMask == 0 ? (ushort)0 : (ushort)duration.DayMask;
                    int ex = ((int)duration.HolidayExceptions & 0xff);
                    ex <<= 8;

                    // Packs the day mask into the low byte and the low byte of HolidayExceptions
                    // into the high byte, e.g. DayMask 0x3E with HolidayExceptions 0x05 gives
                    // 0x053E.
                    days = (ushort)(ex + days);

                    tzInt.i_days = (short)days;
                    // Fractional minutes are truncated by the cast, so a start of 08:30:45 becomes
                    // minute 510.
                    tzInt.i_start = (short)duration.StartingAt.TotalMinutes;
                    // End times are made inclusive by subtracting one second before truncating:
                    // 17:00 gives 1019.98, stored as 1019. An end of 23:59:59 has a whole-minute
                    // value of 1439 and is kept as 1439, and zero or negative values pass through
                    // unchanged.
                    tzInt.i_end = (int)duration.Duration.TotalMinutes == 1439 || duration.Duration <= TimeSpan.Zero ? (short)duration.Duration.TotalMinutes : (short)(duration.Duration + TimeSpan.FromSeconds(-1)).TotalMinutes;
                    tz.i[i] = tzInt;
                }
                tz.intervals = (short)durations.Length;
                // Mode is 3 when the schedule has a one-off date and 2 otherwise.
                tz.mode = (short)(schedule.OneOffDate.HasValue ? 3 : 2);

                if (schedule.OneOffDate.HasValue)
                {
                    // The one-off date is written as yyyy-MM-dd text into the existing expTest
                    // buffer.
                    FillExistingArrayFromString(schedule.OneOffDate.Value.ToString("yyyy-MM-dd"), tz.expTest);
                }

                return await EnqueueCommand(new CommandEntry
                {
                    Command = 2103,
                    CommandData = tz,
                    EventModel = new TimeZoneEvent
                    {
                        Schedule = schedule.CommonName
                    },
                    LinkedItems = new ObjectLinkItem[]
                    {
                        schedule.AsObjectLink("Schedule")
                    },
                    LastUpdatedOn = lastUpdatedOn,
                    IsForDatabasePreparation = isForDb
                });
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Splits each interval at midnight so every result lies within one day. Example: DayMask
        /// 1, start 22:00, length 4h yields {mask 1, 22:00 to 23:59:59} and {mask 2, 00:00 to
        /// 02:00}. Results are returned with StartingAt as start time and Duration as end time of
        /// day.
        /// </summary>
        private static ScheduleDurationItem[] GetDurations(ScheduleInfo schedule)
        {
            var intervals = schedule.ScheduleDurations.Select(sd => new
            {
                Day = sd.DayMask,
                StartTimeSpan = sd.StartingAt,
                sd.Duration,
                sd.Holiday,
                sd.HolidayExceptions
            }).ToList();

            // Intervals ending before 24:00 keep their own end time. Seconds are kept as fractions
            // of a minute so TimeSpan.FromMinutes can rebuild them later.
            var sameDay = intervals.Where(s => s.StartTimeSpan + s.Duration < new TimeSpan(1, 0, 0, 0)).Select(s => new
            {
                D = s.Day,
                DR = 1,
                H1 = s.StartTimeSpan.Hours * 60.0,
                M1 = (double)s.StartTimeSpan.Minutes,
                S1 = s.StartTimeSpan.Seconds / 60.0,
                H2 = (s.StartTimeSpan + s.Duration).Hours * 60.0,
                M2 = (double)(s.StartTimeSpan + s.Duration).Minutes,
                S2 = (s.StartTimeSpan + s.Duration).Seconds / 60.0,
                s.Holiday,
                s.HolidayExceptions
            });

            // An interval ending exactly at 24:00 lands only here, capped at 23:59:59, with no
            // next-day part.
            var untilMidnight = intervals.Where(s => s.StartTimeSpan + s.Duration >= new TimeSpan(1, 0, 0, 0)).Select(s => new
            {
                D = s.Day,
                DR = 1,
                H1 = s.StartTimeSpan.Hours * 60.0,
                M1 = (double)s.StartTimeSpan.Minutes,
                S1 = s.StartTimeSpan.Seconds / 60.0,
                H2 = 23 * 60.0,
                M2 = 59.0,
                S2 = 59 / 60.0,
                s.Holiday,
                s.HolidayExceptions
            });

            // Rotates the seven day bits left by one (bit 0 to bit 1, through bit 5 to bit 6, and
            // bit 6 back to bit 0), so the overflow falls on the following day. Bits above 64 are
            // dropped, and the part runs from 00:00 to the overflow past 24h.
            var nextDay = intervals.Where(s => s.StartTimeSpan + s.Duration > new TimeSpan(1, 0, 0, 0)).Select(s => new
            {
                D = (Convert.ToBoolean(1 & s.Day) ? 2 : 0) + (Convert.ToBoolean(2 & s.Day) ? 4 : 0) + (Convert.ToBoolean(4 & s.Day) ? 8 : 0) + (Convert.ToBoolean(8 & s.Day) ? 16 : 0) + (Convert.ToBoolean(16 & s.Day) ? 32 : 0) + (Convert.ToBoolean(32 & s.Day) ? 64 : 0) + (Convert.ToBoolean(64 & s.Day) ? 1 : 0),
                DR = 2,
                H1 = 0.0,
                M1 = 0.0,
                S1 = 0.0,
                H2 = (s.StartTimeSpan + s.Duration - new TimeSpan(24, 0, 0)).Hours * 60.0,
                M2 = (double)(s.StartTimeSpan + s.Duration - new TimeSpan(24, 0, 0)).Minutes,
                S2 = (s.StartTimeSpan + s.Duration - new TimeSpan(24, 0, 0)).Seconds / 60.0,
                s.Holiday,
                s.HolidayExceptions
            });
            // Union compares the anonymous records by value, so identical split intervals collapse
            // into one entry.
            return sameDay.Union(untilMidnight).Union(nextDay).Select(ss => new ScheduleDurationItem
            {
                DayMask = ss.D,
                StartingAt = TimeSpan.FromMinutes(ss.H1 + ss.M1 + ss.S1),
                Duration = TimeSpan.FromMinutes(ss.H2 + ss.M2 + ss.S2),
                Holiday = ss.Holiday,
                HolidayExceptions = ss.HolidayExceptions
            }).ToArray();
        }
        #endregion

        /// <summary>
        /// Requests time zone status in three ranges: 1–100, 101–200 and 201–254. The &amp;&amp;
        /// chain stops queuing once any enqueue returns false.
        /// </summary>
        public async Task<bool> TimezonesStatusRequest408()
        {
            var tz1 = new CC_TZSRQ { scp_number = (short)ScpId, first = 1, count = 100 };
            var tz2 = new CC_TZSRQ { scp_number = (short)ScpId, first = 101, count = 100 };
            var tz3 = new CC_TZSRQ { scp_number = (short)ScpId, first = 201, count = 54 };

            return
                await EnqueueCommand(new CommandEntry { Command = 408, CommandData = tz1 })
                && await EnqueueCommand(new CommandEntry { Command = 408, CommandData = tz2 })
                && await EnqueueCommand(new CommandEntry { Command = 408, CommandData = tz3 });
        }

        public async Task<bool> TransactionLogRequest402()
        {
            var transLog = new CC_TRANSRQ { scp_number = (short)ScpId };

            return await EnqueueCommand(new CommandEntry { Command = 402, CommandData = transLog });
        }
        /// <summary>
        /// Queues a command 117 trigger definition with sub-command 0x02. Every int argument is
        /// cast to short, and only the first two of the four arg slots are set.
        /// </summary>
        public async Task<bool> TriggerSpecification117(DateTime? lastUpdatedOn, bool isForDb, int trigNum, int procNum, int srcType, int srcNum, int tranType, int codeMap,
           int schedule, int argZero = 0, int argOne = 0)
        {
            CC_TRGR triggerSpec = new CC_TRGR
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                trgr_number = (short)trigNum,
                command = 0x02,
                proc_num = (short)procNum,
                src_type = (short)srcType,
                src_number = (short)srcNum,
                tran_type = (short)tranType,
                code_map = codeMap,
                timezone = (short)schedule,
                arg = new short[] { (short)argZero, (short)argOne, 0, 0 }
            };

            return await EnqueueCommand(new CommandEntry { Command = 117, CommandData = triggerSpec, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        /// <summary>
        /// Same as TriggerSpecification117 but sends command 1117 with a long array code map.
        /// </summary>
        public async Task<bool> TriggerSpecification1117(DateTime? lastUpdatedOn, bool isForDb, int trigNum, int procNum, int srcType, int srcNum, int tranType, long[] codeMap,
          int schedule, int argZero = 0, int argOne = 0)
        {
            CC_TRGR_128 triggerSpec = new CC_TRGR_128
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                trgr_number = (short)trigNum,
                command = 0x02,
                proc_num = (short)procNum,
                src_type = (short)srcType,
                src_number = (short)srcNum,
                tran_type = (short)tranType,
                code_map = codeMap,
                timezone = (short)schedule,
                arg = new short[] { (short)argZero, (short)argOne, 0, 0 }
            };

            return await EnqueueCommand(new CommandEntry { Command = 1117, CommandData = triggerSpec, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        /// <summary>
        /// Convert.ToInt16 throws for non-numeric text or values outside the short range, and a
        /// null trgNum becomes 0.
        /// </summary>
        public async Task<bool> TriggerVariableControl313(string trgNum, int clear, DateTime? lastUpdatedOn, bool isForDb)
        {
            CC_TVCOMMAND trgVControl = new CC_TVCOMMAND
            {
                scp_number = (short)ScpId,
                tv_number = Convert.ToInt16(trgNum),
                set_clear = (short)clear
            };

            return await EnqueueCommand(new CommandEntry { Command = 313, CommandData = trgVControl, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        #region V 21.0.11.02
        /// <summary>
        /// Returns false for an empty resource list. Only the first 64 resources are sent; with 70
        /// given, 64 are copied and the count is capped at 64.
        /// </summary>
        public async Task<bool> WebServicePermissions2251(int loginNumber, List<LOGIN_RESOURCE_SPEC> resources, DateTime? lastUpdatedOn, bool isForDb)
        {
            if (!resources.Any()) return false;

            // The array always has 64 slots; slots past the supplied count keep their default
            // value.
            LOGIN_RESOURCE_SPEC[] toList = new LOGIN_RESOURCE_SPEC[64];
            for (int i = 0; i < 64; i++)
            {
                if (i >= resources.Count)
                {
                    break;
                }

                toList[i] = resources[i];
            }

            CC_SCP_LOGIN_RESOURCES command = new CC_SCP_LOGIN_RESOURCES
            {
                nScpId = (short)ScpId,
                nLoginNumber = (short)loginNumber,
                nCommand = 0x01,
                nResourceCount = (short)(resources.Count > 64 ? 64 : resources.Count),
                sResourceSpec = toList
            };

            return await EnqueueCommand(new CommandEntry { Command = 2251, CommandData = command, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        public async Task<bool> WebServicesLogin2250(short loginNumber, string username, string password, short loginType, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            CC_SCP_LOGIN command = new CC_SCP_LOGIN
            {
                hdr = new CC_SCP_LOGIN_HDR
                {
                    nScpId = (short)ScpId,
                    nLoginNumber = loginNumber,
                    nLoginType = loginType,
                }
            };

            // Only login type 2 fills name and password, each fitted to 17 characters by
            // FillArray; other types send the header alone.
            switch (loginType)
            {
                case 2:
                    command.sPSIA = new CC_SCP_LOGIN_PSIA
                    {
                        cName = FillArray(username.ToCharArray(), 17),
                        cPassword = FillArray(password.ToCharArray(), 17)
                    };
                    break;
            }

            return await EnqueueCommand(new CommandEntry { Command = 2250, CommandData = command, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }
        #endregion

        /// <summary>
        /// Does nothing when no reader has the message's ControllerIndex. SingleOrDefault throws if
        /// more than one reader matches.
        /// </summary>
        public async Task AccessControlReaderStatusEvent(AccessControlReaderStatus message)
        {
            var reader = Readers.SingleOrDefault(x => x.ControllerIndex == message.ControllerIndex);

            if (reader != null)
            {
                var relatedObjects = new[]
                {
                        reader.AsObjectLink("Reader"),
                        ControllerModel.AsObjectLink("Controller")
                    };
                // Bits 4 and 16 report forced and held-open doors, and bits 8 and 32 mask them. A
                // status of 0x0C therefore leaves DoorForcedOpen false.
                var isForcedMasked = (message.AccessPointStatus & 8) == 8;
                var isHeldMasked = (message.AccessPointStatus & 32) == 32;
                var isForcedNow = (message.AccessPointStatus & 4) == 4 && !isForcedMasked;
                var isHeldNow = (message.AccessPointStatus & 16) == 16 && !isHeldMasked;

                // Contact and REX are flagged as faulted only when the reader has a link with that
                // relation and the decoded status is not a normal one. The message text is set
                // from the status alone, with or without the link.
                reader.Status = new ReaderStatusItem()
                {
                    DoorContactFaulted = reader.ObjectLinks?.Any(x => x.Relation == "Contact") == true && !NormalInputStatuses.Contains(DataHelpers.GetDoorStatus(message.DoorContactStatus)[0]),
                    DoorContactMessage = !NormalInputStatuses.Contains(DataHelpers.GetDoorStatus(message.DoorContactStatus)[0])? DataHelpers.GetDoorStatus(message.DoorContactStatus)[0] : string.Empty,
                    DoorForcedOpen = isForcedNow,
                    DoorHeldOpen = isHeldNow,
                    IsTampered = DataHelpers.GetTamperStatus(message.TamperStatus)[0] != "Secure",
                    TamperMessage = DataHelpers.GetTamperStatus(message.TamperStatus)[0] != "Secure" ? DataHelpers.GetTamperStatus(message.TamperStatus)[0] : string.Empty,
                    RexFaulted = reader.ObjectLinks?.Any(x => x.Relation == "Rex") == true && !NormalInputStatuses.Contains(DataHelpers.GetDoorStatus(message.REX1Status)[0]),
                    RexMessage = !NormalInputStatuses.Contains(DataHelpers.GetDoorStatus(message.REX1Status)[0]) ? DataHelpers.GetDoorStatus(message.REX1Status)[0] : string.Empty,
                    Mode = message.Mode
                };

                // Failures from the web client are swallowed so the hardware status event below is
                // still published.
                try
                {
                    await MessagePump.WebClient.UpdatePeripheralStatusAsync(reader, reader.Status);
                }
                catch (Exception)
                {
                }

                // relatedObjects always holds the reader and controller links, so LinkedObjects is
                // sent as a two-element array.
                MessagePump.Publish(new EventParams
                {
                    Instance = InFolder,
                    AppKey = "DorveviaService",
                    OccuredOn = DateTime.UtcNow,
                    Moniker = new MonikerItem
                    {
                        Namespace = "DorveviaServiceEvents",
                        Nickname = "dorvevia:hardwareStatus"
                    },
                    Data = new
                    {
                        type = "Reader",
                        name = reader.CommonName,
                        status = reader.Status,
                        key = reader.Key
                    },
                    LinkedObjects = relatedObjects.Any() ? relatedObjects.ToArray() : null
                });
            }

        }
    }
}
