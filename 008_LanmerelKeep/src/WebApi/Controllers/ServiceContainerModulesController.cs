using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Serilog;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
	/// <summary>
	/// Interacts with the ServiceContainerModule objects, subclassing of Module
	/// </summary>
	[RoutePrefix("api/f/{folderId}/servicecontainermodules")]
	public class ServiceContainerModulesController : BaseCrudController<ServiceContainerModule, ServiceContainerModuleInfo>
	{
		/// <summary>
		/// Constructor with dependency injection
		/// </summary>
		/// <param name="factory">repository factory</param>
		/// <param name="mapper">object mapper</param>
		/// <param name="messageService">service used to send email</param>
		public ServiceContainerModulesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
			: base(factory, mapper, messageService)
		{
		}

		/// <summary>
		/// Get one or more items in the specified folder associated with the provided product name
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="productName">productName in the instance to look for modules of</param>
		/// <returns>list of matching items</returns>
		[Route]
		[HttpGet]
		public async Task<IHttpActionResult> GetForProductName([FromUri] string folderId, [FromUri] string productName)
		{
			// This folder list endpoint filters by product name instead of listing the whole
			// folder, so the base GetItems paging limit does not apply here.
			try
			{
				var repo = await Repository;

				// An empty or unknown product name is passed through to the repository as it is;
				// what it matches is decided there.
				var modules = await repo.GetSeviceContainerModulesAsync(folderId, productName);

				return Ok(Mapper.Map<IEnumerable<ServiceContainerModuleInfo>>(modules));
			}
			catch (KeepException ke)
			{
				// The log text names GetItems and the type pair so these entries group with the
				// base class list errors.
				Log.Error(ke, "Unexpected error in GetItems<{keepType},{infoType}>({folderId})  KeepError {error} Message {message}", 
					typeof(ServiceContainerModule).Name, typeof(ServiceContainerModuleInfo).Name, folderId, ke.Error, ke.Message);

				return BadRequest(ke.Message);
			}
		}

		/// <summary>
		/// Get one item by id in the specified folder
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <returns>matching items (or 404 if not found)</returns>
		[Route("{id}", Name = "getServiceContainerModule")]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
		{
			// The third argument is null, as in the other controllers, so no extra filter is
			// applied on a single read.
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
		public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] ServiceContainerModuleInfo item)
		{
			// The route name must match the Name on the Get by id route above, or the Created
			// response cannot build the location of the new item.
			return await PostItem("getServiceContainerModule", folderId, item);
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
		public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] ServiceContainerModuleInfo item)
		{
			// Updates go through the base class PutItem, so unlike schedules no audit event with
			// before and after data is published here.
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
