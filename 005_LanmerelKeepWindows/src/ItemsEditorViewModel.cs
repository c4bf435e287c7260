/*
 * Edits a combo box's string items in a non-modal window. ShowDialog wraps each existing string in
 * an ItemViewModel, and Ok writes the edited strings back only when every row validates and
 * something changed. Cancel closes without touching the combo box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ItemsEditorViewModel : ViewModelBase
    {
        public ItemsEditorView ItemsEditorView { get; set; }
        private CustomFormComboBoxViewModel ComboBox;
        public virtual ObservableCollection<ItemViewModel> Items { get; set; }
        private bool IsDirty;

        public static ItemsEditorViewModel ShowDialog(CustomFormComboBoxViewModel comboBox)
        {
            var viewmodel = ViewModelSource.Create(() => new ItemsEditorViewModel());
            viewmodel.ComboBox = comboBox;
            viewmodel.Items = comboBox.Items != null ? new ObservableCollection<ItemViewModel>(comboBox.Items.Select(x => new ItemViewModel() { Item = x })) : new ObservableCollection<ItemViewModel>();
            // Adding or removing rows marks the list dirty, but editing a row's text does not; the
            // sequence comparison in Ok catches that case.
            viewmodel.Items.CollectionChanged += (sender, e) => { viewmodel.IsDirty = true; };
            viewmodel.ItemsEditorView = new ItemsEditorView() { Owner = Application.Current.MainWindow };
            viewmodel.ItemsEditorView.DataContext = viewmodel;
            viewmodel.ItemsEditorView.Show();
            return viewmodel;
        }

        public void AddItem()
        {
            Items.Add(new ItemViewModel());
        }

        public void DeleteItem(ItemViewModel item)
        {
            Items.Remove(item);
        }

        public void Ok()
        {
            // Flagging every row before the check makes each invalid row show its error at once.
            foreach (var item in Items)
            {
                item.IsSubmitting = true;
            }

            if (!Items.Any(x => x.HasErrors))
            {
                var items = Items.Select(x => x.Item);
                // For example, if the original items are A,B and the second row is retyped to C,
                // IsDirty stays false, but SequenceEqual sees B differ from C. If the original
                // list was null and no rows were added or removed, nothing is written.
                if (IsDirty || (ComboBox.Items != null && !ComboBox.Items.SequenceEqual(items)))
                {
                    // Rows added, removed or retyped replace the combo box's original array.
                    ComboBox.Items = items.ToArray();
                }
                ItemsEditorView.Close();
            }
        }

        public void Cancel()
        {
            ItemsEditorView.Close();
        }
    }
}
