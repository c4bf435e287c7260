using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// What an empty database needs for the first login (the root instance and its service account, which
    /// SystemRepo.Initialize logs in with): the root instance scoped to itself, its KeepApi app, the service
    /// account and one right granting it every action of every system there.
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

            var app = new App { Id = ObjectId.GenerateNewId(), CommonName = "KeepApi", ApiKey = "KeepApi" };
            var salt = Repository.GenerateSaltAsBase64String();
            var user = new User
            {
                Id = ObjectId.GenerateNewId(), CommonName = username, Username = username, PasswordSalt = salt,
                PasswordHash = Repository.ComputePasswordHash(password, salt), LastPasswordChange = DateTime.UtcNow
            };
            var right = new OperationRight
            {
                Id = ObjectId.GenerateNewId(), CommonName = "Service account", System = "*", Actions = new[] { "*" },
                GrantType = GrantTypes.Grant, Enabled = true
            };
            right.ObjectLinks.Add(app.AsObjectLink("Application"));
            right.ObjectLinks.Add(user.AsObjectLink("Credential"));

            var inRoot = new KeepObject[] { app, user, right };
            foreach (var o in inRoot)
            {
                o.InFolderId = root.Id;
                o.ParentFolderIds = new[] { root.Id };
                o.SetInstanceScope(root.AsObjectLink("InstanceScope"), root.AsObjectLink("InInstance"));
            }

            await Repository.KeepObjects.InsertManyAsync(new List<KeepObject> { root, app, user, right });
            Log.Information("Seeded root instance {instance} with service account {username}", instanceFqdn, username);
        }
    }
}
