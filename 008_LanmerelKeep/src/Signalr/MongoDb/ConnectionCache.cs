  /*
   * Keeps client connection records in a MongoDB collection through static state that all callers
   * share. The static constructor opens the client from the global config connection string before
   * any method runs. Upsert writes or replaces a record by its connection id, and remove and get
   * each act on one id. The filtered query returns the ids of connections whose instance filter is
   * in the given set and whose app filter is unset or matches.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using JsonConfig;

  using MongoDB.Bson;
  using MongoDB.Bson.Serialization.Attributes;
  using MongoDB.Driver;

  namespace Signalr.MongoDb
  {
    public static class ConnectionCache
    {

      #region Constructors

      static ConnectionCache()
      {
        MongoClient = new MongoClient(Config.Global.ConnectionString);
        Database    = MongoClient.GetDatabase("Signalr");
        Connections = Database.GetCollection<Connection>("connections");
      }

      #endregion

      #region Properties

      private static IMongoClient        MongoClient { get; }
      private static IMongoDatabase      Database    { get; }

      private static IMongoCollection<Connection> Connections { get; }

      #endregion

      #region Methods

      public static async Task<bool> UpsertConnectionAsync(string connectionId, ObjectId userId, ObjectId instanceFilterId, ObjectId? appFilterId = null, string clientAppId = null)
      {
        var connection = new Connection
        {
          Id               = connectionId,
          UserId           = userId,
          InstanceFilterId = instanceFilterId,
          AppFilterId      = appFilterId,
          LastModified     = DateTime.UtcNow,
          ClientAppId      = clientAppId
        };

        // With IsUpsert, ReplaceOne inserts when no document has this id and otherwise overwrites
        // the whole document, so LastModified is refreshed on every call.
        var result = await Connections.ReplaceOneAsync(x => (x.Id == connection.Id), connection, new UpdateOptions { IsUpsert = true });

        // True only when a new document was inserted; replacing an existing one returns false.
        return result.UpsertedId != null;
      }

      public static async Task<bool> RemoveConnectionAsync(string connectionId)
      {
        var result = await Connections.DeleteOneAsync(x => x.Id == connectionId);

        // False when no document had this id.
        return result.DeletedCount == 1;
      }

      public static async Task<Connection> GetConnectionAsync(string connectionId)
      {
        // Yields null when the id is absent.
        return await Connections.Find(x => (x.Id == connectionId)).SingleOrDefaultAsync();
      }

      public static async Task<IList<string>> GetConnectionsAsync(ObjectId[] folderIds, ObjectId appFilterId)
      {
        {
          var filter = Builders<Connection>.Filter.In(x => x.InstanceFilterId, folderIds);

          // A null AppFilterId matches any app, so those connections are returned for every
          // appFilterId.
          filter = Builders<Connection>.Filter.And(
                                                    filter,
                                                    Builders<Connection>.Filter.Or(
                                                                                    Builders<Connection>.Filter.Eq(x => x.AppFilterId, null),
                                                                                    Builders<Connection>.Filter.Eq(x => x.AppFilterId, appFilterId)));

          return await Connections.Find(filter).Project(x => x.Id).ToListAsync();
        }
      }
      #endregion

    }
  }
