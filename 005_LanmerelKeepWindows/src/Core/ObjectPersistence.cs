using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Reads and writes objects as JSON files (plain or protected for the current user) under
    /// Configuration.SettingsFolder, and reads the BSON the server sends as Base64.
    /// </summary>
    public static class ObjectPersistence
    {
        private static string PathFor(string fileName) => Path.Combine(Configuration.SettingsFolder, fileName);

        /// <summary>
        /// Returns defaultValue filled from the file, or defaultValue unchanged when there is no file.
        /// </summary>
        public static T DeserializeFromJsonFile<T>(T defaultValue, string fileName)
        {
            var path = PathFor(fileName);
            if (!File.Exists(path))
                return defaultValue;
            JsonConvert.PopulateObject(File.ReadAllText(path), defaultValue);
            return defaultValue;
        }

        public static void SerializeToJsonFile<T>(T value, string fileName)
        {
            Directory.CreateDirectory(Configuration.SettingsFolder);
            File.WriteAllText(PathFor(fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        public static T DeserializeFromProtectedJsonFile<T>(T defaultValue, string fileName)
        {
            var path = PathFor(fileName);
            if (!File.Exists(path))
                return defaultValue;
            var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser));
            JsonConvert.PopulateObject(json, defaultValue);
            return defaultValue;
        }

        public static void SerializeToProtectedJsonFile<T>(T value, string fileName)
        {
            Directory.CreateDirectory(Configuration.SettingsFolder);
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            File.WriteAllBytes(PathFor(fileName), ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        }

        public static void DeleteJsonFile<T>(T value, string fileName)
        {
            var path = PathFor(fileName);
            if (File.Exists(path))
                File.Delete(path);
        }

        public static T BsonBase64To<T>(this string bsonBase64)
        {
            using (var reader = new BsonDataReader(new MemoryStream(Convert.FromBase64String(bsonBase64))))
                return new JsonSerializer().Deserialize<T>(reader);
        }

        public static DateTime StartOfWeek(this DateTime dateTime, DayOfWeek startOfWeek)
        {
            var diff = (7 + (dateTime.DayOfWeek - startOfWeek)) % 7;
            return dateTime.AddDays(-1 * diff).Date;
        }
    }
}
