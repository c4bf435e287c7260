using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using AccessLevel = Lanmerel.Keep.DomainModel.AccessLevel;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Removes an active port from the list stored on the Controller.
        /// </summary>
        /// <param name="folderId">Required by the API, not used by this method.</param>
        /// <param name="id">Id of the active port to remove.</param>
        /// <param name="driverNumber">Driver number of the active port to be removed.</param>
        /// <returns>Tuple<Before, After></returns>
        public async Task<Tuple<Controller, Controller>> RemoveActivePort(string folderId, string id, int driverNumber)
        {
            var controller = await SingleByIdAsync<DorveviaController>(id, Permission.Update);
            var bsonBefore = controller.ToBsonDocument();
            var before = BsonSerializer.Deserialize<Controller>(bsonBefore);
            controller.ActivePorts =
                controller.ActivePorts.Except(controller.ActivePorts.Where(x => x.DriverNumber == driverNumber)).ToArray();

            var activePortsUpdate = Builders<DorveviaController>.Update.Set(x => x.ActivePorts, controller.ActivePorts);

            await KeepObjects.OfType<DorveviaController>().UpdateOneAsync(Builders<DorveviaController>.Filter.Eq(x => x.Id, controller.Id), activePortsUpdate);
            return new Tuple<Controller, Controller>(before, controller);
        }

        #region Controller Methods

        /// <summary>
        /// Gets the peripherals associated with a specific controller
        /// This is for the admin UI, so this is "secure"
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">Id of the controller</param>
        /// <returns>An enumerable containing the peripherals for the controller</returns>
        public async Task<IEnumerable<Peripheral>> GetPeripheralsForControllerAsync(string folderId, string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, Permission.Read);
            var readerIds = controller.ObjectLinks.Where(x => x.Relation == "Peripheral")
                                               .Select(x => x.LinkedObjectId)
                                               .ToArray();

            return await SecureQueryFor<Peripheral>(x => readerIds.Contains(x.Id), Permission.Delete);
        }

        /// <summary>
        /// Get the card format on a specified controller
        /// </summary>
        /// <param name="folderId">Folder id of the authenticated KeepUser</param>
        /// <param name="id">id of the controller to get the card format from</param>
        /// <param name="cardFormatId">Id of the card format to retrieve</param>
        /// <returns>The card format in the controller</returns>
        public async Task<CardFormat> GetCardFormatOnController(string folderId, string id, string cardFormatId)
        {
            var controller = await SingleByIdAsync<Controller>(id, Permission.Read);
            var cardId = controller.ObjectLinks.SingleOrDefault(x => x.Relation == "CardFormat" && x.LinkedObjectId == cardFormatId.AsObjectId());
            if (cardId != null)
            {
                var cardFormat = await SingleByIdAsync<CardFormat>(cardId.LinkedObjectId, Permission.Read);
                return cardFormat;
            }
            throw new KeepException(KeepExceptionMessages.ObjectNotFound,
                "Unable to find controller as associated with the controller",
                null);
        }

        /// <summary>
        /// Updates the ControllerStatus of the specified controller
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">Id of the controller to update</param>
        /// <param name="status">New status</param>
        /// <returns></returns>
        public async Task<bool> UpdateControllerStatusAsync(string folderId, string id, ControllerStatus status)
        {
            var update = Builders<DorveviaController>.Update
                                              .Set(c => c.Status, status)
                                              .CurrentDate(c => c.LastUpdatedOn);

            var controller = await KeepObjects.OfType<DorveviaController>().FindOneAndUpdateAsync(Builders<DorveviaController>.Filter.Eq(c => c.Id, id.AsObjectId()), update);
            return controller != null;
        }
        #endregion

        /// <summary>
        /// Updates the DownstreamStatus of a specified downstream
        /// </summary>
        /// <param name="folderId">Id of the KeepFolder</param>
        /// <param name="id">Id of the controller</param>
        /// <param name="downstreamId">Id of the downstream</param>
        /// <param name="status">Requested DownstreamStatus</param>
        /// <returns>True if the update was performed</returns>
        public async Task<bool> UpdateDownstreamStatusAsync(string folderId, string id, string downstreamId, DownstreamStatus status)
        {
            var update = Builders<DorveviaDownstream>.Update
                                              .Set(c => c.Status, status);

            return await KeepObjects.OfType<DorveviaDownstream>().FindOneAndUpdateAsync(
                                              Builders<DorveviaDownstream>.Filter.Eq(c => c.Id, downstreamId.AsObjectId()) &
                                              Builders<DorveviaDownstream>.Filter.ElemMatch(c => c.ObjectLinks, l => l.Relation == "Controller" && l.LinkedObjectId == id.AsObjectId()),
                                              update) != null;
        }

        /// <summary>
        /// Updates the PeripheralStatus of a RS-485 peripheral
        /// </summary>
        /// <param name="folderId">Id of the KeepFolder</param>
        /// <param name="id">Id of the peripheral</param>
        /// <param name="status">Requested PeripheralStatus</param>
        /// <returns>True if the update was performed</returns>
        public async Task<bool> UpdatePeripheralStatusAsync(string folderId, string id, PeripheralStatus status)
        {
            var update = Builders<DorveviaPeripheral>.Update
                                              .Set(c => c.Status, status);

            return await KeepObjects.OfType<DorveviaPeripheral>().FindOneAndUpdateAsync(Builders<DorveviaPeripheral>.Filter.Eq(c => c.Id, id.AsObjectId()), update) != null;
        }

        #region LocalArea Methods

        /// <summary>
        /// Gets the local areas associated to a specified controller
        /// </summary>
        /// <param name="folderId">id of the folder the authenticated KeepUser is in</param>
        /// <param name="id">id of the controller</param>
        /// <returns>IEnumerable of local areas</returns>
        public async Task<IEnumerable<LocalArea>> GetLocalAreasForControllerAsync(string folderId, string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, Permission.Read);
            var localAreaIds = controller.ObjectLinks.Where(x => x.Relation == "LocalArea")
                                                         .Select(x => x.LinkedObjectId)
                                                         .ToArray();

            return await SecureQueryFor<LocalArea>(x => localAreaIds.Contains(x.Id), Permission.Read);
        }

        /// <summary>
        /// Gets the local area associated to a controller via its id
        /// </summary>
        /// <param name="folderId">id of the folder the authenticated KeepUser is in</param>
        /// <param name="controllerId">id of the controller</param>
        /// <param name="localAreaId">id of the localArea</param>
        /// <returns>LocalArea</returns>
        public async Task<LocalArea> GetLocalAreaForControllerById(string folderId, string controllerId, string localAreaId)
        {
            var controller = await SingleByIdAsync<Controller>(controllerId, Permission.Read);
            var localAreaLink = controller.ObjectLinks.SingleOrDefault(x => x.Relation == "LocalArea" && x.LinkedObjectId == localAreaId.AsObjectId());
            if (localAreaLink != null)
            {
                var localArea = await SingleByIdAsync<LocalArea>(localAreaLink.LinkedObjectId, Permission.Read);
                return localArea;
            }

            throw new KeepException(KeepExceptionMessages.ObjectNotFound,
                $"Unable to find controller {folderId}:{controllerId} associated with the local area",
                null);
        }

        /// <summary>
        /// Adds a local area and its associated controller and links them.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">Controller in which to add the LocalArea</param>
        /// <param name="item">LocalArea to be added</param>
        /// <returns></returns>
        public async Task<Tuple<Controller, LocalArea>> AddLocalAreaToControllerAsync(string folderId, string id, LocalArea item)
        {
            var controller = await SingleByIdAsync<Controller>(id, Permission.Update);

            item.InFolderId = folderId.AsObjectId(); //Local Areas are kept in folders.  Folders can be shared.

            item.ObjectLinks = new List<ObjectLink>
                               {new ObjectLink{CommonName = controller.CommonName, LinkedObjectId = controller.Id, Relation = "Controller"}};

            var localArea = await AddAsync(item, folderId);
            await KeepObjects.UpdateOneAsync(x => x.Id == controller.Id, Builders<KeepObject>.Update.Push(x => x.ObjectLinks, localArea.AsObjectLink("LocalArea")));

            return new Tuple<Controller, LocalArea>(controller, localArea);
        }

        /// <summary>
        /// Adds the reader to the specified local area
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">localAreaId</param>
        /// <param name="readerId"></param>
        /// <param name="direction"></param>
        /// <returns>Tuple<LocalArea, MecuryReader, LocalArea></returns>
        public async Task<Tuple<LocalArea, DorveviaReader, LocalArea>> AddReaderToLocalAreaAsync(string folderId, string id, string readerId, string direction)
        {
            var directionDocument = new {direction = direction}.ToBsonDocument();
            return await AddLinkedObjectAsync<LocalArea, DorveviaReader>(folderId, id, "Reader", readerId, false, directionDocument);
        }

        /// <summary>
        /// Removes the reader from the local area and local area from the reader and returns the LocalArea along with the reader.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">LocalAreaId</param>
        /// <param name="readerId"></param>
        /// <returns></returns>
        public async Task<Tuple<LocalArea, DorveviaReader>> RemoveReaderFromLocalAreaAsync(string folderId, string id, string readerId)
        {
            var result = await RemoveLinkedObjectAsync<LocalArea, DorveviaReader>(folderId, id, "Reader", readerId);
            
            //this should never be null, but just in case
            return new Tuple<LocalArea, DorveviaReader>(result.Item1, result.Item2.SingleOrDefault());
        }
        #endregion

        #region Package Methods

        /// <summary>
        /// Adds a package to the controller and links the new package to its controller
        /// </summary>
        /// <param name="folderId">Id of the KeepFolder</param>
        /// <param name="id">Id of the controller to update</param>
        /// <param name="package"></param>
        /// <returns>Tuple of the controller before and after the update</returns>
#if false // other version (ControllerPackages, twinMutexManager): Repository.Status.cs holds AddControllerPackageAsync on IInstalledPackages
        public async Task<Tuple<Controller, Controller>> AddControllerPackageAsync(string folderId, string id, ControllerPackage package)
        {
            var controller = await SingleByIdAsync<Controller>(id, Permission.Update);

            twinMutexManager.UpdateControllerPackageStatus(controller.Id.ToString(), KeepPackageStatus.StagingUploadFile);

            var update = Builders<Controller>.Update.PushEach(c => c.ControllerPackages, new[] { package })
                                                    .CurrentDate(c => c.LastUpdated);

            var before = BsonSerializer.Deserialize<Controller>(controller.ToBsonDocument());
            var after = await KeepObjects.OfType<Controller>().FindOneAndUpdateAsync<Controller>(Builders<Controller>.Filter.Eq(c => c.Id, controller.Id), update, new FindOneAndUpdateOptions<Controller>(){ReturnDocument = ReturnDocument.After});
            twinMutexManager.UpdateControllerPackageStatus(controller.Id.ToString(), KeepPackageStatus.None);
            return new Tuple<Controller, Controller>(before, after);
        }
#endif

        /// <summary>
        /// Removes a package from a controller 
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">ControllerId to remove from</param>
        /// <param name="packageName">Name of package to Remove</param>
        /// <returns></returns>
#if false // other version (ControllerPackages, twinMutexManager): Repository.Status.cs holds RemoveControllerPackageAsync on IInstalledPackages
        public async Task<Tuple<Controller,Controller>> RemoveControllerPackageAsync(string folderId, string id, string packageName)
        {
            //Most systems can only have a single package
            var controller = await SingleByIdAsync<Controller>(id, Permission.Update);
            //this should always be a single package not prefixed with "dummy" ...but being a bit more conservative.
            //i.e., "dummy" packages lack the actual controller package portion of the installation.
            var targetPackageOnController = controller.ControllerPackages.SingleOrDefault(x => x.Name == packageName

                                                                 && x.Prefix != "dummy");
            if (targetPackageOnController != null)
            {
                twinMutexManager.UpdateControllerPackageStatus(controller.Id.ToString(), KeepPackageStatus.LazyFirm);

                var before = BsonSerializer.Deserialize<Controller>(controller.ToBsonDocument());

                var update = Builders<Controller>.Update.Pull((c) => c.ControllerPackages, targetPackageOnController)
                  .CurrentDate(c => c.LastUpdated);

                var after = await KeepObjects.OfType<Controller> ().FindOneAndUpdateAsync<Controller>(Builders<Controller>.Filter.Eq(c => c.Id, controller.Id), update, new FindOneAndUpdateOptions<Controller> () {ReturnDocument = ReturnDocument.After });
                twinMutexManager.UpdateControllerPackageStatus(controller.Id.ToString(), KeepPackageStatus.None);
                return new Tuple<Controller, Controller>(before, after); ;
            }
      
            throw new KeepException(KeepExceptionMessages.ControllerUpdateFailed,
                                    $"Changing controller type does not appear to have occured.",
                                    null);
        }
#endif

        #endregion

        /// <summary>
        /// Changes a controller type from Lp or Ep
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">id of the Lp controller to change to Ep</param>
        /// <param name="newPrefix">selects whether to change from Ep to Lp(Lp) or Lp to Ep (Ep)</param>
        /// <returns>Tuple consisting a Tuple of Controller old and new sequenced (before,after)</returns>
        public async Task<Tuple<DorveviaController, DorveviaController>> ChangeControllerTypeAsync(string folderId, string id, string newPrefix)
        {
            
            var targetType = String.Empty;
            if (newPrefix == "Ep")
                targetType = "Lp";
            else if (newPrefix == "Lp")
                targetType = "Ep";
            if (String.IsNullOrEmpty(targetType))
                throw new KeepException(KeepExceptionMessages.CannotChangeControllerType, 
                                        $"Cannot change controller type to {newPrefix} prefix", 
                                        null);
        
            //get the current controller
            var controller = await SingleByIdAsync<DorveviaController>(id, Permission.Update);
            var controllerType = controller.GetType().Name; //the runtime type should accurately show the current type
            if (controllerType[0] == newPrefix[0] )
                throw new KeepException(KeepExceptionMessages.CannotChangeControllerToSameType,
                                        $"Controller already is a {newPrefix} type",
                                               null);
            //there should be matching controller type:
            var compatibleControllerType = controller.CompatibleType();
            if (controllerType == compatibleControllerType)
                throw new KeepException(KeepExceptionMessages.CannotChangeControllerNoCompatibleType,
                                        $"Controller of type {controllerType} doesn't have a compatible {newPrefix} type",
                                        null);
            //then update the type
            
            Func<ObjectId, string,string, Task<KeepObject>> updateType = async (targetId,fromType,toType) =>
            {
                var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, targetId);
                var update = Builders<KeepObject>.Update.Set(((FieldDefinition<KeepObject, string>) "_t.$[element]"),toType); //update on the '_t' field '$' index one time
                //make an array filter which will give us the index of the update string ('element') matched in the '_t' 
                //https://docs.mongodb.com/manual/reference/operator/update/positional-filtered/#arrayfilters-with-dots
                var arrayFilter = new List<ArrayFilterDefinition> { (ArrayFilterDefinition<BsonDocument>) new BsonDocument("element",new BsonDocument("$eq" ,fromType)) };
                var options = new UpdateOptions { ArrayFilters = arrayFilter };
                await KeepObjects.OfType<KeepObject>().UpdateOneAsync(filter, update, options);
                return await SingleByIdAsync<KeepObject>(id, Permission.Read);
            };
                                                                                    
        
            //update the controller type...
            KeepObject newObject;
            newObject = await updateType(controller.Id, controller.GetType().Name, controller.CompatibleType());
            var newController = newObject as DorveviaController;
            //we have the target controller, which did change.
            //we also have to change all downstreams, which houses the child readers/peripherals:
            List<DorveviaDownstream> downstreams;
            downstreams = await KeepObjects.OfType<DorveviaDownstream>().Find(
                Builders<DorveviaDownstream>.Filter.And
                (
                    Builders<DorveviaDownstream>.Filter.AnyEq("_t" , nameof (DorveviaDownstream)),
                    //this find downstreams linked bi-directionally
                    Builders<DorveviaDownstream>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(Builders<ObjectLink>.Filter.Eq(y => y.Relation, "Controller"), Builders<ObjectLink>.Filter.Eq(y => y.LinkedObjectId, controller.Id)))
                )).ToListAsync();   
            var downstreamsToUpdate = downstreams.Where(x => x.GetType().Name != x.CompatibleType());
            foreach (var downstream in downstreamsToUpdate)
            {
                //update the downstream to the correct type (i.e., from Lp to Ep and Ep to Lp)
                await updateType(downstream.Id, downstream.GetType().Name, downstream.CompatibleType());
            }

            return Tuple.Create(controller,newController);
         
        }

        /// <summary>
        /// Adds an accesslevel.  Because accesslevel are embedded objects instead of linked objects, we need to do custom inserts here. 
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public async Task<AccessLevel> AddAccessLevelAsync(string folderId, AccessLevel accessLevel)
        {
            //ensure readers and schedules all exist in the database and can be seen by the person doing the query..
            var relatedObjects = accessLevel.AccessLevelEntries.Select(x => x.ReaderId)
                //include the schedule ids
                .Concat(accessLevel.AccessLevelEntries.Select(x => x.ScheduleId))
                //and include elevator access level ids
                .Concat(accessLevel.ElevatorAccessLevelEntries.Select(x => x.ElevatorAccessLevelId))
                //and finally, include the elevator access level's reader ids
                .Concat(accessLevel.ElevatorAccessLevelEntries.Select(x => x.ReaderId))
                .ToArray();

            var objects = await SecureQueryFor<KeepObject>(x => relatedObjects.Contains(x.Id), Permission.Read);
            if (objects.Count() != relatedObjects.Distinct().Count() || !objects.All(x => x is Peripheral || x is Schedule || x is ElevatorAccessLevel))

                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find all readers or schedule.  Check permissions on the reader(s) and schedules for the user");

            accessLevel.AccessLevelEntries.ToList().ForEach(x =>
            {
                x.ReaderCommonName = objects.Single(r => r.Id == x.ReaderId).CommonName;
                x.ScheduleCommonName = objects.Single(r => r.Id == x.ScheduleId).CommonName;
            });

            accessLevel.ElevatorAccessLevelEntries.ToList().ForEach(x =>
            {
                x.ReaderCommonName = objects.Single(r => r.Id == x.ReaderId).CommonName;
                x.ElevatorAccessLevelCommonName = objects.Single(r => r.Id == x.ElevatorAccessLevelId).CommonName;
            });

            accessLevel = await AddAsync(accessLevel, folderId);

            return accessLevel;
        }

        /// <summary>
        /// Updates the accesslevel. 
        /// This method will overwrite the original accesslevel
        /// </summary>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public async Task<AccessLevel> UpdateAccessLevelAsync(AccessLevel accessLevel)
        {
            //ensure readers and schedules all exist in the database and can be seen by the person doing the query..
            var relatedObjects = accessLevel.AccessLevelEntries.Where(x => x.ReaderId != ObjectId.Empty).Select(x => x.ReaderId)
                //include the schedule ids
                .Concat(accessLevel.AccessLevelEntries.Where(x => x.ScheduleId != ObjectId.Empty).Select(x => x.ScheduleId))
                //and include elevator access level ids
                .Concat(accessLevel.ElevatorAccessLevelEntries.Where(x => x.ElevatorAccessLevelId != ObjectId.Empty).Select(x => x.ElevatorAccessLevelId))
                //and finally, include the elevator access level's reader ids
                .Concat(accessLevel.ElevatorAccessLevelEntries.Where(x => x.ReaderId != ObjectId.Empty).Select(x => x.ReaderId))
                .ToArray();

            var objects = await SecureQueryFor<KeepObject>(x => relatedObjects.Contains(x.Id), Permission.Read);
            if (objects.Count() != relatedObjects.Distinct().Count() || !objects.All(x => x is Peripheral || x is Schedule|| x is ElevatorAccessLevel))
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find all readers, schedule, or elevatorAccessLevels.  Check permissions on the reader(s) and schedules for the user");

            //insert our reader/schedule/elevator access level cached values where appropriate
            accessLevel.AccessLevelEntries.Where(x => x.ReaderId != ObjectId.Empty).ToList().ForEach(x =>
            {
                x.ReaderCommonName = objects.Single(r => r.Id == x.ReaderId).CommonName;
            });
            accessLevel.AccessLevelEntries.Where(x => x.ScheduleId != ObjectId.Empty).ToList().ForEach(x =>
            {
                x.ScheduleCommonName = objects.Single(r => r.Id == x.ScheduleId).CommonName;
            });
            accessLevel.ElevatorAccessLevelEntries.Where(x => x.ReaderId != ObjectId.Empty).ToList().ForEach(x =>
            {
                x.ReaderCommonName = objects.Single(r => r.Id == x.ReaderId).CommonName;
            });
            accessLevel.ElevatorAccessLevelEntries.Where(x => x.ElevatorAccessLevelId != ObjectId.Empty).ToList().ForEach(x =>
            {
                x.ElevatorAccessLevelCommonName = objects.Single(r => r.Id == x.ElevatorAccessLevelId).CommonName;
            });

            var result = await KeepObjects.OfType<AccessLevel>()
                                                   .ReplaceOneAsync(Builders<AccessLevel>.Filter.Eq(ep => ep.Id, accessLevel.Id), accessLevel);

            if(result.IsAcknowledged && result.MatchedCount == 1)
                return accessLevel;

            throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to update access level got a result of {result.MatchedCount}");
        }

        /// <summary>
        /// Get the AccessLevels linked to a Person
        /// </summary>
        /// <param name="id">Id of the person</param>
        /// <returns></returns>
        public async Task<IEnumerable<AccessLevel>> GetAccessLevelsForPersonAsync(string folderId, string id)
        {
            var person = await SingleByIdAsync<Person>(id, Permission.Read);
            return await GetLinkedObjectsAsync<AccessLevel>(person.ObjectLinks, "AccessLevel");
        }

        /// <summary>
        /// Links the specified access level to the person.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <param name="accessLevelId"></param>
        /// <returns></returns>
        public async Task<Tuple<Person, AccessLevel, Person>> SetAccessLevelForPersonAsync(string folderId, string id, string accessLevelId)
        {
            return await AddLinkedObjectAsync<Person, AccessLevel>(folderId, id, "AccessLevel", accessLevelId, false);
        }

        /// <summary>
        /// Removes the link between the person and the specified access level.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <param name="accessLevelId"></param>
        /// <returns></returns>
        public async Task<Tuple<Person, AccessLevel>> DeleteAccessLevelFromPersonAsync(string folderId, string id, string accessLevelId)
        {
            var response = await RemoveLinkedObjectAsync<Person, AccessLevel>(folderId, id, "AccessLevel", accessLevelId);
            // response.Item2 holds the levels the person still has: the removed one is read by its id
            return new Tuple<Person, AccessLevel>(response.Item1, await GetByIdAsync<AccessLevel>(folderId, accessLevelId));
        }

        /// <summary>
        /// Gets all people in the folder that belong to the specified event batch
        /// </summary>
        /// <param name="folderId">Id of the folder the user is a member of</param>
        /// <param name="batchId"></param>
        /// <returns></returns>
#if false // other version (Person.Batches, EventBatch): forwarded to Repository.EventBatchPeople.cs RelatedPersons in Repository.Core.cs
        public async Task<IEnumerable<Person>> GetPeopleFromEventBatchAsync(string folderId, string batchId)
        {
            var people = await SecureQueryFor<Person>(Builders<Person>.Filter.And(Builders<Person>.Filter.ElemMatch(p => p.Batches, 
                                                                                                                     Builders<EventBatch>.Filter.Eq(eb => eb.BatchId, 
                                                                                                                                                    batchId)), 
                                                                                  Builders<Person>.Filter.Eq(p => p.InFolderId, folderId.AsObjectId())), 
                                                      Permission.Read);
            return people;
        }
#endif

        /// <summary>
        /// Gets the attendees associated with a specified DorveviaController.
        /// </summary>
        /// <param name="id">Id of the DorveviaController</param>
        /// <returns>Enumerable of all attendees</returns>
#if false // other version (SecurePipelineQuery, ControllerLinks): forwarded to Repository.PeopleWithControllerAccess.cs GetAttendeesWithControllerAccessAsync in Repository.Core.cs
        public async Task<IEnumerable<Attendee>> GetAttendeesForDorveviaControllerAsync(string id)
        {
            var result = await SecurePipelineQuery<DorveviaController, ObjectLinkArray, Person>
                             (c => c.Id == MongoDB.Bson.ObjectId.Parse(id), 
                              ControllerLinks.AttendeesLink, 
                              QueryOptions.Empty, 
                              null,
                              link => link.ObjectLinks, 
                              Permission.None);

            return from x in result let person = x.Person select person as Attendee;
        }
#endif

        /// <summary>
        /// Gets the people associated with a specified DorveviaController
        /// </summary>
        /// <param name="folderId">Id of the KeepFolder</param>
        /// <param name="id">Dorvevia controller to get people from</param>
        /// <returns>IEnumerable of Person associated with the controller</returns>
#if false // other version (SecurePipelineQuery, ControllerLinks): forwarded to Repository.PeopleWithControllerAccess.cs GetPeopleWithControllerAccessAsync in Repository.Core.cs
        public async Task<IEnumerable<Person>> GetPeopleForDorveviaControllerAsync(string folderId, string id)
        {
            var result = await SecurePipelineQuery<DorveviaController, ObjectLinkArray, Person>
                             (c => c.Id == MongoDB.Bson.ObjectId.Parse(id), 
                              ControllerLinks.PeopleLink, 
                              QueryOptions.Empty, 
                              null,
                              link => link.ObjectLinks, 
                              Permission.None);

            return from x in result let person = x.Person select person;
        }
#endif


        #region Schedule Methods
        /// <summary>
        /// Removes a schedule from the database.  The schedule's id is removed from the getaccessschedulelist on the controllers with the schedules.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">id of the schedule</param>
        /// <returns>Deleted schedule</returns>
#if false // other version (GetAccessSchedules, SecurePipelineQuery): Repository.Core.cs deletes the schedule
        public async Task<Schedule> DeleteScheduleAsync(string folderId, string id)
        {
            //This pipeline query will retrieve all controllers that host a schedule. we're just looking for controllers W/the schedule in its GetAccessSchedule enum.
             var resultController = await SecurePipelineQuery<DorveviaController, DorveviaController, DorveviaController>
                                         (c => c.GetAccessSchedules.Contains(id)==true, 
                                          ControllerLinks.ScheduleLink, 
                                          QueryOptions.Empty, 
                                          null,
                                          link => link.GetAccessSchedules, 
                                          Permission.Update);

            //Force the controllers to remove the deleted schedule id from their GetAccessSchedules enum.
            var updateController = Builders<DorveviaController>.Update.Pull((c) => c.GetAccessSchedules, id);
            await KeepObjects.OfType<DorveviaController>().UpdateManyAsync(
                Builders<DorveviaController>.Filter.In(x => x.Id, resultController.Select(x => x.Id)),
                updateController);
            return await DeleteAsync<Schedule>(folderId, id);
        }
#endif

        /// <summary>
        /// Update the specified Schedule
        /// </summary>
        /// <param name="newSchedule">Object containing the new schedule informaton</param>
        /// <returns>Tuple containing the old and new schedule</returns>
        public async Task<Tuple<Schedule, Schedule>> UpdateScheduleAsync(Schedule newSchedule)
        {
            var options = new FindOneAndReplaceOptions<Schedule> { ReturnDocument = ReturnDocument.Before };

            var before = await KeepObjects.OfType<Schedule>().FindOneAndReplaceAsync(
                            Builders<Schedule>.Filter.Eq(s => s.Id, newSchedule.Id),
                            newSchedule,
                            options);

            return Tuple.Create(before, newSchedule);
        }

        #endregion

        #region Holiday Methods

        /// <summary>
        /// Update the specified Holiday
        /// </summary>
        /// <param name="newHoliday">Object containing the new holiday informaton</param>
        /// <returns>Tuple containing the old and new holiday</returns>
        public async Task<Tuple<Holiday, Holiday>> UpdateHolidayAsync(Holiday newHoliday)
        {
            var options = new FindOneAndReplaceOptions<Holiday> { ReturnDocument = ReturnDocument.Before };

            var before = await KeepObjects.OfType<Holiday>().FindOneAndReplaceAsync(
                            Builders<Holiday>.Filter.Eq(s => s.Id, newHoliday.Id),
                            newHoliday,
                            options);
            return Tuple.Create(before, newHoliday);
        }

        #endregion

        /// <summary>
        /// Gets the people associated with a specified AccessLevel
        /// </summary>
        /// <param name="folderId">Id of the KeepFolder</param>
        /// <param name="id">Id of the access level</param>
        /// <returns>IEnumerable of People associated with the AccessLevel</returns>
#if false // other version (TimeRange, Person.AccessLevels): Repository.Core.cs finds the people by their AccessLevel links
        public async Task<IEnumerable<Person>> GetPeopleForAccessLevelAsync(string folderId, string id)
        {
            var accessLevel = await SingleByIdAsync<AccessLevel>(id, Permission.Read);
            var accessLevelentries = accessLevel.AccessLevelEntries.Where(x => !x.TimeRange.IsEmpty).Select(x=>x.TimeRange).ToArray();
            return await SecureQueryFor<Person>(x => x.AccessLevels.Any(ls => ls.TimeRanges.Select(z=>z.TimeRange).Any(accessLevelentries.Contains)), Permission.Read);
        }
#endif

        #region Badge Methods

        /// <summary>
        /// Adds a badge type field to the badge type and links the two
        /// </summary>
        /// <param name="folderId">KeepFolder the badge type is in</param>
        /// <param name="badgeTypeId">id of the badge type to add the field to</param>
        /// <param name="item">The type of field to add to the badge type</param>
        /// <returns>The badge type and the added badge type field.</returns>
        public async Task<Tuple<BadgeType, BadgeTypeField>> AddBadgeTypeFieldToBadgeTypeAsync(string folderId, string badgeTypeId, BadgeTypeField item)
        {
            var badgeType = await SingleByIdAsync<BadgeType>(badgeTypeId, Permission.Update);

            item.InFolderId = folderId.AsObjectId(); //Badge type fields are kept in folders.  Folders can be shared.

            item.ObjectLinks = new List<ObjectLink> { badgeType.AsObjectLink("BadgeType") };

            var badgeTypeField = await AddAsync(item, folderId);

            return new Tuple<BadgeType, BadgeTypeField>(badgeType, badgeTypeField);
        }

        #endregion

        #region Floorplan Methods

        public async Task<Tuple<Floorplan,FloorplanItem>> AddFloorplanItemToFloorplanAsync(string folderId, string floorplanId, FloorplanItem item)
        {
            var floorplan = await SingleByIdAsync<Floorplan>(floorplanId, Permission.Update);
            item.InFolderId = folderId.AsObjectId();
            item.ObjectLinks = new List<ObjectLink> { floorplan.AsObjectLink("Floorplan") };

            var floorplanItem = await AddAsync(item, folderId);

            return new Tuple<Floorplan, FloorplanItem>(floorplan, floorplanItem);
        }
        
        #endregion


        /// <summary>
        /// Delete the BadgeType from the KEEP database.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<BadgeType> DeleteBadgeTypeAsync(string folderId, string id)
        {
            return await DeleteAsync<BadgeType>(folderId, id);
        }

        
        /// <summary>
        /// Sets the number of people in the supplied local area to 0.
        /// </summary>
        /// <param name="id">keep object id of the local area to clear</param>
        /// <returns></returns>
#if false // other version (numOfPeopleInArea, CannotClearRecords): forwarded to Repository.AreaHolidayMonikerUpdates.cs ChangeLocationOfAreaAsync in Repository.Core.cs
        public async Task<Tuple<LocalArea,long>> ClearAllPeopleFromAreaAsync(string id)

        {
            try
            {
                //create a filter for id
                var filter = Builders<LocalArea>.Filter.Eq("_id", ObjectId.Parse(id));

                //create an update def on numOfPeopleInArea
                var update = Builders<LocalArea>.Update.Set("numOfPeopleInArea", 0);

                //run the update and return the updated LocalArea KeepObject
                var result = await KeepObjects.OfType<LocalArea>().UpdateOneAsync(filter, update);

                if (!result.IsAcknowledged || result.MatchedCount == 0)
                    throw new KeepException(KeepExceptionMessages.CannotClearRecords, $"Cannot clear badges from {id}");
                 var updatedLocalArea = await SingleByIdAsync<LocalArea>(id, Permission.Read);

                return new Tuple<LocalArea, long>(updatedLocalArea,0);
            }
            catch (FormatException)
            {
                throw new KeepException(KeepExceptionMessages.CannotClearRecords, $"Cannot clear badges from {id}: Unable to parse folderId");
            }
            catch (TimeoutException)
            {
                throw new KeepException(KeepExceptionMessages.CannotClearRecords, $"Cannot clear badges from {id}: Database Timed out");
            }
            catch (Exception e)
            {
                throw new KeepException(e, $"Cannot clear badges from {id}: Unable to clear controller");
            }

        }
#endif
    }
}
