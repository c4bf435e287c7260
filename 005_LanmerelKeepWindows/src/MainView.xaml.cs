/*
 * Code-behind for the main client window, tying window lifecycle events, ribbon and menu
 * customisation and search input to the shared GlobalContext state and to the MainViewModel held
 * in DataContext. Once content has rendered, the login dialog is shown; OnLoggedIn then rebuilds
 * the favorites menu, fetches the video-plugin download list and restores the
 * include-child-folders checkbox from user settings. Searches reuse the global-search tab for the
 * current folder, or ask for a new one through the messenger. Closing first cancels itself to show
 * a confirmation dialog and calls Close again on OK; the second pass saves the theme and stops the
 * token loop and event connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Ribbon;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using Microsoft.Win32;
using Squirrel;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// Tick count of the last search that actually ran; zero means no search has run yet, which
        /// always lets the next one through.
        /// </summary>
        public int LastPress { get; set; }
        /// <summary>
        /// Set to true once the user has confirmed closing, so the re-entered Closing handler skips
        /// the dialog and runs the shutdown steps.
        /// </summary>
        public bool Cancel { get; set; }
        /// <summary>
        /// Recomputed on every Closing call from the AlwaysShowCloseConfirmation user setting.
        /// </summary>
        public bool DontShowAgain { get; set; }

        public MainView()
        {
            InitializeComponent();

            // Builds the favorites menu from whatever GlobalContext.Favorites holds at
            // construction; OnLoggedIn and OnUserInfoChanged rebuild it later.
            RefreshFavorites();
        }
        
        private async void OnLoggedIn(string x)
        {
            RefreshFavorites();

            await FetchAvailablePlugins();

            IncludeChildFolders.IsChecked = GlobalContext.UserSettings.IncludeChildFolder;
        }

        private void OnUserInfoChanged(UserInfo x)
        {
            RefreshFavorites();
        }

        private async void OnRefreshRequired(RefreshRequired x)
        {
            // Reloads only when the refreshed item is a favorite; SingleOrDefault throws if two
            // favorites share the same key.
            if (GlobalContext.Favorites.SingleOrDefault(y => y.Key == x.ItemKey) != null)
            {
                await GlobalContext.LoadFavorites();

                RefreshFavorites();
            }
        }

        private void OnStatusPanelUpdate(StatusPanelUpdate x)
        {
            // Each UI change goes through Dispatcher.Invoke, so it runs on the window's own thread
            // whatever thread this handler is called on.
            Dispatcher.Invoke(() => BarStaticItem.Content = x.Message);

            // Only the exact Connection_Closed text gives the warning glyph and goldenrod colour;
            // any other message counts as connected and gives the green state.
            if (x.Message == Properties.Resources.Connection_Closed)
            {
                Dispatcher.Invoke(() => BarStaticItem.Glyph = DXImageHelper.GetImageSource("/Images/Status/Warning_16x16.png"));
                Dispatcher.Invoke(() => ((MainViewModel)DataContext).StatusColor = Brushes.Goldenrod);
            }
            else
            {
                Dispatcher.Invoke(() => BarStaticItem.Glyph = DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png"));
                Dispatcher.Invoke(() => ((MainViewModel)DataContext).StatusColor = Brushes.LightGreen);
            }
        }

        private void MainViewLoaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            // The splash screen is closed only once the main window has loaded, and Activate
            // brings the maximised window to the front.
            DXSplashScreen.Close();
            Activate();
        }

        private async void MainViewContentRendered(object sender, EventArgs e)
        {
            // The login dialog gets the token parsed from the start-up arguments.
            await LoginViewModel.ShowDialog(GlobalContext.ParseIdpToken(GlobalContext.StartUpArguments));
        }
                
        private async void BtnCheckForUpdate_OnItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var reboot = false;
                using (var mgr = new UpdateManager("https://updates.example/keepwin"))
                {
                    var updateInfo = await mgr.CheckForUpdate();

                    // When releases are pending, their count is shown, the app is updated and a
                    // restart is flagged; otherwise the user is only told there is nothing to
                    // apply.
                    if (updateInfo.ReleasesToApply.Any())
                    {
                        MessageBox.Show($"There are {updateInfo.ReleasesToApply.Count} updates to apply.");
                        await mgr.UpdateApp();
                        reboot = true;
                    }
                    else
                    {
                        MessageBox.Show("No Updates to apply at this time");
                    }

                }

                // The restart runs after the using block, so the update manager has already been
                // disposed.
                if (reboot)
                {
                    UpdateManager.RestartApp();
                }
            }
            catch (Exception ex)
            {
                // Any failure while checking, downloading or restarting ends here as a message
                // box, and the app keeps running.
                MessageBox.Show("Unexpected error " + ex.Message);
            }
        }

        private void BtnExit_OnItemClick(object sender, ItemClickEventArgs e)
        {
            Application.Current.Shutdown(0);
        }

        private async void MainViewClosing(object sender, CancelEventArgs e)
        {
            // A null UserSettings makes the nullable expression null, and GetValueOrDefault turns
            // that into false, so the confirmation is still shown. With
            // AlwaysShowCloseConfirmation true this is false as well; only an explicit false skips
            // the dialog.
            DontShowAgain = (!(GlobalContext.UserSettings?.AlwaysShowCloseConfirmation)).GetValueOrDefault();

            if (!Cancel && !DontShowAgain)
            {
                // The close is cancelled before the first await, because the window reads e.Cancel
                // as soon as the handler returns to it.
                e.Cancel = true;

                // Yielding lets this Closing event finish before the dialog opens and before Close
                // is called again from inside this handler.
                await Task.Yield();

                var cvm = ConfirmCloseViewModel.ShowDialog(Properties.Resources.You_are_about_to_close_the_client);

                // Ticking the don't-show box stores false in AlwaysShowCloseConfirmation whether
                // or not the user then confirms, so later closes skip the dialog.
                if (cvm.DontShow)
                {
                    GlobalContext.UserSettings.AlwaysShowCloseConfirmation = !cvm.DontShow;
                    
                    await GlobalContext.SaveUserSettings();
                }

                // On OK, Cancel is set before Close so that the re-entered handler takes the
                // shutdown branch; any other result leaves the window open.
                if (cvm.Result == MessageBoxResult.OK)
                {
                    Cancel = true;
                    Close();

                    cvm = null;
                }
            }
            else
            {
                //app settings
                UserSettings.Default.Theme = GlobalContext.ThemeName;
                // Second pass, or dialog disabled: the theme is saved to application settings,
                // then the token loop and the event-publisher connection are stopped.
                UserSettings.Default.Save();

                GlobalContext.StopTokenLoop();
                GlobalContext.DisconnectFromEventPublisher();
            }
        }
        
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hyperlink from also navigating inside the
            // window.
            e.Handled = true;
        }

        private async void SearchKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var tick = Environment.TickCount;
                // Debounce: a press within 100 ms of the last search is ignored. For example,
                // LastPress 5000 and tick 5050 give a delta of 50.
                var delta = tick - LastPress < 0 ? int.MaxValue - tick + LastPress : tick - LastPress;
                // The 100 ms debounce applies only to a TagEdit with dirty tags; any other sender,
                // or a TagEdit with clean tags, searches on every Return.
                if (delta > 100 || LastPress == 0 || (!(sender is TagEdit tagEdit) || !tagEdit.IsTagsDirty))
                {
                    LastPress = tick;
                    await Search();
                }

                // The dirty flag is cleared after every Return, so only the press that committed a
                // tag is debounced.
                if (sender is TagEdit te)
                    te.IsTagsDirty = false;
            }
        }
        
        private async void SearchClick(object sender, RoutedEventArgs e)
        {
            var tick = Environment.TickCount;
            var delta = tick - LastPress < 0 ? int.MaxValue - tick + LastPress : tick - LastPress;
            // Same 100 ms debounce as the Return key, with no sender check.
            if (delta > 100 || LastPress == 0)
            {
                LastPress = tick;
                await Search();
            }
        }

        private async Task Search()
        {
            var mainViewModel = (MainViewModel)GlobalContext.MainView.DataContext;

            // At most one global-search tab may exist per folder; SingleOrDefault throws if two
            // match the current folder.
            var tab = mainViewModel.Workspaces.OfType<GlobalSearchViewModel>()
                .SingleOrDefault(x => x.Folder.Key == GlobalContext.CurrentFolder.Key);
            if (tab != null)
            {
                // An existing tab is updated with the current checkbox, text, tags and filter,
                // then refreshed before it is activated.
                tab.IncludeChildFolders = IncludeChildFolders.IsChecked.GetValueOrDefault();
                tab.SearchText = SearchBox.Text;
                tab.Tags = mainViewModel.Tags?.OfType<string>().ToArray();
                tab.FilterType = mainViewModel.FilterType;

                await tab.Refresh();

                tab.IsActive = true;
            }
            else
            {
                // With no tab for this folder, a document is requested under a fixed key; the
                // factory reads the search box, tags and checkbox when it is invoked, not when the
                // request is sent.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = "GlobalSearchViewModel",
                    ViewModelFactory = async () =>
                        await GlobalSearchViewModel.Create(GlobalContext.CurrentFolder, mainViewModel.FilterType,
                            SearchBox.Text,
                            mainViewModel.Tags?.OfType<string>().ToArray(),
                            IncludeChildFolders.IsChecked.GetValueOrDefault())
                });
            }
        }

        private void RefreshFavorites()
        {
            try
            {
                Favorites.Items.Clear();

                var favorites = GlobalContext.Favorites;

                // The placeholder item is added only when the list is empty at the start; if every
                // favorite then fails, the menu is left empty.
                if (favorites.Any())
                    foreach (var item in favorites.ToList())
                    {
                        try
                        {
                            var i = new ObjectBehavior {Object = item};
                            i.LoadObjectBehavior();

                            var menu = new BarSubItem
                            {
                                Content = item.CommonName,
                                Glyph = GlobalContext.GetImageForType(item)
                            };

                            // Each favorite becomes a submenu holding the popup-menu items that
                            // its ObjectBehavior loaded.
                            foreach (var b in i.PopupMenu.Items)
                                menu.Items.Add(b);

                            Favorites.Items.Add(menu);
                        }
                        catch
                        {
                            // A favorite whose behaviour or menu cannot be built is dropped from
                            // GlobalContext.Favorites, not just skipped.
                            favorites.Remove(item);
                        }
                    }
                else
                    Favorites.Items.Add(new BarButtonItem
                    {
                        Content = Properties.Resources.No_favorites_defined,
                        Glyph = DXImageHelper.GetImageSource("/Images/Support/Info_16x16.png")
                    });
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "MainView", "RefreshFavorites");
            }
        }

        private async void IncludeChildFoldersClick(object sender, RoutedEventArgs e)
        {
            // Persists the checkbox to user settings at once; OnLoggedIn restores it after the
            // next login.
            GlobalContext.UserSettings.IncludeChildFolder = IncludeChildFolders.IsChecked.GetValueOrDefault();

            await GlobalContext.SaveUserSettings();
        }

        private void ShowingMenu(object sender, ShowingMenuEventArgs e)
        {
            if (e.Menu is ItemContextMenu menu)
            {
                // Single throws if the context menu has no MenuItemHide entry.
                var hide = menu.Items.OfType<DevExpress.Xpf.Bars.BarItem>().Single(x => x.BarItemName == "MenuItemHide");

                // The hide entry is relabelled Close, given a delete glyph and moved to the top.
                hide.Content = Properties.Resources.Close;
                hide.Glyph = DXImageHelper.GetImageSource("/Images/Edit/Delete_16x16.png");

                menu.Items.Remove(hide);
                menu.Items.Insert(0, hide);

                var closeAllButThis = menu.Items.OfType<DevExpress.Xpf.Bars.BarItem>().SingleOrDefault(x => x.BarItemName == "MenuItemCloseAllButThis");

                // With close-all-but-this present, the final order is Close, Close all windows,
                // Close all but this, separator, Pin tab, separator, then the remaining items.
                if (closeAllButThis != null)
                {
                    menu.Items.Insert(1,
                        new BarButtonItem
                        {
                            Content = Properties.Resources.Close_all_windows,
                            Glyph = new System.Windows.Media.Imaging.BitmapImage(
                                new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/close_all.png")),
                            Command = new DelegateCommand(() => { ((MainViewModel) DataContext).CloseAllWindows(); })
                        });

                    menu.Items.Remove(closeAllButThis);
                    menu.Items.Insert(2, closeAllButThis);
                    menu.Items.Insert(3, new BarItemSeparator());

                    var pinTab = menu.Items.OfType<DevExpress.Xpf.Bars.BarItem>().SingleOrDefault(x => x.BarItemName == "MenuItemPinTab");
                    // Removes the entry directly above the pin-tab item before the pin-tab item is
                    // moved.
                    menu.Items.RemoveAt(menu.Items.IndexOf(pinTab) - 1);

                    pinTab.Glyph = DXImageHelper.GetImageSource("/Images/Content/Notes_16x16.png");
                    menu.Items.Remove(pinTab);
                    menu.Items.Insert(4, pinTab);

                    menu.Items.Insert(5, new BarItemSeparator());
                }
                else
                {
                    // Without close-all-but-this, only a separator goes under Close.
                    menu.Items.Insert(1, new BarItemSeparator());
                }
            }
        }

        private void OnRibbonPopupMenuShowing(object sender, RibbonPopupMenuShowingEventArgs e)
        {
            // The links are copied to a list first so that removing links does not disturb the
            // loop.
            var itemsToRemove = e.Menu.ItemLinks.OfType<BarItemLink>().ToList();

            // Show Below and Show Above are matched by their localized captions, so the comparison
            // follows the current UI language.
            foreach (var itemLink in itemsToRemove)
                if ((string) itemLink.Item?.Content == RibbonControlLocalizer.GetString(RibbonControlStringId.ShowBelow) ||
                    (string) itemLink.Item?.Content == RibbonControlLocalizer.GetString(RibbonControlStringId.ShowAbove))
                    e.Menu.ItemLinks.Remove(itemLink);
        }

        private async Task FetchAvailablePlugins()
        {
            try
            {
                // Cleared first so a repeated login does not duplicate the entries.
                DownloadVideoPlayer.Items.Clear();

                var availablePluginNames =
                    await "https://updates.example/video/AvailablePlugins.json".GetJsonAsync<
                        List<VideoPluginDownloadModel>>();

                // Entries are sorted by name and labelled "Name vVersion"; for example, Name
                // Player, Version 2.1 and no Extension give "Player v2.1", default extension .msi
                // and filter ".MSI|*.msi".
                foreach (var plugin in availablePluginNames.OrderBy(x => x.Name))
                    DownloadVideoPlayer.Items.Add(new BarButtonItem
                    {
                        Content = $"{plugin.Name} v{plugin.Version}",
                        Command = new DelegateCommand(() =>
                        {
                            try
                            {
                                var sfd = new SaveFileDialog
                                {
                                    FileName = plugin.Name,
                                    DefaultExt = $".{plugin.Extension ?? "msi"}",
                                    Filter = $".{plugin.Extension?.ToUpper() ?? "MSI"}|*.{plugin.Extension ?? "msi"}",
                                    InitialDirectory =
                                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                                };

                                if (sfd.ShowDialog() == true)
                                {
                                    //show download progress window
                                    var dpvm = DownloadProgressViewModel.ShowDialog();
                                        
                                    //add download methods
                                    WebClient w = new WebClient();
                                        
                                    // Closing the progress window cancels the download.
                                    dpvm.DownloadProgressView.Closed += (sender, e) => { w.CancelAsync(); };
                                    w.DownloadProgressChanged += (sender, e) => { dpvm.DownloadPercent = e.ProgressPercentage; };
                                    w.DownloadFileCompleted += (sender, e) =>
                                    {
                                        // A real error shows a message box; a cancelled download
                                        // deletes the partly written file. The progress window is
                                        // closed in every case.
                                        if (!(e.Error == null) && !e.Cancelled)
                                            DXMessageBox.Show(e.Error.Message);

                                        if (e.Cancelled)
                                        {
                                            if (File.Exists(sfd.FileName))
                                                File.Delete(sfd.FileName);
                                        }

                                        dpvm.DownloadProgressView.Close();
                                    };
                                    
                                    //begin download
                                    w.DownloadFileAsync(
                                        new Uri($"https://updates.example/video/{plugin.Name}.{plugin.Extension ?? "msi"}"),
                                        sfd.FileName);
                                }
                            }
                            catch (Exception)
                            {
                                // Failures while setting up the dialog or starting the download
                                // end here; errors during the transfer arrive through
                                // DownloadFileCompleted instead.
                                MessageBox.Show(Properties.Resources.Download_failed_Please_try_again);
                            }
                        })
                    });
            }
            catch (Exception)
            {
                // When the list cannot be fetched or read, the menu shows a single info entry in
                // place of plugins.
                DownloadVideoPlayer.Items.Clear();

                DownloadVideoPlayer.Items.Add(new BarButtonItem
                {
                    Content = Properties.Resources.Unable_to_get_the_list_of_available_plugins,
                    Glyph = DXImageHelper.GetImageSource("/Images/Support/Info_16x16.png")
                });
            }
        }

        /// <summary>
        /// Forwards Save to the active dock item's PanelViewModel, and does nothing if the active
        /// item is not a FrameworkElement or its DataContext is not a PanelViewModel.
        /// </summary>
        private void ExecSave(object s, ExecutedRoutedEventArgs e)
        {
            ((DockLayoutManager.ActiveDockItem as FrameworkElement)?.DataContext as PanelViewModel)?.Save();
        }

        /// <summary>
        /// Forwards Close to the active dock item's PanelViewModel in the same null-tolerant way as
        /// ExecSave.
        /// </summary>
        private void ExecClose(object s, ExecutedRoutedEventArgs e)
        {
            ((DockLayoutManager.ActiveDockItem as FrameworkElement)?.DataContext as PanelViewModel)?.Close();
        }
    }
}
