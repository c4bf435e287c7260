/*
 * Lets the user choose an image file, stores its bytes as the map on the bound BuildingViewModel,
 * marks the photo dirty, and shows or hides the map image to match.
 */
using Lanmerel.Keep.WebApi.Model;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BuildingView.xaml
    /// </summary>
    public partial class BuildingView : UserControl
    {
        public BuildingView()
        {
            InitializeComponent();
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = Windows.Properties.Resources.Images + $" (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
            };
            // On cancel Map keeps its old value, but the steps below still run.
            if (openFileDialog.ShowDialog() is System.Windows.Forms.DialogResult.OK)
            {
                (DataContext as BuildingViewModel).Map = File.ReadAllBytes(openFileDialog.FileName);
                (DataContext as BuildingViewModel).IsPhotoDirty = true;
            }

            (DataContext as BuildingViewModel).MapInfo = (DataContext as BuildingViewModel).MapInfo ?? ((DataContext as BuildingViewModel).Map != null ? new ImageInfo() : null);
            // A MapInfo with no Key is marked dirty even when no new file was picked, including
            // one just created above.
            if (string.IsNullOrEmpty((DataContext as BuildingViewModel).MapInfo?.Key))
            {
                (DataContext as BuildingViewModel).IsPhotoDirty = true;
            }

            // The image collapses whenever the view model holds no map bytes.
            MapImage.Visibility = (DataContext as BuildingViewModel).Map != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
