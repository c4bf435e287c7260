/*
 * Code-behind for a dialog window that builds its XAML-defined content on construction and gives
 * keyboard focus to the TextEdit raising its loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SaveAsView.xaml
    /// </summary>
    public partial class SaveAsView : DialogWindow
    {
        public SaveAsView()
        {
            InitializeComponent();
        }

        #region Event Handlers
        /// <summary>
        /// The sender must be a DevExpress TextEdit; the cast throws InvalidCastException for any
        /// other control.
        /// </summary>
        private void DisplayNameLoaded(object sender, RoutedEventArgs e)
        {
            ((TextEdit)sender).Focus();
        }
        #endregion
    }
}
