  /*
   * Holds an access token string with its expiry time and the instance scope it belongs to, keyed
   * by an ObjectId.
   */
  using MongoDB.Bson;
  using MongoDB.Bson.Serialization.Attributes;

  using System;
  using System.Net.Http;

  namespace Lanmerel.Keep.Origo
  {
    public class OrigoAccessToken
    {
      #region Properties

      public ObjectId Id { get; set; }
      public DateTime ExpiresOn { get; set; }
      public ObjectId InstanceScopeId { get; set; }
      public string AccessToken { get; set; }

      #endregion

    }
  }
