using Amazon.SQS;
using Amazon.SQS.Model;
using Lanmerel.Keep.DomainModel;
using MongoDB.Bson;
using Serilog;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// Collects events into one SQS batch request and sends it when the body size or entry count
    /// passes a limit, or when Submit is called by the timer.
    /// </summary>
    class AwsSqsDestinationProcessor : CustomEventDestinationProcessor
    {
        SendMessageBatchRequest Buffer = new SendMessageBatchRequest();
        public override void Initialize()
        {
            base.Initialize();
            Buffer.QueueUrl = ((AwsSqsEventDestination)Destination).QueueUri;
        }

        public override async Task Post(EventMessagePayload item)
        {
            // Checks the bytes already buffered together with the new item's, and flushes first if
            // adding it would take the batch past 1048576.
            var body = item.ToJson();
            if (Buffer.Entries
                .Sum(x => Encoding.UTF8.GetByteCount(x.MessageBody)) + Encoding.UTF8.GetByteCount(body) > 1048576)
            {
                await Submit(byTimer: false);
            }

            // Flushes before adding once the batch is full. A MaxBatchSize of zero or less flushes
            // before every add, which sends each message in a batch of its own.
            if (Buffer.Entries.Count >= Destination.MaxBatchSize || Destination.MaxBatchSize <= 0)
            {
                await Submit(byTimer: false);
            }

            // The Id is the entry's position in the buffer, which keeps it unique within the
            // batch. It is also the key for matching entries in the Failed list. The entry is added
            // under the lock, so it waits while the timer's Submit sends the buffer.
            using (await _mutex.LockAsync())
                Buffer.Entries.Add(new SendMessageBatchRequestEntry()
                {
                    DelaySeconds = 0, Id = Buffer.Entries.Count.ToString(), MessageBody = body
                });
        }

        public override async Task Submit(bool byTimer = true)
        {
            Guid batchId = Guid.NewGuid();
            using (var l = await _mutex.LockAsync())
            {
                try
                {
                    // An empty buffer returns without a call. The finally-free return also skips
                    // the buffer reset below, which is harmless because the buffer is already
                    // empty.
                    if (Buffer.Entries.Count == 0)
                    {
                        return;
                    }

                    Log.Information(
                        "{module} Posting {count} messages to SQS Queue {destination} byTimer:{byTimer} batchId {batchId}",
                        "PollForEventDestinationProcessing",
                        Buffer.Entries.Count, Destination.CommonName, byTimer, batchId.ToString());

                    var r = await ((AmazonSQSClient) DestinationClient).SendMessageBatchAsync(Buffer);
                    // Only the failed entries are sent again, once, each with its original Id.
                    // Entries SQS fails again are dropped with the batch below, as on an exception.
                    if (r.Failed.Count() > 0)
                    {
                        var sent = Buffer;
                        Buffer = new SendMessageBatchRequest();
                        Buffer.QueueUrl = ((AwsSqsEventDestination) Destination).QueueUri;
                        foreach (var i in r.Failed)
                        {
                            Buffer.Entries.Add(new SendMessageBatchRequestEntry()
                            {
                                DelaySeconds = 0, Id = i.Id, MessageBody = sent.Entries.Single(x => x.Id == i.Id).MessageBody
                            });
                        }

                        Log.Information(
                            "{module} Retry posting {count} messages to SQS Queue {destination} batchId {batchId}",
                            "PollForEventDestinationProcessing",
                            Buffer.Entries.Count, Destination.CommonName, batchId.ToString());
                        r = await ((AmazonSQSClient) DestinationClient).SendMessageBatchAsync(Buffer);
                    }

                    // A new request replaces the one just sent so the next batch starts empty. This
                    // runs before the lock is released.
                    Buffer = new SendMessageBatchRequest()
                    {
                        QueueUrl = ((AwsSqsEventDestination) Destination).QueueUri
                    };
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{module} Unexpected error in Submit", nameof(AwsSqsDestinationProcessor));
                    // On an exception the whole buffer is dropped, including entries that were never
                    // sent, so the next Post starts a clean batch. This runs under the lock, so a
                    // Post waiting to add its entry adds it to the new buffer.
                    Buffer = new SendMessageBatchRequest()
                    {
                        QueueUrl = ((AwsSqsEventDestination) Destination).QueueUri
                    };
                }
            }
        }
    }
}
