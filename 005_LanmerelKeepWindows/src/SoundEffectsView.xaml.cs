/*
 * Code-behind for a WPF user control that only loads its XAML layout when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SoundEffectsView.xaml
    /// </summary>
    public partial class SoundEffectsView : UserControl
    {
        public SoundEffectsView()
        {
            // Builds the element tree declared in the XAML markup.
            InitializeComponent();
        }

    }
}
