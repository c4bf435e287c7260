using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using MongoDB.Bson;
using Serilog;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using DomainLib = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.Controllers
{
	/// <summary>
	/// Interacts with the Schedule set of objects
	/// </summary>
	[RoutePrefix("api/f/{folderId}/schedules")]
	public class SchedulesController : BaseCrudController<Schedule, ScheduleInfo>
	{
		/// <summary>
		/// Constructor with dependency injection
		/// </summary>
		/// <param name="factory">repository factory</param>
		/// <param name="mapper">object mapper</param>
		/// <param name="messageService">service used to send email</param>
		public SchedulesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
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
			// The list is capped: the arguments ask for items from offset 0 with at most 1000
			// returned, so a folder holding more schedules than that returns only the first 1000.
			return await GetItems(folderId, true, null, 0, 1000);
        }

		/// <summary>
		/// Get one item by id in the specified folder
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <returns>matching items (or 404 if not found)</returns>
		[Route("{id}", Name = "getSchedule")]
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
		public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] ScheduleInfo item)
		{
			return await PostItem("getSchedule", folderId, item);
		}

		/// <summary>
		/// Update an existing item
		/// </summary>
		/// <param name="folderId">folder id</param>
		/// <param name="id">item id</param>
		/// <param name="itemInfo">updated properties</param>
		/// <returns>Ok or error response</returns>
		[Route("{id}")]
        [HttpPut]
		public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] ScheduleInfo itemInfo)
		{
			try
			{
				var repo = await Repository;

				// The client body is mapped first, and then the id and folder come from the route,
				// so any id or folder placed in the body is overwritten and cannot redirect the
				// update to another item.
				var item = Mapper.Map(itemInfo, await repo.SingleByIdAsync<DomainLib.Schedule>(id.AsObjectId(), "Update"));
				item.Id = id.AsObjectId();
				item.InFolderId = folderId.AsObjectId();

				// UpdateScheduleAsync returns a pair: Item1 is the stored schedule before the
				// change and Item2 after it, and both go into the audit event below.
				var result = await repo.UpdateScheduleAsync(item);

				// The event is published only after the update has succeeded, so a failed update
				// raises no audit event; if publishing throws, the update stays stored anyway.
				await EventMessageController.PublishEventAsync(
					Mapper,
					repo,
					MessageService,
					folderId,
					WebApiAppKey,
					ObjectModMoniker,
					DateTime.UtcNow,
					this.ClientDeviceId,
					new ObjectModEventData()
					{
						ClientDeviceId = this.ClientDeviceId,
						CommonName = item.CommonName,
						Action = "PUT",
						Href = Request.RequestUri.AbsolutePath,
						Key = id,
						Types = new string[] { item.GetType().Name },
						User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
						BeforeData = Mapper.Map<ScheduleInfo>(result.Item1),
						AfterData = Mapper.Map<ScheduleInfo>(result.Item2)
					}.ToBsonDocument(),
					true,
					false,
					item.AsObjectLink(item.GetType().Name),
					repo.CurrentUser.AsObjectLink("User"));

				return Ok();
			}
			catch (KeepException ke)
			{
				// An id that is not a valid ObjectId is answered as 404, because no item can exist
				// under it; every other KeepException becomes 400.
				if (ke.Error == KeepExceptionMessages.ArgumentNotAnObjectId)
				{
					return NotFound();
				}

				Log.Error(ke, "Unexpected error in PUT for ScheduleController ({folderId}) KeepError {error} Message {message}", folderId, ke.Error, ke.Message);

				return BadRequest(ke.Message);
			}
			catch (AutoMapperMappingException amme)
			{
				// A body that cannot be mapped to the domain schedule is logged with its contents
				// and answered as 400 before any data is written.
				Log.Error(amme, "Unexpected error in mapping {@schedule} to domain model", itemInfo);

				return BadRequest(amme.Message);
			}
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
			try
			{
				var repo = await Repository;

				// The deleted schedule is returned by the repository and mapped here, because
				// after the delete it can no longer be read to fill the audit event.
				var device = await repo.DeleteScheduleAsync(folderId, id);
				var deviceInfo = Mapper.Map<ScheduleInfo>(device);

				// A delete event carries only BeforeData, since there is no state after the
				// delete.
				await EventMessageController.PublishEventAsync(
					Mapper,
					repo,
					MessageService,
					folderId,
					WebApiAppKey,
					ObjectModMoniker,
					DateTime.UtcNow,
					this.ClientDeviceId,
					new ObjectModEventData()
					{
						ClientDeviceId = this.ClientDeviceId,
						CommonName = device.CommonName,
						Action = "DELETE",
						Href = Request.RequestUri.AbsolutePath,
						Key = deviceInfo.Key,
						Types = new string[] { device.GetType().Name },
						User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
						BeforeData = deviceInfo,
					}.ToBsonDocument(),
					true,
					false,
					device.AsObjectLink(device.GetType().Name),
					repo.CurrentUser.AsObjectLink("User"));

				return Ok();
			}
			catch (KeepException ke)
			{
				Log.Error(ke, "Unexpected error in DELETE for ScheduleController ({folderId}) KeepError {error} Message {message}", folderId, ke.Error, ke.Message);

				return BadRequest(ke.Message);
			}
		}
	}
}
