/*
 * Drives a COM scanning library whose objects are created and initialized once in the static
 * constructor and kept in static fields that every call shares. ScanId scans into the library's
 * internal image, selects region and state, processes the ID, pulls page and face images as Base64
 * through temporary files and copies the read fields into an IdModel. ScanPassport scans to a
 * timestamped file, processes it and returns a PassportModel with the page and face images.
 * Failures surface as InvalidOperationException, whose message Scanner publishes as the failure
 * reason, and Scanner's single-consumer queue keeps calls from overlapping.
 */
using Lanmerel.Keep.Scanner.Models;
using Serilog;
using System;
using System.Runtime.InteropServices;
using NetScanW;
using NetScanWex;
using Lanmerel.Keep.Scanner.Helpers;

namespace Lanmerel.Keep.Scanner
{
    public static class ScannerWrapper
    {
        private static NetScanW.SLibEx SLib;
        private static NetScanWex.SLibEx SLibex;
        private static NetScanW.IdData IdData;
        private static NetScanWex.IdData IdDataEx;
        private static NetScanW.CPassport Passport;
        public static NetScanW.CImage CImage;
        public static NetScanWex.CImage CImageEx;
        /// <summary>
        /// True unless InitLibraryEx returned -1; it is set only in the static constructor.
        /// </summary>
        public static bool IsLicensed;
        /// <summary>
        /// Read from the library once in the static constructor and not refreshed by
        /// CalibrateScanner or by any scan, so Scanner's failure replies report the startup value;
        /// GetScanner reads the live flag instead.
        /// </summary>
        public static bool NeedsCalibration;
        /// <summary>
        /// Holds the constructor's exception message so the scan methods can include it when the
        /// SDK objects are missing.
        /// </summary>
        private static string SdkError;

        /// <summary>
        /// A missing SDK registration is logged and kept; the scans then fail with it as failureReason.
        /// </summary>
        static ScannerWrapper()
        {
            try
            {
                // Each object comes from its COM class ID. If one creation throws, that field and
                // every later one stay null, and the catch skips all remaining initialization.
                SLib = (NetScanW.SLibEx)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("35149D43-E60F-43AD-ABEA-D2F369E984EB")));
                SLibex = (NetScanWex.SLibEx)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0A405761-8DC3-45D4-A0FC-CDB46C5550FF")));
                IdData = (NetScanW.IdData)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("4CBF0688-83F2-49E4-8E2F-4D684BC75C68")));
                IdDataEx = (NetScanWex.IdData)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("F598711C-2113-4B87-A0B0-65FFEA9324B4")));
                Passport = (NetScanW.CPassport)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("797F5D6C-FFDF-4B69-B640-2E88D98993E2")));
                CImage = (NetScanW.CImage)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("302806A0-E4F1-4A90-A31C-7D1B0B44BBAF")));
                CImageEx = (NetScanWex.CImage)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("399F70AF-7123-4597-8DCD-E168DDDCF03C")));
                // A null configured license falls back to "NOLICENSE", so the init calls always
                // receive a string.
                var license = Helpers.LocalConfig.License ?? "NOLICENSE";
                IsLicensed = SLibex.InitLibraryEx(license, 101, "lanmerel") != -1;

                IdData.InitLibrary(license);
                Passport.Init(license);
                CImage.InitLibrary(license);
                NeedsCalibration = SLib.IsNeedCalibration == 1;
                // Scans at resolution 600, with width and height detected from the document.
                SLib.Resolution = 600;
                SLib.ScanHeight = -1;      //Set Automatic document size detecting
                SLib.ScanWidth = -1;
            }
            catch (Exception exp)
            {
                SdkError = exp.Message;
                Log.Error(exp, "Exception in ScannerWrapper constructor");
            }
        }

        /// <summary>
        /// Returns an anonymous object holding the scanner type name and the calibration flag read
        /// live from the library.
        /// </summary>
        public static object GetScanner()
        {
            return new
            {
                type = AcuantConstants.GetScannerNameByType(SLib.ScannerType),
                needsCalibration = SLib.IsNeedCalibration == 1
            };
        }
        public static IdModel ScanId(string type, int region, bool detectstate, int state)
        {
            if (SLib == null) throw new InvalidOperationException($"The scanner SDK's objects could not be created: {SdkError}");
            // Any result other than 1 means the scan failed. The extended library is then
            // uninitialized and reinitialized with the configured license, so the next request
            // starts from a fresh init, and the error code is thrown.
            var i = SLib.ScanToFile("");
            if (i != 1)
            {
                SLibex.UnInitEx(101);
                SLibex.InitLibraryEx(LocalConfig.License, 101, "lanmerel");
                throw new InvalidOperationException($"Could not Start Scanning. Error: {i}");
            }
            // st starts as -1 when detection is on, to be replaced by AutoDetectState, and as the
            // caller's state otherwise: with detectstate false and state 5, ProcState receives 5.
            var st = detectstate ? -1 : state;
            i = IdDataEx.RegionSet(region);
            if (i < 0)
            {
                throw new InvalidOperationException("Invalid Region");
            }
            if (detectstate)
            {
                st = IdData.AutoDetectState("");
                // Only results below -1 are rejected; -1 itself passes through to ProcState, which
                // then decides validity.
                if (st < -1)
                {
                    throw new InvalidOperationException("Could not Detect State");
                }
            }
            i = IdData.ProcState(String.Empty, st);
            if (i < 0)
            {
                throw new InvalidOperationException("Invalid State");
            }
            string imagebuf;
            // The page image comes back as a string buffer. Only a non-negative result with
            // non-blank data is converted, otherwise ImageBase64 stays empty; GetImageFromBuffer
            // writes a temporary .jpg, and ImageToBase64 reads and deletes it.
            i = CImageEx.GetImageBufferData("JPG",out imagebuf);
            string imageb64 = string.Empty;
            if(i > -1 && !string.IsNullOrWhiteSpace(imagebuf))
            {
                imageb64 = ImageHelper.ImageToBase64(ImageHelper.GetImageFromBuffer(imagebuf), System.Drawing.Imaging.ImageFormat.MemoryBmp);
            }
            string facebuf;
            // The face lookup uses the same st as ProcState, so the detected or given state
            // applies to both.
            var p = IdDataEx.GetFaceImageBuffer("", out facebuf, "JPG", st);
            string faceb64 = string.Empty;
            if(p > -1 && !string.IsNullOrWhiteSpace(facebuf))
            {
                faceb64 = ImageHelper.ImageToBase64(ImageHelper.GetImageFromBuffer(facebuf), System.Drawing.Imaging.ImageFormat.MemoryBmp);
            }
            // The internal image is cleared only after both images are taken; the text fields
            // below are read from IdData and IdDataEx afterward.
            SLib.ResetIntImage();
            return new IdModel
            {
                Address = IdData.Address,
                City = IdData.City,
                Country = IdDataEx.CountryShort,
                CountryIso2 = IdDataEx.CountryISO2,
                CountryIso3 = IdDataEx.CountryISO3,
                County = IdData.County,
                NameFirst = IdData.NameFirst,
                NameLast = IdData.NameLast,
                State = IdData.State,
                Zip = IdData.Zip,
                ImageBase64 = imageb64,
                FaceBase64 = faceb64,
                IdNumber = IdData.Id,
                License = IdData.license
            };
        }
        public static PassportModel ScanPassport()
        {
            if (SLib == null) throw new InvalidOperationException($"The scanner SDK's objects could not be created: {SdkError}");
            // ToFileTime gives a local-time tick count, so each call gets its own file name unless
            // two calls share a tick; ImageToBase64 deletes the file once it has been read.
            var file = $"{DateTime.UtcNow.ToFileTime()}.jpg";
            var i = SLib.ScanToFile(file);
            // Any ScanToFile result other than 1 means the scan did not start or write its file.
            if (i != 1)
            {
                throw new InvalidOperationException($"Could not Start Scanning. Error: {i}");
            }
            i = Passport.Process("");
            // As with state detection, only results below -1 abort; -1 continues, and the fields
            // are read as the library left them.
            if(i < -1)
            {
                throw new InvalidOperationException($"Could not Process Passport Scan. {i}");
            }

            var image64 = ImageHelper.ImageToBase64(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            var photo = $"{DateTime.UtcNow.ToFileTime()}.jpeg";
            // GetFace writes the face to the photo file. A non-negative result means the file was
            // written, and ImageToBase64 then reads and deletes it; otherwise FaceBase64 stays
            // empty.
            var p = Passport.GetFace(photo);
            string head64 = string.Empty;
            if(p > -1)
            {
                head64 = ImageHelper.ImageToBase64(photo, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            return new PassportModel
            {
                Country = Passport.country,
                CountryLong = Passport.CountryLong,
                DateOfBirth = Passport.DateOfBirth,
                ExpirationDate = Passport.ExpirationDate,
                NameFirst = Passport.NameFirst,
                NameLast = Passport.NameLast,
                NameMiddle = Passport.NameMiddle,
                Nationality = Passport.Nationality,
                NationalityLong = Passport.NationalityLong,
                PassportNumber = Passport.PassportNumber,
                PersonalNumber = Passport.PersonalNumber,
                Sex = Passport.Sex,
                ImageBase64 = image64,
                FaceBase64 = head64
            };
        }
        /// <summary>
        /// Scanner calls this before a scan when a request sets calibrate.
        /// </summary>
        public static void CalibrateScanner()
        {
            SLib.CalibrateScanner();
        }

        public static void StopScanning()
        {
            SLib.StopScan();
        }
    }
}
