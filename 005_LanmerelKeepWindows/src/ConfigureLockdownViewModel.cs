using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents the <see cref="ConfigureLockdownViewModel"/> class.
    /// </summary>
    public class ConfigureLockdownViewModel : DocumentViewModel<FolderInfo>
    {
        /// <summary>
        /// Gets/Sets the ConfigureLockdownView.
        /// </summary>
        private ConfigureLockdownView ConfigureLockdownView;

        /// <summary>
        /// Gets/Sets the AssignedLockDownAccessLevelKey.
        /// </summary>
        public virtual string AssignedLockDownAccessLevelKey { get; set; }

        /// <summary>
        /// Gets/Sets the AccessLevels.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<AccessLevelInfo>> AccessLevels { get; set; } = new ObservableCollection<BaseViewModel<AccessLevelInfo>>();

        /// <summary>
        /// Represents the ctor for the <see cref="ConfigureLockdownViewModel"/> class.
        /// </summary>
        public ConfigureLockdownViewModel()
            : base(null)
        {
            // The handler ignores refreshes for other folders or other types, so only a change to
            // this folder's access levels reloads the list while the dialog is open.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AccessLevelInfo))
                {
                    await LoadAccessLevels();
                }
            });
        }

        /// <summary>
        /// Shows the <see cref="ConfigureLockdownView"/> as a dialog.
        /// </summary>
        /// <param name="folder">The <see cref="FolderInfo"/> to configure.</param>
        /// <returns>A <see cref="ConfigureLockdownViewModel"/>.</returns>
        public static ConfigureLockdownViewModel ShowDialog(FolderInfo folder)
        {
            // ViewModelSource builds the POCO proxy, so the virtual properties raise change
            // notifications and the OnXChanged methods are called.
            var viewModel = ViewModelSource.Create(() => new ConfigureLockdownViewModel());
            // Folder must be set before the view is shown, since loading reads Folder.
            viewModel.Folder = folder;

            viewModel.ConfigureLockdownView = new ConfigureLockdownView
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel,
            };

            // ShowDialog blocks until the window closes, so the returned view model already holds
            // the final state.
            viewModel.ConfigureLockdownView.ShowDialog();
            return viewModel;
        }

        /// <summary>
        /// Represents an override of the <see cref="DocumentViewModel{TModel}"/> <see cref="Initialize"/> class.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        protected override async Task Initialize()
        {
            // Both loads run at the same time; neither depends on the other.
            await Task.WhenAll(new[]
            {
                LoadAccessLevels(),
                LoadAssignedLockDownAccessLevel(),
            });
        }

        /// <summary>
        /// Represents an override of the <see cref="PanelViewModel"/> <see cref="OnPropertyChanged(object, System.ComponentModel.PropertyChangedEventArgs)"/> class.
        /// </summary>
        /// <param name="sender">A <see cref="object"/>.</param>
        /// <param name="e">A <see cref="System.ComponentModel.PropertyChangedEventArgs"/>.</param>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A replaced AccessLevels collection skips the base handling, so reloading the list is
            // not treated like an edit by the user.
            if (e.PropertyName != nameof(AccessLevels))
            {
                base.OnPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Loads the <see cref="AccessLevels"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task LoadAccessLevels()
        {
            try
            {
                // Without read permission on access levels the list stays empty and no request is
                // made.
                if (GlobalContext.HasReadPermission(new[] { "AccessLevel" }))
                {
                    var accessLevels = await GlobalContext.Client.GetAccessLevelsAsync(Folder);

                    // The collection is replaced, not refilled, so bindings see one change instead
                    // of one per item.
                    AccessLevels = new ObservableCollection<BaseViewModel<AccessLevelInfo>>(accessLevels.Select(x => new BaseViewModel<AccessLevelInfo>(x)));
                }
            }
            catch (Exception ex)
            {
                // During initialization the error goes up to the caller; after that it is only
                // handled here, so a later refresh cannot fault the dialog.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ConfigureLockdownViewModel), nameof(LoadAccessLevels));
            }
        }

        /// <summary>
        /// Loads the assigned <see cref="AccessLevelInfo"/> .
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task LoadAssignedLockDownAccessLevel()
        {
            try
            {
                var connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "LockDownAccessLevel");
                // SingleOrDefault gives null when no level is connected and throws when more than
                // one is connected.
                AssignedLockDownAccessLevelKey = connectedObjects.Select(x => x.Key).SingleOrDefault();
            }
            catch (Exception ex)
            {
                if(!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ConfigureLockdownViewModel), nameof(LoadAssignedLockDownAccessLevel));
            }
        }

        /// <summary>
        /// Represents an override of the <see cref="PanelViewModel"/> <see cref="Saving"/> class.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public override async Task Saving()
        {
            try
            {
                // The view closes only if saving succeeds; on failure the error is shown and the
                // dialog stays open.
                await SetConnectedObject(Folder, "LockDownAccessLevel", AssignedLockDownAccessLevelKey, AccessLevels);
                ConfigureLockdownView.Close();
            }
            catch (Exception ex)
            {
                global::DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ConfigureLockdownViewModel), nameof(Saving)), Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }
    }
}
