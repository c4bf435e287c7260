#region Using Directives

using Lanmerel.Keep.Windows.Properties;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for TagEdit.xaml
    /// </summary>
    public partial class TagEdit : DevExpress.Xpf.Editors.ComboBoxEdit
    {
        #region IsTagsDirty Property

        /// <summary>
        /// Raised by the editor while the tags are being changed. It is bound two-way to the data
        /// context's IsTagsDirty, so the record is marked for saving.
        /// </summary>
        public static readonly DependencyProperty IsTagsDirtyProperty = DependencyProperty.Register(
            "IsTagsDirty",
            typeof(bool),
            typeof(TagEdit),
            new PropertyMetadata((PropertyChangedCallback)null));

        public bool IsTagsDirty
        {
            get => (bool)GetValue(IsTagsDirtyProperty);
            set => SetValue(IsTagsDirtyProperty, value);
        }

        #endregion

        #region Constructor

        public TagEdit() : base()
        {
            InitializeComponent();

            PreviewKeyDown += OnPreviewKeyDown;
            EditValueChanging += OnEditValueChanging;

            // this control in an event that supercedes the MVVM is what marks the VM as dirty
            // so we must also mark the VM for saving when the tags are dirty
            SetBinding(IsTagsDirtyProperty, new Binding("IsTagsDirty") { Mode = BindingMode.TwoWay });
        }

        #endregion

        #region Events

        /// <summary>
        /// Only a space typed into the inner text box is caught. Spaces in other places pass
        /// through as normal.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Whenever a lookup has 0 results remaining 
            // the user may press the space bar to close the popup and accept the typed
            // text as a new tag.

            if ((e.Key == Key.Space) && (e.OriginalSource is System.Windows.Controls.TextBox))
            {
                // The space is consumed, so it never becomes part of a tag name.
                e.Handled = true;
                object value = this.EditValue;

                // Validation can reject the typed tag. When it does, EditValue may end up
                // unchanged or null.
                DoValidate();

                // reset the editvalue because it was probably set to null if the new tag was rejected
                // reseting it to null then back will ensure the editvalue-changed events are fired
                if (this.EditValue == value)
                {
                    this.EditValue = null;
                    this.EditValue = value;
                }
            }
        }

        private void OnEditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            // Only the list form of a new value is checked. Any other value, including null, goes
            // straight to marking the tags dirty.
            if (e.NewValue is List<object>)
            {
                //determine whether the list contains any duplicate tagIDs
                var list = (e.NewValue as IEnumerable<object>);
                // Items are grouped by equality. Any group of two or more means the same tag was
                // picked twice.
                if (list.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key).Count() > 0)
                {
                    //there are duplicates, so cancel the change event
                    e.IsCancel = true;
                    return;
                }
            }

            // Any change that gets past the duplicate check sets the flag to true. Nothing in this
            // control ever sets it back to false.
            IsTagsDirty = true;
        }

        #endregion
    }
}
