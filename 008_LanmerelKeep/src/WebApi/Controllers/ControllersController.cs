/*
 * Exposes HTTP endpoints for access controllers within a folder, on top of the generic create,
 * read, update and delete flow of BaseCrudController. Most actions await the shared Repository,
 * call one repository method, map domain objects to API models through the injected mapper, and
 * turn a KeepException into 404 or 400. Create and update of Dorvevia controllers with destination
 * dispatch settings first count existing controllers of the same dispatch type across the instance
 * and check that count against the instance licence. Changes to active ports, packages and
 * controller type return before and after snapshots, which are published as object-modification
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Net;
using System.Web.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
	[RoutePrefix("api/f/{folderId}/controllers")]
	public class ControllersController : BaseCrudController<Controller, ControllerInfo>
	{
		/// <summary>
		/// All three dependencies are passed straight to the base class; this controller keeps no
		/// state of its own and reaches them through Repository, Mapper and MessageService.
		/// </summary>
		public ControllersController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

		// GET: api/f/{folderId}/controllers/{id}/cards
		[Route("{id}/cards")]
		[HttpGet]
		public async Task<IHttpActionResult> GetCards([FromUri]string folderId, string id)
		{
			// Builds the card list for one controller from two sources: people linked to the
			// controller, and attendees authorised for it. Attendees are appended after all
			// people.
			try
			{
				var repo = await Repository;
				// The people query is scoped by both folder and controller. The attendee query
				// below receives only the controller id.
				var q = await repo.GetPeopleForDorveviaControllerAsync(folderId, id);
				var result = new List<CardAccessItem>();
				// A person contributes one CardAccessItem per card that is active right now. A
				// person with three cards, two of them inside their window, adds two items that
				// share the same access levels and elevator settings.
				foreach (var item in q)
				{
					// The person's EUS settings, if any
					// (if he's on more than one controller, this gets a "random" one)
					var elevatorUserSettings = Mapper.Map<ElevatorUserSettingsInfo>(item.ElevatorUserSettings?.FirstOrDefault(x => x.ControllerId == id.AsObjectId()));
					// find relevant active cards in the person
					result.AddRange(item.CardAssignments.Where(x => (DateTime.UtcNow >= x.ActiveOn && DateTime.UtcNow < x.ExpiresOn)).Select(c =>
						new CardAccessItem
						{
							ElevatorUserSettings = elevatorUserSettings,
							AccessLevels = item.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.LinkedObjectId.ToString()).ToArray(),
							CardAssignment = Mapper.Map<CardAssignmentInfo>(c)
						}
					));
				}

				// Attendee cards are added without the ActiveOn/ExpiresOn window check used for
				// people, and their items carry no elevator user settings.
				var authorizedVisitorsForDoor = await repo.GetAttendeesForDorveviaControllerAsync(id);
				foreach (var item in authorizedVisitorsForDoor)
				{
					// Access levels are the ids of the attendee's object links whose Relation is
					// exactly "AccessLevel", converted to strings.
					result.Add(
						new CardAccessItem
						{
							AccessLevels = item.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.LinkedObjectId.ToString()).ToArray(),
							CardAssignment = Mapper.Map<CardAssignmentInfo>(item.Card)
						}
					);
				}
				// An empty list is returned as 200 with an empty array, not as 404.
				return Ok(result);
			}
			catch (KeepException ex)
			{
				// Only KeepException is handled. Any other exception leaves the action unhandled.
				Serilog.Log.Error(ex, "Unexpected error in GetCards KeepError {error} Message {message}", folderId, ex.Error, ex.Message);
				return BadRequest(ex.Message);
			}
		}

		// GET: api/f/{folderId}/controllers/{id}/batch
		[Route("{id}/batch")]
		[HttpGet]
		public async Task<IHttpActionResult> GetCardsByBatch([FromUri]string folderId, [FromUri]string id, [FromUri]string batchId)
		{
			// Gives the same per-person card output as GetCards, but only for people who are both
			// in the given event batch and linked to this controller. Attendees are not included.
			try
			{
				var repo = await Repository;
				// get the people from this folder for the passed in controller Id
				var peopleForController = await repo.GetPeopleForDorveviaControllerAsync(folderId, id);

				// perform an inner join to ensure only the people from the nd batch and the controller are included.
				var controllerPeopleFromBatch = (await repo.GetPeopleFromEventBatchAsync(folderId, batchId)).Join(peopleForController, p => p.Id, p2 => p2.Id, (p, p2) => p);

				// Join is an inner join on Id that yields the batch-side person. A person listed
				// twice in either sequence appears once per matching pair, so their cards are
				// repeated.
				var result = new List<CardAccessItem>();

				// The active window is inclusive at ActiveOn and exclusive at ExpiresOn. A card
				// expiring exactly now is left out.
				foreach (var item in controllerPeopleFromBatch)
				{
					// The person's EUS settings, if any
					// (if he's on more than one controller, this gets a "random" one)
					var elevatorUserSettings = Mapper.Map<ElevatorUserSettingsInfo>(item.ElevatorUserSettings?.FirstOrDefault(x => x.ControllerId == id.AsObjectId()));
					// find relevant active cards in the person
					result.AddRange(item.CardAssignments.Where(x => (DateTime.UtcNow >= x.ActiveOn && DateTime.UtcNow < x.ExpiresOn)).Select(c =>
						new CardAccessItem
						{
							ElevatorUserSettings = elevatorUserSettings,
							AccessLevels = item.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.LinkedObjectId.ToString()).ToArray(),
							CardAssignment = Mapper.Map<CardAssignmentInfo>(c)
						}
					));
				}
				// A batch with no overlap with the controller's people returns 200 with an empty
				// array.
				return Ok(result);
			}
			catch (KeepException ex)
			{
				Serilog.Log.Error(ex, "Unexpected error in GetCards KeepError {error} Message {message}", folderId, ex.Error, ex.Message);
				return BadRequest(ex.Message);
			}
		}

		/// <summary>
		/// Shares the empty route and GET verb with GetByMacAddress. Web API chooses this action
		/// when the query string has no macAddress parameter.
		/// </summary>
		[Route("")]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri] string folderId)
		{
			// Listing, filtering and error handling are left entirely to the base class.
			return await GetItems(folderId);
		}

		// GET: api/f/{folderId}/controllers?macAddress=000AE7C61FAB
		[Route("")]
		[HttpGet]
		public async Task<IHttpActionResult> GetByMacAddress([FromUri] string folderId, [FromUri]string macAddress)
		{
			// Looks up the one controller in the folder whose MacAddress equals the query value
			// exactly. The match is case-sensitive and has no normalisation, so "000ae7c61fab"
			// does not match "000AE7C61FAB".
			try
			{
				// SingleOrDefault returns null when nothing matches and throws when more than one
				// controller shares the address. That exception is not a KeepException, so this
				// action does not catch it.
				var result = (await (await Repository).GetInFolderAsync<Controller>(DomainModel.Repository.Collections.KeepObjects, folderId, true, false, false, false, false, (Expression<Func<Controller, bool>>)(x => x.MacAddress == macAddress), "Read", false)).SingleOrDefault();
				if (result == null)
				{
					// No match becomes 404 rather than an empty 200.
					return NotFound();
				}
				var model = Mapper.Map(result, result.GetType(), typeof(ControllerInfo));
				var map = Mapper.Map<ControllerInfo>(result);
				// The result is mapped through its runtime type, so a derived controller type is
				// mapped by its own configuration rather than only as the base Controller.
				return Ok(Mapper.Map(result, result.GetType(), typeof(ControllerInfo)));
			}
			catch (KeepException ex)
			{
				Serilog.Log.Error(ex, "Unexpected error in GetByMacAddress KeepError {error} Message {message}", ex.Error, ex.Message);
				return BadRequest(ex.Message);
			}
		}

		// GET: api/f/53e4fdd73a405339fc47e431/controllers/54da34323a4053268c7582cb
		[Route("{id}", Name = "getController")]
		[HttpGet]
		public async Task<IHttpActionResult> GetController([FromUri] string folderId, [FromUri]string id)
		{
			// The route name "getController" is also the one Post hands to PostItem.
			return await GetItem(folderId, id);
		}

		/// <summary>
		/// Returns the instance that owns the controller, as resolved by the repository from folder
		/// and controller ids.
		/// </summary>
		[Route("{id}/instance")]
		[HttpGet]
		public async Task<IHttpActionResult> GetInstanceForController([FromUri] string folderId, [FromUri] string id)
		{
			// Failures are logged under the GetByMacAddress label, so log searches for this
			// endpoint need that text.
			try
			{
				var instance = await (await Repository).GetInstanceForControllerAsync(folderId, id);
				return Ok(Mapper.Map<InstanceInfo>(instance));
			}
			catch (KeepException ex)
			{
				Serilog.Log.Error(ex, "Unexpected error in GetByMacAddress KeepError {error} Message {message}", ex.Error, ex.Message);
				return BadRequest(ex.Message);
			}
		}

		// POST: api/f/53e4fdd73a405339fc47e431/controllers

		[Route("")]
		[HttpPost]
		public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody]ControllerInfo item)
		{
			// Checks run in a fixed order, and each failure returns early: instance type first,
			// then the dispatch licence, and only then the actual create through PostItem.
			try
			{
				var repo = await Repository;

				// validate assignment to a VAR instance
				// controllers cannot be managed directly in a VAR instance
				var type = await repo.GetInstanceTypeAsync(folderId);
				// The check compares against the literal string "VarInstance" exactly. Any other
				// instance type, including null, proceeds.
				if (type == "VarInstance")
				{
					// StatusCodeWithContent produces a 409 with a JSON body carrying an error code
					// and message, the same shape used for the licence failures below.
					return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = "IncorrectInstanceType", message = "Unable to create controllers in the VAR instance" });
				}

				// validate that we do not exceed the maximum number of permitted types of dispatch controllers
				var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), "Read");
				DorveviaControllerInfo dorveviaItem = item as DorveviaControllerInfo;
				// Only Dorvevia controllers that carry destination dispatch settings go through
				// the licence check. All other controllers skip straight to PostItem.
				if (dorveviaItem != null && dorveviaItem.DestinationDispatchSettings != null)
				{
					int currentCount = 0;
					// The count covers every dispatch-equipped Dorvevia controller sharing the
					// folder's InstanceScopeId, so the licence limit applies across the whole
					// instance rather than per folder.
					var currentControllers =  await (DomainModel.Repository.QueryFor<DorveviaController>().Where(x => x.InstanceScopeId == folder.InstanceScopeId && x.DestinationDispatchSettings != null)).ToListAsync();
					// Maps the API settings subtype to a licence feature key. Any other subtype
					// yields an empty string, which falls to the default branch and returns 400.
					var feature = dorveviaItem.DestinationDispatchSettings is Model.OtisDestinationDispatchSettings ? "FN-DEST-OTISRS"
						: dorveviaItem.DestinationDispatchSettings is Model.ThyssenKruppDestinationDispatchSettings ? "FN-DEST-TKRS" :
						dorveviaItem.DestinationDispatchSettings is Model.KoneDestinationDispatchSettings ? "FN-DEST-KONERS" : string.Empty;

					switch (feature)
					{
						case "FN-DEST-OTISRS":
							// Each case counts only existing controllers whose domain settings are
							// of the same family as the incoming one. Other dispatch families in
							// the instance do not count against this limit.
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.OtisDestinationDispatchSettings);
							break;
						case "FN-DEST-TKRS":
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.ThyssenKruppDestinationDispatchSettings);
							break;
						case "FN-DEST-KONERS":
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.KoneDestinationDispatchSettings);
							break;
						default:
							return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = "UnidentifiedType", message = "Unable to recognize the type of destination dispatch controller in use" });
					}
					// The new controller is not yet in currentCount, so creation is allowed only
					// when the limit is strictly greater. With a limit of 3 and two existing
					// controllers, 3 > 2 passes; with three existing, 3 > 3 fails and a 409 is
					// returned.
					var isAllowed = await repo.VerifyInstanceLicense(folderId, feature, currentLimit => (currentLimit > currentCount));
					if (!isAllowed)
					{
						return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = "LicenseLimitViolation", message = $"Unable to Add {feature} because the limit for {feature} has been reached." });
					}
				}

				// The route name lets the base create logic refer to the GetController route for
				// the new item.
				return await PostItem("getController", folderId, item, repo);
			}
			catch (KeepException e)
			{
				// ObjectNotFound, for example from the folder lookup, becomes 404. Every other
				// KeepException becomes 400 with the error name and message in the body.
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.Error.ToString(), message = e.Message });
				}
			}
		}

		// PUT: api/f/53e4fdd73a405339fc47e431/controllers/54da34323a4053268c7582cb?recursive=true
		[Route("{id}")]
		[HttpPut]
		public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody]ControllerInfo item)
		{
			// Unlike Post, there is no instance-type check here; only the dispatch licence is
			// checked before PutItem.
			try
			{
				var repo = await Repository;

				// validate that we do not exceed the maximum number of permitted types of dispatch controllers
				var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), "Read");
				DorveviaControllerInfo dorveviaItem = item as DorveviaControllerInfo;
				// Updates that remove dispatch settings, or that are not Dorvevia controllers,
				// skip the licence check entirely.
				if (dorveviaItem != null && dorveviaItem.DestinationDispatchSettings != null)
				{
					int currentCount = 0;
					// This query reads stored data, so an existing controller of the same family
					// that is being updated is already included in the count.
					var currentControllers = await (DomainModel.Repository.QueryFor<DorveviaController>().Where(x => x.InstanceScopeId == folder.InstanceScopeId && x.DestinationDispatchSettings != null)).ToListAsync();
					var feature = dorveviaItem.DestinationDispatchSettings is Model.OtisDestinationDispatchSettings ? "FN-DEST-OTISRS"
						: dorveviaItem.DestinationDispatchSettings is Model.ThyssenKruppDestinationDispatchSettings ? "FN-DEST-TKRS" :
						dorveviaItem.DestinationDispatchSettings is Model.KoneDestinationDispatchSettings ? "FN-DEST-KONERS" : string.Empty;

					switch (feature)
					{
						case "FN-DEST-OTISRS":
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.OtisDestinationDispatchSettings);
							break;
						case "FN-DEST-TKRS":
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.ThyssenKruppDestinationDispatchSettings);
							break;
						case "FN-DEST-KONERS":
							currentCount = currentControllers.Count(x => x.DestinationDispatchSettings is DomainModel.KoneDestinationDispatchSettings);
							break;
						default:
							return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = "UnidentifiedType", message = "Unable to recognize the type of destination dispatch controller in use" });
					}

					// The stored controller is loaded with the "Update" operation so its current
					// dispatch type can be compared with the incoming one.
					var currentController = await repo.SingleByIdAsync<DorveviaController>(id.AsObjectId(), "Update");
					var updatedController = Mapper.Map<DorveviaController>(item);
					// The count is raised by one when the controller currently has no dispatch
					// settings, or has settings of a different domain type than the mapped update.
					// In that case the update adds a controller to this family.
					if (currentController.DestinationDispatchSettings is null 
						|| currentController.DestinationDispatchSettings.GetType() != updatedController.DestinationDispatchSettings.GetType()) // then we are changing a controller type, we need to count that
						currentCount++;

					// Because currentCount now includes this controller after the update, the test
					// is limit >= count. With a limit of 3 and three of this family stored, an
					// update to one of them gives 3 >= 3 and passes. Switching a controller from
					// another family gives 4 and is rejected.
					var isAllowed = await repo.VerifyInstanceLicense(folderId, feature, currentLimit => (currentLimit >= currentCount));
					if (!isAllowed)
					{
						return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { error = "LicenseLimitViolation", message = $"Unable to Add {feature} because the limit for {feature} has been reached." });
					}
				}

				// Both the licence check and the repository load above can throw KeepException;
				// both are mapped by the catch below.
				return await PutItem(folderId, id, item);
			}
			catch (KeepException e)
			{
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.Error.ToString(), message = e.Message });
				}
			}
		}

		// DELETE: api/f/53e4fdd73a405339fc47e431/controllers/54da34323a4053268c7582cb
		[Route("{id}")]
		[HttpDelete]
		public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
		{
			// Deletion, including its errors and events, is done entirely by the base class.
			return await DeleteItem(folderId, id);
		}

		// PUT: api/f/53e4fdd73a405339fc47e431/controllers/54da34323a4053268c7582cb/lastupdatedon
		[Route("{id}/lastupdatedon")]
		[HttpPut]
		public async Task<IHttpActionResult> SetLastUpdatedOn([FromBody]DateTime lastUpdatedOn, [FromUri]string folderId, [FromUri]string id)
		{
			// Overwrites the controller's LastUpdatedOn with the value from the request body,
			// exactly as supplied.
			try
			{
				await (await Repository).SetLastUpdatedOn<Controller>(folderId, id, lastUpdatedOn);
				return Ok();
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in Setting LastUpdatedOn  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		// PUT: api/f/53e4fdd73a405339fc47e431/controllers/54da34323a4053268c7582cb/version
		[Route("{id}/version")]
		[HttpPut]
		public async Task<IHttpActionResult> SetVersion([FromBody]string version, [FromUri]string folderId, [FromUri]string id)
		{
			// The version arrives as a raw string in the body and is passed on without validation.
			try
			{
				await (await Repository).SetControllerVersion(folderId, id, version);
				return Ok();
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in Setting Version.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		// GET: api/f/53e4fdd73a405339fc47e431/controllers/52663113ecfaef1f14b7782d/activeports
		[Route("{id}/activeports")]
		[HttpGet]
		public async Task<IHttpActionResult> GetActivePorts([FromUri] string folderId, [FromUri] string id)
		{
			// Loads the controller as a DorveviaController with the "Read" operation and returns
			// only its active ports, mapped to API items.
			try
			{
				var result = await (await Repository).SingleByIdAsync<DorveviaController>(id.AsObjectId(), "Read");
				return Ok(Mapper.Map<ActivePortItem[]>(result.ActivePorts));
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in Getting Active Port.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		// PUT: api/f/53e4fdd73a405339fc47e431/controllers/52663113ecfaef1f14b7782d/activeports
		[Route("{id}/activeports")]
		[HttpPut]
		public async Task<IHttpActionResult> SetPortActive([FromBody]ActivePortItem activePortItem, [FromUri] string folderId, [FromUri] string id)
		{
			// Mapping runs outside the try, so an exception while mapping the request body is not
			// turned into 400 here.
			var activePort = Mapper.Map<ActivePort>(activePortItem);
			try
			{
				// SetActivePort returns a pair: Item1 is the controller before the change and
				// Item2 is the controller after it. Both are used in the published event.
				var repo = await Repository;
				var results = await repo.SetActivePort(folderId, id, activePort);
				// The event is published after the port is stored. A KeepException from publishing
				// gives 400 even though the change was already saved.
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
				folderId: folderId, appKey: WebApiAppKey, eventTypeMoniker: ObjectModMoniker,
				occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
				data: new ObjectModEventData
				{
					ClientDeviceId = ClientDeviceId,
					CommonName = results.Item2.CommonName,
					Action = "PUT",
					Href = Request.RequestUri.AbsolutePath,
					Key = results.Item2.Id.ToString(),
					Types = new[] { nameof(ActivePort), nameof(Controller) },
					User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
					BeforeData = Mapper.Map<ControllerInfo>(results.Item1),
					AfterData = Mapper.Map<ControllerInfo>(results.Item2)
				}.ToBsonDocument(), objectLinks: new[] { results.Item2.AsObjectLink(results.Item2.GetType().Name), repo.CurrentUser.AsObjectLink("User") }, bypassPermissions: false, bypassPush: false);

				// Returns the updated controller, so the caller sees the full port list after the
				// change.
				return Ok(Mapper.Map<ControllerInfo>(results.Item2));
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in Setting Active Port.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		// Delete: api/f/53e4fdd73a405339fc47e431/controllers/52663113ecfaef1f14b7782d/activeports/{driverNumber}
		[Route("{id}/activeports/{driverNumber}")]
		[HttpDelete]
		public async Task<IHttpActionResult> RemovePortActive([FromUri] string folderId, [FromUri] string id, [FromUri] int driverNumber)
		{
			// Removes the active port identified by driverNumber and publishes a DELETE
			// object-modification event with before and after snapshots.
			try
			{
				// The event keys on Item2, the controller after removal, and lists both ActivePort
				// and Controller as affected types.
				var repo = await Repository;
				var results = await repo.RemoveActivePort(folderId, id, driverNumber);
				await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
					folderId: folderId, appKey: WebApiAppKey, eventTypeMoniker: ObjectModMoniker,
					occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
					data: new ObjectModEventData
					{
						ClientDeviceId = ClientDeviceId,
						CommonName = results.Item2.CommonName,
						Action = "DELETE",
						Href = Request.RequestUri.AbsolutePath,
						Key = results.Item2.Id.ToString(),
						Types = new[] { nameof(ActivePort), nameof(Controller) },
						User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
						BeforeData = Mapper.Map<ControllerInfo>(results.Item1),
						AfterData = Mapper.Map<ControllerInfo>(results.Item2)
					}.ToBsonDocument(), objectLinks: new[] { results.Item2.AsObjectLink(results.Item2.GetType().Name), repo.CurrentUser.AsObjectLink("User") }, bypassPermissions: false, bypassPush: false);
				// Unlike SetPortActive, success returns 200 with no body.
				return Ok();
			}
			catch (KeepException e)
			{
				Serilog.Log.Error(e, "Unexpected error in Deleting Active POrt.  KeepError:{keepError}", e.Error);
				return BadRequest(e.Message);
			}
		}

		/// <summary>
		/// Maps the incoming status item to the domain ControllerStatus and stores it. No event is
		/// published here.
		/// </summary>
		[Route("{id}/status")]
		[HttpPut]
		public async Task<IHttpActionResult> UpdateControllerStatus([FromUri] string folderId, [FromUri] string id, [FromBody] ControllerStatusItem statusItem)
		{
			// ObjectNotFound becomes 404 and other KeepExceptions become 400 with the message.
			try
			{
				await (await Repository).UpdateControllerStatusAsync(folderId, id, Mapper.Map<ControllerStatus>(statusItem));
				return Ok();
			}
			catch (KeepException e)
			{
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return BadRequest(e.Message);
				}
			}
		}


		/// <summary>
		/// Adds a package record to the controller and publishes an audit event. The request model
		/// is copied field by field: name, install time and version.
		/// </summary>
		[Route("{id}/controllerpackages")]
		[HttpPut]
		public async Task<IHttpActionResult> UpdateControllerPackage([FromUri] string folderId, [FromUri] string id, [FromBody] Model.ControllerPackage package)
		{
			// Item1 and Item2 of the repository result are the controller before and after the
			// change. Both are mapped as DorveviaControllerInfo for the event.
			try
			{
				var repo = await Repository;
				var results = await repo.AddControllerPackageAsync(folderId, id, new DomainModel.ControllerPackage { PackageName = package.PackageName, InstalledOn = package.InstalledOn, PackageVersion = package.PackageVersion });
				var BeforeData = Mapper.Map<DorveviaControllerInfo>(results.Item1);
				var AfterData = Mapper.Map<DorveviaControllerInfo>(results.Item2);
				// Publishing sits in its own catch-all try, so a failure to publish is only
				// logged. The stored change stands and the caller still gets 200.
				try
				{
					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
										   folderId: folderId, appKey: WebApiAppKey, eventTypeMoniker: ObjectModMoniker,
										   occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
										   data: new ObjectModEventData
										   {
											   ClientDeviceId = ClientDeviceId,
											   CommonName = results.Item1.CommonName,
											   Action = "PUT",
											   Key = results.Item1.Id.ToString(),
											   Href = Request.RequestUri.AbsolutePath,
											   Types = new[] { results.Item1.GetType().Name },
											   User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
											   AfterData = AfterData,
											   BeforeData = BeforeData
										   }.ToBsonDocument(), objectLinks: new[] { results.Item1.AsObjectLink(results.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") }, bypassPermissions: false, bypassPush: false);
				}
				catch (Exception e)
				{
					// Only the logged message records that this audit event was lost; nothing is
					// retried.
					Serilog.Log.Error(e, "Failed to publish audit event from AddControllerPackageAsync. {message}", e.Message);
				}
				return Ok();
			}
			catch (KeepException e)
			{
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return BadRequest(e.Message);
				}
			}
		}

		/// <summary>
		/// Removes the package named in the route and publishes the same style of audit event as
		/// UpdateControllerPackage. The event's Action field is recorded as "PUT".
		/// </summary>
		[Route("{id}/controllerpackages/{packageName}")]
		[HttpDelete]
		public async Task<IHttpActionResult> DeleteControllerPackage([FromUri] string folderId, [FromUri] string id, [FromUri] string packageName)
		{
			try
			{
				var repo = await Repository;
				var results = await repo.RemoveControllerPackageAsync(folderId, id, packageName);
				var BeforeData = Mapper.Map<DorveviaControllerInfo>(results.Item1);
				var AfterData = Mapper.Map<DorveviaControllerInfo>(results.Item2);
				// As with adding a package, publishing failures are logged and swallowed after the
				// change has been stored.
				try
				{
					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
										   folderId: folderId, appKey: WebApiAppKey, eventTypeMoniker: ObjectModMoniker,
										   occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
										   data: new ObjectModEventData
										   {
											   ClientDeviceId = ClientDeviceId,
											   CommonName = results.Item1.CommonName,
											   Action = "PUT",
											   Key = results.Item1.Id.ToString(),
											   Href = Request.RequestUri.AbsolutePath,
											   Types = new[] { results.Item1.GetType().Name },
											   User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
											   AfterData = AfterData,
											   BeforeData = BeforeData
										   }.ToBsonDocument(), objectLinks: new[] { results.Item1.AsObjectLink(results.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") }, bypassPermissions: false, bypassPush: false);
				}
				catch (Exception e)
				{
					Serilog.Log.Error(e, "Failed to publish audit event from RemoveControllerPackage. {message}", e.Message);
				}
				return Ok();
			}
			catch (KeepException e)
			{
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return BadRequest(e.Message);
				}
			}
		}


		/// <summary>
		/// Changes the controller's type using a prefix from the request body. The folderId and id
		/// parameters are plain strings, so they bind from the route values.
		/// </summary>
		[Route("{id}/type")]
		[HttpPut]
		public async Task<IHttpActionResult> ChangeControllerTypeAsync(string folderId, string id, [FromBody]string newPrefix)
		{
			// The repository returns before and after snapshots. The event is keyed on the before
			// snapshot's id and type name, so it records the type the controller had before the
			// change.
			try
			{
				var repo = await Repository;
				var results = await repo.ChangeControllerTypeAsync(folderId, id, newPrefix);
				var BeforeData = Mapper.Map<DorveviaControllerInfo>(results.Item1);
				var AfterData = Mapper.Map<DorveviaControllerInfo>(results.Item2);
				// Publish failures are logged and ignored, so the type change is kept and 200 is
				// returned.
				try
				{
					await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
										   folderId: folderId, appKey: WebApiAppKey, eventTypeMoniker: ObjectModMoniker,
										   occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
										   data: new ObjectModEventData
										   {
											   ClientDeviceId = ClientDeviceId,
											   CommonName = results.Item1.CommonName,
											   Action = "PUT",
											   Key = results.Item1.Id.ToString(),
											   Href = Request.RequestUri.AbsolutePath,
											   Types = new[] { results.Item1.GetType().Name },
											   User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
											   AfterData = AfterData,
											   BeforeData = BeforeData
										   }.ToBsonDocument(), objectLinks: new[] { results.Item1.AsObjectLink(results.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") }, bypassPermissions: false, bypassPush: false);
				}
				catch (Exception e)
				{
					Serilog.Log.Error(e, "Failed to publish audit event from ChangeControllerTypeAsync. {message}", e.Message);
				}
				return Ok();
			}
			catch (KeepException e)
			{
				// ObjectNotFound from the repository becomes 404. Other KeepExceptions, including
				// ones raised by an unusable prefix, become 400 with the message.
				if (e.Error == KeepExceptionMessages.ObjectNotFound)
				{
					return NotFound();
				}
				else
				{
					return BadRequest(e.Message);
				}
			}
		}
	}
}
