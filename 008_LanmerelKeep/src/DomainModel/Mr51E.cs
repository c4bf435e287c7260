/*
 * Board allowing 2 readers, 4 inputs and 2 outputs, with network address fields. Add and update
 * both reject a MAC address already held by another stored object, then call the base hook.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Driver;
namespace Lanmerel.Keep.DomainModel
{
    public class Mr51E : DorveviaDownstream, IVerifyInstance
    {
         public override int GetMaxPeripheral (Type type)
        {
            if  (typeof(DorveviaReader).IsAssignableFrom (type))
            {
                return 2;
            }
            if  (typeof(DorveviaInput).IsAssignableFrom (type))
            {
                return 4;
            }
            if  (typeof(DorveviaOutput).IsAssignableFrom (type))
            {
                return 2;
            }
            return 0;            
        }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string HostName  { get; set; }
        public AddressingModes AddressingMode  { get; set; }
        public async override Task BeforeAdd(Repository repository)
        {
            // A null or empty MAC address skips the uniqueness check, so several boards can be
            // saved without one.
            if (!string.IsNullOrEmpty (MacAddress))
            {
                // The filter reads the MacAddress field by name across all KeepObject documents,
                // not only this type, so a MAC on any stored object blocks the add.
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
