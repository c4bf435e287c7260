using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;

namespace Lanmerel.Keep.Windows
{
    public partial class FolderExplorerView : UserControl
    {
        public FolderExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The main view model follows the selected folder through the FolderChanged message (it
        /// sets GlobalContext.CurrentFolder); only folder and instance nodes change the folder.
        /// </summary>
        private void FolderTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is FolderNodeViewModel node && node.Folder.Key != GlobalContext.CurrentFolder?.Key)
                Messenger.Default.Send(node.Folder, Tokens.FolderChanged);
        }

        /// <summary>
        /// A node loads its children when it expands: the container nodes and the item nodes with
        /// children each offer ExpandingAsync.
        /// </summary>
        private async void FolderTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            var node = ((FrameworkElement)e.OriginalSource).DataContext;
            if (node?.GetType().GetMethod("ExpandingAsync") != null)
                await ((dynamic)node).ExpandingAsync();
        }

        /// <summary>
        /// A double-click runs the clicked node's DoubleClick, which opens the node's document; the
        /// item nodes and most container nodes offer it.
        /// </summary>
        private void FolderTreeViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var node = (e.OriginalSource as FrameworkElement)?.DataContext;
            if (node?.GetType().GetMethod("DoubleClick") != null)
                ((dynamic)node).DoubleClick();
        }

        /// <summary>
        /// Adds one import entry per installed video plugin to the sender, which must be a
        /// BarSubItem.
        /// </summary>
        private void ImportCamerasButtonLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var videoPlayerPlugin in GlobalContext.VideoPlayerPlugins)
            {
                var items = ((BarSubItem)sender).Items;
                items.Add(new BarButtonItem()
                {
                    Content = videoPlayerPlugin.PluginName,
                    Glyph = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")),
                    Command = new DelegateCommand(() =>
                    {
                        // CurrentFolder is read when the entry is clicked, not when the menu is
                        // built. The key combines the view-model name with that folder's key, so
                        // each folder gets its own document key.
                        Messenger.Default.Send(new ShowDocumentRequest()
                        {
                            Key = nameof(ImportCamerasViewModel) + GlobalContext.CurrentFolder.Key,
                            ViewModelFactory = async () => await ImportCamerasViewModel.Create(GlobalContext.CurrentFolder, videoPlayerPlugin)
                        });
                    })
                });
            }
        }
    }
}
