/*
 * Serves a person's embedded address list within a folder. Reads come straight off the loaded
 * Person, and every change goes through the repository's address methods. Each action awaits the
 * shared Repository from the base controller and loads the person by id; writes pass "Update" to
 * that load and capture what they need from the person before changing anything. After a
 * successful POST, PUT or DELETE, an object-modification event keyed by the person's id is
 * published, naming both the address type and Person. Each returned AddressInfo gets an Href built
 * from the folder, person and address ids, matching the "getAddress" route.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System;
using MongoDB.Bson;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// An embedded document within the Person object, modification to these items causes an update that
    /// is sent to Person clients
    /// </summary>
    [RoutePrefix("api/f/{folderId}/people/{id}/addresses")]
    public class AddressController : RepositoryController
    {
        /// <summary>
        /// Dependencies go unchanged to RepositoryController, which exposes them as Repository,
        /// Mapper and MessageService for every action below.
        /// </summary>
        public AddressController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        /// <summary>
        /// GET api/f/{folderId}/people/{id}/addresses
        /// Gets all addresses for a person
        /// </summary>
        /// <param name="folderId">the id of the folder for the person</param>
        /// <param name="id">the id of the person that has the addresses</param>
        /// <returns>all addresses of the person</returns>
        [Route]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());
                // A null or empty list yields 200 with no body, not an empty array.
                if(person.Addresses == null || person.Addresses.Length == 0)
                {
                    return Ok();
                }
                else
                {
                    // The whole array is mapped at once, and the loop below relies on the mapped
                    // array keeping the order and length of person.Addresses, so index i in both
                    // refers to the same address.
                    var keyCardInfos = Mapper.Map<AddressInfo[]>(person.Addresses);
                    for (int i = 0; i < keyCardInfos.Length; i++)
                    {
                        // Example: folder f1, person p1 and address id a1 give
                        // "/api/f/f1/people/p1/addresses/a1".
                        keyCardInfos[i].Href = $"/api/f/{folderId}/people/{id}/addresses/{person.Addresses[i].Id}";
                    }
                    return Ok(keyCardInfos);
                }

            }
            catch (KeepException ex)
            {
                // Only KeepException is caught here; other exceptions leave this action uncaught.
                Log.Error(ex, "Unexpected error in AddressController.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// GET api/f/{folderId}/people/{id}/addresses/{addressKey}
        /// Gets a single address of a person
        /// </summary>
        /// <param name="folderId">the id of the folder for the person</param>
        /// <param name="id">the id of the person that has the addresses</param>
        /// <param name="addressKey">The key of the address to get</param>
        /// <returns>the address, if found</returns>
        [Route("{addressKey}", Name = "getAddress")]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id, [FromUri] string addressKey)
        {
            try
            {
                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());
                // The null-conditional covers a person without an address list, and
                // SingleOrDefault gives null when no id matches, so both cases answer 404; two
                // addresses sharing the id would throw instead.
                var dom = person.Addresses?.SingleOrDefault(a => a.Id == addressKey.AsObjectId());
                if (dom == null)
                {
                    return NotFound();
                }
                else
                {
                    var item = Mapper.Map<AddressInfo>(dom);
                    item.Href = $"/api/f/{folderId}/people/{id}/addresses/{dom.Id}";
                    return Ok(item);
                }

            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in AddressController.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }

        [Route]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string id, [FromBody] AddressInfo item)
        {
            try
            {
                var repo = await Repository;
                // The person is loaded before the add so that its CommonName and id are available
                // for the event afterwards.
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                var address = Mapper.Map<Address>(item);
                // From here on the code uses the address returned by the repository, because it
                // carries the id used in the Href and the route values.
                address = await repo.AddAddress(folderId, id, address);
                var newInfo = Mapper.Map<AddressInfo>(address);
                newInfo.Href = $"/api/f/{folderId}/people/{id}/addresses/{address.Id}";

                // The event is published only after the add succeeds. AfterData is the mapped
                // stored address, and the two trailing links tie the event to the person and to
                // the acting user.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "POST",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { address.GetType().Name, typeof(Person).Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = nameof(User) },
                        AfterData = newInfo
                    }.ToBsonDocument(), true, false, person.AsObjectLink(nameof(Person)), repo.CurrentUser.AsObjectLink(nameof(User)));

                // Returns 201 with a location built from the "getAddress" route of the
                // single-address Get, and the new AddressInfo as the body.
                return CreatedAtRoute("getAddress", new { folderId = folderId, id = id, addressKey = address.Id.ToString() }, newInfo);
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "KeepException in AddressController.POST  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception also becomes a 400 carrying its message.
                Log.Error(ex, "Unexpected exception in AddressController.Post");
                return BadRequest(ex.Message);
            }
        }

        [Route("{addressKey}")]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromUri] string addressKey, [FromBody] AddressInfo item)
        {
            try
            {
                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                // Single throws when no address has this key or when Addresses is null; that
                // exception reaches the general catch and answers 400, not 404.
                var beforeData = Mapper.Map<AddressInfo>(person.Addresses.Single(x => x.Id == addressKey.AsObjectId()));
                var address = Mapper.Map<Address>(item);
                // The before-image is mapped above, ahead of this call, so the event holds the
                // stored address as it was before the change.
                await repo.UpdateAddress(folderId, id, addressKey, address);

                // AfterData is the request body as received, not a fresh read of the stored
                // address.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "PUT",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { address.GetType().Name, typeof(Person).Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = nameof(User) },
                        BeforeData = beforeData,
                        AfterData = item
                    }.ToBsonDocument(), true, false, person.AsObjectLink(nameof(Person)), repo.CurrentUser.AsObjectLink(nameof(User)));
                return Ok();
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in AddressController.Put.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Really unexpected exception here in the PUT of Addresses");
                return BadRequest(ex.Message);
            }
        }

        [Route("{addressKey}")]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromUri] string addressKey)
        {
            try
            {
                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                // As in Put, a key matching no address throws here, and the catch below answers
                // 400.
                var beforeData = Mapper.Map<AddressInfo>(person.Addresses.Single(x => x.Id == addressKey.AsObjectId()));
                var personInfo = Mapper.Map<PersonInfo>(person);
                // The repository returns the removed address, whose runtime type name fills the
                // event's Types.
                var address = await repo.DeleteAddress(folderId, id, addressKey);
                var info = Mapper.Map<AddressInfo>(address);

                // The DELETE event carries only BeforeData.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "DELETE",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { address.GetType().Name, typeof(Person).Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = nameof(User) },
                        BeforeData = beforeData,
                    }.ToBsonDocument(), true, false, person.AsObjectLink(nameof(Person)), repo.CurrentUser.AsObjectLink(nameof(User)));

                return Ok();
            }
            catch (Exception ex)
            {
                // This one catch also takes KeepException, so missing keys and repository errors
                // alike become a 400 with the exception message.
                Log.Error(ex, "Really unexpected exception here in the DELETE of Addresses");
                return BadRequest(ex.Message);
            }
        }
    }
}
