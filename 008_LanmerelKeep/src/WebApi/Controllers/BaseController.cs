using System;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lanmerel.Keep.AwsClient;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// This class provides methods that will operate on members of classes that derive from KeepObject.
    /// </summary>
    /// <typeparam name="T">A specific type that derives from KeepObject</typeparam>
    public class BaseController<T, T1> : RepositoryController where T : KeepObject, new() where T1 : BaseInfo
    {
        protected readonly Moniker ObjectMod = new Moniker { Namespace = "KeepApiEvents", Nickname = "ObjectMod" };

        public BaseController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {

        }

        /// <summary>
        /// Retrieve images that apply to an object. Does not include the actual images.
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <returns>HttpResult</returns>
        [Route("{id?}/images")]
        [HttpGet]
        public async Task<IHttpActionResult> GetCurrentImages([FromUri] string folderId = null, [FromUri] string id = null)
        {

            try
            {
                var repo = await Repository;
                var imageItems = await repo.GetImagePointersForObjectAsync(folderId, id);
                return Ok(Mapper.Map<IEnumerable<ImageInfo>>(imageItems));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ke, "Unexpected error in GetCurrentImage.POST.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Retrieve the image that matches a specified category
        /// </summary>
        /// <param name="category">name of the category  ( In the case where there are more than one images with the same category, return the latest)</param>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        [Route("{id?}/images")]
        [HttpGet]
        public async Task<IHttpActionResult> GetImageForCategory([FromUri]string category, [FromUri]string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;
                var imageItems = await repo.GetImagePointersForObjectAsync(folderId, id);

                // ObjectId creation time has one-second resolution, so this picks the newest image
                // whose Category equals the argument exactly. Example: "front" images created at
                // 10:00:01 and 10:00:05 give the 10:00:05 one. Images created in the same second
                // keep their repository order, because OrderByDescending is a stable sort.
                var result = imageItems.OrderByDescending(x => x.Id.CreationTime).FirstOrDefault(x => x.Category == category); 

                // Null covers both an object with no images and an object with none in this
                // category; both answer 404.
                if (result == null)
                    return NotFound();

                // The image content is fetched using the pointer's own InFolderId and Id, not the
                // folderId from the request.
                var image = await repo.GetImageAsync(result.InFolderId.ToString(), result.Id.ToString());
                var imageInfo = Mapper.Map<ImageInfo>(result);
                // The mapped pointer carries no image content, so the fetched image is attached
                // before it is returned.
                imageInfo.Image = image;
                return Ok(imageInfo);
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ke, "Unexpected error in BaseController.GetImageForCategory.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// remove the tags on the document 
        /// </summary>
        /// <param name="folderId">The Id of the folder</param>
        /// <param name="id">Id of the document</param>
        /// <param name="tag" >The tag we are trying to remove.</param>
        /// <returns>HTTPResult</returns>
        [Route("{id?}/tags/{tag}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveTag([FromUri]string folderId ,[FromUri]string tag ,[FromUri] string id = null)
        {
            if (tag == null)
            {
                return BadRequest("Missing tag");
            }
            // Convert things to lower case to simplify matching later on
            tag = tag.ToLower();
            try
            {
                var repo = await Repository;
                var result = await repo.RemoveTagAsync(folderId, id, tag);
                // Item1 is the object before the change, Item2 the object after it, and Item3 says
                // whether a tag was actually removed. When nothing changed, no event is sent and
                // the answer is 404.
                if (result.Item3)
                {
                    var auditLinks = new[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };
                    // The event is awaited before the response. If publishing throws, the general
                    // catch answers 500, but this method does not undo the tag change that is
                    // already stored.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(), true, false, auditLinks);

                    return Ok(Mapper.Map<T1>(result.Item2));
                }
                return NotFound();


            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // Any KeepException other than ObjectNotFound becomes 409, carrying the error code
                // and its message.
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                // Exceptions that are not KeepExceptions become 500, carrying the exception type
                // name and its message.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// Remove a tag from the document if it exists, and replace it with a new tag.
        /// </summary>
        /// <param name="folderId">The Id of the folder</param>
        /// <param name="id">Id of the document</param>
        /// <param name="tag">The tag we are looking for</param>
        /// <param name="newTag">The replacement tag</param>
        /// <returns>HTTPResult</returns>
        [Route("{id?}/tags/{tag}")]
        [HttpPut]
        public async Task<IHttpActionResult> ReplaceTag([FromUri]string folderId, [FromUri]string tag, [FromBody] string newTag, [FromUri] string id = null)
        {
            if (tag == null)
            {
                return BadRequest("Missing Tag");
            }
            // The new tag comes from the body and the old one from the route, so each is checked
            // separately.
            if (newTag == null)
            {
                return BadRequest("Missing new Tag");
            }
            // Convert things to lower case to simplify matching later on
            tag = tag.ToLower();
            newTag = newTag.ToLower();
            try
            {
                var repo = await Repository;

                var result = await repo.ReplaceTagAsync(folderId, id, tag, newTag);
                // An event is sent only when the repository reports a change, with Item1 as the
                // before data and Item2 as the after data.
                if (result.Item3)
                {
                    var auditLinks = new[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(), true, false, auditLinks);
                    return Ok(Mapper.Map<T1>(result.Item2));
                }

                // When nothing changed but the object came back, the client gets 200 with the
                // current state and no event is sent.
                if (result.Item2 != null)  // shouldn't happen, but let's capture it if it does
                    return Ok(Mapper.Map<T1>(result.Item2));                    

                return NotFound();
               
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// add a tag if it doesn't exist on the document
        /// </summary>
        /// <param name="folderId">The Id of the folder</param>
        /// <param name="tag" >Tag to be added.</param>
        /// <param name="id">Id of the document</param>
        /// <returns>HTTP Result</returns>
        [Route("{id?}/tags")]
        [HttpPost]
        public async Task<IHttpActionResult> AddTag([FromUri]string folderId, [FromBody] string tag, [FromUri] string id = null)
        {
            if(tag == null)
            {
                return BadRequest("missing Tag");
            }

            // Lower-cased to match the form RemoveTag and ReplaceTag search for.
            tag = tag.ToLower();
            try
            {
                var repo    = await Repository;
                var result  = await repo.AddTagAsync(folderId, id, tag);
                // Item3 is false when the tag was already present.
                if (result.Item3 )
                {
                    var auditLinks = new[]
{
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(), true, false, auditLinks);

                    return Ok(Mapper.Map<T1>(result.Item2));
                }
                // possible that the tag already existed... 
                if (result.Item2 != null)
                    return Ok(Mapper.Map<T1>(result.Item2));  // already exists . we could return ok /not found or conflict

                // No object came back at all, so the document is treated as missing.
                return NotFound();

            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// Add an Image to an object in a folder
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="replaceIfExisting">If any image in the same category exists, it will be removed.</param>
        [Route("{id?}/images")]
        [HttpPost]
        public async Task<IHttpActionResult> PostImage([FromBody] ImageInfo imageData, [FromUri] string folderId = null, [FromUri] string id = null, [FromUri] bool replaceIfExisting = false)
        {
            try
            {
                // The body is null when it is absent or could not be bound to ImageInfo.
                if (imageData == null)
                {
                    Log.Error("Missing image data -- perhaps truncated due to size restriction {folderId}, {id}", folderId, id);
                    return BadRequest("Missing image data");
                }
                var repo = await Repository;

                var imageToAdd = Mapper.Map<ImagePointer>(imageData);

                // The old images in the category are deleted before the new one is added. If the
                // add then fails, those deletions stay in place. The deletions publish no events
                // of their own.
                if (replaceIfExisting)
                {
                    // find and remove any images in this category
                    var existing = await repo.GetImagePointersForObjectAsync(folderId, id);
                    // The category is compared exactly, with no lower-casing as tags get.
                    foreach (var old in existing.Where(x => x.Category == imageToAdd.Category))
                    {
                        await repo.DeleteImageAsync(old.InFolderId.ToString(), old.Id.ToString());
                    }
                }
                // Item1 is the new image pointer and Item2 is the object that owns it. The pointer
                // is what gets returned.
                var result = await repo.AddImageToObjectAsync(folderId, id, imageToAdd, imageData.Image);
                // By this point the image is stored. A failure to publish is only logged, so the
                // client still gets 201.
                try
                {
                    var auditLinks = new[]
                    {
                        result.Item2.AsObjectLink(result.Item2.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item2.CommonName,
                            Action = "POST",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { "ImagePointer", result.Item2.GetType().Name },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(), true, false, auditLinks);
                }
                catch (Exception e)
                {
                    Log.Error(e, $"Failed to publish audit event from Rename. {{message}}", e.Message);
                }

                // The Location header is built from the route named "getImage" using folderId and
                // id. The body is the pointer, mapped without image content.
                return CreatedAtRoute("getImage", new { folderId, id },
                    Mapper.Map<ImageInfo>(result.Item1));
            }
            catch (KeepException ke)
            {

                // ObjectNotFound gives 404. Every other error here, including ones that are not
                // KeepExceptions, gives 400.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ke, "Unexpected KeepException in PostImage.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Unexpected Exception in PostImage. {{message}}", e.Message);
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Simplest way to pass arbitrary data between web client and server.  Use BSON serialized dictionary
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="application">Name of an application that is the owner/interpreter of this metadata</param>
        /// <returns>HTTP Result</returns>
        [Route("{id?}/meta/{application}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetMetadata([FromUri] string application, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;

                // Metadata is kept per application name, so each application reads only its own
                // document.
                var meta = await repo.GetMetadataAsync(folderId, id, application);

                // No metadata saved for this application answers 404, not an empty document.
                if (meta == null)
                    return NotFound();

                // The metadata goes back as raw BSON bytes, the same format PutMetadata accepts.
                return Ok(meta.ToBson());
            }
            catch (KeepException ke)
            {
                Log.Error(ke, $"Unexpected exception BaseController.GetMetadata Folder {folderId}, id {id} application {application}");
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Pass an BSOn saved name value dictionary  Use to save plugin state.
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="application">Name of an application that is the owner/interpreter of this metadata</param>
        ///  <param name="values">BSON serialized dictionary of name, value string pairs</param>
        /// <returns>HTTP Result</returns>
        [Route("{id?}/meta/{application}")]
        [HttpPut]
        public async Task<IHttpActionResult> PutMetadata([FromUri] string application, [FromBody]byte[] values, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                // The bytes are parsed before the repository is touched, so a bad body never
                // reaches storage. Only KeepException is caught here, so parse errors are not
                // turned into 400.
                var bson = BsonSerializer.Deserialize<BsonDocument>(values);

                var repo = await Repository;

                // This stores the whole document for the application, not a merge of single keys.
                await repo.SetMetadataAsync(folderId, id, application, bson);

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, $"Unexpected exception BaseController.PostMetadata Folder {folderId}, id {id} application {application}");
                return BadRequest(ke.Message);
            }
        }
        /// <summary>
        /// Delete the named metadata
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="application">Name of an application that is the owner/interpreter of this metadata</param>
        [Route("{id?}/meta/{application}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteMetadata([FromUri] string application, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;

                // Returns 200 whether or not metadata was present, unless the repository throws.
                await repo.RemoveMetadataAsync(folderId, id, application);

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, $"Unexpected exception BaseController.DeleteMetadata. Folder {folderId}, id {id} application {application}");
                return BadRequest(ke.Message);
            }
        }


        /// <summary>
        /// Get the monikers associated with this document
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        [Route("{id?}/monikers")]
        [HttpGet]
        public async Task<IHttpActionResult> GetMonikers([FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;
                // The "Read" argument is passed along with the id to the lookup. The folderId is
                // not used by this handler.
                var doc = await repo.SingleByIdAsync<T>(id.AsObjectId(), "Read");

                return Ok(Mapper.Map<IEnumerable<MonikerItem>>(doc.Monikers));

            }
            catch (KeepException ke)
            {
                Log.Error(ke, $"Unexpected exception BaseController.GetMonikers");
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Add a moniker.  Server will assign the moniker key where it is null.
        /// Usage of nickname is unique to each application, but namespace is global. 
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="monikerItem">A Moniker to add.</param>
        [Route("{id?}/monikers")]
        [HttpPost]
        public async Task<IHttpActionResult> SetMonikers([FromBody] MonikerItem monikerItem, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                // A moniker with a null key goes through as is. Assigning one is left to the
                // repository.
                var moniker = Mapper.Map<Moniker>(monikerItem);

                var repo = await Repository;

                // Moniker changes publish no audit event, unlike tags, notes and renames.
                await repo.SetMonikerAsync(folderId, id, moniker);

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error in AddressController.POST.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Delete a moniker from the object
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        [Route("{id?}/monikers")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteMoniker([FromUri] string @namespace, [FromUri] string nickname, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;

                // The moniker to remove is identified by the namespace and nickname pair, both
                // taken from the query string.
                await repo.RemoveMonikerAsync(folderId, id, @namespace, nickname);

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error in AddressController.POST.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Change the Commonname (name of the document)
        /// </summary>
        /// <param name="commonName">A new name for the document</param>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <returns>HTTP Result</returns>
        [Route("{id}/commonname")]
        [HttpPut]
        public async Task<IHttpActionResult> SetCommonName([FromBody] string commonName, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;

                // Item1 is the object before the rename and Item2 the object after it. They feed
                // BeforeData and AfterData.
                var updateResult = await repo.UpdateCommonName(folderId, id, commonName);
                // The rename is already stored, so a publishing failure is only logged and the
                // client still gets 200.
                try
                {
                    var auditLinks = new[]
                    {
                        updateResult.Item2.AsObjectLink(updateResult.Item2.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                                          ObjectModMoniker,
                                          DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                                          {
                                              ClientDeviceId = ClientDeviceId,
                                              CommonName = updateResult.Item2.CommonName,
                                              Action = "PUT",
                                              Key = id,
                                              Href = Request.RequestUri.AbsolutePath,
                                              Types = new[] { updateResult.Item2.GetType().Name },
                                              User = new ObjectLinkItem
                                              {
                                                  CommonName = repo.CurrentUser.CommonName,
                                                  LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                                  Relation = "User"
                                              },
                                              BeforeData = Mapper.Map<BaseInfo>(updateResult.Item1),
                                              AfterData = Mapper.Map<BaseInfo>(updateResult.Item2)
                                          }.ToBsonDocument(), true, false, auditLinks);
                }
                catch (Exception e)
                {
                    Log.Error(e, $"Failed to publish audit event from Rename. {{message}}", e.Message);
                }
                // No body is returned, so a client that needs the new state must fetch it again.
                return Ok();

            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error in SetCommonName.PUT.  KeepError:{keepError}", ke.Error);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Return an object that references this object.
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="relation">Type of relation between documents</param>
        /// <returns>HTTP result</returns>
        [Route("{id?}/connections/{relation?}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetConnection([FromUri] string folderId = null, [FromUri] string id = null, [FromUri] string relation = null)
        {
            try
            {
                var repo = await Repository;

                // Relation may be null, and it is passed to the repository as is.
                var result = await repo.GetLinkedObjectsAsync<KeepObject>(folderId, id, relation);

                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(result));

            }
            catch (KeepException ke)
            {
                // A cast to IHttpActionResult is needed so both branches of the conditional share
                // one type.
                return ke.Error == KeepExceptionMessages.ObjectNotFound ? NotFound() : (IHttpActionResult)BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Return a collection of Folders that contain this document..
        /// </summary>
        ///  <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <returns>List of objects that reference this object</returns>
        [Route("{id?}/references")]
        [HttpGet]
        public async Task<IHttpActionResult> GetReferences([FromUri] string folderId = null, [FromUri] string id = null,
            [FromUri] string relation = null)
        {
            try
            {
                var repo = await Repository;

                var referencingObjects = await repo.GetReferencingObjectsAsync<KeepObject>(folderId, id, relation);
                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(referencingObjects));

            }
            catch (KeepException ke)
            {
                return ke.Error == KeepExceptionMessages.ObjectNotFound ? NotFound() : (IHttpActionResult)BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Add a uni-directional connection from one object to another. 
        /// </summary>
        /// <param name="relation">Type of relation between documents</param>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="meta">additional data that describes the relationship.</param>
        /// <param name="isOneToOne">If true, there can be no additional connections from source document (source is the calling ID). </param>
        /// <returns>HTTP Result </returns>
        [Route("{id?}/connections/{relation}")]
        [HttpPut]
        public async Task<IHttpActionResult> PutConnection([FromUri] string relation, [FromUri] bool isOneToOne, [FromUri] string relatedKey, [FromBody] byte[] meta, [FromUri] string id, [FromUri] string folderId = null)
        {
            try
            {
                // meta is optional. When it is absent, null is passed and the link is stored with
                // no values.
                var values = meta == null 
                    ? null 
                    :  BsonSerializer.Deserialize<BsonDocument>(meta);
                var repo   = await Repository;
                // When no folderId is given, the document's own id is used as the folder. The same
                // fallback is used for the event below. Item1 is the source object after linking
                // and Item3 the source object before it.
                var result = await repo.AddLinkedObjectAsync<T, KeepObject>(folderId ?? id, id, relation,
                    relatedKey, isOneToOne, values, false);

                // The before and after data are mapped to T1 here, unlike the BaseInfo used by the
                // tag events.
                var beforeData = Mapper.Map<T1>(result.Item3);
                var afterData = Mapper.Map<T1>(result.Item1);
                // This publish is outside any inner try. If it fails with a KeepException, the
                // client gets an error even though the link is already stored.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId ?? id, WebApiAppKey,
                                      ObjectModMoniker,
                                      DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                                      {
                                          ClientDeviceId = ClientDeviceId,
                                          CommonName = result.Item1.CommonName,
                                          Action = "PUT",
                                          Key = result.Item1.Id.ToString(),
                                          Href = Request.RequestUri.AbsolutePath,
                                          Types = new[] { result.Item1.GetType().Name },
                                          User = new ObjectLinkItem
                                          {
                                              CommonName = repo.CurrentUser.CommonName,
                                              LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                              Relation = "User"
                                          },
                                          BeforeData = beforeData,
                                          AfterData = afterData
                                      }.ToBsonDocument(), true, false,
                    new[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    });


                return Ok();
            }
            catch (KeepException exc)
            {
                return exc.Error == KeepExceptionMessages.ObjectNotFound ? NotFound() : (IHttpActionResult)BadRequest(exc.Message);
            }
        }

        /// <summary>
        /// delete connection between two documents
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="relationId">ID of the document that we want to remove this connection with</param>
        ///  <param name="relation">Type of relation between documents</param>
        /// <param name="id">Id of the document</param>
        [Route("{id?}/connections/{relation}/{relationId?}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteConnection([FromUri] string id,
            [FromUri] string relation, [FromUri] string relationId = null, [FromUri] string folderId = null)
        {
            try
            {
                var repo = await Repository;

                // The object is read before the link is removed, so BeforeData reflects the state
                // before the change. Moving this below the removal would make the before and after
                // data the same.
                var obj          = await repo.SingleByIdAsync<T>(id.AsObjectId(), "Read");
                var existingInfo = Mapper.Map<T1>(obj);

                // relationId may be null. The folderId is passed as is here, without the fallback
                // to id that the event uses.
                var result = await repo.RemoveLinkedObjectAsync<T, KeepObject>(folderId, id, relation, relationId, false);
                // Item2 holds the links that were removed. When it is empty nothing changed, so
                // the client gets 200 and no event is sent.
                if (!result.Item2.Any())
                {
                    return Ok();
                }
                var updatedData = Mapper.Map<T1>(result.Item1);
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId ?? id, WebApiAppKey,
                                      ObjectModMoniker,
                                      DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                                      {
                                          ClientDeviceId = ClientDeviceId,
                                          CommonName = result.Item1.CommonName,
                                          Action = "PUT",
                                          Key = result.Item1.Id.ToString(),
                                          Href = Request.RequestUri.AbsolutePath,
                                          Types = new[] { result.Item1.GetType().Name },
                                          User = new ObjectLinkItem
                                          {
                                              CommonName = repo.CurrentUser.CommonName,
                                              LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                              Relation = "User"
                                          },
                                          BeforeData = existingInfo,
                                          AfterData = updatedData
                                      }.ToBsonDocument(), true, false,
                    new[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    });


                return Ok();
            }
            catch (KeepException ke)
            {
                return ke.Error == KeepExceptionMessages.ObjectNotFound ? NotFound() : (IHttpActionResult)BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Set the note for the current doc.
        /// </summary>
        /// <param name="noteInfo">Note to be added.</param>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <returns>HTTP result</returns>
        [Route("{id?}/notes")]
        [HttpPost]
        public async Task<IHttpActionResult> SetNote([FromBody] NoteInfo noteInfo, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo = await Repository;

                var note = Mapper.Map<Note>(noteInfo);
                // The server fills in the creation time and the author, overwriting anything the
                // client sent in those fields.
                note.CreatedOn = DateTime.UtcNow;
                note.User = repo.CurrentUser.AsObjectLink("User");

                // Item1 is the object holding the note and Item2 is the note as stored.
                var result = await repo.SetNoteAsync(folderId, id, note);
                var noteAdded = Mapper.Map<NoteInfo>(result.Item2);
                // Only AfterData is set, because a new note has no prior state.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                                      ObjectModMoniker,
                                      DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                                      {
                                          ClientDeviceId = ClientDeviceId,
                                          CommonName = result.Item1.CommonName,
                                          Action = "POST",
                                          Href = Request.RequestUri.AbsolutePath,
                                          Key = result.Item1.Id.ToString(),
                                          Types = new[] { "Note", result.Item1.GetType().Name },
                                          User = new ObjectLinkItem
                                          {
                                              CommonName = repo.CurrentUser.CommonName,
                                              LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                              Relation = "User"
                                          },
                                          AfterData = noteAdded
                                      }.ToBsonDocument(), true, false,
                    new[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    });


                // The response is the owning object mapped to BaseInfo, not the note.
                return Ok(Mapper.Map<BaseInfo>(result.Item1));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // KeepExceptions other than ObjectNotFound answer 400 here, where the tag handlers
                // answer 409.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { error = e.GetType().Name, message = e.Message });
            }

        }

        /// <summary>
        /// Remove a note. We'll return the note so that the caller can retain the
        /// "deleted" note or use the information.
        /// </summary>
        /// <param name="folderId">The Id of the folder containing the document..</param>
        /// <param name="id">Id of the document</param>
        /// <param name="key">Key of the note to be deleted.</param>
        /// <returns>HTTP Result</returns>
        [Route("{id?}/notes/{key}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteNote([FromUri] string key, [FromUri] string folderId = null, [FromUri] string id = null)
        {
            try
            {
                var repo         = await Repository;
                // Item1 is the object after the removal and Item2 is the note that was removed.
                // The removed note is sent as BeforeData.
                var deleteResult = await repo.RemoveNoteAsync(folderId, id, key);
                var deletedNote  = Mapper.Map<NoteInfo>(deleteResult.Item2);
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                                      ObjectModMoniker,
                                      DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                                      {
                                          ClientDeviceId = ClientDeviceId,
                                          CommonName = deleteResult.Item1.CommonName,
                                          Action = "DELETE",
                                          Href = Request.RequestUri.AbsolutePath,
                                          Key = deleteResult.Item1.Id.ToString(),
                                          Types = new[] { "Note", deleteResult.Item1.GetType().Name },
                                          User = new ObjectLinkItem
                                          {
                                              CommonName = repo.CurrentUser.CommonName,
                                              LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                              Relation = "User"
                                          },
                                          BeforeData = deletedNote
                                      }.ToBsonDocument(), true, false,
                    new[]
                    {
                        deleteResult.Item1.AsObjectLink(deleteResult.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    });

                return Ok();

            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { error = e.GetType().Name, message = e.Message });
            }

        }
    }
}
