/*
 * Serves image records in a folder, where each image is an ImagePointer document holding metadata,
 * while its bytes are stored and fetched separately through repository image calls keyed by folder
 * and id. Get returns the metadata with the bytes embedded, and GetBytes streams only the bytes as
 * an octet-stream. Put replaces both and publishes an audit event, and Delete removes the image
 * through the repository. Get, Put and Delete map ObjectNotFound to 404 and report other errors as
 * 400 after logging.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers {

    [RoutePrefix("api/f/{folderId}/images")]
    public class ImagesController : BaseCrudController<ImagePointer, ImageInfo> {
        public ImagesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route("{id}", Name = "getImage")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id) {
            try {
                var repo = await this.Repository;
                // The pointer record is loaded first with the Read argument, so a failure on the
                // record stops the call before any bytes are fetched.
                var imagePointer = await repo.SingleByIdAsync<ImagePointer>(id.AsObjectId(), "Read");
                var itemInfo = Mapper.Map<ImageInfo>(imagePointer);
                var imageData = await repo.GetImageAsync(folderId, id);
                // Image is assigned after mapping, so it always holds the bytes from GetImageAsync
                // whatever the mapping produced.
                itemInfo.Image = imageData;
                return Ok(itemInfo);
            }
            catch (KeepException e) {
                if (e.Error == KeepExceptionMessages.ObjectNotFound) return NotFound();
                Log.Error(e, "Unexpected error in ImageController.Get({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e) {
                Log.Error(e, "Unexpected error in ImageController.Get({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Message);
                return BadRequest(e.Message);
            }
        }

        [Route("{id}/bytes", Name = "getImageBytes")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetBytes([FromUri] string folderId, [FromUri] string id) {
            try {
                var repo = await this.Repository;
                var imagePointer = await repo.SingleByIdAsync<ImagePointer>(id.AsObjectId(), "Read");
                // The loaded pointer's own id is passed rather than the route string, so bytes are
                // read only for a record that SingleByIdAsync returned.
                var imageData = await repo.GetImageAsync(folderId, imagePointer.Id.ToString());
                // The whole image is already in memory as a byte array; the MemoryStream only
                // wraps it for StreamContent.
                var stream = new MemoryStream(imageData);
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                return response;
            }
            catch (KeepException e) {
                Log.Error(e, "Unexpected error in ImageController.GetBytes({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Message);
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id) {
            try {
                var repo = await this.Repository;
                await repo.DeleteImageAsync(folderId, id);
                return Ok();
            }
            catch (KeepException e) {
                if (e.Error == KeepExceptionMessages.ObjectNotFound) return NotFound();
                Log.Error(e, "Unexpected error in ImageController.Delete({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e) {
                Log.Error(e, "Unexpected error in ImageController.Delete({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Message);
                return BadRequest(e.Message);
            }
        }
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] ImageInfo imageData) {
            try {
                var repo = await this.Repository;
                var imagePointer = await repo.SingleByIdAsync<ImagePointer>(id.AsObjectId(), "Update");

                // The incoming links are replaced by an empty array before mapping onto the stored
                // pointer, so links sent in the body are not carried over.
                imageData.ObjectLinks = new ObjectLinkItem[0];
                Mapper.Map(imageData, imagePointer);

                // The metadata is replaced before the bytes are saved, so if SaveImageAsync
                // throws, the new metadata is already written and the caller still gets an error
                // response.
                await repo.ReplaceOneAsync(imagePointer, true);
                await repo.SaveImageAsync(folderId, id, imageData.Image);

                // Event publishing has its own try so that an audit failure is logged without
                // failing an update that has already been saved.
                try {
                    var objLinks = new[] { imagePointer.AsObjectLink("ImagePointer"), repo.CurrentUser.AsObjectLink("User") };
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = imagePointer.CommonName,
                            Action = "PUT",
                            Key = imagePointer.Id.ToString(),
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new string[] { "ImagePointer" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            AfterData = Mapper.Map<BaseInfo>(imagePointer), 
                        }.ToBsonDocument(),
                        true, 
                        false, 
                        objLinks);
                }
                catch (Exception ex) {
                    Log.Error(ex, "Failed to publish audit event from Rename. {message}", ex.Message);
                }

                return Ok();
            }
            catch (KeepException e) {
                if (e.Error == KeepExceptionMessages.ObjectNotFound) return NotFound();
                Log.Error(e, "Unexpected error in ImageController.Put({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e) {
                Log.Error(e, "Unexpected error in ImageController.Put({folderId},{id}) KeepError {error} Message {message}", folderId, id, e.Message);
                return BadRequest(e.Message);
            }
        }
    }
}
