/*
 * Code-behind for a DialogWindow subclass whose only logic is loading its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ModifyHolidayTypesView.xaml
    /// </summary>
    public partial class ModifyHolidayTypesView : DialogWindow
    {
        #region Construction

        public ModifyHolidayTypesView()
        {
            // Builds the XAML-declared controls; named element fields stay null until this runs.
            InitializeComponent();
        }
        #endregion
    }
}
