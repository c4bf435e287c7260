using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SaveAsTreeView.xaml
    /// </summary>
    public partial class SaveAsTreeView : DialogWindow
    {
        /// <summary>
        /// InitializeComponent creates FolderTreeView from the markup, so the tree is null until
        /// this call returns.
        /// </summary>
        public SaveAsTreeView()
        {
            InitializeComponent();
        }
    }
}
