/*
 * Runs a repeating LDAP-to-people synchronisation loop for one query configuration and applies
 * each pass's results as adds, updates and deletes through GlobalContext. RunAsync starts a
 * background loop that reloads the configuration, takes at most one queued command, queries the
 * directory by DirSync or by usnChanged, and hands groups of entries to ProcessMultiResults.
 * ProcessMultiResults sorts each group and routes it to BatchAddPeople, UpdatePeople or deletion.
 * The usnChanged mark on SyncOption is shared by all of these paths and is raised through
 * UpdateLastUsnChanged, which never lowers it, while commands reset it to zero directly. Other
 * callers queue commands with AddToCommandQueue, Close cancels the loop, and Dispose releases the
 * semaphores, queue and directory entry.
 */
using Lanmerel.Keep.ActiveDirectory.Commands;
using Lanmerel.Keep.ActiveDirectory.GlobalContext;
using Lanmerel.Keep.ActiveDirectory.Helpers;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.ActiveDirectory.Models;
using System.DirectoryServices;
using System.Dynamic;
namespace Lanmerel.Keep.ActiveDirectory
{
    /// <summary>
    /// Holds the per-query state that the background loop, the processing task and command callers
    /// share: the current SyncOption, the directory entry, the command flags and the usnChanged
    /// mark.
    /// </summary>
    public class SyncRunner : IDisposable
    {
        /// <summary>
        /// Count of one, taken without waiting in RunAsync; nothing in this class releases it, so a
        /// second RunAsync on the same instance throws.
        /// </summary>
        private readonly SemaphoreSlim _runnerSemaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Serialises the compare-and-set of SyncOption.LastUsnChanged in UpdateLastUsnChanged.
        /// </summary>
        private object _usnChangedLock = new object();
        private bool _disposedValue = false;
        /// <summary>
        /// Size argument passed to SplitList when a pass's results are cut into groups for
        /// ProcessMultiResults.
        /// </summary>
        private const int MaxBatchSize = 500;
        /// <summary>
        /// Up to ten processing tasks may hold a slot; each pass takes one slot before starting its
        /// task, and the task releases it in finally.
        /// </summary>
        private SemaphoreSlim taskSemaphoreSlim = new SemaphoreSlim(10);
        /// <summary>
        /// Tasks started in the current pass; they are awaited with WhenAll and the list is cleared
        /// before the next pass.
        /// </summary>
        private List<Task> tasks = new List<Task>();

        /// <summary>
        /// Takes at most one queued command and sets Command, RunningCommandKey and CommandsModel
        /// for the current pass. With an empty queue or an unknown event name all three are reset,
        /// so a command only affects the pass in which it is taken. The method contains no await,
        /// so it runs to completion before the call in RunAsync returns.
        /// </summary>
        private async Task CheckForCommandAsync()
        {
            EventMessageData message = RemoveFromCommandQueue();
            if(message != null)
            {
                // Single throws unless the message has exactly one PublishingEventType link; that
                // link's CommonName selects the command.
                string eventName = message.ObjectLinks.Single(x => x.Relation == "PublishingEventType").CommonName;
                switch (eventName)
                {
                    // Deletion command: setting Delete makes ProcessMultiResults treat every
                    // matched existing person as deleted and add or update nobody.
                    case "Ldap Initialize Deletion of Records":
                        Command = true;
                        RunningCommandKey = eventName;
                        CommandsModel.Delete = true;
                        // Dropping the DirSyncCookie metadata or zeroing LastUsnChanged makes the
                        // next query start from the beginning, so every object in scope is
                        // returned again.
                        if(SyncOption.DirSync == true)
                        {
                            SyncOption.Metadata = SyncOption.Metadata.Where(x => x.Application != "DirSyncCookie").ToArray();
                        }
                        else
                        {
                            SyncOption.LastUsnChanged = 0;
                        }
                        break;
                    // Re-synchronisation restarts the query the same way but with a fresh
                    // LDAPCommands, so Delete is false and entries are added and updated normally.
                    case "Ldap Initialize Re-Synchronization":
                        Command = true;
                        RunningCommandKey = eventName;
                        
                        if (SyncOption.DirSync == true)
                        {
                            SyncOption.Metadata = SyncOption.Metadata.Where(x => x.Application != "DirSyncCookie").ToArray();
                        }
                        else
                        {
                            SyncOption.LastUsnChanged = 0;
                        }
                        CommandsModel = new LDAPCommands();

                        break;
                    default:
                        Command = false;
                        RunningCommandKey = "";
                        CommandsModel = new LDAPCommands();
                        break;
                }
            }
            else
            {
                Command = false;
                RunningCommandKey = "";
                CommandsModel = new LDAPCommands();
            }
        }

        /// <summary>
        /// Queues a command for a later pass. The queue holds one message, so TryAdd returns false
        /// while another is waiting, and a command with the same name as the one running is not
        /// queued; both cases log a warning. Nothing is queued after cancellation.
        /// </summary>
        public Task AddToCommandQueue(EventMessageData e)
        {
            // Evaluated outside the try, so a message without exactly one PublishingEventType link
            // throws to the caller.
            string eventName = e.ObjectLinks.Single(x => x.Relation == "PublishingEventType").CommonName;
            var added = false;
            try
            {
                if (Token.IsCancellationRequested)
                    return Task.CompletedTask;
                if(RunningCommandKey != eventName)
                    added = CommandQueue.TryAdd(e);

            }
            catch (Exception o)
            {
                // Exceptions from TryAdd, such as after the queue has been disposed, are logged
                // with the same text and nothing is queued.
                Serilog.Log.Warning(SyncOption.CommonName + " " + eventName +" | Command Already Enqueued. " + o.ToString());
                return Task.CompletedTask;
            }
            if (!added)
            {
                Serilog.Log.Warning(SyncOption.CommonName + " " + eventName + " | Command Already Enqueued.");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Non-blocking take: returns null when cancelled, when the queue is empty, or when TryTake
        /// throws, for example after the queue has been disposed.
        /// </summary>
        private EventMessageData RemoveFromCommandQueue()
        {
            EventMessageData message = null;
            try
            {
                if (Token.IsCancellationRequested)
                    return message;
                if (CommandQueue.TryTake(out message))
                    return message;
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e.ToString());
            }
            return message;
        }

        /// <summary>
        /// Connection built from SyncOption; rebuilt whenever the reloaded configuration differs,
        /// and disposed in Dispose.
        /// </summary>
        private DirectoryEntry Entry { get; set; }
        /// <summary>
        /// Replaced by the reloaded configuration whenever the comparer reports a difference; its
        /// LastUsnChanged is the usnChanged mark used by the query.
        /// </summary>
        public LdapQueryInfo SyncOption { get; private set; }
        /// <summary>
        /// Set only in the constructor from the CustomFormMap metadata JSON; stays null if that
        /// metadata entry is absent.
        /// </summary>
        public Dictionary<string, string> CustomFormMap { get; private set; }
        private CancellationToken Token => CancellationTokenSource.Token;
        /// <summary>
        /// Linked to the caller's token, so either cancelling that token or calling Close stops the
        /// loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; }
        private FolderInfo CurrentFolder { get; set; }
        /// <summary>
        /// Created by RunAsync, so RunTaskStatus and Close are only meaningful once RunAsync has
        /// been called.
        /// </summary>
        private TaskCompletionSource<int> RunTaskCompletionSource { get; set; }
        public TaskStatus RunTaskStatus => RunTaskCompletionSource.Task.Status;
        public ObjectLinkItem AgentLinkItem { get; set; }
        /// <summary>
        /// Counts AddNewPeopleAsync attempts for the current group; reset before each group so the
        /// retry limit applies per group.
        /// </summary>
        private int BatchAttempts { get; set; }
        /// <summary>
        /// Bounded to one message by the constructor.
        /// </summary>
        private BlockingCollection<EventMessageData> CommandQueue { get; set; }
        private string RunningCommandKey { get; set; }
        private LDAPCommands CommandsModel { get; set; }
        /// <summary>
        /// Set from a queued command for one pass and passed to DirSyncRun.
        /// </summary>
        public bool Command { get; set; }

        public SyncRunner(LdapQueryInfo syncOption, CancellationToken token, ObjectLinkItem agentLinkItem, bool command = false)
        {
            SyncOption = syncOption ?? throw new ArgumentNullException(nameof(syncOption));
            // SingleOrDefault throws if more than one CustomFormMap metadata entry exists; with
            // none, CustomFormMap stays null.
            if (syncOption.Metadata.SingleOrDefault(x => x.Application == "CustomFormMap") != null)
            {
                this.CustomFormMap = JsonConvert.DeserializeAnonymousType(syncOption.Metadata.SingleOrDefault(x => x.Application == "CustomFormMap").Values, new Dictionary<string, string>());
            }
            CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            AgentLinkItem = agentLinkItem;
            BatchAttempts = 0;
            Command = command;
            CommandQueue =  new BlockingCollection<EventMessageData>(1);
            CommandsModel = new LDAPCommands();
            RunningCommandKey = "";
        }

        /// <summary>
        /// Starts the background loop and returns the completion source's task rather than the loop
        /// task, so callers and Close observe the same task, which completes after cancellation
        /// ends the loop.
        /// </summary>
        public Task RunAsync()
        {
            // Wait(0) does not block: it fails at once when the single slot is already taken.
            if (!_runnerSemaphoreSlim.Wait(0))
            {
                throw new InvalidOperationException(SyncOption.CommonName + " " + RunningCommandKey + " | Sync Process is already running");
            }

            // Built before the loop so the first pass has a connection even when the reloaded
            // configuration is unchanged.
            Entry = DirectoryEntryHelper.GetDirectoryEntryFromSyncOption(SyncOption);

            RunTaskCompletionSource = new TaskCompletionSource<int>();

            var equalityComparer = new LdapQueryInfoEqualityComparer();
            // The ContinueWith attached to this Task.Run runs only on fault and moves the inner
            // exceptions into the completion source, so a failure outside the per-pass handlers,
            // such as loading the folder, faults RunAsync's task.
            Task.Run(async () =>
            {
                // Read once per run; new people are added to this folder and published events use
                // it as their instance.
                var folder = await GlobalContext.GlobalContext.GetFolderByKey(SyncOption.InFolderKey);
                CurrentFolder = folder;
                var isFaulted = false;
                // WaitOne on the token's wait handle doubles as the sleep between passes: it
                // returns false after Frequency milliseconds (15000 when Frequency is zero or
                // negative) and true as soon as the token is cancelled, which ends the loop.
                do
                {
                    try
                    {
                        // Reloaded each pass so configuration edits take effect without a restart;
                        // when the comparer reports a difference, the old entry is disposed before
                        // the new options and a new entry replace it.
                        var newSyncOption = await GlobalContext.GlobalContext.GetById<LdapQueryInfo>(SyncOption.Key);
                        if (newSyncOption != null && !equalityComparer.Equals(SyncOption, newSyncOption))
                        {
                            Entry.Dispose();

                            SyncOption = newSyncOption;

                            Entry = DirectoryEntryHelper.GetDirectoryEntryFromSyncOption(SyncOption);
                        }

                        // Metadata is taken from the reloaded record even when the comparer treats
                        // the two as equal.
                        SyncOption.Metadata = newSyncOption.Metadata;

                        // In a do-while, continue jumps to the wait condition, so a disabled query
                        // still sleeps the usual interval before checking again.
                        if (newSyncOption.Disabled ?? false)
                            continue;

                        // Called once per pass, so at most one command is taken per pass and it is
                        // cleared on the following pass unless another is queued.
                        CheckForCommandAsync();

                        // Collects failure messages from ReportError and from exceptions in the
                        // pass; an empty list at the end means the pass succeeded.
                        var errorsList = new List<string>();

                        ObjectLinkItem[] linkedobjects = new ObjectLinkItem[1];
                        linkedobjects = new ObjectLinkItem[] { SyncOption.AsObjectLink("LdapQuery"), AgentLinkItem };
                        try
                        {

                            var applications = await GlobalContext.GlobalContext.GetCustomFormsForLdapQuery(SyncOption);
                            var customFormAttributes = CustomFormsHelper.GetCustomFormsAttributes(true, CustomFormMap, applications?.ToArray());
                            var query = SyncOption.Query;

                            Tuple<bool, List<Dictionary<string, IEnumerable<object>>>> tuple = null;
                            var dirSyncSuccess = false;
                            if (SyncOption.DirSync == true)
                            {
                                // ReportError yields a tuple whose first item is treated as a
                                // failure flag; a DirSync failure leaves dirSyncSuccess false, so
                                // the entries are not re-read below.
                                tuple = await QueryProcessor.DirSyncRun(SyncOption, customFormAttributes.ToArray(), Command).ReportError(errorsList, "Error in Connecting to the server");
                                dirSyncSuccess = !tuple.Item1;
                                if (!dirSyncSuccess)
                                {
                                    Serilog.Log.Information($"{SyncOption.CommonName} {RunningCommandKey} | DirSync Issue: {tuple.Item2}"); 
                                }
                            }
                            else
                            {
                                // Restricts the configured filter to entries with usnChanged at or
                                // above the stored mark. Example: after a pass whose highest
                                // usnChanged was 1350, the mark is stored as 1351, so the next
                                // query asks for usnChanged >= 1351 and skips the entries just
                                // handled.
                                query = QueryBuilder.And(SyncOption.Query, QueryBuilder.ParseParmater("usnChanged", SyncOption.LastUsnChanged?.ToString(), ">="));
                                var maxResults = 200;
                                tuple = await QueryProcessor.StartQueryAsync(Entry, query, SyncOption.PersonFieldsMapping, customFormAttributes.ToArray(), maxResults, Token).ReportError(errorsList, "Error in Connecting to the server");
                                if (tuple.Item1)
                                {
                                    Serilog.Log.Information($"{SyncOption.CommonName} {RunningCommandKey} | usnChanged Issue: {tuple.Item2}");
                                }
                            }
                            var results = tuple.Item2;
                            if (!tuple.Item1)
                                Serilog.Log.Information($"{SyncOption.CommonName} {RunningCommandKey} |  {(dirSyncSuccess ? "DirSync" : "UsnChanged")} used for query : { query } | Sync Option Found { results?.Count() ?? 0 }");

                            var sw = new Stopwatch();
                            var itemsToProcess = new List<Dictionary<string, IEnumerable<object>>>();

                            sw.Start();
                            // DirSync returns only changed attributes, so each non-deleted entry
                            // is re-read in full from its adspath with the query's credentials and
                            // its property collection is round-tripped through JSON into a
                            // case-insensitive dictionary. Deleted entries are kept as returned.
                            if (dirSyncSuccess)
                            {
                                foreach (var response in results ?? new List<Dictionary<string, IEnumerable<object>>>())
                                {
                                    var responseElement = response;
                                    if (!FieldsHelper.CheckForDeletion(response))
                                    {
                                        // This local Entry shadows the Entry property, so the
                                        // shared connection is left untouched and this one is
                                        // disposed right after the read.
                                        using (DirectoryEntry Entry = new DirectoryEntry(FieldsHelper.GetSingleValue<string>("adspath", response), SyncOption.UserName, SyncOption.Password))
                                        {
                                            responseElement = new Dictionary<string, IEnumerable<object>>(JsonConvert.DeserializeObject<Dictionary<string, IEnumerable<object>>>(JsonConvert.SerializeObject(Entry.Properties)), StringComparer.InvariantCultureIgnoreCase);
                                        }
                                    }
                                    if(responseElement != null)
                                        itemsToProcess.Add(responseElement);
                                }
                            }
                            else
                                itemsToProcess = results ?? itemsToProcess;
                            // Captured before processing; the processing methods use their copy
                            // only as scratch, and the shared mark moves through
                            // UpdateLastUsnChanged.
                            var lastUsnChanged = SyncOption.LastUsnChanged ?? 0;
                            // Cancellation between query and processing aborts the pass; the
                            // exception is caught below and added to errorsList.
                            Token.ThrowIfCancellationRequested();


                            // Blocks the loop until one of the ten slots is free; the task
                            // releases its slot in finally even when processing throws.
                            taskSemaphoreSlim.Wait();
                            tasks.Add(Task.Run(async () =>
                            {
                                try
                                {
                                    BatchAttempts = 0;
                                    if (itemsToProcess.Count > 0)
                                    {
                                        // Groups are processed one after another, each through
                                        // ProcessMultiResults. The counter skips empty sublists
                                        // while the total counts all of them, so the log reads
                                        // Group n of m.
                                        var itemsToProcessSubLists = SyncRunnerProccessingHelp.SplitList(itemsToProcess, MaxBatchSize);
                                        var tracker = 0;
                                        foreach (var subList in itemsToProcessSubLists)
                                        {
                                            BatchAttempts = 0;
                                            if (subList.Count > 0)
                                            {
                                                tracker++;
                                                Serilog.Log.Information($"{SyncOption.CommonName} {RunningCommandKey} | Processing Group {tracker} of {itemsToProcessSubLists.Count()}");
                                                await ProcessMultiResults(subList, errorsList, applications, lastUsnChanged);
                                            }
                                        }

                                    }
                                }
                                catch (Exception e)
                                {
                                    Serilog.Log.Error(e, SyncOption.CommonName + " " + RunningCommandKey + " | Exception in Person Task");
                                }
                                finally
                                {
                                    taskSemaphoreSlim.Release();
                                }
                            }));
                            try
                            {
                                // The task catches its own exceptions, so WhenAll normally
                                // succeeds; clearing the list in finally keeps the next pass from
                                // awaiting finished tasks again.
                                await Task.WhenAll(tasks);
                            }
                            catch
                            {

                            }
                            finally
                            {
                                tasks.Clear();
                            }

                            sw.Stop();

                            // Bookkeeping happens only when the query returned something: an empty
                            // pass neither publishes queryFinished, clears isFaulted nor advances
                            // the mark.
                            if (results?.Any() == true)
                            {
                                if (!errorsList.Any())
                                    GlobalContext.GlobalContext.PublishEvent(new EventParams
                                    {
                                        OccuredOn = DateTime.UtcNow,
                                        Instance = this.CurrentFolder,
                                        AppKey = "LdapService",
                                        Moniker = new MonikerItem
                                        {
                                            Namespace = "LdapServiceEvents",
                                            Nickname = "ldap:queryFinished"
                                        },
                                        Data = new
                                        {
                                            SyncOptionName = SyncOption.CommonName,
                                            NumResults = results.Count()
                                        },
                                        LinkedObjects = linkedobjects
                                    });
                                // A pass with results and no errors re-arms the error event, so
                                // the next failure is reported again.
                                if (!errorsList.Any())
                                    isFaulted = false;

                                Serilog.Log.Warning($"{SyncOption.CommonName} {RunningCommandKey} | Processed {results.Count()} in {sw.ElapsedMilliseconds} ms");

                                // In usnChanged mode and outside a deletion command, the mark,
                                // already raised to the highest usnChanged processed, is moved one
                                // past it and stored so those entries are not queried again;
                                // DirSync keeps its position in the DirSyncCookie metadata
                                // instead.
                                if (!(SyncOption.DirSync == true || RunningCommandKey == "Ldap Initialize Deletion of Records"))
                                {
                                    UpdateLastUsnChanged((SyncOption.LastUsnChanged ?? 0) + 1);
                                    await GlobalContext.GlobalContext.UpdateLdapQueryLastUsnChanged(SyncOption, SyncOption.LastUsnChanged ?? 0);
                                }
                                    
                                
                            }
                            // Stored after every pass that reaches this point, including passes
                            // with no results.
                            await GlobalContext.GlobalContext.UpdateLdapQueryLastSyncTime(SyncOption, DateTime.UtcNow);
                        }
                        catch (Exception e)
                        {
                            Serilog.Log.Error(e, SyncOption.CommonName + " " + RunningCommandKey + " | Exception in Sync Pass");
                            errorsList.Add(e.Message);
                        }

                        // isFaulted limits queryError to once per run of failing passes: the first
                        // failure publishes and sets it, and later failures stay silent until a
                        // pass with results and no errors clears it. Example: passes fail, fail,
                        // succeed with 3 results, fail give queryError, queryFinished, queryError.
                        if (errorsList.Any() && !isFaulted)
                        {
                            GlobalContext.GlobalContext.PublishEvent(new EventParams
                            {
                                OccuredOn = DateTime.UtcNow,
                                Instance = CurrentFolder,
                                AppKey = "LdapService",
                                Moniker = new MonikerItem
                                {
                                    Namespace = "LdapServiceEvents",
                                    Nickname = "ldap:queryError"
                                },
                                Data = new
                                {
                                    SyncOptionName = SyncOption.CommonName,
                                    ErrorList = errorsList
                                },
                                LinkedObjects = linkedobjects
                            });
                            isFaulted = true;
                        }

                    }
                    catch (Exception e)
                    {
                        // Errors outside the pass handler, such as while reloading the
                        // configuration, are only logged and the loop keeps going.
                        Serilog.Log.Error(e, "{SyncOption} | Exception in the SyncRunner {SyncRunnerId}", SyncOption.CommonName, SyncOption.Key);
                    }
                } while (!Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(SyncOption.Frequency <= 0 ? 15000 : SyncOption.Frequency)));

                // Completes the returned task normally once cancellation has ended the loop.
                RunTaskCompletionSource.TrySetResult(0);
                Serilog.Log.Warning("{SyncOption} | SyncRunner: {SyncRunnerId} Stopping", SyncOption.CommonName, SyncOption.Key);
            }).ContinueWith(t => RunTaskCompletionSource.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);

            return RunTaskCompletionSource.Task;
        }

        /// <summary>
        /// Raises the mark only when the new value is larger; null counts as -1, so the first value
        /// seen, even 0, is stored. Example: with the mark at 1200, calls with 1350 and then 1300
        /// leave it at 1350.
        /// </summary>
        private void UpdateLastUsnChanged(long usnChanged)
        {
            lock (_usnChangedLock)
            {
                var currentLastUsnChanged = SyncOption.LastUsnChanged ?? -1;
                if (currentLastUsnChanged < usnChanged)
                    SyncOption.LastUsnChanged = usnChanged;
            }
        }

        /// <summary>
        /// Cancels the loop and waits up to timeout for it to finish; WaitAny returns 0 when the
        /// task completes and -1 on timeout. With the default zero timeout it does not wait, so it
        /// returns true only if the loop has already stopped.
        /// </summary>
        public bool Close(TimeSpan timeout = default)
        {
            CancellationTokenSource.Cancel();
            return Task.WaitAny(new Task[] { RunTaskCompletionSource.Task }, timeout) == 0;
        }

        /// <summary>
        /// With disposing true, the semaphores and queue are disposed; the directory entry is
        /// disposed either way. Later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    taskSemaphoreSlim.Dispose();
                    _runnerSemaphoreSlim.Dispose();
                    CommandQueue.Dispose();
                }
                Entry?.Dispose();
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Adds new people in one AddNewPeopleAsync call, falls back to AddPeople for the whole
        /// list after the second failed attempt, then updates ID photos for people that were added.
        /// Only items with a non-empty nickname go into the batch, each with that nickname as its
        /// moniker plus LDAP metadata and a card metadata entry.
        /// </summary>
        public async Task BatchAddPeople(IEnumerable<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>> items, List<string> errorsList, IEnumerable<GenericInfo> applications, long lastUsnChanged, IEnumerable<BadgeTypeInfo> allBadgeTypes = null, List<AccessLevelInfo> allAccessLevels = null)
        {
            var batchAddList = new List<PersonInfo>();
            foreach (var i in items)
            {
                var item = i;
                var personForUpdate = item.Item1;
                // Builds the person fields from the mapping, starting from an empty PersonInfo
                // when there is no existing person; only the first item of the returned tuple is
                // used.
                var newPerson = FieldsHelper.UpdatePersonInfo(personForUpdate == null || personForUpdate == null ? new PersonInfo() : personForUpdate, SyncOption.PersonFieldsMapping, item.Item2).Item1;
                Serilog.Log.Warning(SyncOption.CommonName + " " + RunningCommandKey +" | New Person in Batch Build: " + newPerson.CommonName);

                var meta = Lanmerel.Keep.ActiveDirectory.Models.PersonMetaData.GetPersonMetaDataFromProperties(item.Item2);

                var moniker = new List<MonikerItem>();
                var metaDataItems = GlobalContext.GlobalContext.AddMetadataItemsToList(SyncOption.PersonFieldsMapping, item.Item2, applications);
                var objectLinkItems = await GlobalContext.GlobalContext.AddObjectLinkItemsToList(SyncOption.PersonFieldsMapping, item.Item2, allBadgeTypes, allAccessLevels);
                var cards = await GlobalContext.GlobalContext.AddCardAssignmentInfosToList(SyncOption.PersonFieldsMapping, item.Item2, SyncOption.PreserveCards ?? false, allBadgeTypes);
                var addresses = GlobalContext.GlobalContext.AddAddressInfosToList(SyncOption.PersonFieldsMapping, item.Item2);

                // An empty nickname leaves the item out of the batch altogether, though the
                // AddPeople fallback still receives it.
                var moniker_value = GlobalContext.GlobalContext.GetPossibleNickname(item.Item2);

                if (moniker_value != "")
                {
                    moniker.Add(new MonikerItem
                    {

                        Namespace = GlobalContext.GlobalContext.LdapNameSpace,
                        Nickname = moniker_value
                    });

                    metaDataItems.Add(new MetadataItem
                    {
                        Application = GlobalContext.GlobalContext.LdapNameSpace,
                        Values = JsonConvert.SerializeObject(meta)
                    });

                    // Maps each card's display number to its string form; ToDictionary throws on
                    // duplicate display numbers, which ends this call.
                    metaDataItems.Add(new MetadataItem
                    {
                        Application = "LDAP.Cards",
                        Values = JsonConvert.SerializeObject(cards.ToDictionary(x => x.DisplayCardNumber, y => y.DisplayCardNumber.ToString())),
                    });

                    // The out argument overwrites the lastUsnChanged parameter, which serves only
                    // as a local; the shared mark moves through UpdateLastUsnChanged.
                    if (long.TryParse(meta.uSnChanged, out lastUsnChanged))
                        UpdateLastUsnChanged(lastUsnChanged);
                    

                    batchAddList.Add(new PersonInfo
                    {
                        Surname = newPerson.Surname,
                        GivenName = newPerson.GivenName,
                        CommonName = newPerson.CommonName,
                        Addresses = addresses.ToArray(),
                        ObjectLinks = objectLinkItems.ToArray(),
                        CardAssignments = cards.ToArray(),
                        Monikers = moniker.ToArray(),
                        Metadata = metaDataItems.ToArray()
                    });
                }
            };

            // Add People //
            var peopleAdded = 0;
            var batchAddFailed = false;
            // The non-short-circuit & always increments BatchAttempts. Example: the first attempt
            // fails, giving 1, so it retries; the second fails, giving 2, which is greater than 1,
            // so AddPeople handles every item one by one and the loop ends.
            do{ 
                try
                {
                    batchAddFailed = false;
                    peopleAdded = await GlobalContext.GlobalContext.AddNewPeopleAsync(CurrentFolder, batchAddList);
                }
                catch(Exception e)
                {
                    Serilog.Log.Warning(e.ToString());
                    batchAddFailed = true;
                }
                if (++BatchAttempts > 1 & batchAddFailed) // after this you can not call this again, will need to instead call the singular add people with id cards etc
                {
                    Serilog.Log.Warning($"{SyncOption.CommonName} {RunningCommandKey} | Conflict in Batch Add Occurred too many times ({BatchAttempts}). Now implementing Single Person Add.");
                    await AddPeople(items, errorsList, applications, lastUsnChanged, allBadgeTypes, allAccessLevels).ConfigureAwait(false);
                    batchAddFailed = false;
                }
            } while(batchAddFailed); 
            
            // Photos are handled only when an ID Photo field is mapped and the batch call reported
            // at least one added person; after a fallback to AddPeople peopleAdded stays 0, so no
            // photos are handled here.
            if(SyncOption.PersonFieldsMapping.TryGetValue("ID Photo", out var idFieldValue) && !string.IsNullOrWhiteSpace(idFieldValue))
            {
                var idPhotoAdded = peopleAdded > 0;
                if(idPhotoAdded) 
                {
                    var idpData = new List<Dictionary<string, IEnumerable<object>>>();
                    var subListOfItems = new List<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>>();
                    // here we need to detect the id photo value for each item, and only get images if the values for ids from people and the people in items is not null matches 
                    foreach (var item in items)
                    {
                        
                        // Only items whose mapped photo attribute has a value are looked up.
                        if(!String.IsNullOrEmpty(FieldsHelper.GetSingleValue<string>(idFieldValue, item.Item2)))
                        {
                            idpData.Add(item.Item2);
                            subListOfItems.Add(item);
                        }
                    }
                    var peopleWithPhotosToAdd = await GlobalContext.GlobalContext.GetPeopleBatchAsync(idpData).ConfigureAwait(false); // chances are, these are the peole with new id photos
                    
                    foreach (var item in subListOfItems)
                    {
                        if (peopleWithPhotosToAdd.Count > 0)
                        {
                            // An added person is paired with an item when one of its moniker
                            // nicknames equals the item's third tuple element; items without a
                            // match are skipped.
                            var personForTask = peopleWithPhotosToAdd.Where(x => x.Monikers.Select(y => y.Nickname).Contains(item.Item3)).FirstOrDefault();
                            if(personForTask != null)
                            {
                                await GlobalContext.GlobalContext.UpdateIdPhoto(SyncOption.PersonFieldsMapping, item.Item2, false, personForTask).ConfigureAwait(false);
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Adds people one at a time. Items that already have a person are not sent anywhere, and
        /// for them only the usnChanged mark moves. For a new person the moniker is set right after
        /// creation; if that throws, the person is deleted again as a presumed duplicate and its
        /// metadata, multi-level and custom form updates are skipped.
        /// </summary>
        public async Task AddPeople(IEnumerable<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>> items, List<string> errorsList,IEnumerable<GenericInfo> applications, long lastUsnChanged, IEnumerable<BadgeTypeInfo> allBadgeTypes = null, List<AccessLevelInfo> allAccessLevels = null)
        {
            foreach (var item in items)
            {
                var personForUpdate = item.Item1;
                var personUpdatedStatus = FieldsHelper.UpdatePersonInfo(personForUpdate == null || personForUpdate == null ? new PersonInfo() : personForUpdate, SyncOption.PersonFieldsMapping, item.Item2);
                if (personForUpdate == null)
                {
                    Serilog.Log.Warning(SyncOption.CommonName + " " + RunningCommandKey + " | New Person in Single Add: " + personUpdatedStatus.Item1.CommonName);

                    var newPerson = await GlobalContext.GlobalContext.AddNewPersonAsync(CurrentFolder, personUpdatedStatus.Item1);
                    var monikerSet = true;
                    try
                    {
                        await GlobalContext.GlobalContext.SetMoninkerAsync(newPerson, item.Item2);
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Warning(e.ToString());
                        monikerSet = false;
                        await GlobalContext.GlobalContext.DeletePersonAsync(newPerson).ConfigureAwait(false);
                        Serilog.Log.Error(SyncOption.CommonName + " " + RunningCommandKey + " | Moniker can not be Set for: " + newPerson.CommonName + " - assumed Duplicate and not adding changes");
                    }
                    if (monikerSet)
                    {
                        var meta = Lanmerel.Keep.ActiveDirectory.Models.PersonMetaData.GetPersonMetaDataFromProperties(item.Item2);
                        // The chained continuations are unwrapped and awaited to completion. Custom form
                        // data is written whether or not the multi-level update failed, and only
                        // that failure is logged.
                        await GlobalContext.GlobalContext
                                           .UpdateMetaDataAsync(newPerson,meta)
                                           .ContinueWith(async (t) =>
                                                        await GlobalContext.GlobalContext
                                                                .UpdatePersonMultiLevelFields(newPerson, SyncOption.PersonFieldsMapping, item.Item2, SyncOption.PreserveCards ?? false, allBadgeTypes, allAccessLevels))
                                           .Unwrap()
                                           .ContinueWith(async (t) => 
                                            {
                                                if (t.IsFaulted)
                                                {
                                                    Serilog.Log.Warning("{SyncOption} {RunningCommandKey} | UpdatePersonMultiLevelFields Failed with {exception}", SyncOption.CommonName,RunningCommandKey, t.Exception);
                                                }
                                                 await GlobalContext.GlobalContext
                                                .UpdatePersonCustomFormInformation(newPerson, applications, item.Item2, CustomFormMap);

                                            }).Unwrap();

                    }
                }
                // Runs for every item, including ones skipped as duplicates, so the mark still
                // moves past them.
                if (long.TryParse(Lanmerel.Keep.ActiveDirectory.Models.PersonMetaData.GetPersonMetaDataFromProperties(item.Item2).uSnChanged, out lastUsnChanged))
                    UpdateLastUsnChanged(lastUsnChanged);
            }

        }

        /// <summary>
        /// Updates existing people one by one. The base record is sent only when UpdatePersonInfo
        /// reports a change, while the multi-level and custom form updates always run and report
        /// whether they changed anything; metadata is written and an Updated line logged only if
        /// any of the three changed.
        /// </summary>
        public async Task UpdatePeople(IEnumerable<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>> items, List<string> errorsList,IEnumerable<GenericInfo> applications, long lastUsnChanged, IEnumerable<BadgeTypeInfo> allBadgeTypes = null, List<AccessLevelInfo> allAccessLevels = null)
        {
            foreach (var item in items)
            {
                var person = item.Item1;
                var status = FieldsHelper.UpdatePersonInfo(person, SyncOption.PersonFieldsMapping, item.Item2);
                var personUpdated = status.Item2;

                var meta = Lanmerel.Keep.ActiveDirectory.Models.PersonMetaData.GetPersonMetaDataFromProperties(item.Item2);
                try
                {
                    await (personUpdated ? GlobalContext.GlobalContext.UpdatePersonAsync(person) : Task.CompletedTask);
                    // The non-short-circuit | keeps an earlier change from skipping later updates.
                    // Example: no base change, multi-level true and custom forms false skip
                    // UpdatePersonAsync but still write metadata.
                    personUpdated = personUpdated | await GlobalContext.GlobalContext.UpdatePersonMultiLevelFields(person, SyncOption.PersonFieldsMapping, item.Item2, SyncOption.PreserveCards ?? false, allBadgeTypes, allAccessLevels);
                    personUpdated = personUpdated | await GlobalContext.GlobalContext.UpdatePersonCustomFormInformation(person, applications, item.Item2, CustomFormMap);
                    if (personUpdated)
                    {
                        await GlobalContext.GlobalContext.UpdateMetaDataAsync(person, meta);
                    }

                    if (personUpdated)
                    {
                        Serilog.Log.Information(SyncOption.CommonName + " " + RunningCommandKey + " | Updated: " + person.CommonName);
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged for this person and the loop continues; the mark below
                    // still advances past it.
                    Serilog.Log.Error(e.ToString());
                }
                if (long.TryParse(meta.uSnChanged, out lastUsnChanged))
                    UpdateLastUsnChanged(lastUsnChanged);

            }
        }

        /// <summary>
        /// Matches one group against existing people and routes it. If the lookup reports a
        /// failure, the group is dropped and the error stays in errorsList.
        /// </summary>
        public async Task ProcessMultiResults(List<Dictionary<string, IEnumerable<object>>> items, List<string> errorsList, IEnumerable<GenericInfo> applications, long lastUsnChanged)
        {
            var peopleFromLdapInfoTuple = await GlobalContext.GlobalContext.GetPeopleFromLdapInfoAsync(items).ReportError(errorsList);
            if (!peopleFromLdapInfoTuple.Item1)
            {
                var peopleFromLdapInfo = peopleFromLdapInfoTuple.Item2;
                // The three filters are deferred LINQ queries, so each Count() and foreach re-runs
                // them. An existing person is updated unless the entry is marked deleted; a
                // disabled entry with no person is not added, while an existing one still goes to
                // the update set.
                var updatePeople = peopleFromLdapInfo.Where(x => x.Item1 != null && !FieldsHelper.CheckForDeletion(x.Item2)); //Has changed enough to worry about
                // During a deletion command every matched existing person is deleted whether or
                // not the entry is marked deleted, and the add and update branches below are
                // skipped.
                var deletedPeople = Command && CommandsModel.Delete ? peopleFromLdapInfo.Where(x => x.Item1 != null) : peopleFromLdapInfo.Where(x => x.Item1 != null && FieldsHelper.CheckForDeletion(x.Item2));
                var newPeople = peopleFromLdapInfo.Where(x => x.Item1 == null && !FieldsHelper.CheckForDeletion(x.Item2) && !FieldsHelper.CheckForDisabled(x.Item2));
                IEnumerable<BadgeTypeInfo> allBadgeTypes = null;
                List<AccessLevelInfo> allAccessLevels = null;
                // Badge types and access levels are fetched once per group and only when there is
                // add or update work to use them.
                if (newPeople.Count() + updatePeople.Count() > 0 &&
                    !(Command && CommandsModel.Delete)
                    )
                {
                    allBadgeTypes = await GlobalContext.GlobalContext.GetAllBadgeTypes();
                    allAccessLevels = await GlobalContext.GlobalContext.GetAllAccessLevels();
                }
                if (newPeople.Count() > 0 &&
                    !(Command && CommandsModel.Delete)
                    )
                {
                    Serilog.Log.Warning($"{SyncOption.CommonName} {RunningCommandKey} | New: {newPeople.Count()}");
                    await BatchAddPeople(newPeople, errorsList, applications, lastUsnChanged, allBadgeTypes, allAccessLevels).ConfigureAwait(false);
                }
                if (updatePeople.Count() > 0 &&
                    !(Command && CommandsModel.Delete)
                    ) //Has changed enough to worry about
                {
                    Serilog.Log.Warning($"{SyncOption.CommonName} {RunningCommandKey} | Update: {updatePeople.Count()}");
                    await UpdatePeople(updatePeople, errorsList,applications, lastUsnChanged, allBadgeTypes, allAccessLevels).ConfigureAwait(false);
                }
                if (deletedPeople.Count() > 0)
                {
                    Serilog.Log.Warning($"{SyncOption.CommonName} {RunningCommandKey} | Delete: {deletedPeople.Count()}");
                    // Users are listed once per group; a user is deleted along with the person
                    // when one of its object links points at the person's key.
                    var users = await GlobalContext.GlobalContext.GetClient().GetUsersAsync(GlobalContext.GlobalContext.CurrentInstance);
                    foreach (var person in deletedPeople)
                    {
                        Serilog.Log.Warning(SyncOption.CommonName + " " + RunningCommandKey +" | Deleting: " + person.Item1.CommonName);
                        try
                        {
                            var user = users.Where(x => x.ObjectLinks.Select(s => s.LinkedObjectKey).Contains(person.Item1.Key)).FirstOrDefault();
                            if (user != null)
                            {
                                await GlobalContext.GlobalContext.GetClient().DeleteUserAsync(user).ConfigureAwait(false);
                            }

                            await GlobalContext.GlobalContext.DeletePersonAsync(person.Item1).ConfigureAwait(false);
                            // The mark advances only after both deletions succeed; a failure is
                            // logged and the next person is tried.
                            if (long.TryParse(PersonMetaData.GetPersonMetaDataFromProperties(person.Item2).uSnChanged, out lastUsnChanged))
                                UpdateLastUsnChanged(lastUsnChanged);
                       
                        }
                        catch (Exception e)
                        {
                            Serilog.Log.Error(e, SyncOption.CommonName + " " + RunningCommandKey+ " | Could not Delete " + person.Item1.CommonName);
                        }
                    }
                }
            }
        }
    }
}
