/*
 * Turns raw numbers from controller reports and configuration into display text, byte arrays and
 * dates for the driver. Two methods pack an integer into a two-byte, high-byte-first array for
 * elevator device data. CheckControllerTypeMatch compares a device id with the runtime type of a
 * ControllerInfo and returns a pass flag with a message. A family of lookups maps transaction
 * source, type, code, failure and NAK numbers to labels; GetTranInfo dispatches on the transaction
 * type and passes card, card-id, asset and bio codes to the narrower lookups. The methods shown
 * read only their arguments and constant strings, so they can be called in any order.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Helper class for Dorvevia Driver helper methods
    /// </summary>
    internal static partial class DataHelpers
    {

        #region fields

        // MessageBox messages for Devices not supporting SCP
        private const string NoScpSupport = "Unsupported Controller type";

        // MessageBox messages for devices that actually support SCP, but are not the supported device type 
        private const string ExpectingEpOrBridge = "Controller must be EP or Bridge Type";
        /// <summary>
        /// These three messages go with device ids 3, 40 and 41 in CheckControllerTypeMatch.
        /// ExpectingEpOrBridge goes with id 2. For those ids the message is returned alongside the
        /// match result whether the match passed or not.
        /// </summary>
        private const string ExpectingLp = "Controller must be LP";
        private const string ExpectingPw6K = "Controller must be PW6k1IC";
        private const string ExpectingPro3200 = "Controller must be Pro32IC";
        #endregion


        #region public methods
        /// <summary>
        /// Returns the 2 byte array for deviceData used on the binary floors mode bit field
        /// ThyssenKrupp cars require a byte array with the bit field that will be use
        /// for the different floors. 
        /// </summary>
        /// <param name="cardPreference">Floor mode bit field</param>
        /// <returns></returns>
        public static byte[] GetThyssenKruppCarPreferenceBytes(int cardPreference)
        {
            // zero or less returns an empty bit field
            if (cardPreference <= 0) return new byte[2] { 0, 0 };
            // Any value of 65535 or more returns all sixteen bits set. For exactly 65535 the loop
            // would give the same {255, 255}. Larger values, such as 70000, are cut to this
            // pattern, so bits above bit 15 are never examined.
            if(cardPreference >= ushort.MaxValue) return new byte[2] { 255, 255 };

            // The result is high byte first: index 0 collects bits 8–15 of cardPreference and
            // index 1 collects bits 0–7.
            var bitset = new byte[2];
            for (int i = 0; i < 16; i++)
            {
                // Bits 0–7 go to index 1 and bits 8–15 go to index 0. This swap is what makes the
                // array high byte first.
                var idx = i < 8 ? 1 : 0;
                // Masks cardPreference with 2^i. If the bit is set, the bit's weight inside its
                // own byte is used: 2^i for the low byte and 2^(i-8) for the high byte. For i = 9
                // and a set bit, value is 2^1 = 2 and goes into bitset[0].
                var value = (((int)Math.Pow(2, i) & cardPreference) == 0) ? 0 : (int)Math.Pow(2, i - (idx == 0 ? 8 : 0));
                // Each bit contributes a distinct power of two within its byte, so the sum per
                // byte is at most 255. The addition therefore never wraps the byte.
                bitset[idx] += (byte)value;
            }

            // Worked example: 259 (binary 1_0000_0011) sets bits 0 and 1, which gives bitset[1] =
            // 1 + 2 = 3, and bit 8, which gives bitset[0] = 1. The result is {1, 3}.
            return bitset;
        }

        /// <summary>
        /// Returns the 2 byte array for deviceData Kone cars definition for cabins
        /// Kone cars need the 2 byte array for specifing the dispatch cabin the elevator
        /// should call.
        /// Cabin 0 represents no cabin 
        /// Index 1 will represent cabin 32000
        /// Cabin indexes above 32000 are not valid numbers
        /// </summary>
        /// <param name="cabinIndex">The cabin index from assigned by the Kone vendor</param>
        /// <returns></returns>
        public static byte[] GetKoneCabinAccessBytes(int cabinIndex)
        {
            // Only cabin indexes 1 through 32000 are encoded. Zero, negatives and anything above
            // 32000 all give {0, 0}, the same bytes as "no cabin".
            if (cabinIndex <= 0 || cabinIndex > 32000) return new byte[2] { 0, 0 };
            // Splits the index high byte first. For example, 300 becomes {1, 44} because 300 =
            // 1·256 + 44, and 32000 becomes {125, 0}. Since the range check caps the value at
            // 32000, the high byte never exceeds 125.
            return new byte[2] { (byte)(cabinIndex >> 8), (byte)(cabinIndex & 0xff) };
        }

        /// <summary>
        /// Get text string description for each On/Off bit (1-4) in a DipSwitch variable.
        /// </summary>
        /// <param name="dipSwitch"></param>
        /// <returns></returns>
        public static string GetDipSwitchPositionString(this byte dipSwitch)
        {
            // Only the low four bits are read, with bit 0 shown as switch 1 up to bit 3 shown as
            // switch 4. Higher bits are ignored. For example, 0x05 gives "1:ON 2:OFF 3:ON 4:OFF",
            // and 0xF0 gives all four OFF.
            return "1:" + ((dipSwitch & (0x1)) != 0 ? "ON" : "OFF")
                  + " 2:" + ((dipSwitch & (0x2)) != 0 ? "ON" : "OFF")
                  + " 3:" + ((dipSwitch & (0x4)) != 0 ? "ON" : "OFF")
                  + " 4:" + ((dipSwitch & (0x8)) != 0 ? "ON" : "OFF");
        }

        /// <summary>
        /// Function will return a pair of boolean, string, where index 0 Item1 will represent whether the data was correct
        /// and index 1 Item2 will contain a message string, assuming the boolean retuend a value of false. 
        /// </summary>
        /// <param name="controller">ControllerInfo.cs representing the controller type from the WebApi, check for Object Type</param>
        /// <param name="deviceId">Device id from the</param>
        /// <returns></returns>
        public static Tuple<bool, string> CheckControllerTypeMatch(ControllerInfo controller, int deviceId)
        {
            // The decision rests on deviceId first. Only ids 1, 2, 3, 25, 30, 32, 40 and 41 look
            // at or reject the controller; every other id passes regardless of the controller.
            switch (deviceId)
            {
                // cases device types that are not supported by SCP
                case 1:
                // Ids 1, 25, 30 and 32 are rejected whatever controller is passed, even null.
                case 25:
                case 30:
                case 32:
                    return new Tuple<bool, string>(false, NoScpSupport);

                // case devices supporting the SCP EP and Bridge comands
                case 2:
                    // Item1 is true only when the runtime type is one of these seven
                    // ControllerInfo types. A null controller makes every 'is' test false, so null
                    // fails with the message. ExpectingEpOrBridge is returned in Item2 even when
                    // Item1 is true, so callers must test Item1 before showing the text.
                    return new Tuple<bool, string>(controller is Ep1501Info
                                                    || controller is Pim400_1501Info
                                                    || controller is Ep1502Info
                                                    || controller is Ep2500Info
                                                    || controller is Ep4502Info
                                                    || controller is M5_ICInfo
                                                    || controller is MS_ICSInfo, ExpectingEpOrBridge);

                // case for devices supporting the SCP LP commands
                case 3:
                    // Same pattern for the five LP-family types. Item1 depends only on the runtime
                    // type, and Item2 always carries ExpectingLp.
                    return new Tuple<bool, string>(controller is Lp1501Info
                                                    || controller is Lp3202Info
                                                    || controller is Lp3200Info
                                                    || controller is Lp4502Info
                                                    || controller is Ax_SscInfo, ExpectingLp);

                // case for devices supporting the SCP PW6K1IC commands
                case 40:
                    // A single accepted type. A null or any other controller type gives false with
                    // ExpectingPw6K.
                    return new Tuple<bool, string>(controller is Pw6k1IcInfo, ExpectingPw6K);

                // case for devices supporting the SCP Pro32IC commands
                case 41:
                    // A single accepted type. A null or any other controller type gives false with
                    // ExpectingPro3200.
                    return new Tuple<bool, string>(controller is Pro32IcInfo, ExpectingPro3200);

                // Unlisted device ids pass with an empty message, so Item2 is empty only on this
                // path.
                default:
                    return new Tuple<bool, string>(true, string.Empty);
            }
        }

        /// <summary>
        /// Return the controller specifications types, stored on the ControllerType.cs file
        /// </summary>
        /// <param name="type">Type as callers are stored on a list of Type</param>
        /// <returns></returns>
        public static int[] GetControllerSpec(this Type type)
        {
            // Matches on Type.Name, the simple name without a namespace. The comparison is exact
            // and case-sensitive, so any other type with one of these names gets the same array.
            // Calling this with a null Type throws NullReferenceException when Name is read.
            switch (type.Name)
            {
                case "Ep1501Info":
                case "Lp1501Info":
                    // Each branch builds a new five-element array, so a caller can change the
                    // returned array without affecting later calls. Paired EP/LP names share
                    // identical values.
                    return new int[] { 17, 2048, 2048, 17, 4 };

                case "Ep1502Info":
                case "Lp3202Info":
                    return new int[] { 65, 2048, 2048, 64, 4 };

                case "Ep2500Info":
                case "Lp3200Info":
                    return new int[] { 96, 2048, 2048, 64, 4};

                // Several branches, including this pair and the single names below, return the
                // same five numbers. Only the first element varies between 96 and 97 here.
                case "Ep4502Info":
                case "Lp4502Info":
                    return new int[] { 97, 2048, 2048, 64, 4};

                case "M5_ICInfo":
                    return new int[] { 96, 2048, 2048, 64, 4};

                case "Ax_SscInfo":
                    return new int[] { 96, 2048, 2048, 64, 4};

                case "Pw6k1IcInfo":
                    return new int[] { 96, 2048, 2048, 64, 4};

                // This is the only branch with zeros in the second and third elements and with 16
                // and 1 as the last two values.
                case "Pim400_1501Info":
                    return new int[] { 1, 0, 0, 16, 1};

                case "MS_ICSInfo":
                    return new int[] { 96, 2048, 2048, 64, 4};

                case "Pro32IcInfo":
                    return new int[] { 96, 2048, 2048, 64, 4};

                default:
                    // Any type name not listed above falls back to this array. That includes
                    // Pim400 variants under other names and non-controller types.
                    return new int[] { 64, 2048, 2048, 64, 4};
            }
        }

        /// <summary>
        /// Return TranType Value as a string.
        /// </summary>
        /// <param name="nTranSrcType"></param>
        /// <returns></returns>
        public static string GetTranSrcName(int nTranSrcType)
        {

            // Holds exactly one label. Append returns the same builder, so the reassignments keep
            // using one instance.
            var sb = new StringBuilder();
            // Codes 0 through 22 each map to a fixed label, and any other value falls through to
            // the default.
            switch (nTranSrcType)
            {
                case 0:
                    sb = sb.Append("SCP DIAGNOSTICS");
                    break;

                case 1:
                    sb = sb.Append("SCP/HOST COMM");
                    break;

                case 2:
                    sb = sb.Append("SCP LOCAL MONITOR");
                    break;

                case 3:
                    sb = sb.Append("SIO DIAGNOSTICS");
                    break;

                case 4:
                    sb = sb.Append("SIO COMM");
                    break;

                case 5:
                    sb = sb.Append("SIO CABINET TAMPER");
                    break;

                case 6:
                    sb = sb.Append("SIO POWER MONITOR");
                    break;

                case 7:
                    sb = sb.Append("MONITOR POINT");
                    break;

                case 8:
                    sb = sb.Append("CONTROL POINT");
                    break;

                case 9:
                    sb = sb.Append("ACCESS READER");
                    break;

                case 10:
                    sb = sb.Append("READER TAMPER");
                    break;

                case 11:
                    sb = sb.Append("DOOR SENSOR");
                    break;

                case 12:
                    sb = sb.Append("BOLT SENSOR");
                    break;

                case 13:
                    sb = sb.Append("REX-0");
                    break;

                case 14:
                    sb = sb.Append("REX-1");
                    break;

                case 15:
                    sb = sb.Append("TIMEZONE");
                    break;

                case 16:
                    sb = sb.Append("PROCEDURE");
                    break;

                case 17:
                    sb = sb.Append("TRIGGER");
                    break;

                case 18:
                    sb = sb.Append("TRIGGER VARIABLE");
                    break;

                case 19:
                    sb = sb.Append("MP GROUP");
                    break;

                case 20:
                    sb = sb.Append("ACCESS AREA");
                    break;

                case 21:
                    sb = sb.Append("ALT-READER TAMPER");
                    break;

                case 22:
                    sb = sb.Append("IPS GROUP");
                    break;

                default:
                    // Unknown sources keep their number in the text. For example, 99 gives
                    // "TranSource_99" and -1 gives "TranSource_-1".
                    sb = sb.AppendFormat("TranSource_{0}", nTranSrcType);
                    break;
            }
            return sb.ToString();
        }


        ///<summary>
        /// Return CardFull transaction events. Attempts to match the MID driver events.
        ///</summary>
        ///
        public static string GetCardFullTranText(int TranCode)
        {
            //remove the special bit
            //mask off to remove the special user bit of 64.
            int nTranCode = TranCode & 0x3f;

            // The builder holds only the optional "Special " prefix. Each case joins it to a fixed
            // text that itself starts with a space, so prefixed results contain two spaces.
            var sb = new System.Text.StringBuilder("");

            // The prefix is chosen by comparing the whole code with 64, not by testing bit 6
            // alone. Any code of 64 or more is marked special. For example, 65 gives "Special "
            // plus the text for 1, and 128 masks to 0, so it gives "Special  Unknown Transaction
            // Code ".
            if (TranCode >= 64)
            {
                sb.Append("Special ");
            }

            // Switches on the code after masking with 0x3f, which keeps 0–63. Codes 1–15, 31 and
            // 32 have texts. For example, 66 masks to 2 and gives "Special  2 - request accepted:
            // access point unlocked ".
            switch (nTranCode)
            {
                case 1:
                    return (sb.ToString() + " 1 - request rejected: access point locked ");
                case 2:
                    return (sb.ToString() + " 2 - request accepted: access point unlocked ");
                case 3:
                    return (sb.ToString() + " 3 - request rejected: invalid facility code ");
                case 4:
                    return (sb.ToString() + " 4 - request rejected: invalid f/c extension ");
                case 5:
                    return (sb.ToString() + " 5 - request rejected: not in card file  ");
                case 6:
                    return (sb.ToString() + " 6 - request rejected: invalid issue code ");
                case 7:
                    return (sb.ToString() + " 7 - request granted: f/c verified, not used ");
                case 8:
                    return (sb.ToString() + " 8 - request granted: f/c verified, door used ");
                case 9:
                    return (sb.ToString() + " 9 - access denied - asked for host approval, then timed out ");
                case 10:
                    return (sb.ToString() + " 10 - reporting that this card is \"about to get access granted\" (expecting C_329 Host Response) ");
                case 11:
                    return (sb.ToString() + " 11 - access denied count exceeded  ");
                case 12:
                    return (sb.ToString() + " 12 - access denied - asked for host approval, then host denied ");
                case 13:
                    return (sb.ToString() + " 13 - request rejected: Airlock is Busy");
                case 14:
                    return (sb.ToString() + " 14 - Connection issue with AAM component (failed to connect or timeout)");
                case 15:
                    return (sb.ToString() + " 15 - Authentication or validation failure, specified in the “nAuth*” fields");

                //Added DblCardFull
                case 31:
                    // Codes 16–30 have no case here and fall to the default text. Only 31 and 32
                    // describe double-card events.
                    return (sb.ToString() + " 31 - Request granted: Double-card event");
                case 32:
                    return (sb.ToString() + " 32 - Request granted: Double-card event while in uncontrolled state (locked/unlocked)");
                default:
                    // Zero, unlisted codes and codes that mask to an unlisted value all end here,
                    // still carrying the "Special " prefix when the raw code was 64 or more.
                    return (sb.ToString() + " Unknown Transaction Code ");
            }
        }

        ///<summary>
        /// Return CardID transaction events. Attempts to match the MID driver events.
        /// 
        ///</summary>
        public static string GetCardIDText(int TranCode)
        {
            //remove the special bit
            //mask off to remove the special user bit of 64.
            Int32 nTranCode = TranCode & 0x3f;

            // As in GetCardFullTranText, the builder carries only the optional prefix. The masked
            // code in nTranCode is used only for the switch.
            var sb = new System.Text.StringBuilder("");

            // Whole-value test against 64. For example, 100 is marked special and then masks to
            // 36, the elevator "unknown error" text.
            if (TranCode >= 64)
            {
                sb.Append("Special ");
            }

            // Codes 1–36 each have a text. Zero and 37–63 fall to the default.
            switch (nTranCode)
            {
                case 1:
                    return (sb.ToString() + " 1 - request rejected: de-activated card ");
                case 2:
                    return (sb.ToString() + " 2 - request rejected: before activation date ");
                case 3:
                    return (sb.ToString() + " 3 - rejected: after expiration date ");
                case 4:
                    return (sb.ToString() + " 4 - request rejected: invalid time");
                case 5:
                    return (sb.ToString() + " 5 - request rejected: invalid PIN ");
                case 6:
                    return (sb.ToString() + " 6 - request rejected: anti-passback violation ");
                case 7:
                    return (sb.ToString() + " 7 - request granted:  apb violation, not used  ");
                case 8:
                    return (sb.ToString() + " 8 - request granted:  apb violation, used  ");
                case 9:
                    return (sb.ToString() + " 9 - request rejected: duress code detected ");
                case 10:
                    return (sb.ToString() + " 10 - request granted:  duress, used  ");
                case 11:
                    return (sb.ToString() + " 11 - request granted:  duress, not used  ");
                case 12:
                    return (sb.ToString() + " 12 - request granted:  full test, not used ");
                case 13:
                    return (sb.ToString() + " 13 - request granted:  full test, used  ");
                case 14:
                    return (sb.ToString() + " 14 - request denied:   never allowed at this reader (all Tz's == 0)  ");
                case 15:
                    return (sb.ToString() + " 15 - request denied:   no second card presented ");
                case 16:
                    return (sb.ToString() + " 16 - request denied:   occupancy limit reached ");
                case 17:
                    return (sb.ToString() + " 17 - request denied:   the area is NOT enabled ");
                case 18:
                    return (sb.ToString() + " 18 - request denied:   use limit  ");
                case 19:
                    return (sb.ToString() + " 19 - request denied:   unauthorized assets  ");
                case 20:
                    return (sb.ToString() + " 20 - request denied:   biometric verification error  ");
                case 21:
                    return (sb.ToString() + " 21 - granting access:  used/not-used transaction will follow  ");
                case 22:
                    return (sb.ToString() + " 22 - request rejected: failed the bio test: no bio record  ");
                case 23:
                    return (sb.ToString() + " 23 - request rejected: failed the bio test: no bio device   ");
                case 24:
                    return (sb.ToString() + " 24 - request rejected: no escort card presented  ");
                case 25:
                    return (sb.ToString() + " 25 - request rejected: obsolete >> m1m/m2m last special user may not exit ");
                case 26:
                    return (sb.ToString() + " 26 - request rejected: obsolete >> m1m/m2m area has no special users yet ");
                case 27:
                    return (sb.ToString() + " 27 - request rejected: obsolete >> m1m/m2m supervisor approval timeout ");
                case 28:
                    return (sb.ToString() + " 28 - request rejected: no asset present - asset is required  ");
                case 29:
                    return (sb.ToString() + " 29 - request rejected: Airlock is Busy");

                //Added DblCardId
                case 30:
                    return (sb.ToString() + " 30 - Request rejected: Incomplete CARD & PIN sequence");
                case 31:
                    return (sb.ToString() + " 31 - Request granted: Double-card event");
                case 32:
                    return (sb.ToString() + " 32 - Request granted: Double-card event while in uncontrolled state (locked/unlocked)");

                //Added I64 ElevatorResult extension
                case 33:
                    // Codes 33–36 report elevator floor-request denials. Combined with the special
                    // prefix, raw codes 97–100 map to the same texts.
                    return (sb.ToString() + " 33 - Request denied: Elevator - floor not in floors served");
                case 34:
                    return (sb.ToString() + " 34 - Request denied: Elevator - floor request not authorized");
                case 35:
                    return (sb.ToString() + " 35 - Request denied: Elevator - timeout");
                case 36:
                    return (sb.ToString() + " 36 - Request denied: Elevator - unknown error");
                default:
                    return (sb.ToString() + " Unknown Transaction Code ");
            }
        }

        /// <summary>
        /// Return CardPassThru transaction events. Attempts to match the MID driver events.
        /// 
        /// </summary>
        public static string GetAssetTranText(int TranCode)
        {
            // Unlike the card lookups, this takes the code as given: there is no masking and no
            // "Special " prefix. Any code outside 1–8 gives the default.
            switch (TranCode)
            {
                case 1:
                    return (" 1	- asset: no access request, no card  ");
                case 2:
                    return (" 2 - asset: no temp buffer to queue asset ");
                case 3:
                    return (" 3 - asset: timeout, no card event ");
                case 4:
                    return (" 4 - asset: have card, asset not in database ");
                case 5:
                    return (" 5	- asset: have card, card is owner ");
                case 6:
                    return (" 6 - asset: have card, card has class rights ");
                case 7:
                    return (" 7	- asset: have card, card has no rights ");
                case 8:
                    return (" 8	- asset: sent a TamperSet command ");       // Asset message for ssc devices.

                default:
                    return (" Unknown Transaction Code ");
            }
        }

        /// <summary>
        /// Return CardBio transaction events.
        /// 
        /// </summary>
        public static string GetBioTranText(int TranCode)
        {
            // Direct mapping of codes 1–6. Codes 1–5 describe verify or enroll outcomes by whether
            // card data and template data were available, and 6 reports enroll completion.
            switch (TranCode)
            {
                case 1:
                    return (" 1 - verify/enroll operation failed, no card data available, no template data available ");
                case 2:
                    return (" 2 - verify/enroll operation completed, no card data available, have template data ");
                case 3:
                    return (" 3 - verify operation failed, have card data, no template data available ");
                case 4:
                    return (" 4 - verify operation completed, did not pass, have card data, have template data ");
                case 5:
                    return (" 5 - verify operation completed, passed, have card data, have template data ");
                case 6:
                    return (" 6 - enroll operation complete ");
                default:
                    return (" Unknown Transaction Code ");
            }
        }


        /// <summary>
        /// Return Transaction Info
        /// 
        /// </summary>
        public static string GetTranInfo(int nTranType, int nTranCode)
        {
            // sb builds the final text. sbMsg holds the code-specific text for the transaction
            // types that switch on nTranCode inline, and is then joined after a type prefix.
            var sb = new System.Text.StringBuilder();
            var sbMsg = new System.Text.StringBuilder();

            // The transaction type decides both the prefix and how nTranCode is read. Some types
            // ignore the code, some switch on it here, and card, card-id, asset and bio types
            // delegate to their own lookups. Any type without a case returns "Unknown Type".
            switch (nTranType)
            {
                case 1:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("SCP power-up diagnostics");
                            break;

                        case 2:
                            sbMsg = sbMsg.Append("host comm, off-line");
                            break;

                        case 3:
                            sbMsg = sbMsg.Append("host comm, on-line");
                            break;

                        case 4:
                            sbMsg = sbMsg.Append("Transaction count exceeds the preset limit");
                            break;

                        case 5:
                            sbMsg = sbMsg.Append("Autosave Configuration save complete");
                            break;

                        case 6:
                            sbMsg = sbMsg.Append("Autosave Database save complete");
                            break;

                        case 7:
                            sbMsg = sbMsg.Append("Critical error detected with data on the controller.  Please reboot controller");
                            break;

                        default:
                            sbMsg = sbMsg.Append(" Unknown Transaction Code");
                            break;
                    }
                    // Example: type 1 with code 3 gives "TypeSys:host comm, on-line". An unlisted
                    // code gives "TypeSys: Unknown Transaction Code", with a space after the colon
                    // because that default text starts with one.
                    sb = sb.AppendFormat("TypeSys:{0}", sbMsg);
                    break;

                case 2:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("comm disabled (result of host command)");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("off-line: timeout (no/bad response from unit");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("off-line: invalid identification from SIO");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("off-line: Encryption could not be established");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("on-line: normal connection");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("hexLoad report: ser_num is address loaded (-1 == last record)");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 2 covers links to SIO units. For example, code 5 gives
                    // "TypeSioComm:on-line: normal connection".
                    sb = sb.AppendFormat("TypeSioComm:{0}", sbMsg);
                    break;

                case 3:
                    // Type 3 produces one fixed text and ignores nTranCode entirely.
                    sb = sb.Append("access denied, invalid card format");
                    break;

                case 4:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("access denied, invalid card format, forward read");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("access denied, invalid card format, reverse read");
                            break;
                        default:
                            sbMsg = sbMsg.Append(" Unknown Transaction Code");
                            break;
                    }
                    // Type 4 distinguishes forward and reverse reads. Every other code gives the
                    // default.
                    sb = sb.AppendFormat("TypeCardBcd:{0}", sbMsg);
                    break;

                case 5: //I32 Card Transaction Case
                    // Card-full types 5, 21, 37, 53 and 69 share GetCardFullTranText, so the same
                    // code reads the same way and only the prefix differs. For example, (5, 66)
                    // gives "TypeCardFull:Special  2 - request accepted: access point unlocked ".
                    sb = sb.AppendFormat("TypeCardFull:{0}", GetCardFullTranText(nTranCode));
                    break;

                case 21: //I32 Double Card Transaction Case
                    sb = sb.AppendFormat("TypeDblCardFull:{0}", GetCardFullTranText(nTranCode));
                    break;

                case 37: //I64 Card Transaction Case
                    sb = sb.AppendFormat("TypeI64CardFull:{0}", GetCardFullTranText(nTranCode));
                    break;

                case 53: //I64/Ic32 Card Transaction Case
                    sb = sb.AppendFormat("TypeI64CardFullIc32:{0}", GetCardFullTranText(nTranCode));
                    break;

                case 69: //I64/AAM Card Transaction Case
                    sb = sb.AppendFormat("TypeI64CardFullAAM:{0}", GetCardFullTranText(nTranCode));
                    break;
               
                case 6: //I32 CardID Transaction Case
                    // Card-id types 6, 22, 38 and 54 share GetCardIDText, including its masking
                    // and special prefix. For example, (38, 33) gives "TypeI64CardId: 33 - Request
                    // denied: Elevator - floor not in floors served".
                    sb = sb.AppendFormat("TypeCardId:{0}", GetCardIDText(nTranCode));
                    break;

                case 22: //I32 Double CardID Transaction Case
                    sb = sb.AppendFormat("TypeDblCardId:{0}", GetCardIDText(nTranCode));
                    break;

                case 38: //I64 CardID Transaction Case
                    sb = sb.AppendFormat("TypeI64CardId:{0}", GetCardIDText(nTranCode));
                    break;

                case 54: //I64/AAM CardID Transaction Case
                    sb = sb.AppendFormat("TypeI64CardIDAAM:{0}", GetCardIDText(nTranCode));
                    break;

                case 7:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("Disconnected");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("Unknown/Off-line");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("Deactivated");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("Activated");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("Fault");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("Exit Delay in Progress");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("Entry Delay in Progress");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Types 7, 8, 9 and 13 add no type prefix. Their result is the bare state
                    // text, such as "Activated" for type 7 with code 4.
                    sb = sb.AppendFormat("{0}", sbMsg);
                    break;

                case 8:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("exit cycle: door use not verified");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("exit cycle: door not used");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("exit cycle: door used");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("host initiated reqest: door use not verified");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("host initiated request: door not used");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("host initiated reqest: door used");
                            break;
                        case 7:     //AccessPoint
                            sbMsg = sbMsg.Append("Exit Request Denied");
                            break;

                        case 8:     //Airlock
                            sbMsg = sbMsg.Append("host request: Cannot complete due to Airlock Busy.");
                            break;

                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 8 mixes exit-cycle results (codes 1–3), host-initiated request results
                    // (4–6), a denied exit (7) and an airlock-busy result (8).
                    sb = sb.AppendFormat("{0}", sbMsg);
                    break;

                case 9:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("Disconnected");
                            break;
                        case 2:
                            // The same state list as type 9 is not shared with type 7. Each type
                            // has its own code numbering, so code 3 means "Deactivated" for type 7
                            // but "Secure" for type 9.
                            sbMsg = sbMsg.Append("Unknown (_RS bits: last known status)");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("Secure");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("Alarm (forced, held, or both)");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("Fault");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    sb = sb.AppendFormat("{0}", sbMsg);
                    break;

                case 10:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("cancel (abort delay)");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("execute (start new)");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("resume, if paused");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("execute (prefix  256 actions)");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("execute (prefix  512 actions)");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("execute (prefix 1024 actions)");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("resume  (prefix  256 actions)");
                            break;
                        case 8:
                            sbMsg = sbMsg.Append("resume  (prefix  512 actions)");
                            break;
                        case 9:
                            sbMsg = sbMsg.Append("resume  (prefix 1024 actions)");
                            break;
                        case 10:
                            sbMsg = sbMsg.Append("command was issued to procedure with no actions - nop");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 10 reports procedure commands. Codes 4–9 distinguish execute and resume
                    // variants by the action-count prefix shown in the text.
                    sb = sb.AppendFormat("TypeProcedure:{0}", sbMsg);
                    break;

                case 11:
                    // Type 11 is a fixed text that ignores nTranCode.
                    sb = sb.Append("TypeUserCmnd: 1 - command entered by the user...");
                    break;

                case 18:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("Executed the command");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("rejected user command: command is not allowed at this ACR");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("rejected user command: not authorized at this ACR");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("rejected user command: invalid command parameter(s)");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 18 reports the outcome of user commands. Code 1 means executed, and
                    // codes 2–4 give the reason for a rejection.
                    sb = sb.AppendFormat("TypeUserCmndX: {0}", sbMsg);
                    break;

                case 19:
                    // Type 19 reports a changed use limit as a fixed text. The code is not read.
                    sb = sb.Append("TypeUseLimit: Use limit changed, reporting new limit");
                    break;

                case 12:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("became inactive");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("became active");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 12 has only two states, so every code other than 1 and 2 is unknown.
                    sb = sb.AppendFormat("TypeActivate:{0}", sbMsg);
                    break;

                case 126:
                    // Type 126 gives only the label with no detail, and ignores the code.
                    sb = sb.Append("TypeAsci");
                    break;

                case 13:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("Disabled, No REX");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("Unlocked");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("Locked (No Access, REX Enabled)");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("Facility Code Only");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("Card Only");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("PIN Only");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("Card and PIN");
                            break;
                        case 8:
                            sbMsg = sbMsg.Append("PIN or Card");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 13 gives the bare mode name without a prefix. For example, code 7 gives
                    // "Card and PIN".
                    sb = sb.AppendFormat("{0}", sbMsg);
                    break;

                case 127:       //log on
                    // Type 127 gives only the label and its colon, with nothing after it, whatever
                    // the code.
                    sb = sb.Append("TypeSioDiag:");
                    break;

                case 14:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("first disarm command executed (mask_count was 0, all MPs got masked)");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("subsequent disarm command executed (mask_count incremented, MPs already masked)");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("override command: armed (mask_count cleard, all points unmasked)");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("override command: disarmed (mask_count set, unmasked all points)");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("force arm command, MPG armed, (may have active zones, mask_count is now zero)");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("force arm command, MPG not armed (mask_count decremented)");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("standard arm command, MPG armed (did not have active zones, mask_count is now zero)");
                            break;
                        case 8:
                            sbMsg = sbMsg.Append("standard arm command, MPG did not arm, (had active zones, mask_count unchanged)");
                            break;
                        case 9:
                            sbMsg = sbMsg.Append("standard arm command, MPG still armed, (mask_count decremented)");
                            break;
                        case 10:
                            sbMsg = sbMsg.Append("override arm command, MPG armed (mask_count is now zero)");
                            break;
                        case 11:
                            sbMsg = sbMsg.Append("override arm command, MPG did not arm, (mask_count decremented)");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 14 texts record how the mask_count moved for each arm, disarm or
                    // override command. Code 8, for example, reports an arm that failed with the
                    // count unchanged.
                    sb = sb.AppendFormat("TypeMpg:{0}", sbMsg);
                    break;

                case 23:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("DISARMED all points normal (no zones in fault/trouble state)");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("DISARMED, some points in fault state (supervisory fault or point is off-line)");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("ARMED_AWAY");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("ARMED_STAY");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("ARMED_INSTANT");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("ARMED, entry delay is in progress");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("ARMING, exit delay is in progress");
                            break;
                        case 8:
                            sbMsg = sbMsg.Append("NEW_ALARM");
                            break;
                        case 9:
                            sbMsg = sbMsg.Append("ALARM_CANCELLED");
                            break;
                        case 10: //ACR Extension feature for MPG IPS
                            sbMsg = sbMsg.Append("PointSet");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 23 reports intrusion-group states. Code 10 ("PointSet") is the only
                    // entry that is not an arm, disarm or alarm state.
                    sb = sb.AppendFormat("TypeMpgIps:{0}", sbMsg);
                    break;

                case 15:
                    switch (nTranCode)
                    {
                        case 1:
                            sbMsg = sbMsg.Append("area disabled");
                            break;
                        case 2:
                            sbMsg = sbMsg.Append("area enabled");
                            break;
                        case 3:
                            sbMsg = sbMsg.Append("occupancy count reached zero");
                            break;
                        case 4:
                            sbMsg = sbMsg.Append("occupancy count reached the \"downward-limit\"");
                            break;
                        case 5:
                            sbMsg = sbMsg.Append("occupancy count reached the \"upward-limit\"");
                            break;
                        case 6:
                            sbMsg = sbMsg.Append("occupancy count reached the \"max-occupancy-limit\"");
                            break;
                        case 7:
                            sbMsg = sbMsg.Append("multi-occupancy mode change");
                            break;
                        case 8:
                            sbMsg = sbMsg.Append("multi-occupance mode change could not be made - the area is not empty");
                            break;
                        default:
                            sbMsg = sbMsg.Append("Unknown Transaction Code");
                            break;
                    }
                    // Type 15 reports area enable changes, occupancy limits reached and
                    // multi-occupancy mode changes.
                    sb = sb.AppendFormat("TypeArea:{0}", sbMsg);
                    break;

                case 16:
                    sb = sb.AppendFormat("TypeAsset:{0}", GetAssetTranText(nTranCode));
                    break;

                case 32:
                    // Types 16 and 32 both use GetAssetTranText. Codes 64 and above are not masked
                    // there, so they read as unknown.
                    sb = sb.AppendFormat("TypeAssetI64:{0}", GetAssetTranText(nTranCode));
                    break;


                case 17:
                    // Types 17 and 33 produce the same "TypeBio1I64:" prefix, so the text alone
                    // does not reveal which type was reported.
                    sb = sb.AppendFormat("TypeBio1I64:{0}", GetBioTranText(nTranCode));
                    break;


                case 33:
                    sb = sb.AppendFormat("TypeBio1I64:{0}", GetBioTranText(nTranCode));
                    break;

                //ACR Ext Feature
                case 64:
                    // Type 64 treats only code 1 as "Alarm". Every other code, including 0 and
                    // unknown values, reads as "Secure".
                    sb = sb.AppendFormat("TypeAcrExtFeatureStls: {0}", nTranCode == 1 ? "Alarm" : "Secure");
                    break;

                case 65:
                    // Type 65 uses the opposite default: only code 3 reads "Secure", and every
                    // other code reads "Alarm".
                    sb = sb.AppendFormat("TypeAcrExtFeatureCoS: {0}", nTranCode == 3 ? "Secure" : "Alarm");
                    break;

                case 26: //added CosElevator
                    // The code text comes from ToElevatorFloorStatus. AppendFormat writes into sb
                    // directly, so this result is returned like the others.
                    sb.AppendFormat("TypeCoSElevator: {0}", ToElevatorFloorStatus(nTranCode));
                    break;

                default:
                    // Unlisted types ignore nTranCode. For example, (99, 1) gives "Unknown Type".
                    sb = sb.Append("Unknown Type");
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Return CommFail Reason
        /// </summary>
        public static string CommFailReason(int reason)
        {
            // Reasons 0–8 map to fixed texts. Code 0 is returned as "No error", so callers get
            // text even when nothing failed.
            switch (reason)
            {
                case 0:
                    return "No error";
                case 1:
                    return "Timeout";
                case 2:
                    return "Reply too long";
                case 3:
                    return "Command too tong";
                case 4:
                    return "CRC Error";
                case 5:
                    return "Sequence mumber";
                case 6:
                    return "Detached";
                case 7:
                    return "Deleted";
                case 8:
                    return "Cipher Error";
                default:
                    // An unlisted reason keeps its number, such as "Fail 12" for 12 or "Fail -1"
                    // for -1.
                    return string.Format("Fail {0}", reason);
            }
        }

        /// <summary>
        /// Return NAK Reason
        /// </summary>
        public static string NakReason(int nNakCode)
        {
            // NAK codes 0–6 are listed. Note that 0 is a real reason here ("invalid header"), not
            // an empty value.
            switch (nNakCode)
            {
                case 0:
                    return "invalid header";
                case 1:
                    return "invalid command type";
                case 2:
                    return "invalid command extension";
                case 3:
                    return "invalid spec block or record size";
                case 4:
                    return "invalid data";
                case 5:
                    return "command requires LOG-ON";
                case 6:
                    return "not accepted on STANDBY channel";
                default:
                    // Other codes keep their number. For example, 9 gives "NAK_d reason:9".
                    return string.Format("NAK_d reason:{0}", nNakCode);
            }
        }

        /// <summary>
        /// convert SCP time notation as taken in e_sec, eg.the member of struct SCMDREPLY, 
        /// to Windows format
        /// </summary>
        public static DateTime ConvertSCPTimeToDateTime(long e_sec)
        {
            // SCP time notation: time elapsed (in seconds) since 1970-Jan-01 00:00:00, i.e. Posix time
            DateTime baseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            // Seconds become ticks by multiplying by TimeSpan.TicksPerSecond (10,000,000) and are
            // then added to the ticks of the 1970 base. For example, 86400 adds 864,000,000,000
            // ticks and gives 1970-01-02 00:00:00. Negative values step back before 1970.
            long baseFileTime = e_sec * TimeSpan.TicksPerSecond + baseDate.Ticks;

            // No time-zone offset is applied. The result has the same clock reading as
            // ConvertSCPTimeToDateTimeUTC and differs only in Kind. Totals outside the DateTime
            // range make this constructor throw ArgumentOutOfRangeException.
            return new DateTime(baseFileTime, DateTimeKind.Local);
        }

        /// <summary>
        /// convert SCP time notation as taken in e_sec, eg.the member of struct SCMDREPLY, 
        /// to Windows UTC format
        /// </summary>
        public static DateTime ConvertSCPTimeToDateTimeUTC(long e_sec)
        {
            // SCP time notation: time elapsed (in seconds) since 1970-Jan-01 00:00:00, i.e. Posix time
            DateTime baseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Same tick arithmetic as the local version, starting from the 1970 base marked as
            // Utc.
            long baseFileTime = e_sec * TimeSpan.TicksPerSecond + baseDate.Ticks;

            // The Kind is Utc, so later conversions such as ToLocalTime apply the machine's offset
            // to this value.
            return new DateTime(baseFileTime, DateTimeKind.Utc);
        }

        /// <summary>
        /// Return Device Version as a string
        /// </summary>
        public static string GetDeviceVersion(int device)
        {
            // Codes 0–5 and 7–9 have names. Code 6 and every other value give "UNKNOWN".
            switch (device)
            {
                case 0:
                    return "SCP2";
                case 1:
                    return "SCPC";
                case 2:
                    return "SCPE";
                case 3:
                    return "SCP2AES";
                case 4:
                    return "SCPCAES";
                case 5:
                    return "SCPEAES";
                case 7:
                    return "EP2500";
                case 8:
                    return "EP1502";
                case 9:
                    return "EP1501";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Function will find an int with consecutive numbers from a given collection.
        /// </summary>
        /// <param name="list">All Pin values within a given controller</param>
        /// <returns>A list of all lists of pins within the controller that are consecutive</returns>
        public static List<List<int>> FindConsecutiveList(this IEnumerable<int> list)
        {
            // Each inner list is one run in which every element is exactly one more than the one
            // before it. Runs follow the input order, and the input is not sorted here.
            var MasterList = new List<List<int>>();

            // A null sequence makes this foreach throw NullReferenceException. An empty one skips
            // the loop and returns an empty outer list.
            foreach (var p in list)
            {
                // The first element always opens a run. After that, every inner list holds at
                // least one value, so LastOrDefault below always returns a real last element.
                if (MasterList.Count == 0)
                    MasterList.Add(new List<int>() { p });
                else if (p - MasterList[MasterList.Count - 1].LastOrDefault() == 1)
                {
                    // p continues the current run only when it is exactly the last value plus one.
                    // For example, 1,2,3,5,6,9 gives [[1,2,3],[5,6],[9]].
                    MasterList[MasterList.Count - 1].Add(p);
                }
                else MasterList.Add(new List<int>() { p });
            }
            // Because order is kept, unsorted input splits more. For example, 3,2,1 gives three
            // single-element runs, and a duplicate such as 4,4,5 gives [[4],[4,5]].
            return MasterList;
        }

        /// <summary>
        /// Function will take an int, or more preciselly a bit flag converted into int,
        /// and return the definition of the set bit(s)
        /// </summary>
        /// <param name="status">Int representing a bit flag of 8 bits</param>
        /// <returns>A string representation of the string[0] with the definition and the Color Red or Green for string[1]</returns>
        public static string[] GetDoorStatus(this int status)
        {
            string[] data = new string[] { "Undefined", "Green" };
            //MP or REX Offline, highest order since everything else will not be properly
            if ((status & 8) != 0) return new string[] { "Offline", "Red" };
            //MP Door not Attached, second order by forensic requirements
            if ((status & 128) != 0) return new string[] { "Not Attached", "Red" };
            // Bit 8 (offline) and bit 128 (not attached) take priority, so the low three bits are
            // read only when both are clear. For example, 10 (0x0A) reports "Offline" even though
            // its low bits equal 2. status & 7 is always 0–7, and each of those values has a case
            // that returns here.
            switch (status & 7)
            {
                //From first 3 bits of the parsed byte.
                case 0:
                    // The result is always a new two-element array: the label first, then "Red" or
                    // "Green". Only the two normal states, 0 and 1, are green.
                    return new string[] { "Deactivated", "Green" };
                case 1:
                    return new string[] { "Activated", "Green" };
                case 2:
                    // Example: 18 (0x12) has bits 8 and 128 clear and low bits 2, so it gives
                    // "Ground Fault" in red.
                    return new string[] { "Ground Fault", "Red" };
                case 3:
                    return new string[] { "Short", "Red" };
                case 4:
                    return new string[] { "Open Circuit", "Red" };
                case 5:
                    return new string[] { "Foreign Voltage", "Red" };
                case 6:
                    return new string[] { "Non-Settling Error", "Red" };
                case 7:
                    return new string[] { "Supervisory Fault", "Red" };
            }
            //Last bits to check
            if ((status & 16) != 0) return new string[] { "Masked", "Green" };

            if ((status & 32) != 0) return new string[] { "Entry or Exit Delay in Progress", "Green" };

            if ((status & 64) != 0) return new string[] { "Entry Delay in Progress", "Green" };

            return data;
        }

        /// <summary>
        /// Function will take an int parsed from a hexstring and return the definition of the set bit(s)
        /// </summary>
        /// <param name="status">Int representing a bit flag </param>
        /// <param name="flag">Flag used to pass ForcedOpenStatus definitions, STATUS_1 == true and STATUS_2 == false</param>
        /// <returns>A string representation of the string[0] with the definition and the Color Red or Green for string[1]</returns>
        public static string[] GetAccessPointStatus(this int status, bool flag)
        {
            // flag picks which half of the byte is read. true reads the forced-open bits 4 and 8,
            // and false reads the held-open bits 16 to 128. Bits of the other half never affect
            // the result.
            if (flag)
            {
                // A masked alarm (bit 8) outranks a forced door (bit 4). For example, 12 (0x0C)
                // reports the mask in green, and only 4 without 8 gives the red forced-open state.
                if ((status & 8) != 0) { return new string[] { "Door Forced Open Alarm is Masked", "Green" }; }
                else if ((status & 4) != 0) { return new string[] { "Door is Forced Open", "Red" }; }
                else return new string[] { "No Door Forced Open Alarm", "Green" };
            }
            else
            {
                //Check is HeldOpenStatus Masked
                if ((status & 32) != 0) { return new string[] { "Door Held Open Alarm is Masked", "Green" }; }
                //Check is Held Open Pre-Alarm State
                else if ((status & 64) != 0) { return new string[] { "Door Held Open Pre-Alarm", "Green" }; }
                //Check is Extended Held Open Mode
                else if ((status & 128) != 0) return new string[] { "Extended Held Open Mode", "Green" };
                //Check is HeldOpen
                else if ((status & 16) != 0) { return new string[] { "Door is Held Open", "Red" }; }
                // Checks run in the order masked (32), pre-alarm (64), extended mode (128), then
                // held (16), so the held-open red state shows only when none of the higher bits is
                // set. For example, 48 (0x30) reports "Door Held Open Alarm is Masked".
                return new string[] { "No Door Held Open Alarm", "Green" };
            }
        }

        /// <summary>
        /// Function will take an int parsed from a hex string and return the definition of the set bit(s)
        /// </summary>
        /// <param name="status">Int representing a bit flag</param>
        /// <returns>A string representation of the string[0] with the definition and the Color Red or Green for string[1]</returns>
        public static string[] GetTamperStatus(this int status)
        {
            string[] data = new string[] { "Unknown", "Green" };
            // Unlike the door methods, this compares the whole value rather than individual bits.
            // A value such as 9 or 16 matches no case and returns the "Unknown"/"Green" default.
            switch (status)
            {
                case 0:
                    return new string[] { "Secure", "Green" };
                case 1:
                    return new string[] { "Alarm", "Red" };
                case 2:
                    return new string[] { "Low Battery", "Red" };
                case 3:
                case 4:
                    // Codes 3 and 4 share one label, so the result does not tell them apart.
                    return new string[] { "Reader/Tamper Offline", "Red" };
                case 5:
                    return new string[] { "Jammed/Stalled Motor", "Red" };
                case 6:
                    return new string[] { "Lock not paired with hub", "Red" };
                case 7:     //no definition
                    // Code 7 returns the same "Unknown"/"Green" array as any unlisted value.
                    return data;
                case 8:
                case 80:
                    // Both 8 and 80 map to this red offline label, and values in between that are
                    // not listed fall through to the default.
                    return new string[] { "Reader or interface offline", "Red" };
            }
            return data;
        }
        #endregion
    }
}
