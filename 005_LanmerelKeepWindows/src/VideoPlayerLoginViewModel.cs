/*
 * Shows a login dialog for a video player plugin, titled with the plugin's name. It reports
 * whether the user confirmed or dismissed the dialog through ButtonResult.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using System.Reflection.Emit;

namespace Lanmerel.Keep.Windows
{
    public class VideoPlayerLoginViewModel : ViewModel
    {
        /// <summary>
        /// Computed on every read from the plugin, so VideoPlayerPlugin must already be set, as
        /// ShowDialog does, before the view reads Title.
        /// </summary>
        public string Title => $"{VideoPlayerPlugin.PluginName} {Properties.Resources.Login}";

        public IVideoPlayerPlugin VideoPlayerPlugin { get; set; }

        private VideoPlayerLoginView VideoPlayerLoginView { get; set; }

        /// <summary>
        /// Has no initializer, so it holds the enum's default value until Ok or Cancel sets it.
        /// </summary>
        public PromptButtons ButtonResult { get; set; }

        public static VideoPlayerLoginViewModel ShowDialog(IVideoPlayerPlugin videoPlayerPlugin)
        {
            var viewModel = ViewModelSource.Create<VideoPlayerLoginViewModel>(() => new VideoPlayerLoginViewModel
            {
                VideoPlayerPlugin = videoPlayerPlugin,
                VideoPlayerLoginView = new VideoPlayerLoginView()
                {
                    Owner = GlobalContext.MainView
                }
            });
            viewModel.VideoPlayerLoginView.DataContext = viewModel;
            // Blocks until Ok or Cancel closes the window; the caller then reads ButtonResult from
            // the returned instance.
            viewModel.VideoPlayerLoginView.ShowDialog();

            return viewModel;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            VideoPlayerLoginView.Close();
        }
        public void Cancel()
        {
            ButtonResult = PromptButtons.Cancel;
            VideoPlayerLoginView.Close();
        }
    }
}
