// Stand-in for the ID-scanner SDK's type libraries NetScanW and NetScanWex (a device; NetScanWex links this file): what lies on the scanner's glass is read
// from the settings file "scanner-device.json" in the current directory, written by a test or by hand, e.g.
// {"ScannerType":1,"NeedsCalibration":0,"Image":"front.jpg","Face":"face.jpg","NameFirst":"Ann",...}.
// No file, no document: every scan fails with the SDK's error codes.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace NetScanW
{
    internal static class Device
    {
        public const string SettingsFile = "scanner-device.json";

        /// <summary>The document on the glass, or null when there is none.</summary>
        public static Dictionary<string, string> Document =>
            File.Exists(SettingsFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsFile)) : null;

        public static string Field(string name) =>
            Document is Dictionary<string, string> document && document.TryGetValue(name, out var value) ? value : "";

        /// <summary>The SDK hands image files back as a string with one char per byte.</summary>
        public static int ImageBuffer(string field, out string buffer)
        {
            buffer = null;
            var file = Field(field);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return -1;
            var bytes = File.ReadAllBytes(file);
            var chars = new char[bytes.Length];
            for (var i = 0; i < bytes.Length; i++) chars[i] = (char)bytes[i];
            buffer = new string(chars);
            return 0;
        }

        public static int CopyImage(string field, string target)
        {
            var file = Field(field);
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return -1;
            if (!string.IsNullOrEmpty(target)) File.Copy(file, target, true);
            return 1;
        }
    }
}
