/*
 * Models a downstream device with per-kind peripheral caps that rejects an add or update while
 * another stored object already holds its MacAddress. The duplicate check in BeforeAdd and
 * BeforeUpdate runs before the base hook, so a duplicate stops the save before base validation is
 * reached.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    public class Ac_1P : DorveviaDownstream, IVerifyInstance
    {
        /// <summary>
        /// The first match wins in the order reader, input, output: 1 reader, 5 inputs, 2 outputs,
        /// and 0 for any other type.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 1;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 5;
            }
            return typeof(DorveviaOutput).IsAssignableFrom(type) ? 2 : 0;
        }

        public string MacAddress { get; set; }

        public override async Task BeforeAdd(Repository repository)
        {
            if (await Repository.KeepObjectFindAsync(Builders<KeepObject>.Filter.Eq("MacAddress", MacAddress)).AnyAsync())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateMacAddress, $"Unable add {GetType().Name}. MacAddress already exists");
            }
            await base.BeforeAdd(repository);
        }

        public override async Task BeforeUpdate(Repository repository)
        {
            // The Ne filter on Id leaves this object out of the search, so an update that keeps
            // its own MacAddress passes.
            if (await Repository.KeepObjectFindAsync(Builders<Ac_1P>.Filter.And(Builders<Ac_1P>.Filter.Ne(x => x.Id, Id), Builders<Ac_1P>.Filter.Eq(f => f.MacAddress, MacAddress))).AnyAsync())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateMacAddress, $"Unable update {GetType().Name}. MacAddress already exists");
            }
            await base.BeforeUpdate(repository);
        }
    }
}
