  /*
   * Holds one client connection record as stored in MongoDB, keyed by its string connection id.
   */
  using System;

  using MongoDB.Bson;
  using MongoDB.Bson.Serialization.Attributes;
  using MongoDB.Driver;

  namespace Signalr.MongoDb
  {
    public class Connection
    {
      #region Properties

      public string   Id               { get; set; }
      public ObjectId UserId           { get; set; }
      public ObjectId InstanceFilterId { get; set; }
      /// <summary>
      /// Null means the connection is not tied to one app, so the filtered query in ConnectionCache
      /// matches it for any app.
      /// </summary>
      public ObjectId? AppFilterId { get; set; }
      public DateTime LastModified     { get; set; }
      public string   ClientAppId      { get; set; }

      #endregion

    }
  }
