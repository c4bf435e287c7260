using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ModifyElevatorFloorView.xaml
    /// </summary>
    public partial class ModifyElevatorFloorView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyElevatorFloorView"/> class.
        /// </summary>
        public ModifyElevatorFloorView()
        {
            InitializeComponent();
            // The view model is expected to be a PanelViewModel; any other DataContext throws an
            // invalid cast here.
            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
