/*
 * Wraps the server's object-related HTTP routes as async methods on the partial Client: monikers,
 * images, connections and references, notes, tags, legacy permissions, and service and panel
 * items. Most calls start from an already fetched object and build the URL from BaseAddress, that
 * object's Href and the link whose Relation names the feature. Single then requires exactly one
 * such link, or it throws InvalidOperationException before any request is sent. Requests go
 * through the shared FlurlClient, either directly or through the class's Get, Post, Put and Delete
 * helpers. Many direct calls catch FlurlHttpException and rethrow it as FailedOutcomeException
 * tagged with the calling method's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region Monikers

        /// <summary>
        /// The object's Href and its single "Monikers" link are handed to the Get helper as the
        /// route pieces. No link, or more than one, throws before the request.
        /// </summary>
        public async Task<IEnumerable<MonikerItem>> GetMonikersAsync(BaseInfo baseInfo) =>
            await Get<IEnumerable<MonikerItem>>(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Monikers"));

        /// <summary>
        /// Posts the moniker item through the Post helper to the same Monikers link that
        /// GetMonikersAsync reads.
        /// </summary>
        public async Task SetMonikerAsync(BaseInfo baseInfo, MonikerItem monikerItem) =>
            await Post(monikerItem, baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Monikers"));

        public async Task<int> SetIdentifierAsync(BaseInfo baseInfo, string @namespace)
        {
            try
            {
                // The body is an empty JSON object. All input travels in the Href/identifier path
                // and the namespace query parameter, and the reply is read as a plain int.
                return await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "identifier")
                    .SetQueryParam("namespace", @namespace)
                    .WithClient(FlurlClient)
                    .PostJsonAsync(new Object())
                    .ReceiveJson<int>();
            }
            catch (FlurlHttpException e)
            {
                // inFunction records which wrapper method failed, so code that catches
                // FailedOutcomeException can tell the operations apart.
                throw new FailedOutcomeException(e, inFunction: nameof(SetIdentifierAsync));
            }
        }

        public async Task DeleteMonikerAsync(BaseInfo baseInfo, string @namespace, string nickname)
        {
            try
            {
                // With fullyEncode false, slashes inside Href and the link are kept. For example,
                // "a/b" is appended as a/b, not a%2Fb, so a multi-segment Href stays a path.
                // Namespace and nickname together select the moniker.
                await BaseAddress
                    .AppendPathSegment(baseInfo.Href, false)
                    .AppendPathSegment(baseInfo.Links.Single(x => x.Relation == "Monikers"), false)
                    .SetQueryParam("namespace", @namespace)
                    .SetQueryParam("nickname", nickname)
                    .WithClient(FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(DeleteMonikerAsync));
            }
        }

        public async Task<T> GetByMonikerAsync<T>(string @namespace, string nickname) where T : BaseInfo
        {
            try
            {
                // Uses the fixed api/monikers route instead of an object's links, so no BaseInfo
                // is needed. The JSON is deserialized straight into T, and nothing here checks
                // that the returned object really is a T.
                return await BaseAddress
                    .AppendPathSegment("api", false)
                    .AppendPathSegment("monikers", false)
                    .SetQueryParam("namespace", @namespace)
                    .SetQueryParam("nickname", nickname)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<T>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(GetByMonikerAsync));
            }
        }

        #endregion

        #region Images

        /// <summary>
        /// useMongo is accepted for the callers that pass it; the server's images route does not
        /// read it, so it is not sent.
        /// </summary>
        public async Task<ImageInfo> AddImageToObjectAsync(BaseInfo baseInfo, ImageInfo imageData,
            bool replaceIfExisting = false, bool useMongo = false)
        {
            // Href and the Images link form the path, and replaceIfExisting goes in the query.
            // There is no catch, so HTTP failures reach the caller as Flurl's FlurlHttpException
            // rather than FailedOutcomeException.
            return await BaseAddress
                .AppendPathSegments(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Images")).SetQueryParam("replaceIfExisting", replaceIfExisting)
                .WithClient(FlurlClient)
                .PostJsonAsync(imageData)
                .ReceiveJson<ImageInfo>();
        }

        public async Task UpdateImageAsync(ImageInfo imageData)
        {
            // The Put helper receives only the image, with no separate route pieces.
            await Put(imageData);
        }

        public async Task DeleteImageAsync(ImageInfo imageInfo)
        {
            try
            {
                // The image's own Href addresses it directly, so the owning object is not needed.
                await BaseAddress
                    .AppendPathSegment(imageInfo.Href, false)
                    .WithClient(FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(DeleteImageAsync));
            }
        }

        public async Task<ImageInfo> GetImageByCategoryAsync(BaseInfo objectInfo, string category)
        {
            try
            {
                // The category query parameter picks one image, and the reply is read as a single
                // ImageInfo, not a list.
                return await BaseAddress
                    .AppendPathSegment(objectInfo.Href, false)
                    .AppendPathSegment(objectInfo.Links.Single(x => x.Relation == "Images"), false)
                    .SetQueryParam("category", category)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<ImageInfo>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(GetImageByCategoryAsync));
            }
        }

        /// <summary>
        /// Reads from the same Images link that AddImageToObjectAsync posts to, deserialized as a
        /// list.
        /// </summary>
        public async Task<IEnumerable<ImageInfo>> GetImagesForObjectAsync(BaseInfo baseInfo) =>
            await Get<IEnumerable<ImageInfo>>(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Images"));

        #endregion

        #region ConnectedObjects

        /// <summary>
        /// Links the connected object to target under the given relation. isOneToOne is passed to
        /// the server, which decides how existing links for that relation are treated.
        /// useMongo and enforceUniqueReferenceCount are accepted for the callers that pass them;
        /// the server's connections route reads neither, so they are not sent.
        /// </summary>
        public async Task AssignConnectedObjectAsync(BaseInfo target, BaseInfo connectedObject, string relation, bool isOneToOne = false, object metaData = null, bool useMongo = false, bool enforceUniqueReferenceCount = true)
        {
            // Metadata is converted before the argument checks below, and a null metaData gives a
            // null body.
            var data = metaData?.ToBson();
            // The three checks run in this order, and each throws NullReferenceException with its
            // own message; a null target fails the first. SingleOrDefault still throws
            // InvalidOperationException if target carries more than one Connections link.
            if (string.IsNullOrWhiteSpace(target?.Href)) throw new NullReferenceException("Target.Href is missing");
            if (string.IsNullOrWhiteSpace(connectedObject?.Key)) throw new NullReferenceException($"{nameof(connectedObject)}.Key is missing");
            if (string.IsNullOrWhiteSpace(target?.Links?.SingleOrDefault(x => x.Relation == "Connections"))) throw new NullReferenceException("Target.Links with Relation (Connections) is missing");

            try
            {
                // The relation becomes a path segment after the Connections link, and the
                // connected object is identified only by its Key in relatedKey. For example,
                // relation "parent" and key "k1" give .../parent?isOneToOne=...&relatedKey=k1.
                // Because fullyEncode is false, a '/' in relation would add segments.
                await BaseAddress
                    .AppendPathSegment(target.Href, false)
                    .AppendPathSegment(target.Links.Single(x => x.Relation == "Connections"), false)
                    .AppendPathSegment(relation, false)
                    .SetQueryParam("isOneToOne", isOneToOne)
                    .SetQueryParam("relatedKey", connectedObject.Key)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(data);
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(AssignConnectedObjectAsync));
            }
        }

        /// <summary>
        /// The Connections link, the relation and the connected object's Key are passed to the
        /// Delete helper as route pieces, in that order.
        /// </summary>
        public async Task RemoveConnectedObjectAsync(BaseInfo target, BaseInfo connectedObject, string relation) =>
            await Delete(target.Href, target.Links.Single(x => x.Relation == "Connections"), relation,
                connectedObject.Key);

        /// <summary>
        /// Overload for when only the connected object's key is at hand; it passes the same route
        /// pieces as the overload above.
        /// </summary>
        public async Task RemoveConnectedObjectAsync(BaseInfo target, string connectedObjectKey, string relation) =>
            await Delete(target.Href, target.Links.Single(x => x.Relation == "Connections"), relation,
                connectedObjectKey);

        public async Task<IEnumerable<BaseInfo>> GetConnectedObjectsAsync(BaseInfo target, string relation = null)
        {
            // The optional relation is forwarded unchanged to the Get helper as the last route
            // piece.
            return await Get<IEnumerable<BaseInfo>>(target.Href, target.Links.Single(x => x.Relation == "Connections"), relation);
        }

        public async Task<IEnumerable<BaseInfo>> GetConnectedObjectsAsync(EventMessageData target, string relation = null)
        {
            // Same lookup for an event message, which also carries an Href and Links.
            return await Get<IEnumerable<BaseInfo>>(target.Href, target.Links.Single(x => x.Relation == "Connections"), relation);
        }

        public async Task<IEnumerable<T>> GetReferencingObjectsAsync<T>(BaseInfo target,
            string relation = null) where T : BaseInfo
        {
            // Reads the objects that point at target, via its References link. With Flurl's
            // default null handling, a null relation leaves the query parameter out. The list is
            // deserialized as BaseInfo, and OfType keeps only elements whose runtime type is T or
            // derives from it; when T is BaseInfo, nothing is dropped. There is no catch here.
            return (await BaseAddress
                    .AppendPathSegment(target.Href, false)
                    .AppendPathSegment(target.Links.Single(x => x.Relation == "References"), false)
                    .SetQueryParam("relation", relation)
                    .WithClient(FlurlClient)
                    .GetJsonAsync<IEnumerable<BaseInfo>>())
                .OfType<T>();
        }
        /// <summary>
        /// Posts the keys as a JSON array to api/baseinfo; a call with no keys posts []. Failures
        /// are not wrapped.
        /// </summary>
        public async Task<IEnumerable<BaseInfo>> GetByIdsAsync(params string[] keys) =>
            await BaseAddress.AppendPathSegment("api", false).AppendPathSegment("baseinfo", false)
                .WithClient(FlurlClient).PostJsonAsync(keys).ReceiveJson<IEnumerable<BaseInfo>>();

        public async Task<IEnumerable<T>> GetByMonikersAsync<T>(string @namespace, string[] nicknames)
        {
            try
            {
                // Same api/baseinfo route as GetByIdsAsync, but the posted strings are nicknames
                // scoped by the namespace query parameter. Unlike GetByMonikerAsync, T has no
                // constraint.
                return await BaseAddress.AppendPathSegment("api", false).AppendPathSegment("baseinfo", false).SetQueryParam("namespace", @namespace)
                    .WithClient(FlurlClient).PostJsonAsync(nicknames).ReceiveJson<IEnumerable<T>>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(GetByMonikersAsync));
            }
        }

        #endregion

        #region Notes
        public async Task<T> AddNoteAsync<T>(T baseInfo, NoteInfo note) where T : BaseInfo
        {
            // Posts the note to the object's Notes link, and the reply is read back as the same
            // type T as the object passed in. Failures are not wrapped.
            return await BaseAddress
                .AppendPathSegments(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Notes"))
                .WithClient(FlurlClient)
                .PostJsonAsync(note)
                .ReceiveJson<T>();
        }

        /// <summary>
        /// The note's Key is the last route piece, so the note must carry its Key.
        /// </summary>
        public async Task RemoveNoteAsync(BaseInfo baseInfo, NoteInfo note) =>
            await Delete(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Notes"), note.Key);

        #endregion

        #region Tags
        public async Task<T> AddTagAsync<T>(T baseInfo, string tag) where T : BaseInfo
        {
            try
            {
                // Tags use a fixed "tags" segment after Href rather than a link lookup. The tag is
                // sent as a JSON string body, so it needs no path encoding.
                return await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "tags")
                    .WithClient(FlurlClient)
                    .PostJsonAsync(tag)
                    .ReceiveJson<T>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(AddTagAsync));
            }
        }

        public async Task RemoveTagAsync(BaseInfo baseInfo, string tag)
        {
            try
            {
                // The tag goes into a path segment here, so it is URL-encoded first. A tag
                // containing '/' or '?' would otherwise change the route. With
                // Uri.EscapeDataString, "a b/c" becomes "a%20b%2Fc".
                var encoded = Uri.EscapeDataString(tag);

                await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "tags", encoded)
                    .WithClient(FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(RemoveTagAsync));
            }
        }

        /// <summary>
        /// This variant lets Flurl encode the tag fully into the path segment (a space as %20, not
        /// +), so no manual UrlEncode is done.
        /// </summary>
        public async Task RemoveTag2Async(BaseInfo baseInfo, string tag)
        {
            try
            {
                // Href and "tags" are appended with default encoding, so slashes in Href still
                // split into segments. Only the tag is fully encoded; for example, "a b/c" becomes
                // a%20b%2Fc.
                await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "tags")
                    .AppendPathSegment(tag, true)
                    .WithClient(FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(RemoveTag2Async));
            }
        }

        public async Task<T> ReplaceTagAsync<T>(T baseInfo, string tag, string newTag) where T : BaseInfo
        {
            try
            {
                // As in RemoveTagAsync, the old tag sits in the path and is escaped first. The new
                // tag travels as the JSON body and is not escaped.
                var encoded = Uri.EscapeDataString(tag);
                return await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "tags", encoded)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(newTag)
                    .ReceiveJson<T>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(ReplaceTagAsync));
            }
        }

        public async Task<T> ReplaceTag2Async<T>(T baseInfo, string tag, string newTag) where T : BaseInfo
        {
            try
            {
                // Uses the "tags2" route with the old tag as a query parameter, which Flurl
                // encodes, so no manual escaping is done. The new tag is the JSON body.
                return await BaseAddress
                    .AppendPathSegments(baseInfo.Href, "tags2")
                    .SetQueryParam("tag", tag)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(newTag)
                    .ReceiveJson<T>();
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(ReplaceTag2Async));
            }
        }
        #endregion

        #region Permissions

        /// <summary>
        /// Reads the legacy permission list from the object's single Permissions link.
        /// </summary>
        [Obsolete("Not compatible with OperationRights.  Only use for on site installations that have not upgraded to new OperationRight model")]
        public async Task<IEnumerable<PermissionItem>> GetPermissionsAsync(BaseInfo baseInfo) =>
            await Get<IEnumerable<PermissionItem>>(baseInfo.Href,
                baseInfo.Links.Single(x => x.Relation == "Permissions"));

        [Obsolete(
            "Not compatible with OperationRights.  Only use for on site installations that have not upgraded to new OperationRight model")]
        public async Task SetPermissionsAsync(BaseInfo baseInfo, string userId, bool includeChildren,
            params Privilege[] privileges)
        {
            try
            {
                // userId and the privileges go in the body as one PermissionItem, and an empty
                // privileges array still posts an item. includeChildren goes in the query.
                await BaseAddress
                    .AppendPathSegments(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Permissions"))
                    .SetQueryParam("includeChildren", includeChildren)
                    .WithClient(FlurlClient)
                    .PostJsonAsync(new PermissionItem {UserId = userId, Privileges = privileges});
            }
            catch (FlurlHttpException e)
            {
                throw new FailedOutcomeException(e, inFunction: nameof(SetPermissionsAsync));
            }
        }

        /// <summary>
        /// userId is the last route piece given to the Delete helper.
        /// </summary>
        [Obsolete(
            "Not compatible with OperationRights.  Only use for on site installations that have not upgraded to new OperationRight model")]
        public async Task RemovePermissionsAsync(BaseInfo baseInfo, string userId) =>
            await Delete(baseInfo.Href, baseInfo.Links.Single(x => x.Relation == "Permissions"), userId);

        #endregion

        #region BoschServicePanelService

        /// <summary>
        /// Items are found through the folder's own link of this relation, so the folder must carry
        /// exactly one such link.
        /// </summary>
        public async Task<IEnumerable<BoschServiceInfo>> GetBoschServicesAsync(FolderInfo folder) =>
            await Get<IEnumerable<BoschServiceInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "BoschServices"));

        /// <summary>
        /// Returns whatever the Post helper yields for the posted item.
        /// </summary>
        public async Task<BoschServiceInfo> AddBoschServiceAsync(FolderInfo folder, BoschServiceInfo item) =>
            await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "BoschServices"));

        /// <summary>
        /// Update and delete receive only the item, with no folder or link, as UpdateImageAsync
        /// does for images.
        /// </summary>
        public async Task UpdateBoschServiceAsync(BoschServiceInfo item) => await Put(item);

        public async Task DeleteBoschServiceAsync(BoschServiceInfo item) => await Delete(item);

        /// <summary>
        /// Panels are reached through a service item's own link, so the service must first be read
        /// from its folder.
        /// </summary>
        public async Task<IEnumerable<BoschPanelInfo>> GetBoschPanelsAsync(BoschServiceInfo service) =>
            await Get<IEnumerable<BoschPanelInfo>>(service.Href, service.Links.Single(x => x.Relation == "BoschPanels"));

        #endregion
    }
}
