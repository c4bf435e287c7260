/*
 * Exports grid rows to CSV, or the grid's printable view to PDF, from a modal options window. The
 * ShowDialog overload that takes a grid and items prepares a grid-based export. The overload
 * without them sets Gridless, and then Export only builds a save dialog for the caller. Export
 * dispatches on ExportMode, which is set through the view, then closes the window. The CSV path
 * reads values from the items by reflection and uses the grid's visible columns to choose and
 * order the fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;



using Microsoft.Win32;

using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf;


namespace Lanmerel.Keep.Windows
{
    public class ExportToCsvViewModel<T>
    {

        public ExportToCsvView ExportToCsvView { get; set; }
        public SaveFileDialog SaveFileDialog { get; set; }
        /// <summary>
        /// Designer properties.
        /// </summary>
        public string ExportText { get; set; }
        public string Title { get; set; }
        public DevExpress.Xpf.Grid.GridControl Grid { get; set; }
        public bool Gridless { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// 1 selects CSV and 2 selects PDF; any other value exports nothing and just closes the
        /// window.
        /// </summary>
        public int ExportMode { get; set; }
        /// <summary>
        /// Supplies the CSV rows. The grid only supplies the columns, so the row order follows this
        /// collection.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<T> Items { get; set; }

        public static ExportToCsvViewModel<T> ShowDialog(string title, string exportText, GridControl grid, System.Collections.ObjectModel.ReadOnlyObservableCollection<T> items)
        {
            var vm = ViewModelSource.Create(() => new ExportToCsvViewModel<T>() { Title = title, ExportText = exportText, Grid = grid, Items = items });

            vm.ExportToCsvView = new ExportToCsvView { Owner = (Window)GlobalContext.MainView };
            vm.ExportToCsvView.DataContext = vm;
            vm.ExportToCsvView.ShowDialog();

            return vm;
        }
        public static ExportToCsvViewModel<T> ShowDialog(string title, string exportText)
        {
            var vm = ViewModelSource.Create(() => new ExportToCsvViewModel<T>() { Title = title, ExportText = exportText, Gridless = true});

            vm.ExportToCsvView = new ExportToCsvView { Owner = (Window)GlobalContext.MainView };
            vm.ExportToCsvView.DataContext = vm;
            vm.ExportToCsvView.ShowDialog();

            return vm;
        }

        public void Export()
        {
            if (!Gridless)
            {
                switch (ExportMode)
                {
                    case 1:
                        ExportCSV("csv");
                        break;
                    case 2:
                        ExportPDF();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The dialog is stored in SaveFileDialog but not shown, which leaves showing it to
                // whoever called ShowDialog.
                SaveFileDialog = CreateFileDialog("csv");
            }
            Cancel();

        }

        public void ExportCSV(string format)
        {
            try
            {
                StringBuilder headers = new StringBuilder();
                StringBuilder dataValues = new StringBuilder();

                // Hidden columns and columns without a header are left out; the rest follow their
                // on-screen order.
                var columnList = Grid.Columns.Where(x => x.Visible && x.Header != null).OrderBy(z => z.ActualVisibleIndex).ToList();
                var isComma = false;

                //Write header row
                for (var i = 0; i < columnList.Count; i++)
                {
                    headers.Append(string.Format("{0}", columnList[i].Header));

                    if ((i + 1) < columnList.Count)
                    {
                        headers.Append(",");
                    }
                }
                //Iterate and create data row
                foreach (T row in Items)
                {
                    for (var i = 0; i < columnList.Count; i++)
                    {
 
                        // Grid field names carry a "RowData.Row." prefix; stripping it leaves the
                        // item's property name, so "RowData.Row.Name" becomes "Name". The lookup
                        // uses the row's runtime type.
                        PropertyInfo prop = row.GetType().GetProperty(columnList[i].FieldName.Replace("RowData.Row.", ""));
                        // check property information is available
                        if (prop != null)
                        {
                            // using reflection get the value of the property
                            String test = prop.GetValue(row)?.ToString() ?? "";
                            
                            // Values are not quoted, so embedded commas become semicolons to keep
                            // the column count: "a,b" is written as "a;b".
                            if (test.Contains(','))
                            {
                                test = test.Replace(',', ';');
                            }
                            dataValues.Append(test);
                            isComma = true;
                        } else
                        {
                            // If we have a custom property
                            string[] valueName = columnList[i].FieldName.Replace("RowData.Row.", "").Split('.');
                            // Fields not found as properties are read from the item's CustomData
                            // dictionary instead.
                            PropertyInfo customProp = row.GetType().GetProperty("CustomData");
                            IDictionary<string, object> customData = (IDictionary<string, object>)customProp.GetValue(row);
                            if (valueName.Count() > 1)
                            {
                                
                                // For a field name such as "CustomData.Group.Field", the second
                                // part selects an inner dictionary and the third part selects the
                                // value. A missing key at either level writes an empty cell.
                                IDictionary<string, object> tmp =(IDictionary<string, object>)(customData.ContainsKey(valueName[1]) ? customData[valueName[1]] : null);
                                dataValues.Append((tmp != null && tmp.ContainsKey(valueName[2])) ? tmp[valueName[2]] : "");
                                isComma = true;
                            }
                        }
                        // A separator follows every column but the last, even one that produced
                        // nothing, so later values stay under their headers.
                        if ((i + 1) < columnList.Count)
                        {
                            dataValues.Append(",");
                            isComma = false;

                        }
                    }
                    dataValues.Append("\r\n");
                }

                // All text is built before the dialog opens, so cancelling it discards the work.
                // An empty Items still produces a header line.
                var saveFileDialog = CreateFileDialog(format);

                if (saveFileDialog.ShowDialog() == true)
                {
                    using (var file = saveFileDialog.OpenFile())
                    {
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
                        {

                            // Writes the header line first, then the data rows, each of which
                            // already ends in CRLF.
                            sw.WriteLine(string.Format("{0}", headers));
                            sw.Write(string.Format("{0}", dataValues));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ExportToCsvViewModel<T>), nameof(Export));
            }
            // The window closes after a successful save, a cancelled dialog, or a handled error.
            this.ExportToCsvView.Close();
        }

        public void ExportPDF()
        {
            try
            {
                PrintableControlLink link = new PrintableControlLink(Grid.View as IPrintableControl);
                var saveFileDialog = CreateFileDialog("pdf");
                // The document is generated before the save dialog opens, so the grid is rendered
                // even if the user cancels.
                link.CreateDocument();
                if (saveFileDialog.ShowDialog() == true)
                {
                    using (Stream stream = saveFileDialog.OpenFile())
                    {
                        link.ExportToPdf(stream);
                    }
                }
            }
            catch (Exception) 
            {
                // Any failure here, including opening or writing the file, shows a fixed message
                // instead of going through GlobalContext.
                MessageBox.Show("An unexpected error ocured while exporting to pdf");
            }
        }

        public SaveFileDialog CreateFileDialog(string format)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = format;
            // For "csv" the filter becomes "CSV <Files> (*.csv)|*.csv|<All Files> (*.*)|*.*",
            // where the two angle-bracketed parts are resource strings.
            saveFileDialog.Filter = format.ToUpper() + " "+ Properties.Resources.Files + " (*." + format + ")|*." + format + "|"+ Properties.Resources.All_Files + " (*.*)|*.*";
            return saveFileDialog;

        }

        public void Cancel()
        {
            this.ExportToCsvView.Close();
        }
    }
}
