/*
 * Receives event postings over HTTP, stores them through the repository, and passes each stored
 * event on to processing queues, alarm actions and mobile push. Post maps the posting and calls
 * PublishEventAsync. That method saves the event with repo.PublishEventAsync, queues it for
 * card-used and destination processing, awaits ProcessAlarmDefinitions and, for priority 50 or
 * more, calls PushToMobile. ProcessAlarmDefinitions queues web hook and AWS actions, publishes
 * procedure command events back through PublishEventAsync, and sends templated email or SMS.
 * PushEvent sends a mapped event to SignalR connections through the lazily created hub context.
 * The other actions read an event, add acknowledgements and their images, save images and list
 * linked objects, turning KeepException errors into HTTP status codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.AspNet.SignalR;
using MongoDB.Bson;
using MongoDB.Driver.Linq;
using Serilog;
using Signalr.MongoDb;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route below sits under api/f/{folderId}. Each action gets its repository, mapper and
    /// message service from the base RepositoryController, which this class awaits through the
    /// Repository property.
    /// </summary>
    [RoutePrefix("api/f/{folderId}")]
    public class
        EventMessageController : RepositoryController
    {
        /// <summary>
        /// Hands all three dependencies to the base class. The static members take the mapper,
        /// repository and message service as parameters instead, so background code can call them
        /// without a controller instance.
        /// </summary>
        public EventMessageController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Ingestion endpoint for an event posted by an external app. It returns 200 once the event
        /// is published, even if the queueing step for the granted event type fails afterwards.
        /// </summary>
        [Route("eventmessagesink")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] EventMessagePosting data)
        {
            // A posting whose AppKey equals WebApiAppKey is rejected with 403 before any
            // repository work. The acknowledgement audit event further down uses that key only by
            // calling PublishEventAsync directly, never through this endpoint.
            if (data.AppKey == WebApiAppKey)
                return StatusCode(System.Net.HttpStatusCode.Forbidden);

            // KeepException errors map to 403 (permissions), 404 (object not found) or 400
            // (anything else). Every other exception, including those rethrown by
            // PublishEventAsync, is logged and returned as 500.
            try
            {
                var repo = await Repository;

                // The same moniker instance is used for publishing and for the occupancy check
                // below, so both see the mapped Namespace and Nickname.
                var eventTypeMoniker = this.Mapper.Map<Moniker>(data.EventTypeMoniker);
                // Each related object becomes an ObjectLink, and a null Relation defaults to
                // "EventSource". A LinkedObjectKey that is not a valid ObjectId string makes the
                // ObjectId constructor throw, which falls through to the general catch and returns
                // 500.
                var objectLinks =
                    data.RelatedObjects?.Select(x =>
                    {
                        return new ObjectLink
                        {
                            CommonName = x.CommonName,
                            Relation = x.Relation ?? "EventSource",
                            LinkedObjectId = new ObjectId(x.LinkedObjectKey)
                        };
                    }).ToList();

                // The PublishingUser link is added only when RelatedObjects was supplied. With
                // RelatedObjects null, objectLinks stays null, no user link is added, and
                // PublishEventAsync receives a null array that it replaces with an empty one.
                objectLinks?.Add(repo.CurrentUser.AsObjectLink("PublishingUser"));
                // The event payload arrives as base64-encoded BSON and is decoded to a
                // BsonDocument. It is used both as the stored event data and for the Reason check
                // below.
                var eventDataBson = data.EventDataBsonBase64.ToBsonDocumentFromBase64();
                // Runs with permission checks and push enabled (both bypass flags false).
                // ClientDeviceId comes from the base controller for the current request.
                await PublishEventAsync(this.Mapper, repo, MessageService, folderId, data.AppKey, eventTypeMoniker,
                    data.OccurredOn, ClientDeviceId, eventDataBson, false, false, objectLinks?.ToArray());

                #region In/Out Reader Used
                // This block runs after the event is already published, and it has its own catch.
                // If the payload has no "Reason" element, or the element is not a string, the
                // BsonDocument accessors throw. That error is only logged, and the request still
                // returns 200.
                try
                {
                    // Only granted events from the Dorvevia service whose Reason is not "not used"
                    // are queued for occupancy.
                    if (eventTypeMoniker.Namespace == "DorveviaServiceEvents" &&
                        eventTypeMoniker.Nickname == "dorvevia:granted" &&
                        eventDataBson["Reason"].AsString != "not used")
                    {
                        // The original posting, not the stored message, is what goes on the
                        // occupancy queue.
                        PollForOccupancyProcessing.AddToQueue(data);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unexpected error trying to process In/Out reader access granted");
                }
                #endregion

                return this.Ok();
            }
            catch (KeepException e)
            {
                // Permission failures return 403 with both the error name and the message in the
                // body, so the client can tell them apart from the bare 403 given for the reserved
                // app key.
                if (e.Error == KeepExceptionMessages.PermissionsError)
                {
                    return this.StatusCodeWithContent<object>(System.Net.HttpStatusCode.Forbidden, new
                    {
                        KeepError = e.Error.ToString(),
                        KeepMessage = e.Message
                    });
                }
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                // Any other KeepException becomes 400, using the same body shape as the 403 case.
                return this.StatusCodeWithContent<object>(System.Net.HttpStatusCode.BadRequest, new
                {
                    KeepError = e.Error.ToString(),
                    KeepMessage = e.Message
                });
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected exception in EventMessageController.Post");
                return this.InternalServerError(e);
            }
        }

        /// <summary>
        /// Sends an already mapped event to live SignalR clients. Every failure is logged and never
        /// rethrown, so a caller awaiting it does not fail.
        /// </summary>
        internal async static Task PushEvent(EventMessageData itemInfo, EventMessage message)
        {
            try
            {
                // Exactly one link with Relation "PublishingApp" must exist. If there are none or
                // several, Single throws and the outer catch logs the error. The linked id is
                // passed to the connection lookup as its second argument.
                var folderIds = message.ObjectLinks.Single(x => x.Relation == "PublishingApp").LinkedObjectId;

                // With no InFolderId there is no folder to look up connections for, so the method
                // logs and stops.
                if (message.InFolderId == null)
                {
                    Log.Error("Event Message received without being ");
                    return;
                }

                // The folder list is the event's own folder followed by its parent folders, with
                // duplicates removed by Union. For example, InFolderId A with parents [B, A] gives
                // [A, B].
                var connections =
                    await ConnectionCache.GetConnectionsAsync(new[] { message.InFolderId.Value }
                            .Union(message.ParentFolderIds).ToArray(),
                        folderIds);
                // Each connection is sent to in its own try, so one failed client does not stop
                // delivery to the rest.
                foreach (var connectionId in connections)
                {
                    try
                    {
                        // hub.Value creates the hub context on first use. The call invokes
                        // OnEventMessage on that single client.
                        await hub.Value.Clients.Client(connectionId).OnEventMessage(itemInfo);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Unexpected error publishing event {eventMessage} to connection {connectionId}",
                            itemInfo, connectionId);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected error trying to push event to users");
            }
        }

        /// <summary>
        /// For each alarm definition matching the event, loads its actions and handles them by
        /// type: web hooks and AWS actions are queued, procedure actions publish a command event,
        /// and notification actions send email or SMS. Each definition is wrapped in its own try,
        /// so one failing definition does not stop the rest.
        /// </summary>
        internal async static Task ProcessAlarmDefinitions(IMapper mapper, IRepository repo, ISendMessage messageService, EventMessage message, EventMessageData messageData)
        {
            var maybeAlarmDefinitions = await repo.GetAlarmDefinitionsForEventMessage(message);
            // Nothing happens when no definitions match. The result is enumerated once.
            foreach (var alarmDefinition in maybeAlarmDefinitions)
            {
                try
                {
                    var actions = await repo.GetAlarmActionsForAlarmDefinitionAsync(alarmDefinition);
                    // The actions are materialised once because they are filtered by type four
                    // times below.
                    var alarmActions = actions.ToArray();

                    #region WebHooks
                    foreach (var webHook in alarmActions.OfType<WebHook>())
                    {
                        // Web hooks are only queued here. The request pairs the hook with the full
                        // EventMessage rather than the mapped data.
                        PollForWebHookProcessing.AddToQueue(new PollForWebHookProcessing.WebHookProcessingRequest() { WebHook = webHook, EventMessage = message });
                    }
                    #endregion

                    #region Send Content to AWS
                    foreach (var awsAlarmAction in alarmActions.OfType<AwsAlarmAction>())
                    {
                        // AWS actions are queued with the mapped EventMessageData, unlike web
                        // hooks, which receive the raw message.
                        PollForAwsAlarmActionProcessing.AddToQueue(messageData, awsAlarmAction);
                    }
                    #endregion

                    #region Send Command to execute procedure
                    // Only enabled actions still inside their grace period run. For example, an
                    // event that occurred 10 minutes ago with a 5-minute GracePeriod is skipped. A
                    // null GracePeriod becomes TimeSpan.MaxValue, so the age check always passes.
                    foreach (var execProc in alarmActions
                        .OfType<ExecuteProcedureAction>()
                        .Where(x => x.IsEnabled && DateTime.UtcNow.Subtract(message.OccurredOn) < (x.GracePeriod ?? TimeSpan.MaxValue)))
                    {
                        Log.Debug("Found Exec Proc action: {@execProc}", execProc);
                        // An action can reference several procedures. Each one is handled in its
                        // own try.
                        var procRefs =
                            execProc.ObjectLinks.Where(x => x.Relation == "Procedure");
                        foreach (var procRef in procRefs)
                        {
                            try
                            {
                                // The global:: qualified name is needed because inside this
                                // controller the simple name Repository resolves to the inherited
                                // property. The lookup uses the static DomainModel query, not the
                                // repo parameter. A missing procedure yields null and is skipped
                                // silently.
                                var procedure =
                                    await
                                        global::Lanmerel.Keep.DomainModel.Repository.QueryFor<HgProcedure>()
                                            .SingleOrDefaultAsync(x => x.Id == procRef.LinkedObjectId);

                                if (procedure != null)
                                {
                                    // The procedure must have exactly one "Controller" link.
                                    // Otherwise Single throws, and the error is logged for this
                                    // procRef only.
                                    var hgControllerRef =
                                        procedure.ObjectLinks.Single(x => x.Relation == "Controller");

                                    const string appSource = "DorveviaCommands";
                                    var @namespace = "DorveviaServiceCommands";
                                    var nickname = "dorvevia:command-activateProcedure";

                                    // The command event is published into the procedure's own
                                    // folder with permissions bypassed, push enabled, no client
                                    // device id and an empty BSON payload. It carries a Controller
                                    // link and a Procedure link. Because PublishEventAsync runs
                                    // ProcessAlarmDefinitions again, this command event can itself
                                    // trigger alarm definitions.
                                    await
                                        PublishEventAsync(mapper, repo, messageService, procedure.InFolderId.ToString(),
                                            appSource,
                                            new Moniker() { Namespace = @namespace, Nickname = nickname }, DateTime.UtcNow, null,
                                            new { }.ToBsonDocument(), true, false,
                                            new ObjectLink()
                                            {
                                                CommonName = "missing",
                                                Relation = "Controller",
                                                LinkedObjectId = hgControllerRef.LinkedObjectId
                                            }, procedure.AsObjectLink("Procedure"));

                                    #region Audit
                                    // When the action is marked Logged, an acknowledgement that
                                    // leaves the event open (CloseEvent false) is added to the
                                    // triggering event, not to the command event.
                                    if (execProc.Logged)
                                    {
                                        await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(),
                                            new AlarmAcknowlegement
                                            {
                                                CloseEvent = false,
                                                Comment = $"Send Command to Dorvevia to execute procedure {procedure.CommonName}"
                                            });
                                    }
                                    #endregion
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e, "Unexpected error posting event {@eventMessage} to Execute Procedure {procedure}", message, procRef.CommonName);
                            }
                        }
                    }
                    #endregion

                    #region Send Email/SMS
                    try
                    {
                        // The same IsEnabled and grace-period filter as for procedure actions is
                        // applied, and the result is materialised before looping.
                        foreach (var notification in
                            alarmActions.OfType<NotificationAction>().Where(x => x.IsEnabled && DateTime.UtcNow.Subtract(message.OccurredOn) < (x.GracePeriod ?? TimeSpan.MaxValue))
                                .ToArray())
                        {
                            try
                            {
                                // Each notification needs at most one "MessageTemplate" link. With
                                // none, it is logged and the next notification is tried. With two
                                // or more, SingleOrDefault throws and the per-notification catch
                                // logs it.
                                var templateRef =
                                    notification.ObjectLinks.SingleOrDefault(l => l.Relation == "MessageTemplate");
                                if (templateRef == null)
                                {
                                    Log.Error("{instance} Unable to process alarm action: Missing template. EventId:{eventId}",
                                        repo.CurrentInstance?.FullyQualifiedDomainName, message.Id.ToString());
                                    continue;
                                }

                                // Recipients are collected from two sources. If RecipientFromEvent
                                // is set, the event's first "Person" link is added, followed by
                                // every "Person" link on the notification. For example, event
                                // person P1 with notification persons P2 and P3 gives [P1, P2,
                                // P3].
                                var personIds = new List<ObjectId>();
                                if (notification.RecipientFromEvent)
                                {
                                    if (message.ObjectLinks.Any(x => x.Relation == "Person"))
                                    {
                                        personIds.Add(message.ObjectLinks.First(x => x.Relation == "Person").LinkedObjectId);
                                    }
                                }
                                if (notification.ObjectLinks.Any(x => x.Relation == "Person"))
                                {
                                    personIds.AddRange(notification.ObjectLinks.Where(x => x.Relation == "Person").Select(x => x.LinkedObjectId));
                                }
                                // With no recipients at all, the notification is logged and
                                // skipped; no message is sent.
                                if (!personIds.Any())
                                {
                                    Log.Error("{instance} Unable to process alarm action - missing person {@notice} EventId:{eventId}",
                                        repo.CurrentInstance?.FullyQualifiedDomainName, notification, message.Id.ToString());
                                    continue;
                                }
                                // Persons are fetched in one call by their string ids.
                                var persons = await repo.GetSetByIdsAsync<Person>(personIds.Select(x => x.ToString()).ToArray());

                                foreach (var person in persons)
                                {
                                    #region Get TimeZone from person Metadata
                                    // The time zone comes from the person's metadata entry with
                                    // Application "DefaultTimeZoneInfo", under a value of the same
                                    // name. If the entry or the key is missing, dst is null. If
                                    // there are two such entries, SingleOrDefault throws and the
                                    // whole notification falls to its catch.
                                    var tzValue = person.Metadata.SingleOrDefault(x => x.Application == "DefaultTimeZoneInfo")?.Values;
                                    var dst = tzValue != null && tzValue.Contains("DefaultTimeZoneInfo") ? TimeZoneInfo.FromSerializedString(tzValue["DefaultTimeZoneInfo"].AsString) : null;
                                    #endregion

                                    var email = person.Addresses.OfType<EmailAddress>().FirstOrDefault(x => !x.IsPrivate);
                                    var sms = person.Addresses.OfType<Phone>().FirstOrDefault(x => !x.IsPrivate && x.Type == "Mobile");

                                    // The template is loaded again for each person rather than
                                    // once per notification.
                                    var messageTemplate =
                                        await
                                            repo.SingleByIdAsync<MessageTemplate>(templateRef.LinkedObjectId);

                                    var template = messageTemplate.Template;
                                    var subjectLine = messageTemplate.SubjectLineTemplate;

                                    // If the template has no inline text, the code looks for a
                                    // single image pointer with Category "Email Template" on the
                                    // template object and decodes its bytes as UTF-8.
                                    if (template == null)
                                    {
                                        // load external template
                                        var templateImage =
                                            (await repo.GetImagePointersForObjectAsync(messageTemplate.InFolderId.ToString(), messageTemplate.Id.ToString()))
                                                .SingleOrDefault(x => x.Category == "Email Template");
                                        if (templateImage != null)
                                        {
                                            byte[] rawTemplate =
                                                await
                                                    repo.GetImageAsync(templateImage.InFolderId.ToString(),
                                                        templateImage.Id.ToString());
                                            template = System.Text.Encoding.UTF8.GetString(rawTemplate);
                                        }
                                    }

                                    // If neither inline nor stored template text exists, this
                                    // person is skipped; the loop moves on to the next person, not
                                    // the next notification.
                                    if (template == null)
                                    {
                                        Log.Error("{instance} Unable to process action - unable to construct message from Template. EventId: {eventId}",
                                            repo.CurrentInstance?.FullyQualifiedDomainName, message.Id.ToString());
                                        continue;
                                    }

                                    // Placeholders are filled from the whole event message
                                    // serialised to BSON. dst, when present, is passed along for
                                    // time values.
                                    var templatedMessage = template.ReplacePlaceholders(message.ToBsonDocument(), dst);
                                    var templatedSubject = subjectLine.ReplacePlaceholders(message.ToBsonDocument(), dst);


                                    // Email and SMS are independent flags, so one person can get
                                    // both. Only the email request carries the subject line.
                                    if (notification.SendEmail)
                                    {
                                        await
                                            messageService.SendMessage(repo,
                                                new PushNotificationRequest()
                                                {
                                                    RecipientKeys = new[] { person.Id.ToString() },
                                                    Message = templatedMessage,
                                                    Subject = templatedSubject,
                                                    PushNotificationType = PushNotificationTypes.Email,
                                                }, null);
                                    }
                                    if (notification.SendSms)
                                    {
                                        await
                                            messageService.SendMessage(repo,
                                                new PushNotificationRequest()
                                                {
                                                    RecipientKeys = new[] { person.Id.ToString() },
                                                    Message = templatedMessage,
                                                    PushNotificationType = PushNotificationTypes.Sms,
                                                }, null);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e, "{instance} Unexpected error processing event {@eventMessage} to notification {@notification}", repo.CurrentInstance?.FullyQualifiedDomainName, message, notification);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unexpected error posting event {@eventMessage} to alarm action", message);
                }
            }
        }

        /// <summary>
        /// Shared publishing path used by the sink endpoint, procedure commands and the
        /// acknowledgement audit. Any exception is logged with the instance name and then rethrown,
        /// so callers decide how it surfaces.
        /// </summary>
        public static async Task PublishEventAsync(IMapper mapper, IRepository repo, ISendMessage messageService, string folderId, string appKey, Moniker eventTypeMoniker,
            DateTime occurredOn, string clientDeviceId, BsonDocument data, bool bypassPermissions, bool bypassPush, params ObjectLink[] objectLinks)
        {
            // A null params array, as sent by Post when no related objects were posted, becomes an
            // empty array before it reaches the repository.
            if (objectLinks == null) objectLinks = new ObjectLink[0];

            // This name is read before the try block so the catch can log it even if publishing
            // fails.
            var instanceName = repo.CurrentInstance?.CommonName ?? "Missing Instance";
            var migration =
                repo.CurrentInstance?.Metadata.SingleOrDefault(x => x.Application == "Migration");
            // An instance whose "Migration" metadata has MigrationMode true forces bypassPush. A
            // missing MigrationMode value defaults to false. The forced flag is only passed to
            // repo.PublishEventAsync; the steps below do not read it.
            if (migration != null && migration.Values.GetValue("MigrationMode", BsonValue.Create(false)).AsBoolean)
            {
                bypassPush = true;
            }
            try
            {
                var message =
                    await
                        repo.PublishEventAsync(folderId, appKey,
                            eventTypeMoniker, occurredOn, clientDeviceId, data, bypassPermissions, bypassPush,
                            objectLinks);

                // When the repository returns no message, none of the steps below run: no queues,
                // no alarms, no push.
                if (message == null)
                    return;

                #region Add cards used to queue
                CardUsedProcessing.AddtoQueue(message);
                #endregion

                #region  Post to clients
                // The mapped EventMessageData feeds both the destination queue and the AWS alarm
                // actions, and its Href is used in mobile payloads.
                var itemInfo = mapper.Map<EventMessageData>(message);

                PollForEventDestinationProcessing.AddToQueue(itemInfo);

                // Alarm processing is awaited inline, so a slow or recursive alarm chain delays
                // the caller's response.
                await ProcessAlarmDefinitions(mapper, repo, messageService, message, itemInfo);
                #endregion

                #region Push to Mobile
                // Only events with Priority 50 or above go to mobile, and only if they have a real
                // ObjectId. For example, Priority 49 never reaches PushToMobile.
                if (message.Priority >= 50)
                {
                    if (message.Id != ObjectId.Empty)
                    {
                        await PushToMobile(repo, message, itemInfo.Href);
                    }
                    else
                    {
                        Log.Warning("Event does not have an ObjectId. Cannot send to MOBILE");
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Error(e, "{instance} Unexpected exception in Publish Event Async {message}", instanceName, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Publishes the short message to every mobile endpoint subscribed to the event. Errors for
        /// a single endpoint are logged and the loop continues. Errors outside that loop, such as
        /// the endpoint query, are logged and rethrown to PublishEventAsync.
        /// </summary>
        private async static Task PushToMobile(IRepository repo, EventMessage message, string href)
        {
            try
            {
                var endpoints = (await repo.GetMobilePlatformAppEndpointsSubscribedForEventAsync(message)).ToList();
                // If there are no subscribed endpoints, the method returns without creating an SNS
                // client.
                if (!endpoints.Any())
                    return;

                // One client is shared by all endpoints and disposed after the loop. The
                // parameterless constructor uses the SDK's default credential and region lookup.
                using (var snsClient = new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient())
                {
                    foreach (var endpoint in endpoints)
                    {
                        // With MessageStructure "json", SNS expects a JSON object whose
                        // per-platform values are themselves JSON strings, with "default" as the
                        // fallback. That is why each inner payload is serialised separately before
                        // the outer object is serialised.
                        var messagePost = new
                        {
                            @default = Newtonsoft.Json.JsonConvert.SerializeObject(new { aps = new { alert = message.MessageShort, hrefId = href, type = "EventMessageData", category = "default" } }),
                            APNS = Newtonsoft.Json.JsonConvert.SerializeObject(new { aps = new { alert = message.MessageShort, hrefId = href, type = "EventMessageData", category = "default" } }),
                            GCM = Newtonsoft.Json.JsonConvert.SerializeObject(new { data = new { title = message.MessageShort, message = message.MessageShort, hrefId = href, type = "EventMessageData" } }),
                        };
                        var messageString = Newtonsoft.Json.JsonConvert.SerializeObject(messagePost);
                        try
                        {
                            var request = new Amazon.SimpleNotificationService.Model.PublishRequest
                            {
                                Message = messageString,
                                MessageStructure = "json",
                                TargetArn = endpoint.AmazonResourceName
                            };

                            var result = await snsClient.PublishAsync(request);

                            // A non-OK status does not throw here; it is only logged with the
                            // whole response.
                            if (result.HttpStatusCode != System.Net.HttpStatusCode.OK)
                            {
                                Log.Error("Unexpected response from calling snsClient.PublishAsync. {@result}", result);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "{instance} unexpted error pushing {message} to {endpoint}", repo.CurrentInstance, messageString,
                                endpoint.AmazonResourceName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{instance} Unxpected exception in PushToMobile for event {message}", repo.CurrentInstance?.CommonName, message.MessageLong);
                throw;
            }

        }

        /// <summary>
        /// Adds an acknowledgement to event id. It returns the posted item filled in with the new
        /// key, the creation time and the current user, then publishes an audit event.
        /// </summary>
        [Route("events/{id}/acknowledgements")]
        [HttpPost]
        public async Task<IHttpActionResult> PostAcknowledgement([FromUri] string folderId, [FromUri] string id,
            [FromBody] AlarmAcknowledgementItem alarmAcknowledgementItem)
        {
            try
            {
                var repo = await Repository;
                // CreatedOn and User are always set on the server, overriding whatever the mapped
                // item carried.
                var ack = Mapper.Map<AlarmAcknowlegement>(alarmAcknowledgementItem);
                ack.CreatedOn = DateTime.UtcNow;
                ack.User = repo.CurrentUser.AsObjectLink("User");
                // The returned id becomes the acknowledgement Key. The image endpoints below look
                // up acknowledgements by this key.
                var oid = await repo.AddAlarmAcknowledgementAsync(id, ack);

                alarmAcknowledgementItem.Key = oid.ToString();
                alarmAcknowledgementItem.CreatedOn = ack.CreatedOn;
                alarmAcknowledgementItem.User = new ObjectLinkItem()
                {
                    CommonName = ack.User.CommonName,
                    LinkedObjectKey = ack.User.LinkedObjectId.ToString(),
                    Relation = "User"
                };

                // An audit failure, including the event lookup inside the payload, is only logged;
                // the acknowledgement is already stored and the request still returns 200.
                try
                {
                    // The audit event is published into the same folder with permissions bypassed
                    // and push enabled. Its payload includes the acknowledgement, the event's
                    // MessageLong and the current user. As with any published event, it passes
                    // through alarm processing.
                    await PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, new Moniker() { Namespace = "KeepApiEvents", Nickname = "AddedAlarmAck"},
                        DateTime.UtcNow, ClientDeviceId, new
                        {
                            alarmAcknowlegement = ack,
                            MessageLong = (await repo.GetEventMessageAsync(folderId, id)).MessageLong,
                            method = "POST",
                            Key = id,
                            UserKey = oid,
                            User = new ObjectLinkItem()
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            }
                        }.ToBsonDocument(), true, false, repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception e)
                {
                    Log.Error(e, "{instance} Failed to publish audit event from PostAcknowledgement. {message}", repo.CurrentInstance.CommonName, e.Message);
                }

                return this.Ok(alarmAcknowledgementItem);
            }
            catch (KeepException e)
            {
                // ObjectNotFound becomes 404. Other KeepExceptions become 400 carrying the error
                // name only.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                Log.Error(e, "Unable to post event acknowledgement");
                return this.BadRequest(String.Format("Unable to post event acknowledgement. {0}", e.Error));
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected exception in EventMessageController.Post");
                return this.InternalServerError(e);
            }
        }

        /// <summary>
        /// Returns one event mapped to EventMessageData. A missing event gives 404, other
        /// KeepExceptions 400, and anything else 500.
        /// </summary>
        [Route("events/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetEvent([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                var evt = await repo.GetEventMessageAsync(folderId, id);

                var result = this.Mapper.Map<EventMessageData>(evt);

                return Ok(result);
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                Log.Error(e, "Unable to post event acknowledgement");
                return this.BadRequest(String.Format("Unable to post event acknowledgement. {0}", e.Error));
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected exception in EventMessageController.Post");
                return this.InternalServerError(e);
            }
        }

        /// <summary>
        /// Get linked Acknowledgement image
        /// </summary>
        /// <param name="key">acknowledgement Key</param>
        [Route("events/{id?}/acknowledgements/{key}/image", Name = "getAcknowledgementImage")]
        [HttpGet]
        public async Task<IHttpActionResult> GetAcknowledgementImage([FromUri] string folderId, [FromUri] string id, [FromUri] string key)
        {
            // Only KeepException is caught here; other exceptions propagate to the framework.
            try
            {
                var repo = await Repository;

                var evt = await repo.GetEventMessageAsync(folderId, id);
                // The key must match an acknowledgement on this event, so a key from another event
                // returns 404 even if bytes are stored under it.
                var ack = evt.AlarmAcknowledgements.SingleOrDefault(x => x.Key == key.AsObjectId());
                if (ack == null) return NotFound();

                // The image bytes are stored under the acknowledgement key itself, which is the
                // same key SetAcknowledgementImage saves to.
                var rawImage =
                    await
                        repo.GetRawBytesAsync(key);
                return Ok(rawImage);
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                Log.Error(ke, "Unexpected error in GetCurrentImage.POST.  KeepError:{keepError}", ke.Error);
                return this.BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Post image for acknowledgement
        /// </summary>
        [Route("events/{id?}/acknowledgements/{key}/image")]
        [HttpPost]
        public async Task<IHttpActionResult> SetAcknowledgementImage([FromBody] byte[] image, [FromUri] string folderId, [FromUri] string id, [FromUri] string key)
        {
            // Only KeepException is caught, and every KeepException, including not-found, becomes
            // 400 here.
            try
            {
                var repo = await Repository;

                var evt = await repo.GetEventMessageAsync(folderId, id);
                // As in the GET action, the key must belong to an acknowledgement on this event,
                // otherwise the result is 404.
                var ack = evt.AlarmAcknowledgements.SingleOrDefault(x => x.Key == key.AsObjectId());

                if (ack == null) return NotFound();

                // The flag is set before the bytes are saved, and both steps use the event's id
                // and the acknowledgement key.
                await repo.SetHasImageFlagForAcknowledgementAsync(evt.Id, ack.Key, true);

                // The bytes are saved under the acknowledgement key, along with the event's _r
                // value.
                await repo.SaveRawBytesAsync(key, evt._r, image);

                // The Location header is built from the named GET route, using the same folderId,
                // id and key.
                return Created("getAcknowledgementImage", new { folderId, id, key });
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error in PostImage.  KeepError:{keepError}", ke.Error);
                return this.BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Saves raw image bytes for object id in the folder.
        /// </summary>
        [Route("{id?}/image")]
        [HttpPost]
        public async Task<IHttpActionResult> PostImage([FromBody] byte[] imageData, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                // A null body is rejected with 400 before the repository is touched, and the
                // folder and id are logged.
                if (imageData == null)
                {
                    Log.Error("Missing image data -- perhaps truncated due to size restriction {folderId}, {id}",
                        folderId, id);
                    return BadRequest("Missing image data");
                }

                var repo = await Repository;

                await repo.SaveImageAsync(folderId, id, imageData);

                return this.Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error in PostImage.  KeepError:{keepError}", ke.Error);
                return this.BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Lists the objects linked from an event, optionally filtered by relation, mapped to
        /// BaseInfo. ObjectNotFound gives 404 and other KeepExceptions give 400.
        /// </summary>
        [Route("events/{id?}/connections/{relation?}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetConnection([FromUri] string folderId, [FromUri] string id, [FromUri] string relation = null)
        {
            try
            {
                var repo = await Repository;
                var evt = await repo.GetEventMessageAsync(folderId, id);

                // The relation route value, possibly null, is passed straight to the repository,
                // which applies the filter.
                var related = await repo.GetLinkedObjectsAsync<KeepObject>(evt.ObjectLinks, relation);

                return this.Ok(this.Mapper.Map<IEnumerable<BaseInfo>>(related));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return this.NotFound();

                return this.BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// The hub context is resolved from the global connection manager on the first PushEvent
        /// call and then reused. Lazy's default mode makes that first creation thread-safe.
        /// </summary>
        internal static Lazy<IHubContext> hub = new Lazy<IHubContext>(() => GlobalHost.ConnectionManager.GetHubContext<EventsHub>());
    }
}
