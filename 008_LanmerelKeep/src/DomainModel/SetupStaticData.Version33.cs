/*
 * Reads the KeepObjects index list once, drops each matching index by name and logs each drop,
 * then records build 33.
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        /// <summary>
        /// Drops every index that includes Monikers.0.Nickname (the positional path Version32's
        /// indexes name), whatever its other keys.
        /// </summary>
        public static async Task Version33()
        {
            Log.Information("Applying Version 33");

            Log.Information("Dropping monikers unique key,  We implemented client side nickname assignment and it is insufficient to solve our problems");

            // The whole list is read into memory before the loop, so the drops run after the
            // listing cursor is done.
            var indexes = (await Repository.KeepObjects.Indexes.ListAsync()).ToList();
            foreach (var item in indexes)
            {
                // Each listed index is a document whose "key" field holds its key paths and whose
                // "name" field holds its name. Contains checks only path names, so key order and
                // direction don't matter.
                var keys = item["key"].AsBsonDocument;
                if (keys.Contains("Monikers.0.Nickname"))
                {
                    Log.Information("Dropping monikers index of {index}", item["name"].AsString);
                    await Repository.KeepObjects.Indexes.DropOneAsync(item["name"].AsString);
                }
            }

            await UpdateToBuild(33);
        }
    }
}
