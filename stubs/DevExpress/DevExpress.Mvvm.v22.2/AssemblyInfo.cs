// Stand-in for the DevExpress.Mvvm v22.2 assembly: XAML schema mapping, and the namespaces the client imports without using a type.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "dxmvvm")]

namespace DevExpress.Mvvm.Native { class NamespaceHolder { } }
namespace DevExpress.Mvvm.Xpf { class NamespaceHolder { } }
namespace DevExpress.Mvvm.ViewModule { class NamespaceHolder { } }
namespace DevExpress.Mvvm.Internal { class NamespaceHolder { } }
namespace DevExpress.Mvvm.UI.Native { class NamespaceHolder { } }
namespace DevExpress.Mvvm.ModuleInjection { class NamespaceHolder { } }
namespace DevExpress.Mvvm.API { class NamespaceHolder { } }
