/*
 * Code-behind for the visitor-management settings panel. It forwards Loaded and Unloaded to the
 * PanelViewModel in DataContext. Its Upload and Delete handlers set or clear the image on a
 * VisitorManagementSettingsViewModel.
 */
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Path = System.IO.Path;
using File = System.IO.File;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for VisitorManagmentSettingsView.xaml
    /// </summary>
    public partial class VisitorManagmentSettingsView : UserControl
    {
        public VisitorManagmentSettingsView()
        {
            InitializeComponent();

            // DataContext must be a PanelViewModel here, or the cast throws.
            Loaded += async (object sender, RoutedEventArgs e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (object sender, RoutedEventArgs e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private void Upload(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                Filter = Properties.Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
            };

            // The whole file is read and passed with its extension to FixImageRotation, and the
            // result is stored. A cancelled dialog or a different DataContext leaves the image
            // unchanged.
            if (ofd.ShowDialog() == true)
                if (DataContext is VisitorManagementSettingsViewModel viewModel)
                    viewModel.Image = GlobalContext.FixImageRotation(File.ReadAllBytes(ofd.FileName), Path.GetExtension(ofd.FileName));
        }

        private void Delete(object sender, RoutedEventArgs e)
        {
            // Clearing sets the image to null, and only when DataContext is the settings view
            // model.
            if (DataContext is VisitorManagementSettingsViewModel viewModel)
                viewModel.Image = null;
        }
    }
}
