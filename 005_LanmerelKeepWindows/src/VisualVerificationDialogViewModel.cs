/*
 * Lets the user pick readers or access levels for visual verification and stores the choice in the
 * current user's UserSettings metadata. ShowDialog builds the view model and window, blocks until
 * the window closes, and returns the view model so the caller can read ButtonResult and
 * SelectedItems. BatchReaders and BatchAccessLevels each load the stored settings to preselect
 * items, open a batch-assignment dialog, and rebuild SelectedItems from its result. Each then
 * saves the settings and closes the window. The settings' IsReader flag records whether the stored
 * keys are readers or access levels.
 */
#nullable enable
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class VisualVerificationDialogViewModel : BindableBase
    {
        private VisualVerificationDialogView VisualVerificationDialogView { get; set; }
        /// <summary>
        /// ShowDialog sets this to an empty collection before showing the window, and both batch
        /// methods replace or refill it. After access levels are chosen, it holds the readers those
        /// levels grant, not the access levels themselves.
        /// </summary>
        public ObservableCollection<AssociationViewModel> SelectedItems { get; set; } = null;
        public bool Readers { get; set; }
        public bool AccessLevels { get; set; }
        /// <summary>
        /// Stays Cancel unless a batch method reaches its save, so closing the window any other way
        /// reports Cancel.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        /// <summary>
        /// Show Prompt Window.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public static VisualVerificationDialogViewModel ShowDialog(
            string   title)
        {
            // ViewModelSource builds a generated subclass, which exposes public methods such as
            // Cancel and BatchReaders as commands the view can bind to.
            var viewModel = ViewModelSource.Create(() => new VisualVerificationDialogViewModel());

            viewModel.VisualVerificationDialogView = new VisualVerificationDialogView {Owner = GlobalContext.MainView, Title = title};
            viewModel.VisualVerificationDialogView.DataContext = viewModel;
            viewModel.SelectedItems = new ObservableCollection<AssociationViewModel>();

            // Blocks until Cancel or a batch method closes the window, so the returned view model
            // already holds the final result.
            viewModel.VisualVerificationDialogView.ShowDialog();

            return viewModel;
        }

        /// <summary>
        /// Close cancel and return nothing.
        /// </summary>
        public void Cancel()
        {
            ButtonResult = PromptButtons.Cancel;
            VisualVerificationDialogView.Close();
        }

        public async Task BatchReaders()
        {
            var userSettings = await GlobalContext.LoadUserSettings();

            // Missing settings fall back to defaults, so the steps below can still read and
            // overwrite them.
            var settings = userSettings ?? new UserSettingsModel();

            // Only DorveviaReader and EngageReader documents are offered, sorted by CommonName so
            // the selection list has a stable order.
            var readers = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder, "{ $or: [ { _t: 'DorveviaReader' },  { _t: 'EngageReader' } ] }")).Select(x => new 
                AssociationViewModel(x, true)).OrderBy(z => z.CommonName));

            // Stored keys are used for preselection only when they were saved as readers; keys
            // saved by the access-level path are ignored here.
            if (settings.IsReader && settings.VisualVerificationItems.Any())
            {
                SelectedItems = new ObservableCollection<AssociationViewModel>(readers.Where(x => settings.VisualVerificationItems.Any(y => y == x.Item.Key)));
            }

            // SelectedItems is passed in as the preselection; it is rebuilt below from the
            // dialog's own items.
            var result = BatchAssignmentViewModel.ShowDialog(readers, SelectedItems, Properties.Resources.Visual_Verification_Reader_Select);

            if (result.ButtonResult == PromptButtons.Ok)
            {
                if (SelectedItems.Any())
                {
                    SelectedItems.Clear();
                }

                foreach (var batchAssignmentItem in result.BatchAssignmentItems)
                {
                    if (batchAssignmentItem.IsSelected)
                    {
                        // Item comes from the matching search result; Single throws if no reader,
                        // or more than one, carries that key.
                        SelectedItems.Add(new AssociationViewModel(null, true) 
                        { 
                            Key = batchAssignmentItem.Key,
                            Item = readers.OfType<AssociationViewModel>().Single(x => x.Key == batchAssignmentItem.Key).Item
                        });
                    }
                }
            }
          
            // This runs whether or not the batch dialog was confirmed, so after a cancel the
            // preselected readers are saved and the window still closes with Ok.
            settings.VisualVerificationItems = SelectedItems.Select(x => x.Item.Key).ToArray();
            settings.IsReader = true;

            await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, "UserSettings", settings);

            ButtonResult = PromptButtons.Ok;
            VisualVerificationDialogView.Close();
        }

        public async Task BatchAccessLevels()
        {
            var userSettings = await GlobalContext.LoadUserSettings();

            var settings = userSettings ?? new UserSettingsModel();

            var accessLevels = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetAccessLevelsAsync(GlobalContext.CurrentFolder))
                .Select(x => new AssociationViewModel(x, true)).OrderBy(z => z.CommonName));

            // Mirrors BatchReaders: stored keys preselect access levels only when they were not
            // saved as readers.
            if (!settings.IsReader && settings.VisualVerificationItems.Any())
            {
                SelectedItems = new ObservableCollection<AssociationViewModel>(accessLevels.Where(x => settings.VisualVerificationItems.Any(y => y == x.Item.Key)));
            }

            var result = BatchAssignmentViewModel.ShowDialog(accessLevels, SelectedItems, Properties.Resources.Visual_Verification_Access_Level_Select);

            // Unlike BatchReaders, a cancel here empties the selection and returns without saving
            // the settings or closing the window.
            if (result.ButtonResult != PromptButtons.Ok)
            {
                SelectedItems.Clear();
                return;
            }

            if (result.ButtonResult == PromptButtons.Ok)
            {
                if (SelectedItems.Any())
                {
                    SelectedItems.Clear();
                }

                foreach (var batchAssignmentItem in result.BatchAssignmentItems)
                {
                    if (batchAssignmentItem.IsSelected)
                    {
                        //add the access level`s vector info

                        var accessLevel = accessLevels.Single(x => x.Key == batchAssignmentItem.Key).Item as AccessLevelInfo;

                        // Merges reader IDs from normal and elevator entries; the check below
                        // skips repeats, so level A with readers R1, R2 and level B with R2, R3
                        // yield R1, R2, R3.
                        var vectorReaders = accessLevel.AccessLevelEntries.Select(x => x.ReaderId).ToList();

                        vectorReaders.AddRange(accessLevel.ElevatorAccessLevelEntries.Select(x => x.ReaderId));

                        foreach (var reader in vectorReaders)
                        {
                            if (!SelectedItems.Any(x => x.Key == reader))
                            {
                                // These entries carry only the key, wrapped in a bare BaseInfo,
                                // because reader documents are not fetched on this path.
                                SelectedItems.Add(new AssociationViewModel(null, true)
                                {
                                    Key = reader,
                                    Item = new BaseInfo
                                    {
                                        Key = reader
                                    }
                                });
                            }
                        }

                    }
                }
            }

            // The settings store the chosen access-level keys, not the expanded readers in
            // SelectedItems. IsReader false marks them as access levels for the next preselection.
            settings.VisualVerificationItems = result.BatchAssignmentItems.Where(x => x.IsSelected).Select(x => x.Key).ToArray();
            settings.IsReader = false;

            await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, "UserSettings", settings);

            ButtonResult = PromptButtons.Ok;
            VisualVerificationDialogView.Close();
        }
    }
}
