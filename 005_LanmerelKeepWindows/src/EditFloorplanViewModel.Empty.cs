using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Utils;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Flurl;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Client = Lanmerel.Keep.WebApi.Wrapper.Client;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi;

namespace Lanmerel.Keep.Windows
{
	public partial class EditFloorplanViewModel : DocumentViewModel<FloorplanInfo>
	{
	}
}
