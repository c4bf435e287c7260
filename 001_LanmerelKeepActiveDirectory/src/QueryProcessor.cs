/*
 * Reads directory data over LDAP in two ways: a paged searcher query that returns matching
 * entries, deleted ones included, as case-insensitive attribute dictionaries, and a DirSync pass
 * configured from a query-info object. StartQueryAsync runs its blocking search on a thread-pool
 * thread and hands back a task that completes, cancels or faults through a TaskCompletionSource.
 * DirSyncRun builds a DirSync helper and awaits its change list, using the command flag and stored
 * metadata to decide how the pass runs. MandatoryFields is used only by the searcher path.
 */
using Lanmerel.Keep.ActiveDirectory.Helpers;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.ActiveDirectory
{
    public static class QueryProcessor
    {
        /// <summary>
        /// Requested on every searcher query alongside the mapped and application attributes, so
        /// change, identity, deletion, address and account-control values come back even when no
        /// mapping names them.
        /// </summary>
        readonly static string[] MandatoryFields = new string[]
        {
            "usnChanged",
            "whenchanged",
            "objectGuid",
            "entryUUID",
            "isDeleted",
            "streetaddress",
            "postalcode",
            "st",
            "l",
            "co",
            "c",
            "userAccountControl",
        };
        /// <summary>
        /// This function runs the filtering on the entry in a thread pool thread, and then returns the response.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="query"></param>
        /// <param name="mappings"></param>
        /// <param name="applicationAttributes"></param>
        /// <param name="pageSize"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns result of the query</returns>
        public static Task<List<Dictionary<string, IEnumerable<object>>>> StartQueryAsync(
                    DirectoryEntry entry,
                    string query,
                    Dictionary<string, string> mappings,
                    string[] applicationAttributes,
                    int pageSize = 200,
                    CancellationToken cancellationToken = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<List<Dictionary<string, IEnumerable<object>>>>();
            Task.Run(() =>
            {
                List<Dictionary<string, IEnumerable<object>>> users = new List<Dictionary<string, IEnumerable<object>>>();

                try
                {
                    // Union is case-sensitive, so "whenChanged" from a mapping and "whenchanged"
                    // from MandatoryFields would both be requested.
                    using (var ldapConnection = new DirectorySearcher(entry,
                        query, mappings.Values.Where(x => !string.IsNullOrEmpty(x))
                                              .Union(MandatoryFields)
                                              .Union(applicationAttributes).Distinct().ToArray()))
                    {
                        ldapConnection.CacheResults = false;
                        // Tombstone includes deleted objects in the results, and the isDeleted
                        // attribute in the mandatory list tells them apart.
                        ldapConnection.Tombstone = true;
                        ldapConnection.PageSize = pageSize;
                        // Ascending usnchanged order returns entries from the oldest change to the
                        // newest.
                        ldapConnection.Sort = new SortOption("usnchanged", SortDirection.Ascending);
                        using (var results = ldapConnection.FindAll())
                        {
                            foreach (SearchResult searchEntry in results)
                            {

                                // Checked once per result, so cancellation takes effect between
                                // entries, not inside FindAll or a page fetch.
                                cancellationToken.ThrowIfCancellationRequested();


                                // The JSON round trip turns the ResultPropertyCollection into a
                                // plain name-to-values dictionary.
                                var properties = JsonConvert.DeserializeObject<Dictionary<string, IEnumerable<object>>>(JsonConvert.SerializeObject(searchEntry.Properties));

                                // The copy uses a case-insensitive comparer, so "objectGuid" finds
                                // the value whether the server returned "objectguid" or another
                                // casing.
                                users.Add(new Dictionary<string, IEnumerable<object>>(properties, StringComparer.InvariantCultureIgnoreCase));
                            }
                        }
                    }
                    tcs.TrySetResult(users);
                }
                catch (OperationCanceledException)
                {
                    tcs.TrySetCanceled();
                }
                catch (Exception e)
                {
                    // The bind password is not part of this log entry.
                    Log.Error(e, "Exception in running query {query}, {path}, {username}, {AuthenticationType}, ", query, entry.Path, entry.Username, entry.AuthenticationType);
                    tcs.TrySetException(e);
                }
            });

            // Returned at once; Task.Run's own task is not awaited, so every outcome reaches
            // callers only through tcs.
            return tcs.Task;
        }

        public async static Task<List<Dictionary<string, IEnumerable<object>>>> DirSyncRun(LdapQueryInfo SyncOption, string[] applicationAttributes, bool command = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            string OrgUnitGUID = SyncOption.Query;

            var dirSync = new DirSync(SyncOption.UserName, SyncOption.Password, DirectoryEntryHelper.ParseHostName(SyncOption.HostName, SyncOption.Port, SyncOption.BindPath));
            // A command run is never incremental.
            bool Incremental = !command;
            bool IsApplicationMetaDataNULLorEMPTY = true;
            // The flag stays true when metadata is null or command is set; otherwise it becomes
            // false when one entry's Application equals the DirSync cookie name, and
            // SingleOrDefault throws if two entries match.
            if (SyncOption.Metadata != null && !command)
                IsApplicationMetaDataNULLorEMPTY = SyncOption.Metadata?.SingleOrDefault(x => x.Application == dirSync.CookieName) == null;

            return await dirSync.GetSynchedChanges(OrgUnitGUID, Incremental, SyncOption, applicationAttributes, IsApplicationMetaDataNULLorEMPTY, cancellationToken);
        }
    }
}
