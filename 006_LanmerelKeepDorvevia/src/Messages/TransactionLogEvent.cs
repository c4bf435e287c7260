/*
 * Turns one controller transaction, carried in an SCPReplyMessage, into a message object that the
 * rest of the program can read without knowing the raw transaction layout. All the work happens in
 * the constructor. It first copies the controller id, the serial number and the transaction code,
 * and computes the UTC and local times, because almost every event model copies those two times.
 * It then walks an else-if chain on source type and transaction type, and each branch sets Source,
 * a SourceType label, the matching address property, a LookupCode and an EventModel. A null
 * EventModel means the transaction produced no event, and a LookupCode that no branch overwrites
 * keeps the generic form built from the raw numbers.
 */
using System;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Events;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    /// <summary>
    /// This class wraps a transaction reported in an SCPReplyMessage
    /// </summary>
    public class TransactionLogEvent : Message
    {
        /// <summary>
        /// Sets properties to match the corresponding fields of the transaction in the SCPReplyMessage object
        /// </summary>
        /// <param name="replyMessage">
        /// SCPReplyMessage object holding the transaction received from the controller
        /// </param>
        public TransactionLogEvent(SCPReplyMessage replyMessage)
        {
            // ScpId is assigned but not declared in this class, so it belongs to the Message base.
            // It comes from the reply message itself rather than from the transaction record. The
            // next two lines copy the raw serial number and transaction code, so both are kept
            // even when no branch below builds an event model.
            this.ScpId = replyMessage.SCPId;
            this.TransactionSerialNumber = replyMessage.tran.ser_num;
            this.TransactionCode = replyMessage.tran.tran_code;

            // Both times are computed before any branching because nearly every event model below
            // copies them in its initializer or in a shared stamping step. If these lines moved
            // after the branches, the models would carry default DateTime values instead of the
            // panel times.
            DateTime sCPTimeUTC = DataHelpers.ConvertSCPTimeToDateTimeUTC(replyMessage.tran.time);

            this.TransactionTimeUTC = sCPTimeUTC;
            // The local time is not derived from the UTC value. The raw transaction time goes,
            // with the controller id cast to short, through SCPDLL.GetScpLocalTime, and that
            // result passes through the non-UTC converter. The two properties therefore come from
            // two separate conversions of the same raw time.
            this.TransactionTimeLocal = DataHelpers.ConvertSCPTimeToDateTime(SCPDLL.GetScpLocalTime((short)replyMessage.SCPId, replyMessage.tran.time));

            // This default code is built from the raw source type, transaction type and code, so
            // "dorvevia:15-2-1" stands for source 15, type 2, code 1. The branches below overwrite
            // it with a fixed code where they know the event, and any branch that doesn't keep
            // this generic one.
            this.LookupCode = $"dorvevia:{replyMessage.tran.source_type}-{replyMessage.tran.tran_type}-{replyMessage.tran.tran_code}";

            // This is the first group: source type 0 with transaction type 1, or source type 2
            // with transaction type 7. Later groups are tested only when this condition fails, so
            // the order of the else-if chain decides which branch handles a combination.
            if ((replyMessage.tran.source_type == 0 && replyMessage.tran.tran_type == 1)
                || (replyMessage.tran.source_type == 2 && replyMessage.tran.tran_type == 7))
            {
                // Source and SourceType are set before the inner checks, so they stay filled even
                // when no model is built for this transaction.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "Controller";
                //C7 is a special case we need the source number here 
                if (replyMessage.tran.source_type == 2 && replyMessage.tran.tran_type == 7)
                {
                    // In the 2/7 case the source number, not the transaction code, picks the
                    // model: 0 gives tamper status and 1 gives battery status. Any other source
                    // number leaves EventModel null and keeps the generic lookup code built above.
                    switch (replyMessage.tran.source_number)
                    {
                        case 0:
                            // Only transaction code 3 reads as "Secure"; every other code,
                            // including 0 or values the controller may add, is reported as
                            // "Alarm".
                            this.EventModel = new ControllerTamperStatus()
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                Status = replyMessage.tran.tran_code == 3 ? "Secure" : "Alarm",
                            };
                            // This overwrites the generic code built from the raw numbers. The
                            // battery case below does the same with its own fixed code.
                            this.LookupCode = "dorvevia:controllerTamper";
                            break;
                        case 1:
                            // The helper's result is read by position: element 0 becomes
                            // FaultStatus and element 1 becomes BatteryStatus. It must therefore
                            // return at least two entries, or the initializer below throws
                            // IndexOutOfRangeException.
                            string[] controllerBatteryStatus = DataHelpers.GetControllerBatteryStatus(replyMessage.tran.cos.status);
                            this.EventModel = new ControllerBatteryStatus()
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                BatteryStatus = controllerBatteryStatus[1],
                                FaultStatus = controllerBatteryStatus[0]
                            };
                            this.LookupCode = $"dorvevia:controllerBattery";
                            break;
                    }
                }
                //C1,C2,C3,C4,C5,C6
                else if (replyMessage.tran.source_type == 0 && replyMessage.tran.tran_type == 1)
                {
                    // Here the transaction code picks the model. No case in this switch overwrites
                    // LookupCode, so these events keep the generic code, e.g. "dorvevia:0-1-5" for
                    // a saved configuration. Codes outside 1 to 7 leave EventModel null, while
                    // Source and SourceType stay set.
                    switch (replyMessage.tran.tran_code)
                    {
                        case 1:
                            // Each flag tests one bit of error_code, from the lowest bit up. For
                            // an error_code of 0x09 only bits 0x01 and 0x08 are set, so LossOfLock
                            // and PowerOnReset are true and the other six flags are false. Bits
                            // above 0x80 are not read.
                            this.EventModel = new PowerUpDiagnostics
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                LossOfLock = ((replyMessage.tran.sys.error_code) & 0x01) != 0,
                                LossOfClock = ((replyMessage.tran.sys.error_code) & 0x02) != 0,
                                ExternalReset = ((replyMessage.tran.sys.error_code) & 0x04) != 0,
                                PowerOnReset = ((replyMessage.tran.sys.error_code) & 0x08) != 0,
                                WatchdogTimer = ((replyMessage.tran.sys.error_code) & 0x10) != 0,
                                Software = ((replyMessage.tran.sys.error_code) & 0x20) != 0,
                                LowVoltage = ((replyMessage.tran.sys.error_code) & 0x40) != 0,
                                Fault = ((replyMessage.tran.sys.error_code) & 0x80) != 0,
                            };
                            break;
                        // Codes 2 and 3 share one model type; 2 yields "Offline" and 3 yields
                        // "Online".
                        case 2:
                        case 3:
                            this.EventModel = new HostComm
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                Status = replyMessage.tran.tran_code == 2 ? "Offline" : "Online",
                            };
                            break;
                        // Codes 4 and 7 both produce a bare SystemEvent that carries only the
                        // times. Consumers can tell them apart only through the generic lookup
                        // code, "dorvevia:0-1-4" versus "dorvevia:0-1-7".
                        case 4:
                            this.EventModel = new SystemEvent
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                            };
                            break;
                        // Codes 5 and 6 share a model; 5 is labelled "Configuration" and 6 is
                        // labelled "Card".
                        case 5:
                        case 6:
                            this.EventModel = new ConfigurationSaved
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                Configuration = replyMessage.tran.tran_code == 5 ? "Configuration" : "Card"
                            };
                            break;
                        case 7:
                            this.EventModel = new SystemEvent
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                            };
                            break;
                    }
                }
            }
            else if ((replyMessage.tran.source_type == 4 && replyMessage.tran.tran_type == 2)
                || ((replyMessage.tran.source_type == 5 || replyMessage.tran.source_type == 6) && replyMessage.tran.tran_type == 7))
            {
                // This is the second group: source type 4 with transaction type 2, or source types
                // 5 and 6 with transaction type 7. SIONumber repeats the source number so callers
                // can read it under either name. The models in this group set no times in their
                // initializers; they are all stamped once after the inner if-chain.
                this.Source = (int)replyMessage.tran.source_number;
                this.SIONumber = this.Source;
                this.SourceType = "Interface";
                // For source type 4 the model is created before the switch, and the cases only
                // fill Status and Reason through casts. A code outside 1 to 6 therefore still
                // yields an empty DownstreamCommEvent, which gets times but no status text.
                if (replyMessage.tran.source_type == 4) //SIO communication
                {
                    this.EventModel = new DownstreamCommEvent();
                    switch (replyMessage.tran.tran_code)
                    {
                        case 1: //Host Command 
                            ((DownstreamCommEvent)this.EventModel).Status = "Communication Disabled";
                            ((DownstreamCommEvent)this.EventModel).Reason = "Result of Host Command";
                            break;
                        case 2: //Offline:Timeout                                                                                    
                            ((DownstreamCommEvent)this.EventModel).Status = "Offline: timeout";
                            ((DownstreamCommEvent)this.EventModel).Reason = DataHelpers.GetSioOfflineReason(replyMessage.tran.s_comm.model);
                            break;
                        case 3://Offline:InvalidIdentification                         
                            ((DownstreamCommEvent)this.EventModel).Status = "Offline: Invalid Identification";
                            ((DownstreamCommEvent)this.EventModel).Reason = "Downstream type does not match";
                            break;
                        case 4: //Offline:CommandTooLong
                            ((DownstreamCommEvent)this.EventModel).Status = "Offline: Command too long";
                            ((DownstreamCommEvent)this.EventModel).Reason = "Command too long";
                            break;
                        // Reason becomes "Running in loader" when the model number is 16 and
                        // "Online" otherwise. ReportedVersion splits nFirmwareApp into bits 12–15,
                        // bits 4–11 and bits 0–3. For 0x1234 that gives 1, 0x23 = 35 and 4, so the
                        // version reads "1.35.4".
                        case 5: //Online
                            ((DownstreamCommEvent)this.EventModel).Status = "Online";
                            ((DownstreamCommEvent)this.EventModel).Reason = replyMessage.tran.s_comm.model == 16 ? "Running in loader" : "Online";
                            ((DownstreamCommEvent)this.EventModel).ReportedVersion = string.Format("{0}.{1}.{2}", (replyMessage.tran.s_comm.nFirmwareApp >> 12) & 0xF, (replyMessage.tran.s_comm.nFirmwareApp >> 4) & 0xFF, replyMessage.tran.s_comm.nFirmwareApp & 0xF);
                            break;
                        case 6: // 6 Firmware
                            // This case replaces the model created above. A serial number of -1
                            // swaps in a DownstreamFirmware, and any other value sets EventModel
                            // to null, so the transaction yields no event. The time stamping after
                            // this if-chain has to allow for that null.
                            if (replyMessage.tran.s_comm.ser_num == -1)  //new firmware is added result is returned without serial no.
                            {
                                this.EventModel = new DownstreamFirmware();
                            }
                            //else: response of previous firmware download state.: No message communicated to platform. Hence to be filtered here.
                            else
                            {
                                this.EventModel = null;
                            }
                            break;
                    }
                }
                else if (replyMessage.tran.source_type == 5) //SIO cabinet tamper diagnostics group
                {
                    // The nested conditionals map codes 1 to 4 to Disconnected, Unknown, Secure
                    // and Alarm. Every other code, including 0 and anything above 4, falls through
                    // to "Faulted".
                    this.EventModel = new DownstreamCabinetTamper()
                    {
                        Status = replyMessage.tran.tran_code == 1 ? "Disconnected" :
                        (replyMessage.tran.tran_code == 2 ? "Unknown" : (replyMessage.tran.tran_code == 3 ? "Secure" : // If '3', COS is OK
                        (replyMessage.tran.tran_code == 4 ? "Alarm" : "Faulted"))),
                    };
                }
                else if (replyMessage.tran.source_type == 6) //SIO power tamper diagnostics group
                {
                    // This uses the same code-to-text mapping as the cabinet tamper model, so both
                    // tamper kinds report the same wording for the same code. Neither branch
                    // overwrites LookupCode, so both keep the generic form.
                    this.EventModel = new DownstreamPowerTamper()
                    {
                        Status = replyMessage.tran.tran_code == 1 ? "Disconnected" : // COS Input Disconnected
                        (replyMessage.tran.tran_code == 2 ? "Unknown" : (replyMessage.tran.tran_code == 3 ? "Secure" : // If '3', COS is OK
                        (replyMessage.tran.tran_code == 4 ? "Alarm" : "Faulted"))),
                    };
                }

                // The null check is needed because the firmware case can clear EventModel; without
                // it that path would throw NullReferenceException. Every non-null model built in
                // this group gets both times here rather than in its own initializer.
                if (this.EventModel != null)
                {
                    this.EventModel.MessageTime = this.TransactionTimeLocal;
                    this.EventModel.MessageTimeUTC = this.TransactionTimeUTC;
                }

            }
            else if (replyMessage.tran.source_type == 9)
            {

                // This is the third group, reader transactions. ReaderUniqueAddress repeats the
                // source number. The switch on transaction type below picks the model, and many of
                // its paths overwrite LookupCode with a denied, granted or waiting code.
                this.Source = (int)replyMessage.tran.source_number;
                this.ReaderUniqueAddress = this.Source;
                this.SourceType = "Reader";
                // This time-stamped AccessEvent is a fallback. It survives when a full-card inner
                // switch matches no transaction code, or when an extended-feature case meets a
                // hardware type it does not handle. The default case replaces it with null.
                this.EventModel = new AccessEvent()
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                };
                switch (replyMessage.tran.tran_type)
                {
                    // For the binary format, the hex text is built from the raw bit array and its
                    // bit count. Reason is set after construction through an AccessEvent cast, and
                    // HexValues through an InvalidCardFormat cast, on the same object.
                    case 3: //Invalid card format, binary
                        this.LookupCode = "dorvevia:denied";
                        this.EventModel = new InvalidCardFormat
                        {
                            MessageTime = this.TransactionTimeLocal,
                            MessageTimeUTC = this.TransactionTimeUTC
                        };
                        ((AccessEvent)this.EventModel).Reason = "Invalid Card Format";
                        ((InvalidCardFormat)this.EventModel).HexValues = DataHelpers.GetHexData(replyMessage.tran.c_bin.bit_array, replyMessage.tran.c_bin.bit_count);
                        break;
                    // This matches the binary case, except that the text comes from the BCD digit
                    // array and digit count through the BCD helper.
                    case 4: //Invalid card format, BCD
                        this.LookupCode = "dorvevia:denied";
                        this.EventModel = new InvalidCardFormat
                        {
                            MessageTime = this.TransactionTimeLocal,
                            MessageTimeUTC = this.TransactionTimeUTC
                        };
                        ((AccessEvent)this.EventModel).Reason = "Invalid Card Format";
                        ((InvalidCardFormat)this.EventModel).HexValues = DataHelpers.GetBCDData(replyMessage.tran.c_bcd.bcd_array, replyMessage.tran.c_bcd.digit_count);
                        break;
                    case 5: //Full card
                        {
                            // The reason text is looked up once, before the inner switch, so all
                            // three outcomes share it. Codes 1, 3, 4, 5, 6, 9, 11, 12 and 13 mark
                            // the event denied, 2, 7 and 8 mark it granted, and 10 marks it
                            // waiting for a PIN. Any other code keeps the fallback AccessEvent and
                            // the generic lookup code.
                            string reason = DataHelpers.GetCardFullResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 9:
                                case 11:
                                case 12:
                                case 13:
                                    // In each full-card type the lookup code and the model are set
                                    // together in the same case. A code missing from every list
                                    // therefore changes neither of them.
                                    this.LookupCode = "dorvevia:denied";
                                    // PinOnly tests only the low seven bits of format_number.
                                    // Values 0x7F and 0xFF both give true and 0x7E gives false, so
                                    // the top bit has no effect. The same test repeats in every
                                    // card branch below.
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_full.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_full.facility_code,
                                        FloorNumber = replyMessage.tran.c_full.floor_number,
                                        Reason = reason,
                                        PinOnly = ((replyMessage.tran.c_full.format_number & 0x7F) == 0x7F) ? true : false,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 2:
                                case 7:
                                case 8:
                                    // The granted and waiting cases build the same AccessCardFull
                                    // as the denied case; only the lookup code differs, because
                                    // the reason text already carries the specific outcome.
                                    this.LookupCode = "dorvevia:granted";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_full.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_full.facility_code,
                                        FloorNumber = replyMessage.tran.c_full.floor_number,
                                        PinOnly = ((replyMessage.tran.c_full.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 10:	// match occurred, waiting for PIN
                                    this.LookupCode = "dorvevia:waiting";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_full.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_full.facility_code,
                                        FloorNumber = replyMessage.tran.c_full.floor_number,
                                        PinOnly = ((replyMessage.tran.c_full.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                            }
                            break;
                        }
                    // The double-wide full card uses the same code lists and models as type 5. It
                    // reads from the c_fulldbl fields and casts the cardholder id to long so it
                    // fits EncodedCardNumber.
                    case 21: //Full card, double wide
                        {
                            string reason = DataHelpers.GetCardFullResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 9:
                                case 11:
                                case 12:
                                case 13:
                                    this.LookupCode = "dorvevia:denied";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = (long)replyMessage.tran.c_fulldbl.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulldbl.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulldbl.floor_number,
                                        Reason = reason,
                                        PinOnly = ((replyMessage.tran.c_fulldbl.format_number & 0x7F) == 0x7F) ? true : false,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 2:
                                case 7:
                                case 8:
                                    this.LookupCode = "dorvevia:granted";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = (long)replyMessage.tran.c_fulldbl.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulldbl.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulldbl.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulldbl.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 10:	// match occurred, waiting for PIN
                                    this.LookupCode = "dorvevia:waiting";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = (long)replyMessage.tran.c_fulldbl.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulldbl.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulldbl.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulldbl.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                            }
                            break;
                        }
                    // The 64-bit full card uses the same code lists as type 5 and reads from
                    // c_fulli64. Its cardholder id is assigned without a cast.
                    case 37: //Full card, 64 bit
                        {
                            string reason = DataHelpers.GetCardFullResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 9:
                                case 11:
                                case 12:
                                case 13:
                                    this.LookupCode = "dorvevia:denied";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64.floor_number,
                                        Reason = reason,
                                        PinOnly = ((replyMessage.tran.c_fulli64.format_number & 0x7F) == 0x7F) ? true : false,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 2:
                                case 7:
                                case 8:
                                    this.LookupCode = "dorvevia:granted";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 10:	// match occurred, waiting for PIN
                                    this.LookupCode = "dorvevia:waiting";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                            }
                            break;
                        }
                    // This repeats the same structure for the c_fulli64i32 layout; only the source
                    // fields differ from the other full-card types.
                    case 53: //Full card, 64 bit with 32 bit fields
                        {
                            string reason = DataHelpers.GetCardFullResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 9:
                                case 11:
                                case 12:
                                case 13:
                                    this.LookupCode = "dorvevia:denied";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64i32.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64i32.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64i32.floor_number,
                                        Reason = reason,
                                        PinOnly = ((replyMessage.tran.c_fulli64i32.format_number & 0x7F) == 0x7F) ? true : false,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 2:
                                case 7:
                                case 8:
                                    this.LookupCode = "dorvevia:granted";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64i32.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64i32.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64i32.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64i32.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                                case 10:	// match occurred, waiting for PIN
                                    this.LookupCode = "dorvevia:waiting";
                                    this.EventModel = new AccessCardFull
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64i32.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64i32.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64i32.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64i32.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC
                                    };
                                    break;
                            }
                            break;
                        }
                    // The authentication-module variant adds codes 14 and 15 to the denied list
                    // and builds AccessCardFullAAM. Its module type number maps 0 to "None", 1 and
                    // 2 to fixed labels, and anything else to an empty string.
                    case 69: //Full card, 64 bit with authentication module
                        {

                            // The reason comes from the same full-card helper as the other
                            // full-card types; only the code lists and the model type differ here.
                            string reason = DataHelpers.GetCardFullResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 9:
                                case 11:
                                case 12:
                                case 13:
                                case 14:
                                case 15:
                                    // Only this denied case fills AuthenticationErrorMessage from
                                    // the auth data. The granted and waiting cases below set the
                                    // module label and the auth data but leave that property
                                    // unset.
                                    this.LookupCode = "dorvevia:denied";
                                    this.EventModel = new AccessCardFullAAM
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64AAM.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64AAM.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64AAM.floor_number,
                                        Reason = reason,
                                        PinOnly = ((replyMessage.tran.c_fulli64AAM.format_number & 0x7F) == 0x7F) ? true : false,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC,
                                        AuthenticationModule = (replyMessage.tran.c_fulli64AAM.nAuthModType == 0) ? "None"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 1) ? "HID pivCLASS-Embedded-Auth"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 2) ? "EntryPoint-Embedded"
                                                                 : string.Empty)),
                                        AuthenticationData = DataHelpers.GetAuthData(replyMessage.tran.c_fulli64AAM.nAuthData, replyMessage.tran.c_fulli64AAM.nAuthDataLen),
                                        AuthenticationErrorMessage = DataHelpers.GetPivAuthentivationErrorMessage(replyMessage.tran.c_fulli64AAM.nAuthData)
                                    };
                                    break;
                                case 2:
                                case 7:
                                case 8:
                                    this.LookupCode = "dorvevia:granted";
                                    this.EventModel = new AccessCardFullAAM
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64AAM.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64AAM.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64AAM.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64AAM.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC,
                                        AuthenticationModule = (replyMessage.tran.c_fulli64AAM.nAuthModType == 0) ? "None"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 1) ? "HID pivCLASS-Embedded-Auth"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 2) ? "EntryPoint-Embedded"
                                                                 : string.Empty)),
                                        AuthenticationData = DataHelpers.GetAuthData(replyMessage.tran.c_fulli64AAM.nAuthData, replyMessage.tran.c_fulli64AAM.nAuthDataLen)
                                    };
                                    break;
                                case 10:	// match occurred, waiting for PIN
                                    this.LookupCode = "dorvevia:waiting";
                                    this.EventModel = new AccessCardFullAAM
                                    {
                                        EncodedCardNumber = replyMessage.tran.c_fulli64AAM.cardholder_id,
                                        FacilityCode = replyMessage.tran.c_fulli64AAM.facility_code,
                                        FloorNumber = replyMessage.tran.c_fulli64AAM.floor_number,
                                        PinOnly = ((replyMessage.tran.c_fulli64AAM.format_number & 0x7F) == 0x7F) ? true : false,
                                        Reason = reason,
                                        MessageTime = this.TransactionTimeLocal,
                                        MessageTimeUTC = this.TransactionTimeUTC,
                                        AuthenticationModule = (replyMessage.tran.c_fulli64AAM.nAuthModType == 0) ? "None"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 1) ? "HID pivCLASS-Embedded-Auth"
                                                                 : ((replyMessage.tran.c_fulli64AAM.nAuthModType == 2) ? "EntryPoint-Embedded"
                                                                 : string.Empty)),
                                        AuthenticationData = DataHelpers.GetAuthData(replyMessage.tran.c_fulli64AAM.nAuthData, replyMessage.tran.c_fulli64AAM.nAuthDataLen)
                                    };
                                    break;
                            }
                            break;
                        }
                    // For cardholder ID transactions the code lists only choose the lookup code.
                    // The AccessEvent is built after the switch for every transaction code, so
                    // unlisted codes such as 25, 26 or 27 still produce an event under the generic
                    // lookup code.
                    case 6: //Cardholder ID
                        {
                            // Cardholder ID types use a different reason helper from the full-card
                            // types, keyed by the same transaction code.
                            string reason = DataHelpers.GetCardIdResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1: case 2: case 3: case 4: case 5: case 6: case 9:
                                case 14: case 15: case 16: case 17: case 18: case 19: case 20:
                                case 22: case 23: case 24: case 28: case 29: case 30:
                                case 33: case 34: case 35: case 36: case 40: case 41:
                                    this.LookupCode = "dorvevia:denied";
                                    break;
                                case 7: case 8: case 10: case 11: case 12: case 13:
                                case 21: case 31: case 32: case 37: case 38: case 39:
                                    this.LookupCode = "dorvevia:granted";
                                    break;
                            }
                            // An elev_cab of 0 is reported as a null ElevatorCab, and any other
                            // value, such as 3, is reported as that number. Facility code is not
                            // read in this layout.
                            this.EventModel = new AccessEvent()
                            {
                                EncodedCardNumber = replyMessage.tran.c_id.cardholder_id,
                                FloorNumber = replyMessage.tran.c_id.floor_number,
                                PinOnly = ((replyMessage.tran.c_id.format_number & 0x7f) == 0x7f) ? true : false,
                                ElevatorCab = replyMessage.tran.c_id.elev_cab != 0 ? (int?)replyMessage.tran.c_id.elev_cab : null,
                                Reason = reason,
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC
                            };
                            break;
                        }
                    // A use-limit change copies only the cardholder id and the new use count. No
                    // lookup code is assigned, so the generic one stays.
                    case 19: //Use limit change
                        this.EventModel = new UseLimitChange
                        {
                            EncodedCardNumber = replyMessage.tran.c_uselimit.cardholder_id,
                            NewUseLimit = replyMessage.tran.c_uselimit.use_count
                        };
                        break;
                    // The double-wide cardholder ID uses the same lists as type 6. It reads from
                    // c_iddbl and casts the cardholder id to long.
                    case 22: //Cardholder ID, double wide
                        {
                            string reason = DataHelpers.GetCardIdResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1: case 2: case 3: case 4: case 5: case 6: case 9:
                                case 14: case 15: case 16: case 17: case 18: case 19: case 20:
                                case 22: case 23: case 24: case 28: case 29: case 30:
                                case 33: case 34: case 35: case 36: case 40: case 41:
                                    this.LookupCode = "dorvevia:denied";
                                    break;
                                case 7: case 8: case 10: case 11: case 12: case 13:
                                case 21: case 31: case 32: case 37: case 38: case 39:
                                    this.LookupCode = "dorvevia:granted";
                                    break;
                            }
                            this.EventModel = new AccessEvent()
                            {
                                EncodedCardNumber = (long)replyMessage.tran.c_iddbl.cardholder_id,
                                FloorNumber = replyMessage.tran.c_iddbl.floor_number,
                                PinOnly = ((replyMessage.tran.c_iddbl.format_number & 0x7f) == 0x7f) ? true : false,
                                ElevatorCab = replyMessage.tran.c_iddbl.elev_cab != 0 ? (int?)replyMessage.tran.c_iddbl.elev_cab : null,
                                Reason = reason,
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC
                            };
                            break;
                        }
                    // The 64-bit cardholder ID uses the same lists and model as type 6, reading
                    // from c_idi64.
                    case 38: //Cardholder ID, 64 bit
                        {
                            string reason = DataHelpers.GetCardIdResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1: case 2: case 3: case 4: case 5: case 6: case 9:
                                case 14: case 15: case 16: case 17: case 18: case 19: case 20:
                                case 22: case 23: case 24: case 28: case 29: case 30:
                                case 33: case 34: case 35: case 36: case 40: case 41:
                                    this.LookupCode = "dorvevia:denied";
                                    break;
                                case 7: case 8: case 10: case 11: case 12: case 13:
                                case 21: case 31: case 32: case 37: case 38: case 39:
                                    this.LookupCode = "dorvevia:granted";
                                    break;
                            }
                            this.EventModel = new AccessEvent()
                            {
                                EncodedCardNumber = replyMessage.tran.c_idi64.cardholder_id,
                                FloorNumber = replyMessage.tran.c_idi64.floor_number,
                                PinOnly = ((replyMessage.tran.c_idi64.format_number & 0x7f) == 0x7f) ? true : false,
                                ElevatorCab = replyMessage.tran.c_idi64.elev_cab != 0 ? (int?)replyMessage.tran.c_idi64.elev_cab : null,
                                Reason = reason,
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC
                            };
                            break;
                        }
                    // The authentication-module cardholder ID keeps the type-6 code lists, where
                    // 14 and 15 are already denied. It builds AccessCardIdAAM and fills the module
                    // label, auth data and AuthenticationErrorMessage for every transaction code.
                    case 54: //Cardholder ID, 64 bit with authentication module
                        {
                            string reason = DataHelpers.GetCardIdResaon(replyMessage.tran.tran_code);
                            switch (replyMessage.tran.tran_code)
                            {
                                case 1: case 2: case 3: case 4: case 5: case 6: case 9:
                                case 14: case 15: case 16: case 17: case 18: case 19: case 20:
                                case 22: case 23: case 24: case 28: case 29: case 30:
                                case 33: case 34: case 35: case 36: case 40: case 41:
                                    this.LookupCode = "dorvevia:denied";
                                    break;
                                case 7: case 8: case 10: case 11: case 12: case 13:
                                case 21: case 31: case 32: case 37: case 38: case 39:
                                    this.LookupCode = "dorvevia:granted";
                                    break;
                            }
                            this.EventModel = new AccessCardIdAAM()
                            {
                                EncodedCardNumber = replyMessage.tran.c_idi64AAM.cardholder_id,
                                FloorNumber = replyMessage.tran.c_idi64AAM.floor_number,
                                PinOnly = ((replyMessage.tran.c_idi64AAM.format_number & 0x7f) == 0x7f) ? true : false,
                                ElevatorCab = replyMessage.tran.c_idi64AAM.elev_cab != 0 ? (int?)replyMessage.tran.c_idi64AAM.elev_cab : null,
                                Reason = reason,
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                AuthenticationModule = (replyMessage.tran.c_idi64AAM.nAuthModType == 0) ? "None"
                                                                 : ((replyMessage.tran.c_idi64AAM.nAuthModType == 1) ? "HID pivCLASS-Embedded-Auth"
                                                                 : ((replyMessage.tran.c_idi64AAM.nAuthModType == 2) ? "EntryPoint-Embedded"
                                                                 : string.Empty)),
                                AuthenticationData = DataHelpers.GetAuthData(replyMessage.tran.c_idi64AAM.nAuthData, replyMessage.tran.c_idi64AAM.nAuthDataLen),
                                AuthenticationErrorMessage = DataHelpers.GetPivAuthentivationErrorMessage(replyMessage.tran.c_idi64AAM.nAuthData)
                            };
                            break;
                        }
                    // Only hardware type 0 produces a stateless model. Any other hardware type
                    // keeps the fallback AccessEvent and the generic lookup code.
                    case 64: //Extended feature, stateless
                        if (replyMessage.tran.extfeat_stls.nHardwareType == 0)
                        {
                            this.EventModel = new AcrExtendedFeatureStateless
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                FeatureType = replyMessage.tran.extfeat_stls.nExtFeatureType,
                                HardwareType = replyMessage.tran.extfeat_stls.nHardwareType,
                                ExtendedFeatureData = replyMessage.tran.extfeat_stls.nExtFeatureData,
                                ExtendedFeatureStatus = replyMessage.tran.extfeat_stls.nExtFeatureStatus
                            };
                        }
                        break;
                    // Hardware type 0 gets a model holding the raw numbers. Type 1 gets a model
                    // holding text labels, under its own lookup code. Any other hardware type
                    // keeps the fallback AccessEvent.
                    case 65: //Extended feature, status
                        if (replyMessage.tran.extfeat_cos.nHardwareType == 0)
                        {
                            this.EventModel = new AcrExtendedFeatureStatus
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                HardwareType = replyMessage.tran.extfeat_cos.nHardwareType,
                                FeatureType = replyMessage.tran.extfeat_cos.nExtFeatureType,
                                FeaturePoint = replyMessage.tran.extfeat_cos.nExtFeaturePoint,
                                Status = replyMessage.tran.extfeat_cos.nStatus,
                                PreviousStatus = replyMessage.tran.extfeat_cos.nStatusPrior,
                                TransactionCode = replyMessage.tran.tran_code
                            };
                        }
                        else if (replyMessage.tran.extfeat_cos.nHardwareType == 1)
                        {
                            // Only hardware type 1 rewrites LookupCode; hardware type 0 in this
                            // case keeps the generic code.
                            this.LookupCode = "dorvevia:schlageStatus";

                            // Both labels start as empty strings, so a status or point number
                            // outside the cases below yields empty text rather than null.
                            string status = "";
                            string feature = "";

                            // Status numbers 0 to 7 each map to one text; 6 and 7 are the delay
                            // states noted inline.
                            switch (replyMessage.tran.extfeat_cos.nStatus)
                            {
                                case 0:
                                    status = "Inactive";
                                    break;
                                case 1:
                                    status = "Active";
                                    break;
                                case 2:
                                    status = "Unknown/Off-line";
                                    break;
                                case 3:
                                    status = "Deactivated";
                                    break;
                                case 4:
                                    status = "Activated";
                                    break;
                                case 5:
                                    status = "Fault";
                                    break;
                                case 6:      // Request to exit source opened and exit delay not expired
                                    status = "Exit Delay in Progress";
                                    break;
                                case 7:      // Request to exit source closed and entry delay not expired
                                    status = "Entry Delay in Progress";
                                    break;
                            }

                            // The feature point number, 0 to 10, picks the feature label; any
                            // other number keeps the empty label.
                            int featurenum = replyMessage.tran.extfeat_cos.nExtFeaturePoint;
                            switch(featurenum)
                            {
                                case 0:
                                    feature = "Interior Push Button";
                                    break;
                                case 1:
                                    feature = "Deadbolt";
                                    break;
                                case 2:
                                    feature = "Request to Enter";
                                    break;
                                case 3:
                                    feature = "Motor Stall";
                                    break;
                                case 4:
                                    feature = "Lock Clutch";
                                    break;
                                case 5:
                                    feature = "Low Battery";
                                    break;
                                case 6:
                                    feature = "Critical Battery";
                                    break;
                                case 7:
                                    feature = "Bezel Tamper";
                                    break;
                                case 8:
                                    feature = "Keyswitch";
                                    break;
                                case 9:
                                    feature = "RF Loss";
                                    break;
                                case 10:
                                    feature = "Magnetic Tamper";
                                    break;
                            }


                            // The model carries only the two labels and the times; the raw status
                            // and point numbers are not copied for this hardware type.
                            this.EventModel = new SchlageEvent
                            {
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC,
                                Feature = feature,
                                Status = status,
                            };
                        }
                        break;
                    // For request-to-exit, codes 1 to 3 use the rex lookup code and codes 4 to 6
                    // use the pulse lookup code, with the same three reasons repeating. For
                    // example, code 5 reads "Door not used" under "dorvevia:pulse". Other codes
                    // leave Reason unset and keep the generic lookup code.
                    case 8: //Request to exit
                        this.EventModel = new RexEvent
                        {
                            MessageTime = this.TransactionTimeLocal,
                            MessageTimeUTC = this.TransactionTimeUTC,
                            RexNumber = replyMessage.tran.rex.rex_number
                        };
                        switch (replyMessage.tran.tran_code)
                        {
                            case 1:
                                ((RexEvent)this.EventModel).Reason = "Door use not verified";
                                this.LookupCode = "dorvevia:rex";
                                break;
                            case 2:
                                ((RexEvent)this.EventModel).Reason = "Door not used";
                                this.LookupCode = "dorvevia:rex";
                                break;
                            case 3:
                                ((RexEvent)this.EventModel).Reason = "Door used";
                                this.LookupCode = "dorvevia:rex";
                                break;
                            case 4:
                                this.LookupCode = "dorvevia:pulse";
                                ((RexEvent)this.EventModel).Reason = "Door use not verified";
                                break;
                            case 5:
                                this.LookupCode = "dorvevia:pulse";
                                ((RexEvent)this.EventModel).Reason = "Door not used";
                                break;
                            case 6:
                                this.LookupCode = "dorvevia:pulse";
                                ((RexEvent)this.EventModel).Reason = "Door used";
                                break;
                        }
                        break;
                    // Bit 0x200 of actl_flags_e selects the temporary-mode model and lookup code:
                    // flags of 0x0201 select it, while 0x0001 does not. Both models take the new
                    // mode from the transaction code and the prior mode from prior_mode, through
                    // the same converter.
                    case 13: //Reader mode
                        if ((replyMessage.tran.acr.actl_flags_e & 0x200) != 0)
                        {
                            this.LookupCode = "dorvevia:tempAcrMode";
                            this.EventModel = new TemporaryReaderMode
                            {
                                Mode = DataHelpers.ToDorveviaReaderAccessMethods(replyMessage.tran.tran_code),
                                PreviousMode = DataHelpers.ToDorveviaReaderAccessMethods(replyMessage.tran.acr.prior_mode),
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC
                            };
                        }
                        else
                        {
                            this.LookupCode = "dorvevia:acrMode";
                            this.EventModel = new ReaderMode
                            {
                                Mode = DataHelpers.ToDorveviaReaderAccessMethods(replyMessage.tran.tran_code),
                                PreviousMode = DataHelpers.ToDorveviaReaderAccessMethods(replyMessage.tran.acr.prior_mode),
                                MessageTime = this.TransactionTimeLocal,
                                MessageTimeUTC = this.TransactionTimeUTC
                            };
                        }
                        break;
                    // The new floor status comes from the transaction code and the previous one
                    // from prevFloorStatus, both through the same converter.
                    case 26: //Elevator floor status
                        this.LookupCode = "dorvevia:acrFloor";
                        this.EventModel = new ReaderElevatorFloorStatus
                        {
                            FloorNumber = replyMessage.tran.floor.floorNumber,
                            PreviousStatus = DataHelpers.ToElevatorFloorStatus(replyMessage.tran.floor.prevFloorStatus),
                            Status = DataHelpers.ToElevatorFloorStatus(replyMessage.tran.tran_code),
                        };
                        break;
                    // Any other reader transaction type discards the fallback AccessEvent, so no
                    // event results. Source, SourceType and ReaderUniqueAddress stay set.
                    default:
                        this.EventModel = null;
                        break;

                }
            }
            else if (replyMessage.tran.source_type == 10)
            {
                // This branch matches on source type alone, whatever the transaction type. Only
                // the first element of the tamper helper's result is used as the status, and the
                // lookup code is fixed.
                this.Source = (int)replyMessage.tran.source_number;
                this.ReaderUniqueAddress = this.Source;
                this.SourceType = "Reader Tamper";
                string status = DataHelpers.GetTamperStatus(replyMessage.tran.cos.status)[0];
                this.LookupCode = "dorvevia:readerTamper";
                this.EventModel = new ReaderTamper
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    Status = status
                };
            }
            else if (replyMessage.tran.source_type == 11 && replyMessage.tran.tran_type == 9)
            {
                // This branch handles source type 11 with transaction type 9. Only transaction
                // codes 3 and above build a DoorEvent; lower codes set Source and the labels and
                // leave EventModel null.
                this.Source = (int)replyMessage.tran.source_number;
                this.InputUniqueAddress = this.Source;
                this.SourceType = "Input";
                if (replyMessage.tran.tran_code >= 3)
                {
                    // AccessPointStatus keeps the raw ap_status number and
                    // PreviousAccessPointStatus keeps the raw ap_prior number. The door model gets
                    // text versions of the same data.
                    this.AccessPointStatus = (int)replyMessage.tran.door.ap_status;
                    int? previousAccessPointStatus = this.AccessPointStatus != null ? (int?)replyMessage.tran.door.ap_prior : null;
                    this.PreviousAccessPointStatus = previousAccessPointStatus;
                    // Masking keeps only the low byte, so a door_status of 0x0103 is passed as
                    // 0x03. Only the first element of the helper's result is used, here and for
                    // the prior door status below.
                    string[] doorStatus = DataHelpers.GetDoorStatus(replyMessage.tran.door.door_status & 0xFF);
                    // The same masked ap_status is decoded twice, with true for the forced-open
                    // text and false for the held-open text.
                    string[] apForcedOpen = DataHelpers.GetAccessPointStatus(replyMessage.tran.door.ap_status & 0xFF, true);
                    string[] apHeldOpen = DataHelpers.GetAccessPointStatus(replyMessage.tran.door.ap_status & 0xFF, false);
                    this.EventModel = new DoorEvent()
                    {
                        MessageTimeUTC = this.TransactionTimeUTC,
                        MessageTime = this.TransactionTimeLocal,
                        DoorContactStatus = doorStatus[0],
                        PreviousDoorContactStatus = DataHelpers.GetDoorStatus(replyMessage.tran.door.door_prior & 0xFF)[0],
                        DoorForcedOpenStatus = apForcedOpen[0],
                        DoorHeldOpenStatus = apHeldOpen[0]
                    };
                }
            }
            else if (replyMessage.tran.source_type == 13 || replyMessage.tran.source_type == 14)	//Reader REX inputs
            {
                // REX inputs of either source type share one lookup code. Rex is "0" for type 13
                // and "1" for type 14. Only codes 3 (normal) and 5 (faulted) build a model; other
                // codes leave EventModel null. PreviousStatus keeps the raw old_sts number.
                this.Source = (int)replyMessage.tran.source_number;
                this.LookupCode = "dorvevia:readerRexStatus";
                switch (replyMessage.tran.tran_code)
                {
                    case 3:
                        this.EventModel = new ReaderRexStatus
                        {
                            MessageTime = this.TransactionTimeLocal,
                            MessageTimeUTC = this.TransactionTimeUTC,
                            Rex = replyMessage.tran.source_type == 13 ? "0" : "1",
                            Status = "Normal",
                            PreviousStatus = (int)replyMessage.tran.cos.old_sts
                        };
                        break;
                    case 5:
                        this.EventModel = new FaultedReaderRexStatus
                        {
                            MessageTime = this.TransactionTimeLocal,
                            MessageTimeUTC = this.TransactionTimeUTC,
                            Rex = replyMessage.tran.source_type == 13 ? "0" : "1",
                            Status = "Faulted",
                            Diagnostics = DataHelpers.GetDoorStatus(replyMessage.tran.cos.status)[0],
                            PreviousStatus = (int)replyMessage.tran.cos.old_sts
                        };
                        break;
                }
            }
            else if (replyMessage.tran.source_type == 7)	//Input Totems
            {
                // This branch handles source type 7 as an input. The models below are built
                // without times and are stamped once after the switch.
                this.Source = (int)replyMessage.tran.source_number;
                this.InputUniqueAddress = this.Source;
                this.SourceType = "Input";
                this.AccessPointStatus = replyMessage.tran.source_type == 11 && replyMessage.tran.tran_type == 9 ? (int?)replyMessage.tran.door.ap_status : null;

                // Codes 1, 2 and 5 give faulted models: code 1 has fixed diagnostics, and codes 2
                // and 5 decode them from cos.status. Codes 3, 4, 6 and 7 give plain input models,
                // and any other code leaves EventModel null.
                switch (replyMessage.tran.tran_code)
                {
                    case 1:
                        this.EventModel = new FaultedInput
                        {
                            Status = "Disconnected",
                            Diagnostics = "Not Attached"
                        };
                        break;
                    case 2:
                        this.EventModel = new FaultedInput
                        {
                            Diagnostics = DataHelpers.GetDoorStatus(replyMessage.tran.cos.status)[0],
                            Status = "Offline"
                        };
                        break;
                    case 3:
                        this.EventModel = new InputEvent
                        {
                            Status = "Deactivated"
                        };
                        break;
                    case 4:
                        this.EventModel = new InputEvent
                        {
                            Status = "Activated"
                        };
                        break;
                    case 5:
                        this.EventModel = new FaultedInput
                        {
                            Diagnostics = DataHelpers.GetDoorStatus(replyMessage.tran.cos.status)[0],
                            Status = "Faulted"
                        };
                        break;
                    case 6:
                        this.EventModel = new InputEvent
                        {
                            Status = "Exit delay in progress"
                        };
                        break;
                    case 7:
                        this.EventModel = new InputEvent
                        {
                            Status = "Entry delay in progress"
                        };
                        break;
                    default:
                        break;
                }
                // The input lookup code is set after the switch for every transaction code,
                // including codes that built no model.
                this.LookupCode = "dorvevia:inputStatus";

                // Stamping once here covers every case above; the null check skips codes that
                // produced no model.
                if (this.EventModel != null)
                {
                    this.EventModel.MessageTime = this.TransactionTimeLocal;
                    this.EventModel.MessageTimeUTC = this.TransactionTimeUTC;
                }
            }
            else if (replyMessage.tran.source_type == 8 && replyMessage.tran.tran_type == 7)	//OutputTotem
            {
                // The output branch uses the same code mapping and texts as the input branch, but
                // it sets the lookup code before the switch.
                this.Source = (int)replyMessage.tran.source_number;
                this.OutputUniqueAddress = this.Source;
                this.SourceType = "Output";
                this.LookupCode = "dorvevia:outputStatus";

                // Diagnostics for codes 2 and 5 reuse the door-status helper on cos.status and
                // keep only its first element; code 1 uses fixed text.
                switch (replyMessage.tran.tran_code)
                {
                    case 1:
                        this.EventModel = new FaultedOutput
                        {
                            Status = "Disconnected",
                            Diagnostics = "Not Attached"
                        };
                        break;
                    case 2:
                        this.EventModel = new FaultedOutput
                        {
                            Diagnostics = DataHelpers.GetDoorStatus(replyMessage.tran.cos.status)[0],
                            Status = "Offline"
                        };
                        break;
                    case 3:
                        this.EventModel = new OutputEvent
                        {
                            Status = "Deactivated"
                        };
                        break;
                    case 4:
                        this.EventModel = new OutputEvent
                        {
                            Status = "Activated"
                        };
                        break;
                    case 5:
                        this.EventModel = new FaultedOutput
                        {
                            Diagnostics = DataHelpers.GetDoorStatus(replyMessage.tran.cos.status)[0],
                            Status = "Faulted"
                        };
                        break;
                    case 6:
                        this.EventModel = new OutputEvent
                        {
                            Status = "Exit delay in progress"
                        };
                        break;
                    case 7:
                        this.EventModel = new OutputEvent
                        {
                            Status = "Entry delay in progress"
                        };
                        break;
                    default:
                        break;
                }

                // This time stamping has the same role as in the input branch: one place for all
                // cases, skipped when no model was built.
                if (this.EventModel != null)
                {
                    this.EventModel.MessageTime = this.TransactionTimeLocal;
                    this.EventModel.MessageTimeUTC = this.TransactionTimeUTC;
                }

            }
            else if (replyMessage.tran.source_type == 15)
            {
                // For schedules, code 1 reads "Inactive" and every other code reads "Active". No
                // lookup code is assigned, so the generic one built from the raw numbers remains.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "Schedule";
                this.EventModel = new ScheduleEvent
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    Status = replyMessage.tran.tran_code == 1 ? "Inactive" : "Active"
                };
            }
            else if (replyMessage.tran.source_type == 16)
            {
                // For procedures, the status text comes from the helper keyed by transaction code,
                // and the lookup code is fixed after the model is built.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "Procedure";
                this.EventModel = new ProcedureEvent
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    Status = DataHelpers.GetProcedureTransaction(replyMessage.tran.tran_code)
                };
                this.LookupCode = "dorvevia:procedureStatus";
            }
            else if (replyMessage.tran.source_type == 17)
            {
                // Triggers use the same two-state rule as schedules: code 1 reads "Inactive" and
                // anything else reads "Active". The generic lookup code stays.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "Trigger";
                this.EventModel = new TriggerStatus
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    Status = replyMessage.tran.tran_code == 1 ? "Inactive" : "Active"
                };
            }
            else if (replyMessage.tran.source_type == 18)
            {
                // Trigger variables follow the same two-state rule, also with the generic lookup
                // code.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "TriggerVariable";
                this.EventModel = new TriggerVariableStatus
                {
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    Status = replyMessage.tran.tran_code == 1 ? "Inactive" : "Active"
                };
            }
            else if (replyMessage.tran.source_type == 20)
            {
                // For areas, MultipleOccupancy tests bit 0x2 of area.status, so a status of 0x2 or
                // 0x3 gives true and 0x1 gives false. Occupancy is copied as reported.
                this.Source = (int)replyMessage.tran.source_number;
                this.SourceType = "Area";
                this.LookupCode = "dorvevia:area";
                var status = new AreaStatus
                {
                    Occupancy = replyMessage.tran.area.occupancy,
                    MessageTime = this.TransactionTimeLocal,
                    MessageTimeUTC = this.TransactionTimeUTC,
                    MultipleOccupancy = (replyMessage.tran.area.status & 0x2) != 0
                };
                // The switch fills Status for codes 1 to 7 on the local variable, which needs no
                // casts. Other codes leave Status unset, yet the model is still assigned below.
                switch (replyMessage.tran.tran_code)
                {
                    case 1:
                        status.Status = "Disabled";
                        break;
                    case 2:
                        status.Status = "Enabled";
                        break;
                    case 3:
                        status.Status = "Occupancy Count Reached Zero";
                        break;
                    case 4:
                        status.Status = "Occupancy Count Reached the Downward-Limit";
                        break;
                    case 5:
                        status.Status = "Occupancy Count Reached the Upward-Limit";
                        break;
                    case 6:
                        status.Status = "Occupancy Count Reached the Maximum Occupancy Limit";
                        break;
                    case 7:
                        status.Status = "Multiple Occupancy Mode Changed";
                        break;
                }
                this.EventModel = status;
            }
        }

        /// <summary>
        /// Returns the transaction serial number.
        /// </summary>
        public int TransactionSerialNumber { get; set; }

        /// <summary>
        /// This property wraps DorveviaEvent object, a wrapper for the data send down to Dispatcher. If there is no data send then there is no need to instantiate the object.
        /// </summary>
        public DorveviaEvent EventModel { get; set; }


        /// <summary>
        /// Descriptive string representing the device sending the transaction.
        /// </summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Used when sent down to Dispatcher.
        /// </summary>
        public int? Source { get; set; }

        /// <summary>
        /// This is the address of the reader configured at the device end.
        /// </summary>
        public int? ReaderUniqueAddress { get; set; }

        /// <summary>
        /// This is the Cardholder identification attribute.
        /// </summary>
        public Int64? CardNumber { get; set; }

        /// <summary>
        /// This is the cardholder facility code.
        /// </summary>
        public Int64? FacilityCode { get; set; }

        /// <summary>
        /// This is the id of the SIO that sent this transaction.
        /// </summary>
        public int? SIONumber { get; set; }

        /// <summary>
        /// Used when sent down to Dispatcher
        /// </summary>
        public int? OutputUniqueAddress { get; set; }

        /// <summary>
        /// Used when sent down to Dispatcher.
        /// </summary>
        public int? InputUniqueAddress { get; set; }

        /// <summary>
        /// This is a string generated based on specific rules to result in a Dorvevia transaction. 
        /// </summary>
        public string TransactionText { get; set; }

        /// <summary>
        /// This is the code used to look up the kind of transaction. 
        /// </summary>
        public string LookupCode { get; set; }

        /// <summary>
        /// This is the local time of the panel when the transaction occurred.
        /// </summary>
        public DateTime TransactionTimeLocal { get; set; }
        /// <summary>
        /// This is the UTC time of the panel when the transaction occurred.
        /// </summary>
        public DateTime TransactionTimeUTC { get; set; }

        /// <summary>
        /// This is the new status of the supervised port.
        /// </summary>
        public int? AccessPointStatus { get; set; }

        /// <summary>
        /// This is the previous status of the supervised port.
        /// </summary>
        public int? PreviousAccessPointStatus { get; set; }

        /// <summary>
        /// This is the raw transaction code copied at the start of the constructor. Unlike
        /// LookupCode, none of the branches ever rewrites it.
        /// </summary>
        public short TransactionCode { get; set; }
    }
}
