/*
 * Lists the persons in a folder that have visitor metadata. Create sets Folder after the POCO
 * factory runs, and LoadData and the refresh handler depend on it. Initialize performs the first
 * load. A RefreshRequired for persons in the folder reloads everything, while a note refresh
 * patches the matching row in place. A change to Date also triggers a reload.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Properties;

    public class VisitorsListViewModel : ListViewModel<VisitorsListItemViewModel>
    {
		public virtual string SearchText { get; set; }
        /// <summary>
        /// Defaults to today's date, with no time part.
        /// </summary>
        public virtual DateTime Date { get; set; } = DateTime.Today;

        /// <summary>
        /// DevExpress POCO calls OnDateChanged after the virtual Date property changes, which
        /// starts a reload.
        /// </summary>
        public async void OnDateChanged() => await this.LoadData();

        public static Task<VisitorsListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new VisitorsListViewModel
            {
                Caption = Resources.Visitors,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BOCustomer_16x16.png")
            });
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        public VisitorsListViewModel()
        {
            this.Messenger().Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == this.Folder.Key && x.ForType == typeof(PersonInfo))
                {
                    await this.LoadData();
                }
                
                // Note updates are not filtered by folder; SingleOrDefault throws if two rows
                // share the message's item key.
                if (x.ForType == typeof(NoteInfo))
                {
                    VisitorsListItemViewModel listItem = this.ItemsCollection.SingleOrDefault(y => y.Key == x.ItemKey);
                    
                    if (listItem != null)
                    {
                        // The message object is expected to be the complete new notes array for
                        // that person; the row is updated without reloading.
                        listItem.Item.Notes = (NoteInfo[])x.Object;
                        
                        // Note is computed from Item, so the row must announce the change itself.
                        listItem.RaisePropertyChanged(nameof(listItem.Note));
                    }
                }
            });
        }

        protected override async Task Initialize()
        {
            try
            {
                await this.LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(VisitorsListViewModel), nameof(Initialize)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                this.Close();
            }
        }

        public async Task LoadData()
		{
            try
			{
                // The search keeps persons whose Visitor metadata has a VisitorClassification
                // other than 0 or 5, and OfType drops any results that are not persons.
                var data = (await GlobalContext.Client.SearchAsync(this.Folder, "type:Person { \"Metadata.Values.VisitorClassification\" : { \"$exists\" : true }, \"$nor\" : [{ \"Metadata.Values.VisitorClassification\" : 0 }, { \"Metadata.Values.VisitorClassification\" : 5 }], \"Metadata.Application\" : \"Visitor\" }")).OfType<PersonInfo>().Select(x => new VisitorsListItemViewModel(x));

                // The collection is cleared and refilled, so each load replaces the list
                // wholesale.
                this.ItemsCollection.Clear();
                this.ItemsCollection.AddRange(data);
            }
            catch (Exception ex)
            {
                // Before initialization, errors reach Initialize, which shows them and closes;
                // later failures keep the existing rows.
                if (this.IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(VisitorsListViewModel), nameof(LoadData));
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Opens the notes dialog for the chosen visitor's person record.
        /// </summary>
        public void Notes(VisitorsListItemViewModel visitorsListItem)
		{
			NotesViewModel.ShowDialog(visitorsListItem.Item);
		}
	}
}
