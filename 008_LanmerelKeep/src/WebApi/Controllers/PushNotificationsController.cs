/*
 * Accepts a push notification request for a person and hands it to the message service, together
 * with a callback that records the outcome as an audit event. The service's result becomes 200, or
 * 400 with an ErrorResponse; a KeepException becomes 400 and any other exception becomes 500. The
 * callback publishes a PushNotificationSent or PushNotificationFailed event against the current
 * instance. Any error while publishing is caught and only logged.
 */
using System;
using AutoMapper;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/pushnotifications")]
    public class PushNotificationsController : RepositoryController
    {
        public PushNotificationsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Send a push notification to devices associated with a person
        /// </summary>
        /// <param name="request">
        /// PushNotificationRequest contains the person CommonName, The user message (or template name) to be sent as well as a PushNotificationType like Photo. 
        /// The client must supply a specific type so the client app can handle specific notification types like showing a photo
        /// </param>
        [Route, HttpPost]
        public async Task<IHttpActionResult> PushMessages([FromBody] PushNotificationRequest request)
        {
            try
            {
                // The repository is created once here and captured by the callback, so the event
                // is published with the same user and instance context as the send.
                var repo = await Repository;

                // SendMessage returns a pair: Item1 reports success and Item2 holds the
                // ErrorResponse to return on failure.
                var result = await MessageService.SendMessage(repo, request, async (outcome, person, messageTemplate) => await PublishPushNotificationEvent(repo, request, outcome, person, messageTemplate));

                if (result.Item1)
                {
                    return Ok();
                }

                // A failed send that comes without its own error object still yields 400, with a
                // generic Unspecified ErrorResponse.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, result.Item2 ?? new ErrorResponse { Error = "Unspecified", Message = "Unspecified error in SendMessage" });
                
            }
            catch (KeepException e)
            {
                // KeepException is caught before Exception so domain errors become 400; the cast
                // relies on an explicit conversion from the exception to ErrorResponse.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse)e);
            }
            catch (Exception e)
            {
                // Any other exception is reported as 500 through the same ErrorResponse
                // conversion.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, (ErrorResponse)e);
            }
        }

        private async Task PublishPushNotificationEvent(IRepository repo, PushNotificationRequest request,
                                                        PushNotificationOutcome success, Person person, MessageTemplate messageTemplate)
        {
            Log.Debug("Publishing Push Notification Event Called");
             // The outcome is tested through its explicit conversion to bool: true selects the
             // sent event and false the failed event.
             if ((bool) success)
             {
                 try
                 {
                     // Person and current user are always linked; the message template is linked
                     // only when the callback received one.
                     var links = new System.Collections.Generic.List<ObjectLink> { person.AsObjectLink("Person"), repo.CurrentUser.AsObjectLink("User") };

                     if (messageTemplate != null)
                     {
                        links.Add(messageTemplate.AsObjectLink("MessageTemplate"));
                     }
                     // Events go to the current instance id rather than a folder from the route,
                     // and the payload is an anonymous object serialised with ToBsonDocument.
                     await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, repo.CurrentInstance.Id.ToString(), WebApiAppKey,
                                                                             new Moniker {Namespace = "KeepApiEvents", Nickname = "PushNotificationSent"}, DateTime.UtcNow,
                                                                             ClientDeviceId,
                                                                             new {FromUserName = repo.CurrentUser.CommonName,
                                                                                  ToUserName = person.CommonName,
                                                                                  NotificationType = request.PushNotificationType.ToString()}
                                                                             .ToBsonDocument(), true, false,
                             links.ToArray());
                 }
                 catch (Exception ex)
                 {
                     Log.Error(ex, "Failed to publish audit event from PushNotification. {message}", ex.Message);
                 }
             }
            else {
                try
                {
                    // The failure event adds the outcome's error text and the exception message,
                    // falling back to "No Exception Provided" when there is no exception. It links
                    // only the person and the user.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, repo.CurrentInstance.Id.ToString(), WebApiAppKey,
                                                                            new Moniker {Namespace = "KeepApiEvents", Nickname = "PushNotificationFailed"}, DateTime.UtcNow, ClientDeviceId,
                                                                            new
                                                                            {
                                                                                FromUserName = repo.CurrentUser.CommonName,
                                                                                ToUserName = person.CommonName,
                                                                                ErrorMessage = success.ErrorMessaage,
                                                                                Exception = success.Exception?.Message ?? "No Exception Provided",
                                                                                NotificationType = request.PushNotificationType.ToString()
                                                                            }
                                                                            .ToBsonDocument(), true, false,
                        person.AsObjectLink("Person"), repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from PushNotification. {message}", ex.Message);
                }
            }
            Log.Debug("Finsihed Publishing Push Notifcation Event");
        }
    }
}
