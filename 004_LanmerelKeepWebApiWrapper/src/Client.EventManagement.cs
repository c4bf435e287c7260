using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        /// <summary>
        /// Implementation of publishing events
        /// </summary>
        public async Task PublishEventAsync(FolderInfo folder, string apiKey, MonikerItem eventTypeMoniker, DateTime occuredOn, object data, params ObjectLinkItem[] linkedObjects)
        {
            var folderHref = folder.Href;
            // Single throws InvalidOperationException before any request is sent if the folder
            // lacks an "EventMessageSink" link or has more than one.
            var link = folder.Links.Single(x => x.Relation == "EventMessageSink");
            // The event payload is sent as BSON encoded to Base64 rather than as JSON, so any
            // object the BSON serializer accepts can be published.
            var postItem = new EventMessagePosting()
            {
                AppKey = apiKey,
                EventTypeMoniker = eventTypeMoniker,
                OccurredOn = occuredOn,
                RelatedObjects = linkedObjects,
                EventDataBsonBase64 = data.ToBsonAsBase64()
            };
            // Unlike the other calls in this file, failures here are not wrapped in
            // FailedOutcomeException; whatever Post throws reaches the caller.
            await Post(postItem, folderHref, link);
        }
        /// <summary>
        /// Results come one page at a time: page is the page number and pageSize the item count,
        /// 1000 by default. Every filter left null is left out of the query string.
        /// </summary>
        public async Task<IEnumerable<EventMessageData>> GetEventsAsync(FolderInfo folder, int page = 0, int pageSize = 1000, bool includeSubFolders = false, bool includeSharedInstances = false, bool spanScope = false, bool requiresAck = false, DateTime? startingOn = null, DateTime? endingOn = null, TimeSpan? timeWindowStarting = null, TimeSpan? timeWindowEnding = null, int priorityThreshold = 0, string[] forKeys = null, string[] forAllKeys = null, string sinceKey = null, string query = null, string[] forPeopleInAccessLevels = null)
        {
            try
            {
                // Value-type filters such as the flags, page and priorityThreshold are always
                // sent, even at their defaults, because only null values are skipped.
                var retval = await
                    BaseAddress.AppendPathSegment(folder.Href)
                        .AppendPathSegment(folder.Links.Single(l => l.Relation == "Events"))
                        .SetQueryParam("page", page, NullValueHandling.Ignore)
                        .SetQueryParam("pageSize", pageSize, NullValueHandling.Ignore)
                        .SetQueryParam("includeSubFolders", includeSubFolders, NullValueHandling.Ignore)
                        .SetQueryParam("includeSharedInstances", includeSharedInstances, NullValueHandling.Ignore)
                        .SetQueryParam("spanScope", spanScope, NullValueHandling.Ignore)
                        .SetQueryParam("requiresAck", requiresAck, NullValueHandling.Ignore)
                        .SetQueryParam("startingOn", startingOn.HasValue ? $"{startingOn.Value.ToUniversalTime():s}z" : null, NullValueHandling.Ignore)
                        .SetQueryParam("endingOn", endingOn.HasValue ? $"{endingOn.Value.ToUniversalTime():s}z" : null, NullValueHandling.Ignore)
                        .SetQueryParam("timeWindowStarting", timeWindowStarting, NullValueHandling.Ignore)
                        .SetQueryParam("timeWindowEnding", timeWindowEnding, NullValueHandling.Ignore)
                        .SetQueryParam("priorityThreshold", priorityThreshold, NullValueHandling.Ignore)
                        .SetQueryParam("forKeys", forKeys, NullValueHandling.Ignore)
                        .SetQueryParam("forAllKeys", forAllKeys, NullValueHandling.Ignore)
                        .SetQueryParam("sinceKey", sinceKey, NullValueHandling.Ignore)
                        .SetQueryParam("query", query, NullValueHandling.Ignore)
                        .SetQueryParam("forPeopleInAccessLevels", forPeopleInAccessLevels, NullValueHandling.Ignore)
                        .WithClient(FlurlClient).GetJsonAsync<IEnumerable<EventMessageData>>();
                return retval;
            }
            catch (FlurlHttpException ex)
            {
                // HTTP failures are rethrown as FailedOutcomeException tagged with the method
                // name, so callers catch one exception type for every wrapped call.
                throw new FailedOutcomeException(ex, null, nameof(GetEventsAsync));
            }
        }
 
        /// <summary>
        /// Adds an alarm acknowledgement to an event
        /// </summary>
        /// <param name="eventMessage">EventMessage to add acknowledgement to</param>
        /// <param name="acknowledgement">Acknowledgemnet info</param>
        /// <returns></returns>
        public async Task<AlarmAcknowledgementItem> AddAlarmAcknowledgementAsync(EventMessageData eventMessage, AlarmAcknowledgementItem acknowledgement)
        {
            try
            {
                // The server echoes the stored acknowledgement, which holds the key that
                // AddAlarmAcknowledgementImageAsync needs.
                return await BaseAddress.AppendPathSegment(eventMessage.Href).AppendPathSegment(
                    eventMessage.Links.Single(l => l.Relation == "Acknowledgements")).
                        WithClient(FlurlClient).PostJsonAsync(acknowledgement).ReceiveJson<AlarmAcknowledgementItem>();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(AddAlarmAcknowledgementAsync));
            }
        }

        /// <summary>
        /// Adds an image to an event ack
        /// </summary>
        /// <param name="eventMessage">EventMessage holding the acknowledgement</param>
        /// <param name="acknowledgementKey">Acknowledgement key</param>
        /// <param name="image">Image PNG</param>
        /// <returns></returns>
        public async Task AddAlarmAcknowledgementImageAsync(EventMessageData eventMessage, string acknowledgementKey, byte[] image)
        {
            try
            {
                // The image bytes are posted as JSON, so the serializer sends the byte array as a
                // Base64 string and not as raw PNG content.
                await BaseAddress.AppendPathSegment(eventMessage.Href).
                    AppendPathSegment(eventMessage.Links.Single(l => l.Relation == "Acknowledgements")).
                    AppendPathSegment(acknowledgementKey).
                    AppendPathSegment("image").
                    WithClient(FlurlClient).PostJsonAsync(image);
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(AddAlarmAcknowledgementImageAsync));
            }
        }

        /// <summary>
        /// Get the image for an acknowedgement for the event
        /// </summary>
        /// <param name="eventMessage">EventMessage to get image from</param>
        /// <param name="acknowledgementKey">Event ack to get image from</param>
        /// <returns></returns>
        public async Task<byte[]> GetAlarmAcknowledgementImageAsync(EventMessageData eventMessage, string acknowledgementKey)
        {
            try
            {
                // The response is read as JSON into a byte array, which matches the Base64 form
                // used when the image was posted.
                return await BaseAddress.AppendPathSegment(eventMessage.Href).
                    AppendPathSegment(eventMessage.Links.Single(l => l.Relation == "Acknowledgements")).
                    AppendPathSegment(acknowledgementKey).
                    AppendPathSegment("image").
                    WithClient(FlurlClient).GetJsonAsync<byte[]>();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(GetAlarmAcknowledgementImageAsync));
            }
        }

        /// <summary>
        /// Returns a collection of AlarmActionInfo associted with this folder.
        /// </summary>
        /// <param name="folder">FolderInfo describing folder</param>
        /// <returns>AlarmActionInfo object</returns>
        public async Task<IEnumerable<AlarmActionInfo>> GetAlarmActionsAsync(FolderInfo folder)
        {
            // Get and the other shared helpers build the URL from the object's Href and the named
            // link.
            return await
                Get<IEnumerable<AlarmActionInfo>>(folder.Href,
                    folder.Links.Single(l => l.Relation == "AlarmActions"));            
        }

        /// <summary>
        /// Create a new AlarmActionInfo object associated with the given folder
        /// </summary>
        /// <param name="folder">FolderInfo describing folder</param>
        /// <param name="alarmAction">AlarmActionInfo describing the alarm action to add</param>
        /// <returns>AlarmActionInfo for the one created</returns>
        public async Task<AlarmActionInfo> AddAlarmActionAsync(FolderInfo folder, AlarmActionInfo alarmAction)
        {
            return await
                Post(alarmAction, folder.Href,
                    folder.Links.Single(l => l.Relation == "AlarmActions"));
        }

        /// <summary>
        /// Updates an existing AlarmActionInfo object
        /// </summary>
        /// <param name="alarmAction">AlarmActionInfo</param>
        /// <returns></returns>
        public async Task UpdateAlarmActionAsync(AlarmActionInfo alarmAction)
        {
            await Put(alarmAction);
        }

        /// <summary>
        /// Deletes the alarm action 
        /// </summary>
        /// <param name="alarmAction">AlarmActionInfo</param>
        /// <returns></returns>
        public async Task DeleteAlarmActionAsync(AlarmActionInfo alarmAction)
        {
            await Delete(alarmAction);
        }

        /// <summary>
        /// Gets the message template for a notification alarm action
        /// </summary>
        /// <param name="notification">NotificationActionInfo describing notification action</param>
        /// <returns></returns>
        public async Task<MessageTemplateInfo> GetMessageTemplateForNotificationAsync(NotificationActionInfo notification)
        {
            return await
                Get<MessageTemplateInfo>(notification.Href,
                    notification.Links.Single(l => l.Relation == "MessageTemplate"));
        }

        /// <summary>
        /// Adds a MessageTemplate to a NotificationActionInfo class converting it into an emailable notification
        /// </summary>
        /// <param name="notification">NotificationActionInfo describing notification action</param>
        /// <param name="messageTemplate">MessageTemplateInfo describing a message template to add</param>
        /// <returns></returns>
        public async Task AddMessageTemplateToNotificationAsync(NotificationActionInfo notification, MessageTemplateInfo messageTemplate)
        {
            // Only the template's Href is sent, which links an existing template to the
            // notification rather than creating one.
            await
                Put(messageTemplate.Href, notification.Href,
                    notification.Links.Single(l => l.Relation == "MessageTemplate"));
        }

        /// <summary>
        /// Removes a MessageTemplate from a NotificationActionInfo class
        /// </summary>
        /// <param name="notification">NotificationActionInfo describing notification action</param>
        /// <param name="messageTemplate">MessageTemplateInfo describing a message template to remove</param>
        /// <returns></returns>
        public async Task RemoveMessageTemplateFromNotificationAsync(NotificationActionInfo notification, MessageTemplateInfo messageTemplate)
        {
            // The template key is added to the URL after the "MessageTemplate" link, so only that
            // template is detached from the notification.
            await
                Delete(notification.Href, 
                    notification.Links.Single(l => l.Relation == "MessageTemplate"), messageTemplate.Key);
        }

        /// <summary>
        /// Finds all most recent message for a thing
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<EventMessageSummaryItem>> GetMostRecentEventForObjectAsync(FolderInfo folder, DateTime since, string[] keys)
        {
            // The path segment "lastevent" is fixed here and not taken from the folder's links.
            // The keys are sent in the POST body, which keeps long key lists out of the URL.
            return await BaseAddress.AppendPathSegment(folder.Href).AppendPathSegment("lastevent").
                SetQueryParam("since", $"{since.ToUniversalTime():s}z", NullValueHandling.Ignore).WithClient(FlurlClient).PostJsonAsync
                (keys).ReceiveJson<IEnumerable<EventMessageSummaryItem>>();
        }

        /// <summary>
        /// Returns all of the event types for an application
        /// </summary>
        /// <param name="app">Application wrapper to get references to event types from</param>
        /// <returns></returns>
        public async Task<IEnumerable<EventTypeInfo>> GetEventTypesAsync(AppInfo app)
        {
            return await
                Get<IEnumerable<EventTypeInfo>>(app.Href,
                    app.Links.Single(x => x.Relation == "EventTypes"));
        }

        /// <summary>
        /// Looks up a single event type by namespace and nickname. A null part of the moniker is
        /// left out of the query.
        /// </summary>
        public async Task<EventTypeInfo> GetEventTypeForAppByMonikerAsync(AppInfo app, MonikerItem moniker)
        {
            try
            {
                return await BaseAddress.AppendPathSegment(app.Href).
                    AppendPathSegment(app.Links.Single(l => l.Relation == "EventTypes")).
                    SetQueryParam("namespace", moniker.Namespace, NullValueHandling.Ignore).
                    SetQueryParam("nickname", moniker.Nickname, NullValueHandling.Ignore).
                    WithClient(FlurlClient).GetJsonAsync<EventTypeInfo>();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(GetEventTypeForAppByMonikerAsync));
            }
        }

        /// <summary>
        /// Updates an existing EventTypeInfo
        /// </summary>
        /// <param name="eventType">EventTypeInfo for one to update</param>
        /// <returns></returns>
        public async Task UpdateEventTypeAsync(EventTypeInfo eventType)
        {
            await Put(eventType);
        }

        /// <summary>
        /// Deletes an event type
        /// </summary>
        /// <param name="eventType">EventTypeInfo describing event type to delete</param>
        /// <returns></returns>
        public async Task DeleteEventTypeAsync(EventTypeInfo eventType)
        {
            await Delete(eventType);
        }

        /// <summary>
        ///     Adds an event type to an application
        ///     NOTE!!!: this is a very dangerous method. It directly mutates the
        ///     application present in the database. This should ONLY be done at configuration time.
        ///     Having either clients or devices do this api call is asking for big problems.
        /// </summary>
        /// <param name="app">Application wrapper to add reference to</param>
        /// <param name="eventTypeInfo">New event type</param>
        /// <returns></returns>
        public async Task<EventTypeInfo> AddEventTypeToAppAsync(AppInfo app, EventTypeInfo eventTypeInfo)
        {
            // The event type is created under the application's "EventTypes" link, and the
            // server's version of it is returned.
            return await
                Post(eventTypeInfo, app.Href,
                    app.Links.Single(x => x.Relation == "EventTypes"));
        }
    }
}
