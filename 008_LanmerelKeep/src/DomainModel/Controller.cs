/*
 * Provides the default controller behavior that subclasses may override. GetMaxPeripheral allows
 * no peripherals and AfterDelete does nothing. The add and update hooks keep MacAddress unique
 * across all stored KeepObjects by throwing a DuplicateMacAddress KeepException when a clash is
 * found.
 */
using MongoDB.Driver;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Controller : KeepObject, ILastUpdatedOn, IVerifyInstance
    {
        public virtual int GetMaxPeripheral(Type type)
        {
            return 0;
        }

        public virtual Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public virtual async Task BeforeAdd(Repository repository)
        {
            // The filter matches any KeepObject, not just controllers, with this MacAddress, so a
            // new object clashes with any existing one.
            var filter = Builders<KeepObject>.Filter.Eq("MacAddress", MacAddress);
            if (await Repository.KeepObjectFindAsync<KeepObject>(filter, null).AnyAsync())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateMacAddress, "Unable add Controller.  MacAddress already exists");
            }
        }

        public virtual async Task BeforeUpdate(Repository repository)
        {
            // The Ne clause leaves this object's own Id out of the search, so an update that keeps
            // the same MAC passes. Only another object holding that MacAddress fails.
            var filter = Builders<KeepObject>.Filter.And(
                Builders<KeepObject>.Filter.Ne(x => x.Id, Id),
                Builders<KeepObject>.Filter.Eq("MacAddress", MacAddress));
            if (await Repository.KeepObjectFindAsync<KeepObject>(filter, null).AnyAsync())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateMacAddress, "Unable update Controller.  MacAddress already exists");
            }
        }
    }
}
