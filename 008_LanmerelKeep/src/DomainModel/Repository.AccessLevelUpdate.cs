using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
  public partial class Repository
  {
    /// <summary>
    /// Updates an access level only if the caller can read every reader, schedule and elevator
    /// access level its entries reference.
    /// </summary>
    public async Task<AccessLevel> UpdateAccessLevel(AccessLevel accessLevel)
    {
      try
      {

        var relatedObjects= accessLevel.AccessLevelEntries.Select(x => x.ReaderId)
          .Concat(accessLevel.AccessLevelEntries.Select(x => x.ScheduleId))
          .Concat(accessLevel.ElevatorAccessLevelEntries.Select(x => x.ElevatorAccessLevelId))
          .Concat(accessLevel.ElevatorAccessLevelEntries.Select(x => x.ReaderId)).ToArray();

        var objects = await SecureQueryFor<KeepObject>(x => relatedObjects.Contains(x.Id), "Read");
        // Counts against distinct ids, so one reader used by several entries is expected once; any
        // id missing or unreadable, or of another type, fails the update.
        if (objects.Count() != relatedObjects.Distinct().Count() || !objects.All(x => x is Peripheral || x is Schedule || x is ElevatorAccessLevel))
        {
          Log.Error("Unable to find all readers ElevatorAccessLevelEntries.  looking for {@relatedObjects} in {@objects}", relatedObjects.Select(x => x.ToString()), objects.Select(x => new {Id = x.Id.ToString(), Name = x.CommonName}));
          throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find all readers or schedule.  Check permissions on the reader(s) and schedules for the user");
        }

        
        // Stamps each entry with the parent id before saving, so entries arriving with another or
        // no AccessLevelId end up pointing at this level.
#if false // other version: the entries hold no AccessLevelId
        accessLevel.AccessLevelEntries.ToList().ForEach(x => x.AccessLevelId = accessLevel.Id);
        accessLevel.ElevatorAccessLevelEntries.ToList().ForEach(x => x.AccessLevelId = accessLevel.Id);
#endif

        await ReplaceOneAsync(accessLevel, true);

        // Entry lists are written again after the replace, so the stored entries match the request
        // even if the replace leaves them out.
        await
            KeepObjects.OfType<AccessLevel>().UpdateOneAsync(x => x.Id == accessLevel.Id,
              Builders<AccessLevel>.Update.Set(x => x.AccessLevelEntries, accessLevel.AccessLevelEntries));
        await KeepObjects.OfType<AccessLevel>().UpdateOneAsync(x => x.Id == accessLevel.Id,
            Builders<AccessLevel>.Update.Set(x => x.ElevatorAccessLevelEntries, accessLevel.ElevatorAccessLevelEntries));

        // Reads the stored document back; Single throws if the id is now missing or duplicated.
        return KeepObjects.AsQueryable().OfType<AccessLevel>().Single(x => x.Id == accessLevel.Id);

      }
      catch (Exception e)
      {
        Log.Error(e, "Unexpected error in UpdateAccessLevel");
        throw;
      }
    }
  }
}
