/*
 * Builds maintenance and time-zone commands for one controller. Most public methods fill a wrapper
 * CC_ struct from ScpId and their arguments, wrap it in a CommandEntry with a command number, and
 * return the bool that EnqueueCommand gives back. Many entries also carry an event model and an
 * object link to the reader, downstream or schedule involved, so the command can be tied to that
 * item. The configuration commands pass LastUpdatedOn and IsForDatabasePreparation through
 * unchanged. Firmware downloads build file paths under the application's DorveviaFirmware folder
 * from the target's type name. GetPropeties and the char-array helpers are static routines that
 * fill struct fields.
 */
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;
using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Text;
using System.Threading.Tasks;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        #region Maintenance/Initializatino Commands
        
        #region 303 - Set Transaction Log Index

        /// <summary>
        /// The set transaction log index 303.
        /// </summary>
        /// <param name="tranIndex">
        /// The tran index.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SetTransactionLogIndex303(int tranIndex)
        {
            // The index is packed with this controller's ScpId, narrowed to short, into the
            // command 303 payload.
            CC_TRANINDEX transactionLog = new CC_TRANINDEX
            {
                scp_number = (short)ScpId,
                tran_index = tranIndex
            };

            // The caller gets the EnqueueCommand result unchanged, so false means the entry was
            // not accepted.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 303,
                CommandData = transactionLog
            });
        }

        #endregion

        #region 203 - Shutdown Controller

        /// <summary>
        /// The shutdown 203 command.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> Shutdown203()
        {
            // Command 203 carries no payload; only the command number identifies the request.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 203,
                CommandData = null
            });
        }

        #endregion

        #region 331 - Simulate Card Read

        /// <summary>
        /// The simulate card read 331 command.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="asAtTime">
        /// The as at time.
        /// </param>
        /// <param name="cardFormatIndex">
        /// The card format index.
        /// </param>
        /// <param name="cardFormat">
        /// The card format.
        /// </param>
        /// <param name="facilityCode">
        /// The facility code.
        /// </param>
        /// <param name="enteredCardNumber">
        /// The entered card number.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SimulateCardRead331(
            DorveviaReaderInfo reader,
            DateTime? asAtTime,
            int cardFormatIndex,
            CardFormatInfo cardFormat,
            int facilityCode,
            long enteredCardNumber)
        {
            // Builds the simulated read. The reader is addressed by its ControllerIndex and the
            // format by the caller's index, while nIssueCode and nCommand are fixed at 0 and 1.
            CC_CARD_SIM cardSim = new CC_CARD_SIM
            {
                nScp = (short)ScpId,
                e_time = asAtTime == null ? -1 : (int)asAtTime.Value.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
                nAcr = (short)reader.ControllerIndex,
                nFmtNum = (short)cardFormatIndex,
                nFacilityCode = facilityCode,
                nCardholderId = enteredCardNumber,
                nIssueCode = 0,
                nCommand = 1
            };

            // The event model records readable names and the card values, so the logged event does
            // not depend on the raw indexes in the payload.
            if (await EnqueueCommand(new CommandEntry
            {
                Command = 331,
                CommandData = cardSim,
                EventModel = new SimualteCardEvent
                {
                    Reader = reader.CommonName,
                    CardFormat = cardFormat.CommonName,
                    EncodedCardNumber = enteredCardNumber,
                    FacilityCode = facilityCode
                },
                LinkedItems = new[]
                {
                    reader.AsObjectLink("Reader")
                }
            }))
            {
                // Success is reported without logging; only a rejected enqueue is logged.
                return true;
            }

            // Logs the assigned client's name, or null if there is no client, together with the
            // MAC address, so the failure can be traced to a controller.
            Log.Error("{instance}/{macAddress} Unable to send Simulate Card Read  to controller", AssignedToClient?.CommonName, MacAddress);
            // Callers can tell a refused simulation from a sent one only by this false.
            return false;
        }
        #endregion

        #region 403 - SIO Comm Driver Report

        /// <summary>
        /// The sio comm driver report 403.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SIOCommDriverReport403()
        {
            // The report request needs only the controller number; no SIO or driver is picked
            // here.
            CC_MSP1SRQ sioCommDriverReport = new CC_MSP1SRQ
            {
                scp_number = (short)ScpId
            };

            // Sent as command 403 with no event model or links, so nothing is tied to a specific
            // item.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 403,
                CommandData = sioCommDriverReport
            });
        }

        #endregion

        #region 328 - SIO Firmware Download

        /// <summary>
        /// The sio firmware download 328.
        /// </summary>
        /// <param name="downstream">
        /// The downstream.
        /// </param>
        /// <param name="isSeries3">
        /// The is series 3.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SIOFirmwareDownload328(DorveviaDownstreamInfo downstream, bool isSeries3 = false)
        {
            // A null downstream returns false without enqueueing anything.
            if (downstream == null)
                return false;

            // Firmware files are expected under a "DorveviaFirmware" folder next to the
            // application.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveviaFirmware");

            // The file name is built up in stages: type-derived stem, an optional "_3" suffix,
            // then the extension.
            StringBuilder filename = new StringBuilder();
            // The stem is the runtime type name with every "Info" removed, so Pim400Info becomes
            // "Pim400" and Mr52Info becomes "Mr52".
            filename.Append(downstream.GetType().Name.Replace("Info", ""));

            // PIM400 and NDE gateway downstreams take a .hex file and the command 336 struct
            // instead of the .aax path below, and return early.
            if (downstream is Pim400Info || downstream is NdeGatewayInfo)
            {
                // For these two types the version and isSeries3 are ignored, so no "_3" suffix is
                // ever added.
                filename.Append(".hex");
                // path is reassigned to the full file path here because this branch returns and
                // never reaches the later Path.Combine.
                path = Path.Combine(
                    path,
                    filename.ToString());

                // rdr_list is 0 here, unlike ReaderFirmwareDownload336, which sets one bit for a
                // single reader.
                var sioReaderFirmware = new CC_SIO_RDR_HEX
                {
                    scp_number = (short)ScpId,
                    sio_number = (short)downstream.SioNumber,
                    file_name = StringToCharArray(path, 200),
                    rdr_list = 0,
                    target_type = downstream is Pim400Info ? (short)4 : // Command to download PIM400 firmware
                    (short)9,                                           // Command to download NDE Gateway firmware
                };

                // Although the method is named for 328, this branch enqueues command 336, matching
                // the struct it filled.
                return await EnqueueCommand(new CommandEntry
                {
                    Command = 336,
                    CommandData = sioReaderFirmware,
                    EventModel = new CommandEventModel("Download Downstream Firmware"),
                    LinkedItems = new[]
                    {
                        downstream.AsObjectLink("Downstream")
                    }
                });
            }
            // The "_3" suffix is added when Version starts with "3" or isSeries3 is set, except
            // for Rim2EInfo; a null Version counts as not series 3. For example, Mr52Info with
            // Version "3.1" gives "Mr52_3.aax", and with "2.0" gives "Mr52.aax".
            if (((downstream.Version?.StartsWith("3") ?? false) || isSeries3) && !(downstream is Rim2EInfo))
            {
                //Rim-2 SIOs do not have an aax file, and return an error when attempting to download as one
                filename.Append("_3");
            }
            // Every non-hex download ends in .aax, Rim2E included.
            filename.Append(".aax");

            // Unlike the hex branch, path is still the folder here, so the file name is combined
            // with it inline; the full path is passed with a length of 200.
            CC_SIOHEX sioFirmware = new CC_SIOHEX
            {
                scp_number = (short)ScpId,
                sio_number = (short)downstream.SioNumber,
                file_name = StringToCharArray(Path.Combine(path, filename.ToString()), 200)
            };

            // Sent as command 328, with the same event text and Downstream link as the hex branch.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 328,
                CommandData = sioFirmware,
                EventModel = new CommandEventModel("Download Downstream Firmware"),
                LinkedItems = new[]
                {
                    downstream.AsObjectLink("Downstream")
                }
            });
        }

        #endregion

        #region 336 - Reader Firmware Download

        /// <summary>
        /// The reader firmware download 336.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> ReaderFirmwareDownload336(DorveviaReaderInfo reader)
        {
            // Given the operator precedence, this returns false for a null reader and for any
            // reader that is neither an NdeReaderInfo nor an Ad400ReaderInfo.
            if (reader == null ||
                !(reader is NdeReaderInfo) &&
                !(reader is Ad400ReaderInfo))
                return false;

            // The file is the type name without "Info" plus ".hex" in the firmware folder, for
            // example "NdeReader.hex" for an NdeReaderInfo.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveviaFirmware", reader.GetType().Name.Replace("Info", "") + ".hex");

            // rdr_list selects one reader on the SIO as a single bit, 2 to the power of SioIndex,
            // so SioIndex 0 gives 1 and SioIndex 3 gives 8. target_type is 0x06 for NDE readers
            // and 0x03 for the Ad400 case.
            var sioFirmware = new CC_SIO_RDR_HEX
            {
                scp_number = (short)ScpId,
                sio_number = (short)reader.SioNumber,
                file_name = StringToCharArray(path, 200),
                rdr_list = (int)Math.Pow(2, reader.SioIndex),
                target_type = reader is NdeReaderInfo ? (short)0x06 : (short)0x03
            };

            // The entry is linked to the reader rather than its downstream, although the event
            // text names downstream firmware.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 336,
                CommandData = sioFirmware,
                EventModel = new CommandEventModel("Download Downstream Firmware"),
                LinkedItems = new[]
                {
                    reader.AsObjectLink("Reader")
                }
            });
        }

        #endregion

        #region 109 - SIO Panels Command

        /// <summary>
        /// The sio panels cmd 109.
        /// </summary>
        /// <param name="interf">
        /// The interf.
        /// </param>
        /// <param name="enable">
        /// The enable flag.
        /// </param>
        /// <param name="isForDb">
        /// True indicated the request is for database preparation; otherwise false
        /// </param>
        /// <param name="lastUpdatedOn">
        /// time stamp of the last update on this controller
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SIOPanelsCmd109(DorveviaDownstreamInfo interf, int enable, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // -1 is sent when there is no next input downstream, either because no link exists or
            // because no downstream in Downstreams has the linked key.
            var nextInputDownstreamNumber = -1;
            // SingleOrDefault throws InvalidOperationException if the interface has more than one
            // NextInputDownstream link, or if Downstreams holds more than one item with the linked
            // key.
            var nextInputDownstreamLink = interf.ObjectLinks.SingleOrDefault(x => x.Relation == "NextInputDownstream");
            if (nextInputDownstreamLink != null)
                nextInputDownstreamNumber = Downstreams.SingleOrDefault(x => x.Key == nextInputDownstreamLink.LinkedObjectKey)?.SioNumber ?? -1;

            // The output chain is resolved the same way as the input chain, from the
            // NextOutputDownstream link, with -1 when unresolved.
            var nextOutputDownstreamNumber = -1;
            var nextOututDownstreamLink = interf.ObjectLinks.SingleOrDefault(x => x.Relation == "NextOutputDownstream");
            if (nextOututDownstreamLink != null)
                nextOutputDownstreamNumber = Downstreams.SingleOrDefault(x => x.Key == nextOututDownstreamLink.LinkedObjectKey)?.SioNumber ?? -1;

            // The lookup is by exact runtime type name, so a subclass of a listed type gets the
            // default row. The result is consumed as [model, inputs, outputs, readers].
            var sioProperties = GetPropeties(interf.GetType().Name);

            // Channel 1 is used for MS_ACSInfo interfaces, and 2 when the controller is MS_ICSInfo
            // and the interface is on driver 0. Every other case uses 0, and the same value is
            // used for both directions.
            var communicationChannel = interf is MS_ACSInfo ? 1 :
                ControllerModel is MS_ICSInfo && interf.DriverNumber == 0 ? 2 : // RIM-2 conenct to main channel
                    0;

            // lastModified, revision and ser_num_low are sent as 0, ser_num_high as -1, and
            // nSioNextRdr as -1, whatever the interface.
            CC_SIO sIOPanel = new CC_SIO
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                sio_number = (short)interf.SioNumber,
                nInputs = sioProperties[1],
                nOutputs = sioProperties[2],
                nReaders = sioProperties[3],
                model = sioProperties[0],
                revision = 0,
                ser_num_low = 0,
                ser_num_high = -1,
                enable = (short)enable,
                port = (short)interf.DriverNumber,
                channel_out = (short)communicationChannel,
                channel_in = (short)communicationChannel,
                address = (short)(interf.GetType().IsAssignableFrom(typeof(Mr51EInfo)) ||
                                  interf.GetType().IsAssignableFrom(typeof(Ac_1Info)) ||
                                  interf.GetType().IsAssignableFrom(typeof(Ac_1PInfo))
                    ? 0
                    : interf.PanelAddress), // RS-485 address
                e_max = 3,
                flags = 0,
                nSioNextIn = (short)nextInputDownstreamNumber,
                nSioNextOut = (short)nextOutputDownstreamNumber,
                nSioNextRdr = -1
            };

            // Carries LastUpdatedOn and IsForDatabasePreparation, but no event model or links.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 109,
                CommandData = sIOPanel,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// The get propeties.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The <see cref="short[]"/>.
        /// </returns>
        private static short[] GetPropeties(string type)
        {
            // Each row is {model, nInputs, nOutputs, nReaders} in the order SIOPanelsCmd109 reads
            // them. Names sharing a case get identical rows.
            switch (type)
            {
                // The two 1501 on-board names share one row.
                case "Ep1501OnBoardInfo":
                case "Lp1501OnBoardInfo":
                    return new short[] { 0x58, 2, 2, 2 };

                // The Ep1502 and Lp3202 on-board names share one row.
                case "Ep1502OnBoardInfo":
                case "Lp3202OnBoardInfo":
                    return new short[] { 0x55, 8, 4, 2 };

                // Each single case below gives its own model byte and I/O counts.
                case "Mr50Info":
                    return new short[] { 0x50, 2, 2, 1 };

                case "Mr52Info":
                    return new short[] { 0x54, 8, 6, 2 };

                case "Mr51EInfo":
                    return new short[] { 0x57, 4, 2, 2 };

                case "Mr16InInfo":
                    return new short[] { 0x51, 16, 2, 0 };

                case "Mr16OutInfo":
                    return new short[] { 0x52, 0, 16, 0 };

                // The Ep4502 and Lp4502 on-board names share one row; the counts match the 1502
                // row but the model differs.
                case "Ep4502OnBoardInfo":
                case "Lp4502OnBoardInfo":
                    return new short[] { 0x56, 8, 4, 2 };

                case "FnM510InInfo":
                    return new short[] { 0x49, 10, 0, 0 };

                case "FnM52RpInfo":
                    return new short[] { 0x47, 4, 6, 2 };

                case "FnM52SrpInfo":
                    return new short[] { 0x48, 4, 6, 2 };

                case "FnM516DoInfo":
                    return new short[] { 0x4a, 0, 16, 0 };

                case "FnM516DorInfo":
                    return new short[] { 0x4b, 0, 16, 0 };

                case "FnM58RpInfo":
                    return new short[] { 0x4c, 16, 8, 8 };

                case "FnM5_2KInfo":
                    return new short[] { 0x4d, 18, 12, 4 };

                // Pw5K1R1Info and Pro32R1Info share one row.
                case "Pw5K1R1Info":
                case "Pro32R1Info":
                    return new short[] { 0x21, 2, 2, 1 };

                case "Pw6K1R2Info":
                    return new short[] { 0x22, 8, 6, 2 };

                case "Pw6K1InInfo":
                    return new short[] { 0x23, 16, 2, 0 };

                case "Pw6K1OutInfo":
                    return new short[] { 0x24, 0, 16, 0 };

                case "AperioHubInfo":
                    return new short[] { 0x37, 24, 8, 8 };

                // Pim400Info and NdeGatewayInfo also have a .hex firmware path in
                // SIOFirmwareDownload328.
                case "Pim400Info":
                    return new short[] { 0x65, 32, 16, 16 };

                case "NdeGatewayInfo":
                    return new short[] { 0x66, 20, 10, 10 };

                case "Ac_1PInfo":
                    return new short[] { 0x91, 5, 2, 1 };

                case "Ac_1Info":
                    return new short[] { 0x90, 3, 2, 1 };

                case "FnNl4Info":
                    return new short[] { 0x6C, 48, 48, 0 };

                case "MS_ACSInfo":
                    return new short[] { 0x8c, 8, 4, 4 };

                case "MS_I8SInfo":
                    return new short[] { 0x8d, 8, 0, 0 };

                case "MS_R8SInfo":
                    return new short[] { 0x8e, 0, 8, 0 };

                // KoneInfo reports zero inputs, outputs and readers.
                case "KoneInfo":
                    return new short[] { 0xaa, 0, 0, 0 };

                case "Pro32R2Info":
                    return new short[] { 0xdd, 8, 6, 2 };

                case "Pro32InInfo":
                    return new short[] { 0xde, 16, 2, 0 };

                case "Pro32OutInfo":
                    return new short[] { 0xdf, 0, 16, 0 };

                case "Rim2EInfo":
                    return new short[] { 0x8f, 6, 4, 4 };

                // An unknown name gets model -1 and zero I/O counts instead of an exception, so
                // the command is still built and enqueued.
                default:
                    return new short[] { -1, 0, 0, 0 };
            }
        }

        #endregion

        #region 404 - SIO Status

        /// <summary>
        /// The sio status request 404.
        /// </summary>
        /// <param name="panelAddress">
        /// The panel address.
        /// </param>
        /// <param name="numInterfaces">
        /// The num interfaces.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> SIOStatusRequest404(int panelAddress, int numInterfaces)
        {
            // first and count give a range of panels starting at panelAddress, both narrowed to
            // short.
            CC_SIOSRQ sioStatusRequest = new CC_SIOSRQ
            {
                scp_number = (short)ScpId,
                first = (short)panelAddress,
                count = (short)numInterfaces
            };

            // Sent as command 404 with no event or links.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 404,
                CommandData = sioStatusRequest
            });
        }

        #endregion

        #region 334 - Temporary Reader (or Door) Mode

        /// <summary>
        /// The temporary acr mode 334.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="acrMode">
        /// The acr mode.
        /// </param>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> TemporaryACRMode334(DorveviaReaderInfo reader, int? acrMode = null, int time = 0)
        {
            // Maps the caller's mode to the controller's access method: 0→5, 1→6, 2 or 7→7, 3→8,
            // 4→4, 5→2, 6→3, anything else→1. A null mode gives 0. The comparisons use the value
            // cast to short.
            int accessMethod = acrMode.HasValue ? (short)((short)acrMode.Value == 0 ? 5 :
                (short)acrMode.Value == 1 ?
                    6 :
                    (short)acrMode.Value == 2 || (short)acrMode.Value == 7 ?
                        7 :
                        (short)acrMode.Value == 3 ?
                            8 :
                            (short)acrMode.Value == 4 ?
                                4 :
                                (short)acrMode.Value == 5 ? 2 : (short)acrMode.Value == 6 ? 3 : 1) : 0;
            // When acrMode is null, time is forced to 0, so a reset is sent with mode 0 and time 0
            // whatever time was passed.
            CC_TEMP_ACR_MODE tempAcrMode = new CC_TEMP_ACR_MODE
            {
                scp_number = (short)ScpId,
                acr_number = (short)reader.ControllerIndex,
                acr_mode = (short)accessMethod,
                time = acrMode.HasValue ? (short)time : (short)0
            };

            return await EnqueueCommand(new CommandEntry
            {
                Command = 334,
                CommandData = tempAcrMode,
                EventModel = new TemporaryReaderModeEvent
                {
                    Reader = reader.CommonName,
                    Mode = accessMethod != 0 ? accessMethod.ToDorveviaReaderAccessMethods() : "Reset"
                },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }

        /// <summary>
        /// The temporary acr mode 334 seconds.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="acrMode">
        /// The acr mode.
        /// </param>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> TemporaryACRMode334Seconds(DorveviaReaderInfo reader, int? acrMode, int time)
        {
            // Uses the same mode mapping as TemporaryACRMode334, so any change there must be
            // copied here.
            int accessMethod = acrMode.HasValue ? (short)((short)acrMode.Value == 0 ? 5 :
                (short)acrMode.Value == 1 ?
                    6 :
                    (short)acrMode.Value == 2 || (short)acrMode.Value == 7 ?
                        7 :
                        (short)acrMode.Value == 3 ?
                            8 :
                            (short)acrMode.Value == 4 ?
                                4 :
                                (short)acrMode.Value == 5 ? 2 : (short)acrMode.Value == 6 ? 3 : 1) : 0;

            // The sum passes short.MaxValue, so the cast wraps while keeping the bit pattern. For
            // example, 30 seconds gives 49182, which is stored as -16354 (0xC01E). A null mode
            // still sends 49152 with mode 0. Times from 0 to 16383 leave the two top bits as
            // added.
            CC_TEMP_ACR_MODE tempAcrMode = new CC_TEMP_ACR_MODE
            {
                scp_number = (short)ScpId,
                acr_number = (short)reader.ControllerIndex,
                acr_mode = (short)accessMethod,
                time = (short)((acrMode.HasValue ? time : 0) + 49152) // +49152 for seconds instead of minutes
            };

            // The event text is chosen as in the minute-based method; the event does not record
            // whether the time is in seconds.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 334,
                CommandData = tempAcrMode,
                EventModel = new TemporaryReaderModeEvent
                {
                    Reader = reader.CommonName,
                    Mode = accessMethod != 0 ? accessMethod.ToDorveviaReaderAccessMethods() : "Reset"
                },
                LinkedItems = new[] { reader.AsObjectLink("Reader") }
            });
        }
        #endregion
        #endregion

        #region Timezone Commands

        #region 314 - Time Zone Control

        /// <summary>
        /// The time zone control 314.
        /// </summary>
        /// <param name="schedule">
        /// The schedule.
        /// </param>
        /// <param name="command">
        /// The command.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> TimeZoneControl314(ScheduleInfo schedule, int command)
        {
            // The schedule's Index is used as the time-zone number on the controller.
            CC_TZCOMMAND timeZoneControl = new CC_TZCOMMAND
            {
                scp_number = (short)ScpId,
                tz_number = (short)schedule.Index,
                command = (short)command
            };

            // The event records the raw command number as text, not a name for it.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 314,
                CommandData = timeZoneControl,
                EventModel = new TimeZoneControl
                {
                    Schedule = schedule.CommonName,
                    Command = command.ToString()
                },
                LinkedItems = new[]
                {
                    schedule.AsObjectLink("Schedule")
                }
            });
        }

        #endregion

        #region 1103 - Time Zones

        /// <summary>
        /// The time zones 1103.
        /// </summary>
        /// <param name="schedule">
        /// The schedule.
        /// </param>
        /// <param name="holidays">
        /// The holidays.
        /// </param>
        /// <param name="lastUpdatedOn">
        /// time stamp of the last update on this controller
        /// </param>
        /// <param name="isForDb">
        /// True indicated the request is for database preparation; otherwise false
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> TimeZones1103(ScheduleInfo schedule, IEnumerable<HolidayInfo> holidays, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // Sized for the twelve interval slots the legacy payload fills.
            List<tz_int> interval = new List<tz_int>(12);

            // An always-on schedule is sent as mode 1 with zero intervals and no interval array,
            // and its durations and holidays are ignored.
            if (schedule.IsAlways)
            {
                // All Day Access
                CC_SCP_TZ timeZone1 = new CC_SCP_TZ
                {
                    lastModified = 0,
                    nScpID = (short)ScpId,
                    number = (short)schedule.Index,
                    mode = 1,
                    intervals = 0
                };

                // The all-day form returns here, before the holiday-2 opt-in is checked.
                return await EnqueueCommand(new CommandEntry
                {
                    Command = 1103,
                    CommandData = timeZone1,
                    EventModel = new TimeZoneEvent
                    {
                        Schedule = schedule.CommonName
                    },
                    LinkedItems = new[]
                    {
                        schedule.AsObjectLink("Schedule")
                    },
                    LastUpdatedOn = lastUpdatedOn,
                    IsForDatabasePreparation = isForDb
                });
            }

            // Clients that opt in are handed to TimeZonesV21103, and the holidays passed in are
            // not used.
            if (AssignedToClient.Holiday2OptIn)
            {
                /**
                 * We have the intention of using holidays2 (holiday array of 100) for clients
                 * which are configured to use it. This is the preferred method.
                 */
                return await TimeZonesV21103(schedule, lastUpdatedOn, isForDb);
            }

            /**
             * Below is the original logic, using the legacy holidays (holiday array of 11)
             */
            int cnt0 = 12;
            // tzcnt starts as the raw duration count but is replaced below by the number of
            // intervals actually built.
            int tzcnt = schedule.ScheduleDurations.Count();
            // The high byte starts fully set; each interval clears at most one bit in it.
            ushort holidayMask = 0xFF00;

            // A schedule with no durations skips building and gets twelve empty intervals with a
            // count of 0.
            if (tzcnt > 0)
            {
                // Intervals come from GetDurations, not directly from ScheduleDurations.
                var durations = GetDurations(schedule);

                // Add Schedule Durations
                if (durations.Count() <= 12)
                {
                    // If GetDurations yields more than twelve entries, none are added, so tzcnt
                    // becomes 0 and all twelve slots are sent empty.
                    foreach (var scheduleDuration in durations)
                    {
                        // The position of the duration's holiday in the holidays list chooses the
                        // bit to clear; -1 means no holiday with that key.
                        var index = holidays.ToList().FindIndex(x => x.Key == scheduleDuration.Holiday);

                        // A zero DayMask gives i_days 0 with no holiday bits. Otherwise, holiday
                        // positions 0 to 7 clear bit position+8. For example, position 2 gives
                        // 0xFF00 - 0x400 = 0xFB00, and DayMask 0x3E then gives 0xFB3E, which wraps
                        // negative as a short. Positions above 7 and -1 keep all eight high bits.
                        interval.Add(new tz_int
                        {
                            i_days = scheduleDuration.DayMask == 0
                            ? (short)0
                            : (short)(
                                scheduleDuration.DayMask +
                                ((index == -1 || index > 7) ? holidayMask : holidayMask - (ushort)Math.Pow(2, index + 8))
                                ),
                            i_start = (short)scheduleDuration.StartingAt.TotalMinutes,
                            i_end = (short)(
                                (int)scheduleDuration.Duration.TotalMinutes != 1439 && //Do not subtract a second if it is equal to a maxed out schedule interval
                                scheduleDuration.Duration > TimeSpan.Zero //Do not subtract a second if there is no interval, i.e. start and end time are the same
                                ? scheduleDuration.Duration.Add(TimeSpan.FromSeconds(-1)).TotalMinutes //Controller end times are at 1 second before the next hour/minute
                                : scheduleDuration.Duration.TotalMinutes)

                        });

                        // cnt0 counts the slots still free, so the padding loop can fill the rest.
                        cnt0--;
                    }
                }

                // The interval count sent is the number of intervals built, not the duration count
                // read earlier.
                tzcnt = interval.Count;
            }

            // Pads up to exactly twelve entries with zeroed intervals. For example, three
            // durations leave cnt0 at 9, and nine empty slots are added.
            for (; cnt0 != 0; cnt0--)
            {
                interval.Add(new tz_int { i_days = 0x00, i_start = 0x00, i_end = 0x00 });
            }

            // Without a one-off date, the schedule is a recurring daily time zone, sent as mode 2
            // under command 1103.
            if (!schedule.OneOffDate.HasValue)
            {
                // Normal Daily TimeZone
                CC_SCP_TZ timeZone1 = new CC_SCP_TZ
                {
                    lastModified = 0,
                    nScpID = (short)ScpId,
                    number = (short)schedule.Index,
                    mode = 2,
                    intervals = (short)tzcnt,
                    i = interval.ToArray()
                };

                // Returns the enqueue result; the one-off form below runs only when OneOffDate has
                // a value.
                return await EnqueueCommand(new CommandEntry
                {
                    Command = 1103,
                    CommandData = timeZone1,
                    EventModel = new TimeZoneEvent
                    {
                        Schedule = schedule.CommonName
                    },
                    LinkedItems = new[]
                    {
                        schedule.AsObjectLink("Schedule")
                    },
                    LastUpdatedOn = lastUpdatedOn,
                    IsForDatabasePreparation = isForDb
                });
            }

            // Exceptional Date
            CC_SCP_TZEX timeZoneEx = new CC_SCP_TZEX
            {
                nScpID = (short)ScpId,
                number = (short)schedule.Index,
                mode = 3,
                intervals = (short)tzcnt,
                i = interval.ToArray(),
                expTest = FillArray(schedule.OneOffDate.Value.ToString("yyyy-MM-dd").ToCharArray(), 32)
            };

            // A one-off date uses a different struct, mode 3 and command 2103. The date is sent as
            // its ten "yyyy-MM-dd" characters followed by zero characters, up to 32.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 2103,
                CommandData = timeZoneEx,
                EventModel = new TimeZoneEvent
                {
                    Schedule = schedule.CommonName
                },
                LinkedItems = new[]
                {
                    schedule.AsObjectLink("Schedule")
                },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }
        #endregion
        #endregion

        #region Utility Methods

        /// <summary>
        /// The fill existing array from string.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="existingArray">
        /// The existing array.
        /// </param>
        private static void FillExistingArrayFromString(string message, char[] existingArray)
        {
            // Copies up to the shorter of the two lengths. Slots past the end of message keep
            // their existing contents, and a longer message is cut off at the array's length.
            for (int i = 0; i < existingArray.Length; i++)
            {
                // Stops at the end of message instead of writing zero characters into the rest of
                // the array.
                if (i >= message.Length)
                    break;

                // Copying in place means the caller's array is changed; nothing new is returned.
                existingArray[i] = message[i];
            }
        }

        /// <summary>
        /// The fill array.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The <see cref="char[]"/>.
        /// </returns>
        private static char[] FillArray(char[] message, int length)
        {
            // The result always has exactly length elements, whatever the length of message.
            char[] outMessage = new char[length];

            // Each position past the end of message is set to char 0, and a longer message is
            // truncated. For example, a 10-character message with length 32 gives 10 characters
            // and 22 zero characters.
            for (int i = 0; i < length; i++)
            {
                if (i >= message.Length)
                {
                    outMessage[i] = (char)0;
                }
                else
                {
                    outMessage[i] = message[i];
                }
            }

            // The returned array is newly allocated, so the caller's input array is never changed.
            return outMessage;
        }
        #endregion
    }
}
