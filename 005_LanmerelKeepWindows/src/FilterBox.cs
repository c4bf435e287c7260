/*
 * A DevExpress combo box for choosing a FloorInfo that hides floors already taken by entries in
 * the Filter list. Opening the popup saves ItemsSource and swaps in a filtered query, keeping the
 * floor in EditValue visible, and closing the popup puts the saved source back. Up and Down go
 * through GetItem to step over taken floors, Backspace clears the selection, and the nested edit
 * strategy closes the popup and clears the value when the text is emptied.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public class FilterBox : ComboBoxEdit
    {
        #region Properties 

        public IList Filter
        {
            get => (IList)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        /// <summary>
        /// Holds the unfiltered source from OnPopupOpened until OnPopupClosed restores it, so those
        /// two calls must run as a pair.
        /// </summary>
        protected object ItemsBase { get; set; }

        protected bool ItemsAdded { get; set; }


        #endregion Properties

        #region Constructor 

        public FilterBox()
        {
            ValidateOnTextInput = false;
            ImmediatePopup = true;
            IncrementalFiltering = true;
            AssignNullValueOnClearingEditText = true;
            ClearSelectionOnBackspace = true;
        }

        #endregion Constructor

        #region Load

        protected override void OnLoadedInternal()
        {
            // The default display member applies only when none was set, and it is set before the
            // base load runs.
            if (string.IsNullOrEmpty(DisplayMember))
            {
                DisplayMember = "CommonName";
            }

            base.OnLoadedInternal();
        }

        #endregion Load

        protected override EditStrategyBase CreateEditStrategy()
        {
            return new ComboBoxEditStrategyEx(this);
        }

        protected override bool CanShowPopupCore()
        {
            // A read-only editor never opens its popup.
            return !IsReadOnly;
        }

        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();

            // This is saved before any filtering, so the restore in OnPopupClosed gets the full
            // collection back.
            ItemsBase = ItemsSource;

            // Filter out the ones we are already assigned to
            if (Filter is ObservableCollection<FloorItemViewModel> filter)
            {
                if (ItemsSource is ObservableCollection<FloorInfo> items)
                {
                    var editValue = EditValue;
                    if (editValue is FloorInfo floor)
                    {
                        // The floor in EditValue is kept even when a filter entry holds it, so the
                        // current choice stays listed. While the popup is open, ItemsSource holds
                        // this query rather than the collection, so the type check in GetItem does
                        // not match then.
                        ItemsSource = items.Where(x => filter.All(y => (y.Item?.Key ?? "") != x.Key) || x.Key == floor.Key);
                    }
                    else
                    {
                        ItemsSource = items.Where(x => filter.All(y => (y.Item?.Key ?? "") != x.Key));
                    }
                }
            }
        }

        protected override void OnPopupClosed()
        {
            base.OnPopupClosed();
            ItemsSource = ItemsBase;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The event is marked handled but is still passed to the base at the end.
            if (e.Source is ComboBoxEdit && e.Key == Key.Down)
            {
                GetItem(true);
                e.Handled = true;
            }

            if (e.Source is ComboBoxEdit && e.Key == Key.Up)
            {
                GetItem(false);
                e.Handled = true;
            }

            if (e.Source is ComboBoxEdit && e.Key == Key.Back)
            {
                SelectedItem = null;
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }


        /// <summary>
        /// Work around to make the combo box behave
        ///  1. skip anything we are assigned to
        ///  2. not gather when nothing is selected
        /// </summary>
        public void GetItem(bool down)
        {
            if (Filter is ObservableCollection<FloorItemViewModel> filter)
            {
                if (ItemsSource is ObservableCollection<FloorInfo> items)
                {
                    // Moving down with no selection (-1) picks the first floor not in the filter.
                    // Otherwise the search starts at the current index and includes it: with A, B,
                    // C and B selected and free, B stays selected. This check compares y.Key,
                    // while the popup filter compares y.Item?.Key.
                    var index = SelectedIndex;
                    if (down)
                    {
                        if (index == -1) { SelectedItem = items.FirstOrDefault(x => filter.All(y => y.Key != x.Key)); }
                        else if (index != items.Count) { SelectedItem = items.ToList().GetRange(index, items.Count - index).FirstOrDefault(x => filter.All(y => y.Key != x.Key)); }
                    }
                    else
                    {
                        // Moving up with no selection does nothing, and moving up from index 0
                        // clears the selection. From index 2 the search looks only at items 0 and
                        // 1 and takes the last free one.
                        if (index == -1) { return; }
                        else if (index == 0) { SelectedItem = null; }
                        else { SelectedItem = items.ToList().GetRange(0, index).LastOrDefault(x => filter.All(y => y.Key != x.Key)); }
                    }
                }
            }
        }

        #region Dependency Properties

        public static readonly DependencyProperty FilterProperty =
                               DependencyProperty.Register("Filter", typeof(IList), typeof(FilterBox));

        #endregion Dependency Properties

        #region EditStrategy 

        public class ComboBoxEditStrategyEx : ComboBoxEditStrategy
        {
            public ComboBoxEditStrategyEx(ComboBoxEdit editor) : base(editor) { }

            protected override void ProcessChangeText(ChangeTextItem item, bool showPopup = true)
            {
                // Empty text closes the popup and clears both the value and the selection, and
                // showPopup is passed to the base as false so the popup stays closed.
                if (string.IsNullOrEmpty(item.Text))
                {
                    showPopup = false;
                    Editor.IsPopupOpen = false;
                    Editor.EditValue = null;
                    Editor.SelectedItem = null;
                }

                base.ProcessChangeText(item, showPopup);
            }
        }

        #endregion EditStrategy
    }
}
