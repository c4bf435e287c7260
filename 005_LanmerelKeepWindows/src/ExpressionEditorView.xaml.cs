/*
 * Code-behind for an expression editor dialog: on load it defers to its view model, and Insert
 * splices the grid's selected expression into the text box at the caret.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class ExpressionEditorView : DialogWindow
    {
        public ExpressionEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already be an ExpressionEditorViewModel when the dialog loads.
        /// </summary>
        private async void ExpressionEditorLoaded(object sender, RoutedEventArgs e) =>
            await ((ExpressionEditorViewModel)DataContext).Loaded();

        private void Insert(object sender, RoutedEventArgs e)
        {
            var expression = (ExpressionModel)ExpressionsGrid.SelectedItem;

            if (expression != null)
            {
                var caretIndex = TextEdit.SelectionStart;
                TextEdit.Text  = TextEdit.Text.Insert(caretIndex, expression.Expression);
                // Replacing Text resets the caret, so put it back after the insertion; caret 1 in
                // "ab" with "X" gives "aXb", caret 2.
                TextEdit.SelectionStart = caretIndex + expression.Expression.Length;
            }
        }
    }
}
