/*
 * Serves the attendees of a folder through the same thin CRUD pattern: each action hands its
 * folder id, item id or body to the matching BaseCrudController helper. POST refers to the
 * single-item GET route by name so that the response can point at the new attendee.
 */
using System.Threading.Tasks;
using System.Web.Http;

using AutoMapper;

using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/attendees")]
    public class AttendeesController : BaseCrudController<DomainModel.Attendee, AttendeeInfo>
    {
        public AttendeesController(IRepositoryFactory factory, IMapper mapper, ISendMessage sendMessage) : base(factory, mapper, sendMessage)
        {
        }

        /// <summary>
        /// This is a fixed first page of up to 1000 attendees, because no paging values are read
        /// from the request.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
            => await GetItems(folderId, true, null, 0, 1000);

        /// <summary>
        /// Post passes this route name on to PostItem, so the two strings must stay equal.
        /// </summary>
        [Route("{id}", Name = "getAttendee")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
            => await GetItem(folderId, id);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] AttendeeInfo itemInfo)
            => await PostItem("getAttendee", folderId, itemInfo);

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] AttendeeInfo item)
            => await PutItem(folderId, id, item);

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
            => await DeleteItem(folderId, id);
    }
}
