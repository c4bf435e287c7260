/*
 * Translates one reader description into a CC_RDR record, queues it as command 112 through
 * EnqueueCommand and returns whether it was queued. The reader's concrete subtype decides the
 * fields: Aperio, Ad400, Le and OSDP readers each take their own branches. OSDP readers are
 * handled last, so their settings replace the generic keypad and format values computed first.
 */
namespace Lanmerel.Keep.Dorvevia
{
    using System;
    using System.Threading.Tasks;

    using Lanmerel.Keep.WebApi.Model;

    using global::Dorvevia.ScpdNet.Wrapper;

    using Events;
    using WebApi.Wrapper;

    /// <summary>
    /// Defines the StateMachine.Reader and related members.
    /// The code in this file specifically concerns managing Readers on a DorveviaController.
    /// For example, readers process badge interactions to decide whether a cardholder can enter through a door.
    /// </summary>
    public partial class StateMachine
    {
        /// <summary>
        /// The reader must not be null because it is dereferenced straight away; lastUpdateOn and
        /// isForDb are only passed through to the queued entry.
        /// </summary>
        private async Task<bool> QueueReader(DorveviaReaderInfo reader, DateTime? lastUpdateOn, bool isForDb)
        {

            var readerType = (short)reader.DorveviaReaderType;
            // Aperio readers always get format 0. For other readers the type picks the value: for
            // example type 3 gives 30 and type 5 gives 102, and any type not listed, including 1,
            // falls back to 0.
            var readerFormat = reader as AperioReaderInfo != null
                ? 0
                : readerType == 0
                    ? 1
                    : readerType == 3
                        ? 30
                        : readerType == 2
                            ? 31
                            : readerType == 4
                                ? 38
                                : readerType == 5
                                    ? 102
                                    : readerType == 6
                                        ? 230
                                        : 0;

            var ad400Reader = reader as Ad400ReaderInfo;
            // Ad400 readers use their own lock keypad type, and Aperio and Le readers get 0. All
            // others take DorveviaKeypadType with 1 and 2 swapped, so 1 is sent as 2 and 2 as 1,
            // while any other value passes through unchanged.
            var keypadType = ad400Reader != null
                ? (short)ad400Reader.LockKeypadType
                : reader as AperioReaderInfo != null || reader as LeReaderInfo != null
                    ? (short)0
                    : (short)reader.DorveviaKeypadType == 1
                        ? (short)2
                        : (short)reader.DorveviaKeypadType == 2
                            ? (short)1
                            : (short)reader.DorveviaKeypadType;

            // LED drive mode is 0 for Aperio and 0x07 for OSDP. Otherwise it depends on the format
            // above: 38 or more gives 0 and lower gives 0x01, so an unlisted type with format 0
            // gets 0x01.
            var readerData = new CC_RDR
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                sio_number = (short)reader.SioNumber,
                reader = (short)reader.SioIndex,
                dt_fmt = (short)readerFormat,
                keypad_mode = keypadType,
                led_drive_mode = (short)(reader as AperioReaderInfo != null
                                        ? 0
                                        : reader as OsdpReaderInfo != null ? 0x07 : (readerFormat >= 38 ? 0 : 0x01)),
                osdp_flags = 0
            };

            var osdpConnectData = reader as OsdpReaderInfo;
            if (osdpConnectData != null)
            {
                // OSDP readers override the keypad mode and data format set above; a nonzero
                // AssuranceProfile selects 0x4 and zero selects 0.
                readerData.keypad_mode = 0;
                readerData.dt_fmt = osdpConnectData.AssuranceProfile == 0 ? (short)0 : (short)0x4;

                // With default parameters osdp_flags stays 0. Otherwise it is summed from a baud
                // code in the low bits, an address code and a secure channel bit.
                if (osdpConnectData.UseDefaultParameters)
                {
                    readerData.osdp_flags = 0;
                }
                else
                {
                    OsdbBaudRates baudRate = osdpConnectData.BaudRate;
                    switch (baudRate)
                    {
                        case OsdbBaudRates.BaudRate9600:
                            {
                                readerData.osdp_flags = 0x01;
                            }
                            break;

                        case OsdbBaudRates.BaudRate19200:
                            {
                                readerData.osdp_flags = 0x02;
                            }
                            break;

                        case OsdbBaudRates.BaudRate38400:
                            {
                                readerData.osdp_flags = 0x03;
                            }
                            break;

                        case OsdbBaudRates.BaudRate115200:
                            {
                                readerData.osdp_flags = 0x04;
                            }
                            break;

                        case OsdbBaudRates.AutoBaudDetection:
                            {
                                readerData.osdp_flags = 0x07;
                            }
                            break;

                        // Unrecognized baud values use the same code as 115200.
                        default:
                            {
                                readerData.osdp_flags = 0x04;
                            }
                            break;
                    }

                    // see if we need to update Address
                    var addr = osdpConnectData.OsdpAddress;
                    // Addresses 1 to 3 add 0x20 per step, and address 0 or any other address adds
                    // nothing. For example, 38400 baud with address 2 and secure channel gives
                    // 0x03 + 0x40 + 0x80 = 0xC3.
                    switch (addr)
                    {
                        default:
                            break;
                        case 0:
                            break;
                        case 1:
                            readerData.osdp_flags += 0x20;
                            break;
                        case 2:
                            readerData.osdp_flags += 0x40;
                            break;
                        case 3:
                            readerData.osdp_flags += 0x60;
                            break;
                    }

                    // see if we need to update SecureChannel
                    if (osdpConnectData.UseSecureChannel)
                    {
                        readerData.osdp_flags += 0x80;
                    }
                }
            }

            var queued = await EnqueueCommand(new CommandEntry
            {
                Command = 112,
                CommandData = readerData,
                LastUpdatedOn = lastUpdateOn,
                IsForDatabasePreparation = isForDb
            });
            return queued;
        }
    }
}
