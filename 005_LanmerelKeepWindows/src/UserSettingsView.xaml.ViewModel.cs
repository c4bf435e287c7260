/*
 * Runs the user settings document. Create builds it for a folder, and Initialize loads the
 * floorplan choices and then the user's settings, closing the document with an error box if either
 * step fails. Edits arriving through UserSettingsPropertyChanged set IsDirty and may flag a folder
 * explorer refresh. Saving writes the wrapped settings item to the current user's metadata and
 * then clears both flags. Theme changes are applied live while editing; on close the theme is
 * compared with freshly loaded settings and switched back if they differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class UserSettingsViewModel : DocumentViewModel<BaseInfo>
    {
        public override string Key => "UserSettingsViewModel";
        /// <summary>
        /// While IsDirty is true the caption gains a trailing "*", e.g. "User Settings*".
        /// </summary>
        public override string Caption => Resources.User_Settings + (IsDirty ? "*" : string.Empty);
        public override bool ShowLoading => IsActive && !IsInitialized;

        public virtual UserSettingsItemViewModel UserSettings { get; set; }

        public virtual List<FloorplanInfo> Floorplans { get; set; }

        /// <summary>
        /// Set when either navigation option changes; Saving reads it to decide whether to
        /// broadcast RefreshRequired, then resets it.
        /// </summary>
        public bool RefreshFolderExplorer { get; set; }

        public UserSettingsViewModel() : base(null)
        {
        }

        public static Task<UserSettingsViewModel> Create(FolderInfo folder)
        {
            var view = ViewModelSource.Create(() => new UserSettingsViewModel
            {
                Caption = Properties.Resources.User_Settings,
                CaptionImage = DXImageHelper.GetImageSource("/Images/People/PublicFix_16x16.png")
            });

            view.Folder = folder;
            view.TargetName = DocumentHostKey;

            return Task.FromResult(view);
        }

        protected override async Task Initialize()
        {
            try
            {
                // The loads run in sequence; if LoadFloorplans throws, LoadUserSettings is skipped
                // and the catch shows the error and closes the document.
                await LoadFloorplans();
                await LoadUserSettings();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(UserSettingsViewModel),
                        "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.OK);
                Close();
            }
        }

        private async Task LoadFloorplans()
        {
            // A "None" entry with an empty Key is inserted first so the combo can express no
            // startup floorplan. OfType then drops any search results that are not FloorplanInfo.
            Floorplans = new List<FloorplanInfo> {new FloorplanInfo {Key = string.Empty, CommonName = "None" } };
            Floorplans.AddRange((await GlobalContext.Client.SearchAsync(Folder, "type:Floorplan")).OfType<FloorplanInfo>());
        }

        private async Task LoadUserSettings()
        {
            UserSettings = UserSettingsItemViewModel.Create(await GlobalContext.LoadUserSettings());
            // The handler is attached only after the instance exists, so populating it from the
            // loaded model does not pass through UserSettingsPropertyChanged.
            UserSettings.PropertyChanged += UserSettingsPropertyChanged;
        }

        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes before initialization finishes, and any change to StartupPanelWindow, never
            // mark the document dirty.
            if (IsInitialized && e.PropertyName != nameof(UserSettingsModel.StartupPanelWindow))
            { 
                IsDirty = true;
            }

            if (e.PropertyName == nameof(UserSettingsModel.EnableNavigation))
            {
                // Turning navigation off forces AlwaysShowNavigation off as well, so the second
                // option cannot stay on without the first.
                if (UserSettings.EnableNavigation == false)
                {
                    UserSettings.AlwaysShowNavigation = false;
                }
            }

            if (e.PropertyName == nameof(UserSettingsModel.EnableNavigation) ||
                e.PropertyName == nameof(UserSettingsModel.AlwaysShowNavigation))
            {
                RefreshFolderExplorer = true;
            }
        }

        /// <summary>
        /// Because this is async void, exceptions from the reload are not observed by callers.
        /// </summary>
        protected override async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            // If the theme is different, then change it as soon as we close the User Settings panel.
            // This is done to allow the user to see the different themes before changing it.
            if (e.PropertyName == nameof(UserSettingsViewModel.IsClosed) && IsClosed && UserSettings != null)
            {
                // Settings are reloaded here and their theme compared with the one previewed in
                // memory; on a mismatch the reloaded theme is reapplied.
                var originalSettings = await GlobalContext.LoadUserSettings();
                if (originalSettings.Theme != UserSettings.Theme)
                {
                    GlobalContext.ChangedTheme(originalSettings.Theme);
                }
            }
        }

        public void ThemeChanged()
        {
            // The guard keeps theme changes raised during initial binding from being applied.
            if (IsInitialized)
            {
                GlobalContext.ChangedTheme(UserSettings.Theme);
            }
        }

        public void ChangeUsername()
        {
            ChangeUsernameViewModel.ShowDialog();
        }

        public void ChangePassword()
        {
            ChangePasswordViewModel.ShowDialog(null, null, Folder);
        }

        public void SetupTwoFactorAuthentication()
        {
            var password = PasswordViewModel.ShowDialog();
            // The two-factor dialog opens only after a valid password and receives that password.
            if (password.IsPasswordValid)
            {
                ConfigureTwoFactorAuthenticationViewModel.ShowDialog(Folder, password.Password);
            }
        }

        public override async Task Saving()
        {
            try
            {
                await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, "UserSettings", UserSettings.Item, false);

                if (RefreshFolderExplorer)
                {
                    // The message goes out only when a navigation option changed since the last
                    // save, and the flag is cleared so a later save does not resend it.
                    Messenger.Default.Send(new RefreshRequired {Action = nameof(UserSettings.AlwaysShowNavigation)});
                    RefreshFolderExplorer = false;
                }

                // Reached only after a successful write; if the write throws, IsDirty stays true
                // and the error is shown.
                IsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(UserSettingsViewModel), "Saving"), Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
