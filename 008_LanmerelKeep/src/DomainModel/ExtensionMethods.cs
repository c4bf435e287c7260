using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FastMember;
using Lanmerel.Keep.AwsClient;

namespace Lanmerel.Keep.DomainModel
{
    public static class EnumerableHelpers
    {
        /// <summary>
        /// Like Enumerable.Range but for longs; the last value, start + count - 1, must not pass
        /// Int32.MaxValue. Example: start 10, count 3 gives 10, 11, 12.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<long> Range(long start, long count)
        {
            long max = start + count - 1;
            // Checked eagerly here so a bad count throws at the call, not on first enumeration.
            if (count < 0 || max > Int32.MaxValue) throw new ArgumentOutOfRangeException("count");
            return RangeIterator(start, count);
        }

        private static System.Collections.Generic.IEnumerable<long> RangeIterator(long start, long count)
        {
            for (var i = 0; i < count; i++)
                yield return start + i;
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Smallest number in startingAt through startingAt + length - 1 that is not in numbers.
        /// Example: numbers {1,2,4}, start 1, length 5 gives 3.
        /// </summary>
        public static int NextAvailable(this System.Collections.Generic.IEnumerable<int> numbers, int startingAt, int length)
        {
            var available = Enumerable.Range(startingAt, length).Where(x => !numbers.Contains(x)).ToList();
            if (available.Any()) return available.Min();
            // Thrown when every number in the range is taken, or when length is zero.
            throw new ArgumentOutOfRangeException();
        }

        public static bool IsAny<T>(this System.Collections.Generic.IEnumerable<T> data)
        {
            // True only for a non-null sequence with at least one item.
            return (data != null) && data.Any();
        }

        /// <summary>
        /// Parses a string into an ObjectId; a null or malformed string throws KeepException with
        /// ArgumentNotAnObjectId.
        /// </summary>
        public static ObjectId? AsNullableObjectId(this string id) =>
            string.IsNullOrEmpty(id) ? (ObjectId?)null : id.AsObjectId();

        /// <summary>
        /// Whether the object is of the named type or derives from it.
        /// </summary>
        public static bool IsA(this KeepObject keepObject, string typeName)
        {
            for (var t = keepObject?.GetType(); t != null; t = t.BaseType)
                if (t.Name == typeName) return true;
            return false;
        }

        public static T AsType<T>(this KeepObject keepObject) where T : KeepObject => (T)keepObject;

        /// <summary>
        /// A separate copy of a stored object from its BSON.
        /// </summary>
        public static T DeserializeDocumentWithId<T>(BsonDocument document) =>
            MongoDB.Bson.Serialization.BsonSerializer.Deserialize<T>(document);

        public static KeepObject DeserializeKeepObjectById(MongoDB.Driver.IMongoCollection<KeepObject> collection, string id)
        {
            var oid = id.AsObjectId();
            return MongoDB.Driver.IFindFluentExtensions.SingleOrDefault(MongoDB.Driver.IMongoCollectionExtensions.Find(collection, x => x.Id == oid));
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; 0 for no value.
        /// </summary>
        public static long ToEpochTime(DateTime? dateTime) =>
            dateTime.HasValue ? (long)(dateTime.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds : 0;

        public static T DeserializeFromXml<T>(this System.Xml.Linq.XDocument document)
        {
            using (var reader = document.CreateReader())
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static ObjectId AsObjectId(this string id)
        {
            ObjectId o;
            if (ObjectId.TryParse(id, out o))
            {
                return o;
            }
            throw new KeepException(KeepExceptionMessages.ArgumentNotAnObjectId, $"Unable to parse {id} as an ObjectId");
        }

        /// <summary>
        /// bson document contains the data to perform replacement from
        /// Input template string must contain placeholders in the following format:
        /// Each placeholder must be denoted by {} curly brackets
        /// The contents of the curly brackets will be used as indexes for replacing into the template string
        /// </summary>
        /// <param name="template">placeholders are delimited with {}</param>
        /// <param name="data">bsondocument containting values for replacement</param>
        public static string ReplacePlaceholders(this string template, BsonDocument data, TimeZoneInfo  timezoneInfo = null)
        {
            // A null template is returned as null.
            if (template != null)
            {
                // Placeholder names may hold word characters, '+' and '.', with dots marking
                // nested fields. Example: "{Device.Name}" reads data["Device"]["Name"].
                var expression = new Regex("{([\\w+\\.]*)}");
                // A missing field, or one stored as null, becomes an empty string; other values
                // use their ToString form.
                template = expression.Replace(template, match => GetPath(data, match.Groups[1].Value, timezoneInfo) is BsonNull ? string.Empty : GetPath(data, match.Groups[1].Value, timezoneInfo).ToString());
            }
            return template;
        }


        /// <summary>
        /// Walks a dotted path through nested documents; throws when a step is neither a document nor null.
        /// </summary>
        public static BsonValue GetPath(this BsonValue bson, string path, TimeZoneInfo timezoneInfo = null)
        {
            if (bson.BsonType != BsonType.Document)
                throw new Exception("Not a doc");
            var d = bson.AsBsonDocument;
            var segments = path.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // An empty path, or one made only of dots, returns the whole document.
            if (segments.Length == 0)
                return d;

            // A missing field, or one stored as null (also one the path goes through), returns
            // BsonNull, which ReplacePlaceholders turns into an empty string.
            if (!d.Contains(segments[0]) || d[segments[0]].IsBsonNull)
                return BsonNull.Value;

            if (segments.Length > 1)
                return GetPath(d[segments[0]], string.Join(".", segments.Skip(1)), timezoneInfo);

            // Date values are shown in the given time zone as short date plus long time text; with
            // no zone the raw BSON value is returned.
            if (d[segments[0]].IsValidDateTime && timezoneInfo != null)
            {
                var converted = TimeZoneInfo.ConvertTimeFromUtc(d[segments[0]].ToUniversalTime(), timezoneInfo);
                return $"{converted.ToShortDateString()} {converted.ToLongTimeString()}";
            }
            return d[segments[0]];
        }


        public static BsonDocument ToBsonDocumentFromBase64(this string source)
        {
            // Input must be Base64 text of a BSON document; bad Base64 throws FormatException.
            return BsonSerializer.Deserialize<BsonDocument>(Convert.FromBase64String(source));
        }


        /// <summary>
        /// Renders a filter to BSON with the default serializer for T.
        /// </summary>
        public static BsonDocument RenderToBsonDocument<T>(this FilterDefinition<T> filter)
        {
            var serializerRegistry = BsonSerializer.SerializerRegistry;
            var documentSerializer = serializerRegistry.GetSerializer<T>();
            return filter.Render(documentSerializer, serializerRegistry);
        }

        public static BsonDocument RenderToBsonDocument<T>(this UpdateDefinition<T> filter)
        {
            var serializerRegistry = BsonSerializer.SerializerRegistry;
            var documentSerializer = serializerRegistry.GetSerializer<T>();
            return filter.Render(documentSerializer, serializerRegistry).AsBsonDocument;
        }

        /// <summary>
        /// Copies into a new T each member T has by name; the source type must have every one of
        /// them, or the accessor throws.
        /// </summary>
        public static T TruncateTo<T>(this KeepObject source) where T : KeepObject, new()
        {
            var sourceAccessor = TypeAccessor.Create(source.GetType());

            var targetAccessor = TypeAccessor.Create(typeof(T));

            var result = new T();

            foreach (var member in targetAccessor.GetMembers())
            {
               targetAccessor[result, member.Name] = sourceAccessor[source, member.Name];
            }
            return result;
        }


        /// <summary>
        /// Returns a random 64-bit unsigned integer.
        /// </summary>
        /// <returns>
        /// A 64-bit unsigned integer that is greater than or equal to 0.
        /// </returns>
        public static ulong NextULong(this Random rng)
        {
            // Eight random bytes cover all 64 bits, so every ulong value can occur.
            var bytes = new Byte[8];
            rng.NextBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Returns a nonnegative random number less than the specified maximum.
        /// </summary>
        /// <param name="max">The exclusive upper bound of the random number returned. max cannot be negative.</param>
        /// <param name="inclusiveUpperBound">If true, the generated number may be equal to max. False by default.</param>
        /// <returns>
        /// A 64-bit unsigned integer that is greater than or equal to 0, and less than <paramref name="max"/>, unless <paramref name="inclusiveUpperBound"/> is true, in which case the <paramref name="max"/> is also a possible result.
        /// </returns>
        public static ulong NextULong(this Random rng, ulong max, bool inclusiveUpperBound = false)
        {
            return NextULong(rng, 0, max, inclusiveUpperBound);
        }

        /// <summary>
        /// Returns a nonnegative random number within a specified range.
        /// </summary>
        /// <param name="min">The inclusive lower bound of the random number returned.</param>
        /// <param name="max">The exclusive upper bound of the random number returned unless <paramref name="inclusiveUpperBound"/> is true.</param>
        /// <param name="inclusiveUpperBound">If true, the generated number may be equal to max. False by default.</param>
        /// <returns>
        /// A 64-bit unsigned integer that is greater than or equal to <paramref name="min"/> and less than <paramref name="max"/>, unless <paramref name="inclusiveUpperBound"/> is true, in which case the <paramref name="max"/> is also a possible result.
        /// </returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to <paramref name="min"/>.
        /// </exception>
        public static ulong NextULong(this Random rng, ulong min, ulong max, bool inclusiveUpperBound = false)
        {
            // Unsigned subtraction wraps when max is below min, giving a huge range rather than an
            // error.
            ulong range = max - min;
            
            if (inclusiveUpperBound)
            {
                // The full span cannot be incremented without overflow, so any 64-bit value is
                // returned.
                if (range == UInt64.MaxValue)
                {
                    return NextULong(rng);
                }
                else
                {
                    range++;
                }
            }

            // Only zero reaches this branch, since range is unsigned; that is, max equals min with
            // an exclusive bound.
            if (range <= 0)
            {
                throw new ArgumentOutOfRangeException("Max must be greater than min when inclusiveUpperBound is false, and greater than or equal to when true", "max");
            }

            // Limit marks the last whole block of the 64-bit space. Example: range 3 gives limit
            // UInt64.MaxValue, since UInt64.MaxValue % 3 is 0.
            ulong limit = UInt64.MaxValue - UInt64.MaxValue % range;
            ulong value;
            do
            {
                value = NextULong(rng);
            }
            while (value > limit);

            // Example: min 5, range 3 gives a result in 5..7.
            return (value % range) + min;
        }

        /// <summary>
        /// Returns a random 64-bit signed integer.
        /// </summary>
        /// <returns>
        /// A 64-bit signed integer anywhere in the range of <see cref="T:System.Int64"/>.
        /// </returns>
        public static long NextLong(this Random rng)
        {
            var bytes = new Byte[8];
            rng.NextBytes(bytes);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Returns a nonnegative random number less than the specified maximum.
        /// </summary>
        /// <param name="max">The exclusive upper bound of the random number returned.</param>
        /// <param name="inclusiveUpperBound">If true, the generated number may be equal to max. False by default.</param>
        /// <returns>
        /// A 64-bit signed integer that is greater than or equal to 0, and less than <paramref name="max"/>, unless <paramref name="inclusiveUpperBound"/> is true, in which case the <paramref name="max"/> is also a possible result.
        /// </returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to 0.
        /// </exception>
        public static long NextLong(this Random rng, long max, bool inclusiveUpperBound = false)
        {
            return NextLong(rng, 0, max, inclusiveUpperBound);
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="min">The inclusive lower bound of the random number returned.</param>
        /// <param name="max">The exclusive upper bound of the random number returned unless <paramref name="inclusiveUpperBound"/> is true.</param>
        /// <param name="inclusiveUpperBound">If true, the generated number may be equal to max. False by default.</param>
        /// <returns>
        /// A 64-bit signed integer that is greater than or equal to <paramref name="min"/> and less than <paramref name="max"/>, unless <paramref name="inclusiveUpperBound"/> is true, in which case the <paramref name="max"/> is also a possible result.
        /// </returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="max"/> is less than or equal to <paramref name="min"/>.
        /// </exception>
        public static long NextLong(this Random rng, long min, long max, bool inclusiveUpperBound = false)
        {
            // The difference is taken as unsigned so spans wider than long.MaxValue still fit.
            // Example: min -10, max 10 gives range 20.
            ulong range = (ulong)(max - min);

            if (inclusiveUpperBound)
            {
                if (range == UInt64.MaxValue)
                {
                    return NextLong(rng);
                }
                else
                {
                    range++;
                }
            }

            if (range <= 0)
            {
                throw new ArgumentOutOfRangeException("Max must be greater than min when inclusiveUpperBound is false, and greater than or equal to when true", "max");
            }

            // Same rejection sampling as the unsigned version, drawing on NextULong.
            ulong limit = UInt64.MaxValue - UInt64.MaxValue % range;
            ulong value;
            do
            {
                value = NextULong(rng);
            }
            while (value > limit);

            // Example: min -10, range 20 gives a result in -10..9.
            return (long)(value % range) + min;
        }
    }
}
