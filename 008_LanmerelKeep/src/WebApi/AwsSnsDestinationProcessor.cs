/*
 * Publishes each event payload to an Amazon SNS topic as soon as it is posted, with no buffering.
 * Post casts the inherited client and destination to their SNS types, sends the payload's JSON to
 * the destination's topic ARN and logs the outcome. Because nothing is held back, Submit has
 * nothing to flush.
 */
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Lanmerel.Keep.DomainModel;
using MongoDB.Bson;
using Serilog;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi
{
    class AwsSnsDestinationProcessor : CustomEventDestinationProcessor
    {

        public override async Task Post(EventMessagePayload item)
        {
            try
            {
                var r = await ((AmazonSimpleNotificationServiceClient) DestinationClient).PublishAsync(
                    new PublishRequest(
                        ((AwsSnsEventDestination) Destination).TopicArn, item.ToJson()));

                // A status other than 200 OK is only logged as an error. Post still returns
                // normally, as it does after an exception, and the event is not sent again.
                if (r.HttpStatusCode != HttpStatusCode.OK)
                {
                    Log.Error(
                        "{module} HttpStatus Code:{httpStatusCode} Unable to post event {eventId} to Sns for destination {destinationId}",
                        "PollForEventDestinationProcessing",
                        r.HttpStatusCode, item.eventMessage.Key, Destination.Id.ToString());
                }
                else
                {
                    Log.Information(
                        "{module} Posted event {eventId} {eventMessage} to SNS destination {destination}",
                        "PollForEventDestinationProcessing", item.eventMessage.Key, item.eventMessage.MessageLong,
                        Destination.CommonName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{module} Unable to post event {eventId} to Sns for destination {destinationId}",
                    "PollForEventDestinationProcessing", item.eventMessage.Key, Destination.Id.ToString());
            }
        }

        /// <summary>
        /// Completes at once whatever byTimer is, because Post has already sent every event.
        /// </summary>
        public override Task Submit(bool byTimer = true)
        {
            return Task.CompletedTask;
        }
    }
}
