// Stand-in for DevExpress.XtraRichEdit / DevExpress.Xpf.RichEdit / DevExpress.Office (DevExpress.RichEdit v22.2): a document held
// as a WPF FlowDocument, read and written as RTF (WPF's own RTF support) and as simple HTML (paragraphs, line breaks, bold,
// italic, underline, lists); the WPF control is a RichTextBox. Layout, images and styles beyond that are not rebuilt.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Office.Services;
using DevExpress.Office.Utils;
using DevExpress.Portable;
using DevExpress.Xpf.Bars;

namespace DevExpress.Office.Utils {
    public class OfficeImage {
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
    }
}

namespace DevExpress.Office.Services {
    public interface IUriProvider {
        string CreateImageUri(string rootUri, OfficeImage image, string relativeUri);
        string CreateCssUri(string rootUri, string styleText, string relativeUri);
    }
}

namespace DevExpress.XtraRichEdit {
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, Mht, OpenXml, Doc }

    public class DocumentRange {
        internal DocumentRange(TextPointer start, TextPointer end) { Start = start; End = end; }
        internal TextPointer Start { get; }
        internal TextPointer End { get; }
    }

    public class Document {
        internal Document(FlowDocument flowDocument) { FlowDocument = flowDocument; }
        internal FlowDocument FlowDocument { get; set; }

        public DocumentRange Range => new DocumentRange(FlowDocument.ContentStart, FlowDocument.ContentEnd);
        public string Text => new TextRange(FlowDocument.ContentStart, FlowDocument.ContentEnd).Text;

        public string GetRtfText(DocumentRange range) {
            using (var stream = new MemoryStream()) {
                new TextRange(range.Start, range.End).Save(stream, DataFormats.Rtf);
                return Encoding.ASCII.GetString(stream.ToArray());
            }
        }

        public string GetHtmlText(DocumentRange range, IUriProvider provider) => HtmlConverter.ToHtml(FlowDocument);
        public string GetHtmlText(DocumentRange range) => HtmlConverter.ToHtml(FlowDocument);
    }

    public class HtmlImportOptions { public bool AsyncImageLoading { get; set; } = true; }
    public class ImportOptions { public HtmlImportOptions Html { get; } = new HtmlImportOptions(); }
    public class RichEditDocumentServerOptions { public ImportOptions Import { get; } = new ImportOptions(); }

    public class RichEditDocumentServer : IDisposable {
        public RichEditDocumentServer() { Document = new Document(new FlowDocument()); }

        public Document Document { get; }
        public RichEditDocumentServerOptions Options { get; } = new RichEditDocumentServerOptions();
        public string Text { get => Document.Text; set => Document.FlowDocument = new FlowDocument(new Paragraph(new Run(value ?? string.Empty))); }
        public string RtfText { get => Document.GetRtfText(Document.Range); set => Document.FlowDocument = HtmlConverter.FromRtf(value); }
        public string HtmlText { get => Document.GetHtmlText(Document.Range); set => Document.FlowDocument = HtmlConverter.FromHtml(value); }

        public void Dispose() { }
    }

    static class HtmlConverter {
        public static FlowDocument FromRtf(string rtf) {
            var document = new FlowDocument();
            if (string.IsNullOrEmpty(rtf)) return document;
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(rtf)))
                new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
            return document;
        }

        public static string ToHtml(FlowDocument document) {
            var html = new StringBuilder("<html><body>");
            foreach (var block in document.Blocks) AppendBlock(html, block);
            return html.Append("</body></html>").ToString();
        }

        static void AppendBlock(StringBuilder html, Block block) {
            if (block is Paragraph paragraph) {
                html.Append("<p>");
                foreach (var inline in paragraph.Inlines) AppendInline(html, inline);
                html.Append("</p>");
            } else if (block is List list) {
                html.Append(list.MarkerStyle == TextMarkerStyle.Decimal ? "<ol>" : "<ul>");
                foreach (var item in list.ListItems) {
                    html.Append("<li>");
                    foreach (var child in item.Blocks) AppendBlock(html, child);
                    html.Append("</li>");
                }
                html.Append(list.MarkerStyle == TextMarkerStyle.Decimal ? "</ol>" : "</ul>");
            } else if (block is Section section) {
                foreach (var child in section.Blocks) AppendBlock(html, child);
            } else if (block is Table table) {
                html.Append("<table>");
                foreach (var row in table.RowGroups.SelectMany(g => g.Rows)) {
                    html.Append("<tr>");
                    foreach (var cell in row.Cells) {
                        html.Append("<td>");
                        foreach (var child in cell.Blocks) AppendBlock(html, child);
                        html.Append("</td>");
                    }
                    html.Append("</tr>");
                }
                html.Append("</table>");
            }
        }

        static void AppendInline(StringBuilder html, Inline inline) {
            if (inline is LineBreak) { html.Append("<br/>"); return; }
            var tags = new StringBuilder();
            if (inline.FontWeight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight()) tags.Append("b,");
            if (inline.FontStyle == FontStyles.Italic) tags.Append("i,");
            if (inline.TextDecorations?.Any(d => d.Location == TextDecorationLocation.Underline) == true) tags.Append("u,");
            var names = tags.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var name in names) html.Append('<').Append(name).Append('>');
            if (inline is Run run) html.Append(WebUtility.HtmlEncode(run.Text));
            else if (inline is Span span) foreach (var child in span.Inlines) AppendInline(html, child);
            foreach (var name in names.Reverse()) html.Append("</").Append(name).Append('>');
        }

        // Block tags start paragraphs, <br> breaks lines, <b>/<strong>, <i>/<em>, <u> format the text; other tags are dropped.
        public static FlowDocument FromHtml(string html) {
            var document = new FlowDocument();
            if (string.IsNullOrEmpty(html)) return document;
            var body = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = Regex.Replace(body.Success ? body.Groups[1].Value : html, @"<(script|style|head)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            Paragraph paragraph = null;
            bool bold = false, italic = false, underline = false;
            foreach (Match token in Regex.Matches(text, @"<(/?)(\w+)[^>]*>|[^<]+")) {
                if (!token.Groups[2].Success) {
                    var value = WebUtility.HtmlDecode(token.Value);
                    if (paragraph == null && string.IsNullOrWhiteSpace(value)) continue;
                    if (paragraph == null) document.Blocks.Add(paragraph = new Paragraph());
                    var run = new Run(value);
                    if (bold) run.FontWeight = FontWeights.Bold;
                    if (italic) run.FontStyle = FontStyles.Italic;
                    if (underline) run.TextDecorations = TextDecorations.Underline;
                    paragraph.Inlines.Add(run);
                    continue;
                }
                var closing = token.Groups[1].Value == "/";
                switch (token.Groups[2].Value.ToLowerInvariant()) {
                    case "p": case "div": case "li": case "h1": case "h2": case "h3": case "h4": case "tr":
                        paragraph = null; break;
                    case "br":
                        if (paragraph == null) document.Blocks.Add(paragraph = new Paragraph());
                        paragraph.Inlines.Add(new LineBreak()); break;
                    case "b": case "strong": bold = !closing; break;
                    case "i": case "em": italic = !closing; break;
                    case "u": underline = !closing; break;
                }
            }
            return document;
        }

        // An MHT file is a MIME message: its text/html part is the document.
        public static FlowDocument FromMht(string mht) {
            var part = Regex.Match(mht, @"Content-Type:\s*text/html.*?\r?\n\r?\n(.*?)(\r?\n--|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var html = part.Success ? part.Groups[1].Value : mht;
            if (Regex.IsMatch(mht, @"Content-Transfer-Encoding:\s*quoted-printable", RegexOptions.IgnoreCase)) {
                html = Regex.Replace(html, @"=\r?\n", string.Empty);
                var bytes = Regex.Replace(html, "=([0-9A-Fa-f]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
                html = Encoding.UTF8.GetString(bytes.Select(c => (byte)c).ToArray());
            }
            return FromHtml(html);
        }
    }
}

namespace DevExpress.Xpf.RichEdit {
    using DevExpress.XtraRichEdit;

    public class SimpleView {
        public PortablePadding Padding { get; set; }
    }

    public class RichEditViewRepository {
        public SimpleView SimpleView { get; } = new SimpleView();
    }

    public class RichEditPopupMenu : PopupMenu { }

    public class PopupMenuShowingEventArgs : RoutedEventArgs {
        public PopupMenuShowingEventArgs(PopupMenu menu) { Menu = menu; }
        public PopupMenu Menu { get; }
    }

    public class RichEditControl : RichTextBox {
        public RichEditViewRepository Views { get; } = new RichEditViewRepository();

        public event EventHandler DocumentLoaded;
        public event EventHandler<PopupMenuShowingEventArgs> PopupMenuShowing;

        public void LoadDocument(string fileName, DocumentFormat format) {
            using (var stream = File.OpenRead(fileName)) LoadDocument(stream, format);
        }

        public void LoadDocument(Stream stream, DocumentFormat format) {
            if (format == DocumentFormat.Rtf || format == DocumentFormat.PlainText) {
                var document = new FlowDocument();
                new TextRange(document.ContentStart, document.ContentEnd).Load(stream, format == DocumentFormat.Rtf ? DataFormats.Rtf : DataFormats.Text);
                Document = document;
            } else {
                var text = new StreamReader(stream).ReadToEnd();
                Document = format == DocumentFormat.Mht ? HtmlConverter.FromMht(text) : HtmlConverter.FromHtml(text);
            }
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            var menu = new RichEditPopupMenu();
            menu.Items.Add(new Menu.RichEditMenuItem { Content = "Copy", Command = System.Windows.Input.ApplicationCommands.Copy });
            var args = new PopupMenuShowingEventArgs(menu);
            PopupMenuShowing?.Invoke(this, args);
            e.Handled = true;
            if (menu.Items.Count > 0) menu.ShowPopup(this);
        }
    }
}

namespace DevExpress.Xpf.RichEdit.Menu {
    public class RichEditMenuItem : BarButtonItem { }
}
