using System.Printing;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Printing of lists and reports: the grid as shown, through the Windows print dialog.
    /// </summary>
    public static partial class GlobalContext
    {
        public static void PrintTableView(DataViewBase view, string caption, bool landscape = false)
        {
            var dialog = new PrintDialog();
            if (landscape)
                dialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            if (dialog.ShowDialog() == true)
                dialog.PrintVisual((Visual)view.Grid ?? view, caption);
        }

        /// <summary>
        /// Prints a report panel's grid, in landscape, under the report's caption.
        /// </summary>
        public static void PrintReport(PanelViewModel panel, string itemKey, string caption, TableView view)
        {
            if (panel == null || itemKey != panel.Key)
                return;
            PrintTableView(view, caption, true);
        }
    }
}
