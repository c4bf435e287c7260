using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Interacts with the ServiceContainer set of objects
    /// </summary>
    [RoutePrefix("api/f/{folderId}/servicecontainers")]
	public class ServiceContainersController : BaseCrudController<ServiceContainer, ServiceContainerInfo>
	{
		/// <summary>
		/// Constructor with dependency injection
		/// </summary>
		/// <param name="factory">repository factory</param>
		/// <param name="mapper">object mapper</param>
		/// <param name="messageService">service used to send email</param>
		public ServiceContainersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
			: base(factory, mapper, messageService)
		{
		}

		/// <summary>
		/// Get one or more items in the specified folder
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <returns>list of matching items</returns>
		[Route]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri] string folderId)
		{
			// At most 1000 containers are returned from offset 0; any more in the folder are left
			// out.
			return await GetItems(folderId, true, null, 0, 1000);
		}

		/// <summary>
		/// Get one item by id in the specified folder
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <returns>matching items (or 404 if not found)</returns>
		[Route("{id}", Name = "getServiceContainer")]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
		{
			return await GetItem(folderId, id, null);
		}

		/// <summary>
		/// Add a new item
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="item">item to add</param>
		/// <returns>created item that describes uri of added item</returns>
		[Route]
		[HttpPost]
		public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] ServiceContainerInfo item)
		{
			// The route name given here must match "getServiceContainer" on the Get by id route so
			// the location of the created item resolves.
			return await PostItem("getServiceContainer", folderId, item);
		}

		/// <summary>
		/// Update an existing item
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <param name="item">updated properties</param>
		/// <returns>Ok or error response</returns>
		[Route("{id}")]
		[HttpPut]
		public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] ServiceContainerInfo item)
		{
			// Update and delete use the base class handling for errors and responses.
			return await PutItem(folderId, id, item);
		}

		/// <summary>
		/// Delete an existing item from the database
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <returns>Ok or error response</returns>
		[Route("{id}")]
		[HttpDelete]
		public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
		{
			return await DeleteItem(folderId, id);
		}
	}
}
