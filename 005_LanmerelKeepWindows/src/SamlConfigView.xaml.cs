/*
 * Code-behind for the SAML configuration panel. It forwards load and unload to the PanelViewModel
 * in its DataContext and changes how a space typed into a combo box editor is handled.
 */
using DevExpress.DataProcessing.InMemoryDataProcessor;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SamlConfigView.xaml
    /// </summary>
    public partial class SamlConfigView : UserControl
    {
        public SamlConfigView()
        {
            InitializeComponent();
            // DataContext must be a PanelViewModel when these events fire, or the cast throws;
            // Loaded is awaited inside an async void lambda.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Applies only to a space typed into a text box; the sender is cast to ComboBoxEdit,
            // so any other sender throws InvalidCastException.
            if (e.Key == Key.Space && e.OriginalSource is TextBox)
            {
                // Workaround to fix the following issue: valueChanged is not raised when the editor displays its existing old value
                e.Handled = true;
                var valueBackup = ((DevExpress.Xpf.Editors.ComboBoxEdit)sender).EditValue;
                ((DevExpress.Xpf.Editors.ComboBoxEdit)sender).DoValidate();
                // The == compares object references, so the null-then-restore pass runs only when
                // validation left the same instance in place.
                if (((DevExpress.Xpf.Editors.ComboBoxEdit)sender).EditValue == valueBackup)
                {
                    ((DevExpress.Xpf.Editors.ComboBoxEdit)sender).EditValue = null;
                    ((DevExpress.Xpf.Editors.ComboBoxEdit)sender).EditValue = valueBackup;
                }
            }
        }
    }
}
