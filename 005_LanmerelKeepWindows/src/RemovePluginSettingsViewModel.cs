/*
 * View model for a modal dialog that lists video player plugin names and, for the selected one,
 * removes the user's stored credential entry on the server. ShowDialog creates the DevExpress POCO
 * view model, binds it to a new window and blocks until that window closes. LoadMetadata sorts the
 * plugin names and maps each one to the current user's metadata item whose Application is the name
 * plus ".Encrypted", or to null. HasMetadata reads that map, and Delete clears a slot after the
 * server removal and user refresh both succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Lanmerel.Keep.WebApi.Model;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class RemovePluginSettingsViewModel : PanelViewModel
    {
        private RemovePluginSettingsView RemovePluginSettingsView { get; set; }

        public bool HasMetadata
        {
            get
            {
                // The indexer throws KeyNotFoundException when SelectedPlugin is not yet a key,
                // for example before LoadMetadata has filled the map; a null value means no stored
                // entry.
                return !string.IsNullOrEmpty(this.SelectedPlugin) && this.UserCredentials[this.SelectedPlugin] != null;
            }
        }

        public ObservableCollection<string> Plugins { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// Keyed by plugin name; a null value marks a plugin without credentials, so keys stay
        /// present even when there is nothing to delete.
        /// </summary>
        public Dictionary<string, MetadataItem> UserCredentials { get; set; } = new Dictionary<string, MetadataItem>();

        public string SelectedPlugin
        {
            get
            {
                return GetProperty(() => this.SelectedPlugin);
            }
            set
            {
                SetProperty(() => this.SelectedPlugin, value);
                RaisePropertyChanged(() => this.SelectedPlugin);
            }
        }

        public static RemovePluginSettingsViewModel ShowDialog()
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy type, which generates
            // commands for public methods such as Delete and Cancel.
            var vm = ViewModelSource.Create<RemovePluginSettingsViewModel>();
            vm.RemovePluginSettingsView = new RemovePluginSettingsView { Owner = GlobalContext.MainView };
            vm.RemovePluginSettingsView.DataContext = vm;

            // ShowDialog blocks until the window closes, so the returned view model holds the
            // dialog's final state.
            vm.RemovePluginSettingsView.ShowDialog();

            return vm;
        }

        public async Task Delete()
        {
            try
            {
                // The server entry is addressed by the stored item's Application name, e.g.
                // "Foo.Encrypted" for plugin "Foo".
                await GlobalContext.Client.RemoveMetadataAsync(GlobalContext.CurrentUser, this.UserCredentials[this.SelectedPlugin].Application);
            }
            catch(Exception ex)
            {
                GlobalContext.DisplayError("RemovePluginSettingsViewModel", nameof(Delete), ex);
                // Returning here keeps the local entry, so HasMetadata stays true after a failed
                // removal.
                return;
            }

            try
            {
                // Refreshing the user makes its Metadata list reflect the removal.
                GlobalContext.CurrentUser = await GlobalContext.Client.GetCurrentUserAsync();
                // The slot is set to null rather than removed so the HasMetadata indexer still
                // finds the key.
                this.UserCredentials[this.SelectedPlugin] = null;
                RaisePropertyChanged(() => this.HasMetadata);
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError("RemovePluginSettingsViewModel", nameof(Delete), ex);
            }
        }

        public void Cancel()
        {
            this.RemovePluginSettingsView.Close();
        }

        protected void LoadMetadata()
        {
            try
            {
                // A new collection replaces the old one, which is why the change is raised
                // explicitly.
                this.Plugins = new ObservableCollection<string>(GlobalContext.VideoPlayerPlugins.OrderBy(x => x.PluginName).Select(x => x.PluginName));
                RaisePropertyChanged(() => this.Plugins);

                foreach (var plugin in this.Plugins)
                {
                    // SingleOrDefault yields null when no item matches and throws when two items
                    // share the name; the catch below handles that.
                    var cred = GlobalContext.CurrentUser.Metadata.SingleOrDefault(x => x.Application == plugin + ".Encrypted");
                    // Add throws for a name already present, such as two plugins with the same
                    // PluginName, and the remaining plugins then stay unmapped.
                    this.UserCredentials.Add(plugin, cred);
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "RemovePluginSettingsViewModel", "LoadMetadata");
            }
        }

        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // HasMetadata is refreshed only when the selection changes to a non-null value.
            if (this.SelectedPlugin != null && e.PropertyName == "SelectedPlugin")
            {
                RaisePropertyChanged(() => this.HasMetadata);
            }
        }
    }
}
