/*
 * Receives events from a SignalR hub and runs scans addressed to this scanner. AddToChangesQueue
 * posts each event into a single-consumer ActionBlock, whose ChangesQueueDispatch decodes the BSON
 * payload, runs an ID or passport scan through ScannerWrapper for matching "Initiate Scan" events
 * and publishes a success or failure event back. StartChangesListener connects once and then
 * starts MonitorChangesSubscriber, a watchdog that checks the connection every 15 seconds and
 * rebuilds it through InitiateChangesSubscriber. The static ChangesSubscriber and
 * ChangesLastMessageTime are shared by all of these, and 30 seconds without a message counts as a
 * dead connection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Newtonsoft.Json;
using Serilog;
using System.Threading.Tasks.Dataflow;
using Lanmerel.Keep.Scanner.Helpers;
namespace Lanmerel.Keep.Scanner
{
    class Scanner
    {
        /// <summary>
        /// MaxDegreeOfParallelism 1 makes events run one at a time in posting order, and because
        /// the delegate returns a Task the block waits for each scan and its reply to finish before
        /// the scanner is driven again.
        /// </summary>
        private static ActionBlock<EventDataEventArgs> ChangesCollection = new ActionBlock<EventDataEventArgs>(e => ChangesQueueDispatch(e),    new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 1 });
        private static Subscriber ChangesSubscriber { get; set; }
        /// <summary>
        /// Starts at the current time so the watchdog's 30-second silence check does not fire
        /// before the first connection has had a chance to receive anything.
        /// </summary>
        private static DateTime ChangesLastMessageTime = DateTime.UtcNow;
        public static event Func<object, EventDataEventArgs, Task> ChangesReceivedEvent;
        /// <summary>
        /// An event whose key equals ObjectId.Empty's string is not queued; it only refreshes
        /// ChangesLastMessageTime, which keeps the watchdog's silence check satisfied. Every other
        /// event is posted, and the handler returns without waiting for it to be processed.
        /// </summary>
        private static async Task AddToChangesQueue(object o, EventDataEventArgs e)
        {
            if (e.Data.Key == ObjectId.Empty.ToString())
            {
                ChangesLastMessageTime = DateTime.UtcNow;
                return;
            }
            ChangesCollection.Post(e);
        }
        /// <summary>
        /// Every exception not caught by a scan branch ends in the outer catch, so one bad event
        /// never faults the ActionBlock and later events keep flowing.
        /// </summary>
        private static async Task ChangesQueueDispatch(EventDataEventArgs eventData)
        {
            // Set before parsing, so even an event that fails to decode counts as traffic; the
            // value is the event's PublishedOn rather than the time of receipt.
            ChangesLastMessageTime = eventData.Data.PublishedOn;
            try
            {
                var document = eventData.Data.EventDataBsonBase64.BsonBase64ToBsonDocument();
                // Single throws unless exactly one configured event is named "Initiate Scan"; that
                // exception goes to the outer catch. Events of other types are ignored.
                if (eventData.Data.EventTypeKey == EntryPoint.Events.Single(x => x.CommonName == "Initiate Scan").Key)
                {
                    // A missing ScannerName yields "", which fails the check below; a non-string
                    // value makes AsString throw, and the outer catch then logs it without
                    // publishing a reply.
                    var scannername = document.GetValue("ScannerName", BsonValue.Create("")).AsString;
                    // RequestId becomes "" when it is missing or BSON null.
                    var requestid = document.GetValue("RequestId", "").IsBsonNull ? "" : document.GetValue("RequestId", "").AsString;
                    // Requests naming another scanner, or none, are dropped with no reply.
                    if (!string.IsNullOrWhiteSpace(scannername) && scannername == LocalConfig.ScannerName)
                    {
                        // Defaults for absent fields: no calibration, type "dl", region 0, state
                        // detection on, state 0. Each As accessor throws if the field has another
                        // BSON type, for example a region sent as Int64 or double.
                        var shouldCalibrate = document.GetValue("calibrate", BsonValue.Create(false)).AsBoolean;
                        var type = document.GetValue("type", BsonValue.Create("dl")).AsString;
                        var region = document.GetValue("region", BsonValue.Create(0)).AsInt32;
                        var detectState = document.GetValue("detectstate", BsonValue.Create(true)).AsBoolean;
                        // AsNullableInt32 also accepts an explicit BSON null, which becomes 0 at
                        // the ScanId call.
                        var state = document.GetValue("state", BsonValue.Create(0)).AsNullableInt32;

                        // Calibration runs before either scan type and outside the inner try
                        // blocks, so a calibration exception reaches only the outer catch and the
                        // caller gets neither a success nor a failure event.
                        if (shouldCalibrate)
                        {
                            ScannerWrapper.CalibrateScanner();
                        }

                        // Only "dl" and "passport" are handled; any other type is ignored without
                        // a reply.
                        if (type == "dl")
                        {
                            try
                            {
                                // With detectState true, ScanId replaces the state passed here
                                // with an auto-detected one.
                                var info = ScannerWrapper.ScanId(type, region, detectState, state ?? 0);
                                // "lanmerelScanner:1" is the success event, carrying the scan as a
                                // JSON string plus the caller's requestId so the caller can match
                                // the reply.
                                await EntryPoint.WebClient.PublishEventAsync(EntryPoint.Root,
                                    "LanmerelScanner",
                                    new MonikerItem()
                                    {
                                        Namespace = "LanmerelScannerEvents",
                                        Nickname = "lanmerelScanner:1"
                                    },
                                    DateTime.UtcNow,
                                    new
                                    {
                                        scannerName = LocalConfig.ScannerName,
                                        scanId = JsonConvert.SerializeObject(info),
                                        requestId = requestid
                                    });
                            }
                            catch (Exception exp)
                            {
                                Log.Warning(exp, "Scan failed {type} - {region}, {detectState}, {state}", type, region, detectState, state);
                                // "lanmerelScanner:2" is the failure event; it reports the current
                                // calibration flag so the caller can ask for calibration on a
                                // retry.
                                await EntryPoint.WebClient.PublishEventAsync(EntryPoint.Root,
                                    "LanmerelScanner",
                                    new MonikerItem()
                                    {
                                        Namespace = "LanmerelScannerEvents",
                                        Nickname = "lanmerelScanner:2"
                                    },
                                    DateTime.UtcNow,
                                    new
                                    {
                                        scannerName = LocalConfig.ScannerName,
                                        failureReason = exp.Message,
                                        needsCalibration = ScannerWrapper.NeedsCalibration,
                                        requestId = requestid
                                    });
                            }
                        }
                        else if (type == "passport")
                        {
                            // ScanPassport takes none of the request's parameters; region,
                            // detectState and state appear only in the warning log.
                            try 
                            {
                                                            var info = ScannerWrapper.ScanPassport();
                            await EntryPoint.WebClient.PublishEventAsync(EntryPoint.Root,
                                "LanmerelScanner",
                                new MonikerItem()
                                {
                                    Namespace = "LanmerelScannerEvents",
                                    Nickname = "lanmerelScanner:1"
                                },
                                DateTime.UtcNow,
                                new
                                {
                                    scannerName = LocalConfig.ScannerName,
                                    scanId = JsonConvert.SerializeObject(info),
                                    requestId = requestid
                                });
                            }
                            catch (Exception exp)
                            {
                                Log.Warning(exp, "Scan failed {type} - {region}, {detectState}, {state}", type, region, detectState, state);
                                await EntryPoint.WebClient.PublishEventAsync(EntryPoint.Root,
                                    "LanmerelScanner",
                                    new MonikerItem()
                                    {
                                        Namespace = "LanmerelScannerEvents",
                                        Nickname = "lanmerelScanner:2"
                                    },
                                    DateTime.UtcNow,
                                    new
                                    {
                                        scannerName = LocalConfig.ScannerName,
                                        failureReason = exp.Message,
                                        needsCalibration = ScannerWrapper.NeedsCalibration,
                                        requestId = requestid
                                    });
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception goes to both the console and Serilog.
                Console.WriteLine(e);
                Log.Error(e, "General Error in parsing the event");
            }
        }
        /// <summary>
        /// An exception from the first connection attempt is swallowed so the watchdog still starts
        /// and retries. The watchdog task is not awaited, so this method returns as soon as it is
        /// launched, and the loop runs until EntryPoint.CancellationTokenSource is cancelled.
        /// </summary>
        public static async Task StartChangesListener()
        {
            try
            {
                await InitiateChangesSubscriber();
            }
            catch (Exception)
            {

            }
            Task.Run(() => MonitorChangesSubscriber());
        }
        /// <summary>
        /// Replaces the shared subscriber. The old one is disconnected first, with
        /// NullReferenceException ignored and other errors only logged, so a broken previous
        /// connection never blocks building a new one. Any failure is logged rather than thrown,
        /// leaving the watchdog to retry on its next pass.
        /// </summary>
        private static async Task InitiateChangesSubscriber()
        {
            try
            {
                if (ChangesSubscriber != null)
                {
                    try
                    {
                        ChangesSubscriber.DisconnectFromSignal();
                    }
                    catch (NullReferenceException) { }
                    catch (Exception exp)
                    {
                        Log.Error(exp, "Exception while trying to close Changes Connection");
                    }

                }
                ChangesSubscriber = new Subscriber(EntryPoint.WebClient);
                // The handler is attached before connecting, so events arriving right after the
                // connection opens are queued.
                ChangesSubscriber.ReceiveEventData += AddToChangesQueue;
                if (await ChangesSubscriber.ConnectForSignalAsync(
                        "EventsHub",
                        null,
                        EntryPoint.ScannerApp.Key
                    ))
                {
                    // A successful connect resets the silence clock, giving the new connection a
                    // full 30 seconds before the watchdog judges it dead.
                    ChangesLastMessageTime = DateTime.UtcNow;
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Exception while trying to initiate Changes Connection");
            }
        }
        private static async Task MonitorChangesSubscriber()
        {
            // reportingLoop counts quiet passes. The test sees the value before the increment, so
            // the information line fires on the 12th pass, when it reads 11; at 15 seconds per
            // pass that is about every three minutes.
            int reportingLoop = 0;
            while (!EntryPoint.CancellationTokenSource.IsCancellationRequested)
            {
                if (reportingLoop++ > 10)
                {
                    Log.Information("Monitor Changes Subscriber {connectionId} Watchdog completed 10 checks of the Listeners without incident", ChangesSubscriber.HubConnection?.ConnectionId);
                    reportingLoop = 0;
                }
                try
                {
                    // A missing or Disconnected hub connection is rebuilt at once.
                    if (ChangesSubscriber.HubConnection == null || ChangesSubscriber.HubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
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
                    else if (ChangesSubscriber.HubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                    {
                        try
                        {
                            // Even when Connected, WhoAmI is used as a round-trip probe. A reply
                            // not starting with "For Connection", in any letter case, means the
                            // hub is not answering properly, and the connection is rebuilt.
                            var reply = await ChangesSubscriber.WhoAmI();
                            if (!reply.StartsWith("For Connection", StringComparison.InvariantCultureIgnoreCase))
                            {
                                reportingLoop = 0;
                                Log.Warning("ChangesSubscriber {connectionId} Status {connectionStatus}, but WhoAmI Failed {whoAmI}", ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, reply);
                                await InitiateChangesSubscriber();
                            }
                            else if (DateTime.UtcNow.Subtract(ChangesLastMessageTime) >= TimeSpan.FromSeconds(30))
                            {
                                Log.Warning("ChangesSubscriber {connectionId} Status {connectionStatus}, but LastEventReceived was on {ChangesLastMessageTime}", ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, ChangesLastMessageTime);
                                await InitiateChangesSubscriber();
                            }
                        }
                        catch (Exception exp)
                        {
                            Log.Error(exp, "ChangesSubscriber {connectionId} Encountered an Exception. Status {connectionStatus}, LastEventReceived was on {ChangesLastMessageTime}", ChangesSubscriber?.HubConnection?.ConnectionId, ChangesSubscriber?.HubConnection?.State, ChangesLastMessageTime);
                            reportingLoop = 0;
                            await InitiateChangesSubscriber();
                        }
                    }
                    // When cancellation is requested the delay throws, the catch below logs it,
                    // and the while condition then ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(15), EntryPoint.CancellationTokenSource.Token);
                }
                catch (Exception exp)
                {
                    Log.Error(exp, "Exception in MonitorChangesSubscriber");
                }
            }
        }
        /// <summary>
        /// Runs synchronously and disconnects only when a hub connection exists. The watchdog keeps
        /// running and reconnects a Disconnected subscriber on its next pass unless
        /// EntryPoint.CancellationTokenSource has been cancelled.
        /// </summary>
        public static void StopChangesSubscriberAsync()
        {
            if (ChangesSubscriber?.HubConnection != null)
            {
                try
                {
                    ChangesSubscriber.DisconnectFromSignal();
                }
                catch (NullReferenceException) { }
                catch (Exception exp)
                {
                    Log.Error(exp, "Exception while trying to close Changes Connection");
                }
            }
        }
    }
}
