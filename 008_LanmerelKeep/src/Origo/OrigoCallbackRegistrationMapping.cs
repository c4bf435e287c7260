  /*
   * Stores a customer id paired with a location string, identified by an ObjectId, as a plain
   * persisted record.
   */
  using MongoDB.Bson;
  using MongoDB.Bson.Serialization.Attributes;

  using System.Net.Http;

  namespace Lanmerel.Keep.Origo
  {
    public class OrigoCallbackRegistrationMapping
    {
      #region Properties

      public ObjectId Id { get; set; }

      public string CustomerId { get; set; }

      public string Location { get; set; }

      #endregion

    }
  }
