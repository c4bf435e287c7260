/*
 * View model for the restricted-visitor list, plus a row view model for scheduled cron jobs.
 * Create fills in images, folder and caption. Initialize then loads the person records in that
 * folder that carry the restricted-visitor metadata, and fetches each one's ID photo or a
 * placeholder image. A refresh message for the folder's metadata reloads the list. UnRestrict
 * removes the metadata after confirmation. ChangeLayout flips between card and grid view and
 * raises change notices for the button text and image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// ViewModel POCO class for <see cref="RestrictedAccessListView"/>.
    /// </summary>
    public class RestrictedAccessListViewModel : ListViewModel<RestrictedAccessListItemViewModel>
    {
        public RestrictedAccessListItemViewModel Selected { get; set; }

        public ImageSource GridLayout { get; set; }

        public ImageSource CardLayout { get; set; }

        /// <summary>
        /// Img and Layout describe the layout the button switches to, not the current one. While
        /// IsCardView is true (the default), they give the grid image and the grid text.
        /// </summary>
        public ImageSource Img => IsCardView ? GridLayout : CardLayout;

        public string Layout => IsCardView ? Properties.Resources.Grid_Layout : Properties.Resources.Card_Layout;

        public bool IsCardView { get; set; } = true;

        public RestrictedAccessListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(
                this,
                async x =>
                {
                    // Folder is read when a message arrives, not at registration, so the check
                    // sees the folder that Create assigned after construction.
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(MetadataItem))
                        await LoadData();
                });
        }

        public static Task<RestrictedAccessListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy of this class rather than a
            // plain instance. The properties are set on that proxy.
            var result = ViewModelSource.Create(() => new RestrictedAccessListViewModel());
            result.CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BORules_16x16.png");
            result.GridLayout = DXImageHelper.GetImageSource("/Images/Grid/GridHorizontalLines_16x16.png");
            result.CardLayout = DXImageHelper.GetImageSource("/Images/Grid/Cards_16x16.png");
            result.Folder = folder;
            result.Caption = Properties.Resources.Restricted_Access;
            result.TargetName = DocumentHostKey;
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
            try
            {
                // If loading fails before initialization, LoadData rethrows. The error is then
                // shown in a message box and the panel closes.
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(VisitsListViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = (await GlobalContext.Client.SearchAsync(
                    Folder,
                    "type:Person {'Metadata.Application' : 'lanmerel.visitormanagement.restrictedvisitor'}")).OfType<PersonInfo>().Select(x => new RestrictedAccessListItemViewModel(x));

                // The list is cleared and refilled first. Photos and metadata are then filled in
                // one item at a time on the items already in the collection.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items);

                foreach (var item in ItemsCollection)
                {
                    try
                    {
                        // If the photo lookup returns null or has no image, the embedded
                        // placeholder is used. If it throws, the handler below sets the same
                        // placeholder, so every item still gets an image and a GetMetaData call.
                        item.Image = (await GlobalContext.Client.GetImageByCategoryAsync(item.Item, "ID Photo"))?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/" + GetType().Assembly.GetName().Name + ";component/Images/placeholder.png"));
                        item.GetMetaData();
                    }
                    catch (Exception)
                    {
                        item.Image = GlobalContext.UriToByteArray(new Uri("pack://application:,,,/" + GetType().Assembly.GetName().Name + ";component/Images/placeholder.png"));
                        item.GetMetaData();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors before initialization go back to Initialize. Later reload errors are only
                // passed to HandleException, and the list keeps whatever state it reached.
                if (!IsInitialized) throw;

                var message = GlobalContext.HandleException(ex, nameof(RestrictedAccessListViewModel), nameof(LoadData));
            }
        }

        public void Notes(RestrictedAccessListItemViewModel restrictedAccessListItem)
        {
            NotesViewModel.ShowDialog(restrictedAccessListItem.Item);
        }
        
        public virtual void OpenVisitor(PersonInfo person)
        {
            Messenger.Default.Send(
                new ShowDocumentRequest
                {
                    Key = person.Key,
                    ViewModelFactory = async () => await PersonViewModel.Create(GlobalContext.CurrentFolder, person)
                });
        }

        public virtual async Task UnRestrict(PersonInfo person)
        {
            // Nothing is changed unless the user picks OK in the confirmation dialog.
            if (DXMessageBox.Show(
                    Properties.Resources.Restricted_Access_Confirm,
                    Properties.Resources.Remove_Restricted_Access,
                    System.Windows.MessageBoxButton.OKCancel) 
                == MessageBoxResult.OK)
            {
                try
                {
                    await GlobalContext.Client.RemoveMetadataAsync(person, "lanmerel.visitormanagement.restrictedvisitor");
                    // The row is removed locally only after the server call returns.
                    // SingleOrDefault throws if two rows share the key, and that exception is
                    // caught below.
                    ItemsCollection.Remove(ItemsCollection.SingleOrDefault(x => x.Item.Key == person.Key));
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(RestrictedAccessListViewModel), nameof(UnRestrict));
                }
            }
        }

        public void ChangeLayout()
        {
            // The flip comes before the notices, so bindings reading Layout and Img see the new
            // value.
            IsCardView = !IsCardView;
            RaisePropertyChanged(() => Layout);
            RaisePropertyChanged(() => Img);
        }
    }

    public class ScheduledReportListItemViewModel : InfoViewModel<CronJobInfo>
    {
        public ScheduledReportListItemViewModel(CronJobInfo cronJob, JobDefinitionInfo job, string alternativeDescription = null, string taskType = null)
            : base(cronJob)
        {
            JobDefinition = job;
            // The job's CommonName is used when a job definition exists. Otherwise the caller's
            // alternative text is used, which may itself be null.
            Description = job?.CommonName ?? alternativeDescription;
            // A job is treated as local when there is no definition or the definition has no
            // Description. Local jobs show empty schedule and next-run text.
            IsLocal = job?.Description == null;
            // Takes the CommonName of the single RunAs link. The user is null when there is none,
            // and more than one such link throws here.
            User = cronJob.ObjectLinks.SingleOrDefault(x => x.Relation == "RunAs")?.CommonName;
            TaskType = taskType;
        }

        public string TaskType { get; set; }

        public string User { get; set; }

        public bool IsLocal { get; set; }

        public string CronScheduleDescription => !IsLocal ? Item.CronScheduleDescription : "";

        public string NextRunOn => !IsLocal ? (Item.NextRunOn?.ToLocalTime().ToShortDateString() + " " + Item.NextRunOn?.ToLocalTime().ToLongTimeString()) : "";

        /// <summary>
        /// When LastRunOn is null, the two null parts join around the space, so this returns a
        /// single space rather than an empty string.
        /// </summary>
        public string LastRunOn => (Item.LastRunOn?.ToLocalTime().ToShortDateString() + " " + Item.LastRunOn?.ToLocalTime().ToLongTimeString());

        /// <summary>
        /// NotBefore and NotAfter are formatted as stored, without the local-time conversion used
        /// for the run times, and are empty when null.
        /// </summary>
        public string NotBefore => (Item.NotBefore?.ToShortDateString() ?? "");

        public string NotAfter => (Item.NotAfter?.ToShortDateString() ?? "");

        public string Description { get; set; }

        public JobDefinitionInfo JobDefinition { get; set; }

        public string TimeZone => Item.TimeZone;

        public bool IsEnabled => Item.IsEnabled;
    }
}
