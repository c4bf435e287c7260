/*
 * Hosts a camera's live video inside VideoPlayerContainer. It follows the PropertyChanged event of
 * the CameraViewModel held in DataContext, and once IsInitialized becomes true it loads video
 * player plugins from the common application data folder. It picks the plugin whose PluginName
 * matches PluginId, gives it the container, credentials and camera, and then starts live view. The
 * container is resized by hand to a third of the control's width at a 4:3 ratio. It is hidden when
 * it does not fit or when PluginId is the one id for which plugin loading is skipped.
 */
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CameraView.xaml
    /// </summary>
    public partial class CameraView : UserControl
    {
        /// <summary>
        /// The view model currently subscribed to, kept so its handler can be removed when
        /// DataContext changes.
        /// </summary>
        private CameraViewModel CameraViewModel { get; set; }

        /// <summary>
        /// Offsets added to the player's size when checking whether it fits in OnSizeChanged.
        /// </summary>
        private const int VideoPlayerX = 500;
        private const int VideoPlayerY = 65;

        public CameraView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            SizeChanged += OnSizeChanged;

            // Loaded and Unloaded forward to the DataContext cast as PanelViewModel.
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CameraViewModel != null)
                CameraViewModel.PropertyChanged -= PropertyChanged;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            CameraViewModel = (CameraViewModel)DataContext;
            if (CameraViewModel != null)
                CameraViewModel.PropertyChanged += PropertyChanged;
        }

        #region Manualy resize VideoPlayer

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: with ActualWidth 1200 the player is 400 by 300. It stays visible only if
            // 1200 >= 400 + 500 and ActualHeight - 56 >= 300 + 65, that is, when ActualHeight is
            // at least 421.
            var newHeight = ActualWidth / 3 * 0.75;

            VideoPlayerContainer.Width = ActualWidth / 3;
            VideoPlayerContainer.Height = newHeight;

            VideoPlayerContainer.Visibility = ActualWidth < VideoPlayerContainer.Width + VideoPlayerX ||
                                              ActualHeight - 56 <
                                              VideoPlayerContainer.Height + VideoPlayerY ||
                                              CameraViewModel.PluginId == "YourSix"
                                                  ? Visibility.Collapsed
                                                  : Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Async void handler that acts only when IsInitialized turns true. The plugin folder is
        /// scanned again each time, and SingleOrDefault throws if two plugins share a name; that
        /// exception lands in the catch and is shown as a message.
        /// </summary>
        private async void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "IsInitialized" && CameraViewModel.IsInitialized &&
                    CameraViewModel.PluginId != "YourSix")
                {
                    var pluginLoader =
                        new MEFPluginLoader<IVideoPlayerPlugin>(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            @"\Lanmerel\Plugins");
                    CameraViewModel.VideoPlayerPlugin =
                        pluginLoader.Plugins.SingleOrDefault(x => x.PluginName == CameraViewModel.PluginId);

                    if (CameraViewModel.VideoPlayerPlugin != null)
                    {
                        // Windows-type plugins receive the container itself. Any other type gets a
                        // WindowsFormsHost placed in the container.
                        if (CameraViewModel.VideoPlayerPlugin.PluginType == PluginType.Windows)
                        {
                            CameraViewModel.VideoPlayerPlugin.ShowVideoPlayer(VideoPlayerContainer);
                        }
                        else
                        {
                            VideoPlayerContainer.Child = new WindowsFormsHost();
                            CameraViewModel.VideoPlayerPlugin.ShowVideoPlayer(VideoPlayerContainer.Child);
                        }

                        CameraViewModel.VideoPlayerPlugin.SetUserCredentials(
                            await GlobalContext.GetPluginMetadata(CameraViewModel.VideoPlayerPlugin.PluginName));

                        // The credential-save handler is attached only while SetCameraAsync runs,
                        // then detached before Live starts.
                        CameraViewModel.VideoPlayerPlugin.SaveUserCredentials +=
                            GlobalContext.OnSaveUserCredentials;

                        await CameraViewModel.VideoPlayerPlugin.SetCameraAsync(CameraViewModel.Camera);

                        CameraViewModel.VideoPlayerPlugin.SaveUserCredentials -=
                            GlobalContext.OnSaveUserCredentials;

                        CameraViewModel.VideoPlayerPlugin.Live();
                    }
                    else
                    {
                        // With no matching plugin, the container shows a text element made by
                        // AddNullText that includes the plugin id.
                        VideoPlayerContainer.Child = GlobalContext.AddNullText(14, CameraViewModel.PluginId);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
