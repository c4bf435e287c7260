/*
 * Client calls for resources held under a folder, an instance or a mobile app: input scanners,
 * instances and their settings, licenses, door actions, job definitions, cabin access, LDAP agents
 * and queries, instance moves and mobile platform apps. Most list and add calls find the
 * collection by taking the one link with a given relation from the parent, then pass it with the
 * parent's Href to the shared Get, Post, Put or Delete helpers of this partial class. Update and
 * delete calls pass only the item. The other calls build the URL from BaseAddress with Flurl, send
 * it through the shared FlurlClient, and rethrow any FlurlHttpException as a
 * FailedOutcomeException tagged with the calling method's name. Each relation lookup uses Single,
 * so a parent that lacks the relation or has it twice throws InvalidOperationException before any
 * request is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Lanmerel.Keep.WebApi.Model;

using Flurl;
using Flurl.Http;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region InputScanners



        /// <summary>
        /// Lists the input scanners under a folder, reached through the folder's "InputScanners"
        /// link.
        /// </summary>
        public async Task<IEnumerable<InputScannerInfo>> GetInputScannersAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<InputScannerInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "InputScanners"));
        }

        /// <summary>
        /// Posts the new scanner to the folder's "InputScanners" collection and returns the object
        /// that Post returns, not the argument passed in.
        /// </summary>
        public async Task<InputScannerInfo> AddInputScannerAsync(FolderInfo folder, InputScannerInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "InputScanners"));
        }

        /// <summary>
        /// Takes no parent, unlike the add call, so the item itself must carry what Put needs to
        /// address it.
        /// </summary>
        public async Task UpdateInputScannerAsync(InputScannerInfo item)
        {
            await Put(item);
        }

        public async Task DeleteInputScannerAsync(InputScannerInfo item)
        {
            await Delete(item);
        }
        #endregion

        #region Instances



        /// <summary>
        /// Calls Get with no path segments, so the request goes to the helper's default location.
        /// </summary>
        public async Task<InstanceInfo> GetCurrentInstanceAsync()
        {
            return await Get<InstanceInfo>();
        }

        /// <summary>
        /// Adds an instance under a folder. The flags go in the query string rather than the JSON
        /// body, and regionCode is always sent, as 0 when the caller leaves it out.
        /// </summary>
        public async Task<InstanceInfo> AddInstanceAsync(FolderInfo folder, InstanceInfo instance, bool isSharedInstance, int regionCode = 0)
        {

            try
            {
                // Both path segments are built inside the try, but only FlurlHttpException is
                // caught. An InvalidOperationException from Single therefore reaches the caller
                // unwrapped.
                return await BaseAddress
                                    .AppendPathSegment(folder.Href)
                                    .AppendPathSegment(folder.Links.Single(x => x.Relation == "Instances"))
                                    .SetQueryParam("isSharedInstance", isSharedInstance)
                                    .SetQueryParam("regionCode", regionCode)
                                    .WithClient(FlurlClient)
                                    .PostJsonAsync(instance)
                                    .ReceiveJson<InstanceInfo>();
            }
            catch (FlurlHttpException e)
            {
                // Wraps the HTTP failure so callers catch one exception type. nameof records which
                // operation failed.
                throw new FailedOutcomeException(e, null, nameof(AddInstanceAsync));
            }
        }

        public async Task<IEnumerable<InstanceInfo>> GetInstancesAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<InstanceInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Instances"));
        }
        #endregion
        #region InstanceSettings



        /// <summary>
        /// Reads an instance's settings through its "Settings" link. SaveSettingsForInstanceAsync
        /// writes back through the same link.
        /// </summary>
        public async Task<InstanceSettingsInfo> GetSettingsForInstance(InstanceInfo instanceInfo)
        {
            return await Get<InstanceSettingsInfo>(instanceInfo.Href, instanceInfo.Links.Single(x => x.Relation == "Settings"));
        }

        public async Task SaveSettingsForInstanceAsync(InstanceInfo instanceInfo, InstanceSettingsInfo instanceSettingsInfo)
        {
            // Replaces the settings with a PUT. The instance supplies the address, and the
            // settings object is the body.
            await Put(instanceSettingsInfo, instanceInfo.Href, instanceInfo.Links.Single(x => x.Relation == "Settings"));
        }
        #endregion
        #region Instance (non-CRUD)


        /// <summary>
        /// The license calls use the fixed segment "licenses" under the instance Href instead of
        /// looking up a link relation.
        /// </summary>
        public async Task<LicenseInfo> AddLicenseAsync(InstanceInfo instance, string certificate)
        {

            try
            {
                // The certificate string is sent with PostJsonAsync, so it travels as a JSON
                // string value, not as raw text.
                return await BaseAddress
                                    .AppendPathSegment(instance.Href)
                                    .AppendPathSegment("licenses")
                                    .WithClient(FlurlClient)
                                    .PostJsonAsync(certificate)
                                    .ReceiveJson<LicenseInfo>();
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(AddLicenseAsync));
            }

        }

        /// <summary>
        /// Lists licenses from the same "licenses" path that AddLicenseAsync posts to. Failures are
        /// wrapped the same way.
        /// </summary>
        public async Task<IEnumerable<LicenseInfo>> GetLicensesAsync(InstanceInfo instance)
        {
            try
            {
                return await BaseAddress
                                    .AppendPathSegment(instance.Href)
                                    .AppendPathSegment("licenses")
                                    .WithClient(FlurlClient)
                                    .GetJsonAsync<IEnumerable<LicenseInfo>>();
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(GetLicensesAsync));
            }
        }

        /// <summary>
        /// Regions come from a fixed management path and need no folder or instance.
        /// </summary>
        public async Task<IEnumerable<Region>> GetRegionsAsync()
        {
            return await Get<IEnumerable<Region>>("api", "management", "regions");
        }

        /// <summary>
        /// Sets the instance's domain name with a PUT to its "fqdn" sub-path, sending the new name
        /// as a JSON string.
        /// </summary>
        public async Task ChangeFullyQualifiedDomainNameAsync(InstanceInfo instance, string newFqdn)
        {
            try
            {
                await BaseAddress
                                .AppendPathSegment(instance.Href)
                                .AppendPathSegment("fqdn")
                                .WithClient(FlurlClient)
                                .PutJsonAsync(newFqdn);
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(ChangeFullyQualifiedDomainNameAsync));
            }
        }

        /// <summary>
        /// The request needs a body, so an empty anonymous object is sent, which serializes as {}.
        /// </summary>
        public async Task Holiday2OptInAsync(InstanceInfo instance)
        {
            try
            {
                await BaseAddress
                                .AppendPathSegment(instance.Href)
                                .AppendPathSegment("holiday2optin")
                                .WithClient(FlurlClient)
                                .PutJsonAsync(new { });
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(Holiday2OptInAsync));
            }
        }

        /// <summary>
        /// Sends the whole policy object as JSON to the instance's "passwordpolicy" sub-path.
        /// </summary>
        public async Task SetInstancePasswordPolicyAsync(InstanceInfo instance, PasswordPolicy newPolicy)
        {
            try
            {
                await BaseAddress
                                .AppendPathSegment(instance.Href)
                                .AppendPathSegment("passwordpolicy")
                                .WithClient(FlurlClient)
                                .PutJsonAsync(newPolicy);
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(SetInstancePasswordPolicyAsync));
            }
        }

        /// <summary>
        /// The time zone string goes unchanged to the "timezone" sub-path as a JSON string value.
        /// </summary>
        public async Task SetInstanceTimeZoneAsync(InstanceInfo instance, string newTimeZone)
        {
            try
            {
                await BaseAddress
                                .AppendPathSegment(instance.Href)
                                .AppendPathSegment("timezone")
                                .WithClient(FlurlClient)
                                .PutJsonAsync(newTimeZone);
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(SetInstanceTimeZoneAsync));
            }
        }
        #endregion
        #region iStarDoorActions



        /// <summary>
        /// priority is always passed to GetWithParams, as 0 when the caller leaves it out.
        /// </summary>
        public async Task<IEnumerable<iStarDoorActionInfo>> GetiStarDoorActionsAsync(FolderInfo folder, int priority = 0)
        {
            return await GetWithParams<IEnumerable<iStarDoorActionInfo>>(new { priority }, folder.Href, folder.Links.Single(x => x.Relation == "iStarDoorActions"));
        }

        public async Task<iStarDoorActionInfo> AddiStarDoorActionAsync(FolderInfo folder, iStarDoorActionInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "iStarDoorActions"));
        }

        public async Task UpdateiStarDoorActionAsync(iStarDoorActionInfo item)
        {
            await Put(item);
        }

        public async Task DeleteiStarDoorActionAsync(iStarDoorActionInfo item)
        {
            await Delete(item);
        }
        #endregion

        #region JobDefinitions



        /// <summary>
        /// Job definitions hang off an instance, not a folder, so they are found through the
        /// instance's "JobDefinitions" link.
        /// </summary>
        public async Task<IEnumerable<JobDefinitionInfo>> GetJobDefinitionsAsync(InstanceInfo instance)
        {
            return await Get<IEnumerable<JobDefinitionInfo>>(instance.Href, instance.Links.Single(x => x.Relation == "JobDefinitions"));
        }

        public async Task<JobDefinitionInfo> AddJobDefinitionAsync(InstanceInfo instance, JobDefinitionInfo JobDefinition)
        {
            return await Post(JobDefinition, instance.Href, instance.Links.Single(x => x.Relation == "JobDefinitions"));
        }

        public async Task UpdateJobDefinitionAsync(JobDefinitionInfo JobDefinition)
        {
            await Put(JobDefinition);
        }

        public async Task DeleteJobDefinitionAsync(JobDefinitionInfo JobDefinition)
        {
            await Delete(JobDefinition);
        }
        #endregion
        #region KoneCabinAccess



        public async Task<IEnumerable<KoneCabinAccessInfo>> GetKoneCabinAccessAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<KoneCabinAccessInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "KoneCabinAccess"));
        }

        /// <summary>
        /// Unlike the other add calls, this one checks the response: a result with a null or empty
        /// Href fails at once. A null result throws on the Href access itself.
        /// </summary>
        public async Task<KoneCabinAccessInfo> AddKoneCabinAccessAsync(FolderInfo folder, KoneCabinAccessInfo item)
        {
            var result = await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "KoneCabinAccess"));
            if(string.IsNullOrEmpty(result.Href))
            {
                throw new NullReferenceException("Post failed to get an Href as the result");
            }
            return result;
        }

        /// <summary>
        /// Returns Put's task directly without awaiting, so the caller's await sees Put's outcome
        /// unchanged.
        /// </summary>
        public Task UpdateKoneCabinAccessAsync(KoneCabinAccessInfo item)
        {
            return Put(item);
        }

        public Task DeleteKoneCabinAccessAsync(KoneCabinAccessInfo item)
        {
            return Delete(item);
        }

        #endregion

        #region LdapAgent



        public async Task<IEnumerable<LdapAgentInfo>> GetLdapAgentsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<LdapAgentInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "LdapAgents"));
        }

        public async Task<LdapAgentInfo> AddLdapAgentAsync(FolderInfo folder, LdapAgentInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "LdapAgents"));
        }

        public async Task UpdateLdapAgentAsync(LdapAgentInfo item)
        {
            await Put(item);
        }

        public async Task DeleteLdapAgentAsync(LdapAgentInfo item)
        {
            await Delete(item);
        }
        /// <summary>
        /// Sends the whole agent object as the body of a PUT to its "ping" sub-path under the
        /// agent's Href.
        /// </summary>
        public async Task UpdateLdapAgentLastPing(LdapAgentInfo item)
        {
            await Put(item, item.Href, "ping");
        }
        #endregion
        #region LdapQueries

        public async Task<IEnumerable<LdapQueryInfo>> GetLdapQueriesAsync(FolderInfo folder)
        {
            return (await Get<IEnumerable<LdapQueryInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "LdapQueries")));
        }

        public async Task<LdapQueryInfo> AddLdapQueryAsync(FolderInfo folder, LdapQueryInfo item)
        {
            return (await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "LdapQueries")));
        }

        public async Task UpdateLdapQueryAsync(LdapQueryInfo item)
        {
            await Put(item);
        }

        public async Task DeleteLdapQueryAsync(LdapQueryInfo item)
        {
            await Delete(item);
        }

        /// <summary>
        /// Links an existing query to an agent through the connected-object helper under the
        /// "LdapQuery" name. RemoveLdapQueryFromAgent and GetLdapQueriesForLdapAgentAsync use the
        /// same name.
        /// </summary>
        public async Task AddLdapQueryToAgent(LdapAgentInfo ldapAgent, LdapQueryInfo ldapQuery)
        {
            await AssignConnectedObjectAsync(ldapAgent, ldapQuery, "LdapQuery");

        }

        public async Task RemoveLdapQueryFromAgent(LdapAgentInfo ldapAgent, LdapQueryInfo ldapQuery)
        {
            await RemoveConnectedObjectAsync(ldapAgent, ldapQuery, "LdapQuery");
        }

        public async Task<IEnumerable<LdapQueryInfo>> GetLdapQueriesForLdapAgentAsync(LdapAgentInfo ldapAgent)
        {
            // OfType keeps only LdapQueryInfo entries, so other object types and nulls from the
            // helper are dropped.
            return (await GetConnectedObjectsAsync(ldapAgent, "LdapQuery")).OfType<LdapQueryInfo>();
        }
        /// <summary>
        /// Sends a bare DateTime as the PUT body to the query's "LastSyncTime" link.
        /// </summary>
        public async Task UpdateLdapQueryLastSyncTime(LdapQueryInfo ldapQuery, DateTime lastSyncTime)
        {
            await Put(lastSyncTime, ldapQuery.Href, ldapQuery.Links.Single(x => x.Relation == "LastSyncTime"));
        }

        /// <summary>
        /// Sends a bare long as the body to the query's "LastUsnChanged" link. A query without that
        /// link throws before any request.
        /// </summary>
        public async Task UpdateLdapQueryLastUsnChanged(LdapQueryInfo ldapQuery, long lastUsnChanged)
        {
            await Put(lastUsnChanged, ldapQuery.Href, ldapQuery.Links.Single(x => x.Relation == "LastUsnChanged"));
        }
        #endregion
        #region Keep Instance Move



        /// <summary>
        /// The move goes to a fixed management endpoint. Only the two instances' Key values are
        /// sent, and their Href values are not used.
        /// </summary>
        public async Task MoveInstanceAsync(InstanceInfo source, InstanceInfo newParentInstance)
        {
            try
            {
                await BaseAddress
                                .AppendPathSegments("api", "management", "moveinstance")
                                .WithClient(FlurlClient)
                                .PostJsonAsync(new MoveInstanceRequest { SourceInstanceKey = source.Key, ToInstanceKey = newParentInstance.Key });
            }
            catch (FlurlHttpException f)
            {
                throw new FailedOutcomeException(f, null, nameof(MoveInstanceAsync));
            }
        }

        #endregion
        #region MobilePlatformApps

        /// <summary>
        /// Platform apps are found through the mobile app's "MobilePlatformApps" link, not through
        /// a folder.
        /// </summary>
        public async Task<IEnumerable<MobilePlatformAppInfo>> GetMobilePlatformAppsAsync(MobileAppInfo mobileApp)
        {
            return await Get<IEnumerable<MobilePlatformAppInfo>>(mobileApp.Href, mobileApp.Links.Single(x => x.Relation == "MobilePlatformApps"));
        }

        public async Task<MobilePlatformAppInfo> AddMobilePlatformAppAsync(MobileAppInfo mobileApp, MobilePlatformAppInfo platformApp)
        {
            return await Post(platformApp, mobileApp.Href, mobileApp.Links.Single(x => x.Relation == "MobilePlatformApps"));
        }
        #endregion
        #region MobilePlatformAppEndpoints

        /// <summary>
        /// Returns a list, even though the method name is singular.
        /// </summary>
        public async Task<IEnumerable<MobilePlatformAppEndpointInfo>> GetMobilePlatformEndpointAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<MobilePlatformAppEndpointInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "MobilePlatformEndpoints"));
        }
        #endregion
    }
}
