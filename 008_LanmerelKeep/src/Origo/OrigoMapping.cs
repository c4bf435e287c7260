  /*
   * Records a snapshot of data for a person and an instance scope, taken at a given time. The data
   * is one of several shapes that share a numeric id. OrigoMapping holds an OrigoDataBase, and the
   * user, credential and invitation subclasses each add their own fields.
   */
  using MongoDB.Bson;
  using MongoDB.Bson.Serialization.Attributes;

  using System;
  using System.Net.Http;

  namespace Lanmerel.Keep.Origo
  {
    public class OrigoMapping
    {
      #region Properties

      public ObjectId Id { get; set; }
      public ObjectId PersonId { get; set; }
      public ObjectId InstanceScopeId { get; set; }
      public DateTime AsAt { get; set; }
      public OrigoDataBase OrigoData { get; set; }

      #endregion

    }

    /// <summary>
    /// Marking the base as root and listing the three subclasses lets the BSON serializer write a
    /// discriminator, so OrigoData is read back as the right subclass.
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(OrigoUser), typeof(OrigoCredential), typeof(OrigoUserInvitation))]
    public class OrigoDataBase
    {
      #region Properties

      /// <summary>
      /// A 64-bit numeric id shared by all three subclasses.
      /// </summary>
      public Int64 id { get; set; }

      #endregion
    }

    public class OrigoUser : OrigoDataBase
    {

      #region Properties

      public string externalId { get; set; }
      public OrigoName name { get; set; }
      public OrigoValue[] emails { get; set; }
      public string status { get; set; }

      #endregion
    }

    public class OrigoValue
    {
      public string value { get; set; }
    }

    public class OrigoName
    {
      public string familyName { get; set; }
      public string givenName { get; set; }
    }

    public class OrigoUserInvitation : OrigoDataBase
    {
      public string invitationCode { get; set; }
      public string status { get; set; }
      public DateTime createdDate { get; set; }
      public DateTime expirationDate { get; set; }
    }

    public class OrigoCredential : OrigoDataBase
    {
      public string partNumber { get; set; }
      public string partnumberFriendlyName { get; set; }
      public string status { get; set; }
      public string credentialType { get; set; }
      public string cardNumber { get; set; }
      public DateTime activeOn { get; set; }
      public DateTime expiresOn { get; set; }
    }
  }
