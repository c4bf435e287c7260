using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using AutoMapper;
using System.Linq;
using System.Web.Http;
using System.Threading.Tasks;
using System.Net;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// A controller used to get and sync BoschSkeds from the database
    /// </summary>
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschskeds")]
    public class BoschSkedsController : BaseCrudController<BoschSked, BoschSkedInfo>
    {
        /// <summary>
        /// Construct a BoschSked CRUD controller
        /// </summary>
        /// <param name="factory">An IRepositoryFactory injected via Dependency Injection. Used to perform CRUD operations against the database</param>
        /// <param name="mapper"> A Mapper which can automap from DB model to WebAPI model and vice versa.</param>
        /// <param name="messageService"> A service which sends messages to other locations (including the AWS QueueAccessor).</param>
        public BoschSkedsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        /// <summary>
        /// Route to get all of the BoschSkeds
        /// </summary>
        /// <param name="folderId">The id of the Building to get the boschSkeds for</param>
        /// <param name="panelId">The id of the Bosch Panel to get the boschSkeds for</param>
        /// <returns>A collection of all the boschSkeds the requesting user has permission to see.</returns>
        [Route()]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string panelId)
        {
            // Lists only skeds whose links include one with relation "BoschPanel" pointing at
            // panelId. GetItems applies the folder and visibility rules.
            return await GetItems(folderId, predicate: x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()));
        }

        /// <summary>
        /// Route to get a single boschSked from a bosch panel
        /// </summary>
        /// <param name="folderId">The id of the Building to lookup</param>
        /// <param name="panelId">The id of the controller to lookup</param>
        /// /// <param name="id">The id of the boschSked to lookup</param>
        /// <returns>The boschSked with the given id, or an appropriate error.</returns>
        [Route("{id}", Name = "getBoschSked")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string panelId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        /// <summary>
        /// The route used to insert a boschSked into a folder.
        /// </summary>
        /// <param name="folderId">The id of the folder the Bosch Sked is located.</param>
        /// <param name="panelId">The id of the BoschPanel the BoschSked is tied to</param>
        /// <param name="item">The data to insert into the collection</param>
        /// <returns>OK, or an appropriate error indicating what problem occurred posting the booschSked to a folder.</returns>
        [Route()]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschSkedInfo item)
        {
            // The repository is awaited outside the try, so a failure to obtain it is not turned
            // into a 400 here.
            IRepository repo = await this.Repository;

            try
            {
                // The panel is looked up with the "Update" permission, not read access. A caller
                // who can only view the panel gets no result and so a 404, and creation is
                // refused. The lookup is bounded to the given folder, so a panel id from another
                // folder also yields nothing.
                var panels = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                // Zero matches or more than one both give 404.
                if (panels.Count() != 1)
                    return NotFound();

                // Count was already checked to be one, so Single only picks out that object. If it
                // is not a BoschPanel, Single throws InvalidOperationException, which the general
                // catch below turns into a 400 rather than a 404.
                var panel = panels.Single(x => x is BoschPanel);

                // The new sked is linked both to the panel's BoschService relation and to the
                // panel itself under "BoschPanel". The list route finds skeds by that "BoschPanel"
                // link, so without it a created sked would never be listed under its panel.
                return await PostItem("getBoschSked", folderId, item, repo, additionalLinks: new[] {
                    panel.GetRelation("BoschService"),
                    panel.AsObjectLink("BoschPanel")
                });
            }
            catch (KeepException ke)
            {
                // ObjectNotFound from the repository is reported as 404. Every other KeepException
                // becomes a 400 carrying the error name and message.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (System.Exception e)
            {
                // Any other failure, including a non-panel object at the panel id, is returned as
                // a 400 with the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// The route used to update a single existing BoschSked.
        /// </summary>
        /// <param name="folderId">The id of the folder whose items to enumerate.</param>
        /// <param name="panelId">The id of the BoschPanel to which the BoschSked belongs</param>
        /// <param name="id">The id of the specific BoschSked.</param>
        /// <param name="item">The updated BoschSked. Note that bother new links to the boschSked from other 
        ///     items must be defined, and excluded links to the boschSked must be omitted.</param>
        /// <returns>OK, or errors detailing what has gone wrong.</returns>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string panelId, [FromUri]string id, [FromBody]BoschSkedInfo item)
        {
            IRepository repo = await this.Repository;

            try
            {
                var panels = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                if (panels.Count() != 1)
                    return NotFound();

                var panel = panels.Single(x => x is BoschPanel);

                // The same two links are sent on every update, so the panel and service links are
                // rebuilt from the panel as it is now rather than taken from the body.
                return await PutItem(folderId, id, item, repo, additionalLinks: new[] {
                    panel.GetRelation("BoschService"),
                    panel.AsObjectLink("BoschPanel")
                });
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ke.Error.ToString(), message = ke.Message });
            }
            catch (System.Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// The route used to delete a BoschSked from the collection.
        /// </summary>
        /// <param name="folderId">The id of the folder from which to delete the document.</param>
        /// <param name="id">The id of the BoschSked to delete.</param>
        /// <returns>OK, or errors detailing what has gone wrong.</returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }
    }
}
