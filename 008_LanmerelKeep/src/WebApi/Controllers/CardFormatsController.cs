/*
 * Exposes create, read, update and delete endpoints for card formats within a folder. Each action
 * passes its route values and body unchanged to the matching generic helper of BaseCrudController,
 * which is typed on the CardFormat domain model and the CardFormatInfo transfer model.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every action takes folderId from this prefix, so all card format operations here are scoped
    /// to one folder.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/cardformats")]
    public class CardFormatsController : BaseCrudController<CardFormat, CardFormatInfo>
    {
        public CardFormatsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await GetItems(folderId);
        }

        /// <summary>
        /// The route name getCardFormat is the string passed to PostItem in Post below, so the two
        /// must change together if either is renamed.
        /// </summary>
        [Route("{id}", Name = "getCardFormat")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] CardFormatInfo item)
        {
            return await PostItem("getCardFormat", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] CardFormatInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id);
        }
    }
}
