/*
 * Wraps the web API's HTTP calls for SPC panel doors and outputs, SAML admin configuration, the
 * current user's two-factor settings, users, groups, persons and visits. Most methods follow
 * hypermedia: they take the Href of a resource the caller already fetched, plus the one entry in
 * its Links whose Relation matches a fixed name, and hand both to the class's Get, Post, Put,
 * Delete or Execute helpers. The rest build a URL from BaseAddress with Flurl path segments, send
 * it through the shared FlurlClient, and usually rethrow FlurlHttpException as
 * FailedOutcomeException tagged with the method name. Callers must therefore load parent resources
 * first, so that Href and Links are filled in.
 */
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region spcpaneldoors

        public async Task<IEnumerable<SpcPanelDoorInfo>> GetSpcPanelDoorsAsync(SpcPanelInfo SpcPanel)
        {
            // Single throws InvalidOperationException when the panel has no "SpcDoors" link or
            // more than one, so the request is never sent in either case.
            return await Get<IEnumerable<SpcPanelDoorInfo>>(SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcDoors"));
        }

        public async Task<SpcPanelDoorInfo> AddSpcPanelDoorAsync(SpcPanelInfo SpcPanel, string areaObjectId, string zoneObjectId, SpcPanelDoorInfo SpcPanelDoor)
        {
            // The anonymous object's property names, areaObjectId and zoneObjectId, become the
            // parameter names sent next to the door body.
            return await PostWithParams<SpcPanelDoorInfo>(SpcPanelDoor, new { areaObjectId, zoneObjectId }, SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcDoors"));
        }

        public async Task UpdateSpcPanelDoorModeAsync(SpcPanelDoorInfo SpcPanelDoor, SpcPanelDoorMode mode)
        {
            // Only the mode value is sent, to the door's "Mode" link, so the rest of the door is
            // left as the server has it.
            await Put(mode, SpcPanelDoor.Href, SpcPanelDoor.Links.Single(l => l.Relation == "Mode"));
        }

        public async Task UpdateSpcPanelDoorAsync(SpcPanelDoorInfo SpcPanelDoor)
        {
            // Sends the whole door object to its own Href, unlike the mode call above, which
            // targets a sub-link.
            await Put(SpcPanelDoor, SpcPanelDoor.Href);
        }

        public async Task DeleteSpcPanelDoorAsync(SpcPanelDoorInfo SpcPanelDoor)
        {
            await Delete(SpcPanelDoor.Href);
        }
        #endregion

        #region spcpaneloutputs

        /// <summary>
        /// Doors and outputs follow the same pattern, using the panel's "SpcOutputs" link in place
        /// of "SpcDoors".
        /// </summary>
        public async Task<IEnumerable<SpcPanelOutputInfo>> GetSpcPanelOutputsAsync(SpcPanelInfo SpcPanel)
        {
            return await Get<IEnumerable<SpcPanelOutputInfo>>(SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcOutputs"));
        }

        public async Task<SpcPanelOutputInfo> AddSpcPanelOutputAsync(SpcPanelInfo SpcPanel, SpcPanelOutputInfo SpcPanelOutput)
        {
            return await Post<SpcPanelOutputInfo>(SpcPanelOutput, SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcOutputs"));
        }

        public async Task UpdateSpcPanelOutputAsync(SpcPanelOutputInfo SpcPanelOutput)
        {
            await Put(SpcPanelOutput, SpcPanelOutput.Href);
        }

        public async Task UpdateSpcPanelOutputStatusAsync(SpcPanelOutputInfo SpcPanelOutput, bool isSet)
        {
            // The bare boolean is the request body, sent to the output's "Status" link rather than
            // to the output itself.
            await Put(isSet, SpcPanelOutput.Href, SpcPanelOutput.Links.Single(l => l.Relation == "Status"));
        }

        public async Task DeleteSpcPanelOutputAsync(SpcPanelOutputInfo SpcPanelOutput)
        {
            await Delete(SpcPanelOutput.Href);
        }
        #endregion


        public async Task SetSamlServiceProviderConfiguration(SamlSpConfiguration configuration)
        {
            try
            {
                // SAML admin calls use fixed paths under BaseAddress instead of links; the set,
                // get and delete calls for the service provider all share the "spconfig" path and
                // differ only in HTTP verb.
                await BaseAddress.AppendPathSegments("saml", "admin", "spconfig").WithClient(FlurlClient).PostJsonAsync(configuration);
            }
            catch (FlurlHttpException exc)
            {
                // Passes the method name so that a caller catching the wrapped exception can tell
                // which call failed.
                throw new FailedOutcomeException(exc, null, "SetSamlServiceProviderConfiguration");
            }
        }

        public async Task SetSamlIdentityProviderConfiguration(SamlIdPConfiguration configuration)
        {
            try
            {
                // Identity provider configuration uses the separate "idpconfiguration" path, which
                // is shared with the get and delete calls below.
                await BaseAddress.AppendPathSegments("saml", "admin", "idpconfiguration").WithClient(FlurlClient).PostJsonAsync(configuration);
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "SetSamlIdentityProviderConfiguration");
            }
        }

        public async Task<SamlSpConfiguration> GetSamlServiceProviderConfigurationAsync()
        {
            try
            {
                return await BaseAddress.AppendPathSegments("saml", "admin", "spconfig").WithClient(FlurlClient).GetJsonAsync<SamlSpConfiguration>();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "GetSamlServiceProviderConfigurationAsync");
            }
        }

        public async Task DeleteSamlServiceProviderConfigurationAsync()
        {
            try
            {
                await BaseAddress.AppendPathSegments("saml", "admin", "spconfig").WithClient(FlurlClient).DeleteAsync();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "DeleteSamlServiceProviderConfigurationAsync");
            }
        }

        public async Task<string> DownloadServiceProviderSamlPublicKey(string localFolder, string fileName)
        {
            try
            {
                // Flurl writes the response body into localFolder under fileName and returns the
                // path of the saved file.
                return await BaseAddress.AppendPathSegments("saml", "admin", "spkeys").WithClient(FlurlClient).DownloadFileAsync(localFolder, fileName);
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "DownloadServiceProviderSamlPublicKey");
            }
        }

        public async Task<SamlIdPConfiguration> GetIdPConfigurationAsync()
        {
            try
            {
                return await BaseAddress.AppendPathSegments("saml", "admin", "idpconfiguration").WithClient(FlurlClient).GetJsonAsync<SamlIdPConfiguration>();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "GetIdPConfigurationAsync");
            }
        }

        public async Task DeleteIdPConfigurationAsync()
        {
            try
            {
                await BaseAddress.AppendPathSegments("saml", "admin", "idpconfiguration").WithClient(FlurlClient).DeleteAsync();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "DeleteIdPConfigurationAsync");
            }
        }

        public async Task EnableTfaAsync(string currentPassword)
        {
            try
            {
                // All four two-factor operations post to the same endpoint; only the Action field
                // chooses which one the server runs. Enabling and removing both require the
                // current password.
                await BaseAddress.AppendPathSegments("api", "currentuser", "tfa").WithClient(FlurlClient).PostJsonAsync(new TfaRequest { CurrentPassword = currentPassword, Action = TfaRequestActions.EnableTfa });
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "EnableTfaAsync");
            }
        }

        public async Task RemoveTfaAsync(string currentPassword)
        {
            try
            {
                await BaseAddress.AppendPathSegments("api", "currentuser", "tfa").WithClient(FlurlClient).PostJsonAsync(new TfaRequest { CurrentPassword = currentPassword, Action = TfaRequestActions.RemoveTfa });
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "RemoveTfaAsync");
            }
        }

        public async Task<byte[]> GetTfaSecretAsQrCodeImage(string currentPassword)
        {
            try
            {
                // The response is read as raw bytes rather than JSON, so the caller receives the
                // image data exactly as the server sent it.
                return await (BaseAddress.AppendPathSegments("api", "currentuser", "tfa").WithClient(FlurlClient).PostJsonAsync(new TfaRequest { CurrentPassword = currentPassword, Action = TfaRequestActions.GetSecretQrCodeImage })).ReceiveBytes();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "GetTfaSecretAsQrCodeImage");
            }
        }

        public async Task<bool> VerifyTfaCode(string onetimePassword)
        {
            try
            {
                // Only the one-time password is sent, with no current password, and the server's
                // JSON boolean is returned as the result of the check.
                return await (BaseAddress.AppendPathSegments("api", "currentuser", "tfa").WithClient(FlurlClient).PostJsonAsync(new TfaRequest { OneTimePassword = onetimePassword, Action = TfaRequestActions.VerifyTfaCode })).ReceiveJson<bool>();
            }
            catch (FlurlHttpException exc)
            {
                throw new FailedOutcomeException(exc, null, "VerifyTfaCode");
            }
        }

    public async Task<IEnumerable<UserInfo>> GetUsersAsync(FolderInfo folder)
    {
        // Users are listed and created through the folder's "Users" link.
        return await Get<IEnumerable<UserInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Users"));
    }

    public async Task<UserInfo> AddUserAsync(FolderInfo folder, UserInfo user)
    {
        return await Post<UserInfo>(user, folder.Href, folder.Links.Single(x => x.Relation == "Users"));
    }

    public async Task UpdateUserAsync(UserInfo user)
    {
        await Put<UserInfo>(user, user.Href);
    }

    public async Task DeleteUserAsync(UserInfo user)
    {
        // Passes the whole user object to the Delete overload, unlike the door and output deletes,
        // which pass only an Href.
        await Delete(user);
    }

    public async Task AddUserToGroupAsync(UserInfo user, GroupInfo group)
    {
        // Rejects a null group or a group with an empty Href before any request is made. The
        // exception is ArgumentNullException even when the group exists but its Href is empty. The
        // user argument is not checked here.
        if(String.IsNullOrEmpty(group?.Href))
        {
            throw new ArgumentNullException(nameof(group));
        }
        // The group's Href is the payload posted to the user's "Groups" link.
        await Execute(group.Href, user.Href, user.Links.Single(x => x.Relation == "Groups"));
    }

    public async Task RemoveUserFromGroupAsync(UserInfo user, GroupInfo group)
    {
        try
        {
            // Removal builds the path from the user's Href, then the "Groups" link, then
            // group.Key, the group's key rather than its Href, and sends DELETE to that path.
            await BaseAddress.AppendPathSegment(user.Href).AppendPathSegment(user.Links.Single(l => l.Relation == "Groups")).AppendPathSegment(group.Key).WithClient(FlurlClient).DeleteAsync();
        }
        catch (FlurlHttpException exc)
        {
            throw new FailedOutcomeException(exc, null, "RemoveUserFromGroupAsync");
        }
    }

    public async Task ChangePasswordAsync(UserInfo user, string newPassword, bool keepTFA = true)
    {
        // The new password travels as the body and keepTFA as a query parameter; with the default
        // true, the user's two-factor setup is requested to be kept.
        await ExecuteWithQueryParams(newPassword, new { keepTFA }, user.Href, user.Links.Single(x => x.Relation == "SetPassword"));
    }

    public async Task<IEnumerable<GroupInfo>> GetGroupsForUser(UserInfo userInfo)
    {
        return await Get<IEnumerable<GroupInfo>>(userInfo.Href, userInfo.Links.Single(x => x.Relation == "Groups"));
    }

    public async Task<UserInfo> GetUserByPersonAsync(PersonInfo personInfo)
    {
        return await Get<UserInfo>(personInfo.Href, personInfo.Links.Single(x => x.Relation == "User"));
    }

    public async Task<PersonInfo> GetPersonByUserAsync(UserInfo userInfo)
    {
        return await Get<PersonInfo>(userInfo.Href, userInfo.Links.Single(x => x.Relation == "Person"));
    }

    public async Task SetUserForPersonAsync(PersonInfo personInfo, UserInfo userInfo)
    {
        // Links a person to a user by posting the user's Href string to the person's "User" link;
        // the string result is discarded.
        await Post<string>(userInfo.Href, personInfo.Href, personInfo.Links.Single(x => x.Relation == "User"));
    }

    public async Task<UserInfo> GetCurrentUserAsync()
    {
        // The current user is reached by the fixed path api/currentuser, so no links are needed.
        return await Get<UserInfo>("api", "currentuser");
    }

    public async Task ResetPasswordAsync(string oldPassword, string newPassword)
    {
        await Put(new ResetPasswordRequest { OldPassword = oldPassword, NewPassword = newPassword }, "api", "currentuser", "resetpassword");
    }

    public async Task<byte[]> EncryptData(byte[] data)
    {
        // The byte array goes out as JSON and the reply is parsed as a JSON byte array. Unlike the
        // SAML and two-factor calls, HTTP errors here are not wrapped in FailedOutcomeException.
        return await (BaseAddress.AppendPathSegment("api").AppendPathSegment("currentuser").AppendPathSegment("encrypt").WithClient(FlurlClient).PostJsonAsync(data)).ReceiveJson<byte[]>();
    }

    public async Task<byte[]> DecryptData(byte[] data)
    {
        return await (BaseAddress.AppendPathSegment("api").AppendPathSegment("currentuser").AppendPathSegment("decrypt").WithClient(FlurlClient).PostJsonAsync(data)).ReceiveJson<byte[]>();
    }

    public async Task<Tuple<byte[], byte[]>> GetDecryptionKey()
    {
        // Returns the server's pair of byte arrays unchanged.
        return await Get<Tuple<byte[], byte[]>>("api", "currentuser", "decryption-key");
    }

    public async Task AcceptEulaAsync()
    {
        // Sends a PUT with a null JSON body; the endpoint itself records acceptance, and errors
        // are not wrapped.
        await BaseAddress.AppendPathSegment("api").AppendPathSegment("currentuser").AppendPathSegment("accepteula").WithClient(FlurlClient).PutJsonAsync(null);
    }

    public async Task<VisitInfo> GetVisitAsync(string href)
    {
        // The href is used exactly as given.
        return await Get<VisitInfo>(href);
    }

    public async Task UpdateVisitAsync(VisitInfo visit)
    {
        // Passes the visit object itself to the Put overload, with no separate path.
        await Put(visit);
    }

    public async Task DeleteVisitAsync(VisitInfo visit)
    {
        await Delete(visit);
    }

    public async Task<VisitInfo> AddVisitAsync(FolderInfo folder, VisitInfo visit)
    {
        // Visits are created through the folder's "Visits" link.
        return await Post<VisitInfo>(visit, folder.Href, folder.Links.Single(link => link.Relation == "Visits"));
    }

    public async Task<IEnumerable<VisitInfo>> GetVisitsAsync(FolderInfo folder, int? page = 0, int? pageSize = 1000, DateTime? dateRangeStarting = null, DateTime? dateRangeEnding = null)
    {
        try
        {
            // NullValueHandling.Ignore drops any null parameter from the query, so passing page =
            // null omits page entirely. Otherwise the defaults send page=0 and pageSize=1000. Each
            // date bound is converted to UTC, written in the sortable pattern yyyy-MM-ddTHH:mm:ss,
            // and suffixed with a lowercase "z". A bound left null is not sent at all.
            return await BaseAddress.AppendPathSegment(folder.Href).AppendPathSegment(folder.Links.Single(l => l.Relation == "Visits")).SetQueryParam("page", page, NullValueHandling.Ignore).SetQueryParam("pageSize", pageSize, NullValueHandling.Ignore).SetQueryParam("dateRangeStarting", dateRangeStarting.HasValue ? $"{dateRangeStarting.Value.ToUniversalTime():s}z" : null, NullValueHandling.Ignore).SetQueryParam("dateRangeEnding", dateRangeEnding.HasValue ? $"{dateRangeEnding.Value.ToUniversalTime():s}z" : null, NullValueHandling.Ignore).WithClient(FlurlClient).GetJsonAsync<IEnumerable<VisitInfo>>();
        }
        catch (FlurlHttpException exc)
        {
            throw new FailedOutcomeException(exc, null, "GetVisitsAsync");
        }
    }
    }
}
