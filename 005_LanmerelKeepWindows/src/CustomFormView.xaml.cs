/*
 * Code-behind for the custom form control: it forwards Loaded and Unloaded to the panel view model
 * in DataContext and follows the current CustomFormViewModel's PropertyChanged, so an open items
 * editor closes when the form closes. It opens at most one items editor dialog at a time, and that
 * dialog's Closed handler copies the edited items back to the clicked editor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CustomFormView.xaml
    /// </summary>
    public partial class CustomFormView : UserControl
    {
        private ItemsEditorViewModel ItemsEditorViewModel { get; set; }

        private CustomFormViewModel CustomFormViewModel { get; set; }

        public CustomFormView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            // The DataContext must be a PanelViewModel here or the cast throws.
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CustomFormViewModel != null)
                CustomFormViewModel.PropertyChanged -= PropertyChanged;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            CustomFormViewModel = (CustomFormViewModel)DataContext;
            // A null DataContext leaves no handler attached, while a non-null context of another
            // type makes the cast above throw.
            if (CustomFormViewModel != null)
                CustomFormViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CustomFormViewModel.IsClosed))
            {
                // Only a change to closed acts, and the null check covers the case where no items
                // editor is open.
                if (CustomFormViewModel.IsClosed)
                    ItemsEditorViewModel?.ItemsEditorView.Close();
            }
        }

        private void ItemsEditor(object sender, RoutedEventArgs e)
        {
            // Repeated clicks while the dialog is open do nothing.
            if (ItemsEditorViewModel == null)
            {
                // Assumes the selected control is a combo box view model; any other kind makes
                // this cast throw.
                CustomFormComboBoxViewModel options = (CustomFormComboBoxViewModel)CustomFormViewModel.SelectedControl;
                ItemsEditorViewModel = ItemsEditorViewModel.ShowDialog(options);
                ItemsEditorViewModel.ItemsEditorView.Closed += (x, y) =>
                {
                    (sender as ButtonEdit).Text = options.ItemsForBinding;
                    // Notifies bindings on ItemsForBinding so other views of the options refresh.
                    options.RaisePropertyChanged(c => c.ItemsForBinding);
                    // Clearing the field lets the next click open a new dialog.
                    ItemsEditorViewModel = null;
                };
            }
        }
    }
}
