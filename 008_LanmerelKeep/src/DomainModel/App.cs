/*
 * Models an app with an API key, action names and systems, plus IVerifyInstance hooks that each
 * take a Repository. BeforeAdd rejects an API key already used by another app in the same instance
 * scope. AfterDelete finds every stored object linked to this app, removes each one and its links,
 * and publishes a DELETE event for it. Queries and the delete go through static Repository
 * members, while link removal, mapping, the current user and publishing use the passed-in
 * instance. BeforeUpdate does nothing.
 */
using Lanmerel.Keep.AwsClient;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class App : KeepObject, IVerifyInstance
    {
        public string ApiKey { get; set; }
        public string[] Actions { get; set; }
        public Node[] Systems { get; set; }

        public bool IsServiceApp { get; set; }
        
        public async Task AfterDelete(Repository repository)
        {
            // Matches any stored object whose links include one with relation "App" pointing at
            // this app's Id.
            var appLinkQuery =
                Repository.QueryFor<KeepObject>()
                    .Where(x => x.ObjectLinks.Any(l => l.Relation == "App" && l.LinkedObjectId == Id));

            // The whole result is loaded before any object is deleted.
            var linkedOjects = await appLinkQuery.ToListAsync();
            foreach (var o in linkedOjects)
            {
                // The event carries the repository's mapped form of the object when MapTo is set,
                // otherwise the object itself; this is computed before the delete.
                var newObj =  (repository.MapTo !=null)? repository.MapTo(o):o;
                // The object goes first, then the repository clears the links to it, so one pass
                // handles both the document and its links.
                await Repository.KeepObjects.DeleteOneAsync(x => x.Id == o.Id);
                await repository.RemoveAllLinkedObjectAsync(o.Id);

                // Published in this app's folder with the deleted object and current user as
                // links, while InFolderId inside the payload stays empty.
                await repository.PublishEventAsync(
                    this.InFolderId.ToString(),
                    "KeepApi",
                    new Moniker
                    {
                        Namespace = "KeepApiEvents",
                        Nickname = "ObjectMod"
                    },
                    DateTime.UtcNow,
                    clientDeviceId: null,
                    eventData: new {
                        InFolderId = string.Empty,
                        ObjectName = o.CommonName,
                        ActionType = "DELETE",
                        ActionUser =string.Empty,
                        ObjectId = o.Id.ToString(),
                        Kinds = new[] {o.GetType().Name},
                        User = new {
                                    Name = repository.CurrentUser.CommonName,
                                    Id = repository.CurrentUser.Id.ToString(),
                                    ObjectType= "User"
                                },
                        Object=newObj
                    }.ToBsonDocument(),
                    bypassPermissions: false,
                    bypassPush: false,
                    objectLinks: new[]
                    {
                            o.AsObjectLink(o.GetType().Name),
                            repository.CurrentUser.AsObjectLink("User")
                    });
            }
        }

        public async System.Threading.Tasks.Task BeforeAdd(Repository repository)
        {
            // Both sides are lowercased, so "KeyA" clashes with "keya" in the same
            // InstanceScopeId, while the same key in another scope passes.
            if (await Repository.QueryFor<App>().AnyAsync(x => x.ApiKey.ToLower() == this.ApiKey.ToLower() && x.InstanceScopeId == this.InstanceScopeId))
                throw new KeepException(KeepExceptionMessages.CannotInsertDuplicateName,
                    $"ApiKey  {ApiKey} already exists");
        }

        public System.Threading.Tasks.Task BeforeUpdate(Repository repository)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
