/*
 * Extension that decodes Base64 text into raw BSON bytes and deserializes them into a
 * BsonDocument; malformed Base64 throws FormatException.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
namespace Lanmerel.Keep.Scanner.Helpers
{
    public static class BsonHelper
    {
        public static BsonDocument BsonBase64ToBsonDocument(this string source)
        {
            var bytes = Convert.FromBase64String(source);
            return BsonSerializer.Deserialize<BsonDocument>(bytes);
        }
    }
}
