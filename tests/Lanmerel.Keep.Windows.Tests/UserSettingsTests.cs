using System;
using System.IO;
using Lanmerel.Keep.Windows;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The client's local settings (Settings.json under the settings folder), written and read back through ObjectPersistence.
    /// The settings folder follows the user's application-data folder, which the tests point at a folder of their own.
    /// </summary>
    public class UserSettingsTests
    {
        static UserSettingsTests()
        {
            var home = Path.Combine(Path.GetTempPath(), "keep-windows-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            new UserSettings { Theme = "Office2019Black", Language = "fr-CA" }.Save();

            var read = ObjectPersistence.DeserializeFromJsonFile(new UserSettings { Theme = "Blue" }, "Settings.json");

            Assert.Equal("Office2019Black", read.Theme);
            Assert.Equal("fr-CA", read.Language);
        }

        [Fact]
        public void MissingFileLeavesTheDefaults()
        {
            var read = ObjectPersistence.DeserializeFromJsonFile(new UserSettings { Theme = "Blue" }, "NoSuchSettings.json");

            Assert.Equal("Blue", read.Theme);
            Assert.Null(read.Language);
        }
    }
}
