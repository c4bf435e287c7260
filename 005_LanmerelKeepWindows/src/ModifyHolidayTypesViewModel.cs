namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.Windows.Properties;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    /// <summary>
    /// A dialog to edit the display names of the holiday groups
    /// of an instance.
    /// </summary>
    public class ModifyHolidayTypesViewModel : PanelViewModel
    {
        #region Properties

        public ModifyHolidayTypesView ModifyHolidayTypesView { get; set; }

        public ObservableCollection<ConfigurationsObject> DisplayNames { get; set; }

        public class ConfigurationsObject
        {
            public string Group { get; set; }
            public string DisplayName { get; set; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a view model for editing the holiday group names of a specified Instance and shows it as a dialog.
        /// </summary>
        public static ModifyHolidayTypesViewModel ShowDialog(InstanceInfo instance, HolidayTypesConfiguration configuration)
        {
            var viewModel = ViewModelSource.Create(() => new ModifyHolidayTypesViewModel());
            var index = 0;
            // Group labels are numbered from 1 in the order of TypeNames, for example "Group 1"
            // through "Group 8", and that order is kept when the names are saved back.
            viewModel.DisplayNames = new ObservableCollection<ConfigurationsObject>(configuration.TypeNames.Select(x => new ConfigurationsObject() { Group = $"{Properties.Resources.Group} {++index}", DisplayName = x }));
            viewModel.ModifyHolidayTypesView = new ModifyHolidayTypesView { Owner = GlobalContext.MainView };
            viewModel.Folder = instance;
            viewModel.ModifyHolidayTypesView.Title = Resources.Edit_Holiday_Group_Names ?? "";
            viewModel.ModifyHolidayTypesView.DataContext = viewModel;
            // ShowDialog blocks until the window closes, so the returned view model reflects the
            // dialog's final state.
            viewModel.ModifyHolidayTypesView.ShowDialog();
            return viewModel;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Attempts to save the holiday group names to the server
        /// and requests a refresh of the UI afterwards in the case of a successful save.
        /// </summary>
        public async Task Saving()
        {
            try
            {
                // Blank and whitespace-only names are rejected before the uniqueness check, which
                // also guarantees DisplayName is not null when ToLower is called below.
                if (DisplayNames.Any(x => string.IsNullOrWhiteSpace(x.DisplayName)))
                {
                    DXMessageBox.Show(Resources.Warrning_all_holiday_group_names_require_a_valid_display_name,
                        Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }

                // Counting distinct lower-cased names means two entries that differ only in letter
                // case count as duplicates. The result must be exactly 8, so the check assumes the
                // list always holds eight groups; a list of any other length is rejected as not
                // unique even when every name differs.
                var nameCount = DisplayNames.GroupBy(x => x.DisplayName.ToLower()).Count();
                if (nameCount != 8)
                {
                    DXMessageBox.Show(Resources.Warrning_all_holiday_group_names_must_be_unique, 
                        Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }

                await GlobalContext.Client.SetHolidayTypesConfigurationAsync(Folder as InstanceInfo, new HolidayTypesConfiguration
                {
                    TypeNames = DisplayNames.Select(x => x.DisplayName).ToArray()
                });

                await Task.CompletedTask;
                // Other screens are told to reload only after the server call has returned without
                // throwing; a failed save skips this and leaves the dialog open.
                MessengerExtensions.Send(Messenger.Default, new RefreshRequired
                {
                    FolderKey = Folder.Key,
                    ForType = typeof(HolidayTypesConfiguration)
                });
                ModifyHolidayTypesView.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including one from the server call, is shown to the user instead of
                // propagating, and the dialog stays open so the names can be edited again.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ModifyHolidayTypesViewModel), nameof(Saving)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        #endregion

        #region Page Overrides

        /// <summary>
        /// Nothing needs to be loaded; the names are provided when the dialog is shown.
        /// </summary>
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
