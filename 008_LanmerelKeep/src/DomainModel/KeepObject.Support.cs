/*
 * Plain data shapes embedded in stored objects: per-application metadata, monikers, notes, links
 * between objects, locks, regions and server mail settings. They carry no behaviour of their own.
 * KeepObject holds arrays of Metadata, Moniker and Note and a collection of ObjectLink. Its
 * InstanceScopeId, ResourceInstanceId and GetRelation find a link by its Relation string.
 */
using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class Metadata
    {
        public String Application { get; set; }
        public BsonDocument Values { get; set; }
    }

    public class Moniker
    {
        public String Namespace { get; set; }
        public String Nickname { get; set; }
    }

    public class Note
    {

        public ObjectId Key { get; set; }
        public DateTime CreatedOn { get; set; }
        public ObjectLink User { get; set; }
        public String NoteText { get; set; }
    }

    public class ObjectLink
    {
        public ObjectId LinkedObjectId { get; set; }
        public String CommonName { get; set; }
        /// <summary>
        /// Matched by exact string equality. KeepObject looks links up with SingleOrDefault, so two
        /// links with the same Relation on one object make those lookups throw.
        /// </summary>
        public String Relation { get; set; }
        public BsonDocument Metadata { get; set; }
    }

    /// <summary>
    /// Repository lock methods return and release instances of this type, as Schedule.BeforeAdd
    /// does.
    /// </summary>
    public class ObjectLock
    {
        public ObjectId Id { get; set; }
        public DateTime ExpiresOn { get; set; }
        public ObjectId FolderId { get; set; }
        public ObjectId ExistingObject { get; set; }
        public String Type { get; set; }
    }

    /// <summary>
    /// This class defines a Region, it is the preferred way to organize KeepObject instances
    /// Currently, it is only used on <see cref="LocalArea">LocalAreas</see>
    /// </summary>
    public class Region
    {
        public int Code { get; set; }
        public string CommonName { get; set; }
    }

    public class ServerSettings
    {
        /// <summary>
        /// A string key, unlike the ObjectId keys of the other stored types.
        /// </summary>
        public string Id { get; set; }

        public SmtpSettings SmtpSettings { get; set; }

        /// <summary>
        /// SMTP or Aws
        /// </summary>
        public string SmtpProvider { get; set; }
    }

    public class SmtpSettings
    {
        public string SmtpHost { get; set; }
        public int Port { get; set; }
        public SecureSocketOptions SecureSocketOptions { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FromName { get; set; }
        public string FromAddress { get; set; }
    }
}
