/*
 * Base for the controller models that follow. Subclasses override CompatibleType,
 * GetCommunicationPortDefinitions and GetMaxPeripheral. AfterDelete removes every object linked to
 * this controller and publishes one DELETE event for each. BeforeAdd and BeforeUpdate refuse
 * DestinationDispatchSettings on any type other than Ep4502 or Lp4502, and they check this before
 * the base hook runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class DorveviaController : Controller, IDorveviaCommunicationPortDefinitions
    {
        /// <summary>
        /// Unless overridden, returns the runtime type name, so M5_IC answers "M5_IC".
        /// </summary>
        public virtual string CompatibleType()
        {
            return GetType().Name;
        }
        public bool EnableLargeEncodedCardNumber { get; set; }

        [NoUpdate]
        public ControllerStatus Status { get; set; }

        /// <summary>
        /// Starts as an empty array, so a new controller holds no null here until one is assigned.
        /// </summary>
        public ActivePort[] ActivePorts { get; set; } = new ActivePort[0];

        /// <summary>
        /// Null means no settings. Only Ep4502 and Lp4502, or their subclasses, may hold a non-null
        /// value.
        /// </summary>
        public DestinationDispatchSettings DestinationDispatchSettings { get; set; }

        public virtual CommunicationPortDefinition[] GetCommunicationPortDefinitions()
        {
            return new CommunicationPortDefinition[0];
        }

        public override async Task AfterDelete(Repository repository)
        {
            // Downstream objects are found by link: a KeepObject qualifies if any ObjectLinks
            // entry has Relation "Controller" and LinkedObjectId equal to this Id.
            var downstreams = await Repository.QueryFor<KeepObject>()
                .Where(x => x.ObjectLinks.Any(l => l.Relation == nameof(Controller) && l.LinkedObjectId == Id))
                .ToListAsync();

            foreach (var downstream in downstreams)
            {
                // The audit payload is taken before the delete, through MapTo when the repository
                // supplies one, and is sent as UpdatedObject.
                var aud = repository.MapTo == null ? downstream : repository.MapTo(downstream);
                var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, downstream.Id);
                await Repository.KeepObjects.DeleteOneAsync(filter);
                // Each object is deleted by Id, then its own links are removed, then its event
                // goes out, one object at a time.
                await repository.RemoveAllLinkedObjectAsync(downstream.Id);
                await repository.PublishEventAsync(InFolderId.ToString(), "KeepApi",
                    new Moniker {Namespace = "KeepApiEvents", Nickname = "ObjectMod"}, DateTime.UtcNow, null,
                    new
                    {
                        AssignedPages = string.Empty,
                        CommonName = downstream.CommonName,
                        CrudOperation = "DELETE",
                        ParentInfo = string.Empty,
                        ObjectId = downstream.Id.ToString(),
                        ObjectTypes = new[] {downstream.GetType().Name},
                        SourceInfo = new
                        {
                            CommonName = repository.CurrentUser.CommonName,
                            ObjectId = repository.CurrentUser.Id.ToString(),
                            ObjectType = "User"
                        },
                        UpdatedObject = aud
                    }.ToBsonDocument(), true, false,
                    downstream.AsObjectLink(downstream.GetType().Name), repository.CurrentUser.AsObjectLink("User"));
            }

            await base.AfterDelete(repository);
        }
        
        public override async Task BeforeAdd(Repository repository)
        {
            // The check uses "is", so subclasses of Ep4502 or Lp4502 pass as well. Throwing here
            // stops the add before base.BeforeAdd runs.
            if (DestinationDispatchSettings != null && !(this is Ep4502 || this is Lp4502))
            {
                throw new KeepException(KeepExceptionMessages.CannotSetDestinationDispatchSettings, $"Cannot set DestinationDispatchSettings on this Controller type ({GetType().Name})");
            }

            await base.BeforeAdd(repository);
        }

        public override async Task BeforeUpdate(Repository repository)
        {
            // Same rule on update, so an edit cannot attach settings that an add would refuse.
            if (DestinationDispatchSettings != null && !(this is Ep4502 || this is Lp4502))
            {
                throw new KeepException(KeepExceptionMessages.CannotSetDestinationDispatchSettings, $"Cannot set DestinationDispatchSettings on this Controller type ({GetType().Name})");
            }

            await base.BeforeUpdate(repository);
        }
    }
}
