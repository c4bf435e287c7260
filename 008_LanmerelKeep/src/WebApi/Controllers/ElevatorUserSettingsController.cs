/*
 * Serves a person's per-controller elevator settings, which are stored as an array on the Person
 * record and identified by ControllerId. The read actions load the person with "Read", map the
 * matching entries to ElevatorUserSettingsInfo and give each one an Href built from the folder,
 * person and controller ids. The write actions load the person with "Update", change the settings
 * through a repository method, and then publish an object-modification event linked to the person
 * and the current user. Exceptions caught here become 400 responses. The two GET actions catch
 * only KeepException, so any other exception thrown there propagates out of the action.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Controller for person elevator settings. 
    /// </summary>
    [RoutePrefix("api/f/{folderId}/people/{id}/elevatorusersettings")]
    public class ElevatorUserSettingsController : RepositoryController
    {
        /// <summary>
        /// The dependencies go to RepositoryController, which exposes Repository, Mapper and
        /// MessageService to the actions below.
        /// </summary>
        public ElevatorUserSettingsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        { }

        /// <summary>
        /// Get all elevator settings for the user.  No controller settings return an empty response.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // Repository is awaited once per request and reused for every later call in the
                // action.
                var repository = await Repository;
                // The person id in the route is converted with AsObjectId before the lookup.
                var person = await repository.SingleByIdAsync<Person>(id.AsObjectId(), "Read");
                // A null array and an empty array both produce 200 with no body, not an empty JSON
                // array.
                if (person.ElevatorUserSettings == null || person.ElevatorUserSettings.Length == 0)
                {
                    return Ok();
                }
                // Mapping the array keeps its order and length, so position i in dtList
                // corresponds to position i in person.ElevatorUserSettings.
                var dtList = Mapper.Map<ElevatorUserSettingsInfo[]>(person.ElevatorUserSettings);
                for (int i = 0; i < dtList.Length; i++)
                {
                    // The Href is taken from the source entry's ControllerId; for example, folder
                    // f1, person p1 and controller c9 give
                    // /api/f/f1/people/p1/elevatorusersettings/c9.
                    dtList[i].Href = $"/api/f/{folderId}/people/{id}/elevatorusersettings/{person.ElevatorUserSettings[i].ControllerId}";
                }
                return Ok(dtList);
            }
            catch (KeepException kerr)
            {
                // Only KeepException is handled here; it is logged with its code and returned as a
                // 400.
                Log.Error(kerr, "Unexpected error in ElevatorUserSettingsController.Get.  KeepError:{keepError}", kerr.Error);
                return this.BadRequest(kerr.Message);
            }

        }

        /// <summary>
        /// Get elevator settings for the user and controllerKey.  Controller key is the ControllerId from the database.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <param name="controllerKey"></param>
        /// <returns></returns>
        [Route("{controllerKey}", Name = "getElevatorUserSettings")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id, [FromUri] string controllerKey)
        {
            try
            {
                var repository = await Repository;
                var person = await repository.SingleByIdAsync<Person>(id.AsObjectId(), "Read");
                // The settings array can be null on a person that has never had any added.
                var elevatorSettings = person.ElevatorUserSettings;
                // When the array is null, ?. yields null. SingleOrDefault throws if two entries
                // share the ControllerId, and that exception is not caught in this action.
                var setting = elevatorSettings?.SingleOrDefault(a => a.ControllerId == controllerKey.AsObjectId());
                if (setting == null)
                {
                    // Returns 404 both when the person has no settings and when no entry matches
                    // the requested controller.
                    return NotFound();
                }

                var dt = Mapper.Map<ElevatorUserSettingsInfo>(setting);
                // The Href is filled the same way as in the list action, so the single and list
                // responses agree.
                dt.Href = $"/api/f/{folderId}/people/{id}/elevatorusersettings/{setting.ControllerId}";
                return Ok(dt);
            }
            catch (KeepException kerr)
            {
                Log.Error(kerr, "Unexpected error in ElevatorUserSettings.Get.  KeepError:{keepError}", kerr.Error);
                return BadRequest(kerr.Message);
            }
        }

        /// <summary>
        /// The new setting's controller comes from the request body; the route supplies only the
        /// folder and the person.
        /// </summary>
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string id, [FromBody] ElevatorUserSettingsInfo item)
        {
            try
            {
                var repository = await Repository;
                // The person is read with "Update" so that their CommonName and Id are available
                // for the event.
                var person = await repository.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                var setting = Mapper.Map<ElevatorUserSettings>(item);
                // The setting returned by the repository replaces the mapped input, and its
                // ControllerId is what the Href and Location use.
                setting = await repository.AddElevatorUserSettings(folderId, id, setting);

                var afterData = Mapper.Map<ElevatorUserSettingsInfo>(setting);
                // The controller id from the stored setting completes both the response body's
                // Href and the event's AfterData.
                afterData.Href = $"/api/f/{folderId}/people/{id}/elevatorusersettings/{setting.ControllerId}";

                // The event is keyed by the person's id, lists the setting's runtime type together
                // with "Person", and carries only AfterData, since nothing existed before.
                await Lanmerel.Keep.WebApi.Controllers.EventMessageController.PublishEventAsync(Mapper, repository, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "POST",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { setting.GetType().Name, "Person" },
                        User = new Model.ObjectLinkItem() { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        AfterData = afterData
                    }.ToBsonDocument(), true, false,
                    person.AsObjectLink(nameof(Person)), repository.CurrentUser.AsObjectLink("User"));

                // Returns 201 with a Location built from the named single-setting GET route, using
                // the new ControllerId as controllerKey.
                return CreatedAtRoute("getElevatorUserSettings", new { folderId = folderId, id = id, controllerKey = setting.ControllerId.ToString() }, afterData);
            }
            catch (KeepException kerr)
            {
                // Domain errors are logged with their KeepError code and returned as 400.
                Log.Error(kerr, "KeepException in ElevatorUserSettings.POST  KeepError:{keepError}", kerr.Error);
                return BadRequest(kerr.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including the repository call or publishing the event, also
                // becomes a 400 with its message.
                Log.Error(ex, "Unexpected exception in ElevatorUserSettings.Post");
                return BadRequest(ex.Message);
            }
        }

        [Route("{controllerKey}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromUri] string controllerKey, [FromBody] ElevatorUserSettingsInfo item)
        {
            try
            {
                var repository = await Repository;
                var person = await repository.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                // The previous entry is found by the ControllerKey in the request body. Single
                // throws when the array is null or when zero or several entries match, and the
                // general catch turns that into a 400.
                var before = person.ElevatorUserSettings.Single(x => x.ControllerId == item.ControllerKey.AsObjectId());
                // The before snapshot is mapped before the update runs so that it keeps the prior
                // values.
                var beforeData = Mapper.Map<ElevatorUserSettingsInfo>(before);

                var setting = Mapper.Map<ElevatorUserSettings>(item);
                // The update's return value is not used; the event is built from the request body
                // instead.
                await repository.UpdateElevatorUserSettings(folderId, id, setting);

                // AfterData is the request body exactly as sent, not a re-read of the stored
                // setting.
                ElevatorUserSettingsInfo afterData = item;

                // The event carries both the before and after snapshots, keyed by the person's id.
                await Lanmerel.Keep.WebApi.Controllers.EventMessageController.PublishEventAsync(Mapper, repository, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "PUT",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { setting.GetType().Name, "Person" },
                        User = new Model.ObjectLinkItem() { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = beforeData,
                        AfterData = afterData
                    }.ToBsonDocument(), true, false,
                    person.AsObjectLink(nameof(Person)), repository.CurrentUser.AsObjectLink("User"));

                // A successful update returns 200 with no body.
                return Ok();
            }
            catch (KeepException kerr)
            {
                // Domain errors keep their KeepError code in the log and are returned as 400.
                Log.Error(kerr, "Unexpected error in ElevatorUserSettings.Put.  KeepError:{keepError}", kerr.Error);
                return BadRequest(kerr.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions, including a missing entry reported by Single above, are
                // returned as 400.
                Log.Error(ex, "Really unexpected exception here in the PUT of ElevatorUserSettings");
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the elevator settings of the user for the given controller.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <param name="controllerKey"></param>
        /// <returns></returns>
        [Route("{controllerKey}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromUri] string controllerKey)
        {
            try
            {
                var repository = await Repository;
                var person = await repository.SingleByIdAsync<Person>(id.AsObjectId(), "Update");
                // The before snapshot is taken from the stored array; if there is no entry for
                // controllerKey, Single throws and the request ends with 400 rather than 404.
                var beforeData = Mapper.Map<ElevatorUserSettingsInfo>(person.ElevatorUserSettings.Single(x => x.ControllerId == controllerKey.AsObjectId()));

                var personInfo = Mapper.Map<PersonInfo>(person);

                // The runtime type of the returned value is used to fill the event's Types.
                var result = await repository.DeleteElvatorUserSettings(folderId, id, controllerKey);
                var afterData = Mapper.Map<ElevatorUserSettingsInfo>(result);

                // The DELETE event carries only BeforeData, which describes the setting that was
                // removed.
                await Lanmerel.Keep.WebApi.Controllers.EventMessageController.PublishEventAsync(Mapper, repository, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = "DELETE",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(),
                        Types = new[] { result.GetType().Name, "Person" },
                        User = new Model.ObjectLinkItem() { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = beforeData,
                    }.ToBsonDocument(), true, false,
                    person.AsObjectLink(nameof(Person)), repository.CurrentUser.AsObjectLink("User"));

                // Success returns 200 with no body.
                return Ok();
            }
            catch (Exception ex)
            {
                // This single handler also catches KeepException, so its KeepError code is not
                // logged separately here.
                Log.Error(ex, "Really unexpected exception here in the DELETE of ElevatorUserSetting");
                return BadRequest(ex.Message);
            }
        }
    }
}
