/*
 * Feeds this state machine from the web API and drains its command channel to the driver. Past
 * events are fetched page by page, sorted oldest first and written to the changes channel before
 * the live ChangesReceivedEvent subscription is attached. Live commands arrive through
 * CommandsReceivedEvent into a separate listener channel. ProcessCommands reads what
 * EnqueueCommand wrote and either parks it in a per-MAC database-preparation queue or sends it to
 * the driver, publishing an event for local commands or recording the driver tag for the later
 * ACK/NAK. Both subscriptions are attached under mutex and only while not disconnected.
 */
using Lanmerel.Keep.Dorvevia.Commands;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lanmerel.Keep.Dorvevia.Events;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        //The CommandsChannel is the collection we use to process commands
        private Channel<CommandEntry> CommandsChannel { get; set; }

        private bool IsUpdatingFirmware { get; set; }

        /// <summary>
        /// Live change handler, also reused for the backlog; it always returns a completed task and
        /// logs instead of throwing. An event is dropped after cancellation, or unless one of its
        /// object links carries ScopedInstance.Key; null Data or ObjectLinks make the check null,
        /// which also drops it.
        /// </summary>
        private Task AddToChangesQueue(object s, EventDataEventArgs e)
        {

            try
            {
                if (Token.IsCancellationRequested) return Task.CompletedTask;

                //Don't queue events that don't come from this instance.
                // Only use events that match this instance or the message could have come from a LiveEntryMode event coming from web api
                if (e.Data?.ObjectLinks?.Select(x => x.LinkedObjectKey).Contains(ScopedInstance.Key) != true) return Task.CompletedTask;

                // The channel is unbounded, so TryWrite fails only once its writer is completed,
                // and that result is ignored.
                ChangesCollection.Writer.TryWrite(e.Data);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "{instance}/{macAddress} Error in AddToChangesQueue", AssignedToClient?.CommonName, MacAddress);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// The channel and its reader task are created first, because the backlog loop below writes
        /// into this channel.
        /// </summary>
        private async Task ReadChangesQueueAsync()
        {
            ChangesCollection = Channel.CreateUnbounded<EventMessageData>(new UnboundedChannelOptions { SingleReader = true });
            PrivateTasks.Add(Task.Run(ReadChangesQueue));

            var page = 0;
            var backlog = new List<EventMessageData>();


            // The first key falls back to ApiApp.Key when there is no ObjectModifiedEvent, but the
            // filter below keeps only the event types that exist.
            var keys = new List<string>
            {
                MessagePump.ObjectModifiedEvent?.Key ?? MessagePump.ApiApp.Key
            };
            if (MessagePump.MassCardUpdateEvent != null)
                keys.Add(MessagePump.MassCardUpdateEvent.Key);
            if (MessagePump.BatchPersonAddCompleteEvent != null)
                keys.Add(MessagePump.BatchPersonAddCompleteEvent.Key);

            try
            {
                while (!Token.IsCancellationRequested && !IsDisconnected)
                {
                    // Requests pages of 1000 for the scoped instance, or for the assigned client
                    // when that is null, passing ControllerModel.LastUpdatedOn plus 1000 ms.
                    var eventMessages = await MessagePump.WebClient.GetEventsAsync(ScopedInstance ?? AssignedToClient,
                        page, 1000, true, true, false, false, ControllerModel.LastUpdatedOn?.AddMilliseconds(1000), null, null, null, 0, keys.ToArray());

                    if (!eventMessages.Any()) break;

                    // Counted before filtering so the short-page test checks the server's page
                    // size: 1000 returned with 400 kept still asks for the next page.
                    var pageCount = eventMessages.Count();

                    eventMessages =
                        eventMessages.Where(e =>
                            (MessagePump.ObjectModifiedEvent != null && e.EventTypeKey == MessagePump.ObjectModifiedEvent.Key) ||
                            (MessagePump.MassCardUpdateEvent != null && e.EventTypeKey == MessagePump.MassCardUpdateEvent.Key) ||
                            (MessagePump.BatchPersonAddCompleteEvent != null && e.EventTypeKey == MessagePump.BatchPersonAddCompleteEvent.Key));

                    // The server answers newest first, so every page is read before any is queued.
                    backlog.AddRange(eventMessages);

                    if (pageCount < 1000) break;

                    page++;
                }

                // Events are queued oldest first across all pages so changes reach the
                // controller in the order they happened.
                foreach (var e in backlog.OrderBy(x => x.OccurredOn).ToList())
                {
                    // Returning here also skips the live subscription below.
                    if (Token.IsCancellationRequested) return;

                    // Going through the live handler applies the same cancellation and
                    // instance-link filter to past events.
                    await AddToChangesQueue(new object(), new EventDataEventArgs { Data = e });
                }
            }
            catch (Exception)
            {
                // The exception itself is not logged; when fetching fails, nothing already
                // gathered is queued, and the live subscription below still happens.
                Log.Error("{LoggingName} An exception occurred while trying to retrieve past events. Last updated on:{LastUpdateOn}, page:{page}", LoggingName, ControllerModel.LastUpdatedOn, page);
            }

            // The disconnect check and the subscription are one step with respect to other code
            // holding mutex.
            lock (mutex)
            {
                //if it's disconnected, we don't want to keep listening. Obvioulsy you cant unsubscribe before subscribing. 
                if (!IsDisconnected)
                {
                    MessagePump.ChangesReceivedEvent += AddToChangesQueue;
                }
            }
        }


        /// <summary>
        /// Returns true only when the entry was written. It returns false when the channel is
        /// completed (WaitToWriteAsync gives false) or on cancellation, and other exceptions reach
        /// the caller.
        /// </summary>
        private async Task<bool> EnqueueCommand(CommandEntry commandEntry)
        {
            try
            {
                if (await CommandsChannel.Writer.WaitToWriteAsync(Token))
                {
                    await CommandsChannel.Writer.WriteAsync(commandEntry, Token);
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("{instance}/{macAddress} Discarding Command {command} because stateMachine received cancellation signal",
                    AssignedToClient?.CommonName, MacAddress, commandEntry.Command);
            }

            return false;
        }

        private async Task ProcessCommands()
        {
            // The loop ends when the channel is completed or the machine is disconnected. A
            // cancellation thrown by this wait is outside the try and leaves the method.
            while (await CommandsChannel.Reader.WaitToReadAsync(Token) && !IsDisconnected)
            {
                try
                {
                    // Another reader may have emptied the channel after the wait, so a failed read
                    // just waits again.
                    if (!CommandsChannel.Reader.TryRead(out var commandEntry)) continue;

                    if (commandEntry.IsForDatabasePreparation)
                    {
                        // TryAdd never replaces an existing queue, so a concurrent add keeps the
                        // first one. Entries parked here never reach the driver in this method.
                        if (!ControllerDatabaseUpdates.ContainsKey(MacAddress)) ControllerDatabaseUpdates.TryAdd(MacAddress, new ConcurrentQueue<CommandQueueEntry>());
                        var queue = ControllerDatabaseUpdates[MacAddress];
                        queue.Enqueue(new CommandQueueEntry
                        { CommandData = commandEntry.CommandData, Command = commandEntry.Command });
                        continue;
                    }

                    // Commands read while disconnected or canceled are dropped without logging.
                    if (IsDisconnected || IsCanceled) continue;

                    // ScpId is read once so the tag lookup below uses the same controller id as
                    // the send.
                    var scpId = ScpId;
                    bool passed = false;

                    FixScpIdInCommandData(commandEntry.CommandData);
                    // A CC_ACTN payload is cast so the typed overload of scpCfgCmndEx is chosen.
                    if (commandEntry.CommandData is CC_ACTN actn)
                        passed = ControllerService.Config.scpCfgCmndEx(commandEntry.Command, commandEntry.CommandData as CC_ACTN);
                    else
                        passed = ControllerService.Config.scpCfgCmndEx(commandEntry.Command, commandEntry.CommandData);

                    if (passed)
                    {
                        // Commands in LocalCommand expect no ACK/NAK, so they are logged with
                        // their JSON payload and published at once instead of being tracked by
                        // tag.
                        if (LocalCommand.Contains((int)commandEntry.Command))
                        {
                            Log.Information("{instance}/{macAddress} {commandNumber}-{command}",
                                AssignedToClient?.CommonName, MacAddress, commandEntry.Command, JsonConvert.SerializeObject(commandEntry.CommandData));

                            if (commandEntry.EventModel != null)
                            {
                                if (commandEntry.LastUpdatedOn.HasValue)
                                {
                                    // The controller's last-updated time is stored before the
                                    // event is published.
                                    await MessagePump.WebClient.SetLastUpdatedOnForControllerAsync(controllerModel, commandEntry.LastUpdatedOn.Value);
                                }


                                commandEntry.EventModel.Controller = ControllerModel.CommonName;
                                var utcNow = DateTime.UtcNow;
                                // MessageTime and MessageTimeUTC hold the same instant, converted
                                // to CurrentTimeZone and kept in UTC.
                                commandEntry.EventModel.MessageTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, CurrentTimeZone);
                                commandEntry.EventModel.MessageTimeUTC = utcNow;
                                // ToList builds a new list, so adding the controller link does not
                                // change commandEntry.LinkedItems.
                                var linkedObjects = (commandEntry.LinkedItems?.Any()).GetValueOrDefault() ? commandEntry.LinkedItems.ToList() : new List<ObjectLinkItem>();
                                linkedObjects.Add(ControllerModel.AsObjectLink("Controller"));

                                // Command 339 is published under command 331's nickname: 339 gives
                                // "dorvevia:command-331", while 125 gives "dorvevia:command-125".
                                MessagePump.Publish(new EventParams() { AppKey = "DorveviaService", Moniker = new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = $"dorvevia:command-{(commandEntry.Command == 339 ? 331 : commandEntry.Command)}" }, Instance = InFolder, Data = commandEntry.EventModel, LinkedObjects = linkedObjects.ToArray(), OccuredOn = utcNow });
                            }

                            continue;
                        }

                        // The tag the driver gave the command just sent, used to match its later
                        // ACK/NAK.
                        TagLastPosted = SCPDLL.scpGetTagLastPosted((short)scpId);

                        // Keyed by tag; a second command with the same tag is appended to the
                        // existing list.
                        _commandsSentDictionary.AddOrUpdate(TagLastPosted, new List<CommandEntry>() { commandEntry }, (int key, List<CommandEntry> value) =>
                        {
                            value.Add(commandEntry);
                            return value;
                        });

                        Log.Information("{instance}/{macAddress} Command {commandNumber} tag:{tag} sent. Waiting on ACK/NAK", AssignedToClient?.CommonName, MacAddress, commandEntry.Command, TagLastPosted);
                    }
                    else
                    {
                        // A rejected command is not tracked; only a failure event is published,
                        // and only when an EventModel is attached.
                        Log.Information("{instance}/{macAddress} Driver rejected Command{@command}", AssignedToClient?.CommonName, MacAddress, commandEntry.CommandData);

                        if (commandEntry.EventModel != null)
                        {
                            commandEntry.EventModel.RejectionReason = "Command Not accepted";
                            commandEntry.EventModel.Controller = ControllerModel.CommonName;
                            var utcNow = DateTime.UtcNow;
                            commandEntry.EventModel.MessageTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, CurrentTimeZone);
                            commandEntry.EventModel.MessageTimeUTC = utcNow;
                            var linkedObjects = (commandEntry.LinkedItems?.Any()).GetValueOrDefault() ? commandEntry.LinkedItems.ToList() : new List<ObjectLinkItem>();
                            linkedObjects.Add(ControllerModel.AsObjectLink("Controller"));
                            MessagePump.Publish(new EventParams() { AppKey = "DorveviaService", Moniker = FailedCommandMonikerItem, Instance = InFolder, Data = commandEntry.EventModel, LinkedObjects = linkedObjects.ToArray(), OccuredOn = utcNow });
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are caught per command so one bad entry does not stop the loop.
                    Log.Error(exc, "{instance}/{macAddress} Error while processing command", AssignedToClient?.CommonName, MacAddress);
                }
            }
        }

        /// <summary>
        /// The reader task starts before the subscription so commands written to the channel are
        /// read. The channel is declared single-reader and single-writer, which the event handler
        /// must respect.
        /// </summary>
        private void StartCommandListner()
        {
            try
            {
                CommandListenerCollection = Channel.CreateUnbounded<EventMessageData>(new UnboundedChannelOptions
                { SingleReader = true, SingleWriter = true });
                PrivateTasks.Add(Task.Run(ReadFromListenerQueue));
                lock (mutex)
                {
                    if (!IsDisconnected)
                    {
                        MessagePump.CommandsReceivedEvent += AddToListenerQueue;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error(e, "{instance}/{macAddress} Error in Start Command Listener", AssignedToClient?.CommonName, MacAddress);
            }
        }

        /// <summary>
        /// Uses the same cancellation and instance-link filter as AddToChangesQueue, and logs each
        /// command it accepts.
        /// </summary>
        private Task AddToListenerQueue(object s, EventDataEventArgs e)
        {
            try
            {
                if (Token.IsCancellationRequested) return Task.CompletedTask;

                if (e.Data?.ObjectLinks?.Select(x => x.LinkedObjectKey).Contains(ScopedInstance.Key) != true)
                    return Task.CompletedTask;

                CommandListenerCollection.Writer.TryWrite(e.Data);

                Log.Information("{instance}/{macAddress} Added Command to Command queue", AssignedToClient?.CommonName, MacAddress);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "{instance}/{macAddress} Unexpected error in AddToListenerQueue", AssignedToClient?.CommonName, MacAddress);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues command 125 to name one point. Point type is 1 for an input, 2 for an output and
        /// 3 for any other peripheral. The name goes through FillArray at length 32, with 32 empty
        /// chars when that returns null. Returns whether the entry was queued.
        /// </summary>
        public async Task<bool> ConfigurePointName125(DorveviaPeripheralInfo model, DateTime? lastUpdatedOn, bool isForDb = false)
        {
            var command = new CC_POINT_NAME
            {
                nScpId = (short)ScpId,
                nUseNames = 7,
                nPointType =
                    (short)((model is DorveviaInputInfo)
                        ? 1
                        : ((model is DorveviaOutputInfo) ? 2 : 3)),
                nPointNumber = (short)model.ControllerIndex,
                cPointName = FillArray(model.CommonName.ToCharArray(), 32) ?? new char[32]
            };

            return await EnqueueCommand(new CommandEntry { Command = 125, CommandData = command, LastUpdatedOn = lastUpdatedOn, IsForDatabasePreparation = isForDb });
        }

        /// <summary>
        /// Only logs the status; nothing else is changed.
        /// </summary>
        public void TransactionLogStatus(Messages.TransactionLogStatus message)
        {
            Log.Information("{instance}/{macAddress} Transaction Log Status received from SCP {scp} {transaction}",
                AssignedToClient?.CommonName, MacAddress, ScpId, message);
        }

        /// <summary>
        /// Each trigger whose object links include the deleted object's key is re-specified by its
        /// ControllerIndex with every other argument zero, one awaited call at a time.
        /// </summary>
        private async Task RemoveTriggersForDeletedObject(Lanmerel.Keep.WebApi.Model.BaseInfo objecInfo, DateTime? lastUpdatedOn, bool isForDb)
        {
            var triggersToRemove = Triggers.Where(x => x.ObjectLinks.Any(k => k.LinkedObjectKey == objecInfo.Key));
            foreach (var trigger in triggersToRemove)
                await TriggerSpecification117(lastUpdatedOn, isForDb, trigger.ControllerIndex, 0, 0, 0, 0, 0, 0, 0, 0);
        }

    }
}
