/*
 * Publishes an event into a folder and returns the stored message, or null when the folder, its
 * instance, the app or the event type cannot be found. It resolves these records in order, because
 * each lookup depends on the one before it. Unless told to bypass them, it checks publish rights
 * on the event type and on any attached objects. It then builds the message with generated links,
 * tags and rendered texts, applies the deepest matching alarm definition and retention policy, and
 * writes the message to the event log and the push queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AutoMapper;
using FastMember;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Serilog;
using MongoDB.Driver.Linq;

using System.Dynamic;

using MimeKit;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization;
using Portable.Licensing;
using Portable.Licensing.Security.Cryptography;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<EventMessage> PublishEvent(String appKey, Moniker moniker, String folderId, string clientDeviceId, DateTime occurredOn, BsonDocument eventData = null, ObjectLink[] objectLinks = null, bool bypassPermissions = false, bool bypassPush = false)
        {
            EventMessage eventToPublish = null;
            try
            {
                // A missing folder id is logged and returns null rather than throwing, so callers
                // must handle a null result as well as exceptions.
                if (String.IsNullOrEmpty(folderId))
                {
                    Log.Error("Unable to publish event, missing folderId. App: {appKey}, EventType: {@moniker}, source: {clientDeviceId}, occured {occurredOn}", appKey, moniker, clientDeviceId, occurredOn);
                    return null;
                }

                var inFolder = await QueryFor<Folder>().SingleOrDefaultAsync(x => x.Id == folderId.AsObjectId());

                if (inFolder == null)
                {
                    Log.Error("Unable to publish event, target folder {folderId} not found", folderId);
                    return null;
                }

                // The instance comes from the folder's ResourceInstanceId, not from any caller
                // argument.
                var inInstance = await QueryFor<Instance>().SingleOrDefaultAsync(x => x.Id == inFolder.ResourceInstanceId);

                if (inInstance == null)
                {
                    Log.Error("Unable to publish event, publishing Instance {@parentFolderIds} not found", inFolder.ParentFolderIds);
                    return null;
                }

                // The app must match the API key and sit either directly in the instance's folder
                // or in one of the target folder's ancestors. SingleOrDefaultAsync throws if more
                // than one app qualifies.
                var app = await QueryFor<App>().SingleOrDefaultAsync(x => (x.InFolderId == inInstance.Id || inFolder.ParentFolderIds.Cast<ObjectId?>().Contains(x.InFolderId)) && x.ApiKey == appKey);

                if (app == null)
                {
                    Log.Error("Unable to publish event, target app {appKey} from folder {folderId} not found", appKey, folderId);
                    return null;
                }

                // The event type is looked up only in the app's own folder, and any one of its
                // monikers may match on both namespace and nickname.
                var eventType = await QueryFor<EventType>().SingleOrDefaultAsync(x => x.InFolderId == app.InFolderId && x.Monikers.Any(m => m.Namespace == moniker.Namespace && m.Nickname == moniker.Nickname));

                if (eventType == null)
                {
                    Log.Error("Unable to publish event, eventType {@moniker} of app {appKey} in folder {folderId} not found", moniker, appKey, folderId);
                    return null;
                }

                // A null objectLinks array is treated as empty, so the query finds no attached
                // objects and the tag list stays empty.
                var objectIds = (objectLinks ?? new ObjectLink[0]).Select(x => x.LinkedObjectId).ToArray();
                var attachedObjects = await QueryFor<KeepObject>().Where(x => objectIds.Contains(x.Id)).ToListAsync();
                // The distinct union of the attached objects' tags is used twice: for the
                // event-type permission check and as the event's own Tags.
                var tags = attachedObjects.SelectMany(x => x.Tags).Distinct().ToArray();

                if (!bypassPermissions)
                {
                    // Any result other than true counts as a denial and throws, which skips every
                    // later step.
                    if (await VerifyOperationRight(folderId, false, appKey, "EventType", "Publish", eventType.Id.ToString(), tags) != true)
                    {
                        throw new KeepException(KeepExceptionMessages.PermissionsError, String.Format("Missing permission for Event Type {0}", eventType.CommonName), null);
                    }

                    // Only apps that are not service apps also need Publish rights on each
                    // attached object, checked one by one. The first failure throws.
                    if (!app.IsServiceApp && objectLinks != null && objectLinks.Length > 0)
                    {
                        foreach (KeepObject attached in attachedObjects)
                        {
                            if (await VerifyOperationRight(folderId, true, "KeepApi", attached.GetType().Name, "Publish", attached.Id.ToString(), null) != true)
                            {
                                throw new KeepException(KeepExceptionMessages.PermissionsError, String.Format("Missing Publish permission on attached object {0}", attached.CommonName), null);
                            }
                        }
                    }
                }

                var additionalLinks = new List<ObjectLink>() { app.AsObjectLink("PublishingApp"), eventType.AsObjectLink("PublishingEventType"), inInstance.AsObjectLink("PublishingInstance"), inInstance.ObjectLinks.FirstOrDefault(x => x.Relation == "InstanceScope") };

                // Camera links found on attached DorveviaReader objects are copied onto the event.
                var r = attachedObjects.OfType<DorveviaReader>().SelectMany(l => l.ObjectLinks).Where(l => l.Relation == "Camera").ToList();

                if (r.Any())
                    additionalLinks.AddRange(r);

                // Every ancestor of the target folder is linked with the relation ParentFolder.
                var parentFoldersOfAttached = await QueryFor<Folder>().Where(x => inFolder.ParentFolderIds.Contains(x.Id)).ToListAsync();
                additionalLinks.AddRange(parentFoldersOfAttached.Select(x => x.AsObjectLink("ParentFolder")));

                if (objectLinks != null)
                {
                    // The caller's links come after the generated ones, so generated links keep
                    // their earlier positions in the list.
                    additionalLinks = additionalLinks.Concat(objectLinks).ToList();
                }

                // ParentFolderIds puts the target folder first. For example, folder F with
                // ancestors [A, B] gives [F, A, B]. Messages are first rendered from the event
                // type's templates and may be overwritten below.
                var ev = new EventMessage()
                {
                    Id = ObjectId.GenerateNewId(),
                    InstanceScopeId = inFolder.InstanceScopeId,
                    ResourceInstanceId = inFolder.ResourceInstanceId,
                    AppId = app.Id,
                    EventTypeId = eventType.Id,
                    RequiresAcknowledgement = eventType.RequiresAcknowledgement,
                    OccurredOn = occurredOn,
                    PublishedOn = DateTime.UtcNow,
                    ClientDeviceId = clientDeviceId,
                    EventData = eventData,
                    Priority = eventType.Priority,
                    MessageShort = eventType.MessageTemplateShort.ReplacePlaceholders(eventData),
                    MessageLong = eventType.MessageTemplateLong.ReplacePlaceholders(eventData),
                    InFolderId = inFolder.Id,
                    ParentFolderIds = new[] { inFolder.Id }.Concat(inFolder.ParentFolderIds).ToArray(),
                    ObjectLinks = additionalLinks,
                    Tags = tags
                };

                // The definition with the longest ParentFolderIds, meaning the deepest one in the
                // folder tree, wins. With candidates holding 1 and 3 ancestors, the one with 3 is
                // used.
                var alarmDefinition = (from x in await getAlarmDefinitionsForEvent(ev)
                                       orderby x.ParentFolderIds.Length descending
                                       select x).ToList().FirstOrDefault();

                // Only the fields the alarm definition actually sets replace the event-type
                // values. Its templates are rendered against the same event data.
                if (alarmDefinition != null)
                {
                    if (alarmDefinition.Priority.HasValue)
                    {
                        ev.Priority = alarmDefinition.Priority.Value;
                    }
                    if (alarmDefinition.MessageTemplateLong != null)
                    {
                        ev.MessageLong = alarmDefinition.MessageTemplateLong.ReplacePlaceholders(ev.EventData);
                    }
                    if (alarmDefinition.MessageTemplateShort != null)
                    {
                        ev.MessageShort = alarmDefinition.MessageTemplateShort.ReplacePlaceholders(ev.EventData);
                    }
                    if (alarmDefinition.RequiresAcknowledgement != null)
                    {
                        ev.RequiresAcknowledgement = alarmDefinition.RequiresAcknowledgement.Value;
                    }
                    ev.ObjectLinks = ev.ObjectLinks.Concat(new ObjectLink[] { alarmDefinition.AsObjectLink("PublishingAlarmDefinition") }).ToList();
                }

                // add policies for event retention
                var retentionPolicy = (from x in
                           KeepObjects.Find(Builders<KeepObject>.Filter.And(
                           Builders<KeepObject>.Filter.Eq("_t", "Instance"),
                           Builders<KeepObject>.Filter.Eq("Metadata.Application", "Lanmerel.Keep.WebApi.EventRetentionPolicy"),
                           Builders<KeepObject>.Filter.Or(
                               Builders<KeepObject>.Filter.Eq(x => x.Id, inInstance.Id),
                               Builders<KeepObject>.Filter.In(x => x.Id, inInstance.ParentFolderIds)))).ToList()
                                       orderby x.ParentFolderIds.Length descending
                                       select x).FirstOrDefault();

                // The retention query searches instances tagged with the EventRetentionPolicy
                // metadata, among this instance and its ancestors, and keeps the deepest one.
                if (retentionPolicy != null)
                {
                    // Single throws unless the policy instance holds exactly one metadata entry
                    // for this application. Each policy entry must supply Priority and ExpiresIn
                    // as 32-bit integers.
                    var policies = from p in retentionPolicy.Metadata.Single(x => x.Application == "Lanmerel.Keep.WebApi.EventRetentionPolicy").Values["Policies"].AsBsonArray
                                   select new { Priority = p["Priority"].AsInt32, ExpiresIn = p["ExpiresIn"].AsInt32 };
                    // Of the policies whose priority the event matches, the one with the lowest
                    // Priority value is taken. An ExpiresIn of 3600 sets expiry one hour after
                    // now. If nothing matches, ExpiresOn is left unassigned.
                    var policy = policies.Where(x => ev.MatchesPriority(x.Priority)).OrderBy(x => x.Priority).FirstOrDefault();
                    if (policy != null)
                    {
                        ev.ExpiresOn = DateTime.UtcNow.AddSeconds(policy.ExpiresIn);
                    }
                }
                else
                {
                    ev.ExpiresOn = null;
                }

                // Non-logging event types always expire after one minute, overriding any retention
                // policy.
                if (eventType.NonLogging)
                {
                    ev.ExpiresOn = DateTime.UtcNow.AddMinutes(1);
                }

                try
                {
                    // Both writes run concurrently. NonLogging skips the event log, and bypassPush
                    // skips the queue. When both flags are set, nothing is written, yet the event
                    // is still returned.
                    await Task.WhenAll(
                       (eventType.NonLogging) ? Task.CompletedTask : Events.InsertOneAsync(ev),
                       (bypassPush) ? Task.CompletedTask : EventsQueue.InsertOneAsync(ev));

                    eventToPublish = ev;
                    return eventToPublish;
                }
                catch (Exception ex)
                {
                    // Insert failures are logged and rethrown. Only a KeepException is caught
                    // again and logged a second time by the outer handler.
                    Log.Error(ex, "Unable publish event. Unexpected error on Insert {message}", ex.Message);
                    throw;
                }
            }
            catch (KeepException ke)
            {
                // Permission failures and other KeepExceptions are logged here and rethrown to the
                // caller, unchanged.
                Log.Error("Keep Exception in publishing event. {error} {message}", ke.Error, ke.Message);
                throw;
            }
        }
    }
}
