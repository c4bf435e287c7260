using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Xunit;

namespace Lanmerel.Keep.Scanner.Tests
{
    /// <summary>
    /// ScanId and ScanPassport over the scanner stand-in. Without COM (Mono) ScannerWrapper's static constructor can't
    /// create the SDK's objects by CLSID; the test puts the stand-in's objects where it would have, and the document
    /// on the glass in the stand-in's settings file.
    /// </summary>
    [Collection("scan files in the current folder")]
    public class ScannerWrapperTests : IDisposable
    {
        static readonly string[] Parts = { "SLib", "SLibex", "IdData", "IdDataEx", "Passport", "CImage", "CImageEx" };

        public ScannerWrapperTests()
        {
            foreach (var name in Parts)
            {
                var field = typeof(ScannerWrapper).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
        }

        public void Dispose()
        {
            foreach (var name in Parts)
                typeof(ScannerWrapper).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
            File.Delete("scanner-device.json");
        }

        static string Jpeg()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var bitmap = new Bitmap(30, 20))
                bitmap.Save(file, ImageFormat.Jpeg);
            return file;
        }

        static void OnTheGlass(object document) => File.WriteAllText("scanner-device.json", JsonConvert.SerializeObject(document));

        [Fact]
        public void A_scanned_card_becomes_an_IdModel_from_the_SDK_fields()
        {
            OnTheGlass(new { Image = Jpeg(), Face = Jpeg(), NameFirst = "Ann", NameLast = "Lee", Id = "D123", license = "C", CountryISO2 = "US", StateId = "5" });

            var id = ScannerWrapper.ScanId("dl", 0, true, 0);

            Assert.Equal("Ann", id.NameFirst);
            Assert.Equal("Lee", id.NameLast);
            Assert.Equal("D123", id.IdNumber);
            Assert.Equal("C", id.License);
            Assert.Equal("US", id.CountryIso2);
            Assert.NotEmpty(id.ImageBase64);
            Assert.NotEmpty(id.FaceBase64);
        }

        [Fact]
        public void A_card_scan_fails_with_its_reason()
        {
            var reason = Assert.Throws<InvalidOperationException>(() => ScannerWrapper.ScanId("dl", 0, true, 0)).Message;
            Assert.Equal("Could not Start Scanning. Error: -1", reason);

            OnTheGlass(new { Image = Jpeg(), StateId = "-2" });
            Assert.Equal("Invalid Region", Assert.Throws<InvalidOperationException>(() => ScannerWrapper.ScanId("dl", -1, true, 0)).Message);
            Assert.Equal("Could not Detect State", Assert.Throws<InvalidOperationException>(() => ScannerWrapper.ScanId("dl", 0, true, 0)).Message);
            // Without state detection the given state is used, and an image-less card still scans.
            Assert.Equal("", ScannerWrapper.ScanId("dl", 0, false, 3).FaceBase64);
        }

        [Fact]
        public void A_scanned_passport_becomes_a_PassportModel_and_its_scan_file_is_removed()
        {
            OnTheGlass(new { Image = Jpeg(), NameFirst = "Bo", PassportNumber = "P99", country = "GBR", Sex = "F" });

            var passport = ScannerWrapper.ScanPassport();

            Assert.Equal("Bo", passport.NameFirst);
            Assert.Equal("P99", passport.PassportNumber);
            Assert.Equal("GBR", passport.Country);
            Assert.NotEmpty(passport.ImageBase64);
            Assert.Equal("", passport.FaceBase64);
            Assert.Empty(Directory.GetFiles(".", "*.jpg"));

            File.Delete("scanner-device.json");
            Assert.Equal("Could not Start Scanning. Error: -1", Assert.Throws<InvalidOperationException>(() => ScannerWrapper.ScanPassport()).Message);
        }
    }
}
