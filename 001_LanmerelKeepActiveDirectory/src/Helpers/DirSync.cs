/*
 * Reads Active Directory changes with the DirSync control and returns each changed object's
 * attributes as a dictionary of attribute name to value list. The constructor fixes the bind path
 * and falls back to the domain's default naming context. GetSynchedChanges either starts without a
 * cookie or resumes from the cookie kept in the query's metadata. After all results are read, the
 * cookie returned by the server can be written back through GlobalContext, so the next call sees
 * only changes made since then. The cookie is kept as base64 text under the metadata application
 * name "DirSyncCookie".
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.ActiveDirectory.GlobalContext;
using Lanmerel.Keep.ActiveDirectory.Models;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public class DirSync
    {
        private string _username;
        private string _password;
        private string _adsPath;

        /// <summary>
        /// Attributes requested on every search besides the mapped ones. FieldsHelper reads
        /// isDeleted, userAccountControl and the address attributes from these, so removing one
        /// leaves those reads empty.
        /// </summary>
        private static readonly string[] _MandatoryFields = {
            "usnChanged", "whenchanged", "objectGuid", "entryUUID", "isDeleted", "streetaddress", "postalcode", "st", "l", "co", "c", "userAccountControl"
        };

        private const string _cookieName = "DirSyncCookie";
        public string CookieName
        {
            get { return _cookieName; }
        }

        public DirSync() :
            this(null, null, null)
        {
        }

        public DirSync(string adsPath) :
            this(null, null, adsPath)
        {
        }

        public DirSync(string username, string password, string adsPath)
        {
            _username = username;
            _password = password;
            _adsPath = adsPath;

            if (_adsPath == null)
            {
                _adsPath = GetDefaultContext();
            }
        }

        private string GetDefaultContext()
        {
            using (var rootDirectory = new DirectoryEntry("LDAP://rootDSE", null, null, AuthenticationTypes.Secure))
            {
                return string.Format("LDAP://{0}/{1}", rootDirectory.Properties["dnsHostName"][0].ToString(), rootDirectory.Properties["defaultNamingContext"][0].ToString());
            }
        }

        public async Task<List<Dictionary<string, IEnumerable<object>>>> GetSynchedChanges(string qry, bool saveState, LdapQueryInfo ldapQuery, string[] applicationAttributes, bool initalizeCookie = false, CancellationToken cancellationToken = new CancellationToken())
        {
            var results = new List<Dictionary<string, IEnumerable<object>>>();

            using (var directoryRoot = new DirectoryEntry(_adsPath, _username, _password,
                    ldapQuery.UseSsl ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.Secure))
            {
                // The requested attributes are the non-empty mapped attribute names, the mandatory
                // ones and the caller's application attributes, with duplicates dropped.
                var propsToLoad = ldapQuery.PersonFieldsMapping.Values.Where(x => !string.IsNullOrEmpty(x)).Union(_MandatoryFields).Union(applicationAttributes).Distinct();

                var query = new DirectorySearcher(directoryRoot, qry, propsToLoad.ToArray());

                query.SearchScope = SearchScope.Subtree;
                query.CacheResults = false;
                query.Sort = new SortOption();
                // Tombstone lets deleted objects come back in the results, which is how deletions
                // reach CheckForDeletion through isDeleted.
                query.Tombstone = true;

                var metadataContainer = new CookieMetaData();
                var dirSync = new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity);


                // With initalizeCookie set the request carries no cookie, so the server returns
                // the full current state instead of a delta. Otherwise a stored cookie must exist
                // in ldapQuery.Metadata.
                if (!initalizeCookie)
                {
                    metadataContainer = RestoreCookie(ldapQuery);
                    dirSync = new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity,
                        Convert.FromBase64String(metadataContainer.Cookie));
                }

                query.DirectorySynchronization = dirSync;

                try
                {
                    using (var allResults = query.FindAll())
                    {
                        for (int i = 0; i < allResults.Count; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            var propertiesCollection = allResults[i].Properties;

                            // Serializing the ResultPropertyCollection to JSON and back turns it
                            // into the plain dictionary of attribute name to value list that
                            // FieldsHelper reads.
                            var propertiesAsJson = JsonConvert.SerializeObject(propertiesCollection);

                            results.Add(
                                JsonConvert
                                    .DeserializeObject<
                                        Dictionary<string, IEnumerable<object>>>(propertiesAsJson));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw new OperationCanceledException();
                }
                catch (Exception ex)
                {
                    // Other failures are logged with the query, bind path, user and authentication
                    // type, then rethrown carrying the full original exception text.
                    Log.Error(ex, "Exception in running query {query}, {path}, {username}, {AuthenticationType}, ", qry, directoryRoot.Path, directoryRoot.Username, directoryRoot.AuthenticationType);
                    throw new Exception(ex.ToString());
                }

                // The cookie is taken only after every result has been enumerated. When saveState
                // is false nothing is stored, so the next resumed call returns the same changes
                // again.
                if (saveState)
                {
                    metadataContainer = new CookieMetaData { Cookie = Convert.ToBase64String(dirSync.GetDirectorySynchronizationCookie()) };
                    await StoreCookie(metadataContainer, ldapQuery);
                }

                return results;
            }
        }

      

        private async Task StoreCookie(CookieMetaData cookieMetaData, LdapQueryInfo ldapQuery)
        {
            await GlobalContext.GlobalContext.SetCookieMetaData(ldapQuery, _cookieName, cookieMetaData);
        }

        /// <summary>
        /// SingleOrDefault expects at most one metadata entry named "DirSyncCookie": a second one
        /// throws, and none gives null, whose Values access throws. The new instance passed in only
        /// supplies the type to deserialize into.
        /// </summary>
        private CookieMetaData RestoreCookie(LdapQueryInfo ldapQuery)
        {
            var cookieMetaData = new CookieMetaData();
            cookieMetaData =
                JsonConvert.DeserializeAnonymousType(
                    ldapQuery.Metadata.SingleOrDefault(x => x.Application == _cookieName).Values, cookieMetaData);
            return cookieMetaData;
        }
    }
}
