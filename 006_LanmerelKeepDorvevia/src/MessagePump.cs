/*
 * Pulls replies from controllers in a loop, turns each into a typed Message and routes it to a
 * per-controller StateMachine held in a shared dictionary keyed by SCP id. Start stores the
 * cancellation token and web client in static properties that every background task reads, then
 * launches token refresh, the pump in StartAsync and the event publishing worker. StartAsync loads
 * apps and metric settings, starts two channel dispatchers, then connects either one MQTT client
 * or two SignalR subscribers, all writing into those channels. Semaphores cap accepted
 * controllers, and WaitOnAllStateMachines waits up to a minute at shutdown.
 */
using Amazon.Runtime;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.Dorvevia.Messages;
using Lanmerel.Keep.Dorvevia.Models;
using Lanmerel.Keep.Dorvevia.Reporters;
using Lanmerel.Keep.Dorvevia.SetupStaticData;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Formatter;
using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Lanmerel.Keep.Dorvevia
{
    internal static class MessagePump
    {
        /// <summary>
        /// Time of the last change event or keep-alive. The dispatcher sets it from the event's
        /// PublishedOn, while keep-alives and successful connects set it to now.
        /// MonitorChangesSubscriber reconnects once it is 30 seconds old or more.
        /// </summary>
        private static DateTime ChangesLastMessageTime = DateTime.UtcNow;
        /// <summary>
        /// Same role as ChangesLastMessageTime, for the commands stream and
        /// MonitorCommandsSubscriber.
        /// </summary>
        private static DateTime CommandsLastMessageTime = DateTime.UtcNow;
        /// <summary>
        /// One StateMachine per controller, keyed by SCP id. The pump loop adds entries only on ID
        /// reports that need configuration and removes them on Ok or Failed communication status.
        /// SyncTime and the shutdown paths iterate over it from other threads, which the concurrent
        /// dictionary allows.
        /// </summary>
        private static ConcurrentDictionary<int, StateMachine> stateMachines = new ConcurrentDictionary<int, StateMachine>();
        /// <summary>
        /// Caps controllers being newly brought up; the pump loop takes a slot with Wait(0) and
        /// never blocks on it.
        /// </summary>
        public static SemaphoreSlim MaximumNewConnectionsSemaphore;
        /// <summary>
        /// Caps controllers held at once; taken before the new-connection slot, and given back by
        /// the pump loop only when that second slot is unavailable.
        /// </summary>
        public static SemaphoreSlim MaximumActiveConnectionsSemaphore;
        /// <summary>
        /// Set in StartAsync only when CommServerCommands metric settings exist; stays null
        /// otherwise, so readers need a null check.
        /// </summary>
        public static PeriodicMetricReporter CommandMetricReporter = null;
        private static string InstanceId;
        /// <summary>
        /// Created together with CommandBackLogReporter; posted MetricData items are published one
        /// at a time, as an ActionBlock runs its delegate on one item at a time by default.
        /// </summary>
        public static ActionBlock<MetricData> PublishBacklogAction;
        /// <summary>
        /// Number of in-flight event publishes above which PublishEvents stops taking new events
        /// and pauses to let them drain.
        /// </summary>
        private const int Threshold = 200;
        /// <summary>
        /// Unbounded queue filled by Publish from any thread and drained by the single
        /// PublishEvents worker.
        /// </summary>
        private static BlockingCollection<EventParams> EventsToPublish = new BlockingCollection<EventParams>();

        /// <summary>
        /// Service-wide stop signal stored by Start; every loop in this class checks it or passes
        /// it to its delays.
        /// </summary>
        private static CancellationToken Token { get; set; }
        public static Task MessagePumpTask { get; set; }
        private static Task RefreshTokenTask { get; set; }
        private static Task PublishEventsTask { get; set; }
        /// <summary>
        /// Shared web client set by Start; RefreshTokenLoop renews its TokenResponse, and every
        /// SignalR or MQTT connect reads the current access token from it.
        /// </summary>
        internal static WebApi.Wrapper.Client WebClient { get; set; }
        /// <summary>
        /// Its Metadata holds the metric settings and its Key prefixes the MQTT topics; StartAsync
        /// reads it, so it has to be assigned before Start.
        /// </summary>
        public static InstanceInfo Root { get; set; }
        /// <summary>
        /// Key used both to authenticate the changes subscriber and to route MQTT events to the
        /// changes channel.
        /// </summary>
        public static AppInfo ApiApp { get; set; }
        public static AppInfo CommandsApp { get; set; }
        public static EventTypeInfo MassCardUpdateEvent { get; set; }
        public static EventTypeInfo BatchPersonAddCompleteEvent { get; set; }
        public static MetricReporter CommandBackLogReporter { get; set; }
        /// <summary>
        /// Chosen in StartAsync from SysInfo; decides whether shutdown stops the MQTT client or the
        /// two SignalR subscribers.
        /// </summary>
        private static bool UseMqtt { get; set; }

        /// <summary>
        /// Set up State machine for each scp address
        /// </summary>
        static MessagePump()
        {
            // Defaults apply when LocalConfig leaves the limits unset: 10 new and 200 active
            // connections. Both semaphores exist as soon as the class is touched, before Start
            // runs.
            MaximumNewConnectionsSemaphore = new SemaphoreSlim(LocalConfig.MaximumNewConnections ?? 10);
            MaximumActiveConnectionsSemaphore = new SemaphoreSlim(LocalConfig.MaximumActiveConnections ?? 200);
#pragma warning disable IDE0017 // Simplify object initialization
            UnboundedChannelOptions options = new UnboundedChannelOptions();
#pragma warning restore IDE0017 // Simplify object initialization
            // Each channel is marked for one writer and one reader: the reader is the dispatcher
            // task, and writes come through AddToChangesQueue from the active listener's callback.
            options.SingleWriter = true;
            options.SingleReader = true;
            ChangesCollection = Channel.CreateUnbounded<EventDataEventArgs>(options);

#pragma warning disable IDE0017 // Simplify object initialization
            UnboundedChannelOptions commandsOptions = new UnboundedChannelOptions();
#pragma warning restore IDE0017 // Simplify object initialization
            commandsOptions.SingleWriter = true;
            commandsOptions.SingleReader = true;
            // Unbounded, so TryWrite in AddToCommandsQueue never fails for lack of space and
            // bursts of commands wait in memory until the dispatcher catches up.
            CommandsCollection = Channel.CreateUnbounded<EventDataEventArgs>(commandsOptions);
        }

        /// <summary>
        /// The token and client are stored before any task starts because RefreshTokenLoop,
        /// StartAsync and PublishEvents read them through the static properties. The dictionary is
        /// replaced so a new start begins with no state machines.
        /// </summary>
        internal static void Start(CancellationToken cancellationToken, WebApi.Wrapper.Client client)
        {
            stateMachines = new ConcurrentDictionary<int, StateMachine>();
            Token = cancellationToken;
            WebClient = client;
            RefreshTokenTask = Task.Run(RefreshTokenLoop, Token);
            // LongRunning asks the default scheduler for a dedicated thread for the pump's start,
            // and the token prevents it from starting if already cancelled.
            MessagePumpTask =
                Task.Factory.StartNew(
                StartAsync, Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            // PublishEvents blocks its thread for the service's lifetime; it is not handed the
            // token here but checks Token itself on every pass.
            PublishEventsTask = Task.Run(() => PublishEvents());
        }

        /// <summary>
        /// Usually Called On Shutdown to Wait for the State Machines to Exit Gracefully
        /// </summary>
        public static void WaitOnAllStateMachines()
        {
            // Blocking on all state machines for 1 minute gracefully
            List<Task> stateMachineTasks = new List<Task>();
            // Each state machine waits on its own tasks in parallel, so the one-minute budget
            // below is shared by all of them rather than spent per controller.
            foreach (StateMachine sm in stateMachines.Values)
            {
                stateMachineTasks.Add(Task.Run(() => sm.WaitOnAllPrivateTasks()));
            }

            // Only the listener type chosen in StartAsync is stopped. If StartAsync never reached
            // that choice, UseMqtt is false and the SignalR stops run, which do nothing when no
            // hub connection exists.
            if (UseMqtt)
            {
                stateMachineTasks.Add(Task.Run(StopMqttListener));
            }
            else
            {
                stateMachineTasks.Add(Task.Run(() => StopChangesSubscriberAsync()));
                stateMachineTasks.Add(Task.Run(() => StopCommandsSubscriberAsync()));
            }

#pragma warning disable CA2008 // Do not create tasks without passing a TaskScheduler
            // Waits at most one minute in total. Wait throws an AggregateException if any task
            // faulted; that is swallowed so shutdown goes on, and tasks still running after the
            // timeout are left behind.
            try { Task.WhenAll(stateMachineTasks).Wait(TimeSpan.FromMinutes(1)); } catch (Exception) { }
#pragma warning restore CA2008 // Do not create tasks without passing a TaskScheduler
        }

        /// <summary>
        /// Setup then pump: loads apps and static data, builds the optional metric reporters,
        /// starts the queue dispatchers and the listeners, then loops pulling controller replies
        /// until the token is cancelled.
        /// </summary>
        private static async Task StartAsync()
        {
            // Required data setup:
            AppInfo app = null;
            try
            {
                // A missing DorveviaService app, or any other failure here, leaves app null; the
                // static data setup below still runs with that null value.
                app = await WebClient.GetAppByApiKeyAsync(Root, "DorveviaService");
            }
            catch (FailedOutcomeException)
            {
                // no setting returned
                app = null;
            }
            catch (Exception) { }

            // App is assigned before Run so the static data setup sees the looked-up app, or null.
            SetupStaticData.SetupStaticData.App = app;
            await SetupStaticData.SetupStaticData.Run();

            try
            {
                // Only FailedOutcomeException is caught, leaving CommandsApp null; other
                // exceptions leave StartAsync here. CommandsApp.Key is later read by the commands
                // subscriber, the MQTT topics and the event routing.
                CommandsApp = await WebClient.GetAppByApiKeyAsync(Root, "DorveviaCommands");
            }
            catch (FailedOutcomeException)
            {
                // no setting returned
                CommandsApp = null;
            }

            CloudWatchMetricMeta messagePumpMetaData = null;
            PeriodicMetricReporter messagePumpMetricReporter = null;
            try
            {
                // The five-second timeout bounds the startup delay when the metadata endpoint does
                // not answer.
                HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                using (httpClient)
                {
                    // This is the EC2 instance metadata service (or LocalConfig.MetadataUrl). Off EC2
                    // the call fails within 5 seconds, InstanceId stays null, and the metrics are sent without an
                    // InstanceId dimension.
                    InstanceId = await httpClient.GetStringAsync(LocalConfig.MetadataUrl ?? "http://169.254.169.254/latest/meta-data/instance-id");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // Each metric block reads JSON settings stored under one Application name in
                // Root.Metadata. A missing entry gives null, deserializing null throws, and the
                // catch logs a warning so the reporter simply stays null.
                string metaData = Root.Metadata.SingleOrDefault(x => x.Application == "CommServerMessages")?.Values;
                messagePumpMetaData = JsonConvert.DeserializeObject<CloudWatchMetricMeta>(metaData);
                Log.Information("Setting up CommServerMessages with the following options:{options}", JsonConvert.SerializeObject(messagePumpMetaData));
            }
            catch (Exception e)
            {
                Log.Warning(e, "No CommServerMessages metric configured");
            }
            try
            {
                if (messagePumpMetaData != null)
                {
                    AwsClientWrapper client;
                    // A role ARN means credentials come from a wrapper built with that role and a
                    // session label; otherwise the wrapper's default credentials are used. The
                    // commands and backlog blocks repeat this pattern.
                    if (!string.IsNullOrEmpty(messagePumpMetaData.RoleArn))
                    {
                        client = new AwsClientWrapper(messagePumpMetaData.RoleArn, "CommServerMessages");
                    }
                    else
                    {
                        client = new AwsClientWrapper();
                    }
                    AWSCredentials creds = client.GetCredentials();
                    string region = messagePumpMetaData.Region;
                    string @namespace = messagePumpMetaData.Namespace;
                    string metricName = messagePumpMetaData.MetricName;
                    int interval = messagePumpMetaData.Interval;
                    // The InstanceId dimension is added only when the metadata lookup returned a
                    // value; otherwise the reporter gets null dimensions.
                    var dimensions = !string.IsNullOrEmpty(InstanceId) ? new Dictionary<string, string> { { "InstanceId", InstanceId } } : null;
                    // Kept local to this method: only the pump loop below uses it, incrementing it
                    // once per received controller reply.
                    messagePumpMetricReporter = new PeriodicMetricReporter(creds, region, @namespace, metricName, interval, dimensions);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Unable to setup Cloud Watch metrics for Messages");
            }

            CloudWatchMetricMeta commandMetricMetaData = null;
            try
            {
                string metaData = Root.Metadata.SingleOrDefault(x => x.Application == "CommServerCommands")?.Values;
                commandMetricMetaData = JsonConvert.DeserializeObject<CloudWatchMetricMeta>(metaData);
                Log.Information("Setting up CommServerCommands with the following options:{options}", JsonConvert.SerializeObject(commandMetricMetaData));
            }
            catch (Exception e)
            {
                Log.Warning(e, "No CommServerCommands metric configured");
            }
            try
            {
                if (commandMetricMetaData != null)
                {
                    AwsClientWrapper client;
                    if (!string.IsNullOrEmpty(commandMetricMetaData.RoleArn))
                    {
                        client = new AwsClientWrapper(commandMetricMetaData.RoleArn, "CommServerCommands");
                    }
                    else
                    {
                        client = new AwsClientWrapper();
                    }
                    AWSCredentials creds = client.GetCredentials();
                    string region = commandMetricMetaData.Region;
                    string @namespace = commandMetricMetaData.Namespace;
                    string metricName = commandMetricMetaData.MetricName;
                    int interval = commandMetricMetaData.Interval;
                    var dimensions = !string.IsNullOrEmpty(InstanceId) ? new Dictionary<string, string> { { "InstanceId", InstanceId } } : null;
                    // Stored statically, unlike the message reporter, so code outside StartAsync
                    // can read it.
                    CommandMetricReporter = new PeriodicMetricReporter(creds, region, @namespace, metricName, interval, dimensions);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Unable to setup Cloud Watch metrics for Commands Delivery");
            }

            CloudWatchMetricMeta commandBackLogMeta = null;
            try
            {
                // Same lookup as above for the backlog metric, which uses a MetricReporter that
                // publishes explicit values rather than a periodic counter.
                string metaData = Root.Metadata.SingleOrDefault(x => x.Application == "CommServerBackLog").Values;
                commandBackLogMeta = JsonConvert.DeserializeObject<CloudWatchMetricMeta>(metaData);
                Log.Information("Setting up CommServerBackLog with the following options:{options}", JsonConvert.SerializeObject(commandBackLogMeta));
            }
            catch(Exception e)
            {
                Log.Warning(e, "No CommServerBackLog metric configured");
            }
            try
            {
                if(commandBackLogMeta != null)
                {
                    AwsClientWrapper client;
                    if (!string.IsNullOrEmpty(commandBackLogMeta.RoleArn))
                    {
                        client = new AwsClientWrapper(commandBackLogMeta.RoleArn, "CommServerBackLog");
                    }
                    else
                    {
                        client = new AwsClientWrapper();
                    }
                    AWSCredentials creds = client.GetCredentials();
                    string region = commandBackLogMeta.Region;
                    string @namespace = commandBackLogMeta.Namespace;
                    string metricName = commandBackLogMeta.MetricName;
                    int interval = commandBackLogMeta.Interval;
                    var dimensions = !string.IsNullOrEmpty(InstanceId) ? new Dictionary<string, string> { { "InstanceId", InstanceId } } : null;

                    CommandBackLogReporter = new MetricReporter(creds, region, @namespace, metricName, interval, dimensions);

                    // Backlog samples posted to this block are published in arrival order, each
                    // with its own value, MAC address and timestamp.
                    PublishBacklogAction =
                    new ActionBlock<MetricData>(
                        async t =>  { await CommandBackLogReporter.PublishMetric(t.Value, t.MacAddress, t.TimeStamp); });

                    // Set only once the reporter and the block have both been built without an
                    // exception.
                    ControllerService.ReportBackLog = true;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Unable to setup Cloud Watch metrics for Commands backlog");
            }
            
            // Dispatchers start before any listener so the channel readers are running when the
            // first events arrive.
            CommandsQueueDispatch();
            ChangesQueueDispatch();
            SysInfo sysInfo = await WebClient.GetSysInfo();
            // A non-empty EventPublisherUrl selects MQTT, reached at that URL with an added mqtt
            // path segment; otherwise two SignalR subscribers are used. Either way events land in
            // the same two channels.
            UseMqtt = !string.IsNullOrEmpty(sysInfo.EventPublisherUrl);
            if (UseMqtt)
            {
                LocalConfig.MqttEventPublisherURL = sysInfo.EventPublisherUrl.AppendPathSegment("mqtt");
                Log.Information("Starting MqttListener");
                await StartMqttListener();
            }
            else
            {
                Log.Information("Not using Mqtt.  starting SignalR listeners");
                await StartChangesListener();
                await StartCommandsListener();
            }

            // use this communication to check on other message to make sure the windows service is configured correctly
            SyncTime();

            // Windows performance counters for this process, sampled once a minute for the stats
            // log line below.
            string currentProcess = Process.GetCurrentProcess().ProcessName;
            PerformanceCounter privateBytes = new PerformanceCounter("Process", "Private Bytes", currentProcess);
            PerformanceCounter bytesInHeap = new PerformanceCounter(".NET CLR Memory", "# Bytes in all Heaps", currentProcess);
            PerformanceCounter garbageCollectorTime = new PerformanceCounter(".NET CLR Memory", "% Time in GC", currentProcess);
            try
            {
                // Per-minute stats: idle passes, messages handled and total handling time, all
                // reset after each log line.
                long allQuietCounter = 0;
                long totalMessagesProcess = 0;
                Stopwatch getMessageTimer = new Stopwatch();
                Stopwatch loggingWatch = new Stopwatch();
                loggingWatch.Start();
                long totalMessagesTime = 0;
                long totalAverageTimes = 0;
                // One reply object is reused; GetMessage refills it on each pass and reports
                // whether a reply was available.
                SCPReplyMessage reply = new SCPReplyMessage();
                bool gotMessage = false;
                while (!Token.IsCancellationRequested)
                {
                    // Restarted on every pass; its reading feeds both the handling-time total and
                    // the shortened idle delay below.
                    getMessageTimer.Restart();
                    gotMessage = reply.GetMessage();
                    // we want to cycle through this loop fast if we get a message before doing so. Otherwise we will time out when 
                    // waiting for responses from the controller, since they come in asynch
                    int timeToWait = gotMessage ? 1 : 15;
                    // A reply read just as cancellation arrives is dropped rather than handed to a
                    // state machine.
                    if (gotMessage && !Token.IsCancellationRequested)
                    {
                        messagePumpMetricReporter?.IncrementMetric();
                        totalMessagesProcess++;
                        // get a message from the controller in the form of an SCP_REPLY_MSG
                        // convert it to one of our message types
                        Message message = ProcessReply(reply);

                        // Communication status is handled before the SCP id check and mostly stops
                        // here: Ok and Unknown are consumed, Failed is forwarded only to a machine
                        // being removed, and any other status falls through to the general routing
                        // below.
                        if (message is CommunicationStatus)
                        {
                            CommunicationStatus comMessage = (CommunicationStatus)message;
                            if (comMessage.Status == CommunicationStatusEnum.Ok &&
                                comMessage.ScpId.HasValue)
                            {
                                // Ok with a busy error while a machine exists means that machine
                                // still holds the controller, so the message is ignored. Any other
                                // Ok for a known id removes the machine and shuts it down; Ok for
                                // an unknown id is ignored.
                                if (stateMachines.ContainsKey(comMessage.ScpId.Value) &&
                                    comMessage.ErrorCode == enSCPCommErr.ERR_BUSY)
                                {
                                    // There is already a state machine for this controller id
                                    // just ignore.
                                    totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                    continue;
                                }
                                else if (stateMachines.TryRemove(comMessage.ScpId.Value, out StateMachine tempsm))
                                {
                                    Log.Error("Error in processing message for SCP {scp} there already is a statemachine for this controllerID!", comMessage.ScpId.Value);
                                    // need to close both connections....as we dont know what requests were linked to
                                    // this state machine and so also dont know if any changes occurred....
                                    tempsm.IsDisconnected = true;

                                    // Shutdown runs off the pump thread so the loop keeps reading
                                    // replies.
                                    Task.Run(() => tempsm.Shutdown());
                                    totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                    continue;
                                }
                                else
                                {
                                    totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                    continue;
                                }
                            }
                            else if (comMessage.Status == CommunicationStatusEnum.Unknown)
                            {
                                Log.Information("Communication status is Unknown for SCP {scp} Message {message}", comMessage.ScpId, comMessage);
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }
                            else if (comMessage.Status == CommunicationStatusEnum.Failed)
                            {
                                // communication failed with the controller  -post that uptownwards and 
                                // remove state machine. If controller sends us a message new state machine will be initiated
                                if (stateMachines.TryRemove(comMessage.ScpId.Value, out StateMachine tempsm))
                                {
                                    tempsm.IsDisconnected = true;
                                    tempsm.ReceiveMessage(message);
                                }
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }
                        }

                        // all the other messages require to the state machine, and should have an ScpId
                        if (reply.SCPId == -1)
                        {
                            // An SCP id of -1 means the reply names no controller; such replies
                            // can't be routed and are dropped after a warning.
                            Log.Warning("Incoming message type {type} without an SCPID!", reply.ReplyType);
                            totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                            continue;
                        }

                        // for unidentified communications, setup the state machine
                        // Always handle unconfigured controllers
                        if (message is IDReport idreport && idreport.NeedsConfiguration && message.ScpId.HasValue)
                        {
                            // A MAC found in LocalCache is refused before any slot is taken, so
                            // refused controllers never use up connection slots.
                            if (LocalCache.GetObject(idreport.MACAddress) != null)
                            {
                                Log.Information("Unable to accept connection from SCP {scp} ({macAddress}) because it exists in the unknown scp cache", message.ScpId.Value, idreport.MACAddress);
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }

                            // Both slots are tried with Wait(0), so the pump never blocks. With
                            // all 200 active slots taken the connection is refused and logged;
                            // with an active slot free but no new-connection slot, the active slot
                            // is given back and the report dropped quietly, so a later report can
                            // try again.
                            if (MaximumActiveConnectionsSemaphore.Wait(0))
                            {
                                if (MaximumNewConnectionsSemaphore.Wait(0))
                                {
                                    // A machine already registered for this id is reused, so a
                                    // repeated ID report goes to the same machine rather than
                                    // creating a second one.
                                    if (!stateMachines.TryGetValue(message.ScpId.Value, out StateMachine sm))
                                    {
                                        stateMachines.TryAdd(message.ScpId.Value, sm = new StateMachine(message.ScpId.Value));
                                    }
                                    // No need to semaphore release here TriggerConfigurationProvisioning checks to see if the controller # already exists
                                    // and releases the semaphore if it needs to before requesting # assignment
                                    sm.ReceiveMessage(message);
                                    totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                    continue;
                                }
                                else
                                {
                                    MaximumActiveConnectionsSemaphore.Release(); // release the next active bucket
                                    totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                    continue;
                                }
                            }
                            else
                            {
                                Log.Error("Unable to accept connection from SCP {scp}. We have reached maximum connections", message.ScpId.Value);
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }
                        }
                        // From here a state machine must already exist for the id.
                        // Acknowledgements and unconfigured ID reports with no machine are dropped
                        // quietly; anything else is logged as a missing machine.
                        if (!stateMachines.TryGetValue(reply.SCPId, out StateMachine stateMachine))
                        {
                            if (message is IDReport idReport && idReport.NeedsConfiguration ||
                                message is Acknowledgement)
                            {
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }
                            //Controller state machines should be initialized on an ID report event
                            Log.Error("Incoming Message type {messageType} for controller with Scp {scp} --- but we're missing a StateMachine.  Did we miss a CommunicationStatus message",
                                (enSCPReplyType)reply.ReplyType, reply.SCPId);
                            totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                            continue;
                        }

                        // if the state machine already exists, notify of the message
                        try
                        {
                            // Acknowledgements are never forwarded, even to an existing machine.
                            if (message is Acknowledgement)
                            {
                                totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                                continue;
                            }
                            // An exception from the machine is logged with its client name and MAC
                            // and does not stop the loop.
                            stateMachine.ReceiveMessage(message);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "{instance}/{macAddress} error in MessgagePump submitting {messageType} to {scp}",
                                stateMachine?.AssignedToClient?.CommonName, stateMachine?.MacAddress, (enSCPReplyType)reply.ReplyType, reply.SCPId);
                        }
                        totalMessagesTime += getMessageTimer.ElapsedMilliseconds;
                    }
                    else // Quiet time, just log stats
                    {
                        allQuietCounter++;
                    }

                    try
                    {
                        // Once a minute the stats and memory counters are logged, then every
                        // counter and the watch are reset. Private bytes and heap bytes are
                        // divided by 1024 twice to give megabytes.
                        if (loggingWatch.Elapsed.TotalSeconds >= 60)
                        {
                            loggingWatch.Stop();
                            // Integer division of two longs: 1,000 ms over 300 messages gives 3,
                            // and zero messages gives 0.
                            double averageTimePerMessage = totalMessagesProcess > 0 ? totalMessagesTime / totalMessagesProcess : 0;
                            totalAverageTimes = (int)averageTimePerMessage;
                            Log.Information("AllQuietTimer: {allQuietCounter}, Messages: {totalMessagesProcess},  Avg/Msg (MS):{totalAverageTimes} During (MS): {loggingWatchDuration}. Connected Controllers: {connectedController}. New Connections Allowed: {NewConnectionsAllowed}. Connections slots: {ActiveConnectionsRemaining}. PvtBytes (MB): {PrivateBytes}. ManagedBytes (MB): {ManagedBytes}. GC (%): {GC}",
                                allQuietCounter,
                                totalMessagesProcess,
                                totalAverageTimes,
                                loggingWatch.ElapsedMilliseconds,
                                stateMachines.Skip(0).Count(),
                                MaximumNewConnectionsSemaphore.CurrentCount,
                                MaximumActiveConnectionsSemaphore.CurrentCount,
                                privateBytes.NextValue() / 1024 / 1024,
                                bytesInHeap.NextValue() / 1024 / 1024,
                                garbageCollectorTime.NextValue());
                            allQuietCounter = 0;
                            totalMessagesProcess = 0;
                            totalAverageTimes = 0;
                            totalMessagesTime = 0;
                            loggingWatch.Restart();
                        }

                        // delay after an idle loop execution - so that we dont spin too fast. 
                        if (!gotMessage)
                        {
                            // Idle passes pad out to 15 ms measured from the start of the pass: if
                            // GetMessage took 4 ms the delay is 11 ms, and if it took 20 ms the
                            // delay is 0. Passes that got a message skip the delay, so a burst is
                            // drained without pause.
                            long waitingTimeInMs = timeToWait - getMessageTimer.ElapsedMilliseconds;
                            await Task.Delay((int)(waitingTimeInMs < 0 ? 0 : waitingTimeInMs), Token);
                        }
                    }
                    catch (Exception)
                    {
                        // ignore - so that service does not die with an exception
                    }
                }

                // stop the master controller service
                ControllerService.Config.scpCfgCmndEx((short)ControllerService.Cmd.SVC_STOP);
                Log.Information("Exiting Dorvevia Message Pump");

                // Shutting down all the state machines in the background
                foreach (StateMachine sm in stateMachines.Values.ToArray())
                {
                    // Each machine gets its own background shutdown. The loop walks a snapshot
                    // array, so removals elsewhere don't disturb it, and it does not wait for the
                    // shutdowns to finish.
                    StateMachine localCopy = sm;
                    Task.Run(() =>
                    {
                        localCopy.Shutdown();
                        Log.Information("{instance}/{macAddress} Shutdown Complete for StateMachine",
                            localCopy?.AssignedToClient?.CommonName,
                            localCopy?.MacAddress);
                    });
                }
            }
            catch (Exception e)
            {
                // report the exception, and stop the master controller service
                ControllerService.Config.scpCfgCmndEx((short)ControllerService.Cmd.SVC_STOP);
                Log.Error(e, "Exception in Dorvevia MessagePump.");
            }
            finally
            {
                MaximumNewConnectionsSemaphore.Dispose();
            }
        }

        #region Changes Subscriber
        /// <summary>
        /// Created on the first connect and reused on every reconnect after that.
        /// </summary>
        private static Subscriber ChangesSubscriber { get; set; }
        /// <summary>
        /// Handlers get null as sender and are all started together for each change event.
        /// </summary>
        public static event Func<object, EventDataEventArgs, Task> ChangesReceivedEvent;
        private static Channel<EventDataEventArgs> ChangesCollection { get; }

        /// <summary>
        /// Callback for the SignalR subscriber and for MQTT routing. An event whose key equals the
        /// empty ObjectId is a keep-alive: it only refreshes ChangesLastMessageTime and is not
        /// queued. TryWrite on this unbounded channel fails only if the channel has been completed,
        /// and that is logged.
        /// </summary>
        private static void AddToChangesQueue(EventDataEventArgs e)
        {
            if (e.Data.Key == ObjectId.Empty.ToString())
            {
                // keep alive message
                ChangesLastMessageTime = DateTime.UtcNow;
            }
            else if (!ChangesCollection.Writer.TryWrite(e))
            {
                Log.Error("Failed to add to Changes Collection");
            }
        }

        private static void ChangesQueueDispatch()
        {
            // Lives across loop passes so the stale-stream warning is logged once per quiet spell
            // and re-armed by the next event.
            bool reportedLastMessageTime = false;
            Task.Run(async () =>
            {
                // WaitToReadAsync throws when the token is cancelled, which ends the dispatcher
                // task; it returns false only when the channel is completed.
                while (await ChangesCollection.Reader.WaitToReadAsync(Token))
                {
                    try
                    {
                        // When TryRead finds nothing, the pass only checks whether the stream has
                        // been quiet for over a minute and warns once.
                        if (!ChangesCollection.Reader.TryRead(out EventDataEventArgs eventData))
                        {
                            if (DateTime.UtcNow.Subtract(ChangesLastMessageTime) > TimeSpan.FromMinutes(1) && !reportedLastMessageTime)
                            {
                                Log.Warning("ChangesQueueDispatch LastMessageTime was at {lastMessageTime}", ChangesLastMessageTime);
                                reportedLastMessageTime = true;
                            }
                            continue;
                        }
                        // Uses the publisher's timestamp, so the monitor's 30-second check
                        // compares the server's clock against local UTC.
                        ChangesLastMessageTime = eventData.Data.PublishedOn;
                        reportedLastMessageTime = false;

                        // instance settings changes are handled here
                        try
                        {
                            // Instance settings are consumed here: when the event's Types array
                            // includes InstanceSettings and AfterData is present, the settings
                            // replace any entry with the same InFolderKey and the event skips the
                            // handlers. A parse error or missing AfterData lets the event fall
                            // through to the handlers.
                            BsonDocument data = DataHelpers.BsonBase64ToBsonDocument(eventData.Data.EventDataBsonBase64);
                            BsonArray dataTypes = data.GetValue("Types", BsonArray.Create("")).AsBsonArray;
                            if (dataTypes.Contains("InstanceSettings"))
                            {
                                BsonValue afterData = data.GetValue("AfterData", null);
                                if (afterData != null && !afterData.IsBsonNull)
                                {
                                    InstanceSettingsInfo instanceSettings = BsonSerializer.Deserialize<InstanceSettingsInfo>(afterData.AsBsonDocument);
                                    StateMachine.InstanceSettingsDictionary.AddOrUpdate(instanceSettings.InFolderKey, instanceSettings, (key, value) => instanceSettings);
                                    continue;
                                }
                            }
                        }
                        catch (Exception) { }

                        try
                        {
                            // The delegate is read once so subscriptions changing mid-dispatch
                            // don't affect this event.
                            Func<object, EventDataEventArgs, Task> handler = ChangesReceivedEvent;
                            if (handler == null)
                            {
                                continue;
                            }
                            Delegate[] invocationList = handler.GetInvocationList();
                            Task[] handlerTasks = new Task[invocationList.Length];
                            // If one handler throws before returning its task, the loop stops
                            // there, later handlers are not called for this event, and the catch
                            // below logs it.
                            for (int i = 0; i < invocationList.Length; i++)
                            {
                                handlerTasks[i] = ((Func<object, EventDataEventArgs, Task>)invocationList[i])(null, eventData);
                            }
                            // Waits at most about 30 ms for the handlers before taking the next
                            // event; slower handlers keep running in the background and their
                            // exceptions are not observed here.
                            await Task.WhenAny(Task.Delay(30), Task.WhenAll(handlerTasks)).ConfigureAwait(false);
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception, "Error in Dispatching to Changes subscriber");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error Reading from Changes Queue");
                    }
                }
            });
        }

        /// <summary>
        /// Connects once, ignoring any failure, then leaves reconnection to the monitor task, which
        /// runs unawaited.
        /// </summary>
        private static async Task StartChangesListener()
        {
            try
            {
                await InitiateChangesSubscriber();
            }
            catch (Exception) { }
            Task.Run(() => MonitorChangesSubscriber());
        }

        private static async Task InitiateChangesSubscriber()
        {
            try
            {
                // Reconnects reuse the same subscriber: the old connection is closed with a
                // five-second limit before connecting again.
                if (ChangesSubscriber != null)
                {
                    try
                    {
                        ChangesSubscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
                    }
                    catch (NullReferenceException) { }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception while trying to close Changes Connection");
                    }
                }
                else
                {
                    // Events received by this subscriber go to AddToChangesQueue.
                    ChangesSubscriber = new Subscriber(WebClient.BaseAddress, AddToChangesQueue, "DorveviaChanges");
                }

                // Connects with the current access token, so each reconnect picks up a token
                // renewed by RefreshTokenLoop. A successful connect resets the last-message time,
                // giving the monitor a fresh 30-second window.
                if (await ChangesSubscriber.ConnectForSignalAsync("EventsHub", null, ApiApp.Key, WebClient.TokenResponse.access_token, null))
                {
                    ChangesLastMessageTime = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while trying to initiate Changes Connection");
            }
        }

        /// <summary>
        /// Watchdog run every 15 seconds until cancellation. A disconnected hub, a WhoAmI reply of
        /// the wrong form, a WhoAmI exception or 30 seconds without any event or keep-alive each
        /// trigger a reconnect; a hub in any other non-connected state is only logged.
        /// </summary>
        private static async Task MonitorChangesSubscriber()
        {
            int reportingLoop = 0;
            while (!Token.IsCancellationRequested)
            {
                // The counter is tested before it is incremented, so the all-clear line is written
                // on the 12th quiet pass, about three minutes at 15 seconds each; any problem
                // resets it to zero.
                if (reportingLoop++ > 10)
                {
                    Log.Information("Monitor Changes Subscriber {connectionId} Watchdog completed 10 checks of the Listeners without incident", ChangesSubscriber.HubConnection?.ConnectionId);
                    reportingLoop = 0;
                }
                try
                {
                    // A null HubConnection counts as disconnected, which covers a first connect
                    // that failed before a hub existed.
                    bool isDisconnected = ChangesSubscriber.HubConnection == null ||
                        ChangesSubscriber.HubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected;
                    if (isDisconnected)
                    {
                        reportingLoop = 0;
                        Log.Warning("ChangesSubscriber {connectionId} is not connected", ChangesSubscriber?.HubConnection?.ConnectionId);
                        await InitiateChangesSubscriber();
                    }
                    else if (ChangesSubscriber.HubConnection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                    {
                        reportingLoop = 0;
                        Log.Warning("ChangesSubscriber {connectionId} Status {connectionStatus}", ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State);
                    }
                    else
                    {
                        try
                        {
                            string whoAmI = await ChangesSubscriber.WhoAmI();
                            // The WhoAmI reply must start with For Connection, compared
                            // case-insensitively; anything else is treated as a broken session and
                            // reconnected.
                            if (!whoAmI.StartsWith("For Connection", StringComparison.InvariantCultureIgnoreCase))
                            {
                                reportingLoop = 0;
                                Log.Warning("ChangesSubscriber {connectionId} Status {connectionStatus}, but WhoAmI Failed {whoAmI}",
                                    ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, whoAmI);
                                await InitiateChangesSubscriber();
                            }
                            else if (DateTime.UtcNow.Subtract(ChangesLastMessageTime) >= TimeSpan.FromSeconds(30))
                            {
                                Log.Warning("ChangesSubscriber {connectionId} Status {connectionStatus}, but LastEventReceived was on {ChangesLastMessageTime}",
                                    ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, ChangesLastMessageTime);
                                await InitiateChangesSubscriber();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "ChangesSubscriber {connectionId} Encountered an Exception. Status {connectionStatus}, LastEventReceived was on {ChangesLastMessageTime}",
                                ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, ChangesLastMessageTime);
                            reportingLoop = 0;
                            await InitiateChangesSubscriber();
                        }
                    }
                    // Cancellation makes this delay throw; the catch logs it and the while
                    // condition then exits.
                    await Task.Delay(TimeSpan.FromSeconds(15), Token);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Exception in MonitorChangesSubscriber");
                }
            }
        }

        /// <summary>
        /// Closes the hub connection with a five-second limit and does nothing when no connection
        /// was ever made; a NullReferenceException from the close is ignored.
        /// </summary>
        private static void StopChangesSubscriberAsync()
        {
            if (ChangesSubscriber?.HubConnection != null)
            {
                try
                {
                    ChangesSubscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
                }
                catch (NullReferenceException) { }
                catch (Exception e)
                {
                    Log.Error(e, "Exception while trying to close Changes Connection");
                }
            }
        }
        #endregion

        #region Commands Subscriber
        /// <summary>
        /// Commands counterpart of ChangesSubscriber, authenticated with CommandsApp's key.
        /// </summary>
        private static Subscriber CommandsSubscriber { get; set; }
        public static event Func<object, EventDataEventArgs, Task> CommandsReceivedEvent;
        private static Channel<EventDataEventArgs> CommandsCollection { get; }

        /// <summary>
        /// Same keep-alive rule as AddToChangesQueue, updating CommandsLastMessageTime instead.
        /// </summary>
        private static void AddToCommandsQueue(EventDataEventArgs e)
        {
            if (e.Data.Key == ObjectId.Empty.ToString())
            {
                // keep alive message
                CommandsLastMessageTime = DateTime.UtcNow;
            }
            else if (!CommandsCollection.Writer.TryWrite(e))
            {
                Log.Error("Failed to add to Commands Collection");
            }
        }

        /// <summary>
        /// Same connect-then-watch pattern as StartChangesListener, for the commands subscriber.
        /// </summary>
        private static async Task StartCommandsListener()
        {
            try
            {
                await InitiateCommandsSubscriber();
            }
            catch (Exception) { }
            Task.Run(() => MonitorCommandsSubscriber());
        }

        /// <summary>
        /// Same loop as ChangesQueueDispatch without the instance settings step: every queued
        /// command goes to the CommandsReceivedEvent handlers, which get about 30 ms before the
        /// next command is taken.
        /// </summary>
        private static void CommandsQueueDispatch()
        {
            bool reportedLastMessageTime = false;
            Task.Run(async () =>
            {
                while (await CommandsCollection.Reader.WaitToReadAsync(Token))
                {
                    try
                    {
                        if (!CommandsCollection.Reader.TryRead(out EventDataEventArgs eventData))
                        {
                            if (DateTime.UtcNow.Subtract(CommandsLastMessageTime) > TimeSpan.FromMinutes(1) && !reportedLastMessageTime)
                            {
                                Log.Warning("CommandsQueueDispatch LastMessageTime was at {lastMessageTime}", CommandsLastMessageTime);
                                reportedLastMessageTime = true;
                            }
                            continue;
                        }
                        // Publisher timestamp, compared against local UTC by
                        // MonitorCommandsSubscriber.
                        CommandsLastMessageTime = eventData.Data.PublishedOn;
                        reportedLastMessageTime = false;

                        try
                        {
                            Func<object, EventDataEventArgs, Task> handler = CommandsReceivedEvent;
                            if (handler == null)
                            {
                                continue;
                            }
                            Delegate[] invocationList = handler.GetInvocationList();
                            Task[] handlerTasks = new Task[invocationList.Length];
                            for (int i = 0; i < invocationList.Length; i++)
                            {
                                handlerTasks[i] = ((Func<object, EventDataEventArgs, Task>)invocationList[i])(null, eventData);
                            }
                            await Task.WhenAny(Task.Delay(30), Task.WhenAll(handlerTasks)).ConfigureAwait(false);
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception, "Error in Dispatching to Commands subscribers");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error Reading from Commands Queue");
                    }
                }
            });
        }

        /// <summary>
        /// Reading CommandsApp.Key throws when the DorveviaCommands lookup left CommandsApp null;
        /// the catch logs it and the monitor tries again on its next pass.
        /// </summary>
        private static async Task InitiateCommandsSubscriber()
        {
            try
            {
                if (CommandsSubscriber != null)
                {
                    try
                    {
                        CommandsSubscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
                    }
                    catch (NullReferenceException) { }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception while trying to close Commands Connection");
                    }
                }
                else
                {
                    CommandsSubscriber = new Subscriber(WebClient.BaseAddress, AddToCommandsQueue, "DorveviaCommands");
                }

                if (await CommandsSubscriber.ConnectForSignalAsync("EventsHub", null, CommandsApp.Key, WebClient.TokenResponse.access_token, null))
                {
                    CommandsLastMessageTime = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception while trying to initiate Changes Connection");
            }
        }

        /// <summary>
        /// Same watchdog as MonitorChangesSubscriber, acting on the commands subscriber and
        /// CommandsLastMessageTime.
        /// </summary>
        private static async Task MonitorCommandsSubscriber()
        {
            int reportingLoop = 0;
            while (!Token.IsCancellationRequested)
            {
                if (reportingLoop++ > 10)
                {
                    Log.Information("Monitor CommandsSubscriber {connectionId} Watchdog completed 10 checks of the Listeners without incident", CommandsSubscriber.HubConnection?.ConnectionId);
                    reportingLoop = 0;
                }
                try
                {
                    bool isDisconnected = CommandsSubscriber.HubConnection == null ||
                        CommandsSubscriber.HubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected;
                    if (isDisconnected)
                    {
                        reportingLoop = 0;
                        Log.Warning("ComamndsSubscriber {connectionId} is not connected", CommandsSubscriber?.HubConnection?.ConnectionId);
                        await InitiateCommandsSubscriber();
                    }
                    else if (CommandsSubscriber.HubConnection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                    {
                        reportingLoop = 0;
                        Log.Warning("CommandsSubscriber {connectionId} Status {connectionStatus}", CommandsSubscriber?.HubConnection?.ConnectionId, CommandsSubscriber?.HubConnection?.State);
                    }
                    else
                    {
                        try
                        {
                            string whoAmI = await CommandsSubscriber.WhoAmI();
                            if (!whoAmI.StartsWith("For Connection", StringComparison.InvariantCultureIgnoreCase))
                            {
                                reportingLoop = 0;
                                Log.Warning("CommandsSubscriber {connectionId} Status {connectionStatus}, but WhoAmI Failed {whoAmI}",
                                    CommandsSubscriber?.HubConnection?.ConnectionId, CommandsSubscriber?.HubConnection?.State, whoAmI);
                                await InitiateCommandsSubscriber();
                            }
                            else if (DateTime.UtcNow.Subtract(CommandsLastMessageTime) >= TimeSpan.FromSeconds(30))
                            {
                                Log.Warning("CommandsSubscriber {connectionId} Status {connectionStatus}, but LastEventReceived was on {CommandsLastMessageTime}",
                                    CommandsSubscriber?.HubConnection?.ConnectionId, CommandsSubscriber?.HubConnection?.State, CommandsLastMessageTime);
                                await InitiateCommandsSubscriber();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "CommandsSubscriber {connectionId} Encountered an Exception. Status {connectionStatus}, LastEventReceived was on {CommandsLastMessageTime}",
                                CommandsSubscriber?.HubConnection?.ConnectionId, CommandsSubscriber?.HubConnection?.State, CommandsLastMessageTime);
                            reportingLoop = 0;
                            await InitiateCommandsSubscriber();
                        }
                    }
                    await Task.Delay(TimeSpan.FromSeconds(15), Token);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Exception in MonitorCommandsSubscriber");
                }
            }
        }

        /// <summary>
        /// Same close as StopChangesSubscriberAsync, for the commands connection.
        /// </summary>
        private static void StopCommandsSubscriberAsync()
        {
            if (CommandsSubscriber?.HubConnection != null)
            {
                try
                {
                    CommandsSubscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
                }
                catch (NullReferenceException) { }
                catch (Exception e)
                {
                    Log.Error(e, "Exception while trying to close Commands Connection");
                }
            }
        }
        #endregion

        #region RefreshToken Task

        /// <summary>
        /// Indefinite loop to refresh the auth token. Starts immediately and refreshes an hour before the token expires. Or ends if the
        /// service is signaled to stop
        /// </summary>
        /// <returns></returns>
        private static async Task RefreshTokenLoop()
        {
            while (!Token.IsCancellationRequested)
            {
                try
                {
                    DateTime expireDate = WebClient.TokenResponse.ExpiresUtc;
                    // Refreshes one hour before expiry. For example, a token expiring in 3 hours
                    // means a 2-hour wait. A token already inside that hour is refreshed at once,
                    // and the loop recalculates from the new expiry after a short pause.
                    TimeSpan waitTime = expireDate.Subtract(DateTime.UtcNow) - TimeSpan.FromMinutes(60);
                    // Inside the last hour the token is refreshed at once, then the loop pauses 15
                    // seconds and recomputes from the new expiry, so a refresh that doesn't move
                    // the expiry repeats every 15 seconds.
                    if (waitTime < TimeSpan.Zero)
                    {
                        try
                        {
                            // A FailedOutcomeException with any status other than BadRequest is
                            // ignored here and retried after the 15-second pause.
                            await WebClient.RefreshAsync();
                        }
                        catch (FailedOutcomeException e)
                        {
                            // BadRequest could mean the refresh token expired, so just re-login
                            if (e.HttpStatus == System.Net.HttpStatusCode.BadRequest)
                            {
                                await WebClient.LoginAsync(LocalConfig.InstanceName, LocalConfig.Username, LocalConfig.Password);
                            }
                        }
                        await Task.Delay(TimeSpan.FromSeconds(15), Token);
                        continue;
                    }

                    if (waitTime > TimeSpan.MaxValue)
                        waitTime = TimeSpan.MaxValue;
                    // Sleeps until one hour before expiry. Cancellation makes the delay throw into
                    // the outer catch, and the check below skips the refresh if cancellation came
                    // just after the delay.
                    await Task.Delay(waitTime, Token);

                    if (!Token.IsCancellationRequested)
                    {
                        try
                        {
                            await WebClient.RefreshAsync();
                        }
                        catch (FailedOutcomeException e)
                        {
                            // BadRequest could mean the refresh token expired, so just re-login
                            if (e.HttpStatus == System.Net.HttpStatusCode.BadRequest)
                            {
                                await WebClient.LoginAsync(LocalConfig.InstanceName, LocalConfig.Username, LocalConfig.Password);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other failure, cancellation included, is logged and followed by a
                    // 15-second pause; a cancellation during that pause is swallowed and the while
                    // condition ends the loop.
                    Log.Error(e, "Dorvevia Service Failed to Refresh Token Response");
                    try { await Task.Delay(TimeSpan.FromSeconds(15), Token); } catch (OperationCanceledException) { }
                }
            }
        }
        #endregion

        #region Synctime Task
        /// <summary>
        /// Used to call Sync Time on all controllers
        /// </summary>
        public static void SyncTime()
        {
            // Runs in the background: the first sync comes one hour after the call, then hourly.
            // Each machine's SyncTime is awaited in turn and a failure on one doesn't stop the
            // others. Enumerating the ConcurrentDictionary tolerates machines added or removed
            // meanwhile, and cancellation throws out of the delay to end the task.
            Task.Run(async () =>
            {
                try
                {
                    while (!Token.IsCancellationRequested)
                    {
                        await Task.Delay(TimeSpan.FromHours(1), Token);
                        foreach (KeyValuePair<int, StateMachine> stateMachine in stateMachines)
                        {
                            try
                            {
                                await stateMachine.Value?.SyncTime();
                            }
                            catch { }
                        }
                    }
                }
                catch (Exception) { }
            });
        }
        #endregion

        #region Mqtt Stuff
        /// <summary>
        /// Token used for the current MQTT connection; OnDisconnected compares it with the client's
        /// token to decide whether to rebuild the connection with fresh credentials.
        /// </summary>
        private static string AccessToken { get; set; }
        /// <summary>
        /// True while the client is being stopped on purpose, so OnDisconnected does not react;
        /// OnConnected clears it.
        /// </summary>
        private static bool Disconnecting { get; set; }
        /// <summary>
        /// Disconnects seen with an unchanged token since the last successful connect.
        /// </summary>
        public static int ReconnectCount { get; set; }
        private static IManagedMqttClient MqttClient { get; set; }

        /// <summary>
        /// The managed client reconnects by itself five seconds after a drop, using the token
        /// captured here as its credential for every reconnect.
        /// </summary>
        private static async Task StartMqttListener()
        {
            // Setup and start a managed MQTT client.
            ManagedMqttClientOptions options = new ManagedMqttClientOptionsBuilder()
                .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
                .WithClientOptions(new MqttClientOptionsBuilder()
                        .WithCommunicationTimeout(TimeSpan.FromSeconds(5))
                        .WithKeepAlivePeriod(TimeSpan.FromSeconds(7.5))
                        .WithCredentials(AccessToken = WebClient.TokenResponse.access_token)
                        .WithWebSocketServer(LocalConfig.MqttEventPublisherURL)
                        .Build())
                .Build();

            MqttClient = new MqttFactory().CreateManagedMqttClient();
            // Handlers are attached before StartAsync so the first connect and any early messages
            // are seen.
            MqttClient.Disconnected += OnDisconnected;
            MqttClient.ApplicationMessageReceived += OnReceiveEvent;
            MqttClient.Connected += OnConnected;
            await MqttClient.StartAsync(options);

            // Topics are in the form '/rootKey/key'. An invalid topic makes MQTTnet throw.
            await MqttClient.SubscribeAsync(
                new TopicFilterBuilder().WithTopic($"/{Root.Key}/{ObjectModifiedEvent.Key}").Build(),
                new TopicFilterBuilder().WithTopic($"/{Root.Key}/{CommandsApp.Key}").Build());
        }

        /// <summary>
        /// Handlers are detached and Disconnecting is set before stopping, so the stop does not run
        /// OnDisconnected's restart logic; the stop is given at most 30 seconds.
        /// </summary>
        private static async Task StopMqttListener()
        {
            try
            {
                if (MqttClient != null)
                {
                    MqttClient.ApplicationMessageReceived -= OnReceiveEvent;
                    MqttClient.Connected -= OnConnected;
                    MqttClient.Disconnected -= OnDisconnected;
                    Disconnecting = true;
                    await Task.WhenAny(MqttClient.StopAsync(), Task.Delay(TimeSpan.FromSeconds(30)));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "In DisconnectFromEventPublisher");
            }
        }
        /// <summary>
        /// Clears the intentional-stop flag, which also covers the restart path where
        /// StopMqttListener set it, and resets the reconnect count.
        /// </summary>
        private static void OnConnected(object sender, MqttClientConnectedEventArgs e)
        {
            Log.Information("Connected to MQTT hub. Session Present: {e}", e.IsSessionPresent);
            Disconnecting = false;
            ReconnectCount = 0;
        }

        public static DateTime LastEventReceived { get; set; }
        /// <summary>
        /// Payloads are BSON EventMessageData. The app key routes the event: ApiApp to the changes
        /// channel, CommandsApp to the commands channel, anything else is dropped. Keep-alives are
        /// filtered later by the Add methods. A payload that fails to deserialize is logged and
        /// skipped without updating LastEventReceived.
        /// </summary>
        private static void OnReceiveEvent(object sender, MqttApplicationMessageReceivedEventArgs messageReceived)
        {
            try
            {
                EventMessageData eventMessageData = BsonSerializer.Deserialize<EventMessageData>(messageReceived.ApplicationMessage.Payload);
                LastEventReceived = DateTime.UtcNow;
                if (eventMessageData.AppKey == ApiApp.Key)
                {
                    AddToChangesQueue(new EventDataEventArgs { Data = eventMessageData });
                }
                else if (eventMessageData.AppKey == CommandsApp.Key)
                {
                    AddToCommandsQueue(new EventDataEventArgs { Data = eventMessageData });
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "In OnReceiveEvent");
            }
        }

        /// <summary>
        /// Async void because it is an event handler, so every exception is swallowed inside it.
        /// When the access token changed since connect, the listener is torn down and rebuilt with
        /// the new token; with the same token it only counts the drop and leaves reconnection to
        /// the managed client.
        /// </summary>
        private static async void OnDisconnected(object sender, MqttClientDisconnectedEventArgs e)
        {
            try
            {
                Log.Warning(e?.Exception, "Mqtt Client Disconnected. Was Connected? {connected}", e?.ClientWasConnected);
                if (!Disconnecting)
                {
                    if (WebClient.TokenResponse.access_token != AccessToken)
                    {
                        await StopMqttListener();
                        await StartMqttListener();
                    }
                    else
                    {
                        ReconnectCount++;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Message Processing
        /// <summary>
        /// Maps the raw reply to a message class by ReplyType; each result carries the reply's SCP
        /// id, and an unknown type becomes Unrecognized with the raw type kept.
        /// </summary>
        public static Message ProcessReply(SCPReplyMessage reply)
        {
            switch (reply.ReplyType)
            {
                case (int)enSCPReplyType.enSCPReplyACK:
                    return new Acknowledgement { ScpId = reply.SCPId };
                case (int)enSCPReplyType.enSCPReplyCommStatus:
                    // Status and error code are cast straight from the reply's numeric fields to
                    // the enums, with no range check.
                    return new CommunicationStatus
                    {
                        ScpId = reply.SCPId,
                        Status = (CommunicationStatusEnum)reply.comm.status,
                        ErrorCode = (enSCPCommErr)reply.comm.error_code
                    };

                case (int)enSCPReplyType.enSCPReplyNAK:
                    return new NegativeAcknowledgement
                    {
                        ScpId = reply.SCPId,
                        Reason = DataHelpers.NakReason(reply.nak.reason),
                        Data = reply.nak.data,
                        Command = reply.nak.command,
                        Description = reply.nak.description_code
                    };

                case (int)enSCPReplyType.enSCPReplyIDReport:
                    IDReport idReport = new IDReport();
                    idReport.ScpId = reply.SCPId;
                    idReport.DeviceVersion = reply.id.device_ver;
                    // Device version padded to two digits, then major, then the minor split into
                    // its tens and units digits, then the build count. Example: device_ver 7,
                    // major 3, minor 42, build 15 gives 07-3.4.2.15.
                    idReport.Version =
                        $"{reply.id.device_ver:d2}-{reply.id.sft_rev_major}.{reply.id.sft_rev_minor / 10}.{reply.id.sft_rev_minor % 10}.{reply.id.cumulative_bld_cnt}";
                    // Only the low 20 bits are kept, printed with at least seven digits: 12345
                    // gives 0012345, and the largest masked value, 1048575, still fits in seven.
                    idReport.SerialNumber = $"{reply.id.serial_number & 0xFFFFF:D7}"; // Leading zeros expected -a 7 digit serial number
                    idReport.OEMCode = reply.id.nOemCode;
                    // Bytes are taken in reverse order as two-digit uppercase hex joined by
                    // colons, so a stored sequence 01 02 0A 0B 0C 0D reads as 0D:0C:0B:0A:02:01.
                    idReport.MACAddress = string.Join(":", reply.id.mac_addr.Reverse().Select(s => (s & 0xFF).ToString("X2")).ToArray());
                    // Any non-zero config flag marks the controller as needing configuration, the
                    // condition the pump loop uses to create a state machine.
                    idReport.NeedsConfiguration = (reply.id.config_flags != 0);
                    idReport.FirmwareAdvisory = reply.id.firmware_advisory;
                    idReport.CardsOnboard = reply.id.db_active;
                    idReport.Status1 = reply.id.scp_in_1;
                    idReport.Status2 = reply.id.scp_in_2;
                    idReport.TLSStatus = reply.id.tls_status;
                    idReport.OperationMode = reply.id.oper_mode;
                    idReport.MaximumCards = reply.id.db_max;
                    idReport.RamSize = reply.id.ram_size;
                    idReport.AvailableRamSize = reply.id.ram_free;
                    idReport.CurrentDipSwitchPositions = DataHelpers.GetDipSwitchPositionString(reply.id.dip_switch_current);
                    idReport.PowerUpDipSwitchPositions = DataHelpers.GetDipSwitchPositionString(reply.id.dip_switch_pwrup);
                    idReport.DeviceId = reply.id.device_id;

                    return idReport;

                case (int)enSCPReplyType.enSCPReplyTransaction:
                    return new TransactionLogEvent(reply);

                case (int)enSCPReplyType.enSCPReplySrSio:
                    return new SIOStatus(reply);

                case (int)enSCPReplyType.enSCPReplySrMp:
                    return new MonitorPointStatus(reply);

                case (int)enSCPReplyType.enSCPReplySrCp:
                    return new ControlPointStatus(reply);

                case (int)enSCPReplyType.enSCPReplySrAcr:
                    return new AccessControlReaderStatus(reply);

                case (int)enSCPReplyType.enSCPReplySrTz:
                    return new TimezoneConfig(reply);

                case (int)enSCPReplyType.enSCPReplyTranStatus:
                    return new TransactionLogStatus(reply);

                case (int)enSCPReplyType.enSCPReplyCmndStatus:
                    CommandDeliveryStatus cmndDeliveryStatus = new CommandDeliveryStatus
                    {
                        ScpId = reply.SCPId,
                        Tag = reply.cmnd_sts.sequence_number,
                    };
                    // Only CMND_STS_OK counts as delivered; a NAK gets a detailed text and reason,
                    // and every other status is also Rejected with a generic text.
                    switch (reply.cmnd_sts.status)
                    {
                        case (byte)enSCPCommandStatus.CMND_STS_OK:
                            cmndDeliveryStatus.Status = CommandDeliveryStatusEnum.Ok;
                            cmndDeliveryStatus.StatusText = "Ok";
                            break;

                        case (byte)enSCPCommandStatus.CMND_STS_NAK:
                            StringBuilder sb = new StringBuilder();
                            // The text lists the NAK reason and data, then each command byte as
                            // two-digit hex: command bytes 1 and 47 end the text with cmnd: 01 2F.
                            sb = sb.AppendFormat("NAK: {0} (rec={1}, cmnd:",
                                DataHelpers.NakReason(reply.cmnd_sts.nak.reason),
                                reply.cmnd_sts.nak.data);
                            for (int j = 0; j < reply.cmnd_sts.nak.command.Length; j++)
                                sb = sb.AppendFormat(" {0:X2}",
                                    reply.cmnd_sts.nak.command[j] & 0xff);

                            cmndDeliveryStatus.Status = CommandDeliveryStatusEnum.Rejected;
                            cmndDeliveryStatus.StatusText = sb.ToString();
                            cmndDeliveryStatus.Reason = DataHelpers.NakReason(reply.cmnd_sts.nak.reason);
                            break;

                        default:
                            cmndDeliveryStatus.Status = CommandDeliveryStatusEnum.Rejected;
                            cmndDeliveryStatus.StatusText = "Received NAK";
                            break;
                    }
                    return cmndDeliveryStatus;

                case (int)enSCPReplyType.enSCPReplyPkgInfo:
                    PackageInfoMessage packInfoMessage = new PackageInfoMessage();
                    packInfoMessage.ScpId = reply.SCPId;
                    // Name and version come from fixed-size char buffers padded with NUL
                    // characters, which are trimmed from the end.
                    packInfoMessage.PackageName = new string(reply.pkg_info.pkgName).TrimEnd('\x00');
                    packInfoMessage.Version = new string(reply.pkg_info.pkgVersion).TrimEnd('\x00');
                    packInfoMessage.InstallationDate = reply.pkg_info.installDate;
                    return packInfoMessage;

                case (int)enSCPReplyType.enSCPReplyOsdpPassthrough:
                    // Data keeps only the first data_len bytes as hex without separators, so bytes
                    // 0A and FF with data_len 2 give 0AFF. Response is msg_type cast to the OSDP
                    // reply enum.
                    return new OsdpPassthroughMessage
                    {
                        ScpId = reply.SCPId,
                        AcrNumber = reply.osdp_passthrough.acr_number,
                        SequenceNumber = reply.osdp_passthrough.sequence_num,
                        ReaderRole = reply.osdp_passthrough.reader_role,
                        MessageType = reply.osdp_passthrough.msg_type,
                        DataLength = reply.osdp_passthrough.data_len,
                        Data = BitConverter.ToString(reply.osdp_passthrough.data.Take(reply.osdp_passthrough.data_len).ToArray()).Replace("-", string.Empty),
                        Response = (OsdpReplyMessageType)reply.osdp_passthrough.msg_type
                    };
            }
            return new Unrecognized { ScpId = reply.SCPId, ReplyType = reply.ReplyType };
        }
        #endregion

        #region Event Publishing

        /// <summary>
        /// Its Key forms the MQTT topic for change events under the root key.
        /// </summary>
        public static EventTypeInfo ObjectModifiedEvent { get; internal set; }
        /// <summary>
        /// Queues an event without blocking; the unbounded collection accepts it even while the
        /// worker is pausing for in-flight publishes, and a failure to add is logged.
        /// </summary>
        public static void Publish(EventParams eventParams)
        {
            try
            {
                EventsToPublish.TryAdd(eventParams);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to add Event to publishing queue.");
            }
        }

        /// <summary>
        /// Single worker that starts each publish without awaiting it and tracks in-flight
        /// publishes with a CountdownEvent. The count starts at one, each publish adds one and its
        /// continuation signals one, so CurrentCount is one plus the publishes still running.
        /// </summary>
        private static void PublishEvents()
        {
            using (CountdownEvent countdown = new CountdownEvent(1))
            {
                while (!Token.IsCancellationRequested)
                {
                    try
                    {
                        // Blocks until an event arrives; cancellation throws
                        // OperationCanceledException, caught below, and the while condition then
                        // exits.
                        if (!EventsToPublish.TryTake(out EventParams eventParams, -1, Token))
                        {
                            continue;
                        }
                        countdown.AddCount(1);
                        // The continuation runs whether the publish succeeds or faults, so a
                        // started publish counts back down either way; faults are logged with the
                        // event moniker.
                        WebClient.PublishEventAsync(eventParams.Instance, eventParams.AppKey, eventParams.Moniker, eventParams.OccuredOn, eventParams.Data, eventParams.LinkedObjects)
                            .ContinueWith((x) =>
                            {
                                try
                                {
                                    countdown.Signal();
                                }
                                catch (Exception) { }//over cautious
                                if (x.IsFaulted)
                                {
                                    Log.Error(x.Exception, "Failed to Publish event.Moniker:{@eventMoniker}", eventParams.Moniker);
                                }
                            });
                        // Back-pressure: above 200 in flight, the worker stops taking events and
                        // pauses in 200 ms steps while the count exceeds a quarter of the
                        // threshold. The integer test 100 * count / 200 > 25 holds until the count
                        // falls to 51, and the step counter caps the pause at 199 steps, about 40
                        // seconds. The held initial count keeps it above zero, so each Wait simply
                        // times out.
                        if (countdown.CurrentCount > Threshold)
                        {
                            Log.Warning("Publish queue is above the {threshold} threshold {currentCount}, Total Messages in queue {totalMessages}",
                                Threshold, countdown.CurrentCount, EventsToPublish.Count);
                            int i = 0;
                            while ((100 * countdown.CurrentCount / Threshold) > 25 && ++i < Threshold)
                            {
                                countdown.Wait(TimeSpan.FromMilliseconds(200));
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                }
            }
        }
        #endregion
    }

}
