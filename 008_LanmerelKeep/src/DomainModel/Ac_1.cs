/*
 * Models a downstream device that caps its attached peripherals by kind and refuses to be added or
 * updated while another stored object already holds its MacAddress. GetMaxPeripheral gives the
 * per-kind limit. BeforeAdd and BeforeUpdate run the duplicate check first and defer to the base
 * hooks only when it passes.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    public class Ac_1 : DorveviaDownstream, IVerifyInstance
    {
        /// <summary>
        /// Reader, input and output are tested in that order, and the first match wins: a reader
        /// type gets 1, an input type 3, an output type 2, and any other type 0.
        /// </summary>
        public override int GetMaxPeripheral(Type type)
        {
            if (typeof(DorveviaReader).IsAssignableFrom(type))
            {
                return 1;
            }
            if (typeof(DorveviaInput).IsAssignableFrom(type))
            {
                return 3;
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
            // This object's own Id is excluded, so saving it again with its unchanged MacAddress
            // is not counted as a duplicate.
            if (await Repository.KeepObjectFindAsync(Builders<Controller>.Filter.And(Builders<Controller>.Filter.Ne(x => x.Id, Id), Builders<Controller>.Filter.Eq("MacAddress", MacAddress))).AnyAsync())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateMacAddress, $"Unable update {GetType().Name}. MacAddress already exists");
            }
            await base.BeforeUpdate(repository);
        }
    }
}
