/*
 * Board allowing 4 OsdpReader readers, 6 inputs and 4 outputs, with network address fields. Add
 * and update first refuse PublicDHCP addressing, then refuse a MAC address held by another stored
 * object, and only then call the base hook.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    public class Rim2E : DorveviaDownstream, IVerifyInstance
    {
        public override int GetMaxPeripheral (Type type)
        {
            // Only OsdpReader types get reader slots; other reader types fall through to the input
            // and output checks and get 0 unless they derive from one of those.
            if (typeof(OsdpReader).IsAssignableFrom (type))
            {
                return 4;
            }
            if (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 6;
            }
            if (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 4;
            }
            return 0;
        }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string HostName  { get; set; }
        public AddressingModes AddressingMode  { get; set; }
        public async override Task BeforeAdd(Repository repository)
        {
            // The addressing-mode check runs first, so a PublicDHCP board is refused without any
            // database query.
            if (AddressingMode == AddressingModes.PublicDHCP)
            {
                throw new KeepException (KeepExceptionMessages.IncorrectAddressingModeForInterface, "The Rim2E cannot use addressing mode EpDHCP");
            }
            if (!string.IsNullOrEmpty (MacAddress))
            {
                // The filter reads the MacAddress field by name across all KeepObject documents,
                // so a MAC on any stored object, of any type, blocks the add.
                var filter = Builders<KeepObject>.Filter.Eq ("MacAddress", MacAddress);
                var found  = await Repository.KeepObjectFindAsync<KeepObject> (filter).AnyAsync ();
                if (found)
                {
                    throw new KeepException (KeepExceptionMessages.DuplicateMacAddress, $"Unable add {GetType ().Name}. MacAddress already exists");
                }
            }
            await base.BeforeAdd (repository);
        }
        public async override Task BeforeUpdate (Repository repository)
        {
            if (AddressingMode == AddressingModes.PublicDHCP)
            {
                throw new KeepException (KeepExceptionMessages.IncorrectAddressingModeForInterface, "The Rim2E cannot use addressing mode EpDHCP");
            }
            if (!string.IsNullOrEmpty (MacAddress))
            {
                // Excluding this object's own Id lets a board be resaved with its unchanged MAC,
                // while a MAC held by any other object still fails.
                var filter = Builders<KeepObject>.Filter.And(new FilterDefinition<KeepObject>[] { Builders<KeepObject>.Filter.Ne(x => x.Id, Id), Builders<KeepObject>.Filter.Eq("MacAddress", MacAddress) });
                var found  = await Repository.KeepObjectFindAsync<KeepObject> (filter).AnyAsync ();
                if (found)
                {
                    throw new KeepException (KeepExceptionMessages.DuplicateMacAddress, $"Unable update {GetType ().Name}. MacAddress already exists");
                }
            }
            await base.BeforeUpdate (repository);
        }
    }
}
