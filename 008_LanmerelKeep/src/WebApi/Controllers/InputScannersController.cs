/*
 * Maps the folder's input scanner endpoints onto the generic CRUD base class, with InputScanner as
 * the domain type and InputScannerInfo as the transfer type. Every action is a one-line
 * delegation, so all behaviour beyond routing lives in the base class's GetItems, GetItem,
 * PostItem, PutItem and DeleteItem.
 */
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers {
    
    [RoutePrefix("api/f/{folderId}/inputscanners")]
    public class InputScannersController : BaseCrudController<InputScanner, InputScannerInfo> {
        public InputScannersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId) => await GetItems(folderId);

        /// <summary>
        /// Post passes this route name to PostItem, so renaming it here means changing Post as
        /// well.
        /// </summary>
        [Route("{id}", Name = "getInputScanner")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri]string id) => await GetItem(folderId, id);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody]InputScannerInfo item) => await PostItem("getInputScanner", folderId, item);

        /// <summary>
        /// The body goes to PutItem as received; this controller applies no field checks of its
        /// own, unlike the holiday day endpoints.
        /// </summary>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri]string id, [FromBody] InputScannerInfo item) => await PutItem(folderId, id, item);

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri]string id) => await DeleteItem(folderId, id);
    }
}
