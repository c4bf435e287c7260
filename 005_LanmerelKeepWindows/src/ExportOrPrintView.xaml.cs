using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ExportOrPrintView.xaml
    /// </summary>
    public partial class ExportOrPrintView
    {
        public ExportOrPrintView()
        {
            // Builds the DialogWindow declared in the XAML, which adds no content of its own.
            InitializeComponent();
        }
    }
}
