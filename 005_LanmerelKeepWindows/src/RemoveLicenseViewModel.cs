/*
 * Removes a chosen number of units of a licensed feature from an instance through a license
 * server. The user picks a feature from AssignedFeatures and enters Count. Saving first runs
 * ErrorChecker against the per-product limits in FeatureCount. It then builds a negative-value
 * licensing request from attributes in the current certificate, posts it, and stores the returned
 * license on the instance. On success it broadcasts RefreshRequired and closes the dialog.
 */
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpf.Core;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using System.Windows;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows {
	public class RemoveLicenseViewModel : ViewModel {
        private RemoveLicenseView RemoveLicenseView { get; set; }
        public LicenseComponentModel[] CurrentFeatures { get; set; }
        public InstanceInfo Instance { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
        public ContactModel VarInfo { get; set; }
        /// <summary>
        /// The count is entered as text. ErrorChecker parses it as an Int16.
        /// </summary>
        public virtual string Count { get; set; }
        public String LicenseServer { get; set; }
        public String SelectedFeature { get => GetProperty(() => SelectedFeature); set => SetProperty(() => SelectedFeature, value); }
        public virtual List<string> AssignedFeatures { get; set; } = new List<string>();

        /// <summary>
        /// Maps a private product code to a number that ErrorChecker subtracts from the existing
        /// count for non-DataRetention products.
        /// </summary>
        private Dictionary<string, int> FeatureCount = new Dictionary<string, int>();
        private int existingCount;
        private string prodCode="";
        public static RemoveLicenseViewModel ShowDialog(Dictionary<string, int> featureMap, LicenseInfo LicenseInfo, LicenseComponentModel[] currentFeatures, InstanceInfo instance, ContactModel VarInfo, String licenseServer) {
            var viewModel = ViewModelSource.Create(() => new RemoveLicenseViewModel());
            viewModel.Instance = instance;
            viewModel.LicenseServer = licenseServer;
            viewModel.LicenseInfo = LicenseInfo;
            viewModel.CurrentFeatures = currentFeatures;
            // Lists features with a nonzero value, except the named price book entries. Each name
            // has "Add" removed and is trimmed, for example "Add Readers" becomes "Readers".
            // Saving and ErrorChecker apply the same normalization so that SelectedFeature maps
            // back to its entry.
            viewModel.AssignedFeatures = currentFeatures.Where(v=>v.CurrentValue!=0 && v.PriceBookName != "FN-V3IN" && v.PriceBookName != "FN-V3IN-ENT" && v.PriceBookName != "FN-V3PLUS" && v.PriceBookName != "FN-V3IN-ENT").Select(x => (x.FriendlyName).Replace("Add", "").Trim()).ToList();
            viewModel.VarInfo = VarInfo;
            viewModel.FeatureCount = featureMap;
            viewModel.RemoveLicenseView = new RemoveLicenseView { Owner = GlobalContext.MainView };
            viewModel.RemoveLicenseView.DataContext = viewModel;
            // The window is modal, so the view model is returned only after the dialog closes.
            viewModel.RemoveLicenseView.ShowDialog();
            return viewModel;
        }
        public async Task Saving() {
            // ErrorChecker returns true after it has shown an error, and Saving then does nothing.
            // An empty Count is also skipped.
            if (!ErrorChecker()) {
                try {
                    if (!string.IsNullOrEmpty(Count)) {
                        var doc = XDocument.Parse(this.LicenseInfo.Certificate);
                        // The certificate is XML with LicenseAttributes/Attribute elements keyed
                        // by their name attribute. First throws when an attribute is missing, and
                        // the catch shows that error.
                        var company = doc.Root.Element("LicenseAttributes").Elements("Attribute").First(x => x.Attribute("name").Value == "LicensedBy").Value;
                        var licenseeJson = doc.Root.Element("LicenseAttributes").Elements("Attribute").First(x => x.Attribute("name").Value == "Licensee").Value;
                        var initials = GlobalContext.CurrentUser.CommonName;
                        String privateCode = CurrentFeatures
                            .Where(v => v.FriendlyName.Replace("Add", "").Trim() == SelectedFeature)
                            .Select(x => x.PrivateProductCode).FirstOrDefault();
                        // The removal is sent as a negative delta: a Count of "3" becomes "-3",
                        // while "0" stays "0".
                        var valueAdded = Count == "0" ? "0" : "-" + Count;
                        // For these listed features the value sent is "0" whatever Count holds.
                        if (SelectedFeature == "BadgePrinting" || SelectedFeature == "LDAPIntegration" || SelectedFeature == "FN-DEST-SCHDRS" || SelectedFeature == "VisitorManagement" || SelectedFeature== "SSOHI" || SelectedFeature == "CustomForms" || SelectedFeature == "ORIGO") {
                            valueAdded = "0";
                        }
                        await GlobalContext.Client.GetControllersAsync(GlobalContext.CurrentFolder);
                        // DeserializeAnonymousType uses the template object only for its shape.
                        // The four contact fields come from the certificate's Licensee JSON, not
                        // from VarInfo.
                        var licensee = JsonConvert.DeserializeAnonymousType(licenseeJson, new {
                            CompanyName = VarInfo.CompanyName,
                            EmailAddress = VarInfo.EmailAddress,
                            MailingAddress = VarInfo.MailingAddress,
                            PhoneNumber = VarInfo.PhoneNumber
                        });
                        // Licensee and LicensedBy are both filled from the certificate's licensee.
                        // Notes carry the current user's common name, for example "(abc)Removal".
                        var licensingRequest = new {
                            Environment = GlobalContext.GetLicenseEnvironment,
                            InstanceKey = Instance.Key,
                            Licensee = new {
                                CompanyName = licensee.CompanyName,
                                EmailAddress = licensee.EmailAddress,
                                MailingAddress = licensee.MailingAddress,
                                PhoneNumber = licensee.PhoneNumber
                            },
                            LicensedBy = new {
                                CompanyName = licensee.CompanyName,
                                EmailAddress = licensee.EmailAddress,
                                MailingAddress = licensee.MailingAddress,
                                PhoneNumber = licensee.PhoneNumber
                            },
                            Notes = "(" + initials + ")Removal",
                            Model =
                                new[] {
                                    new{
                                        ProductCode=privateCode,
                                        Value=valueAdded
                                    }
                                }
                        };
                        // Builds {LicenseServer}/api/licenses with a keepToken query parameter
                        // holding the access token. NullValueHandling.Remove drops that parameter
                        // when the token is null.
                        var server2 = LicenseServer.AppendPathSegment("api").AppendPathSegment("licenses");
                        server2.SetQueryParam("keepToken", GlobalContext.Client.TokenResponse.access_token, false, Flurl.NullValueHandling.Remove);
                        // The response body is passed unchanged to AddLicenseAsync as the
                        // instance's new license.
                        var output = await server2.PostJsonAsync(licensingRequest).ReceiveString();
                        await GlobalContext.Client.AddLicenseAsync(Instance, output);
                        // Broadcasts a refresh so that other listeners can reload license state.
                        // The dialog closes only after every step has succeeded.
                        Messenger.Default.Send(new RefreshRequired{ Action = "RemovedLicense" });
                        RemoveLicenseView.Close();
                    }
                } catch (Exception ex) {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(RemoveLicenseViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
            }
        }
        /// <summary>
        /// Returns true to block saving. It looks up the current value and private product code of
        /// the selected feature and checks only products present in FeatureCount. The results are
        /// kept in existingCount and prodCode.
        /// </summary>
        private Boolean ErrorChecker() {
            if (CurrentFeatures != null) {
                existingCount = CurrentFeatures.Where(v => v.FriendlyName.Replace("Add", "").Trim() == SelectedFeature).Select(x => x.CurrentValue).FirstOrDefault();
                prodCode = CurrentFeatures
                    .Where(v => v.FriendlyName.Replace("Add", "").Trim() == SelectedFeature)
                    .Select(x => x.PrivateProductCode).FirstOrDefault();
                if (FeatureCount.ContainsKey(prodCode)) {
                    var maxDevice = FeatureCount[prodCode];
                    // For DataRetention, a removal larger than the current value is rejected.
                    // Example: existing 30 with Count 45 shows Count_Error.
                    if (prodCode == "DataRetention" && Int16.Parse(Count) > existingCount) {
                        DXMessageBox.Show(Resources.Count_Error, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        return true;
                    }
                    if (prodCode != "DataRetention") {
                        // For other products the limit is the current value minus the mapped
                        // number. Example: existing 10 with a mapped 4 accepts Count up to 6 and
                        // rejects 7.
                        if (Int16.Parse(Count) > existingCount - maxDevice) {
                            DXMessageBox.Show(Resources.Count_Error, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            return true;
                        } else if (Int16.Parse(Count) > existingCount) {
                            DXMessageBox.Show(Resources.Count_Error, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void Cancel() {
            this.RemoveLicenseView.Close();
        }
    }
}
