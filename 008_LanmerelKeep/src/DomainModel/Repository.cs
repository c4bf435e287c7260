using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Driver;
using System.Security.Claims;
using System.Security.Cryptography;
using System.IO;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using FastMember;
using System.Data.SqlClient;
using System.Collections;
using System.Linq.Expressions;
using Flurl;
using Lanmerel.Keep.AwsClient;
using Image = Lanmerel.Keep.DomainModel.Image;
using Formatting = Newtonsoft.Json.Formatting;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;

#region Application Data Repository
namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Domain Context can take a mock repository for testing purposes.
    /// </summary>
	public partial class Repository : IRepository
    {
        // Was going to use an Enum here but had trouble converting to a string for ObjectLinks. Also
        // a const string might provide more flexibility in the future
        private const string ORIGOSYSTEM = "Origo";
        private const string ORIGOADMINACTION = "OrigoAdmin";

        // see http://stackoverflow.com/questions/39255/datetime-constant-in-c-sharp#answer-39258
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 01, 01);

        /// <summary>
        /// These names address collections that hold existing data. Renaming one points the
        /// repository at a different collection.
        /// </summary>
        private const string KeepObjectsCollectionName = "KeepObjects";
        private const string ObjectLocksColllectionName = "ObjectLocks";
        private const string ServerSettingsCollectionName = "ServerSettings";
        private const string ConfigurationsCollectionName = "Configurations";
        private const string OrigoMappingCollectionName = "OrigoIdMappings";
        private const string OrigoCallbackRegistrationMappingCollectionName = "OrigoCallbackRegistrationMappings";
        private const string ImagesCollectionName = "Images";
        private const string EventsCollectionName = "Events";
        private const string EventsQueueCollectionName = "EventsQueue";
        private const string OrigoAccessTokensCollectionName = "OrigoAccessTokens";
        private const string UserKeysCollectionName = "UserKeys";

        private const string SAMLIDP = "SamlIdP";
        private const string SAMLSP = "SamlSP";

        #region Engage Reader

        /// <summary>
        /// Updates an index of Reader's Schedule array and returns the before and after Reader.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of the Reader object</param>
        /// <param name="index">index of Schedule array</param>
        /// <param name="duration">new Schedule duration</param>
        /// <returns></returns>
        public async Task<Tuple<EngageReader, EngageReader>> UpdateEngageScheduleAsync(string folderId, string id, int index, EngageScheduleDuration duration)
        {
            var before = await SingleByIdAsync<EngageReader>(id);
            var filterDefinition = Builders<EngageReader>.Filter.Eq(x => x.Id, before.Id);
            // The indexer becomes a positional $set on one Schedule element, so only that element
            // is written. MongoDB pads the array with nulls when the position lies past its end.
            var updateSet = Builders<EngageReader>.Update.Set(x => x.ScheduleDurations[index], duration);
            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filterDefinition, updateSet);
            // Re-reads the document so "after" reflects what was stored. SingleAsync throws if the
            // reader vanished between the update and this read.
            var currentCursor = KeepObjects.OfType<EngageReader>().Find(filterDefinition);
            var after = await currentCursor.SingleAsync();

            return Tuple.Create(before, after);
        }

        /// <summary>
        /// Updates LastPing of EngageIpGateway and returns success bool value
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of the Ip gateway object</param>
        /// <returns></returns>
        public async Task<bool> UpdateEngageIpGatewayLastPing(string folderId, string id)
        {
            var repo = await SingleByIdAsync<EngageIpGateway>(id, "Update");
            // A BSON round trip gives a separate copy, so the snapshot shares no references with
            // repo.
            var before = ExtensionMethods.DeserializeDocumentWithId<EngageIpGateway>(repo.ToBsonDocument());
            var updateEngageIpGatewayLastPing = Builders<EngageIpGateway>.Update.Set(x => x.LastPing, DateTime.UtcNow);
            var result = await KeepObjects.OfType<EngageIpGateway>().UpdateOneAsync(Builders<EngageIpGateway>.Filter.Eq(x => x.Id, repo.Id), updateEngageIpGatewayLastPing);
            var after = ExtensionMethods.DeserializeDocumentWithId<EngageIpGateway>(repo.ToBsonDocument());
            //publish mqtt
            MqttData data = new MqttData()
            {
                Topic = $"EngageIpGatewayPublish/{id}/{before.CommonName}/{after.Version}/{ExtensionMethods.ToEpochTime(after.LastPing)}",
                QualityOfService = 0,
                Retain = true,
                Message = id,
                EventAggregator = this.EventAggregator
            };

            // ModifiedCount counts only documents whose content changed. False means no gateway
            // matched or nothing changed.
            return result.ModifiedCount > 0;
        }

        /// <summary>
        /// Updates an index of Reader's ReaderHolidays array and returns the before and after Reader.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Reader object</param>
        /// <param name="index">index of the ReaderHolidays array</param>
        /// <param name="holiday">new Holiday object</param>
        /// <returns></returns>
        public async Task<Tuple<EngageReader, EngageReader>> UpdateEngageReaderHolidayAsync(string folderId, string id, int index, EngageReaderHoliday holiday)
        {
            // The index must address one of the 32 holiday slots, 0 to 31. Anything else throws
            // before any read or write.
            if (index < 0 || index > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Value must be between 0 and 31");
            }

            var before = await SingleByIdAsync<EngageReader>(id, "Update");
            var filterDefinition = Builders<EngageReader>.Filter.Eq(x => x.Id, before.Id);
            // A reader with no holidays yet starts from 32 empty slots, the full range the index
            // check allows.
            var holidays = before.ReaderHolidays ?? new EngageReaderHoliday[32];
            // Pads with 32 empty slots and then trims to 32. A stored array of 20 holidays becomes
            // 32 slots (20 plus 12 nulls), and one of 40 is cut to its first 32.
            holidays = holidays.Concat(new EngageReaderHoliday[32]).Take(32).ToArray();
            holidays[index] = holiday;
            var updateSet = Builders<EngageReader>.Update.Set(x => x.ReaderHolidays, holidays);
            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filterDefinition, updateSet);
            // "after" comes from the database, not from the local array.
            var after = await KeepObjects.OfType<EngageReader>().Find(filterDefinition).SingleAsync();

            return Tuple.Create(before, after);
        }

        /// <summary>
        /// Updates an index of Reader's AutoUnlockSchedule array and returns the before and after Reader.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Reader object</param>
        /// <param name="index">index of the AutoUnlockSchedule array</param>
        /// <param name="schedule">new AutoUnlockSchedule schedule object</param>
        /// <returns></returns>
        public async Task<Tuple<EngageReader, EngageReader>> UpdateAutoUnlockScheduleAsync(string folderId, string id, int index, AutoUnlockSchedule schedule)
        {
            // Auto-unlock schedules have 16 slots, 0 to 15. Anything else throws before any read.
            if (index < 0 || index > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Value must be between 0 and 15");
            }

            var before = await SingleByIdAsync<EngageReader>(id);
            var filterDefinition = Builders<EngageReader>.Filter.Eq(x => x.Id, before.Id);
            // A reader with no schedules yet starts from 16 empty slots; a shorter stored array is
            // padded to 16 and a longer one cut to its first 16.
            var schedules = (before.AutoUnlockSchedules ?? new AutoUnlockSchedule[16]).Concat(new AutoUnlockSchedule[16]).Take(16).ToArray();

#if false // other version (AutoUnlockSchedule.RepeatInterval)
            foreach (var sched in schedules)
            {
                if (sched != null)
                {
                    sched.RepeatInterval = sched.RepeatInterval;
                }
            };


            schedule.RepeatInterval = schedule.RepeatInterval;
#endif
            schedules[index] = schedule;
            var updateSet = Builders<EngageReader>.Update.Set(x => x.AutoUnlockSchedules, schedules);
            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filterDefinition, updateSet);
            var after = await KeepObjects.OfType<EngageReader>().Find(filterDefinition).SingleAsync();

            return Tuple.Create(before, after);
        }

        /// <summary>
        /// Deletes element from Reader's AutoUnlockSchedule array and returns the before and after Reader.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Reader object</param>
        /// <param name="index">index of element to delete</param>
        /// <returns></returns>
        public async Task<Tuple<EngageReader, EngageReader>> DeleteAutoUnlockScheduleAsync(string folderId, string id, int index)
        {
            // Same 0 to 15 range as the update; checked before any read.
            if (index < 0 || index > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Value must be between 0 and 15");
            }

            var before = await SingleByIdAsync<EngageReader>(id, "Update");
            // A new array of 16 slots (a missing array gives 16 empty ones), so nulling the slot
            // leaves "before" with its original schedules in the returned pair.
            var schedules = (before.AutoUnlockSchedules ?? new AutoUnlockSchedule[16]).Concat(new AutoUnlockSchedule[16]).Take(16).ToArray();
            // The slot is cleared to null rather than removed, so later schedules keep their
            // indices.
            schedules[index] = null;

            var filterDefinition = Builders<EngageReader>.Filter.Eq(x => x.Id, before.Id);
            var updateSet = Builders<EngageReader>.Update.Set(x => x.AutoUnlockSchedules, schedules);
            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filterDefinition, updateSet);
            var after = await KeepObjects.OfType<EngageReader>().Find(filterDefinition).SingleAsync();

            return Tuple.Create(before, after);
        }

        /// <summary>
        /// Clears an index of Reader's ReaderHolidays array and returns the before and after Reader.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Reader object</param>
        /// <param name="index">index of element to delete</param>
        /// <returns></returns>
        public async Task<Tuple<EngageReader, EngageReader>> DeleteEngageReaderHolidayAsync(string folderId, string id, int index)
        {
            // Same 0 to 31 range as the holiday update; checked before any read.
            if (index < 0 || index > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Value must be between 0 and 31");
            }

            var before = await SingleByIdAsync<EngageReader>(id, "Update");

            // A new array of 32 slots (a missing or shorter one is padded), so "before" still
            // shows the holiday being cleared.
            var holidays = (before.ReaderHolidays ?? new EngageReaderHoliday[32]).Concat(new EngageReaderHoliday[32]).Take(32).ToArray();
            // Cleared rather than removed, so the other holidays keep their indices.
            holidays[index] = null;

            var filterDefinition = Builders<EngageReader>.Filter.Eq(x => x.Id, before.Id);
            var updateSet = Builders<EngageReader>.Update.Set(x => x.ReaderHolidays, holidays);
            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filterDefinition, updateSet);
            var after = await KeepObjects.OfType<EngageReader>().Find(filterDefinition).SingleAsync();

            return Tuple.Create(before, after);
        }

        /// <summary>
        /// Sets Version and returns the device before and after.
        /// </summary>
        public async Task<Tuple<EngageDevice, EngageDevice>> SetVersionAsync(string folderId, string id, string version)
        {
            var device = await SingleByIdAsync<EngageDevice>(id, "Update");
            var versionUpdate = Builders<EngageDevice>.Update.Set(x => x.Version, version);
            await KeepObjects.OfType<EngageDevice>().UpdateOneAsync(Builders<EngageDevice>.Filter.Eq(x => x.Id, device.Id), versionUpdate);

            // The second read returns the stored version after the write and needs the same
            // permission.
            var currentDevice = await SingleByIdAsync<EngageDevice>(id, "Update");

            return Tuple.Create(device, currentDevice);
        }

        /// <summary>
        /// Writes a reader's Status and reports whether the stored document changed.
        /// </summary>
        public async Task<bool> UpdateEngageReaderStatusAsync(string folderId, string id, EngageReaderStatus status)
        {
            var repo = await SingleByIdAsync<EngageReader>(id, "Update");
            var before = ExtensionMethods.DeserializeDocumentWithId<EngageReader>(repo.ToBsonDocument());
            var updateEngageReader = Builders<EngageReader>.Update.Set(x => x.Status, status);
            var result = await KeepObjects.OfType<EngageReader>().UpdateOneAsync(Builders<EngageReader>.Filter.Eq(x => x.Id, repo.Id), updateEngageReader);
            var after = ExtensionMethods.DeserializeDocumentWithId<EngageReader>(repo.ToBsonDocument());
            //publish mqtt
            MqttData data = new MqttData()
            {
                Topic = $"EngageReaderPublish/{id}/{before.CommonName}/{status.LinkStatus}/{status.IsOnline}/{before.LinkId}",
                QualityOfService = 0,
                Retain = false,
                Message = id,
                EventAggregator = this.EventAggregator
            };

            // An identical status leaves the document unchanged and returns false.
            return result.ModifiedCount > 0;
        }

        /// <summary>
        /// Writes a reader's LinkId and reports whether the stored document changed.
        /// </summary>
        public async Task<bool> UpdateEngageReaderLinkIdAsync(string folderId, string id, string linkId)
        {
            var repo = await SingleByIdAsync<EngageReader>(id, "Update");
            var before = ExtensionMethods.DeserializeDocumentWithId<EngageReader>(repo.ToBsonDocument());
            var updateEngageReader = Builders<EngageReader>.Update.Set(x => x.LinkId, linkId);
            var result = await KeepObjects.OfType<EngageReader>().UpdateOneAsync(Builders<EngageReader>.Filter.Eq(x => x.Id, repo.Id), updateEngageReader);
            var after = ExtensionMethods.DeserializeDocumentWithId<EngageReader>(repo.ToBsonDocument());
            //publish mqtt
            MqttData data = new MqttData()
            {
                Topic = $"EngageReaderPublish/{id}/{before.CommonName}/{before.Status.LinkStatus}/{before.Status.IsOnline}/{linkId}",
                QualityOfService = 0,
                Retain = false,
                Message = id,
                EventAggregator = this.EventAggregator
            };

            // Setting the same LinkId again returns false.
            return result.ModifiedCount > 0;
        }

        /// <summary>
        /// Updates EngageIpGateway status and returns success bool
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id Ip gateway object</param>
        /// <param name="status">new EngageIpGatewayStatus object</param>
        /// <returns></returns>
        public async Task<bool> UpdateEngageIpGatewayStatusAsync(string folderId, string id, EngageIpGatewayStatus status)
        {
            var repo = await SingleByIdAsync<EngageIpGateway>(id, "Update");
            var before = ExtensionMethods.DeserializeDocumentWithId<EngageIpGateway>(repo.ToBsonDocument());
            var updateEngageIpGateway = Builders<EngageIpGateway>.Update.Set(x => x.Status, status);
            var result = await KeepObjects.OfType<EngageIpGateway>().UpdateOneAsync(Builders<EngageIpGateway>.Filter.Eq(x => x.Id, repo.Id), updateEngageIpGateway);
            var after = ExtensionMethods.DeserializeDocumentWithId<EngageIpGateway>(repo.ToBsonDocument());
            //publish mqtt
            MqttData data = new MqttData()
            {
                Topic = $"EngageIpGatewayPublish/{id}/{before.CommonName}/{after.Version}",
                QualityOfService = 0,
                Retain = true,
                Message = id,
                EventAggregator = this.EventAggregator
            };

            // An identical status leaves the document unchanged and returns false, even though the
            // gateway exists.
            return result.ModifiedCount > 0;
        }

        #endregion //Engage Reader

        #region Downstreams and Peripherals

        /// <summary>
        /// Sets the Version field of a downstream.
        /// </summary>
        public async Task SetDownstreamVersion(string folderId, string controllerId, string id, string version)
        {
            // A null or empty version is rejected before any database access.
            if (string.IsNullOrEmpty(version))
            {
                throw new KeepException(KeepExceptionMessages.ValueCannotBeNull, "Must supply a Version value");
            }

            // Read with "Update" permission, so a caller without it fails before the version is
            // written. Only the Id of the result is used.
            var updated = await SingleByIdAsync<DorveviaDownstream>(id, "Update");
            var versionUpdate = Builders<DorveviaDownstream>.Update.Set(x => x.Version, version);
            await KeepObjects.OfType<DorveviaDownstream>().UpdateOneAsync(Builders<DorveviaDownstream>.Filter.Eq(x => x.Id, updated.Id), versionUpdate);
        }

        /// <summary>
        /// Sets the downstreams linked controller and the items folderId to that of controller, then adds peripheral to database and returns the 
        /// downstream and the peripheral.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="downstreamId">id of Downstream object</param>
        /// <param name="item">Peripheral object</param>
        /// <returns></returns>
        public async Task<Tuple<Controller, Downstream, DorveviaPeripheral>> AddDorveviaPeripheralToDownstreamAsync(string folderId, string downstreamId, DorveviaPeripheral item)
        {
            // Update permission is required on the downstream, but only Read on its controller.
            var updated = await SingleByIdAsync<DorveviaDownstream>(downstreamId, "Update");
            var controllerId = updated.ControllerId;
            var controller = await SingleByIdAsync<Controller>(controllerId, "Read");

            item.InFolderId = folderId.AsObjectId();
            // The peripheral inherits the downstream's SioNumber.
            item.SioNumber = updated.SioNumber;

            // Any links on the incoming item are replaced by exactly these two.
            item.ObjectLinks = new List<ObjectLink>()
            {
                new ObjectLink() { CommonName = updated.CommonName, LinkedObjectId = updated.Id, Relation = "Downstream" },
                new ObjectLink() { CommonName = controller.CommonName, LinkedObjectId = controller.Id, Relation = "Controller" }
            };
            // From here on, item refers to the object returned by AddAsync.
            item = await AddAsync(item, folderId);
            await KeepObjects.UpdateOneAsync(x => x.Id == controller.Id, Builders<KeepObject>.Update.Push(x => x.ObjectLinks, item.AsObjectLink("Peripheral")));

            return new Tuple<Controller, Downstream, DorveviaPeripheral>(controller, updated, item);
        }

        /// <summary>
        /// Returns all peripherals linked to a downstream.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="folderId">id of parent object</param>
        /// <param name="controllerId"></param>
        /// <param name="downstreamId">id of Downstream</param>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetDorveviaPeripheralsForDownstreamAsync<T>(string folderId, string controllerId, string downstreamId) where T : DorveviaPeripheral
        {
            var updated = await SingleByIdAsync<DorveviaDownstream>(downstreamId, "Read");
            // Matches peripherals linked to the downstream under any relation, not just
            // "Downstream".
            return await SecureQueryFor<T>(x => x.ObjectLinks.Select(y => y.LinkedObjectId).Contains(updated.Id), "Read");
        }

        /// <summary>
        /// Sets the peripheral's linked controller and downstream to that of the reader. The Peripheral's folderId will be set to that of the wrapped peripheral.
        /// Once that is completed, we return the whole document that contains the peripheral.
        /// </summary>
        /// <param name="folderId">this should be the ID of the user's folder.</param>
        /// <param name="id">this should be the ID of the Reader.</param>
        /// <param name="peripheral">this is the Dorvevia peripheral (e.g. IP transceiver)</param>
        /// <returns></returns>
        public async Task<DorveviaPeripheral> AddDorveviaPeripheralToReaderAsync(string folderId, string id, string connection, DorveviaPeripheral peripheral)
        {
            var reader = await SingleByIdAsync<DorveviaPeripheral>(id, "Update");
            // SingleOrDefault throws if the reader has more than one "Downstream" link. With none
            // it yields null and the check below applies.
            var tempDownstreamLink = reader.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream");
            // The type test is false for null, so a missing link ends up here.
            if (!(tempDownstreamLink is ObjectLink))
            {
                throw new KeepException(KeepExceptionMessages.PeripheralMissingDownstreamLink, "Unable to add peripheral to reader, because the reader object doesn't have link to its downstream controller");
            }

            var downstreamId = tempDownstreamLink.LinkedObjectId;
            // The new peripheral is created under the reader's downstream and gets its Downstream
            // and Controller links from it.
            var tupleResult = await AddDorveviaPeripheralToDownstreamAsync(folderId, downstreamId.ToString(), peripheral);

            // Links the reader to the new peripheral under the given connection name. The
            // peripheral must already be stored so that its Id exists.
            var tupleReaderResult = await AddLinkedObjectAsync<DorveviaPeripheral, DorveviaPeripheral>(folderId, id, connection, tupleResult.Item3.Id.ToString(), true);

            // Adds the reverse link from the peripheral back to the reader, using the peripheral's
            // own folder.
            var readerObject = await AddLinkedObjectAsync<DorveviaPeripheral, DorveviaPeripheral>(tupleResult.Item3.InFolderId.ToString(), tupleResult.Item3.Id.ToString(), "Reader", id, true);

            return readerObject.Item1;
        }

        /// <summary>
        /// Follows the reader's link named by connection and returns the linked peripheral.
        /// </summary>
        public async Task<DorveviaPeripheral> GetDorveviaPeripheralForReaderAsync(string folderId, string id, string connection)
        {
            var reader = await SingleByIdAsync<DorveviaPeripheral>(id, "Read");
            // More than one link with this relation makes SingleOrDefault throw. With none,
            // ObjectNotFound is thrown.
            var tempPeripheralLink = reader.ObjectLinks.SingleOrDefault(x => x.Relation == connection);
            if (tempPeripheralLink == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Missing relation for reader");
            }

            var peripheralId = tempPeripheralLink.LinkedObjectId;
            return await SingleByIdAsync<DorveviaPeripheral>(peripheralId, "Read");
        }

        /// <summary>
        /// Unlinks the peripheral from its downstream, controller and reader, then deletes it.
        /// </summary>
#if false // other version (DorveviaPeripheral.Downstream/Controller, HasReaderInterface, DeleteForUserAsync): Repository.Status.cs holds DeleteDorveviaPeripheralAsync
        public async Task<DorveviaPeripheral> DeleteDorveviaPeripheralAsync(string folderId, string id)
        {
            var peripheral = (DorveviaPeripheral)await SingleByIdAsync(id, "Update");

            bool hasDownstream = !(peripheral.Downstream is null);
            // A missing downstream is only logged, and the delete goes on.
            if (hasDownstream)
                await RemoveLinkedObjectAsync<DorveviaPeripheral, Downstream>(folderId, id, "Downstream", peripheral.Downstream.Id.ToString(), false);
            else
                _logger.Warning($"{ nameof(DeleteDorveviaPeripheralAsync)} unable to remove Downstream link for Peripheral Id ({ id }).");

            // Do NOT use "Update" in SingleByIdAsync or you will have an infinite loop where the Controller and Peripheral cannot be deleted
            var controller = await SingleByIdAsync(peripheral.Controller.Id.ToString(), "Read");
            await RemoveLinkedObjectAsync<Downstream, Controller>(folderId, id, "Controller", peripheral.Controller.Id.ToString(), false);
            // Removes the controller's own link to this peripheral.
            await RemoveLinkedObjectAsync<HasOnboardPeripherals, DorveviaPeripheral>(folderId, peripheral.Controller.Id.ToString(), "Peripheral", peripheral.Id.ToString(), false);

            // Only peripherals implementing HasReaderInterface with a Reader set have a reader
            // link to undo.
            bool hasReader = peripheral is HasReaderInterface && !(((HasReaderInterface)peripheral).Reader is null);
            if (hasReader)
            {
                var readerHasObjectLink = ((HasReaderInterface)peripheral).Reader.AsObjectLink("Reader");
                await RemoveLinkedObjectAsync<DorveviaPeripheral, EngageReader>(folderId, peripheral.Id.ToString(), "Reader", ((HasReaderInterface)peripheral).Reader.Id.ToString(), false);
            }

            // The document is deleted only after its links are removed, so no link removal needs
            // the deleted object.
            var deleted = await DeleteForUserAsync(folderId, peripheral.Id.ToString());

            return deleted;
        }
#endif



        #endregion

        #region ControllerTypes (generic implementation)

        /// <summary>
        /// Generic method that uses MongoDB's Builders filter definition with eq.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <returns></returns>
#if false // other version (Controller.ControllerId): Repository.Status.cs holds GetForControllerAsync
        public async Task<IEnumerable<T>> GetForControllerAsync<T>(string folderId, string controllerId) where T : KeepObject
        {
            // The cast only names the ControllerId field for the filter and is translated, not
            // run. new ObjectId throws a FormatException unless controllerId is a 24-digit hex
            // string.
            var filterDefinition = Builders<T>.Filter.Eq(x => ((Controller)x).ControllerId, new MongoDB.Bson.ObjectId(controllerId));
            return await QueryFor<T>(filterDefinition);
        }
#endif

        /// <summary>
        /// Generic method that deserializes the KeepObject using BsonSerializer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
#if false // other version (DeserializeKeepObjectById on KeepObject, SetLastUpdatedOn<KeepObject>): Repository.Status.cs holds GetForControllerByIdAsync
        public async Task<T> GetForControllerByIdAsync<T>(string folderId, string controllerId, string id) where T : KeepObject
        {
            var keepObject = (T)ExtensionMethods.DeserializeKeepObjectById(KeepObjects, id);
            // Reading stamps LastUpdatedOn in the database, and the returned object still holds
            // the earlier value. The KeepObject type argument compiles only because KeepObject
            // implements ILastUpdatedOn.
            await SetLastUpdatedOn<KeepObject>(folderId, keepObject.Id.ToString(), DateTime.UtcNow);
            return keepObject;
        }
#endif

        /// <summary>
        /// Generic method that adds an item to a Controller, including linking to it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="folderId">id of parent object</param>
        /// <param name="controllerId">id of Controller item.</param>
        /// <param name="item">An object of type T.</param>
        /// <returns></returns>
        public async Task<Tuple<Controller, T>> AddToControllerAsync<T>(string folderId, string controllerId, T item) where T : KeepObject
        {
            // Adding to a controller requires Update permission on it.
            var controller = await SingleByIdAsync<Controller>(controllerId, "Update");

            item.InFolderId = folderId.AsObjectId();
            // Replaces any links on item with a single Controller link.
            item.ObjectLinks = new List<ObjectLink>() { controller.AsObjectLink("Controller") };

            var updated = await AddAsync(item, folderId);
            return new Tuple<Controller, T>(controller, updated);
        }

        public async Task<Tuple<T, T>> UpdateAsync<T>(T trigger) where T : KeepObject
        {
            return await ReplaceOneAsync(trigger, true);
        }

        #endregion

        /// <summary>
        /// Send the forced delete message.
        /// Find the object and save it to "before" variable.
        /// Then fetch all object links for it.
        /// Delete the object for the user.
        /// Remove linked objects based on object links.
        /// Test to see if there are any object links containing the User key type.
        /// Use Any because Where causes a 'collection was modified' error.
        /// The exception is handled below.
        /// Delete the from the access control list.
        /// Have the keep object post ObjectDeletedEvent and return the object of type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of KeepObject.</param>
#if false // other version (SingleForUser, DeleteForUserAsync, ObjectDeletedEvent): Repository.Core.cs forwards DeleteAsync to Repository.LinkingAndDeletion.cs DeleteObjectAsync
        public async Task<T> DeleteAsync<T>(string folderId,
                                            string id,
                                            bool obliterate = false) where T : KeepObject
        {
            // there's a special method for deleting peripherals, try to avoid this entirely
            if (typeof(T) == typeof(DorveviaPeripheral) || (typeof(T).BaseType == typeof(DorveviaPeripheral)))
            {
                // Matches DorveviaPeripheral and types deriving directly from it. Deeper subclasses
                // are not matched here.
                throw new Exception("Used wrong deleted method, need to use DeleteDorveviaPeripheralAsync for this type");
            }

            // The "Delete" permission is checked on this read.
            var before = await SingleForUser<T>(id, folderId, "Delete");
            var fromServer = await SingleById(id);
            _logger.Debug($"Performing delete for a keep object of type { typeof(T).Name }; command is from User { folderId }, on Controller { before.ControllerId }");
            
            var ReceiverType = await GetReceiverType(id);

            // Built from "before", so its ids stay available after the document is gone. It is
            // posted only at the end.
            var @event = new ObjectDeletedEvent(this.EventAggregator)
            {
                ReceiverType = ReceiverType,
                InFolderId = before.InFolderId.ToString(),
                TriggeredByTypeFilter = before.ControllerId.ToString(),
                ObjectId = before.Id.ToString()
            };

            //fetch all the objectlinks for the object
            var toBeDeletedObjects = new List<ObjectLink>();
            // Captured before the delete. An empty list becomes null, so the unlink loop is
            // skipped.
            toBeDeletedObjects = before.ObjectLinks == null || before.ObjectLinks.Count() <= 0 ? null : before.ObjectLinks;

            //peform delete 
            var fullyDeleted = await DeleteForUserAsync(folderId, id, obliterate);

            if (toBeDeletedObjects != null && toBeDeletedObjects.Count() > 0)
            {
                int idx = 0;
                foreach (var item in toBeDeletedObjects)
                {
                    idx++;

                    try
                    {
                        // A failed unlink is logged and the loop goes on, so one bad link stops
                        // neither the rest nor the event.
                        var removedLinkedObject = RemoveLinkedObjectForServer(ReceiverType, id, item.Relation, item.LinkedObjectId.ToString());
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, $"Error occurred during delete, was un-linking object from { item.Relation }, id { item.LinkedObjectId }");
                    }

                }
            }
            else
            {
                _logger.Debug($"Skipping link removal for object ID { id } because list of object links is null.");
            }

            _logger.Debug($"Completed delete for a keep object of type { typeof(T).Name }; User is command is from is { folderId }, and Controller is { before.ControllerId }");
            

            // Reached only if the delete above did not throw, so no event is posted for a failed
            // delete.
            @event.Post();

            return fullyDeleted;
        }
#endif

        /// <summary>
        /// Get a Controller by its MAC address.
        /// </summary>
        /// <param name="macAddress">MAC address as a string.</param>
        /// <returns></returns>
        public async Task<Controller> GetControllerByMacAddressAsync(string macAddress)
        {
            // Exact string match, as IsMacAddressAvailableAsync and Controller.BeforeAdd compare.
            return await SingleByPredicateAsync<Controller>(x => x.MacAddress == macAddress, "Read");
        }

        /// <summary>
        /// Get parent object of KeepObject type controller.
        /// </summary>
        /// <param name="folderId">id of the Instance parent object</param>
        /// <param name="id">id of the controller object.</param>
        /// <returns></returns>
        public async Task<Instance> GetInstanceForControllerAsync(string folderId, string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            var instance = await SingleByIdAsync<Instance>(controller.ResourceInstanceId, "Read");
            return instance;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the controller MAC Address is available or not.
        /// </summary>
        /// <param name="macAddress"></param>
        /// <param name="controllerId"></param>
        /// <returns></returns>
        public async Task<bool> IsMacAddressAvailableAsync(string macAddress, string controllerId)
        {
            // As Controller.BeforeAdd and BeforeUpdate decide: any other stored object holding the
            // address (a deleted one or a downstream too) makes it unavailable.
            var filter = Builders<KeepObject>.Filter.And(
                Builders<KeepObject>.Filter.Ne(x => x.Id, controllerId.AsObjectId()),
                Builders<KeepObject>.Filter.Eq("MacAddress", macAddress));
            return !await KeepObjectFindAsync(filter).AnyAsync();
        }

        /// <summary>
        /// Get all the CardFormat objects that are linked to a controller.
        /// </summary>
        /// <param name="id">id of the controller object to retrieve all the CardFormats for.</param>
        /// <returns></returns>
        public async Task<IEnumerable<CardFormat>> GetCardFormatsForController(string folderId, string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            // Only "CardFormat" links count. A controller with none gives an empty array and so no
            // results.
            var cardFormats = controller.ObjectLinks.Where(x => x.Relation == "CardFormat").Select(x => x.LinkedObjectId).ToArray();
            // Links whose target no longer exists produce no result.
            var results = await SecureQueryFor<CardFormat>(x => cardFormats.Contains(x.Id), "Read");
            return results;
        }

        /// <summary>
        /// Note: We are not checking to see if the cardformat is already in use.
        /// This is because a card format can be linked to multiple controllers.
        /// </summary>
        /// <param name="folderId">id of the current parent object</param>
        /// <param name="id">id of the controller object.</param>
        /// <param name="cardFormatId">id of the card format item.</param>
        /// <returns></returns>
        public async Task<Tuple<Controller, CardFormat, Controller>> AddCardFormatToControllerAsync(string folderId, string id, string cardFormatId)
        {
            return await AddLinkedObjectAsync<Controller, CardFormat>(folderId, id, "CardFormat", cardFormatId);
        }

        /// <summary>
        /// Removes a reference from the Controller's ObjectLinks and deletes the document from the Card Format folder's parent
        /// reference. Please read more above about the different types of Object Links. This is a similar case only for Card Formats.
        /// </summary>
        /// <param name="folderId">id of the current parent object</param>
        /// <param name="id">id of the controller object.</param>
        /// <param name="cardFormatId">id of the card format item.</param>
        public async Task<Tuple<Controller, CardFormat>> RemoveCardFormatFromControllerAsync(string folderId, string id, string cardFormatId)
        {
            var linkedReference = await RemoveLinkedObjectAsync<Controller, CardFormat>(folderId, id, "CardFormat", cardFormatId);
            // SingleOrDefault throws if the removal reports more than one card format. With none,
            // the second item is null.
            return new Tuple<Controller, CardFormat>(linkedReference.Item1, linkedReference.Item2.SingleOrDefault());
        }

        /// <summary>
        /// Returns a collection of Downstreams linked to a Controller.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Controller</param>
        /// <returns></returns>
        public async Task<IEnumerable<Downstream>> GetDownstreamForController(string folderId, string id)
        {
            var updated = await SingleByIdAsync<Controller>(id, "Read");
            return await SecureQueryFor<Downstream>(x => x.ObjectLinks.Select(y => y.LinkedObjectId).Contains(updated.Id), "Read");
        }

        /// <summary>
        /// Sets the downstreams linked controller and the items folderId to that of controller, then adds downstream to database and returns the 
        /// controller and the downstream.
        /// </summary>
        /// <param name="folderId">id of parent object</param>
        /// <param name="id">id of Controller object</param>
        /// <param name="item">Downstream object</param>
        /// <returns></returns>
        public async Task<Tuple<Controller, Downstream>> AddDownstreamToControllerAsync(string folderId, string id, Downstream item)
        {
            // Adding a downstream requires Update permission on the controller.
            var controller = await SingleByIdAsync<Controller>(id, "Update");
            item.InFolderId = folderId.AsObjectId();
            // Any links on item are replaced by a single Controller link.
            item.ObjectLinks = new List<ObjectLink>() { new ObjectLink() { CommonName = controller.CommonName, LinkedObjectId = controller.Id, Relation = "Controller" } };
            var updated = await AddAsync<Downstream>(item, folderId);
            return new Tuple<Controller, Downstream>(controller, updated);
        }

        public async Task<Downstream> GetDownstreamForControllerById(string folderId, string controllerId, string downstreamId)
        {
            var controller = (DorveviaController)await SingleByIdAsync<Controller>(controllerId);
#if false // other version (GetDownstreamKeys); the keys were not used
            var downstreamComKeys = controller.GetDownstreamKeys();
#endif
            return (Downstream)ExtensionMethods.DeserializeKeepObjectById(KeepObjects, downstreamId);
        }

        /// <summary>
        /// Port definitions come from the controller object itself.
        /// </summary>
        public async Task<CommunicationPortDefinition[]> GetDownstreamPortsForControllerById(string folderId, string id)
        {
            var controller = await SingleByIdAsync<DorveviaController>(id, "Read");
            return controller.GetCommunicationPortDefinitions();
        }

        /// <summary>
        /// Writes only LastUpdatedOn and leaves the rest of the document as stored.
        /// </summary>
        public async Task SetLastUpdatedOn<T>(string folderId, string id, DateTime lastUpdatedOn) where T : KeepObject, ILastUpdatedOn
        {
            // Throws a FormatException unless id is a 24-digit hex string.
            var lastUpdatedOnFilterDefinition = Builders<T>.Filter.Eq(x => x.Id, new MongoDB.Bson.ObjectId(id));
            var lastUpdatedOnUpdateSet = Builders<T>.Update.Set(x => x.LastUpdatedOn, lastUpdatedOn);
            // An unmatched id updates nothing and raises no error.
            await KeepObjects.OfType<T>().UpdateOneAsync(lastUpdatedOnFilterDefinition, lastUpdatedOnUpdateSet);
        }

        /// <summary>
        /// Sets the Version field of a controller after an "Update" permission read.
        /// </summary>
        public async Task SetControllerVersion(string folderId, string id, string version)
        {
            // A null or empty version is rejected before any database access.
            if (string.IsNullOrEmpty(version))
            {
                throw new KeepException(KeepExceptionMessages.ValueCannotBeNull, "Must supply a Version value");
            }

            var updated = await SingleByIdAsync<Controller>(id, "Update");
            var versionUpdate = Builders<Controller>.Update.Set(x => x.Version, version);
            await KeepObjects.OfType<Controller>().UpdateOneAsync(Builders<Controller>.Filter.Eq(x => x.Id, updated.Id), versionUpdate);
        }

        /// <summary>
        /// Adds or replaces the active port for one driver number and returns the controller before
        /// and after.
        /// </summary>
        public async Task<Tuple<Controller, Controller>> SetActivePort(string folderId, string id, ActivePort activePort)
        {
            // using Update here because setting active port is an action that requires more than baseline read access
            var updated = await SingleByIdAsync<DorveviaController>(id, "Update");
            
            // save a copy of the controller before updating
            var beforeData = BsonSerializer.Deserialize<Controller>(updated.ToBsonDocument());

            // Drops every port with the same DriverNumber and appends the new one at the end.
            // Ports for drivers [1, 2, 3] plus a new port for driver 2 become [1, 3, 2].
            updated.ActivePorts = updated.ActivePorts.Except(updated.ActivePorts.Where(x => x.DriverNumber == activePort.DriverNumber)).Concat(new[] { activePort } ).ToArray();

            // The whole array is written, replacing what is stored.
            var versionUpdate = Builders<DorveviaController>.Update.Set(x => x.ActivePorts, updated.ActivePorts);

            await KeepObjects.OfType<DorveviaController>().UpdateOneAsync(Builders<DorveviaController>.Filter.Eq(x => x.Id, updated.Id), versionUpdate);

            // The "after" value is the in-memory controller, not a fresh read.
            return new Tuple<Controller, Controller>(beforeData, updated);
        }
    }
}
#endregion
