/*
 * Gives users and groups shared insert, update and delete hooks that take a repository. After a
 * credential is deleted, every OperationRight document that links to it is removed. The add and
 * update hooks do nothing here. BeforeAdd is virtual, so User can replace it with its own checks.
 */
namespace Lanmerel.Keep.DomainModel
{
    using MongoDB.Driver;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class Credential : KeepObject, IVerifyInstance
    {
        public virtual async Task AfterDelete(Repository repository)
        {
            // ElemMatch applies both conditions to the same link. A right is matched only when one
            // of its links has Relation "Credential" and points at this Id. The "_t" check keeps
            // only documents whose discriminator is exactly OperationRight.
            var filterForAffectedOperationRights = Builders<OperationRight>.Filter.And(
                        Builders<OperationRight>.Filter.Eq("_t", "OperationRight"),
                            Builders<OperationRight>.Filter.ElemMatch(x => x.ObjectLinks,
                            Builders<ObjectLink>.Filter.And(
                                Builders<ObjectLink>.Filter.Eq(l => l.Relation, "Credential"),
                                Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, Id))));
            await Repository.KeepObjects.OfType<OperationRight>().DeleteManyAsync(filterForAffectedOperationRights);
        }

        public virtual Task BeforeAdd(Repository repository)
        {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
    }
}
