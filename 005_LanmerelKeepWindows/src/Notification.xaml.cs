using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for Notification.xaml
    /// </summary>
    public partial class Notification : UserControl
    {
        /// <summary>
        /// Control has no logic of its own beyond loading its XAML content.
        /// </summary>
        public Notification()
        {
            InitializeComponent();
        }
    }
}
