/*
 * A trigger record tied to one controller through an object link, holding an event trigger and
 * manager index and level values. Adding it requires exactly one "Controller" link. It then
 * assigns a ControllerIndex among the same type's records on that controller, as HgProcedure does,
 * but the "_t" filter keeps trigger and procedure numbering in separate pools.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.DomainModel
{
    public class HgTrigger : KeepObject, IVerifyInstance
    {
        public HgEventTrigger EventTrigger { get; set; }
        public int ManagerIndex { get; set; }
        public int MangerLevel { get; set; }

        [NoUpdate]
        public int ControllerIndex { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            // With no "Controller" link the KeepException below is raised; with more than one,
            // SingleOrDefault throws instead.
            var controllerLink = ObjectLinks.SingleOrDefault(r => r.Relation == "Controller");
            if (controllerLink == null)
            {
                throw new KeepException(KeepExceptionMessages.MissingControllerLink, "Missing Controller link for HgTrigger");
            }

            // check uniqueness of ControllerIndex
            var indices = await Repository.KeepObjectFindAsync<HgTrigger>(Builders<HgTrigger>.Filter.And(
            Builders<HgTrigger>.Filter.AnyEq("_t", GetType().Name),
                Builders<HgTrigger>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                    Builders<ObjectLink>.Filter.Eq(r => r.Relation, "Controller"),
                    Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, controllerLink.LinkedObjectId)))))
                .Project(x => x.ControllerIndex).ToListAsync();
            // The ElemMatch requires Relation and LinkedObjectId to match on the same link
            // element, not across two different links. The collected indices go to NextAvailable
            // with bounds 1 and 8196.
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
