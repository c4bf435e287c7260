/*
 * Forwards the control's load and unload to its PanelViewModel data context, awaiting Loaded; any
 * other DataContext type makes the casts throw.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            InitializeComponent();

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }
    }
}
