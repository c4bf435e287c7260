/*
 * Wraps the web API's endpoints for Bosch panels and services, cameras, card assignments, card
 * formats, cardholder groups and controllers as async methods on the partial Client. Most methods
 * locate their target from an entity's Href plus one of its Links picked by relation name, then
 * hand both to the shared Get, Post, Put or Delete helpers. A few build URLs directly from
 * BaseAddress with Flurl and the shared FlurlClient. Those with a try block rethrow
 * FlurlHttpException as FailedOutcomeException tagged with the method name, while the other direct
 * Flurl calls let it propagate.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl;
using Newtonsoft.Json;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    /// <summary>
    /// Contains all Web Services calls for client applications to use.
    /// </summary>
    public partial class Client
    {
        #region Boch Panel

        

        public async Task UpdateBoschPanelLastPingAsync(BoschPanelInfo item)
        {
            // Links.Single throws InvalidOperationException when the item has no link with
            // relation LastPing or has more than one, so the request is never sent in that case;
            // every relation lookup in this class behaves the same way.
            await Put(item, item.Href, item.Links.Single(x => x.Relation == "LastPing"));
        }
        #endregion

        #region Bosch Service

        

        public async Task UpdateBoschServiceLastPingAsync(BoschServiceInfo item)
        {
            // Unlike the panel variant, the body sent is an empty string rather than the item; the
            // service is identified only by its Href and LastPing link.
            await Put(string.Empty, item.Href, item.Links.Single(x => x.Relation == "LastPing"));
        }

        #endregion

        #region Bosch Panel

        public async Task SetVersionForBoschPanelAsync(BoschPanelInfo item, string versionNumber)
        {
            // The version string itself is the request body, sent to the Href and Version link of
            // the panel.
            await Put(versionNumber, item.Href, item.Links.Single(x => x.Relation == "Version"));
        }

        #endregion

        #region Cameras

        public async Task<IEnumerable<CameraInfo>> GetCamerasAsync(FolderInfo folder)
        {
            // The same folder link with relation Cameras serves both listing here and adding in
            // AddCameraAsync; only the helper, and so the HTTP verb, differs.
            return await Get<IEnumerable<CameraInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Cameras"));
        }

        public async Task<CameraInfo> AddCameraAsync(FolderInfo folder, CameraInfo item)
        {
            // The value returned is whatever the Post helper yields for the posted camera, not the
            // item passed in.
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Cameras"));
        }

        public async Task UpdateCameraAsync(CameraInfo item)
        {
            // Only the item is passed, so the target address comes from the item itself inside
            // Put, unlike UpdateCardFormatAsync, which also passes the Href.
            await Put(item);
        }

        public async Task DeleteCameratAsync(CameraInfo item)
        {
            await Delete(item);
        }

        #endregion

        #region CardAssignments

        public async Task<IEnumerable<CardAssignmentInfo>> GetCardAssignmentsForPersonAsync(PersonInfo person)
        {
            // Person card assignments sit under the person's link with relation Cards.
            return await Get<IEnumerable<CardAssignmentInfo>>(person.Href, person.Links.Single(x => x.Relation == "Cards"));
        }

        public async Task<CardAssignmentInfo> AddCardAssignmentAsync(PersonInfo person, CardAssignmentInfo cardAssignment)
        {
            return await Post(cardAssignment, person.Href, person.Links.Single(x => x.Relation == "Cards"));
        }

        public async Task UpdateCardAssignmentAsync(CardAssignmentInfo cardAssignment)
        {
            await Put(cardAssignment);
        }

        public async Task IncrementCardUseCount(CardAssignmentInfo cardAssignment)
        {
            // The URL is BaseAddress, then the assignment's Href, then incrementusecount, sent as
            // a PUT with no content. This call has no try block, so a FlurlHttpException reaches
            // the caller unwrapped.
            await BaseAddress
                .AppendPathSegments(cardAssignment.Href, "incrementusecount")
                .WithClient(FlurlClient)
                .PutAsync(null, cancellationToken: default(System.Threading.CancellationToken));
        }

        public async Task DeleteCardAssignmentAsync(CardAssignmentInfo cardAssignment)
        {
            await Delete(cardAssignment);
        }

        public async Task SetIsDisabledAsync(CardAssignmentInfo cardAssignment, bool isDisabled)
        {
            try
            {
                // The flag travels as the isDisabled query parameter on a bodiless PUT to the
                // assignment's setIsDisabled path.
                await BaseAddress
                    .AppendPathSegments(cardAssignment.Href, "setIsDisabled")
                    .SetQueryParam("isDisabled", isDisabled)
                    .WithClient(FlurlClient)
                    .PutAsync(null, cancellationToken: default(System.Threading.CancellationToken));
            }
            catch (FlurlHttpException ex)
            {
                // No response is available to pass, so null goes in the second argument and the
                // method name identifies the failing call.
                throw new FailedOutcomeException(ex, null, nameof(SetIsDisabledAsync));
            }
        }

        #endregion

        #region CardFormat

        public async Task<IEnumerable<CardFormatInfo>> GetCardFormatsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<CardFormatInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "CardFormats"));
        }

        public async Task<CardFormatInfo> AddCardFormatAsync(FolderInfo folder, CardFormatInfo cardFormat)
        {
            return await Post(cardFormat, folder.Href, folder.Links.Single(x => x.Relation == "CardFormats"));
        }

        public async Task UpdateCardFormatAsync(CardFormatInfo cardFormat)
        {
            // Unlike UpdateCameraAsync, the Href is passed explicitly alongside the item.
            await Put(cardFormat, cardFormat.Href);
        }

        public async Task DeleteCardFormatAsync(CardFormatInfo cardFormat)
        {
            await Delete(cardFormat);
        }

        #endregion

        #region CardholderGroups

        public async Task<IEnumerable<CardholderGroupInfo>> GetCardholderGroupsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<CardholderGroupInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "CardholderGroups"));
        }

        public async Task<CardholderGroupInfo> AddCardholderGroupAsync(FolderInfo folder, CardholderGroupInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "CardholderGroups"));
        }

        public async Task UpdateCardholderGroupAsync(CardholderGroupInfo item)
        {
            await Put(item);
        }

        public async Task DeleteCardholderGroupAsync(CardholderGroupInfo item)
        {
            await Delete(item);
        }

        public async Task AddCardholderGroupAccessRightItemAsync(CardholderGroupInfo cardholderGroup, CardholderGroupAccessRightItem entryItem)
        {
            // Uses the fixed segment accessrightentries instead of a link looked up by relation,
            // so the group needs no matching entry in its Links.
            await Post(entryItem, cardholderGroup.Href, "accessrightentries");
        }

        public Task DeleteCardholderGroupAccessRightItemItemAsync(CardholderGroupInfo cardholderGroup, CardholderGroupAccessRightItem entryItem)
        {
            // The entry goes as the body of a DELETE to the path segments, and the task is
            // returned without awaiting it.
            return Delete(entryItem, cardholderGroup.Href, "accessrightentries");
        }

        #endregion

        #region Controllers

        public async Task<IEnumerable<ControllerInfo>> GetControllersAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<ControllerInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Controllers"));
        }

        public async Task<ControllerInfo> AddControllerAsync(FolderInfo folder, ControllerInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Controllers"));
        }

        public async Task<ControllerInfo> GetControllerByMacAddressAsync(FolderInfo folder, string macAddress)
        {
            try
            {
                // Builds BaseAddress, then the folder Href, then its Controllers link, and adds
                // the MAC address as a query parameter; the response is read as a single
                // ControllerInfo instead of the list that GetControllersAsync reads from the same
                // link.
                return await BaseAddress
                    .AppendPathSegment(folder.Href)
                    .AppendPathSegment(folder.Links.Single(x => x.Relation == "Controllers"))
                    .SetQueryParam("macAddress", macAddress)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<ControllerInfo>(cancellationToken: default(System.Threading.CancellationToken));
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(GetControllerByMacAddressAsync));
            }
        }

        public async Task<InstanceInfo> GetInstanceForController(ControllerInfo controller)
        {
            try
            {
                // Follows the controller's Instance link and deserializes the JSON response into
                // an InstanceInfo.
                return await BaseAddress
                    .AppendPathSegment(controller.Href)
                    .AppendPathSegment(controller.Links.Single(x => x.Relation == "Instance"))
                    .WithClient(FlurlClient)
                    .GetJsonAsync<InstanceInfo>(cancellationToken: default(System.Threading.CancellationToken));
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(GetInstanceForController));
            }
        }

        public async Task UpdateControllerAsync(ControllerInfo controller)
        {
            await Put(controller, controller.Href);
        }

        public async Task DeleteControllerAsync(ControllerInfo controller)
        {
            await Delete(controller);
        }

        public async Task<MacAddressQueryResult> ValidateMacAddress(string macAddress, string controllerId)
        {
            try
            {
                // Uses the fixed path api/verifymac, independent of any entity Href, with both the
                // MAC address and the controller id as query parameters.
                return await BaseAddress
                    .AppendPathSegment("api")
                    .AppendPathSegment("verifymac")
                    .SetQueryParam("macAddress", macAddress)
                    .SetQueryParam("controllerId", controllerId)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<MacAddressQueryResult>(cancellationToken: default(System.Threading.CancellationToken));
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(ValidateMacAddress));
            }
        }
        #endregion

        #region Card Formats

        public async Task AddCardFormatToControllerAsync(ControllerInfo controller, CardFormatInfo cardFormat)
        {
            // The card format's Href, not the format object, is the body, so the controller is
            // pointed at an existing format rather than sent a copy of it.
            await Put(cardFormat.Href, controller.Href, controller.Links.Single(x => x.Relation == "CardFormats"));
        }

        public async Task RemoveCardFormatFromControllerAsync(ControllerCardFormatInfo cardFormat)
        {
            // Takes a ControllerCardFormatInfo, the per-controller record returned by
            // GetCardFormatsForControllerAsync, rather than the folder-level CardFormatInfo.
            await Delete(cardFormat);
        }

        public async Task<IEnumerable<ControllerCardFormatInfo>> GetCardFormatsForControllerAsync(ControllerInfo controllerInfo)
        {
            return await Get<IEnumerable<ControllerCardFormatInfo>>(controllerInfo.Href, controllerInfo.Links.Single(x => x.Relation == "CardFormats"));
        }

        #endregion

        #region CommunicationPorts

        public async Task<IEnumerable<CommunicationPortDefinitionItem>> GetCommunicationPortDefinitionsAsync(ControllerInfo controllerInfo)
        {
            // This overload reads the port definitions through a specific controller's
            // CommunicationPorts link.
            return await Get<IEnumerable<CommunicationPortDefinitionItem>>(controllerInfo.Href, controllerInfo.Links.Single(x => x.Relation == "CommunicationPorts"));
        }

        public async Task<IEnumerable<CommunicationPortDefinitionItem>> GetCommunicationPortDefinitionsAsync(string controllerTypeInfoName)
        {
            // This overload needs no controller: it builds api/comports/ followed by the type
            // name. It has no try block, so HTTP failures surface as FlurlHttpException.
            return await BaseAddress
                   .AppendPathSegment("api")
                   .AppendPathSegment("comports")
                   .AppendPathSegment(controllerTypeInfoName)
                   .WithClient(FlurlClient)
                   .GetJsonAsync<IEnumerable<CommunicationPortDefinitionItem>>(cancellationToken: default(System.Threading.CancellationToken));
        }

        public async Task SetLastUpdatedOnForControllerAsync(ControllerInfo controller, DateTime lastUpdatedOn)
        {
            // The DateTime value itself is the request body, sent to the controller's
            // LastUpdatedOn link.
            await Put(lastUpdatedOn, controller.Href, controller.Links.Single(x => x.Relation == "LastUpdatedOn"));
        }

        public async Task SetVersionForControllerAsync(ControllerInfo controller, string version)
        {
            await Put(version, controller.Href, controller.Links.Single(x => x.Relation == "Version"));
        }

        public async Task<IEnumerable<ActivePortItem>> GetActivePortsAsync(ControllerInfo controller)
        {
            return await Get<IEnumerable<ActivePortItem>>(controller.Href, controller.Links.Single(x => x.Relation == "ActivePorts"));
        }

        #endregion

        #region CardAssignments

        public async Task<IEnumerable<CardAccessItem>> GetCardAssignmentsForControllerAsync(ControllerInfo controller)
        {
            // The controller's Cards link returns CardAccessItem records, a different type from
            // the CardAssignmentInfo list behind a person's Cards link.
            return await Get<IEnumerable<CardAccessItem>>(controller.Href, controller.Links.Single(x => x.Relation == "Cards"));
        }

        public async Task<IEnumerable<CardAccessItem>> GetCardAssignmentsForControllerByEventBatchAsync(ControllerInfo controller, string batchId)
        {
            // The anonymous object's single property is named batchId, and it goes to
            // GetWithParams along with the controller's Batch link.
            return await GetWithParams<IEnumerable<CardAccessItem>>(new { batchId }, controller.Href, controller.Links.Single(x => x.Relation == "Batch"));
        }

        #endregion

        #region Status

        public Task UpdateControllerStatusAsync(ControllerInfo controller, ControllerStatusItem status)
        {
            // The task from Put is returned without awaiting, so any failure shows up only when
            // the caller awaits the returned task.
            return Put(status, controller.Href, controller.Links.Single(l => l.Relation == "Status"));
        }

        public async Task<bool> UpdateControllerPeripheralStatusAsync(ControllerInfo controller, PeripheralStatusItem readerStatus)
        {
            try
            {
                // Sends the status as JSON to the fixed peripheral-status segment under the
                // controller Href, then reads the response body as a JSON boolean, which becomes
                // the method's result.
                return await BaseAddress
                    .AppendPathSegment(controller.Href)
                    .AppendPathSegment("peripheral-status")
                    .WithClient(FlurlClient)
                    .PutJsonAsync(readerStatus, cancellationToken: default(System.Threading.CancellationToken))
                    .ReceiveJson<bool>();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(UpdateControllerPeripheralStatusAsync));
            }
        }

        #endregion

        #region LocalAreas
        public async Task<IEnumerable<LocalAreaInfo>> GetLocalAreasForControllerAsync(ControllerInfo controller)
        {
            // Local areas are listed through the controller's LocalAreas link; as with every
            // lookup here, a missing or duplicated link makes Single throw before any request is
            // made.
            return await Get<IEnumerable<LocalAreaInfo>>(controller.Href, controller.Links.Single(l => l.Relation == "LocalAreas"));
        }

        #endregion
    }
}
