using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// What an empty database needs before SetupStaticData and the first login (SystemRepo.Initialize logs in
    /// with the service account): the root instance scoped to itself with its InstanceSettings (as
    /// InstancesController.Post makes them), the administrators group SetupSecurityObjects looks up (its KeepApi
    /// metadata IsAdministratorsGroup) and the service account as a member of it.
    /// Does nothing when a root instance (one in no folder) exists.
    /// </summary>
    public static class SeedData
    {
        public static async Task EnsureRootInstanceAsync(string instanceFqdn, string username, string password)
        {
            if (await Repository.KeepObjects.OfType<Instance>().Find(x => x.InFolderId == null).AnyAsync())
                return;

            var root = new Instance { Id = ObjectId.GenerateNewId(), CommonName = instanceFqdn, FullyQualifiedDomainName = instanceFqdn };
            root.SetInstanceScope(root.AsObjectLink("InstanceScope"), root.AsObjectLink("InInstance"));

            var settings = InstanceSettings.CreateDefault();
            settings.Id = ObjectId.GenerateNewId();
            settings.Tags = root.Tags;
            root.ObjectLinks.Add(settings.AsObjectLink("InstanceSettings"));
            var group = new Group
            {
                Id = ObjectId.GenerateNewId(), CommonName = "Administrators",
                Metadata = new[] { new Metadata { Application = "KeepApi", Values = new BsonDocument { { "IsAdministratorsGroup", true } } } }
            };
            var salt = Repository.GenerateSaltAsBase64String();
            var user = new User
            {
                Id = ObjectId.GenerateNewId(), CommonName = username, Username = username, PasswordSalt = salt,
                PasswordHash = Repository.ComputePasswordHash(password, salt), LastPasswordChange = DateTime.UtcNow
            }.InGroup(group);

            var inRoot = new KeepObject[] { settings, group, user };
            foreach (var o in inRoot)
            {
                o.InFolderId = root.Id;
                o.ParentFolderIds = new[] { root.Id };
                o.SetInstanceScope(root.AsObjectLink("InstanceScope"), root.AsObjectLink("InInstance"));
            }

            await Repository.KeepObjects.InsertManyAsync(new List<KeepObject> { root, settings, group, user });
            Log.Information("Seeded root instance {instance} with service account {username}", instanceFqdn, username);
        }
    }
}
