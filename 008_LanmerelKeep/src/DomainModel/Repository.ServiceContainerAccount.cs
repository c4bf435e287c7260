/*
 * Exchanges a service container's MAC address for a repository that acts as the container's user,
 * scoped to the container's instance. The container must exist, must not be authenticated yet, and
 * its ResourceInstanceId must resolve to an Instance, or a KeepException is thrown. If the
 * container already links to a User, it is only marked authenticated and that user's repository is
 * returned. Otherwise it creates a service-account User and a Group, makes the user a member, and
 * grants the group full rights on every App in the instance folder or its ancestor folders. It
 * then marks the container authenticated and links the new user to it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.WebApi.Helpers;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public static async Task<IRepository> GetRepositoryForMacAddressAsync(string macAddress)
        {
            // SingleOrDefaultAsync gives null when no container has this MAC address and throws
            // when more than one does.
            var serviceContainer =
                await
                    KeepObjects
                        .AsQueryable()
                        .OfType<ServiceContainer>()
                        .SingleOrDefaultAsync(x => x.MacAddress == macAddress);
            if (serviceContainer == null)
            {
                throw new KeepException(KeepExceptionMessages.ServiceContainerNotFoundByMacAddress);
            }

            // Both successful paths below set IsAuthenticated, so each container can pass this
            // method only once; later calls fail here.
            if (serviceContainer.IsAuthenticated)
            {
                throw new KeepException(KeepExceptionMessages.ServiceContainerHasAssociatedUser,
                    $"Service Container with mac address {macAddress} has already been authenticated");
            }

            var inInstance = serviceContainer.ResourceInstanceId;
            var instance = QueryFor<Instance>().SingleOrDefault(x => x.Id == inInstance);

            if (instance == null)
            {
                throw new KeepException(KeepExceptionMessages.MissingInstance);
            }

            // A "User" link means an account was already provisioned, so no new objects are made;
            // more than one such link makes SingleOrDefault throw.
            var user = serviceContainer.ObjectLinks.SingleOrDefault(x => x.Relation == "User");
            if (user != null)
            {
                // update service container to have IsAuthenticated True
                await
                    KeepObjects.OfType<ServiceContainer>()
                        .UpdateOneAsync(
                            x =>
                                x.Id == serviceContainer.Id,
                            Builders<ServiceContainer>.Update.Set(x => x.IsAuthenticated, true));

                // The container is marked authenticated before the repository is built, so it
                // stays marked even if GetRepositoryForUserAsync then fails.
                var newRepository =
                    await GetRepositoryForUserAsync(user.LinkedObjectId.ToString());
                newRepository.CurrentInstance = instance;

                return newRepository;
            }

            // The GUID makes the username unique; the random password is only hashed below and is
            // neither stored in plain form nor returned.
            var userName = $"servicecontainer_{Guid.NewGuid()}";
            var salt = GenerateSaltAsBase64String();
            var randomPassword = Guid.NewGuid();

            var group = new Group
            {
                CommonName = $"Service Container Group for user {userName} in instance {instance.CommonName}",
                Description =
                    "This is a read-only account to be used by a service.  If additional OperationRight are needed, they can be added to this group",
                ParentFolderIds = new[] {instance.Id}.Concat(instance.ParentFolderIds.ToArray()).ToArray(),
                InFolderId = instance.Id
            };
            var contactUser = new User
            {
                CannotChangePassword = true,
                CommonName = $"Service Container Service account for {instance.CommonName}",
                InFolderId = instance.Id,
                PasswordHash = ComputePasswordHash(randomPassword.ToString(), salt),
                PasswordSalt = salt,
                Username = userName,
                LastLoginOn = DateTime.UtcNow,
                ParentFolderIds = new[] {instance.Id}.Concat(instance.ParentFolderIds.ToArray()).ToArray()
            };
            // Either link passed here is null if the instance has no link with that relation.
            contactUser.SetInstanceScope(instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope"),
                instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance"));

            // The user is stored first and gets its MemberOf link only after the group is also
            // stored.
            await KeepObjects.InsertOneAsync(contactUser);
            group.SetInstanceScope(instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope"),
                instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance"));

            await KeepObjects.InsertOneAsync(group);

            // This push writes to the stored user document; the in-memory contactUser object does
            // not get the link.
            await KeepObjects.UpdateOneAsync(x => x.Id == contactUser.Id,
                Builders<KeepObject>.Update.Push(x => x.ObjectLinks, group.AsObjectLink("MemberOf")));

            // associate new service container group with all applications in our instance
            var apps =
                KeepObjects.OfType<App>().Find(
                    Builders<App>.Filter.And(Builders<App>.Filter.AnyEq("_t", "App"),
                        Builders<App>.Filter.In("InFolderId", new[] {instance.Id}.Concat(instance.ParentFolderIds.ToArray()).ToArray())));
            Log.Debug("Query To Find Apps: {query}", apps.ToString());
            // The query matches Apps whose InFolderId is the instance or any of its ancestors, the
            // same id list used for ParentFolderIds.
            foreach (var app in await apps.ToListAsync())
            {
                // Each right grants all actions on all systems for one App, with the new group as
                // credential; if no App matches, none are created.
                OperationRight permission = new OperationRight();
                permission.Enabled = true;
                permission.GrantType = GrantTypes.Grant;
                permission.System = "*";
                permission.Actions = new[] {"*"}.ToArray();
                permission.SetInstanceScope(instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope"),
                    instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance"));
                permission.ObjectLinks.Add(group.AsObjectLink("Credential"));
                permission.ObjectLinks.Add(app.AsObjectLink("Application"));
                permission.InFolderId = instance.Id;
                permission.ParentFolderIds = new[] {instance.Id}.Concat(instance.ParentFolderIds.ToArray()).ToArray();
                await KeepObjects.InsertOneAsync(permission);
            }

            // update service container to have IsAuthenticated True
            await
                KeepObjects.OfType<ServiceContainer>()
                    .UpdateOneAsync<ServiceContainer>(
                        x =>
                            x.Id == serviceContainer.Id,
                        Builders<ServiceContainer>.Update.Set(x => x.IsAuthenticated, true)
                            .Push(x => x.ObjectLinks, contactUser.AsObjectLink("User")));

            // The container update above runs first, so the container is already linked to this
            // user when the repository is built.
            var newRepo = await GetRepositoryForUserAsync(contactUser.Id.ToString());
            newRepo.CurrentInstance = instance;
            return newRepo;
        }
    }
}
