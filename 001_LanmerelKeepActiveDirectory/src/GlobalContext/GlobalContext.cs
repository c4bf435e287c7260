/*
 * Wraps one logged-in web API client for an LDAP sync service and exposes the lookups and updates
 * that service performs. SetupWebClient must succeed first: it logs in and stores the client, the
 * current instance and the event publisher URL in static state. It also starts a background loop
 * that renews the login token until the stored cancellation token fires. People are matched to
 * LDAP entries through monikers in the "LDAP" namespace, built from objectguid or else entryuuid.
 * New people are assembled from the Add...ToList builders, while UpdatePersonMultiLevelFields runs
 * the per-area update steps in a fixed order. Events are published fire-and-forget, with at most
 * 50 in flight.
 */
using Lanmerel.Keep.ActiveDirectory.Helpers;
using Lanmerel.Keep.ActiveDirectory.Models;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.ActiveDirectory.GlobalContext
{
    /// <summary>
    /// All state is static, so the process holds a single session, and a reset through
    /// SetupWebClient replaces it for every caller at once.
    /// </summary>
    public static class GlobalContext
    {
        /// <summary>
        /// Reads the badge types of the instance captured at setup. Callers can pass the result as
        /// allBadgeTypes to the card and badge-type methods, so that names are resolved from memory
        /// instead of by paging the server.
        /// </summary>
        public static async Task<IEnumerable<BadgeTypeInfo>> GetAllBadgeTypes()
        {
            return await Client.GetBadgeTypesAsync(CurrentInstance)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Assigned by SetupWebClient and set to null on reset or on a failed login. Every wrapper
        /// below calls through it directly, so they all need a successful setup first.
        /// </summary>
        private static Client Client { get; set; }

        /// <summary>
        /// Lets SetupWebClient return early on repeat calls. It is also checked by the LDAP-person
        /// lookups, which throw InvalidOperationException when it is false.
        /// </summary>
        private static bool IsAuthenticated { get; set; }

        /// <summary>
        /// Filled after login; it stays null when the system-info or instance request fails. Most
        /// wrappers pass it straight to the server, and GetFolderByKey refuses to run while it is
        /// null.
        /// </summary>
        public static InstanceInfo CurrentInstance { get; private set; }

        public static readonly string LdapNameSpace = "LDAP";

        /// <summary>
        /// Caps concurrent PublishEvent sends at 50; further publishes block inside their own
        /// Task.Run until a slot is released.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(50);

        /// <summary>
        /// Copied from SetupWebClient on a successful login. Cancelling it ends the refresh loop
        /// and interrupts semaphore waits in PublishEvent; the default token never cancels, so the
        /// loop then runs for the life of the process.
        /// </summary>
        private static CancellationToken Token { get; set; }

        /// <summary>
        /// Taken from the server's system info during setup; stays at its previous value if that
        /// request throws.
        /// </summary>
        public static string EventPublisherUrl { get; set; } = null;

        private static readonly string ALREADY_CONNECTED = "WebClient is already setup";
        private static readonly string NOT_AUTHENTICATED = "WebClient is not Authenticated";
        private static readonly string NO_CURRENT_INSTANCE = "Current instance is null";

        /// <summary>
        /// Exposes the shared client for calls not wrapped here; it is null before setup and after
        /// a failed login.
        /// </summary>
        public static Client GetClient()
        {
            return Client;
        }

        /// <summary>
        /// A repeat call returns true at once unless resetClient is set; a reset needs an existing
        /// Client, because its FlurlClient is disposed first. A failed login ends the process, so
        /// the method returns false only if Environment.Exit does not terminate it.
        /// </summary>
        public static async Task<bool> SetupWebClient(string serverAddress, string instance, string username, string password, bool resetClient = false, CancellationToken token = default)
        {
            if (resetClient)
            {
                IsAuthenticated = false;
                Client.FlurlClient.Dispose();
                Client = null;
            }
            else if (IsAuthenticated)
            {
                return true;
            }

            if (Client != null && IsAuthenticated)
            {
                throw new InvalidOperationException(ALREADY_CONNECTED);
            }

            // The exception names the first empty argument, checked in the order server, instance,
            // username, password; with username and password both empty it reports "username".
            if (new[] { serverAddress, instance, username, password }.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentNullException(string.IsNullOrEmpty(serverAddress)
                    ? nameof(serverAddress) : string.IsNullOrEmpty(instance)
                        ? nameof(instance) : string.IsNullOrEmpty(username) ? nameof(username) : nameof(password));
            }

            Client = new Client(serverAddress, null, null );
            // Only the first element of the login result is used, as the success flag.
            IsAuthenticated = (await Client.LoginAsync(instance, username, password)).Item1;

            if (IsAuthenticated)
            {
                try
                {
                    // System info is read before the instance; if that first call throws, the
                    // instance request is skipped and CurrentInstance ends up null.
                    EventPublisherUrl = (await Client.GetSysInfo()).EventPublisherUrl;
                    CurrentInstance = await Client.GetCurrentInstanceAsync();
                }
                catch (FailedOutcomeException x) when (x.HttpStatus == HttpStatusCode.NotFound || x.HttpStatus == HttpStatusCode.Forbidden
                    || x.InnerException is AggregateException)
                {
                    // Not-found, forbidden or an inner AggregateException leave the session logged
                    // in with no current instance and log nothing.
                    CurrentInstance = null;
                }
                catch (Exception e)
                {
                    // Any other failure is logged as a warning, but login still counts as
                    // successful.
                    Log.Warning(e.ToString());
                    CurrentInstance = null;
                }

                // The token must be stored before RefreshToken starts, because the loop reads
                // Token on every pass.
                Token = token;
                // Each call to RefreshToken starts another loop; setup calls it once per
                // successful login.
                RefreshToken();
            }
            else
            {
                // The failed client is disposed and dropped before exit, so GetClient would return
                // null in the brief window before shutdown.
                Client.FlurlClient.Dispose();
                Client = null;
                Log.Error("Ldap Service Failed to Login To the API - Service Turning Off");
                // Waits up to 50 ms on the token stored by an earlier setup (Token is only
                // assigned on success), giving the log a moment to flush; it returns early if that
                // token is already cancelled.
                Token.WaitHandle.WaitOne(50);
                // Exit code 1 marks a login failure; the refresh loop uses 2 for a failed refresh.
                Environment.Exit(1);
            }

            return IsAuthenticated;
        }

        /// <summary>
        /// Runs as a background task and returns immediately. Each pass sleeps until two minutes
        /// before the token expires, then calls RefreshAsync and recomputes from the new expiry.
        /// For example, expiry 30 minutes away gives a 28-minute wait; expiry 1 minute away gives
        /// −1 minute, so it refreshes at once and loops.
        /// </summary>
        public static void RefreshToken()
        {
            Task.Run(async () =>
            {
                while (!Token.IsCancellationRequested)
                {
                    try
                    {
                        var expiryTime = Client.TokenResponse.ExpiresUtc;
                        // Computed from ExpiresUtc against DateTime.UtcNow, so both sides are UTC.
                        var refreshTime = expiryTime.Subtract(DateTime.UtcNow) - TimeSpan.FromMinutes(2);

                        if (refreshTime < TimeSpan.Zero)
                        {
                            await Client.RefreshAsync();
                            // Skips the wait so the next pass reads the expiry set by the refresh
                            // just made.
                            continue;
                        }
                        else if (refreshTime > TimeSpan.MaxValue)
                        {
                            refreshTime = TimeSpan.MaxValue;
                        }

                        // WaitOne returns true when the token is cancelled, which skips the
                        // refresh and lets the while condition end the loop. A TimeSpan over about
                        // 24.8 days makes WaitOne throw ArgumentOutOfRangeException, which goes to
                        // the general catch and retries two minutes later.
                        if (!Token.WaitHandle.WaitOne(refreshTime))
                        {
                            await Client.RefreshAsync();
                        }
                    }
                    catch (FailedOutcomeException x) when (x.HttpStatus == HttpStatusCode.NotFound || x.HttpStatus == HttpStatusCode.Forbidden
                        || x.HttpStatus == HttpStatusCode.Unauthorized || x.HttpStatus == HttpStatusCode.MethodNotAllowed)
                    {
                        // Not-found, forbidden, unauthorized and method-not-allowed on refresh end
                        // the service with exit code 2 after a 50 ms pause.
                        Log.Error(x, "Ldap Service Failed to Refresh Token Response");
                        Token.WaitHandle.WaitOne(50);
                        Environment.Exit(2);
                        Token.WaitHandle.WaitOne(TimeSpan.FromMinutes(2));
                    }
                    catch (Exception e)
                    {
                        // Other refresh errors, such as network faults, are logged and retried
                        // after two minutes; cancellation cuts the pause short.
                        Log.Error(e, "Ldap Service Failed to Refresh Token Response");
                        Token.WaitHandle.WaitOne(TimeSpan.FromMinutes(2));
                    }
                }
            });
        }

        /// <summary>
        /// Sends the key as a one-element batch and casts the results to T; an empty or null result
        /// gives default(T), otherwise the first item.
        /// </summary>
        public static async Task<T> GetById<T>(string key)
        {
            var result = await Client.GetByIdsAsync(new[] { key }).AsType<T>();

            if (result == null || !result.Any())
                return default(T);
            else
                return result.First();
        }

        /// <summary>
        /// Looks up an app by its API key within the current instance.
        /// </summary>
        public static async Task<AppInfo> GetAppById(string key)
        {
            return await Client.GetAppByApiKeyAsync(CurrentInstance, key);
        }

        /// <summary>
        /// This gets a list of custom forms associated with a particular LdapQuery
        /// </summary>
        /// <param name="ldapQuery"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<GenericInfo>> GetCustomFormsForLdapQuery(LdapQueryInfo ldapQuery)
        {
            // A null query, a failed request and a duplicate-key error all give null rather than
            // an empty sequence, so callers must null-check.
            if (ldapQuery == null)
            {
                return null;
            }
            try
            {
                // Returns only the keys of forms linked to the query; the full form objects come
                // from the instance-wide list below.
                var allApplicationsForLdapQuery = await Client.GetConnectedObjectsAsync(ldapQuery, "CustomForm").AsType<GenericInfo>();
                var applications = allApplicationsForLdapQuery;

                var allApplicationsInSystem = await Client.GetGenericsAsync(CurrentInstance, "CustomForm").ConfigureAwait(false);
                // Keeps the instance's copies of the linked forms: linked keys A and C against
                // instance forms A, B and C yield A and C. The Where is deferred, so it runs when
                // the caller enumerates, outside these catch blocks.
                return allApplicationsInSystem.Where(x => applications.Select(j => j.Key).Contains(x.Key));
            }
            catch (FailedOutcomeException x)
            {
                Log.Warning(x.ToString());
                return null;
            }
            catch (InvalidOperationException x)
            {
                Log.Warning(x.ToString());
                return null;
            }
        }

        /// <summary>
        /// Loads every custom form in the instance and picks the one with this key; null on an
        /// empty key, on a miss or on request failure.
        /// </summary>
        public static async Task<GenericInfo> GetCustomFormByKeyAsync(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            try
            {
                var allApplicationsInSystem = await Client.GetGenericsAsync(CurrentInstance, "CustomForm").ConfigureAwait(false);
                // SingleOrDefault throws InvalidOperationException when two forms share the key;
                // the catch below turns that into null.
                return allApplicationsInSystem.SingleOrDefault(x => x.Key == key);
            }
            catch (FailedOutcomeException x)
            {
                Log.Warning(x.ToString());
                return null;
            }
            catch (InvalidOperationException x)
            {
                Log.Warning(x.ToString());
                return null;
            }
        }

        /// <summary>
        /// Checks the key, then authentication, then the instance, and throws on the first that
        /// fails. It then pages through folder search results 1000 at a time until the key matches
        /// or a page comes back empty, returning null if none match.
        /// </summary>
        public static async Task<FolderInfo> GetFolderByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new NullReferenceException(nameof(key));
            }
            if (!IsAuthenticated)
            {
                throw new InvalidOperationException(NOT_AUTHENTICATED);
            }
            if (CurrentInstance == null)
            {
                throw new NullReferenceException(NO_CURRENT_INSTANCE);
            }

            int page = 0;
            while (true)
            {
                // The instance itself is returned when its key is the one sought, without any
                // search.
                if (CurrentInstance.Key == key)
                {
                    return CurrentInstance;
                }

                var searchResults = await Client.SearchAsync(CurrentInstance, "type:Folder", page, 1000, true, true);
                if (searchResults == null || !searchResults.Any())
                {
                    break;
                }
                // SingleOrDefault throws if one page holds two folders with this key.
                var foundFolder = searchResults.OfType<FolderInfo>().SingleOrDefault(x => x.Key == key);
                if (foundFolder != null)
                {
                    return foundFolder;
                }
                page++;
            }
            return null; //folder not found
        }

        /// <summary>
        /// Returns the first LdapAgent linked to the logged-in user, or null when none is linked.
        /// </summary>
        public static async Task<LdapAgentInfo> GetLdapAgentAsync()
        {
            var user = await Client.GetCurrentUserAsync();
            return (await Client.GetConnectedObjectsAsync(user, "LdapAgent").AsType<LdapAgentInfo>()).FirstOrDefault();
        }

        public static async Task<List<LdapQueryInfo>> GetLdapQueriesAsync(LdapAgentInfo agent)
        {
            // The queries are fetched from the server on each call and materialized into a list
            // for the caller.
            var allQueries = await Client.GetLdapQueriesForLdapAgentAsync(agent);
            return allQueries.ToList();
        }

        /// <summary>
        /// Unlike the cookie metadata calls below, these pass-throughs let server exceptions reach
        /// the caller.
        /// </summary>
        public static async Task UpdateLdapQueryLastUsnChanged(LdapQueryInfo ldapQuery, long lastUsnChanged)
        {
            await Client.UpdateLdapQueryLastUsnChanged(ldapQuery, lastUsnChanged);
        }

        public static async Task UpdateLdapQueryLastSyncTime(LdapQueryInfo ldapQuery, DateTime lastSyncTime)
        {
            await Client.UpdateLdapQueryLastSyncTime(ldapQuery, lastSyncTime);
        }

        public static async Task PingAgentAsync(LdapAgentInfo agent)
        {
            await Client.UpdateLdapAgentLastPing(agent);
        }

        /// <summary>
        /// Stores the cookie under the query's metadata, keyed by cookieName. Every exception is
        /// swallowed and logged only at Information level, so the caller cannot tell whether it was
        /// saved.
        /// </summary>
        public static async Task SetCookieMetaData(LdapQueryInfo ldapQuery, string cookieName, CookieMetaData cookieMetaData)
        {
            try
            {
                await Client.SetMetadataAsync(ldapQuery, cookieName, cookieMetaData);
            }
            catch (Exception ex)
            {
                Log.Information($"Set MetaData Exception: {ex}");
            }
        }

        /// <summary>
        /// Removes the metadata entry that SetCookieMetaData wrote; failures are swallowed the same
        /// way.
        /// </summary>
        public static async Task ClearCookieMetaData(LdapQueryInfo ldapQuery, string cookieName)
        {
            try
            {
                await Client.RemoveMetadataAsync(ldapQuery, cookieName);
            }
            catch (Exception ex)
            {
                Log.Information($"Remove MetaData Exception: {ex}");
            }
        }

        /// <summary>
        /// Returns the first objectguid value as text, otherwise the first entryuuid value,
        /// otherwise "". Key lookup uses the passed dictionary's own comparer. No server call is
        /// made, but the method still throws when not authenticated.
        /// </summary>
        public static string GetPossibleNickname(Dictionary<string, IEnumerable<object>> ldapInfo)
        {
            if (!IsAuthenticated)
            {
                throw new InvalidOperationException(NOT_AUTHENTICATED);
            }
            var nickname = "";
            try
            {
                if (ldapInfo.TryGetValue("objectguid", out IEnumerable<object> guid) && guid.Any())
                {
                    nickname = guid.First().ToString();
                }
                else if (ldapInfo.TryGetValue("entryuuid", out IEnumerable<object> uuid) && uuid.Any())
                {
                    nickname = uuid.First().ToString();
                }
            }
            catch (FailedOutcomeException x) when (x.HttpStatus == HttpStatusCode.NotFound)
            {
                return "";
            }
            return nickname;
        }

        /// <summary>
        /// Resolves the entry's identifier to a person by moniker in the LDAP namespace; returns
        /// null when the entry has no identifier or the server answers not-found.
        /// </summary>
        public static async Task<PersonInfo> GetPersonFromLdapInfoAsync(Dictionary<string, IEnumerable<object>> ldapInfo)
        {
            PersonInfo person = null;
            if (!IsAuthenticated)
            {
                throw new InvalidOperationException(NOT_AUTHENTICATED);
            }
            try
            {
                var nickname = GetPossibleNickname(ldapInfo);
                if (nickname != "")
                {
                    person = await Client.GetByMonikerAsync<PersonInfo>(LdapNameSpace, nickname).ConfigureAwait(false);
                }
            }
            catch (FailedOutcomeException x) when (x.HttpStatus == HttpStatusCode.NotFound)
            {
                return null;
            }
            return person;
        }

        /// <summary>
        /// Collects identifiers for all entries and fetches the people in one moniker batch;
        /// entries without an identifier are skipped. With no identifiers at all, it returns an
        /// empty list without a server call.
        /// </summary>
        public static async Task<List<PersonInfo>> GetPeopleBatchAsync(List<Dictionary<string, IEnumerable<object>>> ldapInfo)
        {
            var people = new List<PersonInfo>();
            var nicknames = new List<string>();

            foreach (var entry in ldapInfo)
            {
                var nickname = GetPossibleNickname(entry);
                if (nickname != "")
                {
                    nicknames.Add(nickname);
                }
            }

            var batchGetFailed = false;
            try
            {
                if (nicknames.Count > 0)
                {
                    var personInfos = await Client.GetByMonikersAsync<PersonInfo>(LdapNameSpace, nicknames.ToArray()).ConfigureAwait(false);
                    people = (List<PersonInfo>)personInfos;
                }
            }
            catch (FailedOutcomeException t)
            {
                // On a failed batch, the people are looked up again one by one through
                // GetPersonFromLdapInfoAsync, and any not found are left out.
                Log.Warning(t, "Now Searching for each Person Individually.");
                batchGetFailed = true;
            }

            if (batchGetFailed)
            {
                try
                {
                    people.Clear();
                    foreach (var entry in ldapInfo)
                    {
                        var nickname = GetPossibleNickname(entry);
                        var person = await GetPersonFromLdapInfoAsync(entry).ConfigureAwait(false);
                        if (person != null)
                        {
                            people.Add(person);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                    // A failure during the one-by-one fallback turns the whole result into null.
                    people = null;
                }
            }

            return people;
        }

        /// <summary>
        /// Pairs each LDAP entry that has an identifier with its identifier and the matching person
        /// from one batch lookup, using null when no person matched. Entries without objectguid or
        /// entryuuid are left out of the result.
        /// </summary>
        public static async Task<List<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>>> GetPeopleFromLdapInfoAsync(List<Dictionary<string, IEnumerable<object>>> ldapInfo)
        {
            var allInfo = new List<Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>>();
            var PersonsFromBatch = new List<PersonInfo>();

            if (!IsAuthenticated)
            {
                throw new InvalidOperationException(NOT_AUTHENTICATED);
            }

            try
            {
                PersonsFromBatch = await GetPeopleBatchAsync(ldapInfo).ConfigureAwait(false);
                foreach (var entry in ldapInfo)
                {
                    try
                    {
                        var nickname = GetPossibleNickname(entry);
                        if (nickname != "")
                        {
                            PersonInfo person = null;
                            if (PersonsFromBatch.Count > 0)
                            {
                                // A person matches when any of their monikers has this nickname;
                                // the namespace is not compared.
                                person = PersonsFromBatch.Where(x => x.Monikers.Select(y => y.Nickname).Contains(nickname)).FirstOrDefault();
                            }

                            var tuple = new Tuple<PersonInfo, Dictionary<string, IEnumerable<object>>, string>(person, entry, nickname);
                            allInfo.Add(tuple);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.ToString());
                        // An error on any single entry abandons the whole result and returns null.
                        return null;
                    }
                }

            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception whose message is the full text of the original, so
                // the original exception type is not kept.
                throw new Exception(e.ToString());
            }
            return allInfo;
        }

        /// <summary>
        /// Creates the person, then records each created card's display number (as both key and
        /// value) in "LDAP.Cards" metadata. That record is how GetLDAPCreatedCards and DeleteCards
        /// later tell service-created cards apart. ToDictionary throws if two cards share a display
        /// number.
        /// </summary>
        public static async Task<PersonInfo> AddNewPersonAsync(FolderInfo folder, PersonInfo person)
        {
            var newPerson = await Client.AddPersonAsync(folder, person).ConfigureAwait(false);
            if (newPerson.CardAssignments.Any())
            {
                var encodedCardCardMetaData = newPerson.CardAssignments.ToDictionary(x => x.DisplayCardNumber, y => y.DisplayCardNumber.ToString());
                await Client.SetMetadataAsync(newPerson, "LDAP.Cards", encodedCardCardMetaData);
            }
            return newPerson;
        }

        /// <summary>
        /// Returns the server's count from the batch add; conflicts get an extra warning, and all
        /// failures still reach the caller.
        /// </summary>
        public static async Task<int> AddNewPeopleAsync(FolderInfo folder, List<PersonInfo> people)
        {
            try
            {
                return await Client.AddPeopleBatchAsync(folder, people.ToArray()).ConfigureAwait(false);
            }
            catch (FailedOutcomeException t)
            {
                if (t.HttpStatus == HttpStatusCode.Conflict)
                {
                    Log.Warning("Http Status Code 409 encountered. Conflict in Batch Add Occurred.");
                    throw t;
                }
                throw t;
            }
        }

        /// <summary>
        /// Uses the same objectguid-then-entryuuid order as GetPossibleNickname, so the moniker
        /// written is the one later lookups search for. Throws InvalidOperationException when the
        /// entry has neither.
        /// </summary>
        public static async Task SetMoninkerAsync(PersonInfo person, Dictionary<string, IEnumerable<object>> properties)
        {
            if (properties.TryGetValue("objectguid", out IEnumerable<object> guid) && guid.Any())
            {
                await Client.SetMonikerAsync(person, new MonikerItem { Namespace = LdapNameSpace, Nickname = guid.First().ToString() }).ConfigureAwait(false);
            }
            else if (properties.TryGetValue("entryuuid", out IEnumerable<object> uuid) && uuid.Any())
            {
                await Client.SetMonikerAsync(person, new MonikerItem { Namespace = LdapNameSpace, Nickname = uuid.First().ToString() }).ConfigureAwait(false);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        public static async Task UpdatePersonAsync(PersonInfo person)
        {
            await Client.UpdatePersonAsync(person).ConfigureAwait(false);
        }

        public static async Task UpdateMetaDataAsync(PersonInfo person, Dictionary<string, IEnumerable<object>> properties)
        {
            // The literal "LDAP" equals LdapNameSpace, so both overloads write to the same
            // metadata application.
            await Client.SetMetadataAsync(person, "LDAP", PersonMetaData.GetPersonMetaDataFromProperties(properties)).ConfigureAwait(false);
        }

        public static async Task UpdateMetaDataAsync(PersonInfo person, PersonMetaData meta)
        {
            await Client.SetMetadataAsync(person, LdapNameSpace, meta).ConfigureAwait(false);
        }

        public static async Task DeletePersonAsync(PersonInfo person)
        {
            await Client.DeletePersonAsync(person).ConfigureAwait(false);
        }

        public static async Task AddAddress(PersonInfo person, AddressInfo address)
        {
            await Client.AddAddressAsync(person, address).ConfigureAwait(false);
        }

        public static async Task UpdateAddress(AddressInfo address)
        {
            await Client.UpdateAddressAsync(address).ConfigureAwait(false);
        }

        public static async Task DeleteAddress(AddressInfo address)
        {
            await Client.DeleteAddressAsync(address);
        }

        /// <summary>
        /// Builds the address list for a new person from the LDAP entry. Each mapping value names
        /// the LDAP attribute to read, except HomeAddress, whose value only switches the step on
        /// while GetMailingAddress reads the properties itself. Items are added in a fixed order
        /// (email, home address, home, work, mobile phone), and empty values are skipped.
        /// </summary>
        public static List<AddressInfo> AddAddressInfosToList(Dictionary<string, string> mapping, Dictionary<string, IEnumerable<object>> properties)
        {
            var newAddresses = new List<AddressInfo>();

            // Mapping keys are matched with the caller's dictionary comparer; only
            // UpdatePersonMultiLevelFields makes it case-insensitive first.
            if (mapping.TryGetValue("Email", out string personEmailValue) && !string.IsNullOrWhiteSpace(personEmailValue))
            {
                var mappedEmail = FieldsHelper.GetSingleValue<string>(personEmailValue, properties);
                if (!string.IsNullOrEmpty(mappedEmail))
                {
                    newAddresses.Add(new EmailAddressInfo { MailTo = mappedEmail, Type = "Work" });
                }
            }
            if (mapping.TryGetValue("HomeAddress", out string homeAddressValue) && !string.IsNullOrWhiteSpace(homeAddressValue))
            {
                var mailingAddress = FieldsHelper.GetMailingAddress(properties);
                if (AddressHelper.VerifyNotEmpty(mailingAddress))
                {
                    newAddresses.Add(mailingAddress);
                }
            }
            if (mapping.TryGetValue("HomePhone", out string homePhoneValue) && !string.IsNullOrWhiteSpace(homePhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(homePhoneValue, properties);
                if (!string.IsNullOrEmpty(mappedPhone))
                {
                    newAddresses.Add(new PhoneInfo { Type = "Home", Number = mappedPhone });
                }
            }
            if (mapping.TryGetValue("WorkPhone", out string workPhoneValue) && !string.IsNullOrWhiteSpace(workPhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(workPhoneValue, properties);
                if (!string.IsNullOrEmpty(mappedPhone))
                {
                    newAddresses.Add(new PhoneInfo { Type = "Work", Number = mappedPhone });
                }
            }
            if (mapping.TryGetValue("Mobile", out string mobilePhoneValue) && !string.IsNullOrWhiteSpace(mobilePhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(mobilePhoneValue, properties);
                if (!string.IsNullOrEmpty(mappedPhone))
                {
                    newAddresses.Add(new PhoneInfo { Type = "Mobile", Number = mappedPhone });
                }
            }

            return newAddresses;
        }

        /// <summary>
        /// With an EnableCards mapping, the LDAP value decides: "true"/"false" in any case parse as
        /// booleans, the exact lowercase "enabled" counts as enabled, and anything else or an empty
        /// value disables. For example, "True" enables, "Enabled" disables. Without that mapping,
        /// cards are disabled when bit value 2 of userAccountControl is set and retainCards is
        /// false: 514 &amp; 2 = 2 disables, 512 &amp; 2 = 0 does not, and a null value counts as 0.
        /// </summary>
        private static bool DisableCards(Dictionary<string, string> mapping, Dictionary<string, IEnumerable<object>> properties, bool retainCards)
        {
            bool isDisabled;
            if (mapping.TryGetValue("EnableCards", out string personCardsEnabledValue) && !string.IsNullOrWhiteSpace(personCardsEnabledValue))
            {
                var mappedEnableCards = FieldsHelper.GetSingleValue<object>(personCardsEnabledValue, properties)?.ToString();
                if (!string.IsNullOrEmpty(mappedEnableCards))
                {
                    if (bool.TryParse(mappedEnableCards, out bool isEnabled))
                    {
                        isDisabled = !isEnabled;
                    }
                    else
                    {
                        isDisabled = !mappedEnableCards.Equals("enabled");
                    }
                }
                else
                {
                    isDisabled = true;
                }
            }
            else
            {
                isDisabled = (FieldsHelper.GetSingleValue<long?>("userAccountControl", properties).GetValueOrDefault() & 2L) != 0L && !retainCards;
            }

            return isDisabled;
        }

        /// <summary>
        /// With a list passed in, the name is looked up there only, and a miss returns null with no
        /// server query. With no list, badge-type search pages of 1000 are scanned until a name
        /// matches or an empty page ends the search. A blank name returns null.
        /// </summary>
        private static async Task<BadgeTypeInfo> GetBadgeTypeToAssign(string badgeTypeName, IEnumerable<BadgeTypeInfo> allBadgeTypes)
        {
            BadgeTypeInfo badgeTypeToAssign = null;
            int page = 0;
            if (!string.IsNullOrWhiteSpace(badgeTypeName))
            {
                badgeTypeToAssign = allBadgeTypes?.FirstOrDefault(x => x.CommonName == badgeTypeName);
                if (allBadgeTypes == null && badgeTypeToAssign == null)
                {
                    do
                    {
                        var allBadgeTypesForPageBaseType =
                            await Client.SearchAsync(CurrentInstance, "type:BadgeType", page, 1000).ConfigureAwait(false);

                        if (!allBadgeTypesForPageBaseType.Any())
                        {
                            break;
                        }

                        // Each page replaces the previous one; only the current page is searched
                        // for the name.
                        allBadgeTypes = allBadgeTypesForPageBaseType.OfType<BadgeTypeInfo>();

                        page++;

                        // CommonName is compared with ==, so a match needs the exact case.
                        badgeTypeToAssign = allBadgeTypes.FirstOrDefault(x => x.CommonName == badgeTypeName);
                    }
                    while (badgeTypeToAssign == null);
                }
            }

            return badgeTypeToAssign;
        }

        /// <summary>
        /// Builds the card assignments for a new person. LDAP values are parsed to numbers with
        /// duplicates and non-numeric entries dropped, keeping first-seen order:
        /// ["123","abc","123","45"] gives 123 and 45. Every card gets the same disabled flag, PIN
        /// and expiry. The badge type is resolved whenever it is mapped, even when no cards result.
        /// </summary>
        public static async Task<List<CardAssignmentInfo>> AddCardAssignmentInfosToList(Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties, bool retainCards = false, IEnumerable<BadgeTypeInfo> allBadgeTypes = null)
        {
            var newCardAssignments = new List<CardAssignmentInfo>();
            var cardnumbersToAdd = new List<long>();
            // Computed once so that every card in this batch shares the same enabled state.
            var isDisabled = DisableCards(mapping, properties, retainCards);

            BadgeTypeInfo badgeTypeToAssign = null;
            if (mapping.TryGetValue("BadgeType", out string personBadgeTypeValue) && !string.IsNullOrWhiteSpace(personBadgeTypeValue))
            {
                var mappedBadgeTypeName = FieldsHelper.GetSingleValue<string>(personBadgeTypeValue, properties);
                badgeTypeToAssign = await GetBadgeTypeToAssign(mappedBadgeTypeName, allBadgeTypes);
            }

            if (mapping.TryGetValue("CardAssignments", out string cardAssignmentValue) && !string.IsNullOrWhiteSpace(cardAssignmentValue))
            {
                var cardAssignments = FieldsHelper.GetValues<object>(cardAssignmentValue, properties);
                if (cardAssignments != null)
                {
                    foreach (var entry in cardAssignments)
                    {
                        try
                        {
                            // long.Parse throws on text such as "abc"; the bare catch below simply
                            // skips that value.
                            var cardAssignmentValueInt = long.Parse(entry.ToString());
                            if (!cardnumbersToAdd.Contains(cardAssignmentValueInt))
                            {
                                cardnumbersToAdd.Add(cardAssignmentValueInt);
                            }
                        }
                        catch { continue; }
                    }

                    string pin = null;
                    if (mapping.TryGetValue("Pin", out string pinValue))
                    {
                        pin = FieldsHelper.GetSingleValue<string>(pinValue, properties);
                        // The PIN is kept as its original text only when it parses as a whole
                        // number, so "0042" stays "0042" and "12a" becomes null.
                        if (!long.TryParse(pin, out long pinLong))
                        {
                            pin = null;
                        }
                    }

                    foreach (var cardNumberToAdd in cardnumbersToAdd)
                    {
                        // Expiry takes the badge type's absolute date first, then now plus its
                        // sliding span, then a default of now plus 365 days when there is no badge
                        // type.
                        newCardAssignments.Add(new CardAssignmentInfo
                        {
                            DisplayCardNumber = cardNumberToAdd.ToString(),
                            EncodedCardNumber = cardNumberToAdd,
                            ActiveOn = DateTime.UtcNow,
                            ExpiresOn = badgeTypeToAssign?.AbsoluteExpiryDate
                                        ?? DateTime.UtcNow.Add(badgeTypeToAssign?.SlidingExpirySpan ?? TimeSpan.FromDays(365)),
                            PinCode = pin,
                            IsDisabled = isDisabled
                        });
                    }
                }
            }

            return newCardAssignments;
        }

        /// <summary>
        /// Builds one metadata item per custom form that has at least one attribute present in the
        /// LDAP entry. Values are read by the attribute name with spaces removed ("Employee Id"
        /// reads "EmployeeId") and stored under the form's naming convention. A form that fails is
        /// logged and skipped while the rest continue.
        /// </summary>
        public static List<MetadataItem> AddMetadataItemsToList(Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties, IEnumerable<GenericInfo> applications)
        {
            var customFormFields = new List<MetadataItem>();

            foreach (var application in applications)
            {
                try
                {
                    if (application == null)
                    {
                        continue;
                    }

                    var customFormsAttributes = CustomFormsHelper.GetCustomFormsAttributes(false, null,
                        new GenericInfo[] { application });
                    var namingConvention = CustomFormsHelper.GetCustomFormsNamingConvention(new GenericInfo[] { application });

                    if (!customFormsAttributes.Any())
                    {
                        continue;
                    }

                    // Only ApplicationName is read from the form's Values JSON; when it is blank,
                    // the form's CommonName names the metadata application instead.
                    var deserializedModel = JsonConvert.DeserializeAnonymousType(application.Values,
                        new { ApplicationName = "" });

                    // Case-insensitive keys mean two attributes that convert to the same name in
                    // different case share one slot.
                    var valuesJson = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    string safeAttr = "";

                    foreach (var customFormsAttribute in customFormsAttributes)
                    {
                        var mappedAttribute = FieldsHelper.GetSingleValue<object>(
                            customFormsAttribute.Replace(" ", ""), properties);
                        if (mappedAttribute != null)
                        {
                            safeAttr = CustomFormsHelper.ConvertToNamingConvention(customFormsAttribute, namingConvention);
                            // Remove before Add lets a later attribute overwrite an earlier one
                            // with the same converted name, where Add alone would throw.
                            valuesJson.Remove(safeAttr);
                            valuesJson.Add(safeAttr, mappedAttribute);
                        }
                    }

                    if (valuesJson.Count() > 0)
                    {
                        customFormFields.Add(new MetadataItem
                        {
                            Application = string.IsNullOrWhiteSpace(deserializedModel.ApplicationName) ? application.CommonName : deserializedModel.ApplicationName,
                            Values = JsonConvert.SerializeObject(valuesJson)
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning($"Failed to load Custom Forms: {ex}");
                }
            }

            return customFormFields;
        }

        /// <summary>
        /// Builds the object links for a new person. First come the LDAP-listed access levels, with
        /// any missing from the instance created on the server. Then come the badge type and the
        /// access levels linked to it, skipping any access level already linked by key.
        /// </summary>
        public static async Task<List<ObjectLinkItem>> AddObjectLinkItemsToList(Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties,
            IEnumerable<BadgeTypeInfo> allBadgeTypes = null,
            List<AccessLevelInfo> keepAccessLevels = null)
        {
            var objectLinkItems = new List<ObjectLinkItem>();

            BadgeTypeInfo badgeTypeToAssign = null;
            if (mapping.TryGetValue("AccessLevels", out string accessLevelValue) && !string.IsNullOrWhiteSpace(accessLevelValue))
            {
                var mappedAccessLevelNames = FieldsHelper.GetValues<string>(accessLevelValue, properties);
                if (mappedAccessLevelNames != null)
                {
                    if (!mapping.TryGetValue("AccessLevelFilter", out string accessLevelFilterValue) || string.IsNullOrWhiteSpace(accessLevelFilterValue))
                    {
                        accessLevelFilterValue = "";
                    }
                    // The filter is a case-sensitive substring test, and an empty filter keeps
                    // every name: filter "Door" turns ["Door A", "Lobby"] into ["Door A"].
                    mappedAccessLevelNames = mappedAccessLevelNames.Where(x => x.Contains(accessLevelFilterValue)).ToArray();
                    
                    if (keepAccessLevels == null)
                    {
                        // The fetched list is kept in the parameter, so the badge-type step below
                        // reuses it.
                        keepAccessLevels = (await Client.GetAccessLevelsAsync(CurrentInstance)).ToList();
                    }
                    if (keepAccessLevels != null && mappedAccessLevelNames != null)
                    {
                        // Except compares names exactly and also drops repeated names, so each
                        // missing level is created only once.
                        var aclsToAddToKeep = mappedAccessLevelNames
                            .Except(keepAccessLevels.Select(x => x.CommonName));

                        foreach (var aclName in aclsToAddToKeep)
                        {
                            var newKeepAccessLevel =
                                await Client.AddAccessLevelAsync(CurrentInstance, new AccessLevelInfo{CommonName = aclName})
                                    .ConfigureAwait(false);

                            // New levels are appended to the caller's list when one was passed, so
                            // later calls sharing that list see them without refetching.
                            keepAccessLevels.Add(newKeepAccessLevel);
                        }

                        // Every instance level whose name is listed gets linked, so two instance
                        // levels with the same name are both linked.
                        var aclsToAddToPerson = keepAccessLevels
                            .Where(x => mappedAccessLevelNames.FirstOrDefault(y => y == x.CommonName) != null);

                        foreach (var acl in aclsToAddToPerson)
                        {
                            objectLinkItems.Add(new ObjectLinkItem
                            {
                                CommonName = acl.CommonName,
                                LinkedObjectKey = acl.Key,
                                Relation = "AccessLevel"
                            });
                        }
                    }
                }
            }
            if (mapping.TryGetValue("BadgeType", out string personBadgeTypeValue) && !string.IsNullOrWhiteSpace(personBadgeTypeValue))
            {
                var mappedBadgeTypeName = FieldsHelper.GetSingleValue<string>(personBadgeTypeValue, properties);
                badgeTypeToAssign = await GetBadgeTypeToAssign(mappedBadgeTypeName, allBadgeTypes);
                if (badgeTypeToAssign != null)
                {
                    var accessLevelsToAssign = keepAccessLevels?
                        .Where(acl => badgeTypeToAssign.ObjectLinks
                            .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                    // The badge type's levels come from the server only when no level list is
                    // available at all.
                    if (accessLevelsToAssign == null)
                    {
                        accessLevelsToAssign = (await Client.GetConnectedObjectsAsync(badgeTypeToAssign, "AccessLevel"))
                            .OfType<AccessLevelInfo>();
                    }

                    objectLinkItems.Add(new ObjectLinkItem
                    {
                        CommonName = badgeTypeToAssign.CommonName,
                        LinkedObjectKey = badgeTypeToAssign.Key,
                        Relation = "BadgeType"
                    });
                    foreach (var acl in accessLevelsToAssign)
                    {
                        // Skips a level whose key is already linked, for example one that LDAP
                        // also listed directly, so the person never gets two links to it.
                        bool aclAdded = objectLinkItems.All(x => x.LinkedObjectKey != acl.Key);
                        if (aclAdded)
                        {
                            objectLinkItems.Add(new ObjectLinkItem
                            {
                                CommonName = acl.CommonName,
                                LinkedObjectKey = acl.Key,
                                Relation = "AccessLevel"
                            });
                        }
                    }
                }
            }

            return objectLinkItems;
        }

        /// <summary>
        /// Compares the LDAP photo with the person's "ID Photo" image and adds or replaces it only
        /// when the bytes differ. The flag passed in is returned unchanged or as true, so callers
        /// can chain it. Base64 decoding happens before the try, so invalid data throws to the
        /// caller.
        /// </summary>
        public static async Task<bool> UpdateIdPhoto(Dictionary<string, string> mapping, Dictionary<string, IEnumerable<object>> properties,
            bool updated, PersonInfo person = null)
        {
            if (mapping.TryGetValue("ID Photo", out string personIDPhotoValue) && !string.IsNullOrWhiteSpace(personIDPhotoValue))
            {
                var mappedPersonIDPhoto = FieldsHelper.GetSingleValue<string>(personIDPhotoValue, properties);
                if (!string.IsNullOrEmpty(mappedPersonIDPhoto))
                {
                    var idPhotoBytes = Convert.FromBase64String(mappedPersonIDPhoto);
                    try
                    {
                        var currentImage = new ImageInfo();
                        try
                        {
                            // A not-found answer just means there is no photo yet. Other request
                            // failures are logged and treated the same way, which leads to adding
                            // a new image.
                            currentImage = await Client.GetImageByCategoryAsync(person, "ID Photo").ConfigureAwait(false);
                        }
                        catch (FailedOutcomeException x) when (x.HttpStatus == HttpStatusCode.NotFound)
                        {
                            //No Issue, We will add a new Image with the proper category later
                        }
                        catch (FailedOutcomeException x)
                        {
                            Log.Warning(x.ToString());
                        }

                        if (currentImage.Image != null)
                        {
                            if (currentImage.Image.SequenceEqual(idPhotoBytes))
                            {
                                // Identical bytes return the incoming flag without touching the
                                // server.
                                return updated;
                            }

                            currentImage.Image = idPhotoBytes;
                            await Client.UpdateImageAsync(currentImage);
                            updated = true;
                        }
                        else
                        {
                            await Client.AddImageToObjectAsync(person, new ImageInfo { Category = "ID Photo", Image = idPhotoBytes }, true)
                                .ConfigureAwait(false);
                            updated = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging reads person.CommonName, so this path needs a non-null person.
                        Log.Error(ex, $"Could not update ID Photo for {person.CommonName}");
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Adds access levels only. Every LDAP-listed level (after the filter) that is missing from
        /// the instance is created, and listed levels the person lacks are linked. Returns true
        /// when anything was created or linked.
        /// </summary>
        private static async Task<bool> UpdateAPersonAddAccessLevels(PersonInfo person, Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties, List<AccessLevelInfo> keepAccessLevels = null)
        {
            bool updated = false;
            var accessLevelFilterValue = "";
            var mappedAccessLevels = new List<AccessLevelInfo>();

            if (mapping.TryGetValue("AccessLevels", out string accessLevelValue) && !string.IsNullOrWhiteSpace(accessLevelValue))
            {
                
                // The person's current levels come from the passed list and the person's
                // AccessLevel links. Without a list, they are fetched only when the person has
                // such links.
                IEnumerable<AccessLevelInfo> currentAccessLevels = keepAccessLevels?
                    .Where(acl => person.ObjectLinks
                        .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                if (currentAccessLevels == null)
                {
                    if (person.ObjectLinks.Any(ob => ob.Relation == "AccessLevel"))
                    {
                        currentAccessLevels = await Client.GetAccessLevelsForPersonAsync(person);
                    }
                }

                if (!mapping.TryGetValue("AccessLevelFilter", out accessLevelFilterValue) || string.IsNullOrWhiteSpace(accessLevelFilterValue))
                {
                    accessLevelFilterValue = "";
                }

                var mappedAccessLevelNames = FieldsHelper.GetValues<string>(accessLevelValue, properties);
                if (mappedAccessLevelNames != null)
                {
                    mappedAccessLevelNames = mappedAccessLevelNames.Where(x => x.Contains(accessLevelFilterValue)).ToArray();
                    if (keepAccessLevels == null)
                    {
                        // The fetched list stays local to this call; a passed list, however, is
                        // appended to at 957, and the caller keeps those additions.
                        keepAccessLevels = (await Client.GetAccessLevelsAsync(CurrentInstance)).ToList();
                    }

                    var aclsToAddToKeep = mappedAccessLevelNames.Select(x => x)
                        .Except(keepAccessLevels.Select(x => x.CommonName));

                    foreach (var aclName in aclsToAddToKeep)
                    {
                        updated = true;

                        var newKeepAccessLevel =
                            await Client.AddAccessLevelAsync(CurrentInstance, new AccessLevelInfo { CommonName = aclName })
                                .ConfigureAwait(false);

                        keepAccessLevels.Add(newKeepAccessLevel);
                    }

                    // Linking happens only when the current set is known: from a passed list, or
                    // from the server for a person who already had access-level links.
                    if (currentAccessLevels != null && mappedAccessLevelNames != null)
                    {
                        mappedAccessLevels = (keepAccessLevels
                            .Where(x => mappedAccessLevelNames.FirstOrDefault(y => y == x.CommonName) != null)).ToList();
                        // Compared by key: mapped levels {A, B, C} against current {B} links A and
                        // C.
                        var aclsToAddToPerson = mappedAccessLevels
                            .Select(x => x.Key)
                            .Except(currentAccessLevels.Select(x => x.Key));

                        foreach (var aclKey in aclsToAddToPerson)
                        {
                            var mappedAccessLevel = mappedAccessLevels.FirstOrDefault(x => x.Key == aclKey);
                            if (mappedAccessLevel != null)
                            {
                                updated = true;

                                await Client.SetAccessLevelForPersonAsync(person, mappedAccessLevel)
                                    .ConfigureAwait(false);
                            }
                        }
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Switches the person's badge type to the one named in LDAP. When the type changes, it
        /// drops access levels granted only by the old type, then links the new type and any of its
        /// levels the person lacks. When the LDAP name resolves to no badge type, it removes the
        /// current type and all of its levels. Returns true when anything changed.
        /// </summary>
        private static async Task<bool> UpdateAPersonBadgeTypeAssignment(PersonInfo person, Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties,
            IEnumerable<BadgeTypeInfo> allBadgeTypes = null,
            List<AccessLevelInfo> keepAccessLevels = null)
        {
            bool updated = false;

            // The current badge type is found through the person's BadgeType links in the passed
            // list, or fetched from the server when no list was passed.
            IEnumerable<BaseInfo> currentBadgeType = allBadgeTypes?
                .Where(bt => person.ObjectLinks
                    .Any(ob => ob.LinkedObjectKey == bt.Key && ob.Relation == "BadgeType"));
            if (currentBadgeType == null)
            {
                currentBadgeType = new List<BaseInfo>();
                if (person.ObjectLinks.Any(ob => ob.Relation == "BadgeType"))
                {
                    // A faulted or cancelled fetch yields an empty list instead of throwing, so
                    // the person is then treated as having no badge type.
                    currentBadgeType = (await Client.GetConnectedObjectsAsync(person, "BadgeType")
                        .ContinueWith(t =>
                        {
                            if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
                            {
                                return t.Result;
                            }

                            return new List<BaseInfo>();
                        }));
                }
            }

            BadgeTypeInfo badgeTypeToAssign = null;
            if (mapping.TryGetValue("BadgeType", out string badgeTypeField) && !string.IsNullOrWhiteSpace(badgeTypeField))
            {
                // keepAccessLevels must be non-null once BadgeType is mapped, because Where throws
                // ArgumentNullException on a null source.
                IEnumerable<AccessLevelInfo> currentAccessLevels = keepAccessLevels
                    .Where(acl => person.ObjectLinks
                        .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                if (currentAccessLevels == null)
                {
                    if (person.ObjectLinks.Any(ob => ob.Relation == "AccessLevel"))
                    {
                        currentAccessLevels = await Client.GetAccessLevelsForPersonAsync(person);
                    }
                }

                var mappedBadgeTypeName = FieldsHelper.GetSingleValue<string>(badgeTypeField, properties);
                // A blank LDAP value resolves to null, which leads to the removal branch below.
                badgeTypeToAssign = await GetBadgeTypeToAssign(mappedBadgeTypeName, allBadgeTypes);

                if (badgeTypeToAssign != null)
                {
                    var accessLevelsToAssign = keepAccessLevels
                        .Where(acl => badgeTypeToAssign.ObjectLinks
                            .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                    if (accessLevelsToAssign == null)
                    {
                        var connectedAccessLevels = await Client.GetConnectedObjectsAsync(badgeTypeToAssign, "AccessLevel");
                        accessLevelsToAssign = connectedAccessLevels.OfType<AccessLevelInfo>();
                    }

                    // Replacing a badge type removes the old type's levels that the new type does
                    // not grant: old {A, B} and new {B, C} removes A.
                    if (currentBadgeType.FirstOrDefault() != null && currentBadgeType.FirstOrDefault().Key != badgeTypeToAssign.Key && currentBadgeType.Any())
                    {
                        var accessLevelsOfCurrentBadgeTypes = keepAccessLevels
                            .Where(acl => currentBadgeType.First().ObjectLinks
                                .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                        if (accessLevelsOfCurrentBadgeTypes == null)
                        {
                            var connectedAccessLevels = await Client.GetConnectedObjectsAsync(currentBadgeType.First(), "AccessLevel")
                                .ConfigureAwait(false);

                            accessLevelsOfCurrentBadgeTypes = connectedAccessLevels.OfType<AccessLevelInfo>().ToList();
                        }

                        var aclsToRemoveFromPerson = accessLevelsOfCurrentBadgeTypes.Select(x => x.Key)
                            .Except(accessLevelsToAssign.Select(x => x.Key));

                        foreach (var aclKey in aclsToRemoveFromPerson)
                        {
                            updated = true;
                            await Client.RemoveAccessLevelFromPersonAsync(person,
                                    accessLevelsOfCurrentBadgeTypes.OfType<AccessLevelInfo>().First(x => x.Key == aclKey))
                                .ConfigureAwait(false);
                        }
                    }

                    // The type is linked when its key differs from the current one or the person
                    // has none; a failure is logged and the access levels are still processed.
                    if (currentBadgeType?.FirstOrDefault()?.Key != badgeTypeToAssign.Key || !currentBadgeType.Any())
                    {
                        try
                        {
                            updated = true;
                            await Client.AssignConnectedObjectAsync(person, badgeTypeToAssign, "BadgeType", true).ConfigureAwait(false);
                        }
                        catch (FailedOutcomeException x)
                        {
                            Log.Warning(x.ToString());
                        }
                    }

                    foreach (var acl in accessLevelsToAssign.OfType<AccessLevelInfo>())
                    {
                        try
                        {
                            // currentAccessLevels was taken before the removals above; only levels
                            // not already on the person are linked, one at a time, and each
                            // failure is logged without stopping the rest.
                            if (!currentAccessLevels.Any(x => x.Key == acl.Key))
                            {
                                updated = true;
                                await Client.SetAccessLevelForPersonAsync(person, acl)
                                    .ConfigureAwait(false);
                            }
                        }
                        catch (FailedOutcomeException x)
                        {
                            Log.Warning(x.ToString());
                        }
                    }
                }
                else if (currentBadgeType.Any())
                {
                    try
                    {
                        var accessLevelsOfCurrentBadgeTypes = keepAccessLevels
                            .Where(acl => currentBadgeType.First().ObjectLinks
                                .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                        if (accessLevelsOfCurrentBadgeTypes == null)
                        {
                            var connectedAccessLevels = await Client.GetConnectedObjectsAsync(currentBadgeType.First(), "AccessLevel")
                                .ConfigureAwait(false);

                            accessLevelsOfCurrentBadgeTypes = (connectedAccessLevels.OfType<AccessLevelInfo>().ToList());
                        }

                        // Set before the removals, so the result reports a change even if the
                        // first removal throws.
                        updated = true;
                        foreach (var acl in accessLevelsOfCurrentBadgeTypes.OfType<AccessLevelInfo>())
                        {
                            await Client.RemoveAccessLevelFromPersonAsync(person, acl).ConfigureAwait(false);
                        }
                        // Levels are removed before the badge-type link, so a failure part way
                        // leaves the link in place; the catch logs it and stops.
                        await Client.RemoveConnectedObjectAsync(person, currentBadgeType.First(), "BadgeType").ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Could not Remove Access levels from {Person}", person.CommonName);
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Removes access levels the person holds whose names contain the filter but that are
        /// neither listed in LDAP nor granted by the badge type. Nothing is removed unless at least
        /// one listed name exists in the instance and the person has current levels. For example, a
        /// person with "Door A", "Door B" and "Lobby", filter "Door", LDAP listing "Door A" and no
        /// badge type loses "Door B"; "Lobby" is kept.
        /// </summary>
        private static async Task<bool> UpdateAPersonRemoveAccessLevels(PersonInfo person, Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties,
            IEnumerable<BadgeTypeInfo> allBadgeTypes = null,
            List<AccessLevelInfo> keepAccessLevels = null)
        {
            bool updated = false;
            List<string> accessLevelsToRemoveFromPerson = new List<string>();

            if (mapping.TryGetValue("AccessLevels", out string accessLevelValue) && !string.IsNullOrWhiteSpace(accessLevelValue))
            {
                string accessLevelFilterValue;
                // keepAccessLevels must be non-null here, because Where throws on a null source.
                IEnumerable<AccessLevelInfo> currentAccessLevels = keepAccessLevels
                    .Where(acl => person.ObjectLinks
                        .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                if (currentAccessLevels == null)
                {
                    if (person.ObjectLinks.Any(ob => ob.Relation == "AccessLevel"))
                    {
                        currentAccessLevels = await Client.GetAccessLevelsForPersonAsync(person);
                    }
                }

                if (!mapping.TryGetValue("AccessLevelFilter", out accessLevelFilterValue) || string.IsNullOrWhiteSpace(accessLevelFilterValue))
                {
                    accessLevelFilterValue = "";
                }

                var mappedAccessLevelNames = FieldsHelper.GetValues<string>(accessLevelValue, properties);
                if (mappedAccessLevelNames != null)
                {
                    // Mapped names are used without the filter here; the filter applies only to
                    // the person's current levels at 1166.
                    var aclsExist = keepAccessLevels.Where(x => mappedAccessLevelNames.Any(y => y == x.CommonName)).ToList();
                    if (aclsExist.Any() && currentAccessLevels.Any())
                    {
                        if (!string.IsNullOrWhiteSpace(accessLevelValue))
                        {
                            accessLevelsToRemoveFromPerson = currentAccessLevels.Where(z => z.CommonName.Contains(accessLevelFilterValue))
                                .Select(x => x.Key).Except(aclsExist.Select(x => x.Key)).ToList();

                            // allBadgeTypes must be non-null here. The current badge type is kept
                            // unless LDAP names a different one, which is then resolved; if that
                            // name resolves to nothing, no levels are protected by a badge type.
                            var newMappedBadgeType = allBadgeTypes.Where(bt => person.ObjectLinks
                                .Any(ob => ob.LinkedObjectKey == bt.Key && ob.Relation == "BadgeType")).FirstOrDefault();
                            if (mapping.TryGetValue("BadgeType", out string badgeTypeField) && !string.IsNullOrWhiteSpace(badgeTypeField))
                            {
                                var mappedBadgeTypeName = FieldsHelper.GetSingleValue<string>(badgeTypeField, properties);
                                if (mappedBadgeTypeName != newMappedBadgeType?.CommonName)
                                {
                                    newMappedBadgeType = await GetBadgeTypeToAssign(mappedBadgeTypeName, allBadgeTypes);
                                }
                            }

                            IEnumerable<AccessLevelInfo> aclsOfBadgeType = null;
                            if (newMappedBadgeType != null)
                            {
                                aclsOfBadgeType = keepAccessLevels
                                    .Where(acl => newMappedBadgeType.ObjectLinks
                                        .Any(ob => ob.LinkedObjectKey == acl.Key && ob.Relation == "AccessLevel"));
                                // If none of the badge type's levels appear in the passed list,
                                // they are fetched from the server.
                                if (!aclsOfBadgeType.Any())
                                {
                                    aclsOfBadgeType = (await Client.GetConnectedObjectsAsync(newMappedBadgeType, "AccessLevel")
                                        .ConfigureAwait(false))
                                        .OfType<AccessLevelInfo>().ToList();
                                }
                            }

                            if(aclsOfBadgeType != null)
                            {
                                // Levels granted by the badge type are never removed here, even
                                // when LDAP no longer lists them.
                                accessLevelsToRemoveFromPerson = accessLevelsToRemoveFromPerson.Except(aclsOfBadgeType.Select(x => x.Key))
                                    .ToList();
                            }

                            foreach (var aclKey in accessLevelsToRemoveFromPerson)
                            {
                                var accessLevelToRemove = currentAccessLevels.FirstOrDefault(x => x.Key == aclKey);
                                if (accessLevelToRemove != null)
                                {
                                    try
                                    {
                                        updated = true;
                                        await Client.RemoveAccessLevelFromPersonAsync(person, accessLevelToRemove)
                                            .ConfigureAwait(false);
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed removal is logged, and the remaining removals
                                        // still run.
                                        Log.Error(e, "Could not Remove Access level:{AccessLevel} | from {Person}", accessLevelToRemove.CommonName, person.CommonName);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Syncs the person's cards with the LDAP card numbers. Recorded service-created cards that
        /// are no longer listed are deleted, listed numbers without an unexpired card are added,
        /// and all cards are then disabled or re-enabled to match isDisabled. The enable/disable
        /// pass runs even without a CardAssignments mapping.
        /// </summary>
        private static async Task<bool> UpdateAPersonCardAssignments(PersonInfo person, Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties, bool isDisabled,
            IEnumerable<BadgeTypeInfo> allBadgeTypes = null)
        {
            bool updated = false;
            var cardnumbersToAdd = new List<long>();

            if (mapping.TryGetValue("CardAssignments", out string cardAssignmentValue) && !string.IsNullOrWhiteSpace(cardAssignmentValue))
            {
                var cardAssignments = FieldsHelper.GetValues<object>(cardAssignmentValue, properties);
                if (cardAssignments != null)
                {
                    foreach (var entry in cardAssignments)
                    {
                        try
                        {
                            var cardAssignmentValueInt = long.Parse(entry.ToString());
                            if (!cardnumbersToAdd.Contains(cardAssignmentValueInt))
                            {
                                cardnumbersToAdd.Add(cardAssignmentValueInt);
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }

                // Only unexpired cards count as existing, so a listed number whose card has
                // expired gets a new assignment.
                var currentCards = person.CardAssignments?.Where(x => x.ExpiresOn > DateTime.UtcNow);
                // These are the numbers recorded in "LDAP.Cards"; only they can be deleted, so
                // cards added by other means are never removed here.
                var personCardData = GetLDAPCreatedCards(person);
                string pin = null;
                if (mapping.TryGetValue("Pin", out string pinValue))
                {
                    pin = FieldsHelper.GetSingleValue<string>(pinValue, properties);
                    if (!long.TryParse(pin, out long pinValueLong))
                    {
                        pin = null;
                    }
                }

                // allBadgeTypes must be non-null here. The badge type chosen sets each new card's
                // expiry in the same order as AddCardAssignmentInfosToList.
                BadgeTypeInfo currentBadgeType = allBadgeTypes
                    .Where(bt => person.ObjectLinks
                        .Any(ob => ob.LinkedObjectKey == bt.Key && ob.Relation == "BadgeType"))
                    .FirstOrDefault();
                if (mapping.TryGetValue("BadgeType", out string badgeTypeField) && !string.IsNullOrWhiteSpace(badgeTypeField))
                {
                    var mappedBadgeTypeName = FieldsHelper.GetSingleValue<string>(badgeTypeField, properties);
                    if (mappedBadgeTypeName != currentBadgeType?.CommonName)
                    {
                        currentBadgeType = await GetBadgeTypeToAssign(mappedBadgeTypeName, allBadgeTypes);
                    }
                }

                // DeleteCards returns a reloaded person when it deleted anything; later steps use
                // that copy, while currentCards still reads the card list taken before.
                person = await DeleteCards(personCardData, person, cardnumbersToAdd, currentCards);

                foreach (long cardNumberToAdd in cardnumbersToAdd)
                {
                    if (currentCards == null || !currentCards.Select(x => x.EncodedCardNumber).Contains(cardNumberToAdd))
                    {
                        try
                        {
                            updated = true;
                            await Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
                            {
                                DisplayCardNumber = cardNumberToAdd.ToString(),
                                EncodedCardNumber = cardNumberToAdd,
                                ActiveOn = DateTime.UtcNow,
                                ExpiresOn = currentBadgeType?.AbsoluteExpiryDate
                                            ?? DateTime.UtcNow.Add(currentBadgeType?.SlidingExpirySpan ?? TimeSpan.FromDays(365)),
                                PinCode = pin,
                                IsDisabled = isDisabled
                            }).ConfigureAwait(false);
                            
                            // Records the new card as service-created, so a later run may delete
                            // it once LDAP stops listing it.
                            personCardData.Add(cardNumberToAdd.ToString(), cardNumberToAdd.ToString());
                        }
                        catch (FailedOutcomeException x)
                        {
                            // A conflict means the number already belongs to another assignment
                            // and is logged as a warning; other request failures are ignored.
                            if (x.HttpStatus == HttpStatusCode.Conflict)
                            {
                                Log.Warning($"Card {cardNumberToAdd} cannot be assigned to {person.CommonName} because it is already assigned");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, $"Card {cardNumberToAdd} cannot be assigned to {person.CommonName}");
                        }
                    }
                    // The card record is written once per listed number, whether or not a card was
                    // added on that pass.
                    await Client.SetMetadataAsync(person, "LDAP.Cards", personCardData);
                }
            }
            if (isDisabled)
            {
                // Disabling covers every unexpired enabled card of the person, including cards
                // this service did not create.
                foreach (var existingCard in person.CardAssignments ?? new CardAssignmentInfo[0])
                {
                    try
                    {
                        if (existingCard.ExpiresOn > DateTime.UtcNow && !existingCard.IsDisabled)
                        {
                            updated = true;
                            existingCard.IsDisabled = true;
                            await Client.UpdateCardAssignmentAsync(existingCard);
                        }
                    }
                    catch (Exception x)
                    {
                        Log.Warning($"Card {existingCard.EncodedCardNumber} could not be disabled for {person.CommonName}", x);
                        continue;
                    }
                }
            }
            else
            {
                var existingCards = person.CardAssignments ?? new CardAssignmentInfo[0];
                // When LDAP lists any card, every disabled card of the person is re-enabled, not
                // only the listed ones.
                if (cardnumbersToAdd.Any())
                {
                    foreach (var disabledCard in existingCards.Where(x => x.IsDisabled))
                    {
                        updated = true;
                        disabledCard.IsDisabled = false;
                        await Client.UpdateCardAssignmentAsync(disabledCard);
                    }
                }
                foreach (var cardAssignment in existingCards.Where(x => cardnumbersToAdd.Contains(x.EncodedCardNumber)
                                                                        && x.IsDisabled))
                {
                    updated = true;
                    cardAssignment.IsDisabled = false;
                    await Client.UpdateCardAssignmentAsync(cardAssignment);
                }
            }

            return updated;
        }

        /// <summary>
        /// For email (Work type), home address and the home, work and mobile phones, the same three
        /// rules apply. An existing entry with an empty LDAP value is deleted, an existing entry
        /// with a different value is updated in place, and a missing entry with a value is added.
        /// Each area has its own try, so one failure is logged without blocking the others. Returns
        /// true when any call was made.
        /// </summary>
        private static async Task<bool> UpdateAPersonAddresses(PersonInfo person, Dictionary<string, string> mapping,
            Dictionary<string, IEnumerable<object>> properties)
        {
            bool updated = false;

            if (mapping.TryGetValue("Email", out string personEmailValue) && !string.IsNullOrWhiteSpace(personEmailValue))
            {
                var mappedEmail = FieldsHelper.GetSingleValue<string>(personEmailValue, properties);
                try
                {
                    var existingEmail = AddressHelper.GetEmailByType(person, "Work");

                    if (existingEmail != null)
                    {
                        if (string.IsNullOrEmpty(mappedEmail))
                        {
                            updated = true;
                            await DeleteAddress(existingEmail);
                        }
                        else if (existingEmail.MailTo != mappedEmail)
                        {
                            updated = true;
                            existingEmail.MailTo = mappedEmail;
                            await UpdateAddress(existingEmail).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mappedEmail))
                        {
                            updated = true;
                            await AddAddress(person, new EmailAddressInfo { MailTo = mappedEmail, Type = "Work" })
                                .ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not update Email Address for {person.CommonName}");
                }
            }
            if (mapping.TryGetValue("HomeAddress", out string homeAddressValue) && !string.IsNullOrWhiteSpace(homeAddressValue))
            {
                try
                {
                    var mappedAddress = FieldsHelper.GetMailingAddress(properties);
                    var existingAddress = AddressHelper.GetAddressByType(person, "Home");

                    if (existingAddress != null)
                    {
                        if (AddressHelper.VerifyNotEmpty(mappedAddress))
                        {
                            // Only when CompareAddresses reports a difference are all five fields
                            // copied over and saved.
                            var areEqual = AddressHelper.CompareAddresses(existingAddress, mappedAddress);
                            if (!areEqual)
                            {
                                existingAddress.Country = mappedAddress.Country;
                                existingAddress.City = mappedAddress.City;
                                existingAddress.Street = mappedAddress.Street;
                                existingAddress.PostalCode = mappedAddress.PostalCode;
                                existingAddress.Province = mappedAddress.Province;
                                updated = true;
                                await UpdateAddress(existingAddress).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            updated = true;
                            await DeleteAddress(existingAddress);
                        }
                    }
                    else
                    {
                        if (AddressHelper.VerifyNotEmpty(mappedAddress))
                        {
                            updated = true;
                            await AddAddress(person, mappedAddress);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not update Home Address for {person.CommonName}");
                }
            }
            if (mapping.TryGetValue("HomePhone", out string homePhoneValue) && !string.IsNullOrWhiteSpace(homePhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(homePhoneValue, properties);
                try
                {
                    var existingPhone = AddressHelper.GetPhoneByType(person, "Home");

                    if (existingPhone != null)
                    {
                        if (string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await DeleteAddress(existingPhone);
                        }
                        else if (existingPhone.Number != mappedPhone)
                        {
                            updated = true;
                            existingPhone.Number = mappedPhone;
                            await UpdateAddress(existingPhone).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await AddAddress(person, new PhoneInfo { Type = "Home", Number = mappedPhone })
                                .ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not update Home Phone for {person.CommonName}");
                }
            }
            if (mapping.TryGetValue("WorkPhone", out string workPhoneValue) && !string.IsNullOrWhiteSpace(workPhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(workPhoneValue, properties);
                try
                {
                    var existingPhone = AddressHelper.GetPhoneByType(person, "Work");

                    if (existingPhone != null)
                    {
                        if (string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await DeleteAddress(existingPhone);
                        }
                        else if (existingPhone.Number != mappedPhone)
                        {
                            updated = true;
                            existingPhone.Number = mappedPhone;
                            await UpdateAddress(existingPhone).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await AddAddress(person, new PhoneInfo { Type = "Work", Number = mappedPhone })
                                .ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not update Work Phone for {person.CommonName}");
                }
            }
            if (mapping.TryGetValue("Mobile", out string mobilePhoneValue) && !string.IsNullOrWhiteSpace(mobilePhoneValue))
            {
                var mappedPhone = FieldsHelper.GetSingleValue<string>(mobilePhoneValue, properties);
                try
                {
                    var existingPhone = AddressHelper.GetPhoneByType(person, "Mobile");

                    if (existingPhone != null)
                    {
                        if (string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await DeleteAddress(existingPhone);
                        }
                        else if (existingPhone.Number != mappedPhone)
                        {
                            updated = true;
                            existingPhone.Number = mappedPhone;
                            await UpdateAddress(existingPhone).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(mappedPhone))
                        {
                            updated = true;
                            await AddAddress(person, new PhoneInfo { Type = "Mobile", Number = mappedPhone })
                                .ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Could not update Mobile Phone for {person.CommonName}");
                }
            }
            
            return updated;
        }

        /// <summary>
        /// This function updates a person's mulit-level fields which require extra information from the LDAP server.
        /// This information needed is Mapping, Properties, Current Access Levels, Badge Types, and Cards.
        /// </summary>
        /// <param name="person"></param>
        /// <param name="mapping"></param>
        /// <param name="properties"></param>
        public static async Task<bool> UpdatePersonMultiLevelFields(PersonInfo person,
            Dictionary<string, string> mapping, Dictionary<string, IEnumerable<object>> properties,
            bool retainCards = false, IEnumerable<BadgeTypeInfo> allBadgeTypes = null, List<AccessLevelInfo> keepAccessLevels = null)
        {
            // The order matters. Access levels are added first, creating missing ones in the
            // shared list. The badge type is then switched, and removals follow, sparing levels
            // the badge type grants. Cards come next, their expiry depending on the badge type,
            // then the photo and addresses.
            bool updated = false;
            // The copy makes mapping keys case-insensitive for every step ("badgetype" matches
            // "BadgeType") and leaves the caller's dictionary unchanged.
            mapping = new Dictionary<string, string>(mapping, StringComparer.OrdinalIgnoreCase);
            // Computed once, before any step runs, from the LDAP entry rather than from the server
            // state.
            var isDisabled = DisableCards(mapping, properties, retainCards);

            updated |= await UpdateAPersonAddAccessLevels(person, mapping, properties, keepAccessLevels);
            updated |= await UpdateAPersonBadgeTypeAssignment(person, mapping, properties, allBadgeTypes, keepAccessLevels);
            updated |= await UpdateAPersonRemoveAccessLevels(person, mapping, properties, allBadgeTypes, keepAccessLevels);
            updated |= await UpdateAPersonCardAssignments(person, mapping, properties, isDisabled, allBadgeTypes);
            // Plain assignment is enough because UpdateIdPhoto returns the flag it was given
            // unless it changed the photo itself.
            updated = await UpdateIdPhoto(mapping, properties, updated, person);
            updated |= await UpdateAPersonAddresses(person, mapping, properties);

            return updated;
        }

        /// <summary>
        /// For each custom form, merges the LDAP values for its attributes into the person's stored
        /// metadata for that form. The form is written back only when a value changed, appeared or
        /// disappeared. Returns true if any form was written, and stops with an exception at the
        /// first form that fails.
        /// </summary>
        public static async Task<bool> UpdatePersonCustomFormInformation(PersonInfo person,
            IEnumerable<GenericInfo> applications, Dictionary<string, IEnumerable<object>> properties, Dictionary<string, string> customFormMap = null)
        {

            bool updated = false;
            foreach (var customForm in applications)
            {
                try
                {
                    if (customForm == null)
                    {
                        continue;
                    }
                    var customFormsAttributes = CustomFormsHelper.GetCustomFormsAttributes(false, null,
                        new GenericInfo[] { customForm });
                    var namingConvention = CustomFormsHelper.GetCustomFormsNamingConvention(new GenericInfo[] { customForm });

                    if (!customFormsAttributes.Any())
                    {
                        continue;
                    }

                    var deserializedModel = JsonConvert.DeserializeAnonymousType(customForm.Values, new { ApplicationName = "" });
                    // Stored metadata is found, and written, by the form's ApplicationName, or by
                    // its CommonName when that is blank. SingleOrDefault throws if two items match.
                    var applicationName = string.IsNullOrWhiteSpace(deserializedModel.ApplicationName) ? customForm.CommonName : deserializedModel.ApplicationName;
                    var metadataItem = person.Metadata?.SingleOrDefault(x => x.Application == applicationName);

                    var finalFormValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                    if (!string.IsNullOrEmpty(metadataItem?.Values))
                    {
                        // The stored Values text is parsed with the MongoDB BSON serializer; the
                        // dictionary it returns replaces the case-insensitive one, so key matching
                        // then follows that dictionary's comparer.
                        finalFormValues = BsonSerializer
                           .Deserialize<Dictionary<string, object>>(metadataItem.Values);
                    }

                    var updateRequired = false;

                    string safeAttr = "";
                    foreach (var customFormsAttribute in customFormsAttributes)
                    {
                        var formsAttribute = customFormsAttribute.Replace(" ", "");
                        // customFormMap can point an attribute at a different LDAP attribute name;
                        // otherwise the name with spaces removed is used, so "Badge Color" reads
                        // "BadgeColor".
                        if (customFormMap != null && customFormMap.ContainsKey(customFormsAttribute))
                        {
                            formsAttribute = customFormMap[customFormsAttribute];
                        }
                        var mappedAttribute = FieldsHelper.GetSingleValue<object>(formsAttribute, properties);
                        safeAttr = CustomFormsHelper.ConvertToNamingConvention(customFormsAttribute, namingConvention);
                        if (mappedAttribute != null)
                        {
                            if (finalFormValues.TryGetValue(safeAttr, out var existingValue))
                            {
                                // Values are compared as text, so a stored 5 and an LDAP "5" count
                                // as equal and cause no write.
                                if (existingValue == null || existingValue.ToString() != mappedAttribute.ToString())
                                {
                                    updateRequired = true;
                                }
                            }
                            else
                            {
                                updateRequired = true;
                            }
                            finalFormValues.Remove(safeAttr);
                            finalFormValues.Add(safeAttr, mappedAttribute);
                        }
                        else
                        {
                            // An attribute absent from LDAP removes its stored value and forces a
                            // write.
                            if(finalFormValues.TryGetValue(safeAttr, out  var existingValue))
                            {
                                finalFormValues.Remove(safeAttr);
                                updateRequired = true;
                            }
                        }
                    }

                    if (updateRequired)
                    {
                        // The whole merged dictionary is written, so stored keys that are not
                        // among the form's attributes are kept.
                        await Client.SetMetadataAsync(person, applicationName, finalFormValues).ConfigureAwait(false);
                    }
                    updated = updated || updateRequired;
                }
                catch (Exception ex)
                {
                    // Wraps the failure in a plain Exception carrying the original's text; forms
                    // after this one are not processed.
                    throw new Exception(ex.ToString());
                }
            }

            return updated;
        }

        /// <summary>
        /// Deletes the given cards whose display number is recorded in personCardData but not in
        /// cardNumbers: recorded {"100","200"} with LDAP [100] deletes card 200. Numbers are
        /// compared as text, so a display number "0100" does not match 100. Cards not passed in,
        /// such as expired ones, are never deleted.
        /// </summary>
        public static async Task<PersonInfo> DeleteCards(Dictionary<string, string> personCardData, PersonInfo person, List<long> cardNumbers, IEnumerable<CardAssignmentInfo> cards)
        {
            bool idmgrCreatedCards = false;

            var cardNumbersToDelete = (cards ?? Enumerable.Empty<CardAssignmentInfo>())
                   .Where(x => personCardData.Keys.Any(y => y == x.DisplayCardNumber))
                .Where(x => !cardNumbers.Any(y => y.ToString() == x.DisplayCardNumber));

            foreach (var card in cardNumbersToDelete)
            {
                await Client.DeleteCardAssignmentAsync(card).ConfigureAwait(false);
                idmgrCreatedCards = true;
            }

            if (idmgrCreatedCards == true)
            {
                // Reloads the person after a delete so callers work with its current card list.
                person = await Client.GetByHrefAsync<PersonInfo>(person.Href);
                // The record is replaced with exactly the LDAP list, including numbers the caller
                // has yet to add.
                var newPersonCardData = cardNumbers.ToDictionary(x => x.ToString(), y => y.ToString());
                await Client.SetMetadataAsync(person, "LDAP.Cards", newPersonCardData);
            }

            return person;
        }

        /// <summary>
        /// Returns the card numbers recorded in "LDAP.Cards", or an empty dictionary when the
        /// person has no such metadata; SingleOrDefault throws if two entries share that name.
        /// </summary>
        public static Dictionary<string, string> GetLDAPCreatedCards(PersonInfo person)
        {
            var cardInfo = person.Metadata?.SingleOrDefault(x => x.Application == "LDAP.Cards");
            var cardData = new Dictionary<string, string>();
            if (cardInfo != null)
            {
                cardData = JsonConvert.DeserializeObject<Dictionary<string, string>>(cardInfo.Values);
            }

            return cardData;
        }

        /// <summary>
        /// Pages through access-level search results 1000 at a time, stopping at the first page
        /// with fewer items. 2300 levels take pages of 1000, 1000 and 300; exactly 2000 take a
        /// third, empty request.
        /// </summary>
        public static async Task<List<AccessLevelInfo>> GetAllAccessLevels()
        {
            int size = 1_000;
            int page = 0;
            var accessLevelList = new List<AccessLevelInfo>();

            IEnumerable<AccessLevelInfo> settemp = null;
            do
            {
                // The post-increment sends page 0 first and advances the page for the next pass.
                settemp = (await Client.SearchAsync(CurrentInstance, "Type:AccessLevel", page++, size).ConfigureAwait(false))
                        .OfType<AccessLevelInfo>();
                accessLevelList.AddRange(settemp);
            }
            while (settemp.Count() == 1000);

            return accessLevelList;
        }

        /// <summary>
        /// Uses the instance's access-level listing in one call instead of paged search.
        /// </summary>
        public static async Task<List<AccessLevelInfo>> GetAllAccessLevelsForCurrentInstance()
        {
            return (await Client.GetAccessLevelsAsync(CurrentInstance).ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// Returns at once. The send runs on the thread pool, waits for one of the 50 semaphore
        /// slots, and only logs failures, so the caller never learns the outcome. The event goes to
        /// the current instance unless the parameters name another.
        /// </summary>
        public static void PublishEvent(EventParams eventParams)
        {
            Task.Run(async () =>
            {
                bool acuiredSemaphore = false;
                try
                {
                    // Blocks a pool thread while waiting; cancellation throws before a slot is
                    // taken, so the flag stays false and nothing is released.
                    semaphoreSlim.Wait(Token);
                    acuiredSemaphore = true;
                    Token.ThrowIfCancellationRequested();
                    await Client.PublishEventAsync(eventParams.Instance ?? CurrentInstance, eventParams.AppKey, eventParams.Moniker, eventParams.OccuredOn,
                        eventParams.Data, eventParams.LinkedObjects);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex.ToString());
                }
                finally
                {
                    // Releases only a slot actually taken, so a cancelled wait cannot raise the
                    // count above 50.
                    if (acuiredSemaphore)
                    {
                        semaphoreSlim.Release();
                    }
                }
            });
        }
    }
}
