/*
 * Lists who can pass which reader, or which readers a person can pass, as of the current UTC time.
 * Create sets the folder, item and reader kind. Initialize runs the first LoadData, and messenger
 * refreshes repeat it. A person gets rows from their active access levels. A reader gets rows from
 * the matching access levels and their people.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides view model logic for viewing access rights.
    /// </summary>
    public class AccessRightsListViewModel : ListViewModel<AccessRightsListItemViewModel>
    {
        public BaseInfo Item { get; set; }

        public bool IsForPerson => Item is PersonInfo;

        /// <summary>
        /// Item must be set before Key is read, which Create does.
        /// </summary>
        public override string Key => base.Key + Item.Key;
        /// <summary>
        /// Both flags stay true for a person. Create narrows them for a reader.
        /// </summary>
        public virtual bool IsReader { get; set; } = true;
        public virtual bool IsElevatorReader { get; set; } = true;

        public AccessRightsListViewModel()
        {
            // Three independent checks run on each RefreshRequired. A change to a related type in
            // this folder reloads the list. A rename of the item updates its name and caption. A
            // delete closes the panel when the item, one of its downstream linked objects, or its
            // controller is removed.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key)
                    if (x.ForType == typeof(AccessLevelInfo) || x.ForType == typeof(ScheduleInfo) || x.ForType == typeof(ElevatorAccessLevelInfo) || Item is PersonInfo && x.ForType == typeof(DorveviaReaderInfo) || Item is DorveviaReaderInfo && x.ForType == typeof(PersonInfo))
                        await LoadData();
                if (x.CommonName != null && x.ItemKey != null)
                    if (x.ItemKey == Item?.Key)
                    {
                        Item.CommonName = x.CommonName;
                        Caption = Properties.Resources.Access_Rights + " " + Properties.Resources.For + " " + Item.CommonName;
                    }
                if (x.Action == "Delete" && x.ItemKey != null)
                    if (x.ItemKey == Item?.Key || Item is DorveviaReaderInfo && (Item.ObjectLinks.Any(y => y.Relation == "Downstream" && y.LinkedObjectKey == x.ItemKey) || x.ItemKey == ((DorveviaReaderInfo)Item).ControllerKey))
                        Close();
            });
        }

        public static Task<AccessRightsListViewModel> Create(FolderInfo folder, BaseInfo item)
        {
            // ViewModelSource builds the DevExpress POCO proxy, which adds change notification to
            // the virtual properties.
            var viewModel = ViewModelSource.Create(() => new AccessRightsListViewModel());
            viewModel.Caption = Properties.Resources.Access_Rights + (" " + Properties.Resources.For + " " + item.CommonName);
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/accessrights.png"));
            viewModel.Folder = folder;
            viewModel.Item = item;
            if (viewModel.Item is DorveviaReaderInfo)
            { 
                // A reader with ElevatorType None counts as a door reader; any other value counts
                // as an elevator reader.
                viewModel.IsReader = ((DorveviaReaderInfo)viewModel.Item).ElevatorType == DorveviaElevatorType.None;
                viewModel.IsElevatorReader = ((DorveviaReaderInfo)viewModel.Item).ElevatorType != DorveviaElevatorType.None;
            }
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // LoadData rethrows while the view model is not yet initialized, so first-load
                // failures arrive here and close the panel.
                await LoadData();
            }
            catch (Exception exc)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(exc, nameof(AccessRightsListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // The list is cleared and rebuilt in full on every call.
                ItemsCollection.Clear();
                if (Item is PersonInfo personInfo)
                {
                    // A person gets rows only when at least one card assignment is enabled and
                    // current. If not, the list stays empty.
                    if (personInfo.CardAssignments.Any(y => y.IsDisabled == false && DateTime.UtcNow.Between(y.ActiveOn, y.ExpiresOn)))
                    {
                        // Access levels whose StartsOn..EndsOn range excludes now are dropped. A
                        // missing bound counts as open.
                        var accessLevels = (await GlobalContext.Client.GetAccessLevelsForPersonAsync(personInfo)).ConditionalWhere(true, x => DateTime.UtcNow.Between(x?.StartsOn ?? DateTime.MinValue, x?.EndsOn ?? DateTime.MaxValue)).ToList();
                        if (accessLevels.SelectMany(x => x.AccessLevelEntries).Select(x => x.ReaderId).Concat(accessLevels.SelectMany(x => x.ElevatorAccessLevelEntries).Select(x => x.ReaderId)).Any())
                        {
                            // Reader IDs from door and elevator entries are de-duplicated and
                            // fetched in one request.
                            var readers = await GlobalContext.Client.GetByIdsAsync(accessLevels.SelectMany(x => x.AccessLevelEntries).Select(x => x.ReaderId).Concat(accessLevels.SelectMany(x => x.ElevatorAccessLevelEntries).Select(x => x.ReaderId)).Distinct().ToArray());
                            // Each entry yields one row. For example, a level with two door
                            // entries and one elevator entry gives three rows. A reader key not
                            // found gives a null item.
                            ItemsCollection.AddRange(accessLevels.SelectMany(x => x.AccessLevelEntries.Select(y => new AccessRightsListItemViewModel(readers.SingleOrDefault(z => z.Key == y.ReaderId), y.ScheduleCommonName, x.CommonName, null))));
                            ItemsCollection.AddRange(accessLevels.SelectMany(x => x.ElevatorAccessLevelEntries.Select(y => new AccessRightsListItemViewModel(readers.SingleOrDefault(z => z.Key == y.ReaderId), null, x.CommonName, y.ElevatorAccessLevelCommonName))));
                        }
                    }
                }
                if (Item is DorveviaReaderInfo)
                {
                    // The search filters on elevator or door entries for this reader's key.
                    // Currently valid levels are then expanded to people concurrently, and the
                    // results are flattened.
                    var item = (await Task.WhenAll((await GlobalContext.Client.SearchAsync(Folder, IsElevatorReader ? $"type:AccessLevel {{\"ElevatorAccessLevelEntries.ReaderId\":ObjectId(\"{Item.Key}\")}}" : $"type:AccessLevel {{\"AccessLevelEntries.ReaderId\":ObjectId(\"{Item.Key}\")}}")).OfType<AccessLevelInfo>().ConditionalWhere(true, x => DateTime.UtcNow.Between(x?.StartsOn ?? DateTime.MinValue, x?.EndsOn ?? DateTime.MaxValue)).Select(x => LoadPeopleForAccessLevel(x)))).SelectMany(x => x);
                    if (item != null)
                        ItemsCollection.AddRange(item);
                }
            }
            catch (Exception exc)
            {
                // Before initialization the error propagates to Initialize. Afterwards it is only
                // handled, and the list keeps what was added.
                if (IsInitialized == false)
                    throw exc;
                GlobalContext.HandleException(exc, nameof(AccessRightsListViewModel), nameof(LoadData));
            }
        }
        public async Task<IEnumerable<AccessRightsListItemViewModel>> LoadPeopleForAccessLevel(AccessLevelInfo accessLevel)
        {
            try
            {
                // Only people holding an enabled, current card assignment are kept.
                var people = (await GlobalContext.Client.GetPeopleForAccessLevelAsync(accessLevel)).ConditionalWhere(true, x => x.CardAssignments.Any(y => y.IsDisabled == false && DateTime.UtcNow.Between(y.ActiveOn, y.ExpiresOn)));
                // Each entry for this reader is paired with every kept person. For example, two
                // matching entries and three people give six rows.
                return IsElevatorReader
                    ? accessLevel.ElevatorAccessLevelEntries
                        .Where(x => x.ReaderId == Item.Key)
                        .SelectMany(x => people.Select(y => new AccessRightsListItemViewModel(y, null, accessLevel.CommonName, x.ElevatorAccessLevelCommonName)))
                    : accessLevel.AccessLevelEntries
                        .Where(x => x.ReaderId == Item.Key)
                        .SelectMany(x => people.Select(y => new AccessRightsListItemViewModel(y, x.ScheduleCommonName, accessLevel.CommonName, null)));
            }
            catch (Exception exc)
            {
                if (IsInitialized == false)
                    throw exc;
                GlobalContext.HandleException(exc, nameof(AccessLevelViewModel), nameof(LoadPeopleForAccessLevel));
                // After initialization a failed lookup is handled and yields null instead of rows.
                return null;
            }
        }
    }
}
