/*
 * Serves HTTP create, read, update and delete for Bosch Service records stored inside a folder,
 * and lists the Bosch Panels linked to a service. Most actions hand their work to the shared
 * helpers of BaseCrudController. GetPanels, Post and the last-ping update instead get the awaited
 * Repository themselves. Those three turn a KeepException into a 404 or 400 response rather than
 * letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using AutoMapper;
using MongoDB.Driver;
using Serilog;
using System.Linq.Expressions;


namespace Lanmerel.Keep.WebApi.Controllers
{
	/// <summary>
	/// Every route below is nested under a folder, so each action receives folderId from the URI.
	/// </summary>
	[RoutePrefix("api/f/{folderId}/boschservices")]
	public class BoschServiceController : BaseCrudController<DomainModel.BoschService, Model.BoschServiceInfo>
	{
		

		public BoschServiceController( IRepositoryFactory factory,  IMapper mapper, ISendMessage messageService)
			: base(factory, mapper, messageService)
		{
		}


		[Route("")]
		[HttpGet]
		public async Task<IHttpActionResult> Get( [FromUri] string folderId )
		{
			return await GetItems(folderId, true);

		}



		/// <summary>
		/// Gets Bosch Panels connected to the Bosch Service
		/// </summary>
		/// <param name="folderId">Parent folder of the Bosch Service</param>
		/// <param name="serviceId">Object Id of the Bosch Service record</param>
		[Route("{serviceId}/boschpanels")]
		public async Task<IHttpActionResult> GetPanels([FromUri] string folderId, [FromUri] string serviceId)
		{

			try
			{
				var repo = await Repository;
				// Keeps a panel when any of its ObjectLinks has the relation "BoschService" and
				// points at the requested service. serviceId is converted with AsObjectId before
				// comparing.
				Expression<Func<BoschPanel, bool>> filter = x => x.ObjectLinks.
									Any(l => l.Relation == "BoschService" && l.LinkedObjectId == serviceId.AsObjectId());
				
				// The inner await yields the folder query result, and ToListAsync then loads every
				// match into memory before mapping.
				var results = await (await repo.GetInFolderAsync<BoschPanel>(DomainModel.Repository.Collections.KeepObjects, folderId, predicate: filter)).ToListAsync();
				return Ok(Mapper.Map<IEnumerable<Model.BoschPanelInfo>>(results));

			}
			catch (KeepException e)
			{
				// we don't really want to see crashes for these errors, but do want to see what actually happened
				// for debugging.
				Log.Error(e, "Unexpected error in GetPanels KeepError {error} Message {message}", e.Error, e.Message);

				return BadRequest(e.Message);
			}

		}


		[Route("{id}", Name = "getBoschService")]
		[HttpGet]
		public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
		{
			return await GetItem(folderId, id);
		}



		[Route("")]
		[HttpPost]
		public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] Model.BoschServiceInfo item)
		{

			try
			{
				var repo = await Repository;

				var instanceType = await repo.GetInstanceTypeAsync(folderId);
				// Creation is refused with 409 Conflict when the folder's instance type is
				// "VarInstance"; nothing is written in that case.
				if (instanceType == "VarInstance")
				{

					return this.StatusCodeWithContent(System.Net.HttpStatusCode.Conflict,

						new { error = "IncorrectInstanceType", message = "Unable to create Bosch Service in the VAR instance" }
						);
				}

				// The route name must match the Name on the single-item Get. The repository
				// already fetched is passed on and reused.
				return await PostItem("getBoschService", folderId, item, repo);
			}
			catch (KeepException e)
			{
				// ObjectNotFound becomes 404; any other Keep error returns 400 with its error code
				// and message as JSON.
				if (e.Error == KeepExceptionMessages.ObjectNotFound) { return NotFound(); }

				return this.StatusCodeWithContent(System.Net.HttpStatusCode.BadRequest,
					new { error = e.Error.ToString(), message = e.Message }
					);
			}

		}

		[Route("{id}")]
		[HttpPut]
		public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] Model.BoschServiceInfo item)
		{

			return await PutItem(folderId, id, item);
		}


		[Route("{id}")]
		[HttpDelete]
		public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
		{

			return await DeleteItem(folderId, id);
		}

        [Route("{id}/lastping")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschServiceLastPing([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;

                // Only the service's last-ping value is changed here; no request body is read.
                await repo.UpdateBoschServiceLastPing(folderId, id);

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound) { return NotFound(); }

                return BadRequest(e.Message);
            }
        }

	}
}
