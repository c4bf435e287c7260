/*
 * Builds a dialog window whose controls come entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Lanmerel.Keep.Windows
{
    public partial class AccessEnrollmentView : DialogWindow
    {
        public AccessEnrollmentView()
        {
            // Without this call, the markup is never loaded and the window stays empty.
            InitializeComponent();
        }

    }
}
