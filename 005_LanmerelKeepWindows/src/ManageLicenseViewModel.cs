using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl;
using Flurl.Http;
using Microsoft.Win32;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace Lanmerel.Keep.Windows
{
    public class ManageLicenseViewModel : DocumentViewModel<InstanceInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Days in one retention year, and also the base retention that the displayed value is
        /// measured from.
        /// </summary>
        private const int DATA_RETENTION_DEFAULT = 365;
        private bool isSubmitting;
        /// <summary>
        /// The caption reads "Manage License for" followed by the instance's common name.
        /// </summary>
        public override string Caption => Properties.Resources.Manage_License_for + " " + Item.CommonName;
        /// <summary>
        /// The company name of the VAR.
        /// </summary>
        public virtual string VarCompanyName { get; set; }
        /// <summary>
        /// The business number of the VAR.
        /// </summary>
        public virtual string VarPhoneNumber { get; set; }
        /// <summary>
        /// The email of the VAR.
        /// </summary>
        public virtual string VarEmailAddress { get; set; }
        /// <summary>
        /// The street name of the VAR.
        /// </summary>
        public virtual string VarStreet { get; set; }
        /// <summary>
        /// The city name of the VAR.
        /// </summary>
        public virtual string VarCity { get; set; }
        /// <summary>
        /// The province or stare near the VAR.
        /// </summary>
        public virtual string VarProvince { get; set; }
        /// <summary>
        /// The postal or zip code near the VAR.
        /// </summary>
        public virtual string VarPostalCode { get; set; }
        /// <summary>
        /// The country near the VAR.
        /// </summary>
        public virtual string VarCountry { get; set; }
        /// <summary>
        /// The Client Company name of the licensee.
        /// </summary>
        public virtual string ClientCompanyName { get; set; }
        /// <summary>
        /// The phone number near the licensee.
        /// </summary>
        public virtual string ClientPhoneNumber { get; set; }
        /// <summary>
        /// The email near the licensee.
        /// </summary>
        public virtual string ClientEmailAddress { get; set; }
        /// <summary>
        /// The street name of the licensee.
        /// </summary>
        public virtual string ClientStreet { get; set; }
        /// <summary>
        /// The city near the licensee.
        /// </summary>
        public virtual string ClientCity { get; set; }
        /// <summary>
        /// The province or state near the licensee.
        /// </summary>
        public virtual string ClientProvince { get; set; }
        /// <summary>
        /// The Postal or zip code near the licensee.
        /// </summary>
        public virtual string ClientPostalCode { get; set; }
        /// <summary>
        /// The country of the licensee.
        /// </summary>
        public virtual string ClientCountry { get; set; }
        /// <summary>
        /// The purchase order number that must be user input.
        /// </summary>
        public virtual string PurchaseOrder { get; set; }
        /// <summary>
        /// The count of hosted readers.
        /// </summary>
        public virtual int Readers { get; set; }
        /// <summary>
        /// The count of Isonas Readers
        /// </summary>
        public virtual int IsonasReaders { get; set; }
        /// <summary>
        /// The count of Safr Readers
        /// </summary>
        public virtual int SafrReaders { get; set; }
        /// <summary>
        /// The count of hosted readers based on the aggregate count of all readers.
        /// </summary>
        public virtual int ReadersObjectCount { get; set; }
        /// <summary>
        /// The count of Isonas readers.
        /// </summary>
        public virtual int IsonasReadersObjectCount { get; set; }
        /// <summary>
        /// The count of Safr readers.
        /// </summary>
        public virtual int SafrReadersObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of hosted readers and the override customization based for that client.
        /// </summary>
        public virtual string ReadersText { get; set; }
        /// <summary>
        /// The label showing the count of Isonas readers and teh override customization based for that client.
        /// </summary>
        public virtual string IsonasReadersText { get; set; }
        /// <summary>
        /// The label showing the count of Safr readers and the override customization based for that client.
        /// </summary>
        public virtual string SafrReadersText { get; set; }
        /// <summary>
        /// The count of hosted cameras.
        /// </summary>
        public virtual int Cameras { get; set; }
        /// <summary>
        /// The count of hosted cameras based on the aggregate count of all cameras.
        /// </summary>
        public virtual int CamerasObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of hosted cameras and the override customization based for that client.
        /// </summary>
        public virtual string CamerasText { get; set; }
        /// <summary>
        /// The count of hosted panels.
        /// </summary>
        public virtual int Panels { get; set; }
        /// <summary>
        /// The count of hosted panels based on the aggregate count of all panels.
        /// </summary>
        public virtual int PanelsObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of hosted panels and the override customization based for that client.
        /// </summary>
        public virtual string PanelsText { get; set; }
        /// <summary>
        /// THe count stations based.
        /// </summary>
        public virtual int Stations { get; set; }
        /// <summary>
        /// The count of stations based on the aggregate count of all stations. 
        /// </summary>
        public virtual int StationsObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of stations and the override customization based for that client.
        /// </summary>
        public virtual string StationsText { get; set; }
        /// <summary>
        /// The count of SMS messages enabled.
        /// </summary>
        public virtual int SMSTotal { get; set; }
        /// <summary>
        /// The count of SMS messages based on the aggregate count of all SMS messages.
        /// </summary>
        public virtual int SMSObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of SMS messages enabled and the override customization based for that client.
        /// </summary>
        public virtual string SMSTotalText { get; set; }
        /// <summary>
        /// The count of SMSs messages in the 1K size.
        /// </summary>
        public virtual int SMSTotal1k { get; set; }
        /// <summary>
        /// The count of the data retention of the client in days.
        /// </summary>
        public virtual int DataRetention { get; set; }
        /// <summary>
        /// The token that represents the data retention in days or years based on the number.
        /// </summary>
        public virtual string DataRetentionLabel { get; set; }
        /// <summary>
        /// The count of shared instances for the client.
        /// </summary>
        public virtual int SharedInstances { get; set; }
        /// <summary>
        /// The count of kept instances based on the aggregate count of all kept instances.
        /// </summary>
        public virtual int SharedInstancesObjectCount { get; set; }
        /// <summary>
        /// The label showing the count of shared instances.
        /// </summary>
        public virtual string SharedInstancesText { get; set; }
        /// <summary>
        /// The count of OTIS Destination Dispatching images allowed for the client.
        /// </summary>
        public virtual int OtisDD { get; set; }
        /// <summary>
        /// The count of OTIS Destination Dispatching images based on the aggregate count of all OTIS Destination Dispatching images.
        /// </summary>
        public virtual int OtisDDObjectCount { get; set; }
        /// <summary>
        /// The lable that shows the count of OTIS Destination Dispatching images.
        /// </summary>
        public virtual string OtisDDText { get; set; }
        /// <summary>
        /// The count of Kone Destination Dispatching images allowed for the client.
        /// </summary>
        public virtual int KoneDD { get; set; }
        /// <summary>
        /// The count of Kone Destination Dispatching images based on the aggregate count of all Kone Destination Dispatching images.
        /// </summary>
        public virtual int KoneDDObjectCount { get; set; }
        /// <summary>
        /// The lable that shows the count of Kone Destination Dispatching images.
        /// </summary>
        public virtual string KoneDDText { get; set; }
        /// <summary>
        /// The count of ThyssenKrupp Destination Dispatching images allowed for the client.
        /// </summary>
        public virtual int TKruppDD { get; set; }
        /// <summary>
        /// The count of ThyssenKrupp Destination Dispatching images based on the aggregate count of all ThyssenKrupp Destination Dispatching images.
        /// </summary>
        public virtual int TKruppDDObjectCount { get; set; }
        /// <summary>
        /// The lable that shows the count of ThyssenKrupp Destination Dispatching images.
        /// </summary>
        public virtual string TKruppDDText { get; set; }
        /// <summary>
        /// The count of Mitsubishi Destination Dispatching images allowed for the client.
        /// </summary>
        public virtual int MitsubishiDD { get; set; }
        /// <summary>
        /// The count of Mitsubishi Destination Dispatching images based on the aggregate count of all Mitsubishi Destination Dispatching images.
        /// </summary>
        public virtual int MitsubishiDDObjectCount { get; set; }
        /// <summary>
        /// The lable that shows the count of Mitsubishi Destination Dispatching images.
        /// </summary>
        public virtual string MitsubishiDDText { get; set; }
        /// <summary>
        /// The count of duplicate VarInstances allowed for the client.
        /// </summary>
        public virtual int LanmerelOne { get; set; }
        /// <summary>
        /// The count of Duplicate Var Instances based on the aggregate count of all Duplicate Var Instances.
        /// </summary>
        public virtual int LanmerelOneObjectCount { get; set; }
        /// <summary>
        /// The lable that shows the count of duplicate Var Instance.
        /// </summary>
        public virtual string LanmerelOneText { get; set; }      
        /// <summary>
        /// This property conditionally shows referencing if the instance is licensed.
        /// </summary>
        public virtual bool IsLicensed { get; set; }
        /// <summary>
        /// This property conditionally disables selecting if the instance is not selected.
        /// </summary>
        public virtual bool IsInstanceSelected { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using badge printing or not.
        /// </summary>
        public virtual bool BadgePrinting { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using the Ldap intgration or not.
        /// </summary>
        public virtual bool LdapIntegration { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using the Schindler intgration or not.
        /// </summary>
        public virtual bool SchindlerIntegration { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using custom forms or not.
        /// </summary>
        public virtual bool CustomForms { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using mobile credentials or not.
        /// </summary>
        public virtual bool MobileCredentials { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using visitor management or not.
        /// </summary>
        public virtual bool VisitorManagement { get; set; }
        /// <summary>
        /// The boolean flag that reflects if the client is using single sign on or not.
        /// </summary>
        public virtual bool SingleSignOn { get; set; }
        /// <summary>
        /// A boolean flag that reflects if the client is using mobile access or not.
        /// </summary>
        public virtual bool MobileAccess { get; set; } = true;
        /// <summary>
        /// A boolean flag that reflects if the client is using HTML access or not.
        /// </summary>
        public virtual bool HtmlAccess { get; set; } = true;
        /// <summary>
        /// A boolean flag that reflects if the client is using SAML SSO or not.
        /// </summary>
        public virtual bool IsSamlEnabled => GlobalContext.IsUsingMqtt;
        /// <summary>
        /// Extra condition logic for when to show or hide the remove license button.
        /// </summary>
        public virtual bool CanRemoveLicense { get; set; }
        /// <summary>
        /// Prior to license assignment, maintain a write back copy of the license.
        /// </summary>
        public virtual LicenseComponentModel[] CurrentFeatures { get; set; }
        /// <summary>
        /// Automatic assignment of the correct future license instances product code from the selection
        /// </summary>
        public virtual ObservableCollection<string> FeaturePackageLabels { get; set; }
        /// <summary>
        /// The selected feature package. Setting it to a known package code adds that package's
        /// rows to AssignedFeatures.
        /// </summary>
        public virtual string FeaturePackageLabel { get; set; }

        /// <summary>
        /// The assigned type of instance license for the client.
        /// </summary>
        public virtual string InstanceType { get; set; } = Properties.Resources.None;
        /// <summary>
        /// A list of all possible licensing  options.
        /// </summary>
        public virtual ObservableCollection<LicenseItemDefinitionViewModel> LicenseItemDefinitions { get; set; } = new ObservableCollection<LicenseItemDefinitionViewModel>();
        /// <summary>
        /// A filtered list of all possible licensing options based on the context and status of the client.
        /// </summary>
        public virtual ObservableCollection<LicenseItemDefinitionViewModel> ActiveItemDefinitions { get; set; } = new ObservableCollection<LicenseItemDefinitionViewModel>();
        /// <summary>
        /// The live list of what licensed features have been selected for this client's instance.
        /// </summary>
        public virtual ObservableCollection<FeatureViewModel> AssignedFeatures { get; set; } = new ObservableCollection<FeatureViewModel>();
        /// <summary>
        /// The historical list of license feature revisions for this client's instance.
        /// </summary>
        public virtual ObservableCollection<LicenseComponentModel> PurchaseHistory { get; set; } = new ObservableCollection<LicenseComponentModel>();
        /// <summary>
        /// The list of all possible licensing options and the count of current quantities.
        /// </summary>
        private Dictionary<string, int> FeaturesMap { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// The latest and greatest license for this client's instance.
        /// </summary>
        public LicenseInfo CurrentLicense { get; set; }
        /// <summary>
        /// Should never be shown.
        /// </summary>
        public bool IsOnPremise => false;
        /// <summary>
        /// Should never be shown.
        /// </summary>
        public bool IsOnPremiseOrAccessXpert => false;
        /// <summary>
        /// The proper license server URL based on the current base URL.
        /// </summary>
        /// <returns>The license server URL.</returns>
        private string getLicenseServerUrl()
        {
            var licenseServerUrl = LicenseServerUrl;
            // The EU API address uses the EU license server. The listed other regions use the
            // default server. Any other address keeps the default from LicenseServerUrl.
            if (GlobalContext.ServerAddress == "https://eu.api.cloudaccess.example")
            {
                licenseServerUrl = "https://eu.licenses.cloudaccess.example";
            }
            if (GlobalContext.ServerAddress == "https://api.cloudaccess.example" || GlobalContext.ServerAddress == "https://ca.api.cloudaccess.example"
                || GlobalContext.ServerAddress == "https://api.govaccess.example" || GlobalContext.ServerAddress == "https://uae.api.cloudaccess.example")
            {
                licenseServerUrl = "https://licenses.cloudaccess.example";
            }
            return licenseServerUrl;
        }
        /// <summary>
        /// The single source of truth to get the server url for licensing.
        /// </summary>
        private readonly string LicenseServerUrl = "https://licenses.cloudaccess.example";

        /// <summary>
        /// This is a constructor acting as a function to build the view model.
        /// </summary>
        /// <param name="item">An instance info object.</param>
        public ManageLicenseViewModel(InstanceInfo item) : base(item)
        {
            // Any removal, reload or delete refresh reloads the license. IsDirty is then cleared
            // because the form now matches the server.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.Action == "RemovedLicense" || x.Action == "ReloadLicense" || x.Action == "Delete")
                {
                    await this.LoadLicenses();
                    IsDirty = false;
                }
            });
        }
        /// <summary>
        /// This is a function that might be able to replace the constructor on initialization.
        /// </summary>
        /// <param name="instance">An instance info object.</param>
        /// <returns>This view model with caption and captionImage.</returns>
        public static Task<ManageLicenseViewModel> Create(InstanceInfo instance)
        {
            // Built through ViewModelSource so the virtual auto-properties raise change
            // notifications.
            var viewModel = ViewModelSource.Create(() => new ManageLicenseViewModel(instance));
            viewModel.CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/key.png"));
            return Task.FromResult(viewModel);
        }
        /// <summary>
        /// The proper way to load the view model.
        /// </summary>
        /// <returns>Task.</returns>
        protected override async Task Initialize()
        {
            try
            {
                // Order matters here. LoadLicenses needs the definitions to resolve purchase
                // history codes and to filter them, and PopulateVarInfo only fills VAR fields that
                // the certificate left null.
                await LoadLicenseItemDefinitions();
                await LoadLicenses();
                await PopulateVarInfo();
                CanRemoveALicense();
                // The change handler is attached only after loading, so filling the collection
                // during initialization does not go through CollectionChanged.
                this.AddCollectionChangedEventHandler(AssignedFeatures);
            }
            catch (Exception ex)
            {
                // Any load failure is shown, and the document closes instead of staying half
                // loaded.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FeaturePackageLabel):
                    // An empty label matches neither branch, so resetting the label adds no
                    // features.
                    if (FeaturePackageLabel == "FN-V3IN" || FeaturePackageLabel == "FN-V3PLUS")
                    {
                        AssignStandardFeatures();
                    }
                    else if (FeaturePackageLabel == "FN-V3IN-ENT" || FeaturePackageLabel == "FN-V3PLUS-ENT")
                    {
                        AssignEnterpriseFeatures();
                    }
                    break;
            }
        
            base.OnPropertyChanged(sender, e);
        }


        /// <summary>
        /// This is the clone of the OnPropertyChanged except used for the contents of the items in the collection.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">Description of the property change.</param>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (e is PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(FeatureViewModel.Feature):
                        if (sender is FeatureViewModel feature)
                        {
                            // While a save is in progress, feature changes do not reset the
                            // package choice.
                            if (feature.IsInstanceSelected && !IsSubmitting)
                            {
                                IsInstanceSelected = true;
                                if (feature.IsEnterpriseSelected)
                                {
                                    // The package labels offered depend on whether the chosen
                                    // instance feature is an enterprise one. The label is cleared
                                    // so the user must choose again. Saving refuses an instance
                                    // feature with an empty label.
                                    FeaturePackageLabels = new ObservableCollection<string> { "FN-V3IN-ENT", "FN-V3PLUS-ENT" };
                                    FeaturePackageLabel = "";
                                }
                                else
                                {
                                    FeaturePackageLabels = new ObservableCollection<string> { "FN-V3IN", "FN-V3PLUS" };
                                    FeaturePackageLabel = "";
                                }
                            }
                            else if (!feature.IsInstanceSelected && IsInstanceSelected)
                            {
                                // The flag is cleared only when no remaining row has an instance
                                // feature selected.
                                if (!AssignedFeatures.Any(x => x.IsInstanceSelected))
                                {
                                    IsInstanceSelected = false;
                                }
                            }
                            if(feature.Feature == "FOMA")
                            {
                                // The first Lanmerel One purchase defaults to 25, the same minimum
                                // that Saving enforces when the history has no FN-FOMA. IsNew is
                                // cleared so the default is applied only once per row.
                                if(!PurchaseHistory.Any(x => x.PrivateProductCode == "FN-FOMA") && feature.IsNew == true)
                                {
                                    feature.Quantity = 25;
                                    feature.IsNew = false;
                                }
                            }
                        }
                        break;
                }
             
            }
            base.CollectionChanged(sender, e);
        }


    /// <summary>
    /// Adds the features of a package that can be licensed and warns about those that cannot.
    /// </summary>
    private void CheckFeatures(ObservableCollection<Tuple<string, int>> features)
        {
            // Codes missing from LicenseItemDefinitions, such as boolean features already licensed
            // and removed by CheckBooleanFeatures, are listed in one warning and skipped. The rest
            // are still added.
            if (!features.All(x => LicenseItemDefinitions.Any(y => y.PrivateProductCode == x.Item1)))
            {
                var invalidFeatures = features.Where(x => !LicenseItemDefinitions.Any(y => y.PrivateProductCode == x.Item1)).Select(x => x.Item1);
                DXMessageBox.Show(Properties.Resources.The_following_features_are_already_licensed_and_cannot_be_displayed + " \n     - " + string.Join("\n     - ", invalidFeatures), Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            foreach (var feature in features.Where(x => LicenseItemDefinitions.Any(y => y.PrivateProductCode == x.Item1)))
            {
                // Each new row shares the current ActiveItemDefinitions as its option list.
                AssignedFeatures.Add(new FeatureViewModel { Feature = feature.Item1, Quantity = feature.Item2, Options = ActiveItemDefinitions });
            }
        }
        /// <summary>
        /// Auto assigns the correct test instance license based on the user selection for future purchase.
        /// </summary>
        private void AssignStandardFeatures() 
        {
            // Both checks refresh ActiveItemDefinitions before the package rows are added. Either
            // check refuses while a blank row with code " " exists.
            if (CheckSMS() && CheckSaml())
            {
                // The standard package adds two hosted readers. The plus package also adds badge
                // printing, custom forms, SMS500 and ORIGO.
                if (FeaturePackageLabel == "FN-V3IN")
                {
                    var features = new ObservableCollection<Tuple<string, int>> {
                        new Tuple<string, int>("HostedReader", 2)
                    };
                    CheckFeatures(features);
                }
                else if (FeaturePackageLabel == "FN-V3PLUS")
                {
                    var features = new ObservableCollection<Tuple<string, int>> {
                        new Tuple<string, int>("HostedReader", 2),
                        new Tuple<string, int>("BadgePrinting", 1),
                        new Tuple<string, int>("CustomForms", 1),
                        new Tuple<string, int>("SMS500", 1),
                        new Tuple<string, int>("ORIGO", 1)
                    };
                    CheckFeatures(features);
                }
            }
        }
        private void AssignEnterpriseFeatures()
        {
            // The enterprise packages add SSOHI and ORIGO on top of the two hosted readers. The
            // plus variant also adds badge printing, custom forms and SMS500.
            if (FeaturePackageLabel == "FN-V3IN-ENT")
            {
                var features = new ObservableCollection<Tuple<string, int>> {
                    new Tuple<string, int>("HostedReader", 2),
                    new Tuple<string, int>("SSOHI", 1),
                    new Tuple<string, int>("ORIGO", 1)
                };
                CheckFeatures(features);
            }
            else if (FeaturePackageLabel == "FN-V3PLUS-ENT")
            {
                var features = new ObservableCollection<Tuple<string, int>> {
                    new Tuple<string, int>("HostedReader", 2),
                    new Tuple<string, int>("SSOHI", 1),
                    new Tuple<string, int>("ORIGO", 1),
                    new Tuple<string, int>("BadgePrinting", 1),
                    new Tuple<string, int>("CustomForms", 1),
                    new Tuple<string, int>("SMS500", 1)
                };
                CheckFeatures(features);
            }
        }
        /// <summary>
        /// This loads what all possible licensing options there is from the license server.
        /// </summary>
        /// <returns>Task.</returns>
        /// <exception cref="Exception">Any exceptions generated while loading, throw the exception.</exception>
        private async Task LoadLicenseItemDefinitions()
        {
            try
            {
                var licenseItems = await getLicenseServerUrl().AppendPathSegment("api").AppendPathSegment("licenseitemdefinitions").GetJsonAsync<IEnumerable<LicenseItemDefinitionModel>>();
                if (!IsOnPremiseOrAccessXpert)
                {
                    // The placeholder entry with private code " " is always first, ahead of the
                    // entries sorted by FriendlyName. Rows created by AddFeature start on it, and
                    // the checks refuse to continue while any row still holds it.
                    LicenseItemDefinitions = new ObservableCollection<LicenseItemDefinitionViewModel>(new LicenseItemDefinitionViewModel[] { new LicenseItemDefinitionViewModel(new LicenseItemDefinitionModel { PublicProductCode = "No Feature", PrivateProductCode = " " } ) }
                        .Concat(licenseItems.Where(x => x.PrivateProductCode != "BioMetricReaders" && x.PrivateProductCode != "SSOHUL" && x.PrivateProductCode != "HTMLAccess" && x.PrivateProductCode != "MobileAccess")
                        .Select(x => new LicenseItemDefinitionViewModel(x)).OrderBy(x=>x.FriendlyName)));
                }
                else
                {
                    LicenseItemDefinitions = new ObservableCollection<LicenseItemDefinitionViewModel>(new LicenseItemDefinitionViewModel[] { new LicenseItemDefinitionViewModel(new LicenseItemDefinitionModel { PublicProductCode = "No Feature", PrivateProductCode = " " } ) }
                        .Concat(licenseItems.Where(x => x.PrivateProductCode != "BioMetricReaders" && x.PrivateProductCode != "SSOHUL" && x.PrivateProductCode != "HTMLAccess" && x.PrivateProductCode != "MobileAccess" && x.PrivateProductCode != "FOMA").Select(x => new LicenseItemDefinitionViewModel(x)).OrderBy(x => x.FriendlyName)));
                }
            }
            catch (Exception ex)
            {
                // During initialization, the exception is rethrown so that Initialize shows it and
                // closes the document. Afterwards, it is only handled here.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(LoadLicenseItemDefinitions));
            }
        }
        /// <summary>
        /// Loads what current instance license is assigned to the current client and what purchase history for past revisions exist.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task LoadLicenses()
        {
            try
            {
                var licenses = await GlobalContext.Client.GetLicensesAsync(Item);
                // Only the newest certificate by creation time drives the current values. Every
                // certificate still feeds the purchase history below.
                var license = licenses.OrderByDescending(x => x.CreatedOn()).FirstOrDefault();
                CurrentLicense = license;
                // Cleared on every load because the Add calls below throw on a key that already
                // exists.
                FeaturesMap.Clear();
                if (license != null)
                {
                    var licenseDocument = XDocument.Parse(license.Certificate);
                    var licensedBy = licenseDocument.Root.Element("LicenseAttributes").Elements("Attribute")
                        .Where(x => x.Attribute("name").Value == "LicensedBy")
                        .Select(x => JsonConvert.DeserializeObject<ContactModel>(x.Value)).SingleOrDefault();
                    if (licensedBy != null)
                    {
                        VarCompanyName = licensedBy.CompanyName;
                        VarPhoneNumber = licensedBy.PhoneNumber;
                        VarEmailAddress = licensedBy.EmailAddress;
                        VarStreet = licensedBy.MailingAddress.Street;
                        VarCity = licensedBy.MailingAddress.City;
                        VarProvince = licensedBy.MailingAddress.Province;
                        VarPostalCode = licensedBy.MailingAddress.PostalCode;
                        VarCountry = licensedBy.MailingAddress.Country;
                    }
                    var licensee = licenseDocument.Root.Element("LicenseAttributes").Elements("Attribute")
                        .Where(x => x.Attribute("name").Value == "Licensee")
                        .Select(x => JsonConvert.DeserializeObject<ContactModel>(x.Value)).SingleOrDefault();
                    if (licensee != null)
                    {
                        ClientCompanyName = licensee.CompanyName;
                        ClientPhoneNumber = licensee.PhoneNumber;
                        ClientEmailAddress = licensee.EmailAddress;
                        ClientStreet = licensee.MailingAddress.Street;
                        ClientCity = licensee.MailingAddress.City;
                        ClientProvince = licensee.MailingAddress.Province;
                        ClientPostalCode = licensee.MailingAddress.PostalCode;
                        ClientCountry = licensee.MailingAddress.Country;
                    }
                    CurrentFeatures = licenseDocument.Root.Element("ProductFeatures").Elements("Feature").Select(x => JsonConvert.DeserializeObject<LicenseComponentModel>(x.Value)).ToArray();
                    // True when the newest certificate lists at least one feature.
                    IsLicensed = CurrentFeatures.Any();
                    if (CurrentFeatures != null)
                    {
                        // The checks run in order of precedence: any enterprise variant wins over
                        // standard, then demo, then VAR, then None.
                        InstanceType = CurrentFeatures.Any(x => x.PrivateProductCode == "ENTERPRISEInstance" || x.PrivateProductCode == "DEMOtoENTERPRISEInstance" || x.PrivateProductCode == "STANDARDtoENTERPRISEInstance") ? Properties.Resources.Enterprise
                            : CurrentFeatures.Any(x => x.PrivateProductCode == "STANDARDInstance" || x.PrivateProductCode == "DEMOtoSTANDARDInstance") ? Properties.Resources.Standard
                            : CurrentFeatures.Any(x => x.PrivateProductCode == "DEMOInstance") ? Properties.Resources.Demo
                            : CurrentFeatures.Any(x => x.PrivateProductCode == "VARInstance") ? Properties.Resources.VAR : Properties.Resources.None;
                        // SingleOrDefault throws if a certificate lists the same code twice. The
                        // catch below then handles it.
                        Readers = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "HostedReader")?.CurrentValue ?? 0;
                        ReadersObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllReaders), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        // Shown as used/licensed. For example, 3 readers in use of 5 licensed
                        // gives "3/5".
                        ReadersText = ReadersObjectCount.ToString() + "/" + Readers.ToString();
                        // FeaturesMap holds the in-use count per product code and is handed to the
                        // remove dialog.
                        FeaturesMap.Add("HostedReader", ReadersObjectCount);

                        IsonasReaders = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "IsonasReader")?.CurrentValue ?? 0;
                        IsonasReadersObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.IsonasReaders), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        IsonasReadersText = IsonasReadersObjectCount.ToString() + "/" + IsonasReaders.ToString();
                        FeaturesMap.Add("IsonasReader", IsonasReadersObjectCount);

                        SafrReaders = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "SafrReader")?.CurrentValue ?? 0;
                        SafrReadersObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.SafrReaders), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        SafrReadersText = SafrReadersObjectCount.ToString() + "/" + SafrReaders.ToString();
                        FeaturesMap.Add("SafrReader", SafrReadersObjectCount);

                        OtisDD = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FN-DEST-OTISRS")?.CurrentValue ?? 0;
                        OtisDDObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllOtis), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        OtisDDText = OtisDDObjectCount.ToString() + "/" + OtisDD.ToString();
                        FeaturesMap.Add("FN-DEST-OTISRS", OtisDDObjectCount);

                        KoneDD = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FN-DEST-KONERS")?.CurrentValue ?? 0;
                        KoneDDObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllKoneDD), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        KoneDDText = KoneDDObjectCount.ToString() + "/" + KoneDD.ToString();
                        FeaturesMap.Add("FN-DEST-KONERS", KoneDDObjectCount);

                        TKruppDD = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FN-DEST-TKRS")?.CurrentValue ?? 0;
                        TKruppDDObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllTKruppDD), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        TKruppDDText = TKruppDDObjectCount.ToString() + "/" + TKruppDD.ToString();
                        FeaturesMap.Add("FN-DEST-TKRS", TKruppDDObjectCount);

                        //Temporarily we need to handle the conversion because we are encapsulating data retention in days while displaying it in years...
                        var dataRetentionCount = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "DataRetention")?.CurrentValue - DATA_RETENTION_DEFAULT;
                        // Worked values for a stored DataRetention of N days, with 365 as the
                        // base: 365 gives 0 (Years), 730 gives 1 (Years), 1095 gives 2 (Years),
                        // 400 gives 35 (Days), 100 gives 100 (Days). With no DataRetention
                        // feature, the nullable difference is null, so every comparison is false
                        // and the result is 0.
                        DataRetention = dataRetentionCount < 0 ? dataRetentionCount.Value + DATA_RETENTION_DEFAULT
                            : dataRetentionCount > 0 ? (dataRetentionCount >= DATA_RETENTION_DEFAULT && dataRetentionCount % DATA_RETENTION_DEFAULT == 0
                            ? dataRetentionCount.Value / DATA_RETENTION_DEFAULT : dataRetentionCount.Value) : 0;
                        // The label follows the same rule as the value. A difference that is an
                        // exact multiple of 365, including 0, is shown in years. Anything else,
                        // including a null difference, is shown in days.
                        DataRetentionLabel = dataRetentionCount % DATA_RETENTION_DEFAULT == 0 ? Properties.Resources.Data_Retention_Years : Properties.Resources.Data_Retention_Days;
                        // Unlike the other entries, this one stores the displayed retention value
                        // (years or days), not a count of objects.
                        FeaturesMap.Add("DataRetention", DataRetention);

                        MitsubishiDD = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FN-DEST-MITRS")?.CurrentValue ?? 0;
                        MitsubishiDDObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllMitsubishiDD), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        MitsubishiDDText = MitsubishiDDObjectCount.ToString() + "/" + MitsubishiDD.ToString();
                        FeaturesMap.Add("FN-DEST-MITRS", MitsubishiDDObjectCount);

                        Cameras = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "HostedCamera")?.CurrentValue ?? 0;
                        CamerasObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllCameras), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        CamerasText = CamerasObjectCount.ToString() + "/" + Cameras.ToString();
                        FeaturesMap.Add("HostedCamera", CamerasObjectCount);

                        Panels = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "HostedBoschPanel")?.CurrentValue ?? 0;
                        PanelsObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllPanels), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        PanelsText = PanelsObjectCount.ToString() + "/" + Panels.ToString();
                        FeaturesMap.Add("HostedBoschPanel", PanelsObjectCount);

                        Stations = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FN-STENTO")?.CurrentValue ?? 0;
                        StationsObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllStations), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        StationsText = StationsObjectCount.ToString() + "/" + Stations.ToString();
                        FeaturesMap.Add("FN-STENTO", StationsObjectCount);

                        SMSTotal = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "SMS500")?.CurrentValue ?? 0;
                        SMSTotal1k = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "SMS1000")?.CurrentValue ?? 0;
                        // Both SMS codes count 1000 messages per unit. Example: SMS500 = 1 and
                        // SMS1000 = 2 gives 3000.
                        SMSTotal = SMSTotal * 1000 + SMSTotal1k * 1000;
                        SMSObjectCount = await GlobalContext.GetSMSCount(Item);
                        SMSTotalText = SMSObjectCount.ToString() + "/" + SMSTotal.ToString();
                        // Both SMS codes map to the same sent-message count, because the allowance
                        // is checked as one combined total.
                        FeaturesMap.Add("SMS1000", SMSObjectCount);
                        FeaturesMap.Add("SMS500", SMSObjectCount);

                        LanmerelOne = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "FOMA")?.CurrentValue ?? 0;
                        LanmerelOneObjectCount = await GlobalContext.GetLanmerelOneCount(Item);
                        LanmerelOneText = LanmerelOneObjectCount.ToString() + "/" + LanmerelOne.ToString();
                        FeaturesMap.Add("FOMA", LanmerelOneObjectCount);


                        SharedInstances = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "SharedInstance")?.CurrentValue ?? 0;
                        SharedInstancesObjectCount = await GlobalContext.AggregateObjectCount(Item, new List<Tuple<GlobalContext.Operations, BsonDocument>> { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.AllSharedInstances), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) });
                        SharedInstancesText = SharedInstancesObjectCount.ToString() + "/" + SharedInstances.ToString();
                        FeaturesMap.Add("SharedInstance", SharedInstancesObjectCount);

                        // A boolean feature counts as licensed when its value is at least 1.
                        BadgePrinting = CurrentFeatures.Any(x => x.PrivateProductCode == "BadgePrinting" && x.CurrentValue >= 1);
                        LdapIntegration = CurrentFeatures.Any(x => x.PrivateProductCode == "LDAPIntegration" && x.CurrentValue >= 1);
                        SchindlerIntegration = CurrentFeatures.Any(x => x.PrivateProductCode == "FN-DEST-SCHDRS" && x.CurrentValue >= 1);
                        VisitorManagement = CurrentFeatures.Any(x => x.PrivateProductCode == "VisitorManagement" && x.CurrentValue >= 1);
                        SingleSignOn = CurrentFeatures.Any(x => x.PrivateProductCode == "SSOHI" && x.CurrentValue >= 1);
                        CustomForms = CurrentFeatures.Any(x => x.PrivateProductCode == "CustomForms" && x.CurrentValue >= 1);
                        MobileCredentials = CurrentFeatures.Any(x => x.PrivateProductCode == "ORIGO" && x.CurrentValue >= 1);
                        CheckBooleanFeatures();
                    }
                    // The history flattens the features of every certificate, not just the newest
                    // one.
                    PurchaseHistory = new ObservableCollection<LicenseComponentModel>(licenses.SelectMany(x => XDocument.Parse(x.Certificate).Root.Element("ProductFeatures").Elements("Feature")
                        .Select(y => JsonConvert.DeserializeObject<LicenseComponentModel>(y.Value))).Select(x =>
                        {
                            var time = x.AcquiredOn.ToLocalTime();
                            return new
                            {
                                AcquiredOn = new DateTime(time.Ticks - (time.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Local),
                                x.PurchaseOrder,
                                PrivateProductCode =
                                x.PrivateProductCode == "ORIGO" ? "FN-ORIGO" :
                                x.PrivateProductCode == "BadgePrinting" ? "FN-BadgePrinting" :
                                x.PrivateProductCode == "LDAPIntegration" ? "FN-LDAPIntegration" :
                                x.PrivateProductCode == "FN-DEST-SCHDRS" ? "FN-DEST-SCHDRS" :
                                x.PrivateProductCode == "VisitorManagement" ? "FN-VisitorManagement" :
                                x.PrivateProductCode == "SSOHI" ? "FN-SSOHI" :
                                x.PrivateProductCode == "CustomForms" ? "FN-CustomForms" :
                                x.PrivateProductCode == "SMS500" ? "FN-ALERTV3" :
                                x.PrivateProductCode == "IsonasReader" ? "FN-IsonasReader" :
                                LicenseItemDefinitions.SingleOrDefault(y => y.PrivateProductCode == x.PrivateProductCode)?.PublicProductCode,
                                x.ValueAdded
                            };
                        }).Distinct().Select(x => new LicenseComponentModel
                        {
                            AcquiredOn = x.AcquiredOn,
                            PurchaseOrder = x.PurchaseOrder,
                            PrivateProductCode = x.PrivateProductCode,
                            ValueAdded = x.ValueAdded
                        }));
                }
                // Refreshes the active options even when no license exists, so the first feature
                // row has a list to choose from.
                CheckSMS();
                CanRemoveALicense();
            }
            catch (Exception ex)
            {
                if (!IsInitialized) { throw ex; }
                GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(LoadLicenses));
            }
            
        }
        /// <summary>
        /// Saves the most updated about varaddress and client address for next revisions.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task PopulateVarInfo()
        {
            try
            {
                // VAR details are taken from metadata only for users whose folder is the root
                // instance, and only when the certificate supplied no LicensedBy company.
                if (GlobalContext.RootInstance.Href == GlobalContext.CurrentUser.InFolderHref && VarCompanyName == null)
                {
                    var contact = await GlobalContext.Client.GetMetadataAsync<ContactModel>(GlobalContext.RootInstance, "VarInfo");
                    // A null flag is treated the same as false, so the info is used unless it is
                    // explicitly disabled.
                    if(contact.IsVarInfoDisabled == null || contact.IsVarInfoDisabled == false)
                    {
                        VarCompanyName = contact.CompanyName;
                        VarPhoneNumber = contact.PhoneNumber;
                        VarEmailAddress = contact.EmailAddress;
                        VarStreet = contact.MailingAddress.Street;
                        VarCity = contact.MailingAddress.City;
                        VarProvince = contact.MailingAddress.Province;
                        VarPostalCode = contact.MailingAddress.PostalCode;
                        VarCountry = contact.MailingAddress.Country;
                    }                
                }
                    
            }
            catch(Exception ex)
            {
                // A missing VarInfo record (NotFound) means there is no stored VAR contact. It is
                // handled even during initialization, so the document stays open.
                if (ex is FailedOutcomeException && ((FailedOutcomeException)ex).HttpStatus == HttpStatusCode.NotFound)
                {
                    GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(PopulateVarInfo));
                    return;
                }
                if (!IsInitialized) { throw ex; }
                GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(PopulateVarInfo));
            }
        }
        /// <summary>
        /// Bool evaluator automatically sets the only available one with the exception of if they already have SMS500 on the list and have to have the option of SMS1000
        /// </summary>
        /// <returns></returns>
        public bool CheckSMS()
        {
            // A blank row means a feature editor has not been filled in yet. The user is warned
            // and the caller stops.
            if (AssignedFeatures.Any(x => x.Feature == " "))
            {
                DXMessageBox.Show(Properties.Resources.Feature_Error, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            else
            {
                // This rebuilds the active list from the full definitions each time. Once SMS500
                // is assigned or any SMS allowance exists, only SMS1000 is offered. Otherwise only
                // SMS500 is offered.
                ActiveItemDefinitions = AssignedFeatures.Any(x => x.Feature == "SMS500") || SMSTotal != 0 ? 
                    new ObservableCollection<LicenseItemDefinitionViewModel>(LicenseItemDefinitions.Where(x => x.PrivateProductCode != "SMS500")) :
                    new ObservableCollection<LicenseItemDefinitionViewModel>(LicenseItemDefinitions.Where(x => x.PrivateProductCode != "SMS1000"));
            }
            return true;
        }
        /// <summary>
        /// Pertains specifically to the boolean features and the conditionality of showing some and not having extploding options in a combined dropdown.
        /// </summary>
        public void CheckBooleanFeatures()
        {
            if (AssignedFeatures.Any(x => x.Feature == " "))
            {
                DXMessageBox.Show(Properties.Resources.Feature_Error, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ObservableCollection<string> booleanFeatures = new ObservableCollection<string> { };
            if (BadgePrinting)
            {
                booleanFeatures.Add("BadgePrinting");
            }
            if (LdapIntegration)
            {
                booleanFeatures.Add("LDAPIntegration");
            }
            if (SchindlerIntegration)
            {
                booleanFeatures.Add("FN-DEST-SCHDRS");
            }
            if (VisitorManagement)
            {
                booleanFeatures.Add("VisitorManagement");
            }
            if (SingleSignOn)
            {
                booleanFeatures.Add("SSOHI");
            }
            if (CustomForms)
            {
                booleanFeatures.Add("CustomForms");
            }
            if (MobileCredentials)
            {
                booleanFeatures.Add("ORIGO");
            }
            // Any SMS allowance hides SMS500, leaving SMS1000 as the way to add more.
            if (SMSTotal >= 1)
            {
                booleanFeatures.Add("SMS500");
            }

            // Removes features that are already licensed from the purchasable definitions, so an
            // on/off feature cannot be bought a second time. This replaces LicenseItemDefinitions,
            // and CheckFeatures then reports those codes as already licensed.
            LicenseItemDefinitions = new ObservableCollection<LicenseItemDefinitionViewModel>(LicenseItemDefinitions.Where(x => !booleanFeatures.Any(y => y == x.PrivateProductCode)));

        }
        /// <summary>
        /// Stands for Single Sign On.  Only allows non SAML sentients for Gen1 to see the option, other wise shows only SAML optoin available.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public bool CheckSaml()
        {
            if (AssignedFeatures.Any(x => x.Feature == " "))
            {
                DXMessageBox.Show(Properties.Resources.Feature_Error, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            else
            {
                // This narrows the list that CheckSMS just rebuilt, so the two checks must keep
                // that order. On premise with MQTT, every option is kept. With MQTT alone, only
                // SSOP is dropped. Without MQTT, both SSOHI and SSOP are dropped.
                ActiveItemDefinitions = GlobalContext.IsOnPremise && GlobalContext.IsUsingMqtt ? ActiveItemDefinitions : GlobalContext.IsUsingMqtt ? new ObservableCollection<LicenseItemDefinitionViewModel>(ActiveItemDefinitions.Where(x => x.PrivateProductCode != "SSOP")) : new ObservableCollection<LicenseItemDefinitionViewModel>(ActiveItemDefinitions.Where(x => x.PrivateProductCode != "SSOHI" && x.PrivateProductCode != "SSOP"));
            }
            return true;
        }
        /// <summary>
        /// Data retention is sent to portal as a count of years, but it needs to be sent to the license server as a count of days
        /// </summary>
        public void ConvertDataRetention()
        {
            var dataRetention = AssignedFeatures.SingleOrDefault(x => x.Feature == "DataRetention");
            if (dataRetention != null)
            {
                // Converts years back to days in place. Example: 2 years with no DataRetention on
                // the current license becomes 730 + 365 = 1095 days, which the load code shows
                // again as 2 years. With DataRetention already licensed, only 730 is added.
                dataRetention.Quantity *= DATA_RETENTION_DEFAULT;
                if (CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "DataRetention") == null)
                {
                    dataRetention.Quantity += DATA_RETENTION_DEFAULT;
                }
            }
        }

        /// <summary>
        /// Adds the next blank assignment license editor.
        /// </summary>
        public void AddFeature()
        {
            if (CheckSMS() && CheckSaml())
            {
                AssignedFeatures.Add(new FeatureViewModel { Feature = " ", Quantity = 1, Options = ActiveItemDefinitions });
            }
        }
        /// <summary>
        /// Opens the dialog to remove licensed features from this client instance.
        /// </summary>
        public void RemoveFeature()
        {
            var licensedBy = new ContactModel
            {
                CompanyName = VarCompanyName,
                EmailAddress = VarEmailAddress,
                MailingAddress = new AddressModel
                {
                    Street = VarStreet,
                    City = VarCity,
                    Province = VarProvince,
                    Country = VarCountry,
                    PostalCode = VarPostalCode
                }
            };
            if (CheckSMS() && CheckSaml())
            {
                var licenseServerUrl = getLicenseServerUrl();
                RemoveLicenseViewModel.ShowDialog(FeaturesMap, CurrentLicense, CurrentFeatures, Item, licensedBy, licenseServerUrl);
                IsDirty = false;
            }
        }
        /// <summary>
        /// Expects the delete button to exist over each feature modifier.
        /// </summary>
        /// <param name="feature"></param>
        public void DeleteFeature(FeatureViewModel feature)
        {
            // Removing SMS500 also removes every SMS1000 row, since SMS1000 is only offered once
            // SMS500 is present. This replaces the collection rather than editing it in place.
            if (feature.Feature == "SMS500")
            {
                if (AssignedFeatures.Any(x => x.Feature == "SMS1000"))
                {
                    AssignedFeatures = new ObservableCollection<FeatureViewModel>(AssignedFeatures.Where(x => x.Feature != "SMS1000"));
                }
            }
            AssignedFeatures.Remove(feature);
            if (IsInstanceSelected && feature.IsInstanceSelected)
            {
                // After an instance row is deleted, the package labels are recomputed from any
                // remaining instance row. FirstOrDefault cannot return null here, because the Any
                // check above guarantees a match.
                if (!AssignedFeatures.Any(x => x.Feature == "ENTERPRISEInstance" || x.Feature == "STANDARDInstance" || x.Feature == "DEMOtoENTERPRISEInstance" || x.Feature == "DEMOtoSTANDARDInstance" || x.Feature == "STANDARDtoENTERPRISEInstance")) 
                { 
                    IsInstanceSelected = false;
                } 
                else if(AssignedFeatures.FirstOrDefault(x => x.Feature == "ENTERPRISEInstance" || x.Feature == "STANDARDInstance" || x.Feature == "DEMOtoENTERPRISEInstance" || x.Feature == "DEMOtoSTANDARDInstance" || x.Feature == "STANDARDtoENTERPRISEInstance").IsEnterpriseSelected)
                {
                    FeaturePackageLabels = new ObservableCollection<string> { "FN-V3IN-ENT", "FN-V3PLUS-ENT" };
                    FeaturePackageLabel = "";
                }
                else
                {
                    FeaturePackageLabels = new ObservableCollection<string> { "FN-V3IN", "FN-V3PLUS" };
                    FeaturePackageLabel = "";
                }
            }
        }

        /// <summary>
        /// Determines if this license can be removed from this client instance.
        /// </summary>
        public void CanRemoveALicense()
        {
            if (Item != null && Item.Key != null)
            {
                var licenseRequest = GlobalContext.GetLicense(Item);
                var getVarComponent = licenseRequest?.RequestingComponents.Where(x => x.PrivateProductCode == "VARInstance").FirstOrDefault();
                var user = GlobalContext.CurrentUser;
                var root = GlobalContext.RootInstance;
                // This expects exactly one InInstance link on the current user. More than one
                // makes SingleOrDefault throw.
                var inInstanceKey = user.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey;
                // A VAR user is one whose instance is the root, and the root sits in no folder.
                var isVarUser = root.InFolderKey == null && root.Key == inInstanceKey ? true : false;
                var isSharedInstance = Item.IsSharedInstance();

                // Removal is allowed only for a foldered, non-shared instance viewed by a VAR
                // user, where the license request has no VARInstance component. This method only
                // ever sets the flag to true.
                if (Item.InFolderKey != null && isVarUser && !isSharedInstance && getVarComponent == null)
                {
                    CanRemoveLicense = true;
                }
            }
        }

        /// <summary>
        /// Get the current filename directory and load in the .XML file.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Upload()
        {
            // Reset after the catch, so the refresh state ends on both success and failure.
            IsRefreshing = true;
            try
            {
                var openFile = new OpenFileDialog
                {
                    DefaultExt = ".xml",
                    Filter = "XML|*.xml"
                };
                bool? result = openFile.ShowDialog();
                if (result == true)
                {
                    // The chosen file's text is stored as the certificate. Other views are then
                    // told that licenses changed.
                    await GlobalContext.Client.AddLicenseAsync(Item, System.IO.File.ReadAllText(openFile.FileName));
                    await LoadLicenses();
                    Messenger.Default.Send(new RefreshRequired { ForType = typeof(LicenseInfo) });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            IsRefreshing = false;
        }
        /// <summary>
        /// Once the license agreement has been agreed to, the license request will be accepted by the database.
        /// </summary>
        /// <returns></returns>
        public override async Task Saving()
        {
            try
            {
                // Setting this first turns on GetErrors, so HasErrors below actually validates.
                // Every early return resets it. If the agreement is declined or errors remain, it
                // stays set and the errors stay visible.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (!AssignedFeatures.Any(x => x.HasErrors))
                    {
                        // A package label is required whenever any row has an instance feature
                        // selected.
                        if (AssignedFeatures.Any(x => x.IsInstanceSelected) && string.IsNullOrEmpty(FeaturePackageLabel) )
                        {
                            DXMessageBox.Show(Properties.Resources.Please_select_a_feature_package_before_saving_license_with_an_instance_feature_assigned, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            IsSubmitting = false;
                            return;
                        }

                        // Below 25 is allowed only when the history already holds an FN-FOMA
                        // purchase.
                        if (AssignedFeatures.Any(x => x.Feature == "FOMA" && x.Quantity < 25))
                        {
                            if (!PurchaseHistory.Any(x => x.PrivateProductCode == "FN-FOMA"))
                            {
                                DXMessageBox.Show(Properties.Resources.Minimum_initial_count_for_Lanmerel_One_license_is_25, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                                IsSubmitting = false;
                                return;
                            }
                        }

                        // Assigned Isonas readers plus those already licensed are checked against
                        // the int limit before the agreement is shown.
                        if (AssignedFeatures.Any(x => x.Feature == "IsonasReader" && ((x.Quantity + IsonasReaders - int.MaxValue) > 0 || (x.Quantity + IsonasReaders) > int.MaxValue)))
                        {
                            DXMessageBox.Show(Properties.Resources.Maximum_count_for_IsonasReader_license_is_2147483647, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            IsSubmitting = false;
                            return;
                        }

                        var licenseAgreementViewModel = LicenseAgreementViewModel.ShowDialog();
                        if (licenseAgreementViewModel.IsAccepted)
                        {
                            // This runs only after the agreement is accepted, just before the
                            // request is built, because it multiplies Quantity in place. Running
                            // it on an attempt that is then cancelled would multiply the same row
                            // again on the next save.
                            ConvertDataRetention();
                            var licenseRequest = new LicenseRequestModel
                            {
                                Environment = GlobalContext.GetLicenseEnvironment,
                                InstanceKey = Item.Key,
                                PurchaseOrder = PurchaseOrder,
                                LicensedBy = new ContactModel
                                {
                                    CompanyName = VarCompanyName,
                                    PhoneNumber = VarPhoneNumber,
                                    EmailAddress = VarEmailAddress,
                                    MailingAddress = new AddressModel
                                    {
                                        Street = VarStreet,
                                        City = VarCity,
                                        Province = VarProvince,
                                        PostalCode = VarPostalCode,
                                        Country = VarCountry
                                    }
                                },
                                Licensee = new ContactModel
                                {
                                    CompanyName = ClientCompanyName,
                                    PhoneNumber = ClientPhoneNumber,
                                    EmailAddress = ClientEmailAddress,
                                    MailingAddress = new AddressModel
                                    {
                                        Street = ClientStreet,
                                        City = ClientCity,
                                        Province = ClientProvince,
                                        PostalCode = ClientPostalCode,
                                        Country = ClientCountry
                                    }
                                },
                                RequestingComponents = AssignedFeatures.Select(x => new LicenseComponentModel
                                {
                                    PrivateProductCode = x.Feature,
                                    ValueAdded = x.Quantity
                                }).ToList()
                            };
                            // The license server answers with the certificate text, which is then
                            // stored on the instance.
                            var responseString = await getLicenseServerUrl().AppendPathSegment("api").AppendPathSegment("licenses").PostJsonAsync(licenseRequest).ReceiveString();
                            await GlobalContext.Client.AddLicenseAsync(Item, responseString);
                            // After any Lanmerel One purchase, the user is offered a default
                            // message template if no template with that name exists.
                            if (AssignedFeatures.Any(x => x.Feature == "FOMA" && x.Quantity > 0))
                            {
                                //checking for existing message template
                                var result = await GlobalContext.Client.AggregateAsync(Item, "KeepObjects", new BsonDocument[]
                                {
                                    new BsonDocument
                                    {
                                        {
                                            "$match", new BsonDocument
                                            {
                                                {"_t", "MessageTemplate"},
                                                {"CommonName","Default Lanmerel One Template" }
                                            }
                                        }
                                    }
                                }, 60, false);
                                if (!result.Any())
                                {
                                    var messageResult = DXMessageBox.Show("No Default Lanmerel One Template found. Would you like to create one?", "Create Lanmerel One Template", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                                    if (messageResult == MessageBoxResult.OK)
                                    {
                                        var defaultTemplate = await GlobalContext.Client.AddMessageTemplateAsync(Item, new MessageTemplateInfo
                                        {
                                            CommonName = "Default Lanmerel One Template",
                                            IsHtml = true
                                        });
                                        var result2 = GlobalContext.UriToString(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Data/MessageTemplates/Lanmerel_One.html", UriKind.Absolute));
                                        // The template body is the HTML resource stored as UTF-8
                                        // image bytes under the Email Template category.
                                        await GlobalContext.Client.AddImageToObjectAsync(defaultTemplate, new ImageInfo { CommonName = defaultTemplate.CommonName, Category = "Email Template", Image = System.Text.Encoding.UTF8.GetBytes(result2) });
                                    }
                                }

                            }
                            // The rows are cleared before reloading, so the reloaded license is
                            // not shown alongside already-submitted rows.
                            AssignedFeatures.Clear();
                            await LoadLicenses();
                            // Cleared after reloading, because the package choice applied only to
                            // the rows just submitted.
                            IsInstanceSelected = false;
                            Messenger.Default.Send(new RefreshRequired { ForType = typeof(LicenseInfo) });
                            Messenger.Default.Send(new RefreshRequired { Action = "ReloadIsonasLicense" });
                            ChangeTrackers.Clear();
                            IsDirty = false;
                            IsSubmitting = false;
                        }
                    }
                }
            }
            catch (global::Flurl.Http.FlurlHttpException ex)
            {
                // The server's JSON Message is shown as is. A JSON body without a Message shows
                // nothing, and a non-JSON body goes to the generic error display.
                if (GlobalContext.IsValidJson(await ex.GetResponseStringAsync()))
                {
                    var response = JsonConvert.DeserializeAnonymousType(await ex.GetResponseStringAsync(), new { Message = "" });
                    if (response.Message != null)
                    {
                        DXMessageBox.Show(response.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    GlobalContext.DisplayError(nameof(ManageLicenseViewModel), nameof(Saving), ex);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ManageLicenseViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Stops the bool length validation if user has not interacted with it to prevent error state on load
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // The flag is pushed to every row, and change is raised for every validated field,
                // so that bindings query GetErrors again and show or clear error states together.
                isSubmitting = value;
                foreach (var featureItem in AssignedFeatures)
                {
                    featureItem.IsSubmitting = value;
                }
                this.RaisePropertyChanged(() => IsSubmitting);
                this.RaisePropertyChanged(() => VarCompanyName);
                this.RaisePropertyChanged(() => VarPhoneNumber);
                this.RaisePropertyChanged(() => VarEmailAddress);
                this.RaisePropertyChanged(() => VarStreet);
                this.RaisePropertyChanged(() => VarCity);
                this.RaisePropertyChanged(() => VarProvince);
                this.RaisePropertyChanged(() => VarPostalCode);
                this.RaisePropertyChanged(() => VarCountry);
                this.RaisePropertyChanged(() => ClientCompanyName);
                this.RaisePropertyChanged(() => ClientPhoneNumber);
                this.RaisePropertyChanged(() => ClientEmailAddress);
                this.RaisePropertyChanged(() => ClientStreet);
                this.RaisePropertyChanged(() => ClientCity);
                this.RaisePropertyChanged(() => ClientProvince);
                this.RaisePropertyChanged(() => ClientPostalCode);
                this.RaisePropertyChanged(() => ClientCountry);
                this.RaisePropertyChanged(() => PurchaseOrder);
            }
        }
        /// <summary>
        /// //Visually shows the error states near the input where the invlaid values are set.
        /// </summary>
        /// <param name="propertyName">The name of the property, null for all properties.</param>
        /// <returns></returns>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // Nothing is reported until a save begins, so an empty form loads without errors.
            if (IsSubmitting)
            {
                // Only the first failing rule is returned. A null name checks all rules in this
                // order, which is how HasErrors works.
                if (propertyName == null || propertyName == nameof(VarCompanyName))
                {
                    if (string.IsNullOrEmpty(VarCompanyName))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_company_name };
                    }
                }

                if (propertyName == null || propertyName == nameof(VarPhoneNumber))
                {
                    if (string.IsNullOrEmpty(VarPhoneNumber))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_phone_number };
                    }
                }
                // The empty check above must come first, because the pattern match runs on the
                // same value. The pattern is not anchored, so a value such as "555-1234" passes as
                // long as part of it matches.
                if (propertyName == null || propertyName == nameof(VarPhoneNumber))
                {
                    if (!Regex.IsMatch(VarPhoneNumber, @"(?:(\+?\d{1,3}) )?(?:([\(]?\d+[\)]?)[ -])?(\d{1,5}[\- ]?\d{1,5})"))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_valid_phone_number };
                    }
                }

                if (propertyName == null || propertyName == nameof(VarEmailAddress))
                {
                    if (string.IsNullOrEmpty(VarEmailAddress))
                    {
                        return new string[] { Properties.Resources.Please_enter_an_email_address };
                    }
                }
                if (propertyName == null || propertyName == nameof(VarEmailAddress))
                {
                    // Anchored with \A and \Z and case-insensitive, so the whole value must be one
                    // address.
                    if (!Regex.IsMatch(VarEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_valid_email_address };
                    }
                }

                if (propertyName == null || propertyName == nameof(VarStreet))
                {
                    if (string.IsNullOrEmpty(VarStreet))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_street };
                    }
                }
                if (propertyName == null || propertyName == nameof(VarCity))
                {
                    if (string.IsNullOrEmpty(VarCity))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_city };
                    }
                }
                if (propertyName == null || propertyName == nameof(VarProvince))
                {
                    if (string.IsNullOrEmpty(VarProvince))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_state_province };
                    }
                }
                if (propertyName == null || propertyName == nameof(VarPostalCode))
                {
                    if (string.IsNullOrEmpty(VarPostalCode))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_zip_postal_code };
                    }
                }
                if (propertyName == null || propertyName == nameof(VarCountry))
                {
                    if (string.IsNullOrEmpty(VarCountry))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_country };
                    }
                }

                if (propertyName == null || propertyName == nameof(ClientCompanyName))
                {
                    if (string.IsNullOrEmpty(ClientCompanyName))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_company_name };
                    }
                }

                if (propertyName == null || propertyName == nameof(ClientPhoneNumber))
                {
                    if (string.IsNullOrEmpty(ClientPhoneNumber))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_phone_number };
                    }
                }
                if (propertyName == null || propertyName == nameof(ClientPhoneNumber))
                {
                    if (!Regex.IsMatch(ClientPhoneNumber, @"(?:(\+?\d{1,3}) )?(?:([\(]?\d+[\)]?)[ -])?(\d{1,5}[\- ]?\d{1,5})"))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_valid_phone_number };
                    }
                }

                if (propertyName == null || propertyName == nameof(ClientEmailAddress))
                {
                    if (string.IsNullOrEmpty(ClientEmailAddress))
                    {
                        return new string[] { Properties.Resources.Please_enter_an_email_address };
                    }
                }
                if (propertyName == null || propertyName == nameof(ClientEmailAddress))
                {
                    if (!Regex.IsMatch(ClientEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_valid_email_address };
                    }
                }

                if (propertyName == null || propertyName == nameof(ClientStreet))
                {
                    if (string.IsNullOrEmpty(ClientStreet))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_street };
                    }
                }
                if (propertyName == null || propertyName ==nameof(ClientCity))
                {
                    if (string.IsNullOrEmpty(ClientCity))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_city };
                    }
                }
                if (propertyName == null || propertyName == nameof(ClientProvince))
                {
                    if (string.IsNullOrEmpty(ClientProvince))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_state_province };
                    }
                }
                if (propertyName == null || propertyName == nameof(ClientPostalCode))
                {
                    if (string.IsNullOrEmpty(ClientPostalCode))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_zip_postal_code };
                    }
                }
                if (propertyName == null || propertyName == nameof(ClientCountry))
                {
                    if (string.IsNullOrEmpty(ClientCountry))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_country };
                    }
                }

                if (propertyName == null || propertyName == nameof(PurchaseOrder))
                {
                    // A purchase order is required only when at least one feature row is assigned.
                    if (string.IsNullOrEmpty(PurchaseOrder) && AssignedFeatures.Any())
                    {
                        return new string[] { Properties.Resources.Please_enter_a_purchase_order };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Validation is active only while IsSubmitting is true. Outside a save, this is always
        /// false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

    }
}
