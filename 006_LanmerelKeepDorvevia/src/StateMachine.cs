/*
 * Builds controller command records for one panel, addressed by ScpId, and hands each to
 * EnqueueCommand, returning whether it was accepted. Higher-level operations chain these.
 * PushReader looks up a reader's contact, REX and strike peripherals and queues their input and
 * output commands, then ACR115 queues the reader, its mode and any area usage. AccessLevels116
 * queues an access level and then its spec command. ReloadAllCards clears cards, re-adds each
 * assigned card, saves the card database and publishes a completion event. Within ACR115 and
 * AccessLevels116, later steps are skipped once an earlier EnqueueCommand returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Dorvevia.ScpdNet.Wrapper;
using MongoDB.Bson.IO;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        private const int MaximumTotalSeconds = 2085978495;

        private DorveviaControllerInfo controllerModel;

        #region Action Commands

        #region 405 - Monitor Point Status Report - Req

        /// <summary>
        /// Asks the panel for the status of count monitor points starting at first. Both values are
        /// narrowed to short, so they must fit in 16 bits or they wrap. The event model gives the
        /// queued command a readable description.
        /// </summary>
        public async Task<bool> MonitorPointStatusReport405(int first, int count, bool isForDb = false)
        {
            var monitorPointStatusReport = new CC_MPSRQ()
            {
                scp_number = (short)ScpId,
                first = (short)first,
                count = (short)count
            };

            return await EnqueueCommand(new CommandEntry()
            {
                Command = 405,
                CommandData = monitorPointStatusReport,
                EventModel = new CommandEventModel("Monitor Point Status Requested")
            });
        }

        #endregion

        #region 1105 - Access Database Download - Req
        
        /// <summary>
        /// Queues an access-database download limited to access levels, with lastModified left at
        /// 0. deleteCards is sent as 1 or 0 in delete_cards.
        /// </summary>
        public async Task<bool> AccessDatabase1105(bool deleteCards = false, bool isForDb = false)
        {
            var adr = new CC_ADR
            {
                scp_number = (short)ScpId,
                intended_module = SCPWrap.DatabaseDownload.IntendedModule.AccessLevelOnly,
                lastModified = 0,
                delete_cards = (short) (deleteCards ? 1 : 0)
            };
            
            return await EnqueueCommand(new CommandEntry {Command = 1105, CommandData = adr, IsForDatabasePreparation = isForDb});
        }
        #endregion

        /// <summary>
        /// Rebuilds this panel's card store. Cards are cleared first, each assigned card is
        /// re-added with the access levels that touch this controller, and the card database is
        /// saved. An event then reports how many cards were pushed. Returns true when it finishes,
        /// whatever the individual enqueue results were.
        /// </summary>
        public async Task<bool> ReloadAllCards(bool isForDb = false)
        {
            // Sent with deleteCards true so the panel's cards are deleted before the re-add loop;
            // its result is not checked.
            await AccessDatabase1105(deleteCards: true);

            var cardsToPush = await MessagePump.WebClient.GetCardAssignmentsForControllerAsync(ControllerModel);
            // Keeps an access level if any of its normal or elevator entries names a reader key in
            // Readers. For example, a level whose only entry targets another controller's reader
            // is dropped. The list is materialised once and shared by every AddModCard7304 call.
            var accessLevels = AccessLevels
                .Where(x => x.AccessLevelEntries.Select(j => j.ReaderId).Intersect(Readers.Select(k => k.Key)).Any() || x.ElevatorAccessLevelEntries.Select(j => j.ReaderId).Intersect(Readers.Select(k => k.Key)).Any()).ToList();
            foreach (var card in cardsToPush)
            {
                // explicitly no try catch or error checking on adding cards
                await AddModCard7304(card, accessLevels);
            }

            // save the card database
            await SaveCardDatabase211();

            // publish an event that we're done
            MessagePump.Publish(new EventParams()
            {
                Instance = InFolder,
                AppKey = "DorveviaService",
                Moniker = new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-pushcommandqueue"
                },
                OccuredOn = DateTime.UtcNow,
                Data = new
                {
                    message = "Finished Reloading Card Database",
                    controllerName = ControllerModel.CommonName,
                    raiseTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone),
                    utcTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
                    totalExecuted = cardsToPush.Count()
                },
                LinkedObjects = new ObjectLinkItem[] { ControllerModel.AsObjectLink("Controller") }
            });

            return true;
        }

        #region 116 - Access Level - Req

        /// <summary>
        /// Sends the access level as a per-reader table. Each slot of tz, indexed by the reader's
        /// ControllerIndex, holds the schedule or elevator access level index for that reader. Only
        /// entries whose reader is in the readers argument are written.
        /// </summary>
        public async Task<bool> AccessLevels116(AccessLevelInfo accessLevel, IEnumerable<DorveviaReaderInfo> readers, IEnumerable<ScheduleInfo> schedules, IEnumerable<ElevatorAccessLevelInfo> elevatorAccessLevels, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            var cc_alvl = new CC_ALVL
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                alvl_number = (short)accessLevel.Index
            };

            // filter reader and elevator entries to just those on this controller
            var controllerReaders = accessLevel.AccessLevelEntries?.Where(x => readers.Select(j => j.Key).Contains(x.ReaderId)) ?? new AccessLevelEntryItem[0];
            // Both filters are lazy and re-read readers on each enumeration. When an entry list is
            // null, an empty array stands in so Any() below does not throw.
            var elevatorReaders = accessLevel.ElevatorAccessLevelEntries?.Where(x => readers.Select(j => j.Key).Contains(x.ReaderId)) ?? new AccessLevelElevatorEntryItem[0];
            // send the empty access level to the controller if none of its entries are on this controller
            if (!controllerReaders.Any() && !elevatorReaders.Any())
            {
                // An access level with no local entries is still queued with tz untouched, so the
                // panel holds that level number. No linked item is attached and the 124 spec
                // command is not sent.
                return await EnqueueCommand(new CommandEntry { Command = 116, CommandData = cc_alvl, EventModel = new AccessLevelCommand { AccessLevel = accessLevel.CommonName }, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
            }

            if (accessLevel.AccessLevelEntries != null)
            {
                foreach (var accessLevelEntryItem in accessLevel.AccessLevelEntries)
                {
                    var reader = readers.FirstOrDefault(x => x.Key == accessLevelEntryItem.ReaderId);
                    if (reader == null)
                        continue;
                    // A missing schedule writes 0 into the slot. Example: a reader with
                    // ControllerIndex 3 and a schedule of Index 5 sets tz[3] = 5.
                    var schedule = schedules.FirstOrDefault(x => x.Key == accessLevelEntryItem.ScheduleId);
                    if (reader.ControllerIndex <= 127) // above 127 this will crash the dll - so we need to make sure it doesn't
                        cc_alvl.tz[reader.ControllerIndex] = (short)(schedule?.Index ?? 0);
                }
            }
            if (accessLevel.ElevatorAccessLevelEntries != null)
            {
                foreach (var accessLevelElevatorEntryItem in accessLevel.ElevatorAccessLevelEntries)
                {
                    var reader = readers.FirstOrDefault(x => x.Key == accessLevelElevatorEntryItem.ReaderId);
                    if (reader == null)
                        continue;
                    // Elevator entries are applied after the normal ones, so for the same reader
                    // the elevator access level index overwrites the schedule index. A missing
                    // elevator level writes 0.
                    var eal = elevatorAccessLevels.FirstOrDefault(x => x.Key == accessLevelElevatorEntryItem.ElevatorAccessLevelId);
                    if (reader.ControllerIndex <= 127) // above 127 this will crash the dll - so we need to make sure it doesn't
                        cc_alvl.tz[reader.ControllerIndex] = (short)(eal?.Index ?? 0);
                }
            }

            var op = await EnqueueCommand(new CommandEntry
            {
                Command = 116,
                CommandData = cc_alvl,
                EventModel = new AccessLevelCommand { AccessLevel = accessLevel.CommonName },
                LinkedItems = new[] { accessLevel.AsObjectLink("AccessLevel") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
            // The spec command is queued only when the 116 command was accepted, and its result
            // becomes the method's result.
            if (op) op = await AccessLevelsSpec124(accessLevel, lastUpdatedOn, isForDb);
            return op;
        }
        #endregion  
        #region 124 - Access Level Spec - Req

        /// <summary>
        /// Queues command 124 carrying only the panel and level number, linked to the access level
        /// the same way as the 116 command.
        /// </summary>
        public async Task<bool> AccessLevelsSpec124(AccessLevelInfo accessLevel, DateTime? lastUpdatedOn, bool isForDb = false)
        {

            var cc_alvlspec = new CC_ALVL_SPEC
            {
                scp_number = (short)ScpId,
                alvl_number = (short)accessLevel.Index
            };

            var op = await EnqueueCommand(new CommandEntry
            {
                Command = 124,
                CommandData = cc_alvlspec,
                EventModel = new AccessLevelCommand { AccessLevel = accessLevel.CommonName },
                LinkedItems = new[] { accessLevel.AsObjectLink("AccessLevel") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
            return op;
        }
        #endregion  
        #region 115 - Access Control Reader - Req

        /// <summary>
        /// Takes a <see cref="DorveviaReaderInfo"/> with and supplies it with appropriate host port number and related reader
        /// </summary>
        public async Task<bool> ACR115(DorveviaReaderInfo reader, DorveviaInputInfo doorContact, DorveviaInputInfo rex, DorveviaOutputInfo strike, bool setOnlineMode, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // The reader command is queued before its mode is set, and area commands follow only
            // while each earlier step succeeded. The door contact, REX and strike go into the
            // reader record.
            var op = await EnqueueCommand(new CommandEntry { Command = 115, CommandData = BuildAcr115(reader, doorContact, rex, strike), EventModel = new ACR115Command() { ACR = reader }, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
            // Online is chosen when setOnlineMode is true and Protected otherwise, which
            // ACRMode308 sends as mode 10 or 8.
            if (op) op = await ACRMode308(reader, setOnlineMode ? DorveviaReaderAccessMethods.Online : DorveviaReaderAccessMethods.Protected, lastUpdatedOn, isForDb);

            // Item1 is the local area index for the door-contact direction, -1 when none. Item2 is
            // the index for the REX direction, 0 when none. Each follow-up runs only when its
            // index is positive.
            var areas = GetAreasForReader(reader);
            if (areas.Item1 > 0)
            {
                if (op) op = await Local115UsedBy(reader, areas.Item1, lastUpdatedOn, isForDb);
            }
            if (areas.Item2 > 0)
            {
                if (op) op = await Measure115UsedBy(reader, areas.Item2, lastUpdatedOn, isForDb);
            }
            return op;
        }

        /// <summary>
        /// Finds the local areas that link this reader and picks among them by the Direction stored
        /// in the link metadata. Returns (-1, 0) when there are no local areas or no match.
        /// </summary>
        private Tuple<int, int> GetAreasForReader(DorveviaReaderInfo reader)
        {
            var areas = new Tuple<int, int>(-1, 0);
            if (LocalAreas.Any())
            {
                // Only areas linking the reader under the "Reader" relation are kept, so Area is
                // set for the direction checks below.
                var tempLms = LocalAreas.Where(x => x.ObjectLinks != null && x.ObjectLinks.Any(j => j.Relation == "Reader" && j.LinkedObjectKey == reader.Key))
                    .Select(x => new { Area = x.ObjectLinks.FirstOrDefault(j => j.Relation == "Reader" && j.LinkedObjectKey == reader.Key), x.Index })
                    .ToList();
                // The first link whose Direction is TransitDc supplies Item1, and the first with
                // None supplies Item2. Links with other directions are ignored.
                var dc = tempLms.FirstOrDefault(x => x.Area.MetaDataBson.FromBsonAnonymousType(new { Direction = LocalAreaReaderDirections.TransitDc }).Direction == LocalAreaReaderDirections.TransitDc);
                var rex = tempLms.FirstOrDefault(x => x.Area.MetaDataBson.FromBsonAnonymousType(new { Direction = LocalAreaReaderDirections.TransitDc }).Direction == LocalAreaReaderDirections.None);
                return new Tuple<int, int>(dc?.Index ?? -1, rex?.Index ?? 0);
            }
            return areas;
        }
        #endregion        
        #region Map Reader to Controller
        /// <summary>
        /// Pushes a reader together with its peripherals. The door contact and REX inputs and the
        /// strike output are queued before the reader record that refers to them. Their results are
        /// not checked, so a failed input or output does not stop the reader command.
        /// </summary>
        public async Task PushReader(DorveviaReaderInfo reader, bool setOnlineMode, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // get the peripherals
            var rexPeripheral = new PeripheralInfo();
            // Only FailedOutcomeException is swallowed. Any other exception from a lookup ends
            // PushReader before anything is queued, since all lookups run first.
            try
            {
                rexPeripheral = await MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Rex);
            }
            catch (FailedOutcomeException)
            {
                // Even if we didn't get one - we're fine with this
            }
            // After a swallowed failure the variable holds a plain PeripheralInfo. The as-cast
            // then yields null unless the result is a DorveviaInputInfo, and that null is what
            // reaches Inputs110 and ACR115.
            var rex = rexPeripheral as DorveviaInputInfo;
            var dcPeripheral = new PeripheralInfo();
            try
            {
                dcPeripheral = await MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Contact);
            }
            catch (FailedOutcomeException)
            {
                // Even if we didn't get one - we're fine with this
            }
            var dc = dcPeripheral as DorveviaInputInfo;
            var strikePeripheral = new PeripheralInfo();
            try
            {
                strikePeripheral = await MessagePump.WebClient.GetPeripheralOfReaderAsync(reader, ReaderPeripheralTypes.Strike);
            }
            catch (FailedOutcomeException)
            {
                // Even if we didn't get one - we're fine with this
            }
            // Same fallback for the strike, cast to the output type that Outputs111 takes.
            var strike = strikePeripheral as DorveviaOutputInfo;

            // The inputs go out with the labels "dc" and "rex", in the same contact-then-REX order
            // that ACR115 receives them.
            await Inputs110(dc, "dc", lastUpdatedOn, isForDb);
            await Inputs110(rex, "rex", lastUpdatedOn, isForDb);
            await Outputs111(strike, lastUpdatedOn, isForDb);
            await ACR115(reader, dc, rex, strike, setOnlineMode, lastUpdatedOn, isForDb);
        }
        #endregion
        #region 308 - ACR Mode - Req

        public async Task<bool> ACRMode308(DorveviaReaderInfo reader, DorveviaReaderAccessMethods accessMethod, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            byte mode;
            // Only these five access methods map to panel mode codes; any other value throws
            // before anything is queued. Unlocked is the panel's mode 2 (see
            // DataHelpers.ToDorveviaReaderAccessMethods), which the "Unlock Reader" command sends.
            switch (accessMethod)
            {
                case DorveviaReaderAccessMethods.Unlocked:
                    mode = 2;
                    break;
                case DorveviaReaderAccessMethods.LockDown:
                    mode = 4;
                    break;
                case DorveviaReaderAccessMethods.Protected:
                    mode = 8;
                    break;
                case DorveviaReaderAccessMethods.Online:
                    mode = 10;
                    break;
                case DorveviaReaderAccessMethods.Pass:
                    mode = 11;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(accessMethod), accessMethod, null);
            }

            // The reader's ControllerIndex is used as the ACR number on the panel. This command
            // carries no event model or linked items.
            var acrMode = new CC_ACRMODE
            {
                scp_number = (short)ScpId,
                acr_number = (short)reader.ControllerIndex,
                acr_mode = mode
            };
            return await EnqueueCommand(new CommandEntry
            {
                Command = 308,
                CommandData = acrMode,
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
        }

        /// <summary>
        /// Sends mode 29 when startLink is true and 30 otherwise, through the same 308 mode
        /// command. A null reader returns false without queueing anything.
        /// </summary>
        public async Task<bool> AcrModeLinking308(DorveviaReaderInfo reader, bool startLink)
        {
            if (reader == null)
            {
                return false;
            }
            var acrMode = new CC_ACRMODE
            {
                scp_number = (short)ScpId,
                acr_number = (short)reader.ControllerIndex,
                acr_mode = (short)(startLink ? 29 : 30)
            };
            return await EnqueueCommand(new CommandEntry { Command = 308, CommandData = acrMode });
        }
        #endregion  
        #region 407 - Access Control Reader Status Report - Req
        /// <summary>
        /// Asks for the status of numACRs readers beginning at acrId, both narrowed to short. Like
        /// 405, it only queues the request and does not return the report.
        /// </summary>
        public async Task<bool> ACRStatusReport407(int acrId, int numACRs)
        {
            var ACRStatusReport = new CC_ACRSRQ()
            {
                scp_number = (short)ScpId,
                first = (short)acrId,
                count = (short)numACRs
            };

            return await EnqueueCommand(new CommandEntry()
            {
                Command = 407,
                CommandData = ACRStatusReport,
                EventModel = new CommandEventModel("Access Control Reader Status Requested")
            });

        }
        #endregion
        #endregion
    }
}
