/*
 * Serves the local areas that sit under a controller within a folder over HTTP: listing and
 * fetching them, and creating, updating and deleting them. It also assigns and removes readers,
 * clears or lists the people in an area, and manages monikers and tags. Each action first awaits
 * the inherited Repository, then calls one repository method and maps the domain objects to
 * ApiModel types through AutoMapper. Most changing actions then publish an audit event through
 * EventMessageController.PublishEventAsync, with before/after data and object links. A
 * KeepException becomes an HTTP status, whose code differs from action to action, and tags are
 * lowercased before they reach the repository.
 */
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModel = Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using MongoDB.Bson;

namespace Lanmerel.Keep.WebApi.Controllers
{
	/// <summary>
	/// Every route below is relative to this prefix, so folderId and id are always present in the
	/// URL and bind to the parameters of the same names.
	/// </summary>
	[RoutePrefix("api/f/{folderId}/controllers/{id}/localareas")]
	public class LocalAreaController : RepositoryController
	{
		/// <summary>
		/// All three dependencies go straight to the base class; Repository, Mapper,
		/// MessageService, ClientDeviceId and WebApiAppKey used below are inherited, not declared
		/// here.
		/// </summary>
		public LocalAreaController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

		// Get LocalAreas in Controller
		[Route]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
		{
			try
			{
				// Obtaining the repository is itself asynchronous and sits inside the try, so a
				// KeepException raised while getting it is also turned into a 400.
				var repository = await Repository;

				// Despite the variable name, the result is the local areas of controller id in
				// folderId, mapped as a whole to a LocalAreaInfo collection.
				var controllers = await repository.GetLocalAreasForControllerAsync(folderId, id);
				return Ok(Mapper.Map<IEnumerable<ApiModel.LocalAreaInfo>>(controllers));
			}
			catch (KeepException exception)
			{
				// Only KeepException is caught here; any other exception leaves the action
				// unhandled.
				Serilog.Log.Error(exception, "Unexpected KeepException {error}. {message}", exception.Error, exception.Message);
				return BadRequest(exception.Message);
			}
		}

		// Get LocalArea in Controller
		[Route("{localAreaId}", Name = "getLocalArea")]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id, [FromUri]string localAreaId)
		{
			try
			{
				var repository = await Repository;

				// The lookup is scoped by folder, controller and area id together.
				var item = await repository.GetLocalAreaForControllerById(folderId, id, localAreaId);
				return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(item));
			}
			catch (KeepException exception)
			{
				Serilog.Log.Error(exception, "Unexpected error in GetLocalAreaForController. KeepError {error} Message {message}", exception.Error, exception.Message);
				return BadRequest(exception.Message);
			}
		}

		/// <summary>
		/// Creates a local area under the controller and answers 201 with a Location header built
		/// from the "getLocalArea" route declared above.
		/// </summary>
		[Route]
		[HttpPost]
		public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromUri]string id, [FromBody]ApiModel.LocalAreaInfo itemInfo)
		{
			try
			{
				var repo = await Repository;

				// The body is converted to the domain LocalArea before the repository call; the
				// response body and Location values later come from this item, not from addedItem.
				var item = Mapper.Map<LocalArea>(itemInfo);

				// The repository returns the parent controller together with the stored area; the
				// controller is mapped only to fill the RelatedObjects link of the event.
				var (controller, addedItem) = await repo.AddLocalAreaToControllerAsync(folderId, id, item);

				var controllerInfo = Mapper.Map<ApiModel.ControllerInfo>(controller);

				// The event lists both the area's type and Controller in Types, links the parent
				// under the relation "Controller", and carries only AfterData because nothing
				// existed before.
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
						ClientDeviceId, new ApiModel.ObjectModEventData
						{
							ClientDeviceId = ClientDeviceId,
							CommonName = item.CommonName,
							Action = "POST",
							Href = Request.RequestUri.AbsolutePath,
							Key = itemInfo.Key,
							Types = new string[] { item.GetType().Name, typeof(Controller).Name },
							RelatedObjects = new ApiModel.ObjectLinkItem[1]
								{
									new ApiModel.ObjectLinkItem
									{
										CommonName = controllerInfo.CommonName,
										Href = controllerInfo.Href,
										LinkedObjectKey = controllerInfo.Key,
										Relation = "Controller"
									}
								},
							User = new ApiModel.ObjectLinkItem
							{
								CommonName = repo.CurrentUser.CommonName,
								LinkedObjectKey = repo.CurrentUser.Id.ToString(),
								Relation = @"User"
							},
							AfterData = Mapper.Map<ApiModel.LocalAreaInfo>(addedItem)
						}.ToBsonDocument(), true, false,
						new[]
						{
							item.AsObjectLink(item.GetType().Name),
							repo.CurrentUser.AsObjectLink("User")
						});
				
				// The route values must match the three placeholders of the "getLocalArea" route,
				// or the Location URL cannot be generated.
				return CreatedAtRoute("getLocalArea", new { folderId = folderId, id = id, localAreaId = item.Id.ToString() }, Mapper.Map<ApiModel.LocalAreaInfo>(item));
			}
			catch (KeepException exception)
			{
				Serilog.Log.Error(exception, "Unexpected KeepException in LocalAreaPost KeepError {error} Message {message}", exception.Error, exception.Message);
				return BadRequest(exception.Message);
			}
		}

		// PUT: api/f/{folderId}/controllers/{id}/localareas/{localAreaId}/clear
		[Route("{localAreaId}/clear")]
		[HttpPut]
		public async Task<IHttpActionResult> ClearAllPeople([FromUri]string folderId,
															[FromUri]string id,
															[FromUri]string localAreaId)
		{
			try
			{
				var repo = await Repository;

				// The clear is keyed on localAreaId alone; folderId is used only for the event and
				// id is not used at all.
				var (localArea, numberOfPeopleCleared) = await repo.ClearAllPeopleFromAreaAsync(localAreaId);

				// Uses its own KeepApiEvents/LocalAreaCleared moniker rather than
				// ObjectModMoniker, and the payload is an anonymous object with the cleared count
				// serialised to BSON.
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
					new Moniker { Namespace = "KeepApiEvents", Nickname = "LocalAreaCleared" }, DateTime.UtcNow,
					ClientDeviceId, new
					{
						CommonName = localArea.CommonName,
						Action = "PUT",
						NumberOfPeopleCleared = numberOfPeopleCleared

					}.ToBsonDocument(), true, false,
					new[]
					{
						localArea.AsObjectLink(localArea.GetType().Name),
						repo.CurrentUser.AsObjectLink("User")
					});
				
				// Answers 200 with no body; the count is reported only in the event.
				return Ok();
			}
			catch (KeepException exception)
			{
				Serilog.Log.Error(exception, "Unexpected KeepException in LocalArea Clear KeepError {error} Message {message}", exception.Error, exception.Message);
				return BadRequest(exception.Message);
			}
		}

		/// <summary>
		/// The parameters have no binding attributes, but Web API binds simple strings from the
		/// route by default, so this behaves like the other actions.
		/// </summary>
		[Route("{localAreaId}/people")]
		[HttpGet]
		public async Task<IHttpActionResult> GetAllPeople(string folderId, string id, string localAreaId)
		{
			try
			{
				var repo = await Repository;

				// The people are looked up by area id only, without checking the folder or
				// controller.
				var people = await repo.GetAllPeopleInAreaAsync(localAreaId);
				return Ok(Mapper.Map<IEnumerable<ApiModel.PersonInfo>>(people));
			}
			catch (KeepException exception)
			{
				Serilog.Log.Error(exception, "Unexpected KeepException in LocalArea Clear KeepError {error} Message {message}", exception.Error, exception.Message);
				return BadRequest(exception.Message);
			}
		}


		// PUT: api/f/{folderId}/controllers/{id}/localareas/{localareaId}
		[Route("{localAreaId}")]
		[HttpPut]
		public async Task<IHttpActionResult> Put([FromUri]string folderId, 
												 [FromUri]string id, 
												 [FromUri]string localAreaId, 
												 [FromBody]ApiModel.LocalAreaInfo itemInfo)
		{
			// Maps the body onto the stored area, so what the mapping ignores (links, folders,
			// instance scope) is kept.
			try
			{
				// Unlike the earlier actions, a KeepException here is not logged; only its Error
				// decides between 404 and 400.
				var repo = await Repository;

				// The parent controller is read first, so a KeepException from it stops the
				// update; the loaded object is then used only as an event link.
				var controller = await repo.SingleByIdAsync<Controller>(id.AsObjectId(), @"Read");

				// Loading with "Update" access and mapping the body onto that loaded instance
				// keeps every field the mapping skips at its stored value.
				var item = Mapper.Map(itemInfo, await repo.SingleByIdAsync<LocalArea>(localAreaId.AsObjectId(), @"Update"));
				// Id and folder are forced from the URL after mapping, so values in the body
				// cannot change which record is replaced or move it to another folder.
				item.Id = localAreaId.AsObjectId();
				item.InFolderId = folderId.AsObjectId();

				// The replace returns both the stored state before and after, which become
				// BeforeData and AfterData of the event.
				var (originalItem, updatedItem) = await repo.ReplaceOneAsync(item, true);

				// Publishing happens after the replace has been stored, so a failure here is only
				// logged and the client still gets 200.
				try
				{
					// Union drops any link that compares equal to one already present, so the
					// result holds at most three links: area, user and controller.
					var objectLinks = new[]
						{
							item.AsObjectLink(item.GetType().Name),
							repo.CurrentUser.AsObjectLink("User"),
						}.Union(new[]
						{
							controller.AsObjectLink("Controller"),
						}).ToArray();

					// Key carries the controller id from the route, and Types names only the area
					// type.
					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
							ClientDeviceId, new ApiModel.ObjectModEventData
							{
								ClientDeviceId = ClientDeviceId,
								CommonName = item.CommonName,
								Action = "PUT",
								Key = id,
								Href = Request.RequestUri.AbsolutePath,
								Types = new string[] { item.GetType().Name },
								User = new ApiModel.ObjectLinkItem
								{
									CommonName = repo.CurrentUser.CommonName,
									LinkedObjectKey = repo.CurrentUser.Id.ToString(),
									Relation = "User"
								},
								BeforeData = Mapper.Map<ApiModel.LocalAreaInfo>(originalItem),
								AfterData = Mapper.Map<ApiModel.LocalAreaInfo>(updatedItem)
							}.ToBsonDocument(), true, false, objectLinks);
				}
				catch (Exception e)
				{
					Serilog.Log.Error(e, "Failed to publish audit event from PostItem. {message}", e.Message);
				}

				return Ok();
			}
			catch (KeepException exception)
			{
				// Only ObjectNotFound maps to 404; every other KeepError gives a bare 400 without
				// a message.
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				return BadRequest();
			}
		}


		// Delete LocalArea in Controller
		[Route("{localAreaId}")]
		[HttpDelete]
		public async Task<IHttpActionResult> Delete([FromUri]string folderId,
													[FromUri]string id,
													[FromUri]string localAreaId)
		{
			try
			{
				var repo = await Repository;

				// The controller is read only so that a KeepException stops the delete; the
				// returned object is discarded.
				await repo.SingleByIdAsync<Controller>(id.AsObjectId(), @"Read");

				// The deleted object comes back from the repository and is the only source for the
				// event, which carries BeforeData but no AfterData.
				var item = await repo.DeleteObjectAsync<LocalArea>(folderId, localAreaId);

				var deletedData = Mapper.Map<ApiModel.LocalAreaInfo>(item);

				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
						ClientDeviceId, new ApiModel.ObjectModEventData
						{
							ClientDeviceId = ClientDeviceId,
							CommonName = item.CommonName,
							Action = "DELETE",
							Href = Request.RequestUri.AbsolutePath,
							Key = deletedData.Key,
							Types = new string[] { item.GetType().Name },
							User = new ApiModel.ObjectLinkItem
							{
								CommonName = repo.CurrentUser.CommonName,
								LinkedObjectKey = repo.CurrentUser.Id.ToString(),
								Relation = @"User"
							},
							BeforeData = deletedData
						}.ToBsonDocument(), true, false,
						new[]
						{
							item.AsObjectLink(item.GetType().Name),
							repo.CurrentUser.AsObjectLink("User")
						});
				
				return Ok();
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				return BadRequest();
			}
		}

		// PUT api/f/{folderId}/controllers/{id}/localareas/{localAreaId}/readers
		[Route("{localAreaId}/readers")]
		[HttpPut]
		public async Task<IHttpActionResult> AddReaderToLocalArea([FromUri]string folderId,
																  [FromUri]string id,
																  [FromUri]string localAreaId,
																  [FromUri]string direction,
																  [FromBody]string readerUrl)
		{
			try
			{
				var repo = await Repository;

				var controller = await repo.SingleByIdAsync<Controller>(id.AsObjectId(), @"Read");

				// The reader arrives as a URL in the body, and only the id taken from it goes to
				// the repository; direction comes from the query string because it is not in the
				// route template.
				var readerId = Extensions.GetIdfromUrl(readerUrl);

				var addResult = await repo.AddReaderToLocalAreaAsync(folderId, localAreaId, readerId, direction);

				// A null result from the repository is answered with 409 Conflict, and no event is
				// published in that case.
				if (addResult == null)
				{
					return Conflict();
				}

				// The tuple gives the updated area, the reader and the area as it was before, in
				// that order.
				var (localArea, reader, origLocalArea) = addResult;

				// The area and reader fields use null-conditional access, so a null element in the
				// tuple yields null fields and null entries in the links array instead of
				// throwing.
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
						ClientDeviceId, new ApiModel.ObjectModEventData
						{
							ClientDeviceId = ClientDeviceId,
							CommonName = localArea?.CommonName,
							Action = "PUT",
							Href = Request.RequestUri.AbsolutePath,
							Key = id,
							Types = new string[] { localArea?.GetType().Name },
							User = new ApiModel.ObjectLinkItem
							{
								CommonName = repo.CurrentUser.CommonName,
								LinkedObjectKey = repo.CurrentUser.Id.ToString(),
								Relation = @"User"
							},
							BeforeData = Mapper.Map<ApiModel.LocalAreaInfo>(origLocalArea),
							AfterData = Mapper.Map<ApiModel.LocalAreaInfo>(localArea)
						}.ToBsonDocument(), true, false,
						new[]
						{
							reader?.AsObjectLink("Reader"),
							repo.CurrentUser.AsObjectLink("User"),
							controller.AsObjectLink("Controller"),
							localArea?.AsObjectLink("LocalArea")
						});
				
				return Ok();
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				return BadRequest();
			}
		}

		// Delete api/f/{folderId}/controllers/{id}/localareas/{localAreaId}/readers/{readerId}
		[Route("{localAreaId}/readers/{readerId}")]
		[HttpDelete]
		public async Task<IHttpActionResult> RemoveReaderFromLocalArea([FromUri]string folderId,
																	   [FromUri]string id,
																	   [FromUri]string localAreaId,
																	   [FromUri]string readerId)
		{

			try
			{
				var repo = await Repository;

				var controller = await repo.SingleByIdAsync<Controller>(id.AsObjectId(), @"Read");

				// The area is loaded with "Update" access before the removal, so the event can
				// report it as BeforeData.
				var localArea = await repo.SingleByIdAsync<LocalArea>(localAreaId.AsObjectId(), @"Update");

				// Removal is scoped by folder, area and reader id; it returns the area after
				// removal and the reader that was detached.
				var (removedFromLocalArea, reader) = await repo.RemoveReaderFromLocalAreaAsync(folderId, localAreaId, readerId);

				// CommonName is taken from the reader, not the area, while Types names the area's
				// type.
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
						ClientDeviceId, new ApiModel.ObjectModEventData
						{
							ClientDeviceId = ClientDeviceId,
							CommonName = reader.CommonName,
							Action = "DELETE",
							Href = Request.RequestUri.AbsolutePath,
							Key = id,
							Types = new string[] { removedFromLocalArea.GetType().Name },
							User = new ApiModel.ObjectLinkItem
							{
								CommonName = repo.CurrentUser.CommonName,
								LinkedObjectKey = repo.CurrentUser.Id.ToString(),
								Relation = @"User"
							},
							BeforeData = Mapper.Map<ApiModel.LocalAreaInfo>(localArea),
							AfterData = Mapper.Map<ApiModel.LocalAreaInfo>(removedFromLocalArea)
						}.ToBsonDocument(), true, false,
						new[]
						{
							reader.AsObjectLink("Reader"),
							repo.CurrentUser.AsObjectLink("User"),
							controller.AsObjectLink("Controller"),
							removedFromLocalArea.AsObjectLink("LocalArea")
						});
				
				return Ok();
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				return BadRequest();
			}
		}

		/// <summary>
		/// localAreaId is optional in the route, and folderId still binds from the prefix despite
		/// its default of null.
		/// </summary>
		[Route("{localAreaId?}/monikers")]
		[HttpGet]
		public async Task<IHttpActionResult> GetMonikers(string localAreaId, string folderId = null)
		{
			try
			{
				var repo = await Repository;
				var localArea = await repo.SingleByIdAsync<LocalArea>(localAreaId.AsObjectId(), @"Read");

				// Only the area's Monikers collection is returned, mapped to MonikerItem objects.
				return Ok(Mapper.Map<IEnumerable<ApiModel.MonikerItem>>(localArea.Monikers));

			}
			catch (KeepException exception)
			{
				Serilog.Log.Error(exception, "Unexpected exception LocalAreasController.GetMonikers");
				return BadRequest(exception.Message);
			}
		}

		[Route("{localAreaId}/monikers")]
		[HttpPost]
		public async Task<IHttpActionResult> SetMonikers([FromBody] ApiModel.MonikerItem monikerItem, string localAreaId, string folderId = null)
		{
			try
			{
				// The body is mapped before the repository is obtained; only a KeepException is
				// caught, so an exception of any other type leaves the action unhandled.
				var moniker = Mapper.Map<Moniker>(monikerItem);

				var repo = await Repository;
				// Unlike most other changes in this controller, setting or removing a moniker
				// publishes no event.
				await repo.SetMonikerAsync(folderId, localAreaId, moniker);

				return Ok();
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in LocalAreasController.SetMoniker.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		/// <summary>
		/// namespace and nickname come from the query string; the @ lets the C# keyword serve as a
		/// parameter name.
		/// </summary>
		[Route("{localAreaId}/monikers")]
		[HttpDelete]
		public async Task<IHttpActionResult> DeleteMoniker([FromUri] string @namespace, [FromUri] string nickname, string localAreaId, string folderId = null)
		{
			try
			{
				var repo = await Repository;
				await repo.RemoveMonikerAsync(folderId, localAreaId, @namespace, nickname);

				return Ok();
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in LocalAreasController.DeleteMoniker.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		[Route("{localAreaId}/tags/{tag}")]
		[HttpDelete]
		public async Task<IHttpActionResult> RemoveTag(string folderId, string tag, string localAreaId)
		{
			// tag is a route segment; the null check answers 400 before any repository work.
			if (tag == null)
			{
				return BadRequest("Missing tag");
			}

			// Only lower case allowed.
			tag = tag.ToLower();

			// Lowercasing happens before the repository call, so "Lobby" and "lobby" name the same
			// tag; ToLower follows the current culture.
			try
			{
				var repo = await Repository;

				// The result is a tuple: Item1 is the area before, Item2 the area after, and Item3
				// whether a change was made.
				var result = await repo.RemoveTagAsync(folderId, localAreaId, tag);

				// The event and the 200 response with the updated area happen only when Item3 is
				// true; otherwise the answer is 404, even if the area exists.
				if (result.Item3)
				{
					var objectLinks = new[]
						{
								result.Item1.AsObjectLink(result.Item1.GetType().Name),
								repo.CurrentUser.AsObjectLink("User")
							};

					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
							ClientDeviceId, new ApiModel.ObjectModEventData
							{
								ClientDeviceId = ClientDeviceId,
								CommonName = result.Item1.CommonName,
								Action = "PUT",
								Key = localAreaId,
								Href = Request.RequestUri.AbsolutePath,
								Types = new string[] { result.Item2.GetType().Name, "Tag" },
								User = new ApiModel.ObjectLinkItem
								{
									CommonName = repo.CurrentUser.CommonName,
									LinkedObjectKey = repo.CurrentUser.Id.ToString(),
									Relation = @"User"
								},
								BeforeData = Mapper.Map<ApiModel.BaseInfo>(result.Item1),
								AfterData = Mapper.Map<ApiModel.BaseInfo>(result.Item2)
							}.ToBsonDocument(), true, false, objectLinks.ToArray());

					return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(result.Item2));
				}
				else
				{
					return NotFound();
				}
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				// Any other KeepError becomes 409 with the error code and message as the response
				// body.
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.Conflict, new { Code = exception.Error.ToString(), exception.Message });
			}
			catch (Exception exception)
			{
				// Any non-Keep exception becomes 500 with the exception type name and message, so
				// nothing leaves this action unhandled.
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.InternalServerError, new { Code = exception.GetType().Name, exception.Message });
			}
		}

		[Route("{localAreaId}/tags/{tag}")]
		[HttpPut]
		public async Task<IHttpActionResult> ReplaceTag(string folderId, string tag, [FromBody] string newTag, string localAreaId)
		{
			if (tag == null)
			{
				return BadRequest("Missing Tag");
			}
			if (newTag == null)
			{
				return BadRequest("Missing new Tag");
			}

			// Only lower case allowed.
			tag = tag.ToLower();
			// Both tags are lowercased, so replacing "Door" with "DOOR" passes the same value
			// twice to the repository.
			newTag = newTag.ToLower();

			try
			{
				var repo = await Repository;

				var result = await repo.ReplaceTagAsync(folderId, localAreaId, tag, newTag);

				// Same tuple as RemoveTag: Item1 before, Item2 after, Item3 whether a change was
				// made.
				if (result.Item3)
				{
					var objectLinks = new[]
						{
								result.Item1.AsObjectLink(result.Item1.GetType().Name),
								repo.CurrentUser.AsObjectLink(@"User")
							};

					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
							ClientDeviceId, new ApiModel.ObjectModEventData
							{
								ClientDeviceId = ClientDeviceId,
								CommonName = result.Item1.CommonName,
								Action = "PUT",
								Key = localAreaId,
								Href = Request.RequestUri.AbsolutePath,
								Types = new string[] { result.Item2.GetType().Name, @"Tag" },
								User = new ApiModel.ObjectLinkItem
								{
									CommonName = repo.CurrentUser.CommonName,
									LinkedObjectKey = repo.CurrentUser.Id.ToString(),
									Relation = @"User"
								},
								BeforeData = Mapper.Map<ApiModel.BaseInfo>(result.Item1),
								AfterData = Mapper.Map<ApiModel.BaseInfo>(result.Item2)
							}.ToBsonDocument(), true, false, objectLinks.ToArray());

					return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(result.Item2));
				}
				else
				{
					// When no change is reported but an area is still returned, the client gets
					// 200 with the current area and no event is published.
					if (result.Item2 != null)
					{
						return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(result.Item2));
					}

					return NotFound();
				}
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				// Same error mapping as RemoveTag: ObjectNotFound gives 404, other KeepErrors give
				// 409 with code and message.
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.Conflict, new { Code = exception.Error.ToString(), exception.Message });
			}
			catch (Exception exception)
			{
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.InternalServerError, new { Code = exception.GetType().Name, exception.Message });
			}
		}

		/// <summary>
		/// The new tag arrives in the body; the tuple result and its handling follow ReplaceTag.
		/// </summary>
		[Route("{localAreaId}/tags")]
		[HttpPost]
		public async Task<IHttpActionResult> AddTag(string folderId, [FromBody] string tag, string localAreaId)
		{
			if (tag == null)
			{
				return BadRequest("missing Tag");
			}

			// Only lower case allowed.
			tag = tag.ToLower();

			try
			{
				var repo = await Repository;

				var result = await repo.AddTagAsync(folderId, localAreaId, tag);

				if (result.Item3)
				{
					var objectLinks = new[]
					{
								result.Item1.AsObjectLink(result.Item1.GetType().Name),
								repo.CurrentUser.AsObjectLink("User"),
							};

					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow,
							ClientDeviceId, new ApiModel.ObjectModEventData
							{
								ClientDeviceId = ClientDeviceId,
								CommonName = result.Item1.CommonName,
								Action = "PUT",
								Key = localAreaId,
								Href = Request.RequestUri.AbsolutePath,
								Types = new string[] { result.Item2.GetType().Name, @"Tag" },
								User = new ApiModel.ObjectLinkItem
								{
									CommonName = repo.CurrentUser.CommonName,
									LinkedObjectKey = repo.CurrentUser.Id.ToString(),
									Relation = @"User"
								},
								BeforeData = Mapper.Map<ApiModel.BaseInfo>(result.Item1),
								AfterData = Mapper.Map<ApiModel.BaseInfo>(result.Item2)
							}.ToBsonDocument(), true, false, objectLinks.ToArray());

					return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(result.Item2));
				}
				else
				{
					// No change but an area present gives 200 with that area; only a missing area
					// gives 404.
					if (result.Item2 != null)
					{
						return Ok(Mapper.Map<ApiModel.LocalAreaInfo>(result.Item2));
					}

					return NotFound();
				}
			}
			catch (KeepException exception)
			{
				if (exception.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				// Other KeepErrors give 409 with code and message, and the next catch turns any
				// other exception into 500.
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.Conflict, new { Code = exception.Error.ToString(), exception.Message });
			}
			catch (Exception exception)
			{
				return Extensions.StatusCodeWithContent(this, System.Net.HttpStatusCode.InternalServerError, new { Code = exception.GetType().Name, exception.Message });
			}
		}
	}
}
