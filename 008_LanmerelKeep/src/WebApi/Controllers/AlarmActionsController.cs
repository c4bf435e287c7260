using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    using AutoMapper;
    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    /// <summary>
    /// AlarmActionsController
    /// </summary>
    [RoutePrefix("api/f/{folderId}/alarmactions")]
    public class AlarmActionsController : BaseCrudController<AlarmAction, AlarmActionInfo>
    {
        /// <summary>
        /// AlarmActionsController Public constructor
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="mapper"></param>
        /// <param name="messageService"></param>
        public AlarmActionsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        /// <summary>
        /// Alarm actions collection endpoint
        /// </summary>
        /// <param name="folderId">Folder for action</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            return await GetItems(folderId);
        }

        /// <summary>
        /// Alarm action instance endpoint
        /// </summary>
        /// <param name="folderId">Folder for action</param>
        /// <param name="id"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}", Name = "getAlarmAction")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }

        /// <summary>
        /// Alarm action POST endpoint
        /// </summary>
        /// <param name="folderId">Folder for action.</param>
        /// <param name="itemInfo">Alarm action object</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody] AlarmActionInfo itemInfo)
        {
            // Only webhook actions carry a URL, so only they are checked. The check runs before
            // PostItem, so nothing is stored when the URL is rejected.
            if (itemInfo is WebHookInfo info)
            {
                var result = await ValidateWebHookURL(info.Url);

                if (result != null)
                {
                    // The body holds the pair from ValidateWebHookURL: Error is a short code such
                    // as "InvalidHost" and Message is readable text.
                    return this.StatusCodeWithContent(HttpStatusCode.BadGateway, new { Error = result.Item1, Message = result.Item2 });
                }
            }
            return await PostItem("getAlarmAction", folderId, itemInfo);

        }

        /// <summary>
        /// Alarm action PUT endpoint
        /// </summary>
        /// <param name="folderId">Folder for alarm action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <param name="itemInfo">Alarm action object.</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri]string id, [FromBody] AlarmActionInfo itemInfo)
        {
            // This is the same check as in POST. It runs before PutItem, so a rejected URL leaves
            // the stored action unchanged.
            if (itemInfo is WebHookInfo info)
            {
                var result = await ValidateWebHookURL(info.Url);

                if (result != null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadGateway, new { Error = result.Item1, Message = result.Item2 });
                }
            }
            return await PutItem(folderId, id, itemInfo);
        }

        /// <summary>
        /// Alarm action DELETE endpoint
        /// </summary>
        /// <param name="folderId">Folder for alarm action.</param>
        /// <param name="id"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }

        /// <summary>
        /// Person endpoint for alarm action
        /// </summary>
        /// <param name="folderId">Folder for alarm action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <returns></returns>
        [Route("{id}/person")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPersonForAction([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                var repo = await Repository;
                var action = await repo.SingleByIdAsync<AlarmAction>(id.AsObjectId());

                // An action that exists but belongs to another folder gets the same 404 as a
                // missing id. An action can only be read through its own folder.
                if (action == null || action.InFolderId != folderId.AsObjectId())
                {
                    return NotFound();
                }

                // At most one "Person" link is expected. SingleOrDefault throws if two or more
                // exist, and that exception is not one of those caught below.
                var linked = action.ObjectLinks.SingleOrDefault(l => l.Relation == "Person");

                // The action exists but has no person linked, which is also reported as 404.
                if (linked == null)
                {
                    return NotFound();
                }

                var person = await repo.SingleByIdAsync<Person>(linked.LinkedObjectId);

                return Ok(Mapper.Map<PersonInfo>(person));
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Person-Alarm Action relationship PUT endpoint
        /// </summary>
        /// <param name="folderId">Folder for action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <param name="relatedHref">Href for person being added to action.</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}/person")]
        [HttpPut]
        public async Task<IHttpActionResult> AddPersonToAction([FromUri]string folderId, [FromUri]string id, [FromBody]string relatedHref)
        {
            try
            {
                var repo = await Repository;
                // The href must be /api/f/{24 hex}/{letters}/{24 hex}, for example
                // "/api/f/aaaaaaaaaaaaaaaaaaaaaaaa/people/bbbbbbbbbbbbbbbbbbbbbbbb". IgnoreCase
                // lets uppercase hex and letters match. The middle segment can be any word and is
                // not compared with the linked type.
                var regex = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/[a-z]+\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);

                // Regex.IsMatch throws ArgumentNullException when relatedHref is null, for example
                // when the body is empty. The last catch turns that into a 400.
                if (!regex.IsMatch(relatedHref))
                {
                    return BadRequest("Unable to parse supplied URL");
                }

                // Only the trailing id group is used. The folder passed on is always the one from
                // the route.
                var personId = regex.Match(relatedHref).Groups["id"].Value;

                // The link is stored on the action under the relation name "Person", the same name
                // GetPersonForAction searches for.
                await repo.AddLinkedObjectAsync<NotificationAction, Person>(folderId, id, "Person", personId, true);

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
            catch (ArgumentNullException)
            {
                return BadRequest("Argument cannot be null or empty");
            }
        }

        /// <summary>
        /// Person-Alarm Action relationship DELETE endpoint
        /// </summary>
        /// <param name="folderId">Folder for action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <param name="personId">Id of person to remove from action.</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}/person/{personId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemovePersonFromAction([FromUri]string folderId, [FromUri] string id, [FromUri]string personId)
        {
            try
            {
                var repo = await Repository;

                // The person id comes straight from the route segment, with no href parsing as in
                // the PUT.
                await repo.RemoveLinkedObjectAsync<NotificationAction, Person>(folderId, id, "Person", personId);

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Message Template endpoint for alarm action
        /// </summary>
        /// <param name="folderId">Folder for alarm action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <returns></returns>
        [Route("{id}/messagetemplate")]
        [HttpGet]
        public async Task<IHttpActionResult> GetTemplateForAction([FromUri]string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                var action = await repo.SingleByIdAsync<AlarmAction>(id.AsObjectId());

                if (action == null || action.InFolderId != folderId.AsObjectId())
                {
                    return NotFound();
                }

                // This uses the same lookup rules as the person link: 404 for a wrong folder, 404
                // for no link, and SingleOrDefault throws on duplicate "MessageTemplate" links.
                var linked = action.ObjectLinks.SingleOrDefault(l => l.Relation == "MessageTemplate");

                if (linked == null)
                {
                    return NotFound();
                }

                var messageTemplate = await repo.SingleByIdAsync<MessageTemplate>(linked.LinkedObjectId);

                return Ok(Mapper.Map<MessageTemplateInfo>(messageTemplate));
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Message Template-Alarm Action relationship PUT endpoint
        /// </summary>
        /// <param name="folderId">Folder for Alarm Action.</param>
        /// <param name="id">Action id.</param>
        /// <param name="relatedHref">Href of template to add to Alarm Action.</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}/messagetemplate")]
        [HttpPut]
        public async Task<IHttpActionResult> AddTemplateToAction([FromUri]string folderId, [FromUri]string id, [FromBody]string relatedHref)
        {
            try
            {
                var repo = await Repository;
                // The href format is the same as for the person link. Only the trailing id is
                // used, as the template id.
                var regex = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/[a-z]+\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);

                if (!regex.IsMatch(relatedHref))
                {
                    return BadRequest("Unable to parse supplied URL");
                }

                var templateId = regex.Match(relatedHref).Groups["id"].Value;

                // The relation name "MessageTemplate" must match the name GetTemplateForAction
                // searches for.
                await repo.AddLinkedObjectAsync<NotificationAction, MessageTemplate>(folderId, id, "MessageTemplate", templateId, true);

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
            catch (ArgumentNullException)
            {
                return BadRequest("Argument cannot be null or empty");
            }
        }

        /// <summary>
        /// Message Template-Alarm Action relationship DELETE endpoint
        /// </summary>
        /// <param name="folderId">Folder for alarm action.</param>
        /// <param name="id">Alarm action id.</param>
        /// <param name="templateId">Id of message template to remove from action.</param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}/messagetemplate/{templateId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveTemplateFromAction([FromUri]string folderId, [FromUri] string id, [FromUri]string templateId)
        {
            try
            {
                var repo = await Repository;

                await repo.RemoveLinkedObjectAsync<NotificationAction, MessageTemplate>(folderId, id, "MessageTemplate", templateId);

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// This returns null when the URL is accepted, otherwise (error code, message). A URL is
        /// accepted only if it is absolute, uses http or https, and its host resolves through DNS.
        /// </summary>
        private async Task<Tuple<string, string>> ValidateWebHookURL(string url)
        {
            Uri uri = null;
            try
            {
                // A relative or malformed string throws UriFormatException, and a null throws
                // ArgumentNullException. Both end in the last catch as "UriError".
                uri = new Uri(url);

                if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    return Tuple.Create("NotValidURL", "URL scheme must be http or https");
                }

                // IdnHost gives the ASCII (punycode) form of internationalized host names, which
                // is what DNS lookups take. The entry itself is discarded; only whether resolution
                // succeeds matters.
                await Dns.GetHostEntryAsync(uri.IdnHost);

                return null;
            }
            catch (SocketException e)
            {
                // An unknown host gets its own code. Any other socket failure is reported as
                // "DnsError" with the system message.
                if (e.ErrorCode == (int)SocketError.HostNotFound)
                {
                    // Only the DNS call raises SocketException, so uri is already set here; the ?.
                    // is a guard only.
                    return Tuple.Create("InvalidHost", $"No such host {uri?.IdnHost} is known");
                }
                return Tuple.Create("DnsError", e.Message);
            }
            catch (Exception e)
            {
                return Tuple.Create("UriError", e.Message);
            }
        }
    }
}
