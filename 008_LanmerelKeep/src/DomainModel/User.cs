/*
 * A credential for logging in. It holds a username, a salted password hash, lockout and activity
 * state, and group memberships stored as MemberOf object links. Before the user is inserted, a
 * username is required, and the same name in any letter case is refused within the target folder's
 * instance scope. A salt is generated only if none was given. InGroup adds a membership link
 * without creating a duplicate.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public class User : Credential
    {
        public string Username { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public string EncodedSecret { get; set; }
        /// <summary>
        /// Rebuilt from ObjectLinks on each read and not stored in BSON, so memberships are changed
        /// through ObjectLinks, as InGroup does.
        /// </summary>
        [BsonIgnore]
        public ObjectId[] MemberOf { get { return ObjectLinks.Where(x => x.Relation == "MemberOf").Select(x => x.LinkedObjectId).ToArray(); } }
        public bool MustChangePassword { get; set; }
        public bool CannotChangePassword { get; set; }
        public bool IsLockedOut { get; set; }
        public bool IsDisabled { get; set; }
        public int FailedLoginCount { get; set; }
        public DateTime? LastFailedOn { get; set; }
        public DateTime LastLoginOn { get; set; }
        public DateTime LastActivityOn { get; set; }
        public DateTime LastPasswordChange { get; set; }
        public ICollection<PasswordHistory> PasswordHashHistory { get; set; } = new List<PasswordHistory>();
        public PasswordPolicy PasswordPolicy { get; set; }
        public bool AcceptedEULA { get; set; }

        public override async Task BeforeAdd(Repository repository)
        {
            if (string.IsNullOrEmpty(Username)) { throw new KeepException(KeepExceptionMessages.UsernameCannotBeNull, "Username cannot be null."); }
            // SingleAsync throws if InFolderId matches no folder, so the user has to be placed in
            // an existing folder.
            var currentScope = (await Repository.QueryFor<Folder>().SingleAsync(x => x.Id == InFolderId)).InstanceScopeId; //scope of folder where user is being placed, not the scope of the user thats created
            var toTest = Username.ToLower();

            // Both sides are lowercased, so "Alice" and "alice" collide, but users in other scopes
            // can reuse the name.
            var exists = await Repository.QueryFor<User>().AnyAsync(x => x.Username.ToLower() == toTest && x.InstanceScopeId == currentScope);
            if (exists) { throw new KeepException(KeepExceptionMessages.CannotInsertDuplicateUser, string.Format("Username {0} already exists.", Username)); }

            // A salt supplied by the caller is kept; only a null or empty one is replaced.
            if (string.IsNullOrEmpty(PasswordSalt))
            {
                PasswordSalt = Repository.GenerateSaltAsBase64String();
            }
        }

        /// <summary>
        /// Returns this so calls can be chained, as in user.InGroup(a).InGroup(b). Adding the same
        /// group twice still leaves one link.
        /// </summary>
        public User InGroup(Group group)
        {
            // The link stores only the group's Id, so a group that still has ObjectId.Empty is
            // refused rather than linked.
            if (group.Id == ObjectId.Empty)
            {
                throw new KeepException(KeepExceptionMessages.GroupDoesNotExist);
            }
            if (ObjectLinks.Any(x => x.Relation == "MemberOf" && x.LinkedObjectId == group.Id))
            {
                // already a member
                return this;
            }
            ObjectLinks.Add(group.AsObjectLink("MemberOf"));
            return this;
        }
    }
}
