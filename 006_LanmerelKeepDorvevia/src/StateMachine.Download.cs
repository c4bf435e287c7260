using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Commands;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// The controller's device specification, the configuration commands the database push
    /// (StateMachine.DatabasePreparation.cs) queues, and the stored database queue (image "DorveviaDatabase").
    /// </summary>
    public partial class StateMachine
    {
        /// <summary>
        /// The queue is stored as JSON; the command records and event models keep their types.
        /// </summary>
        private static readonly JsonSerializerSettings QueueJsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// The reader command last built for each reader (by key), so the area commands can resend it.
        /// </summary>
        private readonly ConcurrentDictionary<string, CC_ACR> acrCommands = new ConcurrentDictionary<string, CC_ACR>();

        /// <summary>
        /// Holiday record number of each holiday day (by key), given in the order they are first sent.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> holidayDayNumbers = new ConcurrentDictionary<string, int>();

        #region 1107 - SCP Device Specification

        /// <summary>
        /// Sizes the controller's tables: SIO, input, output and reader counts and serial ports come
        /// from the model (DataHelpers.GetControllerSpec), the rest from the instance settings.
        /// </summary>
        public async Task<bool> SCPDeviceSpec1107(DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            var spec = ControllerModel.GetType().GetControllerSpec();
            var gmtOffset = CurrentTimeZone?.GetUtcOffset(DateTime.UtcNow) ?? TimeSpan.Zero;

            return await EnqueueCommand(new CommandEntry
            {
                Command = 1107,
                CommandData = new CC_SCP_SCP
                {
                    number = (short)ScpId,
                    nSio = (short)spec[0],
                    nMp = (short)spec[1],
                    nCp = (short)spec[2],
                    nAcr = (short)spec[3],
                    nMsp1Port = (short)spec[4],
                    nTransactions = InstanceSettings?.TransactionNumber > 0 ? InstanceSettings.TransactionNumber : 60000,
                    nAlvl = (short)(InstanceSettings?.MaxAccessLevels > 0 ? InstanceSettings.MaxAccessLevels : 32000),
                    nTrgr = 1024,
                    nProc = 1024,
                    nTz = 255,
                    nHol = 255,
                    nArea = 127,
                    gmt_offset = (int)gmtOffset.TotalSeconds
                },
                EventModel = new CommandEventModel("Controller Specification Configured"),
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        #region 108 - Serial Port (MSP1)

        public async Task<bool> MSP108(DateTime? lastUpdatedOn, int driverNumber, int portNumber, int baudRate, int protocol, bool isForDb = false)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 108,
                CommandData = new CC_MSP1
                {
                    scp_number = (short)ScpId,
                    msp1_number = (short)driverNumber,
                    port_number = (short)portNumber,
                    baud_rate = baudRate,
                    reply_time = 0,
                    nProtocol = (short)protocol
                },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// 1 when the port drives a wireless lock hub (Aperio, PIM400), otherwise 0.
        /// </summary>
        private static int GetPortProtocol(IEnumerable<DorveviaDownstreamInfo> downstreams, CommunicationPortDefinitionItem commPort)
        {
            return downstreams.Any(x => x.DriverNumber == commPort.DriverNumber && (x is AperioHubInfo || x is Pim400Info)) ? 1 : 0;
        }

        #endregion

        #region 122 - Reader LED Mode

        public async Task<bool> ReaderLED122(int ledMode, int onTime, int offTime, bool isForDb = false)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 122,
                CommandData = new CC_RLEDSPC { scp_number = (short)ScpId, led_mode = (short)ledMode, grnOnTime = (short)onTime, grnOffTime = (short)offTime },
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        #region 1104 - Holidays

        /// <summary>
        /// Legacy holidays: each holiday is a type (its position, 0-7, is the bit the schedules mask in
        /// TimeZones1103) and each of its durations is one holiday record.
        /// </summary>
        public async Task<bool> Holidays1104(IEnumerable<HolidayInfo> holidays, bool isForDb = false)
        {
            var op = true;
            var number = 1;
            var typeIndex = 0;
            foreach (var holiday in holidays)
            {
                foreach (var duration in holiday.HolidayDurations ?? new HolidayDurationItem[0])
                {
                    if (!op) break;
                    op = await EnqueueCommand(new CommandEntry
                    {
                        Command = 1104,
                        CommandData = new CC_SCP_HOL
                        {
                            nScpID = (short)ScpId,
                            number = (short)number++,
                            year = (short)duration.StartingOn.Year,
                            month = (short)duration.StartingOn.Month,
                            day = (short)duration.StartingOn.Day,
                            extend = (short)Math.Max(0, (duration.EndingOn.Date - duration.StartingOn.Date).Days),
                            type_mask = (short)(typeIndex < 8 ? 1 << typeIndex : 0)
                        },
                        EventModel = new HolidayEvent { Holiday = holiday.CommonName },
                        LinkedItems = new[] { holiday.AsObjectLink("Holiday") },
                        IsForDatabasePreparation = isForDb
                    });
                }
                typeIndex++;
            }
            return op;
        }

        /// <summary>
        /// Holidays2: one record per holiday day; its exception type is the type mask the schedules
        /// (TimeZonesV21103) refer to.
        /// </summary>
        public async Task<bool> HolidaysV21104(HolidayDayInfo holidayDay, bool isForDb = false)
        {
            var number = holidayDayNumbers.GetOrAdd(holidayDay.Key ?? string.Empty, k => holidayDayNumbers.Count + 1);
            return await EnqueueCommand(new CommandEntry
            {
                Command = 1104,
                CommandData = new CC_SCP_HOL
                {
                    nScpID = (short)ScpId,
                    number = (short)number,
                    year = (short)holidayDay.DayOfHoliday.Year,
                    month = (short)holidayDay.DayOfHoliday.Month,
                    day = (short)holidayDay.DayOfHoliday.Day,
                    extend = (short)Math.Max(0, holidayDay.ForDays - 1),
                    type_mask = (short)holidayDay.HolidayExceptionType
                },
                EventModel = new HolidayEvent { Holiday = holidayDay.CommonName },
                LinkedItems = new[] { holidayDay.AsObjectLink("HolidayDay") },
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        #region 1101 - Input Scanner Tables

        /// <summary>
        /// Sends the instance's input scanner (EOL resistance) tables, numbered in the order the server
        /// lists them. An instance without input scanners sends none.
        /// </summary>
        public async Task<bool> PushInputScannerTables(bool isForDb = false)
        {
            IEnumerable<InputScannerInfo> scanners;
            try
            {
                scanners = await MessagePump.WebClient.GetInputScannersAsync(AssignedToClient);
            }
            catch (Exception e) when (e is FailedOutcomeException || e is InvalidOperationException)
            {
                return true;
            }

            var op = true;
            var tableNumber = 0;
            foreach (var scanner in scanners)
            {
                if (op) op = await UpdateInputScannerPriority1101(tableNumber++, scanner, null, isForDb);
            }
            return op;
        }

        #endregion

        #region 113 - Monitor Point

        public async Task<bool> MonitorPointConfig113(DorveviaInputInfo input, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            if (input == null)
                return false;

            return await EnqueueCommand(new CommandEntry
            {
                Command = 113,
                CommandData = new CC_MP
                {
                    scp_number = (short)ScpId,
                    mp_number = (short)input.ControllerIndex,
                    sio_number = (short)input.SioNumber,
                    ip_number = (short)input.SioIndex,
                    mode = (short)input.LatchMode,
                    entry_delay = (short)(input.EntryDelay ?? 0),
                    exit_delay = (short)(input.ExitDelay ?? 0)
                },
                EventModel = new MonitorPointEvent { Input = input.CommonName },
                LinkedItems = new[] { input.AsObjectLink("Input") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        #endregion

        #region 115 - Access Control Reader record and its areas

        /// <summary>
        /// The reader record: the reader's own port, its strike, door contact and REX (-1 when it has
        /// none), timings and modes. Areas start at 0 (none); Local115UsedBy/Measure115UsedBy set them.
        /// </summary>
        private CC_ACR BuildAcr115(DorveviaReaderInfo reader, DorveviaInputInfo doorContact, DorveviaInputInfo rex, DorveviaOutputInfo strike)
        {
            var acr = new CC_ACR
            {
                scp_number = (short)ScpId,
                lastModified = 0,
                acr_number = (short)reader.ControllerIndex,
                access_cfg = 0,
                rdr_sio = (short)reader.SioNumber,
                rdr_number = (short)reader.SioIndex,
                strk_sio = (short)(strike?.SioNumber ?? -1),
                strk_number = (short)(strike?.SioIndex ?? -1),
                strike_t_min = (short)reader.NormalGrantAccessTime,
                strike_t_max = (short)reader.ExtendedGrantAccessTime,
                strike_mode = (short)reader.StrikeMode,
                door_sio = (short)(doorContact?.SioNumber ?? -1),
                door_number = (short)(doorContact?.SioIndex ?? -1),
                dc_held = (short)reader.DoorHeldTime,
                dc_held2 = (short)reader.DoorPreHeldTime,
                rex0_sio = (short)(rex?.SioNumber ?? -1),
                rex0_number = (short)(rex?.SioIndex ?? -1),
                apb_mode = (short)reader.DorveviaAntiPassbackType,
                apb_delay = (short)reader.AntiPassbackTimeout,
                apb_in = 0,
                apb_to = 0,
                offline_mode = (short)reader.OfflineAccessMethod,
                default_mode = (short)reader.DorveviaReaderAccessMethod
            };
            acrCommands[reader.Key ?? string.Empty] = acr;
            return acr;
        }

        /// <summary>
        /// Sends the reader record again with areaIndex as the area its door leads into.
        /// </summary>
        private async Task<bool> Local115UsedBy(DorveviaReaderInfo reader, int areaIndex, DateTime? lastUpdatedOn, bool isForDb)
        {
            var acr = acrCommands.GetOrAdd(reader.Key ?? string.Empty, k => BuildAcr115(reader, null, null, null));
            acr.apb_to = (short)areaIndex;
            return await EnqueueCommand(new CommandEntry { Command = 115, CommandData = acr, EventModel = new ACR115Command { ACR = reader }, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        /// <summary>
        /// Sends the reader record again with areaIndex as the area whose occupancy it counts.
        /// </summary>
        private async Task<bool> Measure115UsedBy(DorveviaReaderInfo reader, int areaIndex, DateTime? lastUpdatedOn, bool isForDb)
        {
            var acr = acrCommands.GetOrAdd(reader.Key ?? string.Empty, k => BuildAcr115(reader, null, null, null));
            acr.apb_in = (short)areaIndex;
            return await EnqueueCommand(new CommandEntry { Command = 115, CommandData = acr, EventModel = new ACR115Command { ACR = reader }, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        #endregion

        #region 3323 - Card Use Limit

        public async Task<bool> SetCardholderUseLimit3323(long cardNumber, int useLimit)
        {
            return await EnqueueCommand(new CommandEntry
            {
                Command = 3323,
                CommandData = new CC_USELIMITI64 { scp_number = (short)ScpId, cardholder_id = cardNumber, use_limit = (short)useLimit }
            });
        }

        #endregion

        #region Database queue (image "DorveviaDatabase" on the controller)

        /// <summary>
        /// Stores the commands the database push prepared for this controller (compressed JSON),
        /// replacing any stored queue.
        /// </summary>
        private async Task SaveQueueToDatabase()
        {
            if (!ControllerDatabaseUpdates.TryGetValue(MacAddress, out var queue))
                queue = new ConcurrentQueue<CommandQueueEntry>();

            var json = JsonConvert.SerializeObject(queue.ToList(), QueueJsonSettings);
            var image = new ImageInfo
            {
                CommonName = "DorveviaDatabase",
                Category = "DorveviaDatabase",
                Image = DataHelpers.CompressBytes(Encoding.UTF8.GetBytes(json))
            };
            await MessagePump.WebClient.AddImageToObjectAsync(ControllerModel, image, true);
        }

        /// <summary>
        /// The stored database queue, or null when the controller has none.
        /// </summary>
        private async Task<Queue<CommandQueueEntry>> GetQueueFromDatabase()
        {
            ImageInfo image;
            try
            {
                image = await MessagePump.WebClient.GetImageByCategoryAsync(ControllerModel, "DorveviaDatabase");
            }
            catch (FailedOutcomeException)
            {
                return null;
            }

            if (image?.Image == null || image.Image.Length == 0)
                return null;

            var json = Encoding.UTF8.GetString(DataHelpers.DecompressBytes(image.Image));
            var entries = JsonConvert.DeserializeObject<List<CommandQueueEntry>>(json, QueueJsonSettings);
            return entries == null ? null : new Queue<CommandQueueEntry>(entries);
        }

        #endregion
    }
}
