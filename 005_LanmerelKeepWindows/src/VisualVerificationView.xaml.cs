/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for VisualVerificationView.xaml
    /// </summary>
    public partial class VisualVerificationView : UserControl
    {
        public VisualVerificationView()
        {
            // Named XAML elements can be used only after this call returns.
            InitializeComponent();
        }
    }
}
