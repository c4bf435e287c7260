/*
 * Wraps the server's REST calls for people, visits, mobile messaging, nonces, peripherals,
 * downstream links, readers, schedules and service containers as one part of the partial Client.
 * Each method builds its address from an entity's Href. It then adds either the link whose
 * Relation equals a fixed name or a literal path segment, so a lookup needs exactly one matching
 * entry in the entity's Links. Most methods hand off to the Get, Post, Put, Delete and
 * GetWithParams helpers or to AssignConnectedObjectAsync and RemoveConnectedObjectAsync. The
 * visit, photo, mobile and nonce methods call Flurl directly against BaseAddress with FlurlClient
 * and rethrow FlurlHttpException as FailedOutcomeException tagged with the method name.
 */
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region People

        /// <summary>
        /// Single throws InvalidOperationException when the person has no AccessLevels link or more
        /// than one; because this method is async, that surfaces through the returned task rather
        /// than at the call.
        /// </summary>
        public async Task<IEnumerable<AccessLevelInfo>> GetAccessLevelsForPersonAsync(PersonInfo person)
        {
            return await Get<IEnumerable<AccessLevelInfo>>(
                person.Href,
                person.Links.Single(x => x.Relation == "AccessLevels")
            );
        }

        public Task DeletePersonAsync(PersonInfo item)
        {
            return Delete<PersonInfo>(item);
        }

        #endregion

        #region Visitors
        /// <summary>
        /// Follows the Visitors link. page defaults to 0 and pageSize to 1000, and passing null for
        /// either drops it from the query through NullValueHandling.Remove. A date bound, when
        /// given, is converted to UTC and written with the sortable s pattern (yyyy-MM-ddTHH:mm:ss,
        /// no fractional seconds) followed by a lowercase z. A DateTime of Unspecified kind is
        /// treated as local time by ToUniversalTime.
        /// </summary>
        public async Task<IEnumerable<VisitInfo>> GetVisitsAsHostAsync(PersonInfo person,
            int? page = 0,
            int? pageSize = 1000,
            DateTime? dateRangeStarting = null,
            DateTime? dateRangeEnding = null)
        {
            try
            {
                return await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment(person.Links.Single(l => l.Relation == "Visitors"))
                    .SetQueryParam("page", page, NullValueHandling.Remove)
                    .SetQueryParam("pageSize", pageSize, NullValueHandling.Remove)
                    .SetQueryParam("dateRangeStarting", dateRangeStarting.HasValue ? $"{dateRangeStarting.Value.ToUniversalTime():s}z" : null, NullValueHandling.Remove)
                    .SetQueryParam("dateRangeEnding", dateRangeEnding.HasValue ? $"{dateRangeEnding.Value.ToUniversalTime():s}z" : null, NullValueHandling.Remove)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<IEnumerable<VisitInfo>>();
            }
            catch (FlurlHttpException ex)
            {
                // Only FlurlHttpException is converted here; an InvalidOperationException from a
                // missing or duplicated link is not caught and propagates as is.
                throw new FailedOutcomeException(ex, message: "GetVisitsAsHostAsync");
            }
        }

        /// <summary>
        /// Builds exactly the same query as GetVisitsAsHostAsync and differs only in following the
        /// Visiting link and in the message of the wrapped exception.
        /// </summary>
        public async Task<IEnumerable<VisitInfo>> GetVisitsAsVisitorAsync(PersonInfo person,
            int? page = 0,
            int? pageSize = 1000,
            DateTime? dateRangeStarting = null,
            DateTime? dateRangeEnding = null)
        {
            try
            {
                return await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment(person.Links.Single(l => l.Relation == "Visiting"))
                    .SetQueryParam("page", page, NullValueHandling.Remove)
                    .SetQueryParam("pageSize", pageSize, NullValueHandling.Remove)
                    .SetQueryParam("dateRangeStarting", dateRangeStarting.HasValue ? $"{dateRangeStarting.Value.ToUniversalTime():s}z" : null, NullValueHandling.Remove)
                    .SetQueryParam("dateRangeEnding", dateRangeEnding.HasValue ? $"{dateRangeEnding.Value.ToUniversalTime():s}z" : null, NullValueHandling.Remove)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<IEnumerable<VisitInfo>>();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, message: "GetVisitsAsVisitorAsync");
            }
        }

        /// <summary>
        /// Posts target as JSON to the person's CompareImage link with the category fixed to ID
        /// Photo, and maps the outcome to a bool. A response Flurl accepts as success gives true, a
        /// 404 also gives true, a 409 gives false, and any other HTTP failure is wrapped and
        /// thrown.
        /// </summary>
        public async Task<bool> CompareIdPhotoAsync(PersonInfo person, ImageInfo target)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment(person.Links.Single(l => l.Relation == "CompareImage"))
                    // the ID Photo category is hardcoded
                    .SetQueryParam("category", "ID Photo", nullValueHandling: NullValueHandling.Remove)
                    .WithClient(FlurlClient)
                    .PostJsonAsync(target);
                // The body of a successful response is not read; only the absence of an HTTP error
                // matters.
                return true;

            }
            catch (FlurlHttpException ex)
            {
                // HttpStatus is nullable, so a call that got no response, such as a timeout,
                // matches neither case and falls to the default branch.
                switch (ex.Call.HttpStatus)
                {
                    case HttpStatusCode.NotFound:   return true;
                    case HttpStatusCode.Conflict:   return false;
                    default:
                        throw new FailedOutcomeException(ex, message: "CompareIdPhotoAsync");
                }
            }
        }
        #endregion

        #region Mobile
        /// <summary>
        /// Returns true once the post completes without an HTTP error; any failure is thrown
        /// instead, so the result is never false.
        /// </summary>
        public async Task<bool> SendMobileMessageAsync(PersonInfo person, SendMobileMessageRequest message)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment(person.Links.Single(l => l.Relation == "SendMobileMessage"))
                        .WithClient(FlurlClient)
                        .PostJsonAsync(message);
                return true;

            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, message: "SendMobileMessageAsync");
            }
        }

        /// <summary>
        /// messageTemplateKey is serialized as the whole JSON body, so the server receives a quoted
        /// JSON string rather than an object; as with SendMobileMessageAsync the result is true or
        /// an exception.
        /// </summary>
        public async Task<bool> SendMobileInviteAsync(PersonInfo person, string messageTemplateKey)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment(person.Links.Single(l => l.Relation == "SendMobileInvite"))
                        .WithClient(FlurlClient)
                        .PostJsonAsync(messageTemplateKey);
                return true;

            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, message: "SendMobileInviteAsync");
            }
        }
        #endregion

        #region Credentials
        /// <summary>
        /// Uses the literal getNonce segment instead of a link lookup, so Links is never read, and
        /// returns the raw response text without JSON parsing.
        /// </summary>
        public async Task<string> GetNonceAsync(PersonInfo person)
        {
            try
            {
                return await BaseAddress
                    .AppendPathSegment(person.Href)
                    .AppendPathSegment("getNonce")
                    .WithClient(FlurlClient)
                    .GetStringAsync();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, message: "GetNonceAsync");
            }
        }
        #endregion

        #region Peripherals

        /// <summary>
        /// The type parameter lets the caller get back the same peripheral subtype that was posted,
        /// rather than the base type.
        /// </summary>
        public async Task<T> AddPeripheralToDownStreamAsync<T>(DownstreamInfo downstream, T item) where T : DorveviaPeripheralInfo
        {
            return await Post(item,
                    downstream.Href,
                    downstream.Links.Single(x => x.Relation == "Peripherals")
                );
        }

        public async Task<IEnumerable<PeripheralInfo>> GetPeripheralsForControllerAsync(ControllerInfo controller)
        {
            return await Get<IEnumerable<PeripheralInfo>>(
                controller.Href,
                controller.Links.Single(x => x.Relation == "Peripherals")
            );
        }

        public async Task<IEnumerable<DorveviaReaderInfo>> GetDorveviaReadersAsync(FolderInfo parentInfo)
        {
            return await Get<IEnumerable<DorveviaReaderInfo>>(
                parentInfo.Href,
                parentInfo.Links.Single(x => x.Relation == "Readers")
            );
        }

        public async Task<IEnumerable<PeripheralInfo>> GetPeripheralsForDownstreamAsync(DownstreamInfo downstream)
        {
            return await Get<IEnumerable<PeripheralInfo>>(
                downstream.Href,
                downstream.Links.Single(x => x.Relation == "Peripherals")
            );
        }

        /// <summary>
        /// The path segment is the enum member name from ToString, so renaming a
        /// ReaderPeripheralTypes member changes the URL. A value that is not a defined member
        /// yields its number instead. The peripheral type goes in the URL, not in item.
        /// </summary>
        public async Task<PeripheralInfo> AddPeripheralToReaderAsync(DorveviaReaderInfo reader, ReaderPeripheralTypes peripheralType, DorveviaPeripheralInfo item)
        {
            return await Post(item,
                    reader.Href,
                    peripheralType.ToString()
                );
        }

        /// <summary>
        /// Uses the same enum-name path segment as AddPeripheralToReaderAsync, and deserializes as
        /// DorveviaPeripheralInfo although the return type is the base PeripheralInfo.
        /// </summary>
        public async Task<PeripheralInfo> GetPeripheralOfReaderAsync(DorveviaReaderInfo reader, ReaderPeripheralTypes peripheralType)
        {
            return await Get<DorveviaPeripheralInfo>(
                reader.Href,
                peripheralType.ToString()
            );
        }

        public Task DeletePeripheralAsync(DorveviaPeripheralInfo peripheral)
        {
            return Delete(peripheral);
        }

        public Task UpdatePeripheralAsync(DorveviaPeripheralInfo peripheral)
        {
            return Put(peripheral);
        }

        /// <summary>
        /// Not async, so a missing or duplicated Status link makes Single throw synchronously at
        /// the call instead of faulting the returned task.
        /// </summary>
        public Task UpdatePeripheralStatusAsync(DorveviaPeripheralInfo peripheral, PeripheralStatusItem status)
        {
            return Put(status, peripheral.Href,
                peripheral.Links.Single(l => l.Relation == "Status")
            );
        }

        #endregion Peripherals

        #region DownstreamLinking

        /// <summary>
        /// isOneToOne is false for every downstream link here, so one target may hold several
        /// next input downstreams.
        /// </summary>
        public async Task AddNextInputDownstreamAsync(DorveviaDownstreamInfo target, DorveviaDownstreamInfo nextDownstream)
        {
            await AssignConnectedObjectAsync(target, nextDownstream, "NextInputDownstream", isOneToOne: false);
        }

        public async Task AddNextOutputDownstreamAsync(DorveviaDownstreamInfo target, DorveviaDownstreamInfo nextDownstream)
        {
            await AssignConnectedObjectAsync(target, nextDownstream, "NextOutputDownstream", isOneToOne: false);
        }


        /// <summary>
        /// Mirrors AddNextInputDownstreamAsync with the same relation name but takes no isOneToOne
        /// flag; the output variant below pairs with AddNextOutputDownstreamAsync the same way.
        /// </summary>
        public async Task RemoveNextInputDownstreamAsync(DorveviaDownstreamInfo target, DorveviaDownstreamInfo nextDownstream)
        {
            await RemoveConnectedObjectAsync(target, nextDownstream, "NextInputDownstream");
        }

        public async Task RemoveNextOutputDownstreamAsync(DorveviaDownstreamInfo target, DorveviaDownstreamInfo nextDownstream)
        {
            await RemoveConnectedObjectAsync(target, nextDownstream, "NextOutputDownstream");
        }

        /// <summary>
        /// Unlike the next-downstream links, the elevator links also pass metadata to
        /// AssignConnectedObjectAsync. The input and output variants differ only in relation name
        /// and metadata type.
        /// </summary>
        public async Task AddElevatorInputDownstreamAsync(DorveviaReaderInfo reader, DorveviaDownstreamInfo downstream, ElevatorInputMeta elevatorInputMeta)
        {
            await AssignConnectedObjectAsync(reader, downstream, "ElevatorInputDownstream", isOneToOne: false, metaData: elevatorInputMeta);
        }

        public async Task AddElevatorOutputDownstreamAsync(DorveviaReaderInfo reader, DorveviaDownstreamInfo downstream, ElevatorOutputMeta elevatorOutputMeta)
        {
            await AssignConnectedObjectAsync(reader, downstream, "ElevatorOutputDownstream", isOneToOne: false, metaData: elevatorOutputMeta);
        }


        public async Task RemoveElevatorInputDownstreamAsync(DorveviaReaderInfo reader, DorveviaDownstreamInfo downstream)
        {
            await RemoveConnectedObjectAsync(reader, downstream, "ElevatorInputDownstream");
        }

        public async Task RemoveElevatorOutputDownstreamAsync(DorveviaReaderInfo reader, DorveviaDownstreamInfo downstream)
        {
            await RemoveConnectedObjectAsync(reader, downstream, "ElevatorOutputDownstream");
        }

        #endregion

        #region Controller Management

        /// <summary>
        /// The version string itself is the PUT body, sent to the reader's Version link.
        /// </summary>
        public async Task SetVersionForReaderAsync(DorveviaReaderInfo reader, string version)
        {
            await Put(version, reader.Href,
                reader.Links.Single(x => x.Relation == "Version")
            );
        }
        /// <summary>
        /// Like UpdatePeripheralStatusAsync this returns the helper's task directly, so a missing
        /// status link throws at the call rather than through the task.
        /// </summary>
        public Task UpdateSchlageStatusAsync(DorveviaReaderInfo reader, SchlageStatusItem status)
        {
            return Put(status, reader.Href,
                reader.Links.Single(l => l.Relation == "SchlageStatus")
            );
        }

        /// <summary>
        /// Uses the literal type segment rather than a link lookup and sends newType as a bare JSON
        /// string body.
        /// </summary>
        public Task ChangeReaderTypeAsync(DorveviaReaderInfo reader, string newType)
        {
            return Put(newType, reader.Href, "type");
        }
        #endregion
        #region IID-619 Modify reader type 
        /// <summary>
        /// Sends the full reader object as the body to its own initializereader segment; there is
        /// no link lookup, so this cannot fail on Links.
        /// </summary>
        public Task InitializeReader(DorveviaReaderInfo reader)
        {
            return Put(reader, reader.Href, "initializereader");
        }
        #endregion

        #region Readers

        /// <summary>
        /// Uses the "Readers2" link, which differs from the "Readers" link that
        /// GetDorveviaReadersAsync follows.
        /// </summary>
        public async Task<IEnumerable<ReaderInfo>> GetReadersAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<ReaderInfo>>(
                folder.Href,
                folder.Links.Single(x => x.Relation == "Readers2")
            );
        }

        /// <summary>
        /// Posts to the same Readers2 link that GetReadersAsync reads, so a reader added here
        /// belongs to the set that method lists.
        /// </summary>
        public async Task<ReaderInfo> AddReaderAsync(FolderInfo folder, ReaderInfo item)
        {
            return await Post(item,
                    folder.Href,
                    folder.Links.Single(x => x.Relation == "Readers2")
                );
        }

        public async Task UpdateReaderAsync(ReaderInfo item)
        {
            await Put(item);
        }

        public async Task DeleteReaderAsync(ReaderInfo item)
        {
            await Delete(item);
        }

        #endregion

        #region Schedules

        /// <summary>
        /// Returns the helper's task directly, so Single throws synchronously here, while the async
        /// folder methods above and below fault their task instead.
        /// </summary>
        public Task<IEnumerable<ScheduleInfo>> GetSchedulesAsync(FolderInfo folder)
        {
            return Get<IEnumerable<ScheduleInfo>>(
                folder.Href,
                folder.Links.Single(x => x.Relation == "Schedules")
            );
        }

        public Task<ScheduleInfo> AddScheduleAsync(FolderInfo folder, ScheduleInfo item)
        {
            return Post(item,
                    folder.Href,
                    folder.Links.Single(x => x.Relation == "Schedules")
                );
        }

        /// <summary>
        /// The duration is posted under the schedule's literal scheduledurations segment; the
        /// posted result is not exposed because the return type is a plain Task.
        /// </summary>
        public Task AddScheduleDurationAsync(ScheduleInfo schedule, ScheduleDurationItem item)
        {
            return Post(item, schedule.Href, "scheduledurations");
        }

        public Task UpdateScheduleAsync(ScheduleInfo item)
        {
            return Put(item);
        }

        public Task DeleteScheduleAsync(ScheduleInfo item)
        {
            return Delete(item);
        }

        /// <summary>
        /// The duration goes as the body with an explicit path, so it is addressed under the
        /// schedule rather than by its own Href.
        /// </summary>
        public Task DeleteScheduleDurationAsync(ScheduleInfo schedule, ScheduleDurationItem item)
        {
            return Delete(item, schedule.Href, "scheduledurations");
        }

        #endregion Schedules

        #region ServiceContainers

        public async Task<IEnumerable<ServiceContainerInfo>> GetServiceContainersAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<ServiceContainerInfo>>(
                folder.Href,
                folder.Links.Single(x => x.Relation == "ServiceContainers")
            );
        }
        /// <summary>
        /// Posts to the same ServiceContainers link used for listing, so no separate creation link
        /// is needed on the folder.
        /// </summary>
        public async Task<ServiceContainerInfo> AddServiceContainerAsync(FolderInfo folder, ServiceContainerInfo item)
        {
            return await Post(item,
                    folder.Href,
                    folder.Links.Single(x => x.Relation == "ServiceContainers")
                );
        }

        public async Task UpdateServiceContainerAsync(ServiceContainerInfo item)
        {
            await Put(item);
        }

        public async Task DeleteServiceContainerAsync(ServiceContainerInfo item)
        {
            await Delete(item);
        }

        /// <summary>
        /// productName is passed through GetWithParams, wrapped in q&lt;string&gt;, rather than as
        /// a path segment. The same ServiceContainerModules link serves both listing here and
        /// adding in AddServiceContainerModuleAsync.
        /// </summary>
        public async Task<IEnumerable<ServiceContainerModuleInfo>> GetServiceContainerModulesAsync(FolderInfo folder, string productName)
        {
            return await GetWithParams<IEnumerable<ServiceContainerModuleInfo>>(new q<string>(productName), 
                folder.Href,
                folder.Links.Single(x => x.Relation == "ServiceContainerModules")
            );
        }

        public async Task<ServiceContainerModuleInfo> AddServiceContainerModuleAsync(FolderInfo folder, ServiceContainerModuleInfo item)
        {
            return await Post(item,
                    folder.Href,
                    folder.Links.Single(x => x.Relation == "ServiceContainerModules")
                );
        }

        public async Task UpdateServiceContainerModuleAsync(ServiceContainerModuleInfo item)
        {
            await Put(item);
        }

        public async Task DeleteServiceContainerModuleAsync(ServiceContainerModuleInfo item)
        {
            await Delete(item);
        }
        #endregion
    }
}
