/*
 * Feeds queued event messages to the AWS destinations configured for the folders of the publishing
 * instance. Producers call AddToQueue, and Run drains the shared static queue. For each item, Run
 * looks up the instance and its enabled destinations, then posts a payload to the processor that
 * GetProcessorFor caches per destination Id. Each processor holds a client and a 10-second timer
 * built by Initialize. The Kinesis processor buffers records under an async lock and sends them in
 * PutRecords batches, either when a batch is full on Post or when the timer fires, keeping
 * rejected entries for the next send.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections;
using Serilog;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver.Linq;
using AutoMapper;
using Nito.AsyncEx;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using System.Text;
using System.IO;
using Amazon.SimpleNotificationService;
using Amazon.SQS;
using Lanmerel.Keep.AwsClient;
using JsonConfig;

namespace Lanmerel.Keep.WebApi
{
    public class PollForEventDestinationProcessing
    {
        public static IMapper Mapper { get; set; }
        static ConcurrentDictionary<ObjectId, CustomAwsEventDestination> CustomEventDestinations = new ConcurrentDictionary<ObjectId, CustomAwsEventDestination>();
        /// <summary>
        /// No capacity is given, so the collection is unbounded and adds never wait for space; it
        /// is shared by every producer and by Run.
        /// </summary>
        private static BlockingCollection<EventMessageData> Queue { get; } = new BlockingCollection<EventMessageData>();

        public static bool AddToQueue(EventMessageData item)
        {
            try
            {
                // Returns false instead of throwing when the queue no longer accepts items, for
                // example after CompleteAdding, so a caller can tell a dropped event from a queued
                // one.
                return Queue.TryAdd(item, 1000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task Run(CancellationToken token)
        {
            Log.Information("{module}:Starting PollForEventDestination Processing Loop", nameof(PollForEventDestinationProcessing));
            var repo = SystemRepo.Repository;

            // GetConsumingEnumerable blocks until an item arrives. It ends only once adding is
            // completed and the queue is empty, or throws OperationCanceledException when the
            // token is cancelled.
            while (!token.IsCancellationRequested && !Queue.IsAddingCompleted)
            {
                foreach (var item in Queue.GetConsumingEnumerable(token))
                {
                    // The catch covers one item, so a failure skips that item's remaining
                    // destinations while the loop goes on to the next item.
                    try
                    {
                        Log.Debug("{module} processing {event} ({key})", nameof(PollForEventDestinationProcessing), item.MessageLong, item.Key);

                        // SingleOrDefault throws when more than one link has this relation; the
                        // catch below logs that and the item is skipped.
                        var instanceLink = item.ObjectLinks.SingleOrDefault(r => r.Relation == "PublishingInstance");

                        if (instanceLink == null)
                        {
                            Log.Error("{module} could not find an Instance to process for event {event}", nameof(PollForEventDestinationProcessing), item.MessageLong);
                            continue;
                        }

                        // SingleAsync throws if no Instance has that Id, which also lands in the
                        // catch.
                        var instance = await Repository.QueryFor<Instance>().SingleAsync(x => x.Id == instanceLink.LinkedObjectKey.AsObjectId());

                        // Matches enabled destinations placed on the instance itself or on any of
                        // its ancestor folders, so a destination on a parent folder receives
                        // events from every instance beneath it.
                        var destinations = await Repository.QueryFor<CustomAwsEventDestination>().Where(x => (x.Enabled) && ((x.InFolderId.Value == instance.Id) || instance.ParentFolderIds.Contains(x.InFolderId.Value))).ToListAsync();

                        Log.Debug("{module} found {count} destinations for {event} ({key})", nameof(PollForEventDestinationProcessing), destinations.Count, item.MessageLong, item.Key);

                        foreach (var destination in destinations)
                        {
                            IEnumerable<KeepObject> relatedObjectsList;

                            if (destination.IncludeLinkedObjects)
                            {
                                // Links whose relation starts with Publishing, such as the
                                // PublishingInstance one, describe the publisher and are left out;
                                // the remaining keys are loaded as KeepObjects.
                                relatedObjectsList = await repo.GetRelatedObjectFromList<KeepObject>(item.ObjectLinks.Where(x => !x.Relation.StartsWith("Publishing")).Select(x => new ObjectLink { LinkedObjectId = x.LinkedObjectKey.AsObjectId() }).ToArray());
                            }
                            else
                            {
                                relatedObjectsList = Enumerable.Empty<KeepObject>();
                            }

                            // Post may send a whole batch before returning, so destinations are
                            // served one after another in the order the query returned them.
                            await CustomEventDestinationProcessor.GetProcessorFor(destination).Post(new EventMessagePayload { eventMessage = item,
                                relatedObjects = Mapper.Map<IEnumerable<BaseInfo>>(relatedObjectsList)
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "{module} Unexpeced error in Run method", nameof(PollForEventDestinationProcessing));
                    }
                }
            }

            Log.Information("{module} has terminated gracefully", nameof(PollForEventDestinationProcessing));
        }
    }


    abstract class CustomEventDestinationProcessor : IDisposable
    {
        /// <summary>
        /// A plain Dictionary keyed by destination Id. Entries are only ever added, so a processor
        /// and its timer stay alive after its destination is disabled.
        /// </summary>
        static Dictionary<ObjectId, CustomEventDestinationProcessor> KnownProcessors { get; } = new Dictionary<ObjectId, CustomEventDestinationProcessor>();

        public static CustomEventDestinationProcessor GetProcessorFor(CustomAwsEventDestination destination)
        {
            CustomEventDestinationProcessor value;

            if (!KnownProcessors.TryGetValue(destination.Id, out value))
            {
                Log.Debug("{module} creating processor for {destination}", nameof(PollForEventDestinationProcessing), destination.CommonName);
                // The destination's runtime type picks the processor class, and Destination is set
                // before Initialize, which reads it.
                value = destination switch
                {
                    AwsKinesisEventDestination => new AwsKinesisDestinationProcessor()
                    {
                        Destination = destination
                    },
                    AwsSqsEventDestination => new AwsSqsDestinationProcessor()
                    {
                        Destination = destination
                    },
                    AwsSnsEventDestination => new AwsSnsDestinationProcessor()
                    {
                        Destination = destination
                    },
                    _ => null
                };
                value.Initialize();
                // The processor is cached only after Initialize succeeds, so a failure there
                // leaves no entry and the next call tries again.
                KnownProcessors.Add(destination.Id, value);
            }
            else
            {
                Log.Debug("{module} found processor for {destination}", nameof(PollForEventDestinationProcessing), destination.CommonName);
            }


            // Destination settings are compared through their JSON form. Any change re-runs
            // Initialize, which builds a new client and timer; the buffer and the records not yet
            // sent are kept.
            if (value.Destination.ToJson() != destination.ToJson())
            {
                value.Destination = destination;
                value.Initialize();
            }

            return value;
        }

        /// <summary>
        /// Serializes buffer access between Post calls from the Run loop and Submit calls from the
        /// timer thread.
        /// </summary>
        protected readonly AsyncLock _mutex = new AsyncLock();
        protected CustomAwsEventDestination Destination { get; set; }
        protected Amazon.Runtime.AmazonServiceClient DestinationClient { get; set; }

        System.Threading.Timer Timer { get; set; }

        public abstract Task Post(EventMessagePayload item);
        public abstract Task Submit(bool byTimer = true);

        public virtual void Initialize()
        {
            AwsClientWrapper awsClient;
            // An assumed role takes precedence over the profile, and the destination Id serves as
            // the role session name.
            if (!String.IsNullOrEmpty(Destination.AssumedRoleArn))
            {
                awsClient = new AwsClientWrapper(roleArn: Destination.AssumedRoleArn, roleSessionName: Destination.Id.ToString());
            }
            else
            {
                // The profile named by the setting AwsProfile (shared credentials file); none means the instance role.
                awsClient = new AwsClientWrapper((string)Config.Global.AwsProfile);
            }

            var creds = awsClient.GetCredentials();

            // The client type follows the destination type, and subclasses cast DestinationClient
            // back to it.
            DestinationClient = Destination switch
            {
                AwsKinesisEventDestination => new AmazonKinesisClient(creds),
                AwsSqsEventDestination => new Amazon.SQS.AmazonSQSClient(creds),
                AwsSnsEventDestination => new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient(creds),
                _ => null
            };

            // Disposing the old timer before replacing it keeps a re-initialized processor from
            // running two timers.
            if (Timer != null)
                Timer.Dispose();

            // The timer fires first after 10 seconds and then every 10 seconds, calling Submit
            // with byTimer true. The callback runs on a thread-pool thread and does not wait for a
            // previous Submit, which is why the buffer needs the lock.
            Timer = new System.Threading.Timer(async _ =>
            {
                await Submit();
            }, null, 10 * 1000, 10 * 1000);
        }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless.
            if (disposed)
                return;

            if (disposing)
            {
                Timer.Dispose();
            }

            disposed = true;
        }
    }

    class AwsKinesisDestinationProcessor : CustomEventDestinationProcessor
    {
        /// <summary>
        /// Holds the entries not yet sent; Submit replaces this object after each send.
        /// </summary>
        PutRecordsRequest Buffer = new PutRecordsRequest();

        public override void Initialize()
        {
            base.Initialize();

            // This is set after base.Initialize, so a changed stream name also applies to records
            // already buffered.
            Buffer.StreamName = ((AwsKinesisEventDestination)Destination).StreamName;
        }

        public override async Task Post(EventMessagePayload item)
        {
            // The size is checked before adding, so a batch holds at most MaxBatchSize records:
            // with a size of 3, the fourth Post first sends the three buffered ones. A size of
            // zero or less sends whatever is buffered on every Post, leaving each new record for
            // the next Post or the timer.
            if (Buffer.Records.Count >= Destination.MaxBatchSize || Destination.MaxBatchSize <= 0)
            {
                await Submit(false);
            }
            PutRecordsRequestEntry value = new PutRecordsRequestEntry();
            // The key is the record's position in the current batch, so its records get keys 0, 1,
            // 2 and so on and spread over shards by position rather than by content.
            value.PartitionKey = Buffer.Records.Count().ToString();
            value.Data = new MemoryStream(Encoding.UTF8.GetBytes(item.ToJson()));
            // Added under the lock, so the record waits while the timer's Submit sends the buffer.
            using (await _mutex.LockAsync())
                Buffer.Records.Add(value);
        }

        public override async Task Submit(bool byTimer = true)
        {
            // Tags the log lines of one send, including its failure line.
            var batchId = Guid.NewGuid();
            using (await _mutex.LockAsync())
            {
                // An empty buffer, frequent on timer ticks, returns without calling Kinesis.
                if (Buffer.Records.Count == 0)
                    return;

                try
                {
                    Log.Information("{module} Posting {count} messages to Kinesis Stream {streamName} byTimer:{byTimer} batchId {batchId}", nameof(PollForEventDestinationProcessing), Buffer.Records.Count, ((AwsKinesisEventDestination)Destination).StreamName, byTimer, batchId.ToString());

                    var client = (AmazonKinesisClient)DestinationClient;

                    PutRecordsResponse successfulRecords = await client.PutRecordsAsync(Buffer);

                    // Kinesis PutRecords can succeed as a call yet reject individual entries
                    // (throttled or an internal failure); FailedRecordCount counts them. Only the
                    // rejected entries are kept in the buffer, and the next Submit sends them again.
                    while (successfulRecords.FailedRecordCount > 0)
                    {
                        List<PutRecordsRequestEntry> failedPutRecords = new List<PutRecordsRequestEntry>();

                        // Result entries line up with request entries by index, so entry j of the
                        // response reports on Buffer.Records[j], and a non-null ErrorCode marks a
                        // rejected one. For example, if entries 1 and 3 of 5 records are rejected,
                        // the buffer keeps just those two, in the same order.
                        IList<PutRecordsResultEntry> list = successfulRecords.Records;
                        for (int j = 0; j < list.Count; j++)
                        {
                            PutRecordsRequestEntry item = Buffer.Records[j];
                            PutRecordsResultEntry value = list[j];
                            if (value.ErrorCode != null)
                            {
                                failedPutRecords.Add(item);
                            }
                        }

                        // If no entry carries an ErrorCode despite the count, the loop breaks and
                        // the buffer is cleared below, as after a full success.
                        if (!failedPutRecords.Any())
                        {
                            break;
                        }

                        Log.Information("{module} Failed Posting {count} messages to Kinesis Stream {streamName} batchId {batchId}", nameof(PollForEventDestinationProcessing), failedPutRecords.Count, ((AwsKinesisEventDestination)Destination).StreamName, batchId.ToString());

                        // The buffer keeps only the failed records, which the next Submit (the
                        // timer's within 10 seconds, or a Post's) sends, as after an exception, so
                        // the lock is released meanwhile instead of resending them at once without end.
                        Buffer = new PutRecordsRequest
                        {
                            StreamName = ((AwsKinesisEventDestination)Destination).StreamName
                        };

                        Buffer.Records.AddRange(failedPutRecords);

                        return;
                    }

                    // Reached after a full success; a fresh request drops the sent records.
                    Buffer = new PutRecordsRequest
                    {
                        StreamName = ((AwsKinesisEventDestination)Destination).StreamName
                    };

                }
                catch (Exception ex)
                {
                    // The buffer is left as it was, so every record is sent again on the next
                    // Submit.
                    Log.Error(ex, "{module} Failed in submitting to custom event Destination {destination} {commonName}", nameof(PollForEventDestinationProcessing), Destination.Id, Destination.CommonName);
                }
            }

        }
    }
}
