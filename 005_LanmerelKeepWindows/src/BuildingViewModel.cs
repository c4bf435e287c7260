/*
 * Backs the editor for one building. It exposes the building's name, address fields, country
 * choice and floorplan image to bindings, loads them in Initialize and writes them back through
 * GlobalContext.Client in Saving. Address edits go into a separate BuildingAddress object that is
 * copied onto Item only when saving. Saving stores the building before the floorplan, because a
 * new image is attached to the Item that the add call returns. After a save or delete a
 * RefreshRequired message is broadcast, and each instance reloads its building when a message
 * matches it.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class BuildingViewModel : DocumentViewModel<BuildingInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting, which switches validation on in GetErrors.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Reads and writes CommonName through the item-property helpers, and is one of the two
        /// properties GetErrors validates.
        /// </summary>
        public string Name
        {
            get { return GetItemProperty(() => CommonName); }
            set { SetItemProperty(() => CommonName, value); }
        }

        /// <summary>
        /// Set to true by LoadImage when a floorplan exists; it has a plain setter, so LoadImage
        /// raises the change itself.
        /// </summary>
        public bool HasImage { get; set; }
        private byte[] _Map { get; set; }

        /// <summary>
        /// Raw floorplan bytes. They are copied into MapInfo.Image only inside Saving.
        /// </summary>
        public byte[] Map
        {
            get { return _Map; }
            set
            {
                _Map = value;
                RaisePropertyChanged(() => Map);
            }
        }

        /// <summary>
        /// Only read in Saving: when it is true and MapInfo already has a key, Map is re-uploaded
        /// with UpdateImageAsync. A MapInfo with no key is uploaded whatever this flag says.
        /// </summary>
        public bool IsPhotoDirty { get; set; }

        /// <summary>
        /// Working copy of the address, initialized so the address getters have an object to read
        /// before Initialize replaces it.
        /// </summary>
        public MailingAddressInfo BuildingAddress { get; set; } = new MailingAddressInfo();

        /// <summary>
        /// Each address setter writes into BuildingAddress and also raises a notification named
        /// after Item.Address, even though Item.Address itself is assigned only in Saving.
        /// </summary>
        public string Street
        {
            get { return BuildingAddress.Street; }
            set
            {
                BuildingAddress.Street = value;
                RaisePropertyChanged(() => Street);
                RaisePropertyChanged(() => Item.Address);
            }
        }
        public string City
        {
            get { return BuildingAddress.City; }
            set
            {
                BuildingAddress.City = value;
                RaisePropertyChanged(() => City);
                RaisePropertyChanged(() => Item.Address);
            }
        }
        public string Province
        {
            get { return BuildingAddress.Province; }
            set
            {
                BuildingAddress.Province = value;
                RaisePropertyChanged(() => Province);
                RaisePropertyChanged(() => Item.Address);
            }
        }
        public string PostalCode
        {
            get { return BuildingAddress.PostalCode; }
            set
            {
                BuildingAddress.PostalCode = value;
                RaisePropertyChanged(() => PostalCode);
                RaisePropertyChanged(() => Item.Address);
            }
        }

        private BaseInfo _CountryInfo { get; set; }

        /// <summary>
        /// Selecting an entry copies its CommonName into LocalCountry, or null when cleared. For
        /// example, picking the entry "Canada" sets BuildingAddress.Country to "Canada". Setting
        /// LocalCountry directly does not change this selection.
        /// </summary>
        public BaseInfo CountryInfo
        {
            get { return _CountryInfo; }
            set
            {
                _CountryInfo = value;
                LocalCountry = _CountryInfo == null ? null : _CountryInfo.CommonName;
                RaisePropertyChanged(() => CountryInfo);
            }
        }
        public string LocalCountry
        {
            get { return BuildingAddress.Country; }
            set
            {
                BuildingAddress.Country = value;
                RaisePropertyChanged(() => LocalCountry);
                RaisePropertyChanged(() => Item.Address);
            }
        }
        /// <summary>
        /// Virtual, so the proxy made by ViewModelSource.Create can add change notification. Create
        /// fills it with one BaseInfo per country name, setting only CommonName, which is the field
        /// Initialize matches on.
        /// </summary>
        public virtual ObservableCollection<BaseInfo> Countries { get; set; }

        /// <summary>
        /// Protected, so instances are built through Create and ViewModelSource.
        /// </summary>
        protected BuildingViewModel(BuildingInfo item) : base(item)
        {
            // Reloads only when folder key, type and item key all match, so the instance that sent
            // the message from Saving also reloads itself. The try/catch is needed because this
            // async lambda runs as async void, and the messenger cannot catch an exception that
            // escapes it.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                try
                {
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(BuildingInfo) && Item.Key == x.ItemKey)
                    {
                        var building = (await GlobalContext.Client.GetByIdsAsync(new[] { x.ItemKey })).OfType<BuildingInfo>().FirstOrDefault();
                        // A missing result leaves the current Item and address untouched.
                        if (building != null)
                        {
                            Item = building;
                            BuildingAddress = building.Address;
                            // An empty name tells bindings that every property changed, since Item
                            // and BuildingAddress were both replaced.
                            RaisePropertyChanged(string.Empty);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, GetType().Name, nameof(RefreshRequired));
                }
            });
        }
        public ImageInfo MapInfo { get; set; }
        public static Task<BuildingViewModel> Create(FolderInfo folder, BuildingInfo building)
        {
            BuildingViewModel result = ViewModelSource.Create(() => new BuildingViewModel(building));
            // Falls back to the New_Building resource when the item has no CommonName yet.
            result.Caption = result.CommonName ?? Resources.New_Building;
            result.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/building.png"));
            result.Folder = folder;
            // Countries must be filled here because Initialize, which runs later, looks up
            // CountryInfo in it.
            result.Countries = new ObservableCollection<BaseInfo>(GlobalContext.Countries.Select(x =>
            {
                return new BaseInfo()
                {
                    CommonName = x
                };
            }));
            // All the work above is synchronous, so the result is wrapped in an already completed
            // task.
            return Task.FromResult(result);
        }

        public override async Task Saving()
        {
            try
            {
                // Set before HasErrors is read, so the name and street checks apply to this save.
                // If they fail, nothing is sent and IsDirty stays as it was.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // A null key means the building is not on the server yet. The add call returns
                    // the stored building, which replaces Item so later saves take the update
                    // branch.
                    if (Item.Key == null)
                    {
                        Item.Address = BuildingAddress;
                        Item = await GlobalContext.Client.AddBuildingAsync(Folder, Item);
                    }
                    else
                    {
                        Item.Address = BuildingAddress;
                        await GlobalContext.Client.UpdateBuildingAsync(Item);
                    }

                    if (MapInfo != null)
                    {
                        // A new image gets the "Floorplan" category that LoadImage searches for.
                        // The returned MapInfo carries a key, so the next save goes to the update
                        // branch.
                        if (MapInfo.Key == null)
                        {
                            MapInfo.Image = Map;
                            MapInfo.Category = "Floorplan";
                            MapInfo = await GlobalContext.Client.AddImageToObjectAsync(Item, MapInfo, true);
                        }
                        else if (IsPhotoDirty)
                        {
                            MapInfo.Image = Map;
                            await GlobalContext.Client.UpdateImageAsync(MapInfo);
                        }
                    }
                    // Reached only after every call above succeeded. Any exception skips to the
                    // message box and leaves IsDirty set.
                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BuildingInfo),
                        ItemKey = Item.Key
                    });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BuildingViewModel), nameof(Saving)),
                Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        protected override async Task Initialize()
        {
            // Order matters: LoadImage reads Item.Href after LoadItem; CountryInfo is matched
            // against LocalCountry, which reads the BuildingAddress assigned just before.
            // SingleOrDefault throws if two countries share the same name.
            await LoadItem();
            await LoadImage();
            BuildingAddress = Item?.Address ?? new MailingAddressInfo();
            CountryInfo = Countries.SingleOrDefault(x => x.CommonName == LocalCountry);
            RaisePropertyChanged(string.Empty);
            // Cleared last, after every assignment made during loading.
            IsDirty = false;
        }

        /// <summary>
        /// Skips the lookup when Item.Href is null. If no floorplan is found, HasImage and Map keep
        /// their previous values. Errors go to HandleException and no message box is shown.
        /// </summary>
        public async Task LoadImage()
        {
            try
            {
                if (Item.Href != null)
                {
                    MapInfo = (await GlobalContext.Client.GetImageByCategoryAsync(Item, "Floorplan"));
                    if (MapInfo != null)
                    {
                        HasImage = true;
                        Map = MapInfo.Image;
                        RaisePropertyChanged(() => HasImage);
                        RaisePropertyChanged(() => Map);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, GetType().Name, nameof(LoadImage));
            }
        }
        /// <summary>
        /// Save is enabled by IsDirty alone; validation errors surface only once Saving runs.
        /// </summary>
        public override bool CanSave()
        {
            return IsDirty;
        }

        public override bool CanSaveClose()
        {
            return IsDirty;
        }

        public override void Delete(Action action)
        {
            // This action is what base.Delete receives. It deletes the building on the server,
            // broadcasts RefreshRequired for the same keys and then closes the document.
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteBuildingAsync(Item);
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BuildingInfo),
                        ItemKey = Item.Key
                    });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BuildingViewModel), nameof(Delete)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
            base.Delete(action);
        }

        #region Validation
        /// <summary>
        /// Raising Name and Street, the two validated properties, makes bindings query GetErrors
        /// again, so missing values show as soon as a save starts.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Street);
            }
        }

        public bool HasErrors
        {
            // True when GetErrors(null) returns anything, that is, when either check fails.
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A null name checks both properties but returns only the first failure, the name before
        /// the street. For example, with Name and Street both empty, the result holds only the
        /// building-name message. Property names that are not validated get null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(this.Name))
            {
                if (IsSubmitting && string.IsNullOrEmpty(this.Name))
                {
                    return new string[] { Resources.Please_enter_a_building_name };
                }
            }
            if (propertyName == null || propertyName == nameof(this.Street))
            {
                if (IsSubmitting && string.IsNullOrEmpty(this.Street))
                {
                    return new string[] { Resources.Please_enter_a_street };
                }
            }
            return null;
        }
        #endregion
    }
}
