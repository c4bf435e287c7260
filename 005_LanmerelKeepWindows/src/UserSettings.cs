/*
 * Keeps per-user language and theme settings in Settings.json through ObjectPersistence. Default
 * loads once, lazily and thread-safely, on first access, passing an instance with Theme "Blue" to
 * the deserializer, and Save writes the instance it is called on to that file name.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class UserSettings
    {
        private static readonly Lazy<UserSettings> DefaultInstance = new Lazy<UserSettings>(LoadFromAppData);

        public static UserSettings Default => DefaultInstance.Value;

        private const string UserSettingsFileName = "Settings.json";

        public string Language { get; set; } = null;

        public string Theme { get; set; }

        private static UserSettings LoadFromAppData()
        {
            return ObjectPersistence.DeserializeFromJsonFile(
                new UserSettings {Theme = "Blue"},
                UserSettingsFileName);
        }

        public void Save()
        {
            ObjectPersistence.SerializeToJsonFile(
                this,
                UserSettingsFileName);
        }
    }
}
