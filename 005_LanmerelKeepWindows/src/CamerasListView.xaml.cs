/*
 * Code-behind for the cameras list: it fills the import menu with one entry per loaded video
 * player plugin plus a fixed YourSix entry, prints the grid on a matching print request, and
 * tracks its view model so it unregisters from the messenger once that model is closed. The menu
 * is built once in the constructor, so it reflects the plugins present when the view is created.
 */
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public partial class CamerasListView : UserControl
    {
        private CamerasListViewModel CamerasListViewModel { get; set; }

        public CamerasListView()
        {
            InitializeComponent();

            // Adds a menu entry for each video player plugin that has been loaded.
            foreach (var plugin in GlobalContext.VideoPlayerPlugins)
                ImportCamerasButton.Items.Add(new DevExpress.Xpf.Bars.BarButtonItem()
                {
                    Content = plugin.PluginName,
                    Glyph = new BitmapImage(new System.Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")),
                    Command = new DelegateCommand(delegate
                    {
                        // CurrentFolder is read when the entry is clicked, not when the menu is
                        // built, and each closure keeps its own plugin because a foreach variable
                        // is fresh on every iteration.
                        Messenger.Default.Send(new ShowDocumentRequest
                        {
                            Key = $"ImportCamerasViewModel{GlobalContext.CurrentFolder.Key}",
                            ViewModelFactory = async () => await ImportCamerasViewModel.Create(GlobalContext.CurrentFolder, plugin)
                        });
                    })
                });

            ImportCamerasButton.Items.Add(new DevExpress.Xpf.Bars.BarButtonItem()
            {
                Content = "YourSix",
                Glyph = new BitmapImage(new System.Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")),
                Command = new DelegateCommand(delegate
                {
                    // For a given folder, this entry builds the same document key as the plugin
                    // entries, and a new YourSix plugin is made each time the factory runs.
                    Messenger.Default.Send(new ShowDocumentRequest
                    {
                        Key = $"ImportCamerasViewModel{GlobalContext.CurrentFolder.Key}",
                        ViewModelFactory = async () => await ImportCamerasViewModel.Create(GlobalContext.CurrentFolder, new YourSixPlugin("YourSix"))
                    });
                })
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Only the panel whose key matches ItemKey prints, so other open lists ignore the
                // request.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView(CamerasList.View,
                        Properties.Resources.Cameras_List_Report + " " + Properties.Resources._in + " " + CamerasListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CamerasListViewModel != null)
                CamerasListViewModel.PropertyChanged -= PropertyChanged;
            CamerasListViewModel = (CamerasListViewModel)DataContext;
            if (CamerasListViewModel != null)
                CamerasListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unregister removes every messenger handler of this view, including the print
            // handler, while the model's own refresh registration is separate.
            if (e.PropertyName == nameof(CamerasListViewModel.IsClosed) && CamerasListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
