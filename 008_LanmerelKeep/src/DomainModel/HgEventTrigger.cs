/*
 * Builds a fixed, in-memory catalogue of event trigger definitions. Each entry ties a readable
 * label to the numeric source, transaction, code and argument values that identify an event, plus
 * a text category in SourceType. The whole catalogue sits in one static list that a single
 * collection initializer fills when the type is first initialized, so every reader of
 * HgEventTrigger.Items shares the same instances. The type has no lookup logic, so finding an
 * entry means filtering the list on its fields. The list follows Key order, not source or code
 * order, so an entry cannot be reached by position or by binary search on those numbers.
 */
namespace Lanmerel.Keep.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Plain data holder with public getters and setters, no constructor logic and no validation. A
    /// default instance therefore has null strings, a null EventTransactions array and zero for
    /// every int; the catalogue entries set every property. Because the setters are public, any
    /// code that holds an entry taken from Items can change it, and that change is then seen by
    /// everything else that uses the shared list.
    /// </summary>
    public class HgEventTrigger
    {
        /// <summary>
        /// In the catalogue this is a 24-character hexadecimal string, and no two entries share
        /// one. It is stored as plain text, so a match against it compares characters exactly, and
        /// a different letter case would not match.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Display label only; nothing in this type matches on it. Some labels differ by just a
        /// suffix while their numbers differ too. For example, "Access Denied Invalid Card
        /// Format-FWD" has EventCode 1 and "Access Denied Invalid Card Format-REV" has EventCode 2,
        /// and both use transaction 4 on source 9.
        /// </summary>
        public string CommonName { get; set; }
        /// <summary>
        /// In the catalogue each source number goes with one SourceType: 0 and 2 with Controller;
        /// 4, 5 and 6 with Downstream; 7 with Input; 8 with Output; 9, 10, 11, 13 and 14 with
        /// Reader; 15 with Schedule; 20 with Area. The pairing is kept by hand in every entry, so
        /// editing EventSource without SourceType, or the other way round, makes the two disagree.
        /// </summary>
        public int EventSource { get; set; }
        /// <summary>
        /// An array rather than one number, because some entries match several transactions, such
        /// as {5,21,37,53} or {6,22,38}, while most list one. A match must test whether the array
        /// contains the transaction. For example, transaction 22 with code 5 on source 9 finds
        /// "Access Denied - Wrong Pin", whose array is {6,22,38]. Transaction 22 with code 15 finds
        /// nothing, because "Access Denied - No Second Card Presented" lists only {6}. The arrays
        /// are shared references, so writing to an element changes the catalogue for every user.
        /// </summary>
        public int[] EventTransactions { get; set; }
        /// <summary>
        /// A code alone does not pick out an entry, even within one source. On source 9, code 4
        /// with arg 0 appears three times: with transaction {8} ("Host initiated request- Door use
        /// not verified"), with {13} ("Reader Mode-Facility Code Only") and with {6,22,38} ("Access
        /// Denied - Door Schedule"). Leaving the transaction out of a match would therefore return
        /// more than one entry.
        /// </summary>
        public int EventCode { get; set; }
        /// <summary>
        /// Zero in many entries. Where several entries share source, transaction and code, this
        /// value tells them apart. For example, source 7, transaction 7 and code 3 occur five
        /// times, with args 1 to 5: "Input Secure-Was Active", "Inactive", "Alarm", "Fault" and
        /// "Alarm or Fault". Likewise, source 11, transaction 9 and code 4 split into separate
        /// entries by args 1, 3, 4, 5 and 6.
        /// </summary>
        public int EventArg { get; set; }
        /// <summary>
        /// Text category whose catalogue values are Reader, Input, Controller, Downstream, Area,
        /// Output and Schedule, each written with a leading capital. A case-sensitive comparison
        /// against a lower-case form such as "reader" therefore matches no entry.
        /// </summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Filled once by this initializer during type initialization, which the runtime runs a
        /// single time before first use. The readonly modifier fixes only the field's reference.
        /// The list itself can still be added to, removed from or cleared, and its entries can be
        /// edited by any code. List&lt;T&gt; does not coordinate such changes, and changing it
        /// while another caller enumerates it makes that enumeration throw
        /// InvalidOperationException on its next step.
        /// </summary>
        public static readonly List<HgEventTrigger> Items = new List<HgEventTrigger>()
        {
            new HgEventTrigger()
            {
                // Keys in this list rise by one in their last hexadecimal digits from each entry
                // to the next, so list order and Key order match. A new entry given the next
                // unused value keeps that order. Reusing an existing value would give two entries
                // the same Key.
                Key = "57ac589bced37c16ac40c36c",
                CommonName = "Host initiated request- Door use not verified",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c36d",
                CommonName = "Reader Tamper Alarm",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c36e",
                CommonName = "Input Disconnected",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c36f",
                CommonName = "Access Denied. Invalid Facility Code",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c370",
                CommonName = "Access Denied - Wrong Pin",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c371",
                CommonName = "Reader REX 1-Disconnected",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c372",
                CommonName = "Controller Monitor Point Secure-Was Inactive",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c373",
                CommonName = "Downstream Tamper Secure-Was Active",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c374",
                CommonName = "Downstream Offline, No/Bad response",
                EventSource = 4,
                EventTransactions = new[] {2},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c375",
                CommonName = "Reader REX 2-Secure, Was Inactive",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c376",
                CommonName = "Exit cycle, Door not used",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c377",
                CommonName = "Controller Monitor Point Secure-Was Alarm",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c378",
                CommonName = "Multi-Occupancy mode was changed",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 7,
                EventArg = 0,
                SourceType = "Area"
            },
            
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c379",
                CommonName = "Output Offline",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37a",
                CommonName = "Downstream Power Offline",
                EventSource = 6,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37b",
                CommonName = "Input Secure-Was Fault",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37c",
                CommonName = "Reader Mode-Card Only",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37d",
                CommonName = "Reader Tamper Disconnected",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37e",
                CommonName = "Door Held Open or Forced Open Secure",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c37f",
                CommonName = "Access Denied - Invalid Card Format",
                EventSource = 9,
                EventTransactions = new[] {3},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c380",
                CommonName = "Reader REX 1-Secure, Was Alarm",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c381",
                CommonName = "Controller Online",
                EventSource = 0,
                EventTransactions = new[] {1},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c382",
                CommonName = "Access Denied - Card / PIN not found",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c383",
                CommonName = "Access Denied - Card has Expired",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c384",
                CommonName = "Access Denied - Not Active",
                EventSource = 9,
                EventTransactions = new[] {6,22, 38},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c385",
                CommonName = "Reader Mode-Facility Code Only",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c386",
                CommonName = "Downstream Tamper Secure-Was Inactive",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c387",
                CommonName = "Reader REX 1-Secure, Was Fault",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c388",
                CommonName = "Reader Mode-PIN Only",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c389",
                CommonName = "Door Just Opened",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 6,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38a",
                CommonName = "Door Forced Open Alarm",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 4,
                EventArg = 1,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38b",
                CommonName = "Access Granted - Facility Code Only - Not Used",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 7,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38c",
                CommonName = "Door Held Open pre-alarm only",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38d",
                CommonName = "Controller Monitor Point Secure-Was Fault",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38e",
                CommonName = "Output Secure-Was Alarm",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c38f",
                CommonName = "Reader Tamper Secure-Was Alarm",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c390",
                CommonName = "Any other Door Secure",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 7,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c391",
                CommonName = "Reader Door Contact-Disconnected",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c392",
                CommonName = "Access Granted",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 13,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c393",
                CommonName = "Output Secure-Was Fault",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c394",
                CommonName = "Occupancy count reached Zero",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c395",
                CommonName = "Access Denied - Access Point Locked",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c396",
                CommonName = "Reader REX 2-Secure, Was Alarm or Fault",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c397",
                CommonName = "Command entered by user",
                EventSource = 9,
                EventTransactions = new[] {11},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c398",
                CommonName = "Reader REX 2-Secure, Was Active",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c399",
                CommonName = "Downstream Tamper Offline",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39a",
                CommonName = "Access Denied - Deactivated Card",
                EventSource = 9,
                EventTransactions = new[] {6,22, 38},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39b",
                CommonName = "Access Denied - No Second Card Presented",
                EventSource = 9,
                EventTransactions = new[] {6},
                EventCode = 15,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39c",
                CommonName = "Input Secure-Was Inactive",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39d",
                CommonName = "Door Forced Open Secure",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39e",
                CommonName = "Downstream Tamper Secure-Was Alarm or Fault",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c39f",
                CommonName = "Exit cycle, Door used",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a0",
                CommonName = "Input Alarm",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a1",
                CommonName = "Downstream Power Alarm",
                EventSource = 6,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a2",
                CommonName = "Access Denied - Occupancy limit Reached",
                EventSource = 9,
                EventTransactions = new[] {6},
                EventCode = 16,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a3",
                CommonName = "Anti-passback Violation",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a4",
                CommonName = "Double Tap Event",
                EventSource = 9,
                EventTransactions = new[] {6},
                EventCode = 31,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a5",
                CommonName = "Exit cycle, Door use not verified",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a6",
                CommonName = "Downstream Online, HexLoad",
                EventSource = 4,
                EventTransactions = new[] {2},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a7",
                CommonName = "Input Exit Delay In Progress",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a8",
                CommonName = "Access point is unlocked",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3a9",
                CommonName = "Reader REX 2-Fault",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3aa",
                CommonName = "Input Secure-Was Active",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ab",
                CommonName = "Access Denied - Airlock is Busy",
                EventSource = 9,
                EventTransactions = new[] {6},
                EventCode = 29,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ac",
                CommonName = "Output Secure-Was Alarm or Fault",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ad",
                CommonName = "Controller Offline",
                EventSource = 0,
                EventTransactions = new[] {1},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ae",
                CommonName = "Downstream Tamper Disconnected",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3af",
                CommonName = "Access Denied - No Door Access",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 14,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b0",
                CommonName = "Access Denied Invalid Card Format-REV",
                EventSource = 9,
                EventTransactions = new[] {4},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b1",
                CommonName = "Access Denied - Door Schedule",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b2",
                CommonName = "Reader Mode-PIN or Card",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 8,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b3",
                CommonName = "Reader Door Contact-Unknown",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b4",
                CommonName = "Any other Reader Alarm",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 4,
                EventArg = 6,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b5",
                CommonName = "Reader Mode-Locked",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b6",
                CommonName = "Reader REX 2-Secure, Was Fault",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b7",
                CommonName = "Output Disconnected",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b8",
                CommonName = "Reader REX 2-Unknown",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3b9",
                CommonName = "Reader REX 1-Unknown",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ba",
                CommonName = "Input Secure-Was Alarm",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3bb",
                CommonName = "Input Offline",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3bc",
                CommonName = "Access Granted - Not Used",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 12,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3bd",
                CommonName = "Reader Mode-Card and PIN",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 7,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3be",
                CommonName = "Downstream Power Secure",
                EventSource = 6,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3bf",
                CommonName = "Door Held Open or Forced Open Alarm",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 4,
                EventArg = 5,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c0",
                CommonName = "Door Just Closed",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c1",
                CommonName = "Area was disabled",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c2",
                CommonName = "Output Alarm",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c3",
                CommonName = "Reader Mode-Unlocked",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c4",
                CommonName = "Access Granted - Anti-passback Violation",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 8,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c5",
                CommonName = "Request Rejected-Invalid issue code",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c6",
                CommonName = "Reader REX 1-Secure, Was Inactive",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c7",
                CommonName = "Input Entry Delay In Progress",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 7,
                EventArg = 0,
                SourceType = "Input"
            
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c8",
                CommonName = "Occupancy count reached the Maximum Occupancy limit",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3c9",
                CommonName = "Reader Tamper Unknown",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ca",
                CommonName = "Downstream Tamper Secure-Was Alarm",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3cb",
                CommonName = "Downstream Offline, Invalid ID",
                EventSource = 4,
                EventTransactions = new[] {2},
                EventCode = 3,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3cc",
                CommonName = "Access Granted - Anti-passback Violation, not used",
                EventSource = 9,
                EventTransactions = new[] {6,22,38},
                EventCode = 7,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3cd",
                CommonName = "Schedule-Became Active",
                EventSource = 15,
                EventTransactions = new[] {12},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Schedule"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ce",
                CommonName = "Access Granted - Facility Code Only",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 8,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3cf",
                CommonName = "Reader REX 1-Fault",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d0",
                CommonName = "Reader Tamper Fault",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d1",
                CommonName = "Reader Tamper Secure-Was Inactive",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d2",
                CommonName = "Area was enabled",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 2,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d3",
                CommonName = "Occupancy count reached the 'downward-limit'",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d4",
                CommonName = "Door Held Open Secure",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d5",
                CommonName = "Controller Monitor Point Secure-Was Active",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d6",
                CommonName = "Reader Mode-Disabled",
                EventSource = 9,
                EventTransactions = new[] {13},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d7",
                CommonName = "Host initiated request- Door used",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 6,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d8",
                CommonName = "Downstream Power Disconnected",
                EventSource = 6,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3d9",
                CommonName = "Controller Monitor Point Secure-Was Alarm or Fault",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3da",
                CommonName = "Input Fault",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3db",
                CommonName = "Reader REX 1-Secure, Was Active",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3dc",
                CommonName = "Reader REX 1-Secure, Was Alarm or Fault",
                EventSource = 13,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3dd",
                CommonName = "Downstream Tamper Secure-Was Fault",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3de",
                CommonName = "Reader Tamper Secure-Was Alarm or Fault",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3df",
                CommonName = "Door Held Open Alarm",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 4,
                EventArg = 4,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e0",
                CommonName = "Schedule-Became Inactive",
                EventSource = 15,
                EventTransactions = new[] {12},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Schedule"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e1",
                CommonName = "Reader Door Contact-Fault",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e2",
                CommonName = "About to get Access Grant, Host",
                EventSource = 9,
                EventTransactions = new[] {5,21,37,53},
                EventCode = 10,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e3",
                CommonName = "Access Denied Invalid Card Format-FWD",
                EventSource = 9,
                EventTransactions = new[] {4},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e4",
                CommonName = "Door Held Open and Forced Open Alarm",
                EventSource = 11,
                EventTransactions = new[] {9},
                EventCode = 4,
                EventArg = 3,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e5",
                CommonName = "Downstream Tamper Alarm",
                EventSource = 5,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Downstream"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e6",
                CommonName = "Reader Tamper Secure-Was Fault",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 4,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e7",
                CommonName = "Output Secure-Was Inactive",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 2,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e8",
                CommonName = "Occupancy count reached the 'upward-limit'",
                EventSource = 20,
                EventTransactions = new[] {15},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Area"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3e9",
                CommonName = "Reader REX 2-Secure, Was Alarm",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 3,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ea",
                CommonName = "Host initiated request- Door not used",
                EventSource = 9,
                EventTransactions = new[] {8},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3eb",
                CommonName = "Double Tap Event - Door in uncontrolled state (locked/unlocked)",
                EventSource = 9,
                EventTransactions = new[] {6},
                EventCode = 32,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ec",
                CommonName = "Reader REX 2-Disconnected",
                EventSource = 14,
                EventTransactions = new[] {7},
                EventCode = 1,
                EventArg = 0,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ed",
                CommonName = "Controller Monitor Point Alarm",
                EventSource = 2,
                EventTransactions = new[] {7},
                EventCode = 4,
                EventArg = 0,
                SourceType = "Controller"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ee",
                CommonName = "Reader Tamper Secure-Was Active",
                EventSource = 10,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Reader"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3ef",
                CommonName = "Output Secure-Was Active",
                EventSource = 8,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 1,
                SourceType = "Output"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3f0",
                CommonName = "Input Secure-Was Alarm or Fault",
                EventSource = 7,
                EventTransactions = new[] {7},
                EventCode = 3,
                EventArg = 5,
                SourceType = "Input"
            },
            new HgEventTrigger()
            {
                Key = "57ac589bced37c16ac40c3f1",
                CommonName = "Downstream Online, Normal",
                EventSource = 4,
                EventTransactions = new[] {2},
                EventCode = 5,
                EventArg = 0,
                SourceType = "Downstream"
            },

        };
    }
}
