using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<IEnumerable<T>> GetRelatedObjects<T>(string relation, string id)
            where T : KeepObject
        {
            // Loading the item with the "Read" permission checks access before related objects are
            // searched.
            KeepObject item = await SingleByIdAsync<KeepObject>(id, "Read");
            // A null relation matches links of any relation type.
            return await SecureQueryFor<T>(x => x.ObjectLinks.Any(l => l.LinkedObjectId==item.Id && ((relation == null) || (l.Relation == relation))), "Read");
        }

        /// <summary>
        /// Changes a user's password
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public async Task<Tuple<Person, User>> ChangeUserPasswordAsync(string userId, string newPassword)
        {
            User user = await SingleByIdAsync<User>(userId, "Update");
            Instance instance = await SingleByIdAsync<Instance>(user.ResourceInstanceId, "Read");
            // A user-level policy overrides the instance policy.
            PasswordPolicy policy = user.PasswordPolicy ?? instance.PasswordPolicy;
            var personLink = user.ObjectLinks.SingleOrDefault(l => l.Relation == "Person");
            Tuple<Person, User> results;
            Person person;

            if (personLink != null)
                person = await QueryFor<Person>().SingleOrDefaultAsync(x => x.Id == personLink.LinkedObjectId);
            else
                person = new Person
                {
                    CommonName = "No person associated with user"
                };
            // The tuple is built before the password is set, so it holds the same user object that
            // is then changed and saved.
            results = new Tuple<Person, User>(person, user);

            SetPassword(user, newPassword, policy, false);
            await ReplaceOneAsync(user, true);
            
            return results;
        }

        /// <summary>
        /// Login to KEEP
        /// </summary>
        /// <param name="username"></param>
        /// <param name="instanceFqdn"></param>
        /// <param name="password"></param>
        /// <param name="newPassword"></param>
        /// <param name="oneTimePassword"></param>
        /// <returns></returns>
        public static async Task<Repository> LoginAsync(string username, string instanceFqdn, string password, string newPassword, string oneTimePassword)
        {
            try
            {
                var instance = await GetInstanceByFqdn(instanceFqdn);
                // SingleOrDefault returns null when the instance has no InstanceScope link, and
                // reading LinkedObjectId then throws NullReferenceException, which the catch below
                // does not handle.
                var scope = instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectId;
                // Username matching ignores case, so usernames must be unique per instance scope
                // regardless of case.
                var user = QueryFor<User>().Where(x => x.Username.ToLower() == username.ToLower() && x.InstanceScopeId == scope).SingleOrDefault();

                if (user == null)
                {
                    throw new KeepException(KeepExceptionMessages.UserDoesNotExist, $"User {username.ToLower()} does not exist", null);
                }

                var policy = user.PasswordPolicy ?? instance?.PasswordPolicy;
                // A null password is passed as an empty string so the check always gets a value.
                var repo = await GetRepositoryForUserAsync(user, policy, password ?? string.Empty, newPassword);
                repo.CurrentInstance = instance;

                // Password validation runs before the one-time code is checked, so a wrong
                // password fails first and the 2FA errors are only reached with a valid password.
                if (!string.IsNullOrEmpty(user.EncodedSecret)) // two factor is enabled
                {
                    if (string.IsNullOrEmpty(oneTimePassword))
                        throw new KeepException(KeepExceptionMessages.MustSupplyTwoFactorPassword, "User account is configured to require an additional one time password (2FA)", null);
                    // GetTfaPasswords with 1 appears to yield a window of codes around the current
                    // step, so a code from a neighbouring step is accepted too; the 0 call in
                    // GetUserTwoFactorInfoAsync returns exactly one.
                    if (!GetTfaPasswords(user.EncodedSecret, 1, 6).Contains(oneTimePassword))
                        throw new KeepException(KeepExceptionMessages.IncorrectTwoFactorPassword, null, null);

                }
                return repo;
            }
            catch (InvalidOperationException sequenceError)
            {
                // SingleOrDefault throws InvalidOperationException on more than one match, so two
                // users with the same lower-cased name in one scope land here; the instance and
                // scope lookups can throw it too.
                Log.Error(sequenceError, "Database Error duplicate username {username} detected",username);
                throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, "Unable to log in user.  Database consistency error",sequenceError);
            }
        }

        /// <summary>
        /// Retrieves the mobile phone number and current two factor one time password for a user
        /// </summary>
        /// <param name="username"></param>
        /// <param name="instanceName"></param>
        /// <returns></returns>
        public static async Task<Tuple<string, string>> GetUserTwoFactorInfoAsync(string username, string instanceName)
        {
            var instance = await GetInstanceByFqdn(instanceName);
            var scope = instance.InstanceScopeId;
            var user = QueryFor<User>().Where(x => x.Username.ToLower() == username.ToLower() && x.InstanceScopeId == scope).SingleOrDefault();
            if (user == null)
            {
                throw new KeepException(KeepExceptionMessages.UserDoesNotExist, $"User {username.ToLower()} does not exist", null);
            }

            var personId = user.ObjectLinks.SingleOrDefault(x => x.Relation == "Person")?.LinkedObjectId;

            if (personId == null)
            {
                throw new KeepException(KeepExceptionMessages.MissingPersonForUser, $"User {username.ToLower()} does not have an associated Person object", null);
            }
            var person = QueryFor<Person>().SingleOrDefault(x => x.Id == personId);

            if (person == null)
            {
                throw new KeepException(KeepExceptionMessages.MissingPersonForUser, $"User {username.ToLower()} does not have valid Person object", null);
            }

            // Only the first Phone with Type "Mobile" is used; null if there is none.
            var email = person.Addresses.OfType<Phone>().FirstOrDefault(x => x.Type == "Mobile")?.Number;
            // Null when two-factor is not enabled for the user.
            var key = string.IsNullOrEmpty(user.EncodedSecret) ? null : GetTfaPasswords(user.EncodedSecret, 0, 6).Single();
            return new Tuple<string, string>(email, key);
        }

        /// <summary>
        /// Retrieves a repository from a user secret key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
#if false // other version (User.Key), nothing calls it
        public async Task<Repository> GetRepositoryFromUserSecretKey(string key)
        {
            var user = await QueryFor<User>().Where(x => x.Key == key).SingleOrDefaultAsync();

            if (user == null)
            {
                // An unknown key yields null rather than an exception.
                return null;
            }
            // Taking two is enough to tell whether the scope has exactly one instance.
            var instances = await QueryFor<Instance>().Where(x => x.InstanceScopeId == user.InstanceScopeId).Take(2).ToListAsync();
            var repo = await GetRepositoryForUserAsync(user);
            // CurrentInstance is set only when the scope has exactly one instance; otherwise it is
            // left unset.
            if (instances.Count == 1)
            {
                repo.CurrentInstance = instances[0];
            }
            return repo;
        }
#endif
    }
}
