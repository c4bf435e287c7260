using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for InputDialogView.xaml
    /// </summary>
    public partial class InputDialogView : DialogWindow
    {
        public InputDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once per generated field. Every TextEdit gets left-aligned text; only the Url field
        /// is reshaped.
        /// </summary>
        private void DataLayoutControl_AutoGeneratingItem(object sender, DevExpress.Xpf.LayoutControl.DataLayoutControlAutoGeneratingItemEventArgs e)
        {
            BaseEdit contentControl = e.Item.Content as BaseEdit;

            if (contentControl is TextEdit textEdit) // making the text edits text fields align left.
                textEdit.HorizontalContentAlignment = HorizontalAlignment.Left;

            // The casts assume the Url editor is a TextEdit placed directly in a LayoutItem;
            // otherwise they throw.
            if (e.PropertyName == "Url")
            {
                // I am specifically targeting the text edit in the input dialogue for Url only.
                ((LayoutItem)contentControl.Parent).LabelPosition = LayoutItemLabelPosition.Top;

                // Align the content within the TextEdit.
                contentControl.VerticalContentAlignment = VerticalAlignment.Top;

                // Enable text wrapping
                ((TextEdit)contentControl).TextWrapping = TextWrapping.Wrap;
                ((TextEdit)contentControl).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                // Three lines of 22 each, 66 in total, so long addresses wrap inside a fixed
                // height and scroll beyond that.
                contentControl.Height = (22 * 3);
            }
        }
    }
}
