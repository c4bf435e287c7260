using System;
using System.Collections.Generic;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    /// <summary>
    /// Converts stored BSON records back into the WebApi model types.
    /// </summary>
    public static class BsonHelpers
    {
        /// <summary>
        /// Converts a base64 encoded string to a <see cref="BsonDocument"/>.
        /// </summary>
        /// <param name="source">The source base64 encoded string.</param>
        /// <returns>A <see cref="BsonDocument"/> read from the decoded bytes in the source string.</returns>
        public static BsonDocument BsonBase64ToBsonDocument(this string source)
        {
            // Invalid base64 throws a FormatException before any BSON is read.
            return BsonSerializer.Deserialize<BsonDocument>(Convert.FromBase64String(source));
        }

        /// <summary>
        /// Converts a Bson <see cref="BsonDocument"/> to a <see cref="BaseInfo"/> object.
        /// </summary>
        /// <param name="document">The document to convert.</param>
        /// <returns><see cref="BaseInfo"/> or any derived type constructed from the document.</returns>
        public static BaseInfo ToBaseInfo(this BsonDocument document)
        {
            // A default is used only when a key is missing. An explicit BSON null makes AsString
            // throw, and CommonName is the only field that turns null into an empty string.
            var item = new BaseInfo
            {
                Key = document.GetValue("Key", BsonValue.Create(string.Empty)).AsString,
                CommonName = document.GetValue("CommonName", BsonValue.Create(string.Empty)).IsBsonNull ? string.Empty : document.GetValue("CommonName", BsonValue.Create(string.Empty)).AsString,
                InFolderHref = document.GetValue("InFolderHref", BsonValue.Create(string.Empty)).AsString,
                InFolderKey = document.GetValue("InFolderKey", BsonValue.Create(string.Empty)).AsString,
                Href = document.GetValue("Href", BsonValue.Create(string.Empty)).AsString,
                Links = document.GetValue("Links", BsonValue.Create(new BsonArray())).AsBsonArray.ToLinks(),
                ObjectLinks = document.GetValue("ObjectLinks", new BsonArray()).AsBsonArray.ToObjectLinkItems()
            };

            return item;
        }

        /// <summary>
        /// Creates a list of <see cref="WebApi.Model.Link"/>.
        /// </summary>
        /// <param name="source">An array of BsonValue items to be parsed into Links.</param>
        /// <returns><see cref="List{T}"/> of type <see cref="WebApi.Model.Link"/>.</returns>
        public static List<WebApi.Model.Link> ToLinks(this BsonArray source)
        {
            // Every element must hold a string Relation and an Anchor subdocument with string Href
            // and Text. Otherwise the indexer or the As-cast throws.
            return source
                .Select(element => new { element, relation = element["Relation"].AsString })
                .Select(e => new { e, anchor = new Anchor { Href = e.element["Anchor"]["Href"].AsString, Text = e.element["Anchor"]["Text"].AsString } })
                .Select(e => new Link { Anchor = e.anchor, Relation = e.e.relation })
                .ToList();
        }

        /// <summary>
        /// Creates a new array of <see cref="ObjectLinkItem"/> based on the values of <paramref name="document"/>.
        /// </summary>
        /// <param name="document">The Bson arrya to be created from.</param>
        /// <returns><see cref="ObjectLinkItem"/> array containing all the arrays elements.</returns>
        public static ObjectLinkItem[] ToObjectLinkItems(this BsonArray document)
        {
            // All five keys must exist on each item, or the indexer throws. An explicit null
            // becomes an empty string, or an empty byte array for MetaDataBson.
            return document.Select(item => new ObjectLinkItem
            {
                Href = item["Href"].IsBsonNull ? string.Empty : item["Href"].AsString,
                LinkedObjectKey = item["LinkedObjectKey"].IsBsonNull ? string.Empty : item["LinkedObjectKey"].AsString,
                CommonName = item["CommonName"].IsBsonNull ? string.Empty : item["CommonName"].AsString,
                Relation = item["Relation"].IsBsonNull ? string.Empty : item["Relation"].AsString,
                MetaDataBson = item["MetaDataBson"].IsBsonNull ? new byte[0] : item["MetaDataBson"].AsByteArray
            }).ToArray();
        }

        private static string[] ToStringArray(this BsonArray array)
        {
            string[] result = new string[array.Count];
            for (var i = 0; i < array.Count; i++)
            {
                result[i] = array[i].AsString;
            }

            return result;
        }

        /// <summary>
        /// Converts a Bson <see cref="BsonDocument"/> to a <see cref="PersonInfo"/> object.
        /// </summary>
        /// <param name="document">The document to convert.</param>
        /// <returns><see cref="PersonInfo"/> or any derived type constructed from the document.</returns>
        public static PersonInfo ToPersonInfo(this BsonDocument document)
        {
            // Only the BaseInfo fields are copied. Person-specific properties keep their defaults.
            var item = new PersonInfo();

            var baseInfo = ToBaseInfo(document);

            item.Key = baseInfo.Key;
            item.CommonName = baseInfo.CommonName;
            item.InFolderHref = baseInfo.InFolderHref;
            item.InFolderKey = baseInfo.InFolderKey;
            item.Href = baseInfo.Href;
            item.Links = baseInfo.Links;
            item.ObjectLinks = baseInfo.ObjectLinks;

            return item;
        }
    }
}
