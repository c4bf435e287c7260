using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Controls;
using Task = System.Threading.Tasks.Task;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
    }
}
