/*
 * Lists the controllers in a folder and decides which special controller kinds the user may add.
 * Initialize runs LoadData and LoadLicenses at the same time. LoadData rebuilds the rows.
 * LoadLicenses reads the newest license certificate and compares its licensed counts, and the
 * user's operation rights, against the stored object counts to switch CanAdd flags on. A matching
 * RefreshRequired message clears every flag and runs Initialize again. AddController sends a
 * ShowDocumentRequest whose factory builds the editor that fits the requested type.
 */
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MongoDB.Bson;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class ControllersListViewModel: ListViewModel<ControllersListItemViewModel>
    {
        /// <summary>
        /// Set by LoadData to the number of controllers that are IsonasRCInfo or a subclass of it.
        /// </summary>
        private int IsonasControllerCount = 0;

        /// <summary>
        /// These flags are virtual auto-properties so that the proxy built by ViewModelSource
        /// raises change notifications for them.
        /// </summary>
        public virtual bool CanAddIsonasReader
        {
            get;
            set;
        }

        public virtual bool CanAddIPBridge2
        {
            get;
            set;
        }

        public virtual bool CanAddIPBridge3
        {
            get;
            set;
        }

        public virtual bool CanAddIstar
        {
            get;
            set;
        }

        public virtual bool CanAddSafr
        {
            get;
            set;
        }

        public virtual bool CanAddKiosk
        {
            get;
            set;
        }

        public ControllersListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // By operator precedence, the folder check only guards the type list; the four
                // Action values trigger a reload whatever folder the message names.
                if (x.FolderKey == Folder.Key && (x.ForType == typeof(ControllerInfo) || x.ForType == typeof(DownstreamInfo) || x.ForType == typeof(IsonasDownstreamInfo) || x.ForType == typeof(IsonasReaderInfo) || x.ForType == typeof(SafrReaderInfo)) || (x.Action == "ReloadIsonasLicense" || x.Action == "IsonasNameChange" || x.Action == "SafrNameChange" || x.Action == "AvailableTags"))
                {
                    // The flags are cleared first because LoadLicenses only ever sets them to
                    // true; without this, a lost license or right would leave an add option
                    // enabled.
                    CanAddIsonasReader = false;
                    CanAddIPBridge2 = false;
                    CanAddIPBridge3 = false;
                    CanAddIstar = false;
                    CanAddSafr = false;
                    CanAddKiosk = false;
                    await Initialize();
                }
            });
        }

        public static Task<ControllersListViewModel> Create(FolderInfo folder)
        {
            // The view model is built as a proxy and given its Folder afterwards; the task
            // returned is already complete.
            var output = ViewModelSource.Create(() => new ControllersListViewModel { Caption = Resources.Controllers, CaptionImage = new BitmapImage(new System.Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png")) });
            output.Folder = folder;

            return Task.FromResult(output);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Both loads run concurrently. LoadLicenses catches its own errors, so only a
                // LoadData failure before initialization reaches the catch below and closes the
                // view.
                await Task.WhenAll(LoadData(), LoadLicenses());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.HandleException("ControllersListViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public virtual LicenseComponentModel[] CurrentFeatures { get; set; }
        /// <summary>
        /// Holds every license returned for the folder; only the newest is used.
        /// </summary>
        private IEnumerable<LicenseInfo> License { get; set; }

        public async Task LoadData()
        {
            try
            {
                var controllers = await GlobalContext.Client.GetControllersAsync(Folder);
                IsonasControllerCount = controllers.Where(x => x is IsonasRCInfo).Count();

                // Rows are replaced, not merged, so a reload drops controllers that no longer
                // exist.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(controllers.Select(x => new ControllersListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so that Initialize shows it and
                // closes; after that, a failed reload only goes to HandleException and the old
                // rows stay.
                if (!IsInitialized) throw ex;

                ex.HandleException("ControllersListViewModel", "LoadData");
            }
        }

        public async Task LoadLicenses()
        {
            try
            {
                License = await GlobalContext.Client.GetLicensesAsync((InstanceInfo)Folder);
                // Takes the license with the latest CreatedOn(); this is null when the folder has
                // none, and then only the iStar check below runs.
                var currentLicense = License.OrderByDescending(x => x.CreatedOn()).FirstOrDefault();
                var instance = await GlobalContext.GetInstanceForFolder(Folder);

                if (currentLicense != null)
                {
                    var xDocument = XDocument.Parse(currentLicense.Certificate);
                    // Each Feature element's text is a JSON object. A certificate without a
                    // ProductFeatures element throws here and lands in the catch at the end.
                    CurrentFeatures = xDocument.Root.Element("ProductFeatures").Elements("Feature").Select(x => JsonConvert.DeserializeObject<LicenseComponentModel>(x.Value)).ToArray();
                    // The kiosk flag depends only on a VisitorManagement entry in the locked
                    // features of GlobalContext.CurrentFolder, not of Folder.
                    CanAddKiosk = GlobalContext.GetLicenseLockedFeatures(GlobalContext.CurrentFolder).TryGetValue("VisitorManagement", out var kioskLicense);

                    if (CurrentFeatures != null && CurrentFeatures.Any())
                    {
                        var isShared = (await GlobalContext.GetInstanceForFolder(Folder)).IsSharedInstance();
                        // In a shared instance, object counts are taken across the root instance,
                        // not just this folder.
                        var detailsFolder = isShared ? GlobalContext.RootInstance : Folder;
                        // A missing feature counts as a limit of 0. Two features with the same
                        // code make SingleOrDefault throw.
                        var isonasReadersLicense = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "IsonasReader")?.CurrentValue ?? 0;
                        // Runs a match-then-count pipeline over the KeepObjects collection to get
                        // how many Isonas readers already exist.
                        var isonasReadersObjectCount = await GlobalContext.AggregateObjectCount(detailsFolder, new List<Tuple<GlobalContext.Operations, BsonDocument>>() { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.IsonasReaders), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) }, "KeepObjects");
                        var readersLicense = CurrentFeatures.SingleOrDefault(x => x.PrivateProductCode == "SafrReader")?.CurrentValue ?? 0;
                        var readersObjectCount = await GlobalContext.AggregateObjectCount(detailsFolder, new List<Tuple<GlobalContext.Operations, BsonDocument>>() { new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Match, GlobalContext.SafrReaders), new Tuple<GlobalContext.Operations, BsonDocument>(GlobalContext.Operations.Count, GlobalContext.Count) }, "KeepObjects");

                        // An add option needs both a granted right for the system and a stored
                        // count below the licensed count.
                        if (GlobalContext.OperationRights.Any(y => y.Granted.GetValueOrDefault() && y.Request.System == "IsonasReader") && isonasReadersObjectCount < isonasReadersLicense)
                        {
                            CanAddIsonasReader = true;

                            // The IPBridge2 option needs one spare license slot more than a
                            // reader, and IPBridge3 two more. Example: a license of 5 and 3
                            // readers enable the reader (3<5) and IPBridge2 (4<5), but not
                            // IPBridge3 (5<5 is false).
                            if (isonasReadersObjectCount + 1 < isonasReadersLicense) CanAddIPBridge2 = true;
                            if (isonasReadersObjectCount + 2 < isonasReadersLicense) CanAddIPBridge3 = true;
                        }

                        if (GlobalContext.OperationRights.Any(y => y.Granted.GetValueOrDefault() && y.Request.System == "SafrReader") && readersObjectCount < readersLicense)
                        {
                            CanAddSafr = true;
                        }
                    }
                }

                // iStar depends on an instance tag alone, not on the license or any right.
                if (instance.Tags.Contains("feature-istar2023"))
                {
                    CanAddIstar = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to HandleException and not rethrown, so flags set before the
                // failure stay set and the view stays open.
                ex.HandleException("ControllersListItemViewModel", "LoadLicenses");
            }
        }

        /// <summary>
        /// Only sends the request; the editor view model is built when the receiver invokes the
        /// factory.
        /// </summary>
        public void AddController(Type controllerType)
        {
            if (controllerType == typeof(IsonasRC04Info))
            {
                // The Isonas, IPBridge, iStar, Safr and kiosk editors are created for
                // GlobalContext.CurrentFolder, while the default branch uses this list's Folder.
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await IsonosReaderViewModel.Create(GlobalContext.CurrentFolder, controllerType); } });
            }
            else if (controllerType == typeof(IsonasIPBridge2Info))
            {
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await IPBridgeControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType, false); } });
            }
            else if (controllerType == typeof(IsonasIPBridge3Info))
            {
                // The same editor serves both bridge types; the final argument is true only for
                // IPBridge3.
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await IPBridgeControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType, true); } });
            }
            else if (controllerType == typeof(EdgeG2Info) || controllerType == typeof(iStarControllerInfo))
            {
                // EdgeG2Info and iStarControllerInfo open the same editor.
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await IstarControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType); } });
            }
            else if (controllerType == typeof(SafrControllerInfo))
            {
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await SafrControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType); } });
            }
            else if (controllerType == typeof(KioskControllerInfo))
            {
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await KioskControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType); } });
            }
            else
            {
                // Every type not matched above goes to the general controller editor.
                Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await ControllerViewModel.Create(Folder, controllerType); } });
            }
        }
    }
}
