using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Standard CRUD over alarm definitions. All of the work is done in BaseCrudController.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/alarmdefinitions")]
    public class AlarmDefinitionsController : BaseCrudController<AlarmDefinition, AlarmDefinitionInfo>
    {
        public AlarmDefinitionsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        /// <summary>
        /// GET api/f/{folderId}/alarmdefinitions
        /// </summary>
        /// <param name="folderId"> A string that represents a HexEncoded ObjectId. </param>
        /// <returns> the alarm definitions </returns>
        [Route]
        public async Task<IHttpActionResult> GetAll([FromUri] string folderId)
        {
            return await GetItems(folderId);
        }

        /// <summary>
        /// GET api/f/{folderId}/alarmdefinitions/{id}
        /// </summary>
        /// <param name="folderId"> Required, the folder where the alarm definition is defined</param>
        /// <param name="id"> Required, the id of the Alarm Defintion </param>
        /// <returns> the Alarm Definition, if found.</returns>
        [Route("{id}", Name = "getAlarmDefinition")]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            // The third argument is null here and in DeleteItem below.
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// POST api/f/{folderId}/alarmdefinitions
        /// </summary>
        /// <param name="folderId"> Required, the id of the folder where the alarm definition is defined</param>
        /// <param name="alarmDefinition"> The JSON representation of the alarm definition</param>
        /// <returns> OK, or Not OK.</returns>
        [Route]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] AlarmDefinitionInfo alarmDefinition)
        {
            // "getAlarmDefinition" must match the Name of the GET-by-id route so the created
            // response can link to it.
            return await PostItem("getAlarmDefinition", folderId, alarmDefinition);
        }

        /// <summary>
        /// PUT api/f/{folderId}/alarmdefinitions/{id}
        /// </summary>
        /// <param name="folderId"> the id of the folder where the AlarmDefinition is located </param>
        /// <param name="id">The id of the alarm definition</param>
        /// <param name="alarmDefinition"> The JSON representation of the alarm definition</param>
        /// <returns> OK, or Not OK.</returns>
        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string id, [FromBody] AlarmDefinitionInfo alarmDefinition)
        {
            return await PutItem(folderId, id, alarmDefinition);
        }

        /// <summary>
        /// DELETE api/f/{folderId}/alarmdefinitions/{id}
        /// </summary>
        /// <param name="folderId"> Required, the id of the folder where the alarm definition is defined</param>
        /// <param name="id"> Required, the id of the Alarm Defintion </param>
        /// <returns> OK, or Not OK.  If the id is invalid, an error is returned</returns>
        [Route("{id}")]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id, null);
        }
    }
}
