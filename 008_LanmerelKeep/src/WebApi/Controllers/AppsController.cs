using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Apps override GetAll to read through GetAppsForFolderAsync instead of the base GetItems.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/apps")]
    public class AppsController : BaseCrudController<App, AppInfo>
    {
        public AppsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        /// <summary>
        /// GET api/f/{folderId}/apps/{id}
        /// </summary>
        /// <param name="folderId"> A string that represents a HexEncoded ObjectId. </param>
        /// <param name="id"> A string that represents a HexEncoded ObjectId for the app to retrieve.</param>
        /// <returns> An app for the given app ID.</returns>
        [Route("{id}", Name = "getApp")]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// GET api/f/{folderId}/apps/
        /// </summary>
        /// <param name="folderId"> A string that represents a HexEncoded ObjectId. </param>
        /// <returns> All the apps defined in the given folder ID.</returns>
        [Route]
        public async Task<IHttpActionResult> GetAll([FromUri] string folderId)
        {
            try
            {
                var repo = await Repository;
                var apps = await repo.GetAppsForFolderAsync(folderId);
                return Ok(Mapper.Map<IEnumerable<AppInfo>>(apps));
            }
            catch (KeepException ex)
            {
                // Only KeepException is caught here; any other exception propagates from this
                // action.
                Log.Error(ex, "Unexpected error in GetAppsForFolderAsync KeepError {error} Message {message}", ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// GET  api/f/{folderId}/apps/?apiKey={apiKey}
        /// </summary>
        /// <param name="folderId">The id of the folder where the app is defined</param>
        /// <param name="apiKey">The apiKey that uniquely identifies the app</param>
        /// <returns>App, if found</returns>
        [Route(Name = "getAppByKey")]
        public async Task<IHttpActionResult> GetAppByAppKey([FromUri] string folderId, [FromUri] string apiKey)
        {
            try
            {
                var repo = await Repository;
                var apps = await repo.GetAppsForFolderAsync(folderId);
                // SingleOrDefault throws if two apps in the folder share an apiKey; the general
                // catch turns that into a 400.
                var app = apps.SingleOrDefault(a => a.ApiKey == apiKey);
                if (app == null)
                {
                    return NotFound();
                }
                else
                {
                    return Ok(Mapper.Map<AppInfo>(app));
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    Log.Error(ex, "Unexpected error in GetAppByAppKey({folderId}) KeepError {error} Message {message}", folderId, ex.Error, ex.Message);
                    return BadRequest(ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Unexpected error in GetAppByAppKey({folderId}) Message {message}", folderId, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// POST api/f/{folderId}/apps/
        /// </summary>
        /// <param name="folderId"> Required, the id of the folder for the new app</param>
        /// <param name="item"> The app to be added</param>
        /// <returns> OK, or Not OK.</returns>
        [Route]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] AppInfo item)
        {
            // "getApp" must match the Name of the GET-by-id route so the created response can link
            // to it.
            return await PostItem("getApp", folderId, item);
        }

        /// <summary>
        /// PUT api/f/{folderId}/apps/{id}
        /// </summary>
        /// <param name="folderId"> the id of the folder where the App is located </param>
        /// <param name="id">The id of the app</param>
        /// <param name="item"> The JSON representation of the app</param>
        /// <returns> OK, or Not OK.</returns>
        [Route("{id}")]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] AppInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        /// <summary>
        /// DELETE api/f/{folderId}/apps/{id}
        /// </summary>
        /// <param name="folderId"> Required, the id of the folder where the app is defined</param>
        /// <param name="id"> Required, the id of the app </param>
        /// <returns> OK, or Not OK.  If the id is invalid, an error is returned</returns>
        [Route("{id}")]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id, null);
        }
    }
}
