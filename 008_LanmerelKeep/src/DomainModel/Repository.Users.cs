using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The IRepository members for users, groups, two factor and SAML settings that no other piece
    /// holds.
    /// </summary>
    public partial class Repository : IRepository
    {
        #region Users and groups

        public async Task<User> AddUserToGroupAsync(string folderId, string userId, string groupId)
        {
            var user = await SingleByIdAsync<User>(userId, "Update");
            var group = await SingleByIdAsync<Group>(groupId, "Read");
            user.InGroup(group);
            await KeepObjects.UpdateOneAsync(x => x.Id == user.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, user.ObjectLinks));
            return user;
        }

        public async Task<User> RemoveUserFromGroupAsync(string folderId, string userId, string groupId)
        {
            var user = await SingleByIdAsync<User>(userId, "Update");
            var gid = groupId.AsObjectId();
            user.ObjectLinks = user.ObjectLinks.Where(x => !(x.Relation == "MemberOf" && x.LinkedObjectId == gid)).ToList();
            await KeepObjects.UpdateOneAsync(x => x.Id == user.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, user.ObjectLinks));
            return user;
        }

        public async Task<IEnumerable<User>> GetUsersInGroupAsync(string folderId, string id)
        {
            var group = await SingleByIdAsync<Group>(id, "Read");
            return await GetReferencingObjectsAsync<User>(folderId, group.Id.ToString(), "MemberOf");
        }

        public async Task<IEnumerable<Group>> GetGroupsForUserAsync(string folderId, string id)
        {
            var user = await SingleByIdAsync<User>(id, "Read");
            var groupIds = user.MemberOf;
            return await SecureQueryFor<Group>(x => groupIds.Contains(x.Id), "Read");
        }

        public async Task<User> GetUserForPersonAsync(string folderId, string personId)
        {
            var person = await SingleByIdAsync<Person>(personId, "Read");
            return (await GetReferencingObjectsAsync<User>(folderId, person.Id.ToString(), "Person")).SingleOrDefault();
        }

        public async Task<Person> GetPersonForUserAsync(string folderId, string userId)
        {
            var user = await SingleByIdAsync<User>(userId, "Read");
            var personId = user.ObjectLinks.SingleOrDefault(x => x.Relation == "Person")?.LinkedObjectId;
            if (personId == null)
                return null;
            // The user's own person is read as ChangePasswordAsync reads it, without a Read right on people.
            return user.Id == CurrentUser.Id
                ? await KeepObjects.OfType<Person>().Find(x => x.Id == personId.Value && !x.IsDeleted).SingleOrDefaultAsync()
                : await SingleByIdAsync<Person>(personId.Value, "Read");
        }

        /// <summary>
        /// Links the user to the person (relation "Person"), replacing the user's former person.
        /// Returns the user before, the person and the user after.
        /// </summary>
        public async Task<Tuple<User, Person, User>> SetUserForPersonAsync(string folderId, string id, string userId)
        {
            var person = await SingleByIdAsync<Person>(id, "Read");
            var before = await SingleByIdAsync<User>(userId, "Update");
            var links = before.ObjectLinks.Where(x => x.Relation != "Person").ToList();
            links.Add(person.AsObjectLink("Person"));
            await KeepObjects.UpdateOneAsync(x => x.Id == before.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, links));
            var after = await SingleByIdAsync<User>(userId, "Read");
            return Tuple.Create(before, person, after);
        }

        #endregion

        #region Passwords and two factor

        public async Task<Tuple<Person, User>> ChangePasswordAsync(string userId, string newPassword, bool keepTFA = true)
        {
            var user = await SingleByIdAsync<User>(userId, "Update");
            var instance = await KeepObjects.OfType<Instance>().Find(x => x.Id == user.InstanceScopeId).SingleOrDefaultAsync();
            var policy = user.PasswordPolicy ?? instance?.PasswordPolicy;
            SetPassword(user, newPassword, policy, false);
            await ReplaceOneAsync(user, true);
            if (!keepTFA)
                await KeepObjects.UpdateOneAsync(x => x.Id == user.Id, Builders<KeepObject>.Update.Unset(nameof(User.EncodedSecret)));
            var personId = user.ObjectLinks.SingleOrDefault(x => x.Relation == "Person")?.LinkedObjectId;
            var person = personId == null ? null : await KeepObjects.OfType<Person>().Find(x => x.Id == personId.Value).SingleOrDefaultAsync();
            return Tuple.Create(person, user);
        }

        public async Task ChangeCurrentUserPasswordAsync(string oldPassword, string newPassword)
        {
            var user = await VerifyCurrentUserPasswordAsync(oldPassword);
            SetPassword(user, newPassword, user.PasswordPolicy ?? CurrentInstance?.PasswordPolicy, true);
            await KeepObjects.ReplaceOneAsync(x => x.Id == user.Id, user);
        }

        /// <summary>
        /// A new random secret for the current user; the QR code of CurrentUserController shows it.
        /// </summary>
        public async Task GenerateTfaSecretAsync(string currentPassword)
        {
            var user = await VerifyCurrentUserPasswordAsync(currentPassword);
            var bytes = new byte[15];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            user.EncodedSecret = new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
            await KeepObjects.UpdateOneAsync(x => x.Id == user.Id, Builders<KeepObject>.Update.Set(nameof(User.EncodedSecret), user.EncodedSecret));
            CurrentUser.EncodedSecret = user.EncodedSecret;
        }

        public async Task RemoveTfaSecretAsync(string currentPassword)
        {
            var user = await VerifyCurrentUserPasswordAsync(currentPassword);
            await KeepObjects.UpdateOneAsync(x => x.Id == user.Id, Builders<KeepObject>.Update.Unset(nameof(User.EncodedSecret)));
            CurrentUser.EncodedSecret = null;
        }

        private async Task<User> VerifyCurrentUserPasswordAsync(string password)
        {
            var user = await KeepObjects.OfType<User>().Find(x => x.Id == CurrentUser.Id).SingleOrDefaultAsync()
                       ?? throw new KeepException(KeepExceptionMessages.UserDoesNotExist);
            if (!string.IsNullOrEmpty(user.PasswordHash) && ComputePasswordHash(password ?? string.Empty, user.PasswordSalt) != user.PasswordHash)
                throw new KeepException(KeepExceptionMessages.IncorrectPassword, "Incorrect password supplied");
            return user;
        }

        #endregion

        #region Cards and Origo

        /// <summary>
        /// Adds a card to the person (AssignCardAsync checks card number and PIN); a card without
        /// ActiveOn becomes active now.
        /// </summary>
        public async Task<ObjectId> AddCardAssignment(string folderId, string id, CardAssignment data)
        {
            if (data.ActiveOn == DateTime.MinValue)
                data.ActiveOn = DateTime.UtcNow;

            return await AssignCardAsync(id, data);
        }

        /// <summary>
        /// Removes the instance's Origo configuration.
        /// </summary>
        public async Task<bool> RemoveOrigoConfigurationAsync(ObjectId instanceId)
        {
            var configuration = await GetConfigurationAsync(ORIGOSYSTEM, instanceId);
            if (configuration != null)
                await RemoveConfigurationAsync(configuration);
            return true;
        }

        private Task<Instance> GetInstanceAsync() => Task.FromResult(CurrentInstance);

        #endregion

        #region EULA

        /// <summary>
        /// Records the current user's acceptance of the EULA (AcknowledgeCurrentEula sets
        /// AcceptedEULA); returns the user before and after.
        /// </summary>
        public async Task<(bool hasAcceptedCurrentEula, User theUser, User theRequestingUser, string forcePostEulaMessage)> AcceptEulaAsync() =>
            await AcknowledgeCurrentEula();

        #endregion

        #region SAML

        public async Task<Configuration> GetSamlIdProviderConfigurationAsync(string partnerName)
        {
            var configurations = await Configurations.Find(Builders<Configuration>.Filter.Eq(x => x.System, SAMLIDP)).ToListAsync();
            return configurations.FirstOrDefault(x => (x.Setting as SamlIdPConfiguration)?.PartnerName == partnerName);
        }

        public async Task<Configuration> GetSamlIdProviderByInstanceConfigurationAsync(Instance instance) =>
            await GetConfigurationAsync(SAMLIDP, instance.Id);

        public async Task<Configuration> SetSamlIdProviderConfigurationAsync(ObjectId instanceId, SamlIdPConfiguration configuration)
        {
            var instance = await SingleByIdAsync<Instance>(instanceId, "Update");
            return await SetConfigurationAsync(new Configuration { InstanceId = instance.Id, System = SAMLIDP, Setting = configuration });
        }

        public async Task<bool> RemoveSamlIdProviderConfigurationAsync(Instance instance)
        {
            var configuration = await GetConfigurationAsync(SAMLIDP, instance.Id);
            if (configuration == null)
                return false;
            await RemoveConfigurationAsync(configuration);
            return true;
        }

        public async Task<SamlSpConfiguration> GetSamlSpConfigurationAsync() =>
            (await GetConfigurationAsync(SAMLSP))?.Setting as SamlSpConfiguration;

        public async Task<Configuration> SetSamlSpConfigurationAsync(SamlSpConfiguration configuration) =>
            await SetConfigurationAsync(new Configuration { InstanceId = ObjectId.Empty, System = SAMLSP, Setting = configuration });

        public async Task<string> GetSamlSpPublicKeyAsync() =>
            (await GetSamlSpConfigurationAsync())?.LocalCertificates?.FirstOrDefault()?.PublicKey;

        public async Task<bool> RemoveSamlSpConfigurationAsync()
        {
            var configuration = await GetConfigurationAsync(SAMLSP);
            if (configuration == null)
                return false;
            await RemoveConfigurationAsync(configuration);
            return true;
        }

        #endregion

        public async Task<IEnumerable<DorveviaPeripheral>> GetDorveviaPeripheralsForControllerAsync(string folderId, string controllerId)
        {
            var controller = await SingleByIdAsync<DorveviaController>(controllerId, "Read");
            return await GetReferencingObjectsAsync<DorveviaPeripheral>(folderId, controller.Id.ToString(), "Controller");
        }
    }
}
