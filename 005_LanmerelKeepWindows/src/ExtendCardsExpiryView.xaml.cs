/*
 * Code-behind for a dialog window that only loads its XAML.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class ExtendCardsExpiryView : DialogWindow
    {
        public ExtendCardsExpiryView()
        {
            InitializeComponent();
        }
    }
}
