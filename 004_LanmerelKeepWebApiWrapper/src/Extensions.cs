/*
 * Conversion helpers: binary BSON through Newtonsoft's BsonDataWriter and BsonDataReader, with an
 * optional Base64 wrapper; parsing into MongoDB BsonDocument and typed objects; JSON round trips
 * between GenericInfo types; a null guard; and lookup of an enum value's description.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using Lanmerel.Keep.WebApi.Model;
using System.ComponentModel;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public static class Extensions
    {
        /// <summary>
        /// The bytes are taken from the memory stream while the writer is still open, after
        /// Serialize has written the whole document.
        /// </summary>
        public static string ToBsonAsBase64(this object source)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BsonDataWriter(ms))
            {
                new JsonSerializer().Serialize(writer, source);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static BsonDocument ToBsonDocumentFromBase64(this string source)
        {
            // Base64 is decoded first, so invalid text throws FormatException from Convert before
            // the MongoDB driver reads the bytes as a document.
            return BsonSerializer.Deserialize<BsonDocument>(Convert.FromBase64String(source));
        }

        public static byte[] ToBson(this object source)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BsonDataWriter(ms))
            {
                new JsonSerializer().Serialize(writer, source);
                return ms.ToArray();
            }
        }

        public static T FromBson<T>(this byte[] bson)
        {
            using (var ms = new MemoryStream(bson))
            using (var reader = new BsonDataReader(ms))
            {
                return new JsonSerializer().Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// The second argument only lets the compiler infer T from an example, such as an anonymous
        /// object. Its value is never read.
        /// </summary>
        public static T FromBsonAnonymousType<T>(this byte[] bson, T type)
        {
            return bson.FromBson<T>();
        }

        /// <summary>
        /// Returns the value unchanged, so the check can be chained inline, for example field =
        /// arg.ThrowIfNull(nameof(arg)).
        /// </summary>
        internal static T ThrowIfNull<T>(this T value, string name) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(name);
            return value;
        }

        /// <summary>
        /// BSON to Object serializer
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bsonString">String containing BSON</param>
        /// <param name="type">An object of the expected type, only used for easier programming, not used in code.</param>
        /// <returns></returns>
        public static T BsonStringToObject<T>(this string bsonString, T type = null) where T : class
        {
            // BsonDocument.Parse reads JSON text, and the document is then mapped onto T by the
            // MongoDB serializer. The type argument only helps inference.
            return BsonSerializer.Deserialize<T>(BsonDocument.Parse(bsonString));
        }

        #region Custom GenericInfo helpers

        public static GenericInfo ToGeneric(this GenericInfo derivedInstance)
        {
            // The JSON round trip produces a new GenericInfo object, not the derived instance,
            // with whatever GenericInfo's deserialization takes from the derived instance's JSON.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<GenericInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(derivedInstance));
        }

        public static T To<T>(this GenericInfo genericInfo)
            where T : GenericInfo
        {
            // The inverse round trip: the JSON of the GenericInfo is deserialized as T, and
            // members absent from that JSON keep T's defaults.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(genericInfo));
        }

        /// <summary>
        /// Pulls the description from the corresponding enumerated value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumValue">The enumerated value</param>
        /// <returns>If it exists, the string corresponding to the enumerated description property. Otherwise, the string corresponding to the enumerated value name is returned.</returns>
        public static string GetDescription<T>(this T enumValue) where T : struct, IConvertible
        {
            // A non-enum struct returns an empty string rather than throwing.
            if (!typeof(T).IsEnum)
            {
                return "";
            }

            string returnValue = enumValue.ToString();

            // A value with no single named member, such as an undefined number like 5, has a
            // ToString of "5". GetField then finds nothing and that text is returned.
            var enumField = enumValue.GetType().GetField(enumValue.ToString());
            if (enumField != null)
            {
                // Only the first DescriptionAttribute found is used.
                var attributes = (DescriptionAttribute[])enumField.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    returnValue = attributes[0].Description;
                }
            }

            return returnValue;
        }

        #endregion Custom GenericInfo helpers
    }
}
