/*
 * A procedure record tied to one controller through an object link, with its actions kept as a
 * string. Before it is added, it must have exactly one "Controller" link, and it receives a
 * ControllerIndex numbered within that controller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel
{
    public class HgProcedure : KeepObject, IVerifyInstance
    {
        [NoUpdate]
        public int ControllerIndex { get; set; }

        public string Actions { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            // SingleOrDefault gives null when no link has Relation "Controller", which leads to
            // the KeepException below. It throws if more than one link has that relation.
            var controllerLink = ObjectLinks.SingleOrDefault(r => r.Relation == "Controller");
            if (controllerLink == null)
            {
                throw new KeepException(KeepExceptionMessages.MissingControllerLink, "Missing Controller link for HgProcedure");
            }

            // Matches records whose "_t" discriminator holds this instance's runtime type name and
            // that have one ObjectLinks element with both Relation "Controller" and the same
            // linked id. Numbering is therefore per controller and per type, and the indices go to
            // NextAvailable with bounds 1 and 8196.
            var indices = await Repository.KeepObjectFindAsync<HgProcedure>(Builders<HgProcedure>.Filter.And(
                Builders<HgProcedure>.Filter.AnyEq("_t", GetType().Name),
                Builders<HgProcedure>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                    Builders<ObjectLink>.Filter.Eq(r => r.Relation, "Controller"),
                    Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, controllerLink.LinkedObjectId)
                ))))
                .Project(x => x.ControllerIndex).ToListAsync();
            ControllerIndex = indices.NextAvailable(1, 8196);
        }
        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
    }
}
