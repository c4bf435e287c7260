/*
 * Routes alarm events to AWS Kinesis streams, SQS queues or SNS topics, each event paired with the
 * alarm action it targets. Producers call AddToQueue, and a single long-running Run loop drains
 * the shared blocking queue, asking GetProcessorFor for the cached processor of each action and
 * awaiting its Post. Kinesis and SQS processors hold a request buffer guarded by an async lock;
 * Post adds to it and Submit sends it, either when the batch is full or from a ten-second timer.
 * SNS publishes each event at once, so its Submit does nothing.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Kinesis.Model;
using Amazon.SimpleNotificationService.Model;
using Amazon.SQS.Model;
using MongoDB.Bson;
using Lanmerel.Keep.AwsClient;
using JsonConfig;
using Nito.AsyncEx;
using System.Collections.Generic;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// Holds the static queue of pending events and the consumer loop that hands each one to its
    /// processor.
    /// </summary>
    public class PollForAwsAlarmActionProcessing
    {
        /// <summary>
        /// Pairs an event with the action it is sent to, so the consumer can pick a processor per
        /// item.
        /// </summary>
        class EventActionBundle
        {
            public EventMessageData EventMessageData { get; set; }
            public AwsAlarmAction AwsAlarmAction { get; set; }
        }

        private static ConcurrentDictionary<ObjectId, CustomAwsEventDestination> CustomEventDestinations
                            = new ConcurrentDictionary<ObjectId, CustomAwsEventDestination>();

        /// <summary>
        /// Unbounded queue shared by every caller of AddToQueue and the Run loop; it lives for the
        /// whole process.
        /// </summary>
        private static BlockingCollection<EventActionBundle> Queue { get; } = new BlockingCollection<EventActionBundle>();

        /// <summary>
        /// Returns false if the item cannot be added within 1000 ms or if TryAdd throws, for
        /// example after adding to the queue has been completed; callers learn of a failure only
        /// through this result.
        /// </summary>
        public static bool AddToQueue(EventMessageData item, AwsAlarmAction action)
        {
            try
            {
                return Queue.TryAdd(new EventActionBundle { EventMessageData = item, AwsAlarmAction = action }, 1000);
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Meant to run once as the only consumer; it returns only when the token is cancelled or
        /// adding is completed and the queue is empty.
        /// </summary>
        public static async Task Run(CancellationToken token)
        {
            Log.Information("{module}:Starting PollForEventDestination Processing Loop", nameof(PollForAwsAlarmActionProcessing));
            while ((!token.IsCancellationRequested) && (!Queue.IsAddingCompleted))
            {
                // Blocks until an item arrives, and ends when the queue is marked complete and
                // drained; a cancelled token ends the wait with an OperationCanceledException.
                foreach (var bundle in Queue.GetConsumingEnumerable(token))
                {
                    var item = bundle.EventMessageData;
                    var action = bundle.AwsAlarmAction;
                    try
                    {
                        Log.Debug("{module} processing {event} ({key})", nameof(PollForAwsAlarmActionProcessing), item.MessageLong, item.Key);
                        var processor = CustomAlarmActionProcessor.GetProcessorFor(action);
                        // Awaited, so items are handled one after another in queue order; for
                        // Kinesis and SQS this usually only buffers the event, while SNS makes the
                        // network call here.
                        await processor.Post(item);
                    }
                    catch (Exception e)
                    {
                        // Errors are logged per item, so one failing event or destination does not
                        // stop the loop.
                        Log.Error(e, "{module} Unexpeced error in Run method",nameof(PollForAwsAlarmActionProcessing));
                    }
                }
            }

            Log.Information("{module} has terminated gracefully", nameof(PollForAwsAlarmActionProcessing));
        }
    }

    /// <summary>
    /// Base of the per-destination senders: owns the AWS client, the timer that flushes the batch
    /// every ten seconds and the async lock around the buffer.
    /// </summary>
    abstract class CustomAlarmActionProcessor : IDisposable
    {
        /// <summary>
        /// Cache keyed by the action's Id, so events for the same action reuse one processor, its
        /// buffer and its timer.
        /// </summary>
        private static Dictionary<ObjectId, CustomAlarmActionProcessor> KnownProcessors { get; } = new Dictionary<ObjectId, CustomAlarmActionProcessor>();

        public static CustomAlarmActionProcessor GetProcessorFor(AwsAlarmAction destination)
        {
            CustomAlarmActionProcessor processor;
            if (!KnownProcessors.TryGetValue(destination.Id, out processor))
            {
                Serilog.Log.Debug("{module} creating processor for {destination}", nameof(PollForAwsAlarmActionProcessing), destination.CommonName);
                // The processor type follows the runtime type of the action: Kinesis, SQS or SNS.
                if (destination is AwsKinesisAlarmAction)
                {
                    processor = new AwsKinesisAlarmActionProcessor { Destination = destination };
                }
                else if (destination is AwsSqsAlarmAction)
                {
                    processor = new AwsSqsAlarmActionProcessor { Destination = destination };
                }
                else if (destination is AwsSnsAlarmAction)
                {
                    processor = new AwsSnsAlarmActionProcessor { Destination = destination };
                }
                else
                {
                    processor = null;
                }
                // Initialize runs before the processor is cached, so a cached processor always has
                // its client and timer.
                processor.Initialize();
                KnownProcessors.Add(destination.Id, processor);
            }
            else
            {
                Serilog.Log.Debug("{module} found processor for {destination}",nameof(PollForAwsAlarmActionProcessing), destination.CommonName);
            }

            // A cached processor is rebuilt when the stored destination's serialized form differs
            // from the one passed in, so configuration changes such as a new role or stream
            // replace the client and timer.
            if(processor.Destination.ToJson() != destination.ToJson())
            {
                processor.Destination = destination;
                // The buffer and the records not yet sent are kept.
                processor.Initialize();
            }

            return processor;
        }

        /// <summary>
        /// The action this processor sends to; GetProcessorFor replaces it when the action's
        /// configuration changes.
        /// </summary>
        protected AwsAlarmAction Destination { get; set; }
        /// <summary>
        /// Created by Initialize and cast to the concrete client type by each subclass before use.
        /// </summary>
        protected Amazon.Runtime.AmazonServiceClient DestinationClient { get; set; }
        /// <summary>
        /// Serialises Post's append and Submit's send, which can run at the same time from the Run
        /// loop and the timer's thread-pool callback.
        /// </summary>
        protected readonly AsyncLock _mutex = new AsyncLock();
        public virtual void Initialize()
        {
            AwsClientWrapper clientWrapper;
            // With an assumed-role ARN the client uses that role's credentials, with the
            // destination Id passed alongside; otherwise the wrapper's default credentials are
            // used: the profile named by the setting AwsProfile (shared credentials file), or the instance role.
            if (!string.IsNullOrEmpty(Destination.AssumedRoleArn))
            {
                clientWrapper = new AwsClientWrapper(Destination.AssumedRoleArn, Destination.Id.ToString());
            }
            else
            {
                clientWrapper = new AwsClientWrapper((string)Config.Global.AwsProfile);
            }
            // The credentials come from whichever wrapper was built above and are shared by
            // whichever client type is created next.
            var creds = clientWrapper.GetCredentials();
            
            if (Destination is AwsKinesisAlarmAction)
            {
                DestinationClient = new Amazon.Kinesis.AmazonKinesisClient(creds);
            }
            else if (Destination is AwsSqsAlarmAction)
            {
                DestinationClient = new Amazon.SQS.AmazonSQSClient(creds);
            }
            else if (Destination is AwsSnsAlarmAction)
            {
                DestinationClient = new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient(creds);
            }
            else
            {
                DestinationClient = null;
            }
            // Disposing the previous timer first keeps a re-initialised processor to a single
            // timer.
            if (Timer != null)
            {
                Timer.Dispose();
            }

            // First fires after 10 seconds, then every 10 seconds, calling Submit with byTimer
            // left true.
            Timer = new System.Threading.Timer( OnTimer, null, 10000, 10000);
        }

        private Timer Timer { get; set; }

        public abstract Task Post(EventMessageData item);
        public abstract Task Submit(bool byTimer=true);

        // Flag: Has Dispose already been called?
        bool disposed = false;

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Free any other managed objects here.
                Timer.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// Runs on a timer thread; the flush it starts does not block the next tick.
        /// </summary>
        private async void OnTimer(object state)
        {
            await Submit();
        }

    }

    class AwsKinesisAlarmActionProcessor : CustomAlarmActionProcessor
    {
        /// <summary>
        /// Collects entries between sends; Submit swaps it for a new request once the batch is
        /// accepted or only failed entries remain.
        /// </summary>
        private PutRecordsRequest Buffer = new PutRecordsRequest();

        public override void Initialize()
        {
            base.Initialize();
            // Sets the stream name on the existing buffer, so records already buffered go to the
            // new stream on the next send.
            Buffer.StreamName = ((AwsKinesisAlarmAction)Destination).StreamName;
        }

        public override async Task Post(EventMessageData item)
        {
            // With MaxBatchSize 3 and three records buffered, the fourth Post first sends those
            // three and then buffers itself alone; with MaxBatchSize 0 or below every Post first
            // flushes whatever is buffered, so its own item waits for the next Post or the timer.
            if (Buffer.Records.Count >= Destination.MaxBatchSize || Destination.MaxBatchSize <= 0)
            {
                await Submit(false);
            }
            using (await _mutex.LockAsync())
            {
                var data = new PutRecordsRequestEntry();
                // The key is the record's position in the buffer when added, "0", "1", "2" and so
                // on, which spreads a batch across shards; a resent record keeps its first key.
                data.PartitionKey = Buffer.Records.Count().ToString();
                // The event is sent as its JSON text encoded in UTF-8.
                data.Data = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(item.ToJson()));
                Buffer.Records.Add(data);
            }
        }

        public override async Task Submit(bool byTimer=true)
        {
            Log.Debug("{module} Entering Submit for Kinesis Destination {destination}. ByTimer:{byTimer}",nameof(PollForAwsAlarmActionProcessing), Destination.CommonName,byTimer);
            using (await _mutex.LockAsync())
            {
                // Timer ticks on an idle processor return here without calling Kinesis.
                if (Buffer.Records.Count == 0)
                {
                    return;
                }
                try
                {
                    Log.Debug("{module} Posting {count} messages to Kinesis Stream {streamName}",nameof(PollForAwsAlarmActionProcessing), Buffer.Records.Count, ((AwsKinesisAlarmAction)Destination).StreamName);
                    // The send happens while holding the lock, so a concurrent Post waits until
                    // this batch is accepted, partly accepted or fails.
                    var wasFound = await ((Amazon.Kinesis.AmazonKinesisClient)DestinationClient).PutRecordsAsync(Buffer);
                    // Kinesis can accept a batch partially: entries with an ErrorCode are
                    // collected and kept in the buffer, and the next Submit sends them again.
                    while( wasFound.FailedRecordCount > 0)
                    {
                        var failedList = new List<PutRecordsRequestEntry>();
                        var postedIndex = wasFound.Records;
                        // Kinesis returns one result per request entry in the same order, so index
                        // i in the response refers to Buffer.Records[i].
                        for ( var i = 0; i < postedIndex.Count; i++)
                        {
                            var record = Buffer.Records[i];
                            if (postedIndex[i].ErrorCode != null)
                            {
                                failedList.Add(record);
                            }

                        }
                        if (!failedList.Any())
                        {
                            break;
                        }
                        Log.Debug("{module} Failed Posting {count} messages to Kinesis Stream {streamName}", nameof(PollForAwsAlarmActionProcessing), failedList.Count, ((AwsKinesisAlarmAction)Destination).StreamName);
                        Buffer = new PutRecordsRequest
                        {
                            StreamName = ((AwsKinesisAlarmAction)Destination).StreamName
                        };
                        Buffer.Records.AddRange(failedList);
                        // The next Submit (the timer's within 10 seconds, or a Post's) sends them,
                        // as after an exception, so the lock is released meanwhile.
                        return;
                    }
                    // Reached when every entry has been accepted, so a fresh empty buffer starts
                    // the next batch.
                    Buffer = new PutRecordsRequest
                    {
                        StreamName = ((AwsKinesisAlarmAction)Destination).StreamName
                    };
                }
                catch( Exception e)
                {
                    // On an exception the buffer is left as it was, so the same records are sent
                    // again by the next Submit.
                    Log.Error(e, "{module} Failed in submitting to custom event Destination {destination} {commonName}",nameof(PollForAwsAlarmActionProcessing), Destination.Id,Destination.CommonName);
                }
            }
            Log.Debug("{module} Finished Submit for Kinesis Destination {destination}",nameof(PollForAwsAlarmActionProcessing), Destination.CommonName);
        }
    }

    class AwsSqsAlarmActionProcessor : CustomAlarmActionProcessor
    {
        /// <summary>
        /// Entries waiting to be sent as one SendMessageBatch call to the queue URL set in
        /// Initialize.
        /// </summary>
        private SendMessageBatchRequest Buffer = new SendMessageBatchRequest();
        public override void Initialize()
        {
            base.Initialize();
            Buffer.QueueUrl= ((AwsSqsAlarmAction)Destination).QueueUri;
        }
        public override async Task Post(EventMessageData item)
        {
            // Same batching rule as the Kinesis processor: a full buffer, or a MaxBatchSize of
            // zero or less, is flushed before the new entry is added.
            if (Buffer.Entries.Count >= Destination.MaxBatchSize || Destination.MaxBatchSize <= 0)
            {
                await Submit(false);
            }

            using (await _mutex.LockAsync())
            {
                Buffer.Entries.Add(new SendMessageBatchRequestEntry
                {
                    DelaySeconds = 0,
                    Id = Buffer.Entries.Count.ToString(),
                    MessageBody = item.ToJson()
                });
            }

        }

        public override async Task Submit(bool byTimer=true)
        {
            Log.Debug("{module} Entering Submit for SQS Destination {destination}. ByTimer {byTimer}",nameof(PollForAwsAlarmActionProcessing), Destination.CommonName,byTimer);
            try
            {
                // The lock is taken inside the try, so an exception from the send is logged here
                // and the lock is still released by the using block.
                using (await _mutex.LockAsync())
                {
                    if (Buffer.Entries.Count == 0)
                    {
                        return;
                    }
                    var result = await ((Amazon.SQS.AmazonSQSClient)DestinationClient).SendMessageBatchAsync(Buffer);
                    // SQS reports per-entry failures without throwing; only the failed entries are
                    // rebuilt into a fresh request and resent, once. Entries SQS fails again are
                    // dropped with the buffer below.
                    if (result.Failed.Count() > 0)
                    {
                        var failedBuffer = Buffer;
                        Buffer = new SendMessageBatchRequest();
                        Buffer.QueueUrl = ((AwsSqsAlarmAction)Destination).QueueUri;
                        foreach (var item in result.Failed)
                        {
                            // The failed entry is matched to its original by Id to recover the
                            // message body for the resend.
                            var original = failedBuffer.Entries.FirstOrDefault(entry => entry.Id == item.Id);
                            Buffer.Entries.Add(new SendMessageBatchRequestEntry
                            {
                                DelaySeconds = 0,
                                Id = item.Id,
                                MessageBody = original != null ? original.MessageBody : item.Message
                            });
                        }
                        // The result of this second send is not inspected before the buffer is
                        // replaced below.
                        result = await ((Amazon.SQS.AmazonSQSClient)DestinationClient).SendMessageBatchAsync(Buffer);
                    }
                    // Inside the lock: if the send throws, these lines are skipped and the current
                    // buffer is kept for the next Submit.
                    Buffer = new SendMessageBatchRequest();
                    Buffer.QueueUrl = ((AwsSqsAlarmAction)Destination).QueueUri;
                }
            }
            catch( Exception e)
            {
                Log.Error(e, "{module} Unexpected error in Submit",nameof(AwsSqsAlarmActionProcessor));
            }
            Log.Debug("{module} Finished Submit for SQS Destination {destination}",nameof(PollForAwsAlarmActionProcessing), Destination.CommonName);
        }
    }

    /// <summary>
    /// Sends each event straight to an SNS topic with no buffering, so the base timer's calls to
    /// Submit do nothing.
    /// </summary>
    class AwsSnsAlarmActionProcessor : CustomAlarmActionProcessor
    {
       
        public override async Task Post(EventMessageData item)
        {
            try
            {
                // One publish per event, with the event's JSON as the message, to the topic ARN of
                // this action.
                var result = await ((Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient)DestinationClient).PublishAsync(new PublishRequest(((AwsSnsAlarmAction)Destination).TopicArn, item.ToJson()));
                // A reply other than 200 OK is logged as an error; the event is not retried.
                if(result.HttpStatusCode !=  System.Net.HttpStatusCode.OK)
                {
                    Log.Error("{module} HttpStatus Code:{httpStatusCode} Unable to post event {eventId} to Sns for destination {destinationId}", nameof(PollForAwsAlarmActionProcessing), result.HttpStatusCode, item.Key, Destination.Id.ToString());
                }
                else
                {
                    Log.Debug("{module} Posted event {eventId} {eventMessage} to SNS destination {destination}", nameof(PollForAwsAlarmActionProcessing), item.Key, item.MessageLong, Destination.CommonName);
                }
            }
            catch( Exception e)
            {
                // Exceptions are logged and swallowed, so the Run loop moves on to the next event.
                Log.Error(e, "{module} Unable to post event {eventId} to Sns for destination {destinationId}", nameof(PollForAwsAlarmActionProcessing), item.Key, Destination.Id.ToString());
            }

        }

        /// <summary>
        /// Nothing is buffered, so there is never anything to flush.
        /// </summary>
        public override Task Submit(bool byTimer = true)
        {
            return Task.CompletedTask;
        }
    }
}
