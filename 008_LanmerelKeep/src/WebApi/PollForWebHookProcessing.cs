/*
 * Runs a background consumer that delivers queued events to web hooks one at a time. Producers
 * call AddToQueue to place a hook and event pair on a static blocking queue, and Run takes items
 * off it in order. For each item Run checks that the hook is enabled and that the event is within
 * the hook's grace period, then posts a JSON payload to the hook's URL. Refusals, post errors and,
 * when the hook asks for it, the hook's response are written back to the event as an alarm
 * acknowledgement. An HTTP failure also disables the hook, saves it and publishes an
 * object-modification event describing the change. The static Mapper must be set before Run
 * handles its first item.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Controllers;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using Flurl.Http.Configuration;
using MongoDB.Bson;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TinyIoC;

namespace Lanmerel.Keep.WebApi
{
    public class PollForWebHookProcessing
    {
        /// <summary>
        /// App key passed to PublishEventAsync when the change to a disabled hook is announced.
        /// </summary>
        private const string WebApiAppKey = "KeepApi";
        /// <summary>
        /// Moniker that identifies the object-modification event published when a hook is disabled.
        /// </summary>
        private static readonly Moniker ObjectModMoniker =
            new Moniker() { Namespace = "KeepApiEvents", Nickname = "ObjectMod" };
        
        /// <summary>
        /// The only link between producers and the consumer. It is created without a capacity, so
        /// adding does not wait for room, and items come out in the order they were added.
        /// </summary>
        static BlockingCollection<WebHookProcessingRequest> Queue { get; } = new BlockingCollection<WebHookProcessingRequest>();

        public class WebHookProcessingRequest
        {
            public WebHook WebHook { get; set; }
            public EventMessage EventMessage { get; set; }
        }

        public static IMapper Mapper { get; set; }

        /// <summary>
        /// Reports failure through the return value rather than an exception: false if the item was
        /// not added within 1000 ms or if TryAdd threw, for example on a disposed queue.
        /// </summary>
        public static bool AddToQueue(WebHookProcessingRequest item)
        {
            try
            {
                return Queue.TryAdd(item, 1000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task Run(CancellationToken token)
        {
            int counter = 0;
            // The outer loop starts a new consuming pass whenever the enumeration ends without
            // cancellation; counter numbers those passes in the log.
            while (!token.IsCancellationRequested)
            {
                Log.Information("{module}:Starting WebHook Processing Loop {counter}", nameof(PollForWebHookProcessing), ++counter);

                // Blocks until an item is available and removes it from the queue. Items are
                // handled one after another, so a slow hook delays every later one. If the token
                // is cancelled while waiting, the enumeration throws OperationCanceledException,
                // which is outside the per-item try and leaves Run.
                foreach (var data in Queue.GetConsumingEnumerable(token))
                {
                    try
                    {
                        WebHook hook = data.WebHook;
                        EventMessage message = data.EventMessage;
                        var user = message.ObjectLinks.SingleOrDefault(x => x.Relation == "User");
                        var repo = SystemRepo.Repository;
                        if (data.WebHook.IsEnabled)
                        {
                            // A null GracePeriod becomes TimeSpan.MaxValue, so any age passes.
                            // With a grace period of 5 minutes, an event that occurred 7 minutes
                            // ago is denied; because the test is strict, an age of exactly 5
                            // minutes is denied as well.
                            if ((DateTime.UtcNow - data.EventMessage.OccurredOn) <
                                (data.WebHook.GracePeriod ?? TimeSpan.MaxValue))
                            {

                                try
                                {
                                    IEnumerable<KeepObject> relatedObjects;
                                    // Loads the linked objects except those whose relation starts
                                    // with "Publishing". Otherwise related is mapped from an empty
                                    // sequence, so the payload still carries an empty list.
                                    if (hook.IncludeLinkedObjects)
                                        relatedObjects = await repo.GetRelatedObjectFromList<KeepObject>(
                                                message.ObjectLinks.Where(x => !x.Relation.StartsWith("Publishing")).ToArray());
                                    else
                                        relatedObjects = Enumerable.Empty<KeepObject>();

                                    var payload =
                                        new
                                        {
                                            links = Mapper.Map<EventMessageData>(message),
                                            related = Mapper.Map<IEnumerable<BaseInfo>>(relatedObjects)
                                        };

                                    //post json to web hook here
                                    string text;
                                    // A new client is created for each post and disposed once the
                                    // response body has been read.
                                    using (var httpClient = new FlurlClient())
                                    {
                                    // TypeNameHandling.Objects writes a type name into every JSON
                                    // object of the payload.
                                    httpClient.Settings.JsonSerializer = new NewtonsoftJsonSerializer(
                                        new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects });

                                    // Flurl raises FlurlHttpException when the 60-second timeout
                                    // expires or the response status is not a success. That sends
                                    // control to the handler below, which disables the hook.
                                    text = await hook.Url.WithClient(httpClient).WithTimeout(60).PostJsonAsync(payload).ReceiveString();
                                    }

                                    // The response text is stored on the event only for hooks with
                                    // Logged set.
                                    if (hook.Logged)
                                        await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(),
                                            new AlarmAcknowlegement()
                                            {
                                                CloseEvent = false,
                                                Comment = $"Web Hook Response: {text}"
                                            });

                                }
                                catch (FlurlHttpException ex)
                                {
                                    Log.Error(ex,
                                        "{module} HttpException in webhook call posting event {@eventMessage} to web hook {url}",
                                        nameof(PollForWebHookProcessing), data.EventMessage,
                                        hook.Url);
                                    
                                    // The comment records how long the failed call took. The same
                                    // steps run for every FlurlHttpException, whether it came from
                                    // a timeout or from a status code.
                                    await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(),
                                        new AlarmAcknowlegement()
                                        {
                                            CloseEvent = false,
                                            Comment = $"Timeout in posting webhook. Time in call {ex.Call.Duration}. Webhook is now disabled"
                                        });

                                    // Set on the in-memory hook before it is saved, so the stored
                                    // copy and the published after-data both show it disabled.
                                    hook.IsEnabled = false;
                                    Log.Information("{module} Updating WebHook setting IsEnabled False",
                                        nameof(PollForWebHookProcessing));
                                    
                                    // The before and after copies returned here become BeforeData
                                    // and AfterData of the event below.
                                    var (oldHook, newHook) = await repo.ReplaceOneAsync(hook, true);

                                    //need to create object mod event for web hook being disabled
                                    var sendMessage = TinyIoCContainer.Current.Resolve<ISendMessage>();
                                    // A null result is only logged; publishing still goes ahead
                                    // with that value.
                                    if (sendMessage == null)
                                    {
                                        Log.Error("Unable to resolve ISendMessage instance from IoCContainer");
                                    }

                                    // Publishes a PUT object-modification event in the hook's
                                    // folder, keyed by the hook's Id. Its user link has an empty
                                    // ObjectId, and it links back to the hook.
                                    await EventMessageController.PublishEventAsync(Mapper,
                                        repo,
                                        sendMessage,
                                        hook.InFolderId.ToString(),
                                        WebApiAppKey,
                                        ObjectModMoniker,
                                        DateTime.UtcNow,
                                        string.Empty,
                                        new ObjectModEventData()
                                        {
                                            ClientDeviceId = string.Empty,
                                            CommonName = hook.CommonName,
                                            Action = "PUT",
                                            Key = hook.Id.ToString(),
                                            Href = "",
                                            Types = new string[] {oldHook.GetType().Name},
                                            User = new ObjectLinkItem()
                                            {
                                                CommonName = "Poll For Web Hook Processing Service",
                                                LinkedObjectKey = ObjectId.Empty.ToString(),
                                                Relation = "User"
                                            },
                                            BeforeData = Mapper.Map<WebHookInfo>(oldHook),
                                            AfterData = Mapper.Map<WebHookInfo>(newHook)
                                        }.ToBsonDocument(),
                                        true,
                                        false,
                                        new ObjectLink[] { hook.AsObjectLink("WebHook") }
                                    );

                                }
                                catch (Exception ex)
                                {
                                    // Any other failure, including one in the disabling steps
                                    // above, is logged and noted on the event with its type and
                                    // message. In this path the hook stays enabled.
                                    Log.Error(ex,
                                        "{module} Unexpected error posting event {@eventMessage} to web hook {url}",
                                        nameof(PollForWebHookProcessing), message,
                                        hook.Url);
                                    await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(),
                                        new AlarmAcknowlegement()
                                        {
                                            CloseEvent = false,
                                            Comment = $"Error in posting webhook. {ex.GetType().Name} {ex.Message}"
                                        });
                                }
                            }
                            else
                            {
                                Log.Information(
                                    "{module} request to process web hook {webhook}({webhookId}) denied. Outside of grace period {gracePeriod}",
                                    nameof(PollForWebHookProcessing), data.WebHook.CommonName, data.WebHook.Id,
                                    data.WebHook.GracePeriod);
                                // The denial is recorded on the event as well as logged, so the
                                // reason can be seen from the event.
                                await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(),
                                    new AlarmAcknowlegement()
                                    {
                                        CloseEvent = false,
                                        Comment =
                                              $"Request to process webhook denied. Outside of grace period {data.WebHook.GracePeriod}"
                                    });
                            }
                        }
                        else
                        {
                            Log.Information(
                                "{module} request to process webhook {webhook}({webhookId}) denied. WebHook is not enabled",
                                nameof(PollForWebHookProcessing), data.WebHook.CommonName, data.WebHook.Id);
                            // Disabled hooks are refused before any grace-period check or HTTP
                            // call.
                            await repo.AddAlarmAcknowledgementAsync(message.Id.ToString(), new AlarmAcknowlegement()
                            {
                                CloseEvent = false,
                                Comment = $"Request to process webhook denied. WebHook is not enabled"
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when an acknowledgement write or a handler itself fails. Nothing
                        // is recorded on the event, and the loop moves on to the next item.
                        Log.Error(ex, "{module} unexpected error in processing web hook {webhookID} for event {eventId}",
                            nameof(PollForWebHookProcessing), data.WebHook.Id, data.EventMessage.Id);
                    }

                }
                // Reached only when the consuming enumeration ends without throwing. The while
                // loop then starts again unless cancellation was requested.
                Log.Information("{module} has exited GetConsumingEnumerable.  IsCancellationRequested {isCancellationRequested}", nameof(PollForWebHookProcessing), token.IsCancellationRequested);
            }
            // Logged only when the while condition sees the token cancelled.
            Log.Information("{module} has terminated gracefully", nameof(PollForWebHookProcessing));
        }
    }
}
