/*
 * Wraps a BaseInfo record so a view can bind to it, showing its name, schedule dates, icon and
 * visitor restriction. Key, Item, PreviousItem, SearchResults, IsEnabled and UpdateResults live in
 * DevExpress BindableBase storage. CommonName, ActiveOn and ExpiresOn read and write straight
 * through to Item and raise their change notices by hand. Update tags a plain access level as
 * scheduled, which then makes CanEdit return false.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class AssociationViewModel : BindableBase, IInfoViewModel
    {
        public string Key
        {
            get { return GetProperty(() => Key); }
            set { SetProperty(() => Key, value); }
        }
        public string CommonName
        {
            get { return Item?.CommonName; }
            set { Item.CommonName = value; RaisePropertyChanged(() => CommonName); }
        }
        public DateTime? ActiveOn
        {
            get { return (Item as ScheduledAccessLevelInfo)?.ActiveOn; }
            // Setting requires Item to be a ScheduledAccessLevelInfo, because the direct cast
            // throws for any other type.
            set { ((ScheduledAccessLevelInfo)Item).ActiveOn = value; RaisePropertyChanged(() => ActiveOn); }
        }
        public DateTime ExpiresOn
        {
            get
            {
                // Items that are not scheduled read as default(DateTime). A scheduled item with no
                // expiry reads as the current UTC time on each get.
                if (!(Item is ScheduledAccessLevelInfo))
                    return default(DateTime);

                return ((Item as ScheduledAccessLevelInfo)?.ExpiresOn) ?? DateTime.UtcNow;
            }
            set { ((ScheduledAccessLevelInfo)Item).ExpiresOn = value; RaisePropertyChanged(() => ExpiresOn); }
        }
        public BaseInfo Item
        {
            get { return GetProperty(() => Item); }
            set
            {
                // Only the first replaced value is kept. The constructor's assignment stores null,
                // so the next assignment saves the constructor's item and later ones leave it
                // alone.
                if (PreviousItem == null)
                    PreviousItem = GetProperty(() => Item);

                SetProperty(() => Item, value);
            }
        }
        public BaseInfo PreviousItem
        {
            get { return GetProperty(() => PreviousItem); }
            set { SetProperty(() => PreviousItem, value); }
        }
        public ObservableCollection<AssociationViewModel> SearchResults
        {
            get { return GetProperty(() => SearchResults); }
            set { SetProperty(() => SearchResults, value); }
        }
        public ImageSource Icon
        {
            get
            {
                if (Item == null)
                    return null;

                return GlobalContext.GetImageForType(Item);
            }
        }
        public bool IsRestrictedAccess
        {
            get
            {
                // Any confirms that a Visitor entry exists. Single then throws if there is more
                // than one, and its Values string is parsed as a JSON VisitorModel.
                if (Item is PersonInfo && Item.Metadata?.Any(x => x.Application == "Visitor") == true)
                    return JsonConvert.DeserializeObject<VisitorModel>(Item.Metadata.Single(x => x.Application == "Visitor").Values).VisitorClassification == VisitorClassificationType.RestrictedAccess;

                return false;
            }
        }

        public AssociationViewModel(BaseInfo item = null, bool isEnabled = true)
        {
            // Key is copied only here and does not follow later changes to Item.
            Key = item?.Key;
            Item = item;
            IsEnabled = isEnabled;
            SearchResults = new ObservableCollection<AssociationViewModel>();
        }

        public virtual bool UpdateResults
        {
            get { return GetProperty(() => UpdateResults); }
            // Assigning true raises a change to true and then one back to false, so the property
            // works as a one-shot signal and reads false afterwards.
            set { SetProperty(() => UpdateResults, value); SetProperty(() => UpdateResults, false); }
        }
        public bool CanEdit
        {
            get
            {
                // This matches the suffix that Update appends, so access levels it has tagged
                // become read-only.
                if (Item is AccessLevelInfo acl && acl.CommonName?.Contains(Properties.Resources.Scheduled_Access_Level) == true)
                    return false;
                return true;
            }
        }
        public bool IsEnabled
        {
            get { return GetProperty(() => IsEnabled); }
            set { SetProperty(() => IsEnabled, value); }
        }
        public void Update()
        {
            if (Item is AccessLevelInfo && !(Item is ScheduledAccessLevelInfo))
                Item.CommonName = Item.CommonName + " " + Properties.Resources.Scheduled_Access_Level;

            IsEnabled = false;
            // Raised explicitly so listeners are notified even when IsEnabled was already false
            // and SetProperty saw no change.
            RaisePropertyChanged(() => IsEnabled);
        }
    }
}
