/*
 * Dialog window that, on closing while no import is running, clears the import flag on each
 * template marked for import, resetting that selection on the view model.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for HolidayTemplateView.xaml
    /// </summary>
    public partial class HolidayTemplateView : DialogWindow
    {
        public HolidayTemplateView()
        {
            InitializeComponent();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // DataContext must be a HolidayTemplateViewModel or the cast throws; while Importing
            // is true, the flags are left as set.
            if(!((HolidayTemplateViewModel)DataContext).Importing)
            {
                foreach(NewHolidayListItemViewModel template in ((HolidayTemplateViewModel)DataContext).Templates.Where(x => x.IsSetForImport))
                {
                    template.IsSetForImport = false;
                }
            }
        }
    }
}
