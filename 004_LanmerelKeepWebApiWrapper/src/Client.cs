/*
 * Wraps a hypermedia REST API for access-control objects, turning each typed call into an HTTP
 * request whose URL is an object's Href plus a named entry from its Links collection. Most methods
 * delegate to the shared Get, Post, Put and Delete helpers. A few build the URL themselves with
 * Flurl on BaseAddress through FlurlClient, and some of those wrap a FlurlHttpException in a
 * FailedOutcomeException tagged with the method name. Every link lookup uses Single, so the object
 * passed in must carry exactly one link with that relation. Membership is added by PUTting the
 * member's Href to a collection link and removed by DELETE on the member's Key.
 */
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Flurl.Http.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Wrapper.OAuthModel;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        TokenResponse tokenResponse;
        const string DEFAULT_USER_AGENT = "NorthwindAccessControlWrapper/24.3.0";
        long _callCount;
        long _callElapsed;
        long _bytesTransferred;

		/* ---------------------------------------------------------- */

		#region Access Levels

		// Access Levels

		public async Task<IEnumerable<AccessLevelInfo>> GetAccessLevelsAsync(FolderInfo folder)
        {
            // Follows the folder's AccessLevels link; Single throws InvalidOperationException if
            // the folder has no such link or has more than one.
            return await Get<IEnumerable<AccessLevelInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "AccessLevels"));
        }
        public async Task<AccessLevelInfo> AddAccessLevelAsync(FolderInfo folder, AccessLevelInfo item)
        {
            // The new level is posted to the folder's AccessLevels collection and the server's
            // reply is deserialized as the created level.
            AccessLevelInfo Result = await Post<AccessLevelInfo>(item, folder.Href, folder.Links.Single(x => x.Relation == "AccessLevels"));
            // An empty Href on the reply means the created level has no address for later Put,
            // Delete or membership calls, so the method throws instead of returning it.
            if (String.IsNullOrEmpty(Result.Href))
            {
                throw new NullReferenceException("Post failed to get an Href as the result");
            }
            return Result;
        }
        public async Task AddAccessLevelEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelEntryItem entryItem)
        {
            // Entry items go under the fixed "accesslevelentries" segment beneath the level's Href
            // rather than through a link lookup. The deserialized reply is discarded, so nothing
            // is returned.
            await Post<AccessLevelEntryItem>(entryItem, accessLevel.Href, "accesslevelentries");
        }
        public async Task AddAccessLevelElevatorEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelElevatorEntryItem entryItem)
        {
            await Post<AccessLevelElevatorEntryItem>(entryItem, accessLevel.Href, "elevatorentries");
        }
        public async Task SetAccessLevelForPersonAsync(PersonInfo person, AccessLevelInfo accessLevel)
        {
            // Checked before any request because this Href becomes the body of the PUT below.
            if (String.IsNullOrEmpty(accessLevel.Href))
            {
                throw new ArgumentNullException("accessLevel", "Missing Href value for access level");
            }
            // we cant use the normal "put" in client.cs which does a PutJsonAsync on a BaseInfo, because it will try to create a new entity.
            await Put<string>(accessLevel.Href, person.Href, person.Links.Single(x => x.Relation == "AccessLevels"));
        }
        public async Task RemoveAccessLevelFromPersonAsync(PersonInfo person, AccessLevelInfo accessLevel)
        {
            try
            {
                // Builds person Href, then the AccessLevels link, then the level's Key, and issues
                // DELETE. Passing false for fullyEncode leaves slashes inside the Href unescaped,
                // so for an Href of a/b, a link rendering as c and a key of 9 the path is
                // BaseAddress/a/b/c/9.
                await BaseAddress
                    .AppendPathSegment(person.Href, false)
                    .AppendPathSegment(person.Links.Single(x => x.Relation == "AccessLevels"), false)
                    .AppendPathSegment(accessLevel.Key, false)
                    .WithClient(FlurlClient)
                    .DeleteAsync()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                // Only FlurlHttpException is wrapped, tagged with the method name. A missing or
                // duplicated AccessLevels link still escapes as the InvalidOperationException from
                // Single.
                throw new FailedOutcomeException(ex, null, "RemoveAccessLevelFromPersonAsync");
            }
        }
        public Task UpdateAccessLevelAsync(AccessLevelInfo item)
        {
            // Updates the level from its own Href through the helper's single-object overload,
            // unlike the link-based PUT used for person membership.
            return Put<AccessLevelInfo>(item);
        }
        public Task DeleteAccessLevelAsync(AccessLevelInfo item)
        {
            return Delete<AccessLevelInfo>(item);
        }
        public Task DeleteAccessLevelEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelEntryItem entryItem)
        {
            // Entries are identified by ReaderId within the same fixed segment used when they were
            // added.
            return Delete(accessLevel.Href, "accesslevelentries", entryItem.ReaderId);
        }
        public Task DeleteAccessLevelElevatorEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelElevatorEntryItem entryItem)
        {
            // Elevator entries are also keyed by ReaderId, but under "elevatorentries".
            return Delete(accessLevel.Href, "elevatorentries", entryItem.ReaderId);
        }
        public Task<IEnumerable<PersonInfo>> GetPeopleForAccessLevelAsync(AccessLevelInfo accessLevel)
        {
            // Reverse lookup: follows the level's People link to list the persons holding it.
            return Get<IEnumerable<PersonInfo>>(accessLevel.Href, accessLevel.Links.Single(x => x.Relation == "People"));
        }
        public async Task AddAccessLevelSpcEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelSpcEntryItem entryItem)
        {
            await Post<AccessLevelSpcEntryItem>(entryItem, accessLevel.Href, "spcentries");
        }
        public Task DeleteAccessLevelSpcEntryItemAsync(AccessLevelInfo accessLevel, AccessLevelSpcEntryItem entryItem)
        {
            // SPC entries are keyed by SpcDoorId rather than ReaderId, under "spcentries".
            return Delete(accessLevel.Href, "spcentries", entryItem.SpcDoorId);
        }
		#endregion // Access Levels


		/* ---------------------------------------------------------- */

		#region Alarms

		// Alarm Definition
		public async Task<IEnumerable<AlarmDefinitionInfo>> GetAlarmDefinitionsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<AlarmDefinitionInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "AlarmDefinitions"));
        }
        public async Task<AlarmDefinitionInfo> AddAlarmDefinitionAsync(FolderInfo folder, AlarmDefinitionInfo alarmDefintion)
        {
            // Unlike AddAccessLevelAsync, the reply is returned without checking that it carries
            // an Href.
            return await Post<AlarmDefinitionInfo>(alarmDefintion, folder.Href, folder.Links.Single(x => x.Relation == "AlarmDefinitions"));
        }
        public async Task UpdateAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition)
        {
            await Put<AlarmDefinitionInfo>(alarmDefinition);
        }
        public async Task DeleteAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition)
        {
            await Delete<AlarmDefinitionInfo>(alarmDefinition);
        }
        public async Task AddEventSourceToAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, BaseInfo eventSource)
        {
            // Links an existing event source by sending its Href as the PUT body to the
            // definition's EventSources link. Taking BaseInfo lets any object with an Href serve
            // as the source.
            await Put<string>(eventSource.Href, alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventSources"));
        }
        public async Task RemoveEventSourceFromAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, BaseInfo eventSource)
        {
            // Removal targets the same EventSources collection but addresses the member by its
            // Key, not its Href.
            await Delete(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventSources"), eventSource.Key);
        }
        public async Task<IEnumerable<BaseInfo>> GetAlarmDefintionEventSourcesAsync(AlarmDefinitionInfo alarmDefinition)
        {
            return await Get<IEnumerable<BaseInfo>>(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventSources"));
        }
        public async Task AddEventTypeToAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, EventTypeInfo eventType)
        {
            // Same Href-as-body pattern as for event sources, against the EventTypes link.
            await Put<string>(eventType.Href, alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventTypes"));
        }
        public async Task RemoveEventTypeFromAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, EventTypeInfo eventType)
        {
            await Delete(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventTypes"), eventType.Key);
        }
        public async Task<IEnumerable<EventTypeInfo>> GetAlarmDefintionEventTypesAsync(AlarmDefinitionInfo alarmDefinition)
        {
            return await Get<IEnumerable<EventTypeInfo>>(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "EventTypes"));
        }
        public async Task AddAlarmActionToAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, AlarmActionInfo alarmAction)
        {
            await Put<string>(alarmAction.Href, alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "AlarmActions"));
        }
        public async Task RemoveAlarmActionFromAlarmDefinitionAsync(AlarmDefinitionInfo alarmDefinition, AlarmActionInfo alarmAction)
        {
            // Alarm actions are removed by Key from the AlarmActions collection, matching the
            // other membership removals.
            await Delete(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "AlarmActions"), alarmAction.Key);
        }
        public async Task<IEnumerable<AlarmActionInfo>> GetAlarmDefintionAlarmActionsAsync(AlarmDefinitionInfo alarmDefinition)
        {
            return await Get<IEnumerable<AlarmActionInfo>>(alarmDefinition.Href, alarmDefinition.Links.Single(x => x.Relation == "AlarmActions"));
        }

		#endregion // Alarms

		/* ---------------------------------------------------------- */

		#region Engage

		// Engage Site
		public async Task<IEnumerable<EngageSiteInfo>> GetEngageSitesAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<EngageSiteInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "EngageSites"));
        }
        public async Task<EngageSiteInfo> AddEngageSiteAsync(FolderInfo folder, EngageSiteInfo item)
        {
            return await Post<EngageSiteInfo>(item, folder.Href, folder.Links.Single(x => x.Relation == "EngageSites"));
        }
        public async Task UpdateEngageSiteAsync(EngageSiteInfo item)
        {
            await Put<EngageSiteInfo>(item);
        }
        public async Task DeleteEngageSiteAsync(EngageSiteInfo item)
        {
            await Delete<EngageSiteInfo>(item);
        }
        public async Task InviteUserToEngageSiteAsync(EngageSiteInfo item, string emailAddress)
        {
            // Posts the address string itself as the JSON body to Href/invite. There is no
            // try/catch, so HTTP failures reach the caller as FlurlHttpException, not
            // FailedOutcomeException.
            await BaseAddress.AppendPathSegments(item.Href, "invite").WithClient(FlurlClient).PostJsonAsync(emailAddress);
        }
        public async Task<IEnumerable<EngageDeviceInfo>> ImportEngageDevicesAsync(EngageSiteInfo item)
        {
            // POSTs a null JSON body to the site's Import link and deserializes the reply as the
            // imported device list. Both a bad Import link and an HTTP failure propagate
            // unwrapped.
            return await BaseAddress.AppendPathSegments(item.Href, item.Links.Single(x => x.Relation == "Import")).WithClient(FlurlClient).PostJsonAsync(null).ReceiveJson<IEnumerable<EngageDeviceInfo>>();
        }

        // Engage Reader
        public async Task<IEnumerable<EngageReaderInfo>> GetEngageReadersAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<EngageReaderInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "EngageReaders"));
        }
        public async Task<EngageReaderInfo> AddEngageReaderAsync(FolderInfo folder, EngageReaderInfo item)
        {
            return await Post<EngageReaderInfo>(item, folder.Href, folder.Links.Single(x => x.Relation == "EngageReaders"));
        }
        public async Task UpdateEngageReaderAsync(EngageReaderInfo item)
        {
            await Put<EngageReaderInfo>(item);
        }
        public async Task DeleteEngageReaderAsync(EngageReaderInfo item)
        {
            await Delete<EngageReaderInfo>(item);
        }
        public async Task<EngageReaderInfo> UpdateEngageReadeScheduleAsync(EngageReaderInfo reader, int index, EngageScheduleDurationItem scheduleItem)
        {
            try
            {
                // The index picks the schedule slot in the path, so index 2 gives Href/(Schedules
                // link)/2. The reply is read back as the whole reader, and that updated reader is
                // what the method returns.
                return await BaseAddress
                    .AppendPathSegments(reader.Href)
                    .AppendPathSegment(reader.Links.Single(x => x.Relation == "Schedules"), false)
                    .AppendPathSegment(index, false)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(scheduleItem)
                    .ReceiveJson<EngageReaderInfo>()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, "UpdateEngageReadeScheduleAsync");
            }
        }
        public async Task<EngageReaderInfo> UpdateAutoUnlockScheduleAsync(EngageReaderInfo reader, int index, AutoUnlockScheduleItem scheduleItem)
        {
            try
            {
                // Same slot-by-index PUT as the reader schedules, but against the
                // AutoUnlockSchedules link with an AutoUnlockScheduleItem body.
                return await BaseAddress
                    .AppendPathSegments(reader.Href)
                    .AppendPathSegment(reader.Links.Single(x => x.Relation == "AutoUnlockSchedules"), false)
                    .AppendPathSegment(index, false)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(scheduleItem)
                    .ReceiveJson<EngageReaderInfo>()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, "UpdateAutoUnlockScheduleAsync");
            }
        }
        public async Task DeleteAutoUnlockScheduleAsync(EngageReaderInfo reader, int index)
        {
            try
            {
                // DELETE on the same index-addressed URL that UpdateAutoUnlockScheduleAsync writes
                // to. No reply body is read.
                await BaseAddress
                    .AppendPathSegments(reader.Href)
                    .AppendPathSegment(reader.Links.Single(x => x.Relation == "AutoUnlockSchedules"), false)
                    .AppendPathSegment(index, false)
                    .WithClient(FlurlClient)
                    .DeleteAsync()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, "DeleteAutoUnlockScheduleAsync");
            }
        }
        #endregion // Engage
    }
}
