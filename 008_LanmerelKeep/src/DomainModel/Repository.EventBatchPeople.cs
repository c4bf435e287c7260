/*
 * Finds the people linked to one batch's events. It reads the folder's instance scope, then finds
 * the event type object tied to the app whose ApiKey is "KeepApi". Matching events have their
 * object links unwound, person links grouped into distinct ids, and each id joined to the objects
 * collection and deserialized as a Person.
 */
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
  public partial class Repository
  {
    #region Person Qualifiers
    public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Person>> RelatedPersons(string folderId, string batchId)
    {
      // Only the folder's InstanceScopeId is used, to keep events to this folder's scope.
      var dresses = await SingleByIdAsync<Folder>(folderId, "Read");

      // SingleAsync throws unless exactly one app matches.
      var keepApi = await Repository.KeepObjects.OfType<App>()
        .Find(Builders<App>.Filter.And(Builders<App>.Filter.Eq(x => x.ApiKey, "KeepApi"),
          Builders<App>.Filter.Eq("_t", "App"))).SingleAsync();

      // The event type must share the app's folder, link to the app and carry the ObjectMod
      // moniker; SingleAsync throws unless exactly one object matches.
      var eventObject = await KeepObjects.Find(x => x.InFolderId == keepApi.InFolderId && x.ObjectLinks.Any(l => l.Relation == "App" && l.LinkedObjectId == keepApi.Id) && x.Monikers.Any(m => m.Namespace == "KeepApiEvents" && m.Nickname == "ObjectMod")).SingleAsync();

      // $group means a person linked by several events comes out once; $lookup yields an empty
      // array when no object has that id.
      var cursor = await Events
        .Aggregate<BsonDocument>(new[] {
          new BsonDocument {{"$match", new BsonDocument {{"EventData.BatchId", batchId}, {"InstanceScopeId",  dresses.InstanceScopeId }, { "EventTypeId", eventObject.Id } } } },
          new BsonDocument { { "$unwind", "$ObjectLinks" } },
          new BsonDocument { { "$match", new BsonDocument { { "ObjectLinks.Relation", "Person" } } } },
          new BsonDocument { { "$group", new BsonDocument { { "_id", "$ObjectLinks.LinkedObjectId" } } } },
          new BsonDocument { { "$lookup", new BsonDocument { {"from", KeepObjectsCollectionName}, {"localField", "_id" }, {"foreignField","_id"}, {"as","Person"} } } },
      }).ToListAsync();
      
      
      // Skips links whose person was not found by the lookup (empty Person array).
      return cursor.Where(x => x["Person"].AsBsonArray.Count > 0).Select(x => BsonSerializer.Deserialize<Person>(x["Person"][0].AsBsonDocument.ToJson()));
    }



    #endregion Person Qualifiers
  } //end class
} //end namespace
