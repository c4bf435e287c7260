/*
 * A reader peripheral holding door, strike, anti-passback, keypad and elevator configuration, plus
 * an optional destination-dispatch settings object. Before add and before update, when destination
 * settings are present, it loads the object linked by the "Controller" relation. It rejects the
 * save with a KeepException unless that object is a DorveviaController with
 * DestinationDispatchSettings, and only then runs the base hook. The settings root class and its
 * three subclasses are registered with the MongoDB serializer so a stored settings document is
 * read back as the matching subclass.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using Newtonsoft.Json;


namespace Lanmerel.Keep.DomainModel
{
    public class DorveviaReader : DorveviaPeripheral, IVerifyInstance
    {
        public DorveviaReaderAccessMethods DorveviaReaderAccessMethod { get; set; }

        public DorveviaReaderAccessMethods OfflineAccessMethod { get; set; }

        public DorveviaReaderTypes DorveviaReaderType { get; set; }

        public DorveviaElevatorType ElevatorType { get; set; }

        public DorveviaAntiPassbackTypes DorveviaAntiPassbackType { get; set; }
	
		public int AntiPassbackTimeout { get; set; }

        public DorveviaKeypadTypes DorveviaKeypadType { get; set; }

        public int StrikeMode { get; set; }

        public bool EnableHostCheckBeforeGrant { get; set; }

        public bool HostCheckDefaultIsGrant { get; set; }

        public int? NumberOfFloors { get; set; }

        public int? LockFunctionMode { get; set; }

        public bool? UseStrikeFollower { get; set; }
        public int? StrikeFollowerDelay { get; set; }
        public int? StrikeFollowerPulse { get; set; }

        public bool AssumeDoorUsed { get; set; }
        public int DoorHeldTime { get; set; }
        public bool RexUnlockDoor { get; set; }
        public int NormalGrantAccessTime { get; set; }
        public int ExtendedGrantAccessTime { get; set; }
        public int DoorPreHeldTime { get; set; }        
        
        public bool IsTurnstile { get; set; }

        public bool RecordRexEvents { get; set; }
        
        public bool TwoCardControl { get; set; }

        /// <summary>
        /// Returns the concrete reader type; NdeReader does not override this, so it reports
        /// DorveviaReader.
        /// </summary>
        public override Type GetPeripheralType()
        {
            return typeof(DorveviaReader);
        }

        public DestinationReaderSettings DestinationReaderSettings { get; set; }

        public override async Task BeforeAdd(Repository repository)
        {
            // verify reader settings are on a destination controller
            if (DestinationReaderSettings != null)
            {
                // Single throws unless exactly one "Controller" link exists, so a reader carrying
                // destination settings must be linked to one controller before saving.
                var contId = ObjectLinks.Single(r => r.Relation == "Controller").LinkedObjectId;
                // SingleOrDefaultAsync yields null when no stored object has that id, which then
                // fails the check below like a missing controller.
                var dbo = await Repository.KeepObjectFindAsync<KeepObject>(Builders<KeepObject>.Filter.Eq(x => x.Id, contId)).SingleOrDefaultAsync();
                // Any linked object that is not a DorveviaController fails this cast and is treated
                // the same as a controller without dispatch settings.
                var mc = dbo as DorveviaController;
                if(mc == null || mc.DestinationDispatchSettings == null)
                    throw new KeepException(KeepExceptionMessages.CannotSetDestinationReaderSettings, "Destination ReaderSettings cannot be set on this reader because there are no Dispatch Settings on its controller");
            }

            // The base hook runs only after the destination check passes, so a rejected reader
            // never reaches it.
            await base.BeforeAdd(repository);
        }

        /// <summary>
        /// Repeats the add-time check so settings attached later are validated too; setting
        /// DestinationReaderSettings to null skips the controller lookup entirely.
        /// </summary>
        public override async Task BeforeUpdate(Repository repository)
        {
            // verify reader settings are on a destination controller
            if (DestinationReaderSettings != null)
            {
                var contId = ObjectLinks.Single(r => r.Relation == "Controller").LinkedObjectId;
                var dbo = await Repository.KeepObjectFindAsync<KeepObject>(Builders<KeepObject>.Filter.Eq(x => x.Id, contId)).SingleOrDefaultAsync();
                var mc = dbo as DorveviaController;
                if (mc == null || mc.DestinationDispatchSettings == null)
                    throw new KeepException(KeepExceptionMessages.CannotSetDestinationReaderSettings, "Destination ReaderSettings cannot be set on this reader because there are no DestinationDispatch Settings on its controller");
            }

            await base.BeforeUpdate(repository);
        }
    }

    /// <summary>
    /// BsonKnownTypes and the root-class discriminator let the driver rebuild the property as the
    /// right subclass, and BsonIgnoreExtraElements drops stored fields that match no class member
    /// instead of failing deserialization.
    /// </summary>
    [BsonKnownTypes(typeof(OtisDestinationReaderSettings), typeof(KoneDestinationReaderSettings), typeof(ThyssenKruppDestinationReaderSettings))]
    [BsonDiscriminator(RootClass = true)]
    [BsonIgnoreExtraElements]
    public class DestinationReaderSettings
    {
    }

    public class OtisDestinationReaderSettings : DestinationReaderSettings
    {
        public string DecIpAddress { get; set; }

        public OtisElevatorModes OtisElevatorMode { get; set; }
    }

    public class KoneDestinationReaderSettings : DestinationReaderSettings
    {
        public KoneOperationTypes OperationType { get; set; }

        public int OperationId { get; set; }
        
        public int OperationNumber { get; set; }
        
        public OperationCallTypes OperationCallType { get; set; }
        
        public int OperationTimeout { get; set; }
    }

    public class ThyssenKruppDestinationReaderSettings : DestinationReaderSettings
    {
        public int EsGroup_Id { get; set; }

        public int Landing_Id { get; set; }

        public int Object_Id { get; set; }

        public bool FrontSide { get; set; }

        public bool RearSide { get; set; }

        public bool EnablePinEntry { get; set; }

        public bool EnableSleepMode { get; set; }
    }
}
