using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Controllers;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// Polls the Events collection for events newer than the last one seen and pushes each to the
    /// EventsHub connections of its folder and parent folders.
    /// </summary>
    public class PollEventsForSignalR
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

        private readonly IMapper mapper;

        public PollEventsForSignalR(IMapper mapper)
        {
            this.mapper = mapper;
        }

        public async Task Run(CancellationToken token)
        {
            Log.Information("{module}:Starting event polling for SignalR", nameof(PollEventsForSignalR));

            var repository = SystemRepo.Repository;
            var lastSeen = await repository.GetMostRecentEventId(token);

            while (!token.IsCancellationRequested)
            {
                try
                {
                    foreach (var message in await repository.GetEventsSince(lastSeen, token))
                    {
                        lastSeen = message.Id;
                        LagLoggerService.ReportReceivedEvent(message.PublishedOn);
                        var itemInfo = mapper.Map<EventMessageData>(message); // the mapping carries the payload the hub's subscribers read
                        await EventMessageController.PushEvent(itemInfo, message);
                    }

                    // A failed read at start answers all ones (no event follows it): the start is read
                    // again until the database answers.
                    if (lastSeen == new ObjectId("ffffffffffffffffffffffff"))
                        lastSeen = await repository.GetMostRecentEventId(token);
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    Log.Error(e, "{module}:Unexpected error polling events", nameof(PollEventsForSignalR));
                }

                try
                {
                    await Task.Delay(PollInterval, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }

            Log.Information("{module}:Event polling for SignalR stopped", nameof(PollEventsForSignalR));
        }
    }
}
