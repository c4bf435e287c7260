/*
 * Holds one controller's state for a state machine and handles delivery statuses for commands sent
 * to that controller. The constructor sets up cancellation and two unbounded channels, then starts
 * the ProcessCommands and ProcessIncomingMessages loops at once. Commands waiting for
 * acknowledgement are kept in _commandsSentDictionary, keyed by the tag a delivery status reports
 * back. When a status for this machine's ScpId arrives, CommandStatusReceived takes that tag's
 * entries, logs them, publishes a success or failure event for each, and saves the newest
 * LastUpdatedOn through the web client. It then compares the acknowledged tag with TagLastPosted
 * and LastTagPostedForDbPush to post backlog metrics and database-push progress and finished
 * events.
 */
using Lanmerel.Keep.Dorvevia.Models;
using Flurl;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.IO;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.AwsClient;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Dorvevia.Messages;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Dorvevia.Events;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {

        private readonly int[] LocalCommand = new int[] { 11, 12, 13, 1013, 14, 15, 18, 1116, 203, 206, 207, 208, 211, 212, 213, 214, 215, 301 };

        /// <summary>
        /// One tag can cover several command entries, and each tag's list is removed when its
        /// delivery status is handled.
        /// </summary>
        private ConcurrentDictionary<int, List<CommandEntry>> _commandsSentDictionary = new ConcurrentDictionary<int, List<CommandEntry>>();
        public TimeSpan PulseInterval = TimeSpan.FromMinutes(1);
        public int ScpId { get; set; }

        public InstanceInfo AssignedToClient { get; set; }

        public InstanceInfo ScopedInstance { get; set; }
        public FolderInfo InFolder { get; set; }

        public string MacAddress { get; set; }

        private List<Task> PrivateTasks { get; set; }
        public CancellationToken Token { get; set; }


        public DorveviaControllerInfo ControllerModel
        {
            get { return controllerModel; }
            set { controllerModel = value; }
        }

        public bool DownloadCommandSent { get; set; }


        private CancellationTokenSource TokenSource { get; set; }

        public int TagLastPosted { get; set; }//This tag is the ack tag of the last message sent

        public int TagLastSent { get; set; }//This TAG is the ACK TAG of the last message sent this session

        public int LastTagPostedForDbPush { get; set; }//This tag is the ack tag of the last message sent

        /// <summary>
        /// 255 flags, so valid indexes run from 0 to 254.
        /// </summary>
        public bool[] ActiveSchedules = new bool[255];

        public Dictionary<string, int> KoneCabinAccessDictionary = new Dictionary<string, int>();


        /// <summary>
        /// Local time (DateTime.Now) of the last database-push progress event. A non-null value
        /// means a push is being reported: it limits progress events to one every five seconds and
        /// lets the finished event fire once the backlog reaches zero.
        /// </summary>
        public DateTime? DatabasePushProgressReported { get; set; }
        /// <summary>
        /// When set, it is used instead of DatabasePushProgressReported as the start of the
        /// reported push duration. It is cleared together with that stamp when the push finishes.
        /// </summary>
        public DateTime? FirstDbPushReported { get; set; }


        private Channel<Message> IncomingMessages { get; set; }


        // Kept per MAC address, so the machine of a controller that comes back from a reboot still sees it.
        public RebuildModes RebuildMode { get => RebuildModesByMac.TryGetValue(MacAddress, out var mode) ? mode : RebuildModes.None; set => RebuildModesByMac[MacAddress] = value; }
        /// <summary>
        /// The dictionary is static, so every StateMachine instance shares it. MacAddress must be
        /// non-null before RebuildMode is read or written, because ConcurrentDictionary rejects a
        /// null key with ArgumentNullException. A MAC that was never set reads as None.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RebuildModes> RebuildModesByMac = new ConcurrentDictionary<string, RebuildModes>();

        public TimeZoneHelper TimeZoneHelper { get; set; }

        public TimeZoneInfo CurrentTimeZone => TimeZoneHelper?.TimeZone;

        /// <summary>
        /// Builds "domain/mac" for log lines and substitutes placeholder text for a missing client,
        /// an empty domain name or an empty MAC, so it does not throw on unset state.
        /// </summary>
        public String LoggingName => (AssignedToClient != null
            ? (string.IsNullOrEmpty(AssignedToClient.FullyQualifiedDomainName) ? "Missing LookupName" : AssignedToClient.FullyQualifiedDomainName)
            : "Missing AssignedToClient") + "/" + (string.IsNullOrEmpty(MacAddress) ? "Missing MAC Address" : MacAddress);

        public List<DorveviaDownstreamInfo> Downstreams { get; set; }
        public List<DorveviaReaderInfo> Readers { get; set; }
        public List<ScheduleInfo> Schedules { get; set; }
        public List<HolidayInfo> Holidays { get; set; }
        public List<DorveviaInputInfo> Inputs { get; set; }
        public List<DorveviaOutputInfo> Outputs { get; set; }
        public List<AccessLevelInfo> AccessLevels { get; set; }
        public List<ControllerCardFormatInfo> CardFormats { get; set; }
        public List<LocalAreaInfo> LocalAreas { get; set; }
        public List<HgTriggerInfo> Triggers { get; set; }
        public List<HgProcedureInfo> Procedures { get; set; }
        public List<ElevatorAccessLevelInfo> ElevatorAccessLevels { get; set; }

        public Channel<EventMessageData> ChangesCollection { get; set; }
        private Task CancellationTokenTask { get; set; }
        public InstanceSettingsInfo InstanceSettings { get; set; }

        public bool IsCanceled => Token.IsCancellationRequested;


        public Channel<EventMessageData> CommandListenerCollection { get; set; }

        public bool IsDisconnected { get; set; }

        public String UniqueId { get; }

        private CancellationTokenRegistration CancelationTokenRegistration { get; set; }

        private readonly object mutex = new object();

        public StateMachine(int scpId)
        {
            // Every instance gets a fresh GUID and its own token source, so cancelling one machine
            // does not affect others.
            UniqueId = Guid.NewGuid().ToString();
            TokenSource = new CancellationTokenSource();
            ScpId = scpId;
            Token = TokenSource.Token;
            // WhenCanceled returns a pair: a task tied to the token and the registration that
            // backs it, and both are kept.
            var cancellation = DataHelpers.WhenCanceled(Token);
            CancellationTokenTask = cancellation.Item1;
            CancelationTokenRegistration = cancellation.Item2;
            PrivateTasks = new List<Task>();
            // IncomingMessages allows one writer and one reader, while CommandsChannel allows many
            // writers but one reader, which matches the single ProcessCommands loop started below.
            IncomingMessages = Channel.CreateUnbounded<Message>(new UnboundedChannelOptions { SingleWriter = true, SingleReader = true });
            CommandsChannel = Channel.CreateUnbounded<CommandEntry>(new UnboundedChannelOptions { SingleReader = true, SingleWriter = false });
            // Both channels must exist before these loops start, because the loops read them at
            // once. Only ProcessIncomingMessages is passed the token.
            PrivateTasks.Add(Task.Run(() => ProcessCommands()));
            PrivateTasks.Add(Task.Run(() => ProcessIncomingMessages(), Token));
            DownloadCommandSent = false;
        }

        private async Task CommandStatusReceived(CommandDeliveryStatus commandDeliveryStatus)
        {
            // Statuses for other ScpIds are ignored entirely, so none of the backlog logic below
            // runs for them.
            if (commandDeliveryStatus.ScpId == ScpId)
            {
                var passed = commandDeliveryStatus.Status == CommandDeliveryStatusEnum.Ok;
                // TagLastSent is updated even when no pending commands are found for the tag.
                TagLastSent = commandDeliveryStatus.Tag;
                List<CommandEntry> commands;
                // TryRemove both fetches and claims the tag's entries, so a duplicate or
                // concurrent status for the same tag finds nothing and publishes nothing a second
                // time.
                if (_commandsSentDictionary.TryRemove(commandDeliveryStatus.Tag, out commands))
                {
                    DateTime? lastUpdatedOn = null;
                    foreach (var commandEntry in commands)
                    {
                        // Keeps the newest LastUpdatedOn, with null treated as DateTime.MinValue.
                        // For example, entries at 10:00 and 10:05 leave 10:05, while entries whose
                        // value is not later than MinValue leave it null.
                        if ((lastUpdatedOn ?? DateTime.MinValue) < commandEntry.LastUpdatedOn)
                        {
                            lastUpdatedOn = commandEntry.LastUpdatedOn;
                        }
                        if (commandDeliveryStatus.Status != CommandDeliveryStatusEnum.Ok)
                        {
                            Log.Information("{instance}/{macAddress} Error Command not posted successfully, {@status}, {@command}",
                                AssignedToClient?.CommonName, MacAddress, commandDeliveryStatus, commandEntry.CommandData);
                        }
                        else
                        {
                            Log.Information("{instance}/{macAddress} {commandNumber}-{command} tag:{tag}",
                                AssignedToClient?.CommonName, MacAddress, commandEntry.Command,
                                JsonConvert.SerializeObject(commandEntry.CommandData), commandDeliveryStatus.Tag);
                        }
                        if (commandEntry.EventModel != null)
                        {
                            // The try covers a single entry, so a failure is logged and the
                            // remaining entries still run. One such failure is a null
                            // CurrentTimeZone, which makes ConvertTimeFromUtc throw.
                            try
                            {
                                commandEntry.EventModel.Controller = ControllerModel.CommonName;
                                var utcNow = DateTime.UtcNow;
                                commandEntry.EventModel.MessageTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, CurrentTimeZone);
                                commandEntry.EventModel.MessageTimeUTC = utcNow;
                                // ToList builds a new list, so adding the controller link below
                                // does not change the entry's own LinkedItems.
                                var linkedObjects = (commandEntry.LinkedItems?.Any() ?? false) ? commandEntry.LinkedItems.ToList() : new List<ObjectLinkItem>();
                                linkedObjects.Add(ControllerModel.AsObjectLink("Controller"));
                                if (passed)
                                {
                                    if (commandEntry.EventModel.PublishEvent)
                                    {
                                        // The success nickname comes from the command number,
                                        // except that 339 is reported as 331, giving
                                        // "dorvevia:command-331".
                                        MessagePump.Publish(new EventParams
                                        {
                                            AppKey = "DorveviaService",
                                            Moniker = new MonikerItem{ Namespace = "DorveviaServiceEvents", Nickname = $"dorvevia:command-{(commandEntry.Command == 339 ? 331 :  commandEntry.Command)}" },
                                            Instance = InFolder,
                                            Data = commandEntry.EventModel,
                                            LinkedObjects = linkedObjects.ToArray(),
                                            OccuredOn = utcNow,
                                        });
                                    }
                                }
                                else
                                {
                                    if (commandEntry.EventModel.PublishEvent)
                                    {
                                        // Failure events carry the status Reason and use the
                                        // shared FailedCommandMonikerItem instead of a per-command
                                        // nickname.
                                        commandEntry.EventModel.RejectionReason = commandDeliveryStatus.Reason;
                                        MessagePump.Publish(new EventParams
                                        {
                                            AppKey = "DorveviaService",
                                            Moniker = FailedCommandMonikerItem,
                                            Instance = InFolder,
                                            Data = commandEntry.EventModel,
                                            LinkedObjects = linkedObjects.ToArray(),
                                            OccuredOn = utcNow,
                                        });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e, "Handled unexpected exception while recording event CommandSentToController {@eventMessage}", commandEntry.EventModel);
                            }
                        }
                    }

                    // The web client is called at most once per status, and only with the newest
                    // timestamp. This call is outside the per-entry try, so its exceptions reach
                    // the caller and skip the backlog checks below.
                    if (lastUpdatedOn != null)
                    {
                        await MessagePump.WebClient.SetLastUpdatedOnForControllerAsync(controllerModel, lastUpdatedOn.Value);
                    }

                }

                // LastReportedBacklog limits backlog metrics to one per minute. It only moves
                // forward when a metric is posted, so after a small backlog the next status can
                // check again straight away.
                if (ControllerService.ReportBackLog && DateTime.UtcNow.Subtract(LastReportedBacklog) >= TimeSpan.FromMinutes(1))
                {


                    // Example: TagLastPosted 450 with an acknowledged tag of 300 gives 150, which
                    // is above 100, so a metric with value 150 is posted if PublishBacklogAction
                    // is set.
                    var commandBackLog = TagLastPosted - commandDeliveryStatus.Tag;
                    if (commandBackLog > 100)
                    {

                        LastReportedBacklog = DateTime.UtcNow;

                        MessagePump.PublishBacklogAction?.Post(new MetricData { MacAddress = MacAddress, TimeStamp = DateTime.UtcNow, Value = commandBackLog });


                        LastReportedBacklog = DateTime.UtcNow;
                    }
                }
                // Example: LastTagPostedForDbPush 1000 with tag 850 gives 150, so a progress event
                // is published. When the tag later reaches 1000, the backlog is 0 and the finished
                // branch runs, provided a progress event was recorded. A backlog from 1 to 100
                // triggers neither branch.
                var backlog = LastTagPostedForDbPush - commandDeliveryStatus.Tag;
                if (backlog > 100)
                {
                    // Uses local DateTime.Now, matching how DatabasePushProgressReported is
                    // stored.
                    if (!DatabasePushProgressReported.HasValue || DateTime.Now.Subtract(DatabasePushProgressReported.Value).TotalSeconds >= 5)
                    {
                        Log.Information("{instance}/{macAddress} Driver Queue backlogged: {backlog}",
                        AssignedToClient?.CommonName, MacAddress, backlog);
                        // TimeStampUtc is the UTC clock value with its kind reset to Unspecified.
                        EventParams eventParams = new EventParams
                        {
                            Instance = InFolder,
                            AppKey = "DorveviaService",
                            Moniker = new MonikerItem {Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-pushcommandqueue" },
                            OccuredOn = DateTime.UtcNow,
                            Data = new
                            {
                                Summary = "Pushing Controller Database in progress",
                                ControllerName = ControllerModel.CommonName,
                                TimeStampLocal = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone),
                                TimeStampUtc = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
                                Backlog = backlog
                            },
                            LinkedObjects = new ObjectLinkItem[] { ControllerModel.AsObjectLink("Controller") }
                        };
                        MessagePump.Publish(eventParams);
                        DatabasePushProgressReported = DateTime.Now;
                    }
                }
                else if (DatabasePushProgressReported.HasValue && backlog <= 0)
                {
                    Log.Information("{instance}/{macAddress} Driver Queue backlog cleared",
                    AssignedToClient?.CommonName, MacAddress);
                    // Demand poll mode is set to 0 before the finished event is published. If that
                    // await throws, no event is sent and the stamps below are not cleared, so this
                    // branch can run again on a later status.
                    await SetDemandPollMode214(0);
                    // send event to say Pushing Database is complete
                    EventParams eventParams = new EventParams
                    {
                        Instance = InFolder,
                        AppKey = "DorveviaService",
                        Moniker = new MonikerItem { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-pushcommandqueuefinished" },
                        OccuredOn = DateTime.UtcNow,
                        Data = new
                        {
                            Summary = "Finished Push of Database to Controller",
                            ControllerName = ControllerModel.CommonName,
                            TimeStampLocal = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone),
                            TimeStampUtc = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified),
                            PushTime = DateTime.Now.Subtract(FirstDbPushReported ?? DatabasePushProgressReported.Value)
                        },
                        LinkedObjects = new ObjectLinkItem[] { ControllerModel.AsObjectLink("Controller") }
                    };
                    // PushTime measures from FirstDbPushReported when it is set, otherwise from
                    // the last progress event.
                    MessagePump.Publish(eventParams);
                    // Clearing both stamps ends the push, so the finished event fires only once
                    // until a new backlog above 100 starts another progress report.
                    FirstDbPushReported = null;
                    DatabasePushProgressReported = null;
                }
            }
        }
    }
}
