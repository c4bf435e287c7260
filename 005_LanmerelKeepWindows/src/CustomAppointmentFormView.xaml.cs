/*
 * Code-behind for a WPF user control whose only work is loading its layout declared in XAML.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler.Internal;
using DevExpress.XtraScheduler;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CustomAppointmentFormView.xaml
    /// </summary>
    public partial class CustomAppointmentFormView : UserControl
    {
        public CustomAppointmentFormView()
        {
            // Builds the control's content from the paired XAML; without this call the control
            // shows nothing and its named elements stay null.
            this.InitializeComponent();
        }
    }
}
