// Stand-in for the DevExpress WPF suite v22.2 assemblies: XAML schema mappings, and the namespaces the client imports without using a type.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core/filteringui", "DevExpress.Xpf.Core.FilteringUI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.DragDrop")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.DateNavigator")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/richedit", "DevExpress.Xpf.RichEdit")]

namespace DevExpress.Xpf { class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.TreeList { class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.Native { class NamespaceHolder { } }
namespace DevExpress.Xpf.Grid.Hierarchy { class NamespaceHolder { } }
namespace DevExpress.Xpf.DocumentViewer { class NamespaceHolder { } }
namespace DevExpress.Xpf.Core.ServerMode { class NamespaceHolder { } }
namespace DevExpress.Xpf.Core.DataSources { class NamespaceHolder { } }
namespace DevExpress.Xpf.Core.ConditionalFormatting { class NamespaceHolder { } }
namespace DevExpress.Xpf.Office { class NamespaceHolder { } }
namespace DevExpress.Xpf.Layout.Core { class NamespaceHolder { } }
namespace DevExpress.Xpf.Editors.Helpers { class NamespaceHolder { } }
namespace DevExpress.Xpf.Editors.Validation { class NamespaceHolder { } }
namespace DevExpress.Xpf.Editors.ExpressionEditor { class NamespaceHolder { } }
namespace DevExpress.Xpf.Docking.Platform { class NamespaceHolder { } }
namespace DevExpress.Xpf.Docking.ViewInfo { class NamespaceHolder { } }
namespace DevExpress.Xpf.Dialogs { class NamespaceHolder { } }
namespace DevExpress.Xpf.Data { class NamespaceHolder { } }
namespace DevExpress.Office.Model { class NamespaceHolder { } }
namespace DevExpress.Office.Import.Xaml { class NamespaceHolder { } }
namespace DevExpress.Office.Extensions { class NamespaceHolder { } }
namespace DevExpress.XtraRichEdit.Import.Rtf { class NamespaceHolder { } }
namespace DevExpress.XtraRichEdit.Import.OpenXml { class NamespaceHolder { } }
namespace DevExpress.XtraRichEdit.Commands { class NamespaceHolder { } }
namespace DevExpress.XtraRichEdit.API.Native { class NamespaceHolder { } }
namespace DevExpress.XtraExport { class NamespaceHolder { } }
namespace DevExpress.XtraEditors { class NamespaceHolder { } }
namespace DevExpress.Drawing { class NamespaceHolder { } }
namespace DevExpress.Docs { class NamespaceHolder { } }
namespace DevExpress.DataProcessing.InMemoryDataProcessor { class NamespaceHolder { } }
namespace DevExpress.Data.Utils { class NamespaceHolder { } }
namespace DevExpress.Data.Helpers { class NamespaceHolder { } }
namespace DevExpress.Data.Extensions { class NamespaceHolder { } }
