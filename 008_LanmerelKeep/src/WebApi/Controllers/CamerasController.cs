/*
 * Serves the same folder-scoped CRUD routes for cameras as the other BaseCrudController
 * subclasses, but gates creation on the folder's camera count. Post counts the existing Camera
 * objects in the folder, then hands that count to PostItem through a license test on the
 * HostedCamera feature. It turns thrown exceptions into JSON error responses.
 */
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using System.Net;
using System;
using AutoMapper;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/cameras")]
    public class CamerasController : BaseCrudController<Camera, CameraInfo>
    {
        public CamerasController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        #region GET methods

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // No filter or paging values come from the request; these fixed arguments apply to
            // every listing.
            return await GetItems(folderId, true, null, 0, 1000);
        }

        [Route("{id}", Name = "getCamera")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        #endregion GET methods

        #region POST methods

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] CameraInfo item)
        {
            try
            {
                var repo = await Repository;
                // The count is taken before the insert, so the test compares the limit with the
                // cameras that already exist, not counting the new one.
                var cameraCount = await repo.GetObjectCountByInstanceScopeAsync(folderId, nameof(Camera));

                // The same repository instance is passed on, so the count and the insert share it.
                // The test passes only while the limit exceeds the count. With a limit of 5 and 4
                // cameras, 5 > 4 passes; with 5 cameras, 5 > 5 fails.
                var result = await PostItem("getCamera", folderId, item, repo: repo, licenseFeature: "HostedCamera",
                    licenseTest: (currentLimit) => currentLimit > cameraCount );
                return result;
            }
            catch (KeepException ex)
            {
                // Domain errors become 400 with the KeepException's Error and Message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { ex.Error, ex.Message });
            }
            catch (Exception ex)
            {
                // Any other failure becomes 500, with the exception type name as the Error value.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        #endregion POST methods

        #region PUT methods

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] CameraInfo item)
        {
            return await PutItem(folderId, id, item);
        }
        #endregion PUT methods

        #region DELETE methods

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }
        #endregion DELETE methods

    }
}
