/*
 * Builds controller commands and hands them to a queue; it also holds shared lookup data and
 * filters for deciding which records belong to the current controller. ModifyAccessArea322 packs
 * an area occupancy count into a CC_AREASET, wraps it in a CommandEntry and passes it to
 * EnqueueCommand, returning that call's result. The static dictionaries and arrays are shared by
 * every StateMachine instance. Their per-element predicates compare records against the current
 * controller's key, the assigned client's key or the keys of this machine's Readers.
 */
using MongoDB.Bson;
using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Flurl;
using Polly;
using System.Net;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Threading.Channels;
using HttpStatusCode = System.Net.HttpStatusCode;
using Lanmerel.Keep.Dorvevia.Commands;
using System.Runtime.Caching;
using Serilog;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.AwsClient;
using Newtonsoft.Json.Serialization;
using Amazon.CloudWatch.Model;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        #region LowLevelMersury
        
        /// <summary>
        /// Sets an area's occupancy to newCount. The casts to short assume ScpId and area.Index fit
        /// in a short. lastUpdatedOn and isForDb are copied onto the entry unchanged, and
        /// EventModel and LinkedItems are left null. For example, area.Index 5 and newCount 12 give
        /// area_number 5 and occ_set 12.
        /// </summary>
        public async Task<bool> ModifyAccessArea322(LocalAreaInfo area, int newCount, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            // The 3 in command is the sub-command passed with 322 in the entry below. It is kept
            // as given.
            var modifyArea = new CC_AREASET
            {
                scp_number = (short) this.ScpId,
                area_number = (short) area.Index,
                command = 3,
                occ_set = newCount,
            };

            // Whether the command was accepted is decided entirely by EnqueueCommand, whose bool
            // is passed straight back.
            return await EnqueueCommand(new CommandEntry
            {
                Command = 322,
                CommandData = modifyArea,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }
        
        private static readonly char[] EmptyPin = new char[16];
        /// <summary>
        /// Holds 64 entries: the run 1 to 16 written four times. Its order is fixed by position in
        /// the array.
        /// </summary>
        private static readonly short[] AlvPrec = new short[]
        {
            01, 02, 03, 04, 05, 06, 07, 08, 09, 10, 11, 12, 13, 14, 15, 16, 
            01, 02, 03, 04, 05, 06, 07, 08, 09, 10, 11, 12, 13, 14, 15, 16,
            01, 02, 03, 04, 05, 06, 07, 08, 09, 10, 11, 12, 13, 14, 15, 16,
            01, 02, 03, 04, 05, 06, 07, 08, 09, 10, 11, 12, 13, 14, 15, 16
        };

        /// <summary>
        /// Static, so every StateMachine reads and writes the same settings map.
        /// ConcurrentDictionary lets those instances share it across threads without extra locking.
        /// </summary>
        public static ConcurrentDictionary<string, InstanceSettingsInfo> InstanceSettingsDictionary = new ConcurrentDictionary<string, InstanceSettingsInfo>();

        #endregion LowLevelDorvevia
        
        private static readonly string[] NormalInputStatuses = new []
        {
            "Deactivated",
            "Activated",
            "Offline",
            "Not Attached"
        };

        /// <summary>
        /// Downstream device type names held as plain strings. A spelling in this list must match
        /// the other name exactly to count as a match.
        /// </summary>
        private static readonly string[] downstreamTypes = new []
        {
            "Ep1501OnBoard",
            "Ep1502OnBoard",
            "Ep4502OnBoard",
            "Mr52",
            "Mr50",
            "Mr51E",
            "Mr16In",
            "Mr16Out",

            "AperioHub",
            "FnM516Dor",
            "FnM516Do",
            "FnM5_2K",
            "FnM58Rp",
            "FnM510In",
            "FnM52Rp",
            "FnM52Srp",

            "NdeGateway",
            "Pim400",

            "Pw5K1R1",
            "Pw6K1In",
            "Pw6K1Out",
            "Pw6K1R2",

            "Ac_1P",
            "Ac_1",
            "FnNl4",

            "MS_ACS",
            "MS_I8S",
            "MS_R8S",

            "Lp1501OnBoard",
            "Lp3202OnBoard",
            "Lp4502OnBoard",

            "Kone",

            "Pro32R1",
            "Pro32R2",
            "Pro32In",
            "Pro32Out",
            "Rim2E"
        };
        /// <summary>
        /// Reader type names, held in the same plain-string form as the lists around it.
        /// </summary>
        private static readonly string[] readerTypes = new []
        {
            "DorveviaReaderInfo",
            "Ad400ReaderInfo",
            "NdeReaderInfo",
            "AperioReaderInfo",
            "OsdpReaderInfo",
            "LeReaderInfo"
        };

        /// <summary>
        /// Controller type names, held in the same plain-string form as the lists around it.
        /// </summary>
        private static readonly string[] controllerTypes = new[]
        {
            "Ep1501",
            "Ep1502",
            "Ep2500",
            "Ep4502",
            "M5_IC",
            "DorveviaController",
            "Pim400_1501",
            "Pw6k1Ic",
            "Ax_Ssc",
            "MS_ICS",

            "Lp1501",
            "Lp3202",
            "Lp3200",
            "Lp4502",
            "Pro32Ic"
        };

        /// <summary>
        /// A single static instance, so any change to its fields is seen by every StateMachine.
        /// </summary>
        private static readonly MonikerItem FailedCommandMonikerItem = new MonikerItem
        {
            Namespace = "DorveviaServiceEvents",
            Nickname = "dorvevia:rejected"
        };

        /// <summary>
        /// Static map from a string key to a queue of pending entries, shared by all instances.
        /// ConcurrentQueue keeps the entries in the order they were added.
        /// </summary>
        public static ConcurrentDictionary<string, ConcurrentQueue<CommandQueueEntry>> ControllerDatabaseUpdates = new ConcurrentDictionary<string, ConcurrentQueue<CommandQueueEntry>>();

        /// <summary>
        /// These numbered filters all test a setting's ControllerKey against the controllerModel
        /// field. The link filters below read the ControllerModel property instead.
        /// </summary>
        private bool IsElevatorSettingForController(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController2(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController3(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController4(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController5(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController6(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController7(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;
        private bool IsElevatorSettingForController8(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;

        /// <summary>
        /// Matches only links whose Relation is exactly "Controller" and which point at this
        /// controller. Both conditions must hold.
        /// </summary>
        private bool IsControllerLink(ObjectLinkItem x) => x.Relation == "Controller" && x.LinkedObjectKey == ControllerModel.Key;
        /// <summary>
        /// Matches only links whose Relation is "PublishingInstance" and which point at the
        /// assigned client's key. The numbered copies further down apply the same test.
        /// </summary>
        private bool IsPublishingInstanceLink(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;

        /// <summary>
        /// Returns true if any regular or elevator entry names a reader whose key is among this
        /// machine's Readers. The reader keys are recomputed for each entry tested. If there are no
        /// entries or no Readers, the result is false.
        /// </summary>
        private bool UsesOwnReaders(AccessLevelInfo x) => (x.AccessLevelEntries.Any() && x.AccessLevelEntries.Any(k => Readers.Select(j => j.Key).Contains(k.ReaderId))) || (x.ElevatorAccessLevelEntries.Any() && x.ElevatorAccessLevelEntries.Any(k => Readers.Select(j => j.Key).Contains(k.ReaderId)));

        private bool IsPublishingInstanceLink2(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;
        private bool IsPublishingInstanceLink3(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;
        private bool IsPublishingInstanceLink4(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;


        private bool UsesOwnReaders2(AccessLevelInfo x) => (x.AccessLevelEntries.Any() && x.AccessLevelEntries.Any(k => Readers.Select(j => j.Key).Contains(k.ReaderId))) || (x.ElevatorAccessLevelEntries.Any() && x.ElevatorAccessLevelEntries.Any(k => Readers.Select(j => j.Key).Contains(k.ReaderId)));

        /// <summary>
        /// Returns true if the entry's ReaderId matches a key in Readers. The match uses the key's
        /// equality, so the types must line up.
        /// </summary>
        private bool IsOwnReaderEntry(AccessLevelEntryItem x) => Readers.Select(j => j.Key).Contains(x.ReaderId);
        private bool IsOwnReaderElevatorEntry(AccessLevelElevatorEntryItem x) => Readers.Select(j => j.Key).Contains(x.ReaderId);
        private bool IsOwnReaderEntry2(AccessLevelEntryItem x) => Readers.Select(j => j.Key).Contains(x.ReaderId);
        private bool IsOwnReaderElevatorEntry2(AccessLevelElevatorEntryItem x) => Readers.Select(j => j.Key).Contains(x.ReaderId);
        private bool IsElevatorSettingForController9(ElevatorUserSettingsInfo x) => x.ControllerKey == controllerModel.Key;

        
        /// <summary>
        /// Unlike IsControllerLink, these ignore Relation: a link of any relation that points at
        /// this controller's key matches.
        /// </summary>
        private bool IsLinkedToController(ObjectLinkItem x) => x.LinkedObjectKey == ControllerModel.Key;
        private bool IsLinkedToController2(ObjectLinkItem x) => x.LinkedObjectKey == ControllerModel.Key;
        private bool IsLinkedToController3(ObjectLinkItem x) => x.LinkedObjectKey == ControllerModel.Key;
        private bool IsLinkedToController4(ObjectLinkItem x) => x.LinkedObjectKey == ControllerModel.Key;
        private bool IsPublishingInstanceLink5(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;
        private bool IsPublishingInstanceLink6(ObjectLinkItem x) => x.Relation == "PublishingInstance" && x.LinkedObjectKey == AssignedToClient.Key;
        
        /// <summary>
        /// One queued command: a numeric id, its payload, and optional event, link and timestamp
        /// data that callers may leave unset.
        /// </summary>
        public class CommandEntry
        {
            /// <summary>
            /// A Command ID
            /// </summary>
            public short Command { get; set; }

            /// <summary>
            /// The actual command data structure
            /// </summary>
            public IConfigCommand CommandData { get; set; }

            /// <summary>
            /// Not set by ModifyAccessArea322, so it may be null.
            /// </summary>
            public CommandEventModel EventModel { get; set; }

            /// <summary>
            /// Not set by ModifyAccessArea322, so it may be null.
            /// </summary>
            public ObjectLinkItem[] LinkedItems { get; set; }

            /// <summary>
            /// Null unless the caller supplies a time. ModifyAccessArea322 passes its optional
            /// argument through unchanged.
            /// </summary>
            public DateTime? LastUpdatedOn { get; set; }

            /// <summary>
            /// False by default. ModifyAccessArea322 sets it from its isForDb argument.
            /// </summary>
            public bool IsForDatabasePreparation { get; set; }
        }
    }
}
