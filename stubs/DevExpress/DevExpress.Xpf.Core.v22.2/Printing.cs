// Stand-in for DevExpress.Xpf.Printing / DevExpress.XtraPrinting (DevExpress.Printing v22.2): a printable grid view is laid out as
// text rows (column headers, then the display text of each row) and exported as a plain PDF. Print preview is not rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Printing {
    public interface IPrintableControl { }

    public class PrintableControlLink {
        readonly IPrintableControl printableControl;
        List<string> lines;

        public PrintableControlLink(IPrintableControl printableControl) { this.printableControl = printableControl; }

        public void CreateDocument() {
            lines = new List<string>();
            var grid = (printableControl as DataViewBase)?.Grid;
            if (grid == null) return;
            var columns = grid.Columns.Where(c => c.Visible).ToList();
            lines.Add(string.Join("  |  ", columns.Select(c => (c.Header ?? c.FieldName)?.ToString())));
            for (var row = 0; row < grid.VisibleRowCount; row++)
                lines.Add(string.Join("  |  ", columns.Select(c => grid.GetCellDisplayText(row, c))));
        }

        public void ExportToPdf(Stream stream) {
            if (lines == null) CreateDocument();
            PdfWriter.Write(stream, lines);
        }

        public void ExportToPdf(string filePath) {
            using (var stream = File.Create(filePath)) ExportToPdf(stream);
        }
    }

    static class PdfWriter {
        const int LinesPerPage = 60;

        public static void Write(Stream stream, IList<string> lines) {
            var pages = new List<IList<string>>();
            for (var i = 0; i < Math.Max(lines.Count, 1); i += LinesPerPage) pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());
            var objects = new List<string> {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + i * 2) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            foreach (var page in pages) {
                var content = new StringBuilder("BT /F1 8 Tf 10 TL 30 810 Td\n");
                foreach (var line in page) content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET");
                var number = objects.Count + 1;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (number + 1) + " 0 R >>");
                objects.Add("<< /Length " + Latin1(content.ToString()).Length + " >>\nstream\n" + content + "\nendstream");
            }
            var output = new MemoryStream();
            var offsets = new List<long>();
            void Put(string text) { var bytes = Latin1(text); output.Write(bytes, 0, bytes.Length); }
            Put("%PDF-1.4\n");
            for (var i = 0; i < objects.Count; i++) { offsets.Add(output.Length); Put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n"); }
            var xref = output.Length;
            Put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets) Put(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            Put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            output.Position = 0;
            output.CopyTo(stream);
        }

        static byte[] Latin1(string text) => Encoding.GetEncoding(1252).GetBytes(text);
        static string Escape(string text) => (text ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}

namespace DevExpress.XtraPrinting {
    public class EmbeddedResources { }
}
