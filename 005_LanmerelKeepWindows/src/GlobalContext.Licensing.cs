using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Licences: each instance's licence document (its certificate) read into a LicenseRequestModel,
    /// and the feature checks made from it. An instance without a licence has no features; the root
    /// instance (not in a folder) is not licensed and skips the check by its own rule.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// The folder tree's icon of an instance by its kind (licensed, shared, disabled).
        /// </summary>
        public static ImageSource ENTERPRISE_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "keep.png"));
        public static ImageSource STANDARD_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "keep.png"));
        public static ImageSource DEMO_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "keep.png"));
        public static ImageSource VAR_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "keep.png"));
        public static ImageSource SHARED_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "link.png"));
        public static ImageSource DISABLED_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "lock.png"));
        public static ImageSource OTHER_INSTANCE => new BitmapImage(new Uri(IMAGES_16 + "building.png"));

        /// <summary>
        /// The licence environment this server belongs to, told by its address.
        /// </summary>
        public static string GetEnvironment =>
            ServerAddress == "https://ca.api.cloudaccess.example" ? "PRODCA"
            : ServerAddress == "https://eu.api.cloudaccess.example" ? "PRODEU"
            : ServerAddress == "https://api.cloudaccess.example" ? "PROD"
            : "ONPREMISE";

        public static string GetLicenseEnvironment => GetEnvironment;

        public static bool IsOnPremise => GetEnvironment == "ONPREMISE";

        public static bool IsAccessXpert => ServerAddress?.IndexOf("accessxpert", StringComparison.OrdinalIgnoreCase) >= 0;

        public static async Task LoadLicenses()
        {
            var licenses = new Dictionary<string, LicenseRequestModel>();
            foreach (var instance in Folders.OfType<InstanceInfo>())
            {
                var license = (await Client.GetLicensesAsync(instance)).FirstOrDefault();
                if (license?.Certificate != null)
                    licenses[instance.Key] = ReadLicense(instance, license.Certificate);
            }
            Licenses = licenses;
        }

        /// <summary>
        /// Reads a licence document: its Licensee/LicensedBy/PurchaseOrder attributes and its
        /// product features.
        /// </summary>
        private static LicenseRequestModel ReadLicense(InstanceInfo instance, string certificate)
        {
            var document = XDocument.Parse(certificate);
            string Attribute(string name) => document.Root.Element("LicenseAttributes")?.Elements("Attribute")
                .SingleOrDefault(x => x.Attribute("name")?.Value == name)?.Value;
            var licensee = Attribute("Licensee");
            var licensedBy = Attribute("LicensedBy");
            return new LicenseRequestModel
            {
                Environment = Attribute("Environment") ?? GetLicenseEnvironment,
                InstanceKey = instance.Key,
                Licensee = licensee == null ? null : JsonConvert.DeserializeObject<ContactModel>(licensee),
                LicensedBy = licensedBy == null ? null : JsonConvert.DeserializeObject<ContactModel>(licensedBy),
                PurchaseOrder = Attribute("PurchaseOrder"),
                RequestingComponents = (document.Root.Element("ProductFeatures")?.Elements("Feature") ?? Enumerable.Empty<XElement>())
                    .Select(x => JsonConvert.DeserializeObject<LicenseComponentModel>(x.Value)).ToList()
            };
        }

        /// <summary>
        /// The licence of the folder's instance, or null when it has none.
        /// </summary>
        public static LicenseRequestModel GetLicense(FolderInfo folder)
        {
            var instance = GetInstanceForFolder(folder).Result;
            return instance != null && Licenses.TryGetValue(instance.Key, out var license) ? license : null;
        }

        public static Dictionary<string, LicenseRequestModel> GetLicenses(IEnumerable<FolderInfo> folders)
        {
            return folders.Where(x => x != null && Licenses.ContainsKey(x.Key)).ToDictionary(x => x.Key, x => Licenses[x.Key]);
        }

        /// <summary>
        /// The licensed features of the folder's instance, by product code.
        /// </summary>
        public static Dictionary<string, LicenseComponentModel> GetLicenseLockedFeatures(FolderInfo folder)
        {
            return (GetLicense(folder)?.RequestingComponents ?? new LicenseComponentModel[0])
                .GroupBy(x => x.PrivateProductCode)
                .ToDictionary(x => x.Key, x => x.Last());
        }

        private static int GetFeatureValue(FolderInfo folder, string productCode)
        {
            return GetLicenseLockedFeatures(folder).TryGetValue(productCode, out var feature) ? feature.CurrentValue : 0;
        }

        private static bool HasFeature(FolderInfo folder, params string[] productCodes)
        {
            var features = GetLicenseLockedFeatures(folder);
            return productCodes.Any(features.ContainsKey);
        }

        public static int GetLicenseCameraCount(FolderInfo folder) => GetFeatureValue(folder, "HostedCamera");

        public static int GetLicensePanelCount(FolderInfo folder) => GetFeatureValue(folder, "HostedBoschPanel");

        public static bool HasBadgePrinting(FolderInfo folder) => HasFeature(folder, "BadgePrinting");

        public static bool HasCustomForms(FolderInfo folder) => HasFeature(folder, "CustomForms");

        public static bool HasLdap(FolderInfo folder) => HasFeature(folder, "LDAPIntegration");

        public static bool HasVisitorManagement(FolderInfo folder) => HasFeature(folder, "VisitorManagement");

        public static bool HasHIDMobileCredentials(FolderInfo folder) => HasFeature(folder, "ORIGO");

        public static bool HasSMS(FolderInfo folder) => HasFeature(folder, "SMS");

        public static bool HasKone(FolderInfo folder) => HasFeature(folder, "HostedKoneDD");

        public static bool HasOtis(FolderInfo folder) => HasFeature(folder, "HostedOtisDD");

        public static bool HasThyssenKrupp(FolderInfo folder) => HasFeature(folder, "HostedKruppDD");

        public static bool HasMitsubishi(FolderInfo folder) => HasFeature(folder, "HostedMitsubishiDD");

        public static bool HasDestinationDispatch(FolderInfo folder) =>
            HasFeature(folder, "HostedKoneDD", "HostedOtisDD", "HostedKruppDD", "HostedMitsubishiDD");

        public static bool IsEnterpriseInstance(FolderInfo folder) =>
            HasFeature(folder, "ENTERPRISEInstance", "DEMOtoENTERPRISEInstance", "STANDARDtoENTERPRISEInstance");

        public static bool IsVarInstance() => HasFeature(CurrentFolder, "VARInstance");

        public static bool IsCurrentInstanceVar() => CurrentFolder is InstanceInfo && IsVarInstance();

        /// <summary>
        /// Reloads the licences when the folder's instance has none loaded yet.
        /// </summary>
        public static async Task CheckForLicense(FolderInfo folder)
        {
            if (GetLicense(folder) == null)
                await LoadLicenses();
        }

        /// <summary>
        /// Records whether a feature is present on the folder's licence, as a check found it.
        /// </summary>
        public static void UpdateFeature(string productCode, bool isLicensed, FolderInfo folder)
        {
            var license = GetLicense(folder);
            if (!isLicensed && license != null)
                license.RequestingComponents = license.RequestingComponents.Where(x => x.PrivateProductCode != productCode).ToList();
        }

        /// <summary>
        /// A product code's name: its text in Resources, or the code with spaces between its words.
        /// </summary>
        public static string GetFriendlyName(string productCode)
        {
            if (string.IsNullOrWhiteSpace(productCode))
                return productCode;
            return Resources.ResourceManager.GetString(productCode, Resources.Culture) ?? AddSpacesToSentence(productCode, true);
        }

        public static string GetPriceBookName(string productCode) => GetFriendlyName(productCode);

        public static string GetFeatureDescription(string productCode) =>
            Resources.ResourceManager.GetString(productCode + "_Description", Resources.Culture) ?? GetFriendlyName(productCode);
    }
}
