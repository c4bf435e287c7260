using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows.Properties;
using Microsoft.Win32;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Report exports to CSV: the rows a report has loaded, or rows read straight from the server.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// Asks where to save (the report's name is offered); null when the user cancels.
        /// </summary>
        private static string AskCsvFileName(string reportName, string fileName)
        {
            if (fileName != null)
                return fileName;
            var dialog = new SaveFileDialog
            {
                DefaultExt = "csv",
                FileName = reportName,
                Filter = "CSV " + Resources.Files + " (*.csv)|*.csv"
            };
            return dialog.ShowDialog(MainView) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Writes the loaded report rows (their public properties) to a CSV file and opens it.
        /// </summary>
        public static void LoadedExport<T>(string reportName, string fileName, GridControl gridControl, ReadOnlyObservableCollection<T> rows)
        {
            fileName = AskCsvFileName(reportName, fileName);
            if (fileName == null)
                return;
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
            using (var csv = new CsvWriter(writer, CultureInfo.CurrentCulture, false))
                csv.WriteRecords(rows);
            Process.Start(fileName);
        }

        /// <summary>
        /// Writes rows read from the server (objects or dynamic rows) to a CSV file and opens it;
        /// the columns are every name any row has.
        /// </summary>
        public static Task UnLoadedExport(List<object> rows, string reportName)
        {
            var fileName = AskCsvFileName(reportName, null);
            if (fileName == null)
                return Task.CompletedTask;
            var records = rows.Select(row => row as IDictionary<string, object>
                                             ?? row.GetType().GetProperties().ToDictionary(x => x.Name, x => x.GetValue(row)))
                              .ToList();
            var columns = records.SelectMany(x => x.Keys).Distinct().ToList();
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
            using (var csv = new CsvWriter(writer, CultureInfo.CurrentCulture, false))
            {
                foreach (var column in columns)
                    csv.WriteField(column);
                csv.NextRecord();
                foreach (var record in records)
                {
                    foreach (var column in columns)
                        csv.WriteField(record.TryGetValue(column, out var value) ? value : null);
                    csv.NextRecord();
                }
            }
            Process.Start(fileName);
            return Task.CompletedTask;
        }
    }
}
