using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using MongoDB.Driver.Core.Clusters;
using MongoDB.Driver.Core.Misc;
using MongoDB.Driver.Core.Operations;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.DomainModel
{
	/// <summary>
	/// Data-access contract for the service. Nearly every member is asynchronous and scoped by a
	/// folder id passed as a string, while locks, configuration and instance lookups take an
	/// ObjectId instead. Callers must convert between the two forms themselves.
	/// </summary>
	public interface IRepository
	{
		#region Engage Reader
		/// <summary>
		/// The index selects one entry in the reader's schedule list. The same index convention
		/// applies to the auto-unlock and holiday members that follow. The result pairs two readers
		/// of the same type, so callers can compare them.
		/// </summary>
		Task<Tuple<EngageReader, EngageReader>> UpdateEngageScheduleAsync(string folderId, string id, int index, EngageScheduleDuration duration);
		Task<Tuple<EngageReader, EngageReader>> UpdateAutoUnlockScheduleAsync(string folderId, string id, int index, AutoUnlockSchedule schedule);
		Task<Tuple<EngageReader, EngageReader>> UpdateEngageReaderHolidayAsync(string folderId, string id, int index, EngageReaderHoliday holiday);
		/// <summary>
		/// Delete members take only the index and carry no payload. Which entry is removed
		/// therefore depends on the list order at the moment of the call.
		/// </summary>
		Task<Tuple<EngageReader, EngageReader>> DeleteAutoUnlockScheduleAsync(string folderId, string id, int index);
		Task<Tuple<EngageReader, EngageReader>> DeleteEngageReaderHolidayAsync(string folderId, string id, int index);
		/// <summary>
		/// Set the version for an Engage Reader device. This is the version of firmware that the device is running so it can verify whether it should upgrade or downgrade.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		Task<Tuple<EngageDevice, EngageDevice>> SetVersionAsync(string folderId, string id, string version);
		/// <summary>
		/// Status and link updates return a bool rather than the object. Callers learn only whether
		/// the write applied, not the resulting document.
		/// </summary>
		Task<bool> UpdateEngageReaderStatusAsync(string folderId, string id, EngageReaderStatus status);
		Task<bool> UpdateEngageReaderLinkIdAsync(string folderId, string id, string linkId);
		Task<bool> UpdateEngageIpGatewayStatusAsync(string folderId, string id, EngageIpGatewayStatus status);
		/// <summary>
		/// Unlike the neighbouring members, this name carries no Async suffix, but it still returns
		/// a Task and must be awaited.
		/// </summary>
		Task<bool> UpdateEngageIpGatewayLastPing(string folderId, string id);
		#endregion


		/// <summary>
		/// Lookup by MAC address takes no folder id, so the match is not limited to a single
		/// folder.
		/// </summary>
		Task<Controller> GetControllerByMacAddressAsync(string macAddress);
		Task<Instance> GetInstanceForControllerAsync(string folderId, string id);
		/// <summary>
		/// The controller id lets a caller re-check its own MAC address while editing. Pass the id
		/// of the controller being changed, so its current address is not reported as taken.
		/// </summary>
		Task<bool> IsMacAddressAvailableAsync(string macAddress, string controllerId);
		#region Card Formats

		Task<IEnumerable<CardFormat>> GetCardFormatsForController(string folderId, string id);
		/// <summary>
		/// The result holds the controller, the card format and a second controller value, letting
		/// a caller compare the controller around the change.
		/// </summary>
		Task<Tuple<Controller, CardFormat, Controller>> AddCardFormatToControllerAsync(string folderId, string id, string cardFormatId);
		Task<Tuple<Controller, CardFormat>> RemoveCardFormatFromControllerAsync(string folderId, string id, string cardFormatId);

		#endregion
		#region Downstreams

		/// <summary>
		/// Several members here omit the Async suffix, yet all return Tasks.
		/// </summary>
		Task<IEnumerable<Downstream>> GetDownstreamForController(string folderId, string id);
		Task<Tuple<Controller, Downstream>> AddDownstreamToControllerAsync(string folderId, string id, Downstream item);
		Task<Downstream> GetDownstreamForControllerById(string folderId, string controllerId, string downstreamId);
		/// <summary>
		/// Returns an array rather than a sequence, so callers can index the port definitions
		/// directly.
		/// </summary>
		Task<CommunicationPortDefinition[]> GetDownstreamPortsForControllerById(string folderId, string id);

		#endregion
		/// <summary>
		/// The constraint requires T to be both a KeepObject and an ILastUpdatedOn. Only types that
		/// expose a last-updated field can be used here.
		/// </summary>
		Task SetLastUpdatedOn<T>(string folderId, string id, DateTime lastUpdatedOn) where T : KeepObject, ILastUpdatedOn;
		#region Versions

		/// <summary>
		/// Version setters return a bare Task, so a caller gets no signal when the id does not
		/// match.
		/// </summary>
		Task SetControllerVersion(string folderId, string id, string version);
		Task SetDownstreamVersion(string folderId, string controllerId, string id, string version);

		#endregion

		#region Active Port
		/// <summary>
		/// Change the configuration of the port specified by the driver number.
		/// If the active port associated with that driver number doesn't exist.
		/// It is created.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="activePort"></param>
		/// <returns></returns>
		Task<Tuple<Controller, Controller>> SetActivePort(string folderId, string id, ActivePort activePort);
		/// <summary>
		/// This function removes the specified port from the Active Port list.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="driverNumber"></param>
		/// <returns></returns>
		Task<Tuple<Controller, Controller>> RemoveActivePort(string folderId, string id, int driverNumber);

		#endregion

		#region Peripherals

		Task<IEnumerable<Peripheral>> GetPeripheralsForControllerAsync(string folderId, string id);
		Task<bool> UpdateControllerStatusAsync(string folderId, string id, ControllerStatus status);
		/// <summary>
		/// A downstream is addressed by its controller id plus its own id, because it is reached
		/// through the controller.
		/// </summary>
		Task<bool> UpdateDownstreamStatusAsync(string folderId, string id, string downstreamId, DownstreamStatus status);
		Task<bool> UpdatePeripheralStatusAsync(string folderId, string id, PeripheralStatus status);

		#endregion
		#region Local Areas

		Task<IEnumerable<LocalArea>> GetLocalAreasForControllerAsync(string folderId, string controllerId);
		Task<LocalArea> GetLocalAreaForControllerById(string folderId, string controllerId, string localAreaId);
		Task<Tuple<Controller, LocalArea>> AddLocalAreaToControllerAsync(string folderId, string id, LocalArea item);
		/// <summary>
		/// The direction is a free-form string. Its accepted values are defined wherever this
		/// contract is implemented.
		/// </summary>
		Task<Tuple<LocalArea, DorveviaReader, LocalArea>> AddReaderToLocalAreaAsync(string folderId, string id, string readerId, string direction);
		Task<Tuple<LocalArea, DorveviaReader>> RemoveReaderFromLocalAreaAsync(string folderId, string id, string readerId);
		#endregion
		#region Controller Packages

		Task<Tuple<Controller, Controller>> AddControllerPackageAsync(string folderId, string id, ControllerPackage package);
		/// <summary>
		/// A package is removed by name, not by id, so the package name serves as its key within
		/// the controller.
		/// </summary>
		Task<Tuple<Controller, Controller>> RemoveControllerPackageAsync(string folderId, string id, string packageName);

		#endregion

		#region Controller Type switching

		/// <summary>
		/// The new prefix is passed as a string. The result pairs two Dorvevia controllers, letting
		/// a caller compare the controller around the type change.
		/// </summary>
		Task<Tuple<DorveviaController, DorveviaController>> ChangeControllerTypeAsync(string folderId, string id, string newPrefix);

		#endregion

		#region Dorvevia Peripherals

		/// <summary>
		/// Add a Dorvevia peripheral to a downstream on a controller.
		/// This function assigns ConnectionInformation
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="downstreamId"></param>
		/// <param name="peripheral"></param>
		/// <returns></returns>
		Task<Tuple<Controller, Downstream, DorveviaPeripheral>> AddDorveviaPeripheralToDownstreamAsync(string folderId, string downstreamId, DorveviaPeripheral peripheral);
		/// <summary>
		/// The non-generic form returns every Dorvevia peripheral on the controller. The generic
		/// form below narrows the result to one downstream and one subtype.
		/// </summary>
		Task<IEnumerable<DorveviaPeripheral>> GetDorveviaPeripheralsForControllerAsync(string folderId, string controllerId);
		/// <summary>
		/// T must derive from DorveviaPeripheral. Asking for a narrower subtype yields only
		/// peripherals of that subtype.
		/// </summary>
		Task<IEnumerable<T>> GetDorveviaPeripheralsForDownstreamAsync<T>(string folderId, string controllerId, string downstreamId) where T : DorveviaPeripheral;
		/// <summary>
		/// The connection string names the slot on the reader, and the same string is the key for
		/// the matching get below.
		/// </summary>
		Task<DorveviaPeripheral> AddDorveviaPeripheralToReaderAsync(string folderId, string id, string connection, DorveviaPeripheral peripheral);
		Task<DorveviaPeripheral> GetDorveviaPeripheralForReaderAsync(string folderId, string id, string connection);
		/// <summary>
		/// Deletion takes only a folder and an id, and returns the removed peripheral.
		/// </summary>
		Task<DorveviaPeripheral> DeleteDorveviaPeripheralAsync(string folderId, string id);

		#endregion


		#region Triggers
		/// <summary>
		/// Get a collection for KeepObjects for a controller by controllerId
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="controllerId"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<IEnumerable<T>> GetForControllerAsync<T>(string folderId, string controllerId) where T : KeepObject;

		/// <summary>
		/// Scoped by controller id as well as object id, so an id that belongs to another
		/// controller is not reached through this path.
		/// </summary>
		Task<T> GetForControllerByIdAsync<T>(string folderId, string controllerId, string id) where T : KeepObject;

		/// <summary>
		/// Despite the parameter name, any KeepObject type can be attached. The result pairs the
		/// owning controller with the stored object.
		/// </summary>
		Task<Tuple<Controller, T>> AddToControllerAsync<T>(string folderId, string controllerId, T trigger) where T : KeepObject;
		/// <summary>
		/// Update a KeepObject
		/// </summary>
		/// <param name="trigger">The KeepObject to persist</param>
		/// <typeparam name="T">An object that will eventually inherit from KeepObject</typeparam>
		/// <returns>A Task</returns>
		Task<Tuple<T, T>> UpdateAsync<T>(T trigger) where T : KeepObject;
		/// <summary>
		/// Delete a KeepObject
		/// </summary>
		/// <param name="obliterate">If True, delete the object entirely</param>
		/// <typeparam name="T">An object that will eventually inherit from KeepObject</typeparam>
		/// <returns>The deleted object</returns>
		Task<T> DeleteAsync<T>(string folderId, string id, bool obliterate = false) where T : KeepObject;
		#endregion

		#region AccessLevel

		/// <summary>
		/// Takes the folder separately from the access level, so the level's own folder field is
		/// not the only source of placement.
		/// </summary>
		Task<AccessLevel> AddAccessLevelAsync(string folderId, AccessLevel accessLevel);


		/// <summary>
		/// Gracefully updates an access level and all its dependents. The new access level must 
		/// already exist as written to the current shard.
		/// </summary>
		/// <param name="newLevel">The new access level</param>
		/// <returns></returns>
		Task<AccessLevel> UpdateAccessLevelAsync(AccessLevel newLevel);

		/// <summary>
		/// Get a collection of Access Levels for a person
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<IEnumerable<AccessLevel>> GetAccessLevelsForPersonAsync(string folderId, string id);

		/// <summary>
		/// The result holds the person, the access level and a second person value, letting a
		/// caller compare the person around the assignment.
		/// </summary>
		Task<Tuple<Person, AccessLevel, Person>> SetAccessLevelForPersonAsync(string folderId, string id, string accessLevelId);

		Task<Tuple<Person, AccessLevel>> DeleteAccessLevelFromPersonAsync(string folderId, string id, string accessLevelId);

		Task<IEnumerable<Person>> GetPeopleForDorveviaControllerAsync(string folderId, string id);

		/// <summary>
		/// The batch id is passed as a string and is resolved within the given folder.
		/// </summary>
		Task<IEnumerable<Person>> GetPeopleFromEventBatchAsync(string folderId, string batchId);
		#endregion

		#region Schedule

		/// <summary>
		/// Schedule deletion has its own member, separate from the generic DeleteAsync, and returns
		/// the removed schedule.
		/// </summary>
		Task<Schedule> DeleteScheduleAsync(string folderId, string id);
		#endregion

		/// <summary>
		/// Gracefully updates a schedule along with all its dependents. The new schedule must 
		/// already exist as written to the current shard.
		/// </summary>
		/// <param name="newSchedule">The new schedule to use when updating dependents. Note that the 
		/// _id for the new schedule is not used. It gets the _id of the original schedule</param>
		/// <returns>An async task</returns>
		Task<Tuple<Schedule, Schedule>> UpdateScheduleAsync(Schedule newSchedule);

		/// <summary>
		/// Gracefully updates a holiday along with all its dependents. The new holiday must already
		/// exist as written to the current shard.
		/// </summary>
		/// <param name="newHoliday">The new holiday to use when updating dependents. Note the _id
		/// for new holiday is not used. It gets the _id of the original holiday</param>
		/// <returns>An async task</returns>
		Task<Tuple<Holiday, Holiday>> UpdateHolidayAsync(Holiday newHoliday);

		#region Generic Object Methods

		/// <summary>
		/// A generic delete that, unlike DeleteAsync, offers no obliterate option.
		/// </summary>
		Task<T> DeleteObjectAsync<T>(string folderId, string id) where T : KeepObject;
		#endregion

		#region Person
		/// <summary>
		/// The reverse of GetAccessLevelsForPersonAsync: here the id identifies an access level and
		/// the result is people.
		/// </summary>
		Task<IEnumerable<Person>> GetPeopleForAccessLevelAsync(string folderId, string id);

		#endregion

		#region BadgeType
		/// <summary>
		/// Push a BadgeTypeField onto the Badge Type supplied
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="badgeTypeId"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		Task<Tuple<BadgeType, BadgeTypeField>> AddBadgeTypeFieldToBadgeTypeAsync(string folderId, string badgeTypeId, BadgeTypeField item);
		/// <summary>
		/// Sits under the BadgeType region but works on floorplans, following the same
		/// push-onto-parent pattern as badge fields.
		/// </summary>
		Task<Tuple<Floorplan, FloorplanItem>> AddFloorplanItemToFloorplanAsync(string folderId, string floorplanId, FloorplanItem item);
		/// <summary>
		/// Badge types have a dedicated delete method, separate from the generic deletes.
		/// </summary>
		Task<BadgeType> DeleteBadgeTypeAsync(string folderId, string id);


		#endregion BadgeType

		#region LocalArea
		/// <summary>
		/// Takes only an area id with no folder. The long in the result is a count returned
		/// alongside the area.
		/// </summary>
		Task<Tuple<LocalArea, long>> ClearAllPeopleFromAreaAsync(string id);

		#endregion LocalArea

		#region DorveviaController
		/// <summary>
		/// Takes only the controller id with no folder, as GetAllPeopleInAreaAsync below does too.
		/// </summary>
		Task<IEnumerable<Attendee>> GetAttendeesForDorveviaControllerAsync(string id);
		/// <summary>
		/// Returns persons assigned to LocalAreas controlled by the Controller with ID 'id'
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<IEnumerable<Person>> GetAllPeopleInAreaAsync(string id);
		#endregion DorveviaController

		#region Holiday

		/// <summary>
		/// Get the current holiday types configuration which has the holidaytypes being used for various features of the instance
		/// </summary>
		/// <returns></returns>
		Task<HolidayTypesConfiguration> GetHolidayTypesConfigurationAsync(ObjectId instanceId);

		/// <summary>
		/// Set the holiday types configuration for various instance features
		/// </summary>
		/// <param name="holidayTypesConfiguration"></param>
		/// <returns></returns>
		Task<Configuration> SetHolidayTypesConfigurationAsync(ObjectId instanceId, HolidayTypesConfiguration holidayTypesConfiguration);

		/// <summary>
		/// We store all holiday dates in our master folder, so they can be synchronized to all instances. 
		/// Every client instance has a copy of the master folder.
		/// </summary>
		/// <param name="masterHolidayDayId">The ID of the holidayday that exists in the master folder.</param>
		/// <returns></returns>
		Task<HolidayDay> AddMasterHolidayDayAsync(string folderId, string masterHolidayDayId);

		/// <summary>
		/// Get all of the holiday days that exist in the master folder.
		/// This takes a folderId, so that we can use it for testing purposes. 
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		Task<IEnumerable<HolidayDay>> GetMasterHolidayDaysAsync(string folderId);

		#endregion



		#region SmtpSettings
		/// <summary>
		/// Passing true for bypassPermissions skips the permission check on this read. Only trusted
		/// internal callers should set it.
		/// </summary>
		Task<SmtpSettings> GetSmtpSettings(bool bypassPermissions);
		/// <summary>
		/// No folder or instance is passed, so these settings are not scoped to a folder.
		/// </summary>
		Task<SmtpSettings> SetSmtpSettings(SmtpSettings settings);
		#endregion SmtpSettings

		#region Locks

		/// <summary>
		/// The retry count defaults to zero, which means a single attempt. The delay is nullable,
		/// so leaving it out uses whatever interval the implementation applies. The time to live
		/// bounds how long the lock is held.
		/// </summary>
		Task<ObjectLock> AquireLockForObjectAsync(ObjectId folderId, ObjectId objectId, TimeSpan timeToLive, int retryCount = 0, TimeSpan? delay = null);
		/// <summary>
		/// Locks a whole type name within a folder rather than one object, so any two callers using
		/// the same folder and name contend for the same lock.
		/// </summary>
		Task<ObjectLock> AquireLockForTypeAsync(ObjectId folderId, string typeName, TimeSpan timeToLive, int retryCount = 0, TimeSpan? delay = null);
		/// <summary>
		/// Takes the ObjectLock returned by the acquire calls. The bool reports whether a release
		/// took place.
		/// </summary>
		Task<bool> ReleaseLockAsync(ObjectLock objectLock);
		#endregion Locks

		/// <summary>
		/// Takes no arguments and returns the regions known to the shard.
		/// </summary>
		Task<IEnumerable<Region>> GetShardRegions();

		/// <summary>
		/// Returns an object in a collection in a folder by its moniker
		/// </summary>
		/// <param name="namespace"></param>
		/// <param name="nickname"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<T> GetByMonikerAsync<T>(string @namespace, string nickname) where T : KeepObject;

		/// <summary>
		/// Returns a bare Task. Removing a moniker needs the namespace and nickname, as
		/// RemoveMonikerAsync below shows.
		/// </summary>
		Task SetMonikerAsync(string folderId, string id, Moniker moniker);

		/// <summary>
		/// The result pairs the owning object with the note. RemoveNoteAsync identifies a note by
		/// its key string.
		/// </summary>
		Task<Tuple<KeepObject, Note>> SetNoteAsync(string folderId, string id, Note note);

		Task<Tuple<KeepObject, Note>> RemoveNoteAsync(string folderId, string id, string key);

		/// <summary>
		/// Metadata is stored per application name, and the same name is needed to read or remove
		/// it.
		/// </summary>
		Task<Tuple<KeepObject, KeepObject>> SetMetadataAsync(string folderId, string id, string application, BsonDocument metadata);

		/// <summary>
		/// Returns the raw BsonDocument with no typed mapping applied.
		/// </summary>
		Task<BsonDocument> GetMetadataAsync(string folderId, string id, string application);

		Task<Tuple<KeepObject, KeepObject>> RemoveMetadataAsync(string folderId, string id, string application);

		/// <summary>
		/// A moniker is identified by its namespace and nickname together, the same pair used by
		/// GetByMonikerAsync.
		/// </summary>
		Task RemoveMonikerAsync(string folderId, string id, string @namespace, string nickname);

		/// <summary>
		/// The result holds the object twice, letting a caller compare it around the rename.
		/// </summary>
		Task<Tuple<KeepObject, KeepObject>> UpdateCommonName(string folderId, string id, string commonName);
		
		/// <summary>
		/// Takes both a pointer and the image bytes. The result pairs the stored pointer with the
		/// owning object.
		/// </summary>
		Task<Tuple<ImagePointer, KeepObject>> AddImageToObjectAsync(string folderId, string id, ImagePointer imagePointer, byte[] image);
		
		/// <summary>
		/// The returned string identifies the saved image.
		/// </summary>
		Task<string> SaveImageAsync(string folderId, string id, byte[] bytes);
		
		Task DeleteImageAsync(string folderId, string id);
		
		Task<IEnumerable<ImagePointer>> GetImagePointersForObjectAsync(string folderId, string id);
		
		/// <summary>
		/// Returns raw bytes with no content type, so callers must know the format on their own.
		/// </summary>
		Task<byte[]> GetImageAsync(string folderId, string id);

		/// <summary>
		/// Gets a collection of objects by their Id
		/// </summary>
		/// <param name="keys"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<IEnumerable<T>> GetSetByIdsAsync<T>(string[] keys) where T : KeepObject;

		/// <summary>
		/// Every nickname is looked up within the one namespace passed in.
		/// </summary>
		Task<IEnumerable<T>> GetSetByMonikersAsync<T>(string @namespace, string[] nickNames) where T : KeepObject;
		/// <summary>
		/// The region is a plain int, and the returned string is the id under which the bytes were
		/// stored.
		/// </summary>
		Task<string> SaveRawBytesAsync(string id, int region, byte[] bytes);
		Task<byte[]> GetRawBytesAsync(string id);
		Task DeleteRawBytesAsync(string id);

		/// <summary>
		/// Get a list 
		/// </summary>
		/// <param name="instanceScopeId"></param>
		/// <returns></returns>
		Task<IEnumerable<Tuple<string, int>>> GetDistinctTagsAsync(string instanceScopeId);
		/// <summary>
		/// The bool in the result is a third value returned with the two objects, which lets a
		/// caller learn whether the tag changed anything.
		/// </summary>
		Task<Tuple<KeepObject, KeepObject, bool>> AddTagAsync(string folderId, string id, string tag);
		Task<Tuple<KeepObject, KeepObject, bool>> RemoveTagAsync(string folderId, string id, string tag);
		/// <summary>
		/// Replaces one tag with another in a single call rather than a separate remove and add.
		/// </summary>
		Task<Tuple<KeepObject, KeepObject, bool>> ReplaceTagAsync(string folderId, string id, string tag, string newTag);
		/// <summary>
		/// Materialises any IFindFluent built elsewhere, for example from GetInFolderAsync, into a
		/// list.
		/// </summary>
		Task<IEnumerable<T>> FindToListAsync<T>(IFindFluent<T, T> findFluent);
		/// <summary>
		/// Materialises a query to a single result or the default value. For reference types that
		/// default is null, so callers must check for it.
		/// </summary>
		Task<T> FindToSingleOrDefaultAsync<T>(IFindFluent<T, T> findFluent);
		#region Mobile Platform Application
		Task<IEnumerable<MobilePlatformApp>> GetMobilePlatformAppsForMobileApp(string folderId, string mobileAppId);
		#endregion

		#region Mobile Platform App Endpoint
		Task<Tuple<MobileApp, MobilePlatformApp>> AddMobilePlatformAppAsync(string folderId, string id, MobilePlatformApp app);

		/// <summary>
		/// The folder parameter is named inFolderId, and the platform app and person are passed as
		/// objects rather than ids.
		/// </summary>
		Task<Tuple<MobilePlatformApp, MobilePlatformAppEndpoint>> AddMobilePlatformAppEndpointAsync(string inFolderId, MobilePlatformApp platformApp, Person person, MobilePlatformAppEndpoint endpoint);

		/// <summary>
		/// Takes a Person object, not an id, so the caller must load the person first.
		/// </summary>
		Task<IEnumerable<MobilePlatformAppEndpoint>> GetMobilePlatformEndpointsForPerson(Person person);
		/// <summary>
		/// Publish an event in the event system.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="appKey"></param>
		/// <param name="moniker"></param>
		/// <param name="occuredOn"></param>
		/// <param name="eventData"></param>
		/// <param name="objectLinks"></param>
		/// <returns></returns>
		Task<EventMessage> PublishEventAsync(string folderId, string appKey, Moniker moniker, DateTime occuredOn, string clientDeviceId, BsonDocument eventData, bool bypassPermissions, bool bypassPush, params ObjectLink[] objectLinks);
		#endregion

		#region EventType
		/// <summary>
		/// Adds an event type under the given app within the folder.
		/// </summary>
		Task<EventType> AddEventTypeToAppAsync(string folderId, string appId, EventType item);
		#endregion

		#region Event Message
		/// <summary>
		/// Every filter is optional and null or false leaves it off. A priority threshold of zero
		/// and a since key of null add no restriction. The result is an unexecuted IFindFluent, so
		/// the caller decides paging and materialisation.
		/// </summary>
		Task<IFindFluent<EventMessage, EventMessage>> GetEventMessagesAsync(string folderId, bool includeSubFolders = false, bool includeSharedInstances = false, bool spanScope = false, bool requiresAck = false, DateTime? startingOn = null, DateTime? endingOn = null, TimeSpan? timeWindowStarting = null, TimeSpan? timeWindowEnding = null, int priorityThreshold = 0, string[] forAnyKeys = null, string[] forAllKeys = null, string sinceKey = null, string query = null, string[] forPeopleInAccessLevels = null);
		/// <summary>
		/// Fetches a single message by id within the folder.
		/// </summary>
		Task<EventMessage> GetEventMessageAsync(string folderId, string id);
		#endregion

		#region Alarm Acknowledgements
		/// <summary>
		/// Addressed by event id alone with no folder. The returned ObjectId identifies the new
		/// acknowledgement.
		/// </summary>
		Task<ObjectId> AddAlarmAcknowledgementAsync(string eventId, AlarmAcknowlegement acknowlegement);
		Task<IEnumerable<App>> GetAppsForFolderAsync(string folderId);
		Task<IEnumerable<EventType>> GetEventTypesForAppByFolderAsync(string folderId, string appId);
		Task<IEnumerable<AlarmDefinition>> GetAlarmDefinitionsForEventMessage(EventMessage eventMessage);
		Task<IEnumerable<AlarmAction>> GetAlarmActionsForAlarmDefinitionAsync(AlarmDefinition alarmDefinition);
		/// <summary>
		/// Resolves typed objects from the given links.
		/// </summary>
		Task<IEnumerable<T>> GetRelatedObjectFromList<T>(ObjectLink[] objectLinks) where T : KeepObject;
		/// <summary>
		/// Both ids are ObjectIds here, unlike most members, which take strings.
		/// </summary>
		Task SetHasImageFlagForAcknowledgementAsync(ObjectId eventId, ObjectId ackId, bool value);

		/// <summary>
		/// Gets a collection of event messages which holds only items required for the live events ui
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="since"></param>
		/// <param name="keys"></param>
		/// <returns></returns>
		Task<IEnumerable<EventMessageSummary>> GetMostRecentEventMessageForLinkedObjects(string folderId, DateTime since, string[] keys);

		/// <summary>
		/// Gets any endpoints that follow the event and are on the correct event T
		/// </summary>
		/// <param name="eventMessage"></param>
		/// <returns></returns>
		Task<IEnumerable<MobilePlatformAppEndpoint>> GetMobilePlatformAppEndpointsSubscribedForEventAsync(EventMessage eventMessage);

		#endregion

		#region Search
		/// <summary>
		/// Paging uses page and pageSize, and a null forTags leaves out tag filtering. spanScope
		/// and includeChildFolders widen the search beyond the one folder.
		/// </summary>
		Task<IEnumerable<KeepObject>> SearchAsync(string folderId, string query, string typeName, int page, int pageSize, bool includeChildFolders, bool spanScope, string[] forTags);
		#endregion
		
		#region Aggregation
		/// <summary>
		/// Runs a given aggregation pipeline on a given collection in a given folder. Please note that you can name collections that do not exist in a given folder but this will
		/// result in an exception.
		/// </summary>
		/// <param name="folderId">The folder to execute against.</param>
		/// <param name="collectionName">The collection to execute against.</param>
		/// <param name="operations">An array of BsonDocuments that contains the operations in the pipeline.</param>
		/// <param name="queryTimeout">Optional value to specify a query timeout. Default is 10 seconds.</param>
		/// <returns></returns>
		Task<IEnumerable<BsonDocument>> AggregateAsync(string folderId, string collectionName, BsonDocument[] operations, int queryTimeout);
		#endregion

		#region Misc
		/// <summary>
		/// Get a random positive from a predefined folder. The folder must have an attribute label of 'low' which has a numerical value that will act as the low side of the
		/// random range as well as a 'high' attribute that is also a numerical value which will act as the high side of the random range. This function will return a number
		/// between "low" and "high" inclusive.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="lowValue"></param>
		/// <param name="highValue"></param>
		/// <returns></returns>
		Task<long> GetRandomPinAsync(string folderId, long lowValue, long highValue);
		#endregion Misc

		#region Folder counters
		/// <summary>
		/// Gets the count of a specific type of object in a folder. Folder must be an Instance folder.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="typeName"></param>
		/// <param name="includeChildFolders"></param>
		/// <returns></returns>
		Task<long> GetObjectCountByFolderAsync(string folderId, string typeName, bool includeChildFolders);
		
		/// <summary>
		/// Gets the count of a specific object in the instance folder using the instance scope id
		/// which is faster than/
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
		Task<long> GetObjectCountByInstanceScopeAsync(string folderId, string typeName);
		#endregion
		#region Instance methods

		/// <summary>
		/// Set the current instance for the current request.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Task SetCurrentInstanceByIdAsync(string id);

		/// <summary>
		/// Resolves the instance that owns any KeepObject passed in.
		/// </summary>
		Task<Instance> GetInstanceOf(KeepObject target);
		Task<InstanceSettings> GetInstanceSettings(string folderId);
		/// <summary>
		/// The result holds the settings twice, letting a caller compare them around the write.
		/// </summary>
		Task<Tuple<InstanceSettings, InstanceSettings>> SetInstanceSettings(string folderId, InstanceSettings settings);

		/// <summary>
		/// Gets a count of all non system/non instance objects
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		Task<long> GetInstanceObjectCountAsync(string folderId);

		/// <summary>
		/// Gets a count of all EventMessages that are not fired by a user/system ie: a ui or iot event
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		Task<long> GetFolderEventCountAsync(string folderId);

		/// <summary>
		/// Totally obliterate an instance folder from the system.
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		Task ObliterateFolderAsync(string folderId);

		/// <summary>
		/// Uses String rather than string, which is the same type. Returns the instance together
		/// with its licenses.
		/// </summary>
		Task<Tuple<Instance, IEnumerable<License>>> GetLicensesForInstance(String folderId);







		/// <summary>
		/// The caller supplies the test as a predicate on a long value belonging to the named
		/// feature. The result is whatever that predicate decides.
		/// </summary>
		Task<bool> VerifyInstanceLicense(string instanceId, string feature, Func<long, bool> test);

		/// <summary>
		/// The instance type is returned as a string.
		/// </summary>
		Task<string> GetInstanceTypeAsync(string instanceId);

		/// <summary>
		/// Returns an int counter keyed by the instance ObjectId.
		/// </summary>
		Task<int> GetNextInstanceCounterAsync(ObjectId instanceId);

		/// <summary>
		/// The new FQDN is a plain string, and the result holds the instance twice for comparison.
		/// </summary>
		Task<Tuple<Instance, Instance>> ChangeInstanceFqdn(ObjectId instanceId, string newFqdn);

		/// <summary>
		/// Takes only the instance id, so this member only opts in; nothing here opts out.
		/// </summary>
		Task<Tuple<Instance, Instance>> SetHolidayOptInAsync(ObjectId instanceId);
		#endregion
		#region Authscapes
		/// <summary>
		/// Check for a valid operation right for the current user
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="includeChildren"></param>
		/// <param name="appKey"></param>
		/// <param name="system"></param>
		/// <param name="action"></param>
		/// <param name="appliesTo"></param>
		/// <param name="tags"></param>
		/// <returns></returns>
		Task<bool?> VerifyOperationRight(string folderId, bool includeChildren, string appKey, string system, string action, string appliesTo = null, string[] tags = null);
		#endregion

		/// <summary>
		/// Gets modules associated with the service container formerly known as a bridge.
		/// Modules are indiviual monikers placed on a service container.
		/// </summary>
		/// <param name="folderId">The folderid. a service container product is added to an instance folder.</param>
		/// <param name="productName">The product name. </param>
		/// <returns></returns>
		Task<IEnumerable<ServiceContainerModule>> GetSeviceContainerModulesAsync(string folderId, string productName);

		/// <summary>
		/// Update the current status of a bosch area
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschAreaStatusAsync(string folderId, string id, AreaStatus status);
		/// <summary>
		/// Update just the control status of a door
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschDoorStatusAsync(string folderId, string id, BoschDoorStatus status);
		/// <summary>
		/// Update just the status of a given bosch output
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschOutputStatusAsync(string folderId, string id, BoschOutputStatus status);
		/// <summary>
		/// Update just the status of a panel
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschPanelStatusAsync(string folderId, string id, PanelStatus status);
		/// <summary>
		/// Update just the status of a point
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschPointStatusAsync(string folderId, string id, PointStatus status);
		/// <summary>
		/// Update just the last ping value of a panel
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschPanelLastPing(string folderId, string id);
		/// <summary>
		/// Update just the last ping value of a service
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<bool> UpdateBoschServiceLastPing(string folderId, string id);
		/// <summary>
		/// The LDAP updates return bool, in line with the other status and ping setters.
		/// </summary>
		Task<bool> UpdateLdapAgentPingAsync(string folderId, string id);
		Task<bool> UpdateLdapQueryLastSyncTimeAsync(string folderId, string id, DateTime dateTime);
		/// <summary>
		/// usnChanged is a long, as directory servers count it in 64 bits.
		/// </summary>
		Task<bool> UpdateLdapQueryLastUsnChangedAsync(string folderId, string id, long usnChanged);

		#region Fluent search
		/// <summary>
		/// Returns an instance of IFindFluent, a type-safe MongoDB query starter.
		/// </summary>
		/// <typeparam name="T">The type of object being found.</typeparam>
		/// <param name="collectionName">The collection to search.</param>
		/// <param name="folderId">The folder ID to search inside of.</param>
		/// <param name="includeChildFolders">If true, the search will be recursive into child folders under the specified parent.</param>
		/// <param name="includeParents">If true, the search will inclued all items up the tree from the specified parent folder.</param>
		/// <param name="onlyInInstance">Gets only objects in the instance folder⪠default behavior is to ignore the syscore and globals collections on searches</param>
		/// <param name="onlyInScope">if true: restrict queries to the defined instance scope from the client request.</param>
		/// <param name="predicate">A FilterDefinition to be applied to the query.</param>
		/// <param name="action">A string that represents the action being performed. If non-null and a FilterDefinition is specified, the FilterDefinition will be combined
		/// with an AuthscapeFilterDefinition of the same type. This introduces a permission check on the item(s) to be retrieved via that MongoDB query and ensures that those
		/// retrieved items are within the user's authorized scopes.</param>
		/// <returns></returns>
		Task<IFindFluent<T, T>> GetInFolderAsync<T>(Repository.Collections collectionName, string folderId, bool includeChildFolders = false, bool includeParents = false, bool onlyInScope = true, bool onlyInInstance = true, bool includeRoot = false, FilterDefinition<T> predicate = null, string action = "Read", bool bypassPermissions = false)
			where T : KeepObject;

		/// <summary>
		/// A single-object lookup by predicate. The action names the permission being checked.
		/// </summary>
		Task<T> SingleByPredicateAsync<T>(Expression<Func<T, bool>> predicate, string action)
			where T : KeepObject;

		/// <summary>
		/// Gets a single object by its given ID and permits any client-runtime permission checks.
		/// </summary>
		/// <typeparam name="T">The type of object being retrieved.</typeparam>
		/// <param name="id">The ID of the object to find. Note that the object will first pass through the check implemented by the current permissions client, if any.</param>
		/// <param name="action">The action to invoke if the retrieved object is under permissions control.</param>
		/// <returns>An awaited instance of the object being retrieved.</returns>
		Task<T> SingleByIdAsync<T>(ObjectId id, string action = CrudOperation.Read)
			where T : KeepObject;

		/// <summary>
		/// Plugin secure query for a given expression
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="predicate"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		Task<IEnumerable<T>> SecureQueryFor<T>(Expression<Func<T, bool>> predicate, string action) where T : KeepObject;

		/// <summary>
		/// A null folderId leaves the folder unrestricted. With throwIfMissing set to false, a
		/// missing object yields a result instead of an exception.
		/// </summary>
		Task<T> OpenGetByIdAsync<T>(ObjectId id, ObjectId? folderId = null, bool throwIfMissing = true) where T : KeepObject;
		/// <summary>
		/// Follows the same throwIfMissing rule as OpenGetByIdAsync, applied to a predicate.
		/// </summary>
		Task<T> OpenGetByPredicateAsync<T>(Expression<Func<T, bool>> predicate, bool throwIfMissing = true) where T : KeepObject;
		#endregion

		#region Origo Configuration

		/// <summary>
		/// /Returns the current Origo Confirguration for the CURRENT instance.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		Task<Configuration> GetOrigoConfigurationAsync(ObjectId instanceId);

		/// <summary>
		/// Sets the Origo Configuration.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <param name="configuration"></param>
		/// <returns></returns>
		Task<Configuration> SetOrigoConfigurationAsync(ObjectId instanceId, OrigoCustomerConfiguration configuration);

		/// <summary>
		/// Get the current legacy access token for Origo.
		/// </summary>
		/// <param name="instanceScopId"></param>
		/// <returns></returns>
		Task<string> GetOrigoAccessTokenAsync(ObjectId instanceScopId);
		/// <summary>
		/// Sets the current legacy token into the Origo Persistent Configuration.
		/// </summary>
		/// <param name="instanceScopeId"></param>
		/// <param name="access_token"></param>
		/// <returns></returns>
		Task SetOrigoAccessTokenAsync(ObjectId instanceScopeId, string access_token);




		/// <summary>
		/// Origo types are qualified with the Origo namespace because names are shared across the
		/// imported Origo model namespace.
		/// </summary>
		Task AddOrigoMappingAsync(Person person, Origo.OrigoDataBase value);

		/// <summary>
		/// Returns a named tuple instead of throwing. Check success before using origoId, and read
		/// the reason when it is false.
		/// </summary>
		Task<(bool success, long userId, string errorMessage)> GetOrigoUserIdForPersonAsync(Person person);


		/// <summary>
		/// The Origo id is a long, while type and status are free-form strings. Failure is reported
		/// through success and reason.
		/// </summary>
		Task<(bool success, Origo.OrigoMapping mapping, string errorMessage)> UpdateOrigoIdMappingFor(ObjectId instanceScopeId, long origoId, string type, string status);

		/// <summary>
		/// Callback registrations are keyed by customer id, so adding, removing and getting all
		/// share that key.
		/// </summary>
		Task<(bool success, string errorMessage)> AddOrigoCallbackRegistrationMapping(string customerId, string location);

		Task<(bool success, string errorMessage)> RemoveOrigoCallbackRegistrationMapping(string customerId);

		/// <summary>
		/// location carries a value only when success is true.
		/// </summary>
		Task<(bool success, string callbackLocation, string errorMessage)> GetOrigoCallbackRegistrationLocation(string customerId);

		#endregion


		/// <summary>
		/// Removes an Origo configuration instance.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		Task<bool> RemoveOrigoConfigurationAsync(ObjectId instanceId);

		/// <summary>
		/// The email address is matched within the given folder.
		/// </summary>
		Task<Person> GetPersonByEmailAddressAsync(string folderId, String emailAddress);

		/// <summary>
		/// The card number is a long. The method name limits the match to active cards.
		/// </summary>
		Task<Person> GetPersonByActiveCardAsync(string folderId, long cardNumber);

		/// <summary>
		/// Looks up a person by the record id of an active card, an int, instead of by card number.
		/// </summary>
		Task<Person> GetPersonByActiveCardRecordIdAsync(string folderId, int recordId);

		/// <summary>
		/// Add an address to a person or other object that may have one.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		Task<Address> AddAddress (string folderId, String id, Address data);

		/// <summary>
		/// Addresses are keyed by addressKey, the same key DeleteAddress takes.
		/// </summary>
		Task UpdateAddress(String folderId, String id, String addressKey, Address data);

		Task<Address> DeleteAddress (String folderId, string id, String addressKey);

		/// <summary>
		/// Returns the ObjectId of the new assignment.
		/// </summary>
		Task<ObjectId> AddCardAssignment(string folderId, string id, CardAssignment data);

		/// <summary>
		/// Checks many assignments in one call. The result lists long card numbers, so an empty
		/// result carries meaning for the caller.
		/// </summary>
		Task<IEnumerable<long>> VerifyCardnumberAvailable(ObjectId instanceScopeId, CardAssignment[] data);

		/// <summary>
		/// A card assignment is keyed by cardAssignmentKey, which is also what the use-count update
		/// takes.
		/// </summary>
		Task UpdateCardAssignment(string folderId, string id, string cardAssignmentKey, CardAssignment data);

		Task UpdateCardUseCount(string folderId, string id, string cardAssignmentKey);

		/// <summary>
		/// Takes an array of PIN codes and returns a string array for the caller to compare against
		/// its input.
		/// </summary>
		Task<string[]> CheckDuplicatePinCodes(string folderId, string[] pinCodes); 

		/// <summary>
		/// Keyed by the person ObjectId and the encoded card number, not by a folder.
		/// </summary>
		Task UpdateLastUsedAsync(ObjectId personId, long encodedCardNumber, LastUsedItem lastUsedItem);

		#region Elevator User Settings

		/// <summary>
		/// The update and delete members name this parameter folder rather than folderId, but it
		/// holds the same value.
		/// </summary>
		Task<ElevatorUserSettings> AddElevatorUserSettings(string folderId, string id, ElevatorUserSettings data);

		Task UpdateElevatorUserSettings(string folder, string id, ElevatorUserSettings data);

		/// <summary>
		/// Settings are keyed by controllerKey, one entry per controller.
		/// </summary>
		Task<ElevatorUserSettings> DeleteElvatorUserSettings(string folder, string id, string controllerKey);


		#endregion


		#region KeepObjects

		/// <summary>
		/// Get the user for this session
		/// </summary>
		User CurrentUser { get; }

		/// <summary>
		/// Get the instance for this session.
		/// </summary>
		Instance CurrentInstance { get; }

		/// <summary>
		/// Quickly remove all instances of an object linked by another.
		/// This method will reset your current linkedObjectsCollection 
		/// and modified objectCollection. It will also reset the SoftFolderPermissions
		/// cache, so be warned.
		/// 
		/// It is to be used where a detached object may have lots of links and removal performance
		/// is really important. It will also remove the linked object collection, so don't be too quick to use this.
		/// </summary>
		/// <param name="linkedObjectId"></param>
		/// <returns></returns>
		Task<long> RemoveAllLinkedObjectAsync(ObjectId linkedObjectId);

		/// <summary>
		/// Change the password of the current user
		/// </summary>
		/// <param name="oldPassword"></param>
		/// <param name="newPassword"></param>
		/// <returns></returns>
		Task ChangeCurrentUserPasswordAsync(string oldPassword, string newPassword);

		/// <summary>
		/// Generate a TFA secret for the current user.
		/// </summary>
		/// <param name="currentPassword"></param>
		/// <returns></returns>
		Task GenerateTfaSecretAsync(string currentPassword);

		/// <summary>
		/// Removes (disables) the TFA secret for the current user.
		/// </summary>
		/// <param name="currentPassword"></param>
		/// <returns></returns>
		Task RemoveTfaSecretAsync(string currentPassword);

		/// <summary>
		/// Get an array of equally spaced TFA tokens that can be used by the current user.
		/// </summary>
		/// <param name="adjacent"></param>
		/// <param name="digits"></param>
		/// <returns></returns>
		IEnumerable<string> GetTfaPasswordsForCurrentUser(int adjacent, int digits = 6);


		/// <summary>
		/// This method is used to change the password for a given user and set that user as active. This method is different from a standard user save because a user by itself
		/// does not have access to the password. This method sets the password on the user's bound person object. This method is used in conjunction with the classic EULA. The
		/// EULA capture is a person object so that means that this method should be in the Repository. This version of the method also returns the changed user so make sure you
		/// take that into account when using this method.
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="newPassword"></param>
		/// <returns></returns>
		Task<Tuple<Person, User>> ChangePasswordAsync(string userId, string newPassword, bool keepTFA = true);

		/// <summary>
		/// Convenience function for changing the accepted status for the eula
		/// </summary>
		/// <returns></returns>
		Task<(bool hasAcceptedCurrentEula, User theUser, User theRequestingUser, string forcePostEulaMessage)> AcceptEulaAsync();


		/// <summary>
		/// Gets the root folder for all data held under this shard.
		/// </summary>
		/// <returns></returns>
		Task<Folder> GetRootFolderAsync();


		/// <summary>
		/// Gets child folders given a parent folder ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<Folder[]> GetChildFoldersAsync(string id);

		/// <summary>
		/// Gets child folders given a parent folder ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Task<Folder[]> GetChildFoldersAsync(ObjectId id);

		/// <summary>
		/// Adds a KeepObject. _id may be set or left null.
		/// If not set, the _id will be assigned by MongoDB
		/// and the KeepObject's Id will be set with that value.
		/// </summary>
		/// <param name="keepObject"></param>
		/// <returns></returns>
		Task<T> AddAsync<T>(T keepObject, string folderId) where T : KeepObject;

		/// <summary>
		/// Takes the same object and folder arguments as AddAsync.
		/// </summary>
		Task<T> RescopeAsync<T>(T keepObject, string folderId) where T : KeepObject;

		/// <summary>
		/// Returns an int, which is the count for the batch.
		/// </summary>
		Task<int> AddManyAsync<T>(T[] keepObjects, string folderId) where T : KeepObject;
		
		/// <summary>
		/// Setting skipCollections to true skips the collection handling. The result holds the
		/// object twice for comparison.
		/// </summary>
		Task<Tuple<T, T>> ReplaceOneAsync<T>(T keepObject, bool skipCollections) where T : KeepObject;

		/// <summary>
		/// Takes no arguments and returns a string.
		/// </summary>
		string SayHello();

		#endregion

		#region LinkedObjects

		/// <summary>
		/// Get a linked object for a given id and a relationship. In this case
		/// we are identifying the source object by an id. The linked objects
		/// this function returns are the objects linked to the source object.
		/// If the destination objects reside on another shard (yet to be implemented.)
		/// Then it will likely be necessary to run this on other shards as well and merge the collections.
		/// For example: Let's assume that we are getting a collection of Controllers that
		/// are Links from Readers. We don't care about the other links for this. We just want the Controller. 
		/// We would run this method for each reader, and merge all the Controllers.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="relation"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<IEnumerable<T>> GetLinkedObjectsAsync<T>(string folderId, string id, string relation) where T : KeepObject;

		/// <summary>
		/// Get the objects that refer to this one with a given relationship. 
		/// IE: Get the Controllers that refer to a reader keep object. We would
		/// pass null for T because T is untypable. We don't know the type because
		/// the controller is untyped from the perspective of the reader. 
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="relation"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<IEnumerable<T>> GetReferencingObjectsAsync<T>(string folderId, string id, string relation) where T : KeepObject;

		/// <summary>
		/// Gets linked objects given a collection of objectLinks rather than
		/// a start object ID. The start object ID must be inside the actual
		/// objectLink collection. This function enables the client to gather
		/// objectLinks independently and then pass them in in bulk for retrieval.
		/// This can be more efficient than calling the other form of GetLinkedObject
		/// over and over as we go back to the collection
		/// itself collection and gather them all at once.
		/// </summary>
		/// <param name="objectLinks"></param>
		/// <param name="relation"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		Task<IEnumerable<T>> GetLinkedObjectsAsync<T>(IEnumerable<ObjectLink> objectLinks, string relation) where T : KeepObject;

		/// <summary>
		/// Add a keepobject to the collection that holds relationships between objects.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="relation"></param>
		/// <param name="linkedObjectId"></param>
		/// <param name="isOneToOneRelation"></param>
		/// <param name="metaData"></param>
		/// <param name="bypassPermissions"></param>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="T1"></typeparam>
		/// <returns></returns>
		Task<Tuple<T, T1, T>> AddLinkedObjectAsync<T, T1>(string folderId, string id, string relation, string linkedObjectId, bool isOneToOneRelation = false, BsonDocument metaData = null, bool bypassPermissions = false)
			where T : KeepObject, new()
			where T1 : KeepObject, new();

		/// <summary>
		/// Remove a linked object from a source object.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="relation"></param>
		/// <param name="linkedObjectId"></param>
		/// <param name="bypassPermissions"></param>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="T1"></typeparam>
		/// <returns></returns>
		Task<Tuple<T, IEnumerable<T1>>> RemoveLinkedObjectAsync<T, T1>(string folderId, string id, string relation, string linkedObjectId, bool bypassPermissions = false)
			where T : KeepObject, new()
			where T1 : KeepObject, new();

		#endregion
		/// <summary>
		/// A settable delegate from dynamic to dynamic. It is part of the contract, so callers may
		/// swap it at runtime.
		/// </summary>
		Func<dynamic, dynamic> MapTo { get; set; }

		/// <summary>
		/// Group ids of the current user, exposed as a property rather than a Task.
		/// </summary>
		IEnumerable<ObjectId> CurrentUserGroupIds { get; }

		#region Saml
		/// <summary>
		/// Looks up an identity-provider configuration by partner name.
		/// </summary>
		Task<Configuration> GetSamlIdProviderConfigurationAsync(string partnerName);
		
		/// <summary>
		/// A second lookup keyed by an Instance object instead of a partner name.
		/// </summary>
		Task<Configuration> GetSamlIdProviderByInstanceConfigurationAsync(Instance instance);
		
		Task<Configuration> SetSamlIdProviderConfigurationAsync(ObjectId instanceId, SamlIdPConfiguration configuration);
		
		/// <summary>
		/// The service-provider configuration takes no instance id, so it is not keyed by instance.
		/// </summary>
		Task<SamlSpConfiguration> GetSamlSpConfigurationAsync();
		
		Task<Configuration> SetSamlSpConfigurationAsync(SamlSpConfiguration configuration);
		
		/// <summary>
		/// Returns the public key as a String.
		/// </summary>
		Task<String> GetSamlSpPublicKeyAsync();
		
		Task<bool> RemoveSamlSpConfigurationAsync();
		
		/// <summary>
		/// Removal is keyed by an Instance object. The bool reports whether a removal took place.
		/// </summary>
		Task<bool> RemoveSamlIdProviderConfigurationAsync(Instance instance);
		#endregion Saml
		#region Authscapes

		/// <summary>
		/// Membership changes return the updated user.
		/// </summary>
		Task<User> AddUserToGroupAsync(string folderId, string userId, string groupId);
		Task<User> RemoveUserFromGroupAsync(string folderId, string userId, string groupId);
		Task<IEnumerable<User>> GetUsersInGroupAsync(string folderId, string id);
		Task<IEnumerable<Group>> GetGroupsForUserAsync(string folderId, string id);

		#endregion

		#region User
		/// <summary>
		/// These lookups are reverse pairs: one goes from a person id to its user, the other from a
		/// user id to its person.
		/// </summary>
		Task<User> GetUserForPersonAsync(string folderId, string personId);
		Task<Person> GetPersonForUserAsync(string folderId, string userId);
		/// <summary>
		/// Set the user to a given person.
		/// </summary>
		/// <param name="folderId"></param>
		/// <param name="id"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		Task<Tuple<User, Person, User>> SetUserForPersonAsync(string folderId, string id, string userId);

		#endregion User

		#region KeyData
		/// <summary>
		/// Encryption and decryption are tied to the current user, so bytes encrypted for one user
		/// are meant for that user's decrypt call. EncryptForUser and DecryptForUser are expected
		/// to be used as a pair.
		/// </summary>
		Task<byte[]> EncryptForUser(byte[] data);
		Task<byte[]> DecryptForUser(byte[] data);
		#endregion

		#region MoveInstance

		/// <summary>
		/// Instances are named by key strings. The result holds the instance twice for comparison.
		/// </summary>
		Task<Tuple<Instance, Instance>> MoveInstanceAsync(string sourceInstanceKey, string targetInstanceKey);
		#endregion MoveInstance

		#region Visit
		/// <summary>
		/// The host is set by person id, and GetHostForVisitAsync returns that person.
		/// </summary>
		Task SetHostForVisitAsync(string folderId, string id, string hostId);
		Task<Person> GetHostForVisitAsync(string folderId, string id);
		/// <summary>
		/// The attendee status is a free-form string here, whereas SetVisitAttendeeStatusAsync
		/// takes the AttendeeStatus type.
		/// </summary>
		Task AddAttendeeForVisitAsync(String folderId, string id, string attendeeId, string status);
		Task RemoveAttendeeFromVisitAsync(String folderId, string id, string attendeeId);
		Task<IEnumerable<Person>> GetAttendeesForVisitAsync(string folderId, string id);
		/// <summary>
		/// The status is typed as VisitStatus.
		/// </summary>
		Task SetVisitStatusAsync(string folderId, string id, VisitStatus status);
		/// <summary>
		/// The result pairs the visit with the attendee person.
		/// </summary>
		Task<Tuple<Visit, Person>> SetVisitAttendeeStatusAsync(string folderId, string id, string personId, AttendeeStatus status);

		/// <summary>
		/// Paging and date-range arguments are all nullable, so a null value leaves that limit off.
		/// </summary>
		Task<IEnumerable<Visit>> GetVisitsAsync(string folderId, int? page, int? pageSize, DateTime? dateRangeStart, DateTime? dateRangeEnd);

		/// <summary>
		/// Same optional paging and date range as GetVisitsAsync, narrowed to one visitor id.
		/// </summary>
		Task<IEnumerable<Visit>> GetVisitsForVisitorAsync(string folderId, string id, int? page, int? pageSize, DateTime? dateRangeStart, DateTime? dateRangeEnd);

		/// <summary>
		/// Same optional paging and date range, narrowed to visits hosted by the given person id.
		/// </summary>
		Task<IEnumerable<Visit>> GetVisitsForHostAsync(string folderId, string id, int? page, int? pageSize, DateTime? dateRangeStart, DateTime? dateRangeEnd);
		#endregion Visit
	}
}
