/*
 * Validates and hashes passwords against an optional policy, encrypts and decrypts byte arrays
 * with a per-user AES key and IV kept in UsersKeys, reads, upserts and deletes Configuration
 * documents keyed by System and InstanceId, and manages visits. Encryption first calls
 * GetKeysForCurrentUser, which creates the user's key document on first use and reuses it
 * afterwards. Visit hosts and attendees are ObjectLinks on the visit, maintained through the
 * shared linked-object helpers. Visit listings build an optional StartingOn range filter, fetch
 * through GetInFolderAsync, sort ascending by StartingOn and then apply paging.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// A repository of business entities stored in a MongoDB database.
    /// </summary>
    public partial class Repository : IRepository
    {
        #region Private Methods


        /// <summary>
        /// Validates the new password and then changes only the in-memory user; nothing is saved
        /// here. The order is null checks, the cannot-change rule, policy checks, history
        /// maintenance, then assignment. A null policy skips the length, complexity and history
        /// checks entirely.
        /// </summary>
        private static void SetPassword(User user, string newPassword, PasswordPolicy passwordPolicy, bool clearMustChangeFlag)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (newPassword == null)
                throw new ArgumentNullException(nameof(newPassword));

            // The refusal needs all three conditions. A user with no hash yet (first password) or
            // with MustChangePassword set may set a password even when CannotChangePassword is
            // true.
            if (!string.IsNullOrEmpty(user.PasswordHash) && !user.MustChangePassword && user.CannotChangePassword)
                throw new KeepException(KeepExceptionMessages.UserCannotChangePassword);
            var passwordHash = ComputePasswordHash(newPassword, user.PasswordSalt);
            if (passwordPolicy != null)
            {
                // The length rule applies only when the minimum is positive; with a minimum of 8,
                // "abc123" (6 characters) throws.
                if (passwordPolicy.MinimumPasswordLength > 0 && newPassword.Length < passwordPolicy.MinimumPasswordLength)
                    throw new KeepException(KeepExceptionMessages.PasswordDoesNotMeetMinimumLength);

                // && binds tighter than ||, so each flag is tested only with its own pattern, and
                // any required class that is missing throws. "Special" means any character that is
                // not a digit or an ASCII letter, so "Abc1" fails RequireSpecial while "Abc1!"
                // passes.
                if (passwordPolicy.PasswordComplexity.HasFlag(PasswordComplexity.RequireLowerCase) &&
                    !System.Text.RegularExpressions.Regex.IsMatch(newPassword, "[a-z]") ||
                    passwordPolicy.PasswordComplexity.HasFlag(PasswordComplexity.RequireUpperCase) &&
                    !System.Text.RegularExpressions.Regex.IsMatch(newPassword, "[A-Z]") ||
                    passwordPolicy.PasswordComplexity.HasFlag(PasswordComplexity.RequireNumber) &&
                    !System.Text.RegularExpressions.Regex.IsMatch(newPassword, @"\d") ||
                    passwordPolicy.PasswordComplexity.HasFlag(PasswordComplexity.RequireSpecial) &&
                    !System.Text.RegularExpressions.Regex.IsMatch(newPassword, "[^\\da-zA-Z]"))
                    throw new KeepException(KeepExceptionMessages.PasswordDoesNotMeetComplexityRule);
                

                // The current salt is reused, so matching history hashes means the same password
                // only while the salt stays unchanged. An old hash blocks reuse only while it is
                // younger than PasswordHistoryTimeToKeep; with a 90-day window, an entry set 100
                // days ago does not block.
                var possibleHash = ComputePasswordHash(newPassword, user.PasswordSalt);
                if (user.PasswordHashHistory.Any(x => x.PasswordHash == possibleHash &&
                    DateTime.UtcNow.Subtract(x.SetOn) < passwordPolicy.PasswordHistoryTimeToKeep))
                    throw new KeepException(KeepExceptionMessages.PasswordRecentlyUsed);

                // Expired entries are pruned before the new one is added. ToList copies the
                // matches first so the history list is not modified while being enumerated.
                user.PasswordHashHistory.Where(x => x.SetOn < DateTime.UtcNow.Subtract(passwordPolicy.PasswordHistoryTimeToKeep)).ToList().ForEach(x => user.PasswordHashHistory.Remove(x));
                user.PasswordHashHistory.Add(new PasswordHistory { SetOn = DateTime.UtcNow, PasswordHash = passwordHash });
            }
            // The change time is recorded in UTC, like the history timestamps. MustChangePassword
            // is cleared only when the caller asks and is otherwise left as it was.
            user.PasswordHash = passwordHash;
            user.LastPasswordChange = DateTime.UtcNow;
            if (clearMustChangeFlag)
            {
                user.MustChangePassword = false;
            }
        }

        /// <summary>
        /// Fills 32 bytes from the cryptographic random generator; their Base64 form is 44
        /// characters.
        /// </summary>
        internal static string GenerateSaltAsBase64String()
        {
            var saltBytes = new byte[32];
            new RNGCryptoServiceProvider().GetBytes(saltBytes);
            return Convert.ToBase64String(saltBytes);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the password concatenated with the salt text itself (not the
        /// decoded salt bytes) with SHA-256. The 32-byte digest is returned as 44 Base64
        /// characters. The result is deterministic, so SetPassword can compare hashes made with the
        /// same salt.
        /// </summary>
        public static string ComputePasswordHash(string password, string salt)
        {
            var passwordPlusSalt = Encoding.UTF8.GetBytes(password + salt);
            var hash = SHA256.Create().ComputeHash(passwordPlusSalt);
            return Convert.ToBase64String(hash);
        }

        #endregion

        #region Cryptography

        /// <summary>
        /// Encrypts with the current user's stored key and IV, using the provider's default CBC
        /// mode and PKCS7 padding. Output is padded up to the next 16-byte multiple, so 20 input
        /// bytes give 32, and 16 give 32 because a full padding block is added.
        /// </summary>
        public async Task<byte[]> EncryptForUser(byte[] data)
        {
            var keys = await GetKeysForCurrentUser();
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.Key = keys.Item1;
                aes.IV = keys.Item2;

                using (var encryptedStream = new System.IO.MemoryStream())
                {
                    var enc = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (var cs = new System.Security.Cryptography.CryptoStream(encryptedStream, enc, CryptoStreamMode.Write))
                    {
                        // The CryptoStream must be disposed before ToArray, because disposal
                        // writes the final padded block; reading the buffer earlier would lose it.
                        cs.Write(data, 0, data.Length);
                    }
                    return encryptedStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Reverses EncryptForUser with the same per-user key and IV. Padding is checked and
        /// stripped when the CryptoStream is disposed, so data that does not decrypt cleanly
        /// usually fails there with a CryptographicException.
        /// </summary>
        public async Task<byte[]> DecryptForUser(byte[] data)
        {
            var keys = await GetKeysForCurrentUser();
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.Key = keys.Item1;
                aes.IV = keys.Item2;

                using (var decryptedStream = new System.IO.MemoryStream())
                {
                    var dec = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (var cs = new System.Security.Cryptography.CryptoStream(decryptedStream, dec, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return decryptedStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns the key and IV stored for CurrentUser, creating them on the first call. The
        /// fresh provider supplies a random key and IV that are written only through SetOnInsert,
        /// so an existing UserKey document is never overwritten. ReturnDocument.After returns the
        /// stored values, which are the new ones only when the upsert inserted.
        /// </summary>
        async Task<Tuple<byte[], byte[]>> GetKeysForCurrentUser()
        {
            // Encryption and decryption both require CurrentUser to be set first.
            if (CurrentUser == null)
                throw new KeepException(KeepExceptionMessages.CurrentUserNotSet);
            byte[] key = null;
            byte[] iv = null;
            using (var aes = new AesCryptoServiceProvider())
            {
                try
                {
                    key = aes.Key;
                    iv = aes.IV;
                    var filter = Builders<UserKey>.Filter.Eq(x => x.Id, CurrentUser.Id);
                    UserKey userKey = await UsersKeys.FindOneAndUpdateAsync(
                        filter,
                        Builders<UserKey>.Update
                            .SetOnInsert(x => x.Key, key)
                            .SetOnInsert(x => x.IV, iv),
                        new FindOneAndUpdateOptions<UserKey>
                        {
                            IsUpsert = true,
                            ReturnDocument = ReturnDocument.After
                        });
                    return Tuple.Create(userKey.Key, userKey.IV);
                }
                catch (Exception ex)
                {
                    // Any failure, including database errors, is logged and rethrown as a
                    // KeepException with the original exception kept as the inner exception.
                    Log.Error(ex, "Unexpected Exception in GetKeysForCurrentUser");
                    throw new KeepException(KeepExceptionMessages.UnexpectedGeneralException, ex.Message, ex);
                }
            }
        }

        #endregion

        #region Configuration



        /// <summary>
        /// Always matches on System, and on InstanceId only when one is given. SingleOrDefaultAsync
        /// returns null when nothing matches and throws when more than one document matches, which
        /// can happen when instanceId is omitted and several instances share a system.
        /// </summary>
        async Task<Configuration> GetConfigurationAsync(string system, ObjectId? instanceId = default)
        {
            FilterDefinition<Configuration> filter = Builders<Configuration>.Filter.Eq(x => x.System, system);
            if (instanceId != null)
            {
                filter = Builders<Configuration>.Filter.And(filter, Builders<Configuration>.Filter.Eq(x => x.InstanceId, instanceId));
            }
            return await Configurations.Find(filter)
                        .SingleOrDefaultAsync();
        }

        /// <summary>
        /// Upserts on the InstanceId and System pair. Only Setting is overwritten, and a new Id is
        /// generated only on insert. The argument is returned unchanged, so its Id is not refreshed
        /// from the database.
        /// </summary>
        async Task<Configuration> SetConfigurationAsync(Configuration configuration)
        {
            var filter = Builders<Configuration>.Filter.And(Builders<Configuration>.Filter.Eq(x => x.InstanceId, configuration.InstanceId),
                                                             Builders<Configuration>.Filter.Eq(x => x.System, configuration.System));
            var options = new UpdateOptions { IsUpsert = true };
            var update = Builders<Configuration>.Update.Set(x => x.Setting, configuration.Setting).SetOnInsert(x => x.Id, ObjectId.GenerateNewId());
            await Configurations.UpdateOneAsync(filter, update, options);
            return configuration;
        }

        /// <summary>
        /// Deletes at most one document matching InstanceId and System; finding no match is not an
        /// error. Any exception is rethrown as a KeepException carrying the exception type name and
        /// message.
        /// </summary>
        async Task RemoveConfigurationAsync(Configuration configuration)
        {
            try
            {
                var filter = Builders<Configuration>.Filter.And(Builders<Configuration>.Filter.Eq(x => x.InstanceId, configuration.InstanceId),
                                                                Builders<Configuration>.Filter.Eq(x => x.System, configuration.System));
                await Configurations.DeleteOneAsync(filter);
            }
            catch (Exception ex)
            {
                throw new KeepException(KeepExceptionMessages.CannotRemoveConfiguration,
                                        $"{ex.GetType().Name} - {ex.Message}");
            }
        }

        #endregion

        #region Visits
        public async Task SetHostForVisitAsync(string folderId, string id, string hostId)
        {
            // The current host, when there is one, is unlinked first.
            var current = (await SingleByIdAsync<Visit>(id, "Read")).ObjectLinks.SingleOrDefault(x => x.Relation == "Host");
            // SingleOrDefault throws if the visit carries more than one Host link.
            if (current != null)
                await RemoveLinkedObjectAsync<Visit, Person>(folderId, id, "Host", current.LinkedObjectId.ToString(), false);
            await AddLinkedObjectAsync<Visit, Person>(folderId, id, "Host", hostId);
        }

        /// <summary>
        /// The visit is read first; a visit without a Host link throws ObjectNotFound instead of
        /// returning null.
        /// </summary>
        public async Task<Person> GetHostForVisitAsync(string folderId, string id)
        {
            var visit = await SingleByIdAsync<Visit>(id, "Read");

            var hostId = visit.ObjectLinks.SingleOrDefault(x => x.Relation == "Host")?.LinkedObjectId;
            if (hostId == null)
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find host of Visit  Host Key dos not exist");
            return await SingleByIdAsync<Person>(hostId.Value, "Read");
        }

        public async Task AddAttendeeForVisitAsync(string folderId, string id, string attendeeId, string status = null)
        {
            // The visit is loaded with "Update" and the attendee with "Read" before any link is
            // added.
            var visit = await SingleByIdAsync<Visit>(id, "Update");
            var attendee = await SingleByIdAsync<Person>(attendeeId, "Read");

            // The same person cannot be linked twice as an attendee.
            if (visit.ObjectLinks.Any(x => x.LinkedObjectId == attendeeId.AsObjectId() && x.Relation == "Attendee"))
            {
                throw new KeepException(KeepExceptionMessages.UnableToUpdateObject, "Attendee already is on this visit");
            }

            // A null or empty status becomes Unconfirmed. Otherwise Enum.Parse matches names
            // case-sensitively, accepts numeric strings and throws ArgumentException for unknown
            // names.
            AttendeeStatus attendeeStatus = (string.IsNullOrEmpty(status)) ? AttendeeStatus.Unconfirmed :
                                                         (AttendeeStatus)Enum.Parse(typeof(AttendeeStatus), status);

            // The attendee status travels as BSON metadata on the link, which
            // SetVisitAttendeeStatusAsync later replaces.
            await AddLinkedObjectAsync<Visit, Person>(folderId: folderId, id: id, relation: "Attendee",
                linkedObjectId: attendeeId, isOneToOneRelation: false, metaData: new MetadataValue<AttendeeStatus>(attendeeStatus).ToBsonDocument());
        }

        public async Task RemoveAttendeeFromVisitAsync(string folderId, string id, string attendeeId)
        {
            // Uses the same non-one-to-one removal that SetHostForVisitAsync uses for hosts.
            await RemoveLinkedObjectAsync<Visit, Person>(folderId, id, "Attendee", attendeeId, false);
        }

        public async Task<IEnumerable<Person>> GetAttendeesForVisitAsync(string folderId, string id)
        {
            return await GetLinkedObjectsAsync<Person>(folderId, id, "Attendee");
        }

        public async Task SetVisitStatusAsync(string folderId, string id, VisitStatus status)
        {
            // The visit is loaded with "Update" before the write. The update then sets only Status
            // on the stored document.
            var visit = await SingleByIdAsync<Visit>(id, "Update");
            var filter = Builders<Visit>.Filter.Eq(x => x.Id, visit.Id);

            var update = Builders<Visit>.Update.Set(x => x.Status, status);
            await KeepObjects.OfType<Visit>().UpdateOneAsync(filter, update);
            return;
        }

        public async Task<Tuple<Visit, Person>> SetVisitAttendeeStatusAsync(string folderId, string id, string personId, AttendeeStatus status)
        {
            // Replaces the status metadata on the Attendee link and returns the tuple produced by
            // the helper.
            return await UpdateMetadataForLinkedObjectAsync<Visit, Person>(folderId, id, "Attendee", personId, new MetadataValue<AttendeeStatus>(status));
        }

        public async Task<IEnumerable<Visit>> GetVisitsAsync(string folderId, int? page = null, int? pageSize = 1000, DateTime? dateRangeStart = null, DateTime? dateRangeEnd = null)
        {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var filterList = new List<FilterDefinition<Visit>>();
            // Both range bounds are inclusive on StartingOn, and each is optional.
            if (dateRangeStart != null)
            {
                filterList.Add(Builders<Visit>.Filter.Gte(x => x.StartingOn, dateRangeStart.Value));
            }
            if (dateRangeEnd != null)
            {
                filterList.Add(Builders<Visit>.Filter.Lte(x => x.StartingOn, dateRangeEnd.Value));
            }

            // With no bounds, a null filter is passed and no extra condition is applied.
            var listFilter = filterList.Any() ? Builders<Visit>.Filter.And(filterList) : null;

            // This call differs from the visitor and host queries only in its fifth flag, which is
            // true here.
            var visits = await GetInFolderAsync<Visit>(Collections.KeepObjects, folderId,
                                                           false, false, true, true, true, listFilter);

            // Sorting happens before Skip and Limit, so pages follow StartingOn order.
            visits = visits.Sort(Builders<Visit>.Sort.Ascending(x => x.StartingOn));

            // Pages are zero-based: page 2 with pageSize 50 skips 100 and returns up to 50. A null
            // pageSize means 1000, and a null page returns every match with no limit.
            if (page != null)
                visits = visits.Skip(page.Value * (pageSize ?? 1000)).Limit(pageSize ?? 1000);

            return await visits.ToListAsync();
        }

        public async Task<IEnumerable<Visit>> GetVisitsForVisitorAsync(string folderId, string id, int? page, int? pageSize, DateTime? dateRangeStart, DateTime? dateRangeEnd)
        {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var filterList = new List<FilterDefinition<Visit>>();
            if (dateRangeStart != null)
            {
                filterList.Add(Builders<Visit>.Filter.Gte(x => x.StartingOn, dateRangeStart.Value));
            }
            if (dateRangeEnd != null)
            {
                filterList.Add(Builders<Visit>.Filter.Lte(x => x.StartingOn, dateRangeEnd.Value));
            }

            // ElemMatch requires one ObjectLinks element to satisfy both conditions at once, so
            // the same link must have Relation "Attendee" and the given id.
            filterList.Add(Builders<Visit>.Filter.ElemMatch(x => x.ObjectLinks,
                Builders<ObjectLink>.Filter.And(Builders<ObjectLink>.Filter.Eq(a => a.Relation, "Attendee"),
                                                Builders<ObjectLink>.Filter.Eq(a => a.LinkedObjectId, id.AsObjectId()))));

            var listFilter = filterList.Any() ? Builders<Visit>.Filter.And(filterList) : null;

            var visits = await GetInFolderAsync<Visit>(Collections.KeepObjects, folderId,
                                                           false, false, true, true, false, listFilter);

            visits = visits.Sort(Builders<Visit>.Sort.Ascending(x => x.StartingOn));

            if (page != null)
                visits = visits.Skip(page.Value * (pageSize ?? 1000)).Limit(pageSize ?? 1000);

            return await visits.ToListAsync();
        }

        public async Task<IEnumerable<Visit>> GetVisitsForHostAsync(string folderId, string id, int? page, int? pageSize, DateTime? dateRangeStart, DateTime? dateRangeEnd)
        {
            var folder = await SingleByIdAsync<Folder>(folderId, "Read");
            var filterList = new List<FilterDefinition<Visit>>();
            if (dateRangeStart != null)
            {
                filterList.Add(Builders<Visit>.Filter.Gte(x => x.StartingOn, dateRangeStart.Value));
            }
            if (dateRangeEnd != null)
            {
                filterList.Add(Builders<Visit>.Filter.Lte(x => x.StartingOn, dateRangeEnd.Value));
            }

            // ElemMatch requires one ObjectLinks element with Relation "Host" and this id
            // together; a separate link to the same id under another relation does not match.
            filterList.Add(Builders<Visit>.Filter.ElemMatch(x => x.ObjectLinks, 
                Builders<ObjectLink>.Filter.And(Builders<ObjectLink>.Filter.Eq(a => a.Relation, "Host"),
                                                Builders<ObjectLink>.Filter.Eq(a => a.LinkedObjectId, id.AsObjectId()))));

            var listFilter = filterList.Any() ? Builders<Visit>.Filter.And(filterList) : null;

            var visits = await GetInFolderAsync<Visit>(Collections.KeepObjects, folderId,
                                                           false, false, true, true, false, listFilter);

            visits = visits.Sort(Builders<Visit>.Sort.Ascending(x=>x.StartingOn));

            // Paging works as in GetVisitsAsync: zero-based pages, a default size of 1000, and no
            // limit when page is null.
            if (page != null)
                visits = visits.Skip(page.Value * (pageSize ?? 1000)).Limit(pageSize ?? 1000);

            return await visits.ToListAsync();
        }
        #endregion
    }
}
