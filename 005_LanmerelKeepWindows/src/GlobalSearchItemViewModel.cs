/*
 * Wraps one search result in a DevExpress POCO view model and hands it back as an already
 * completed task.
 */
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
	using DevExpress.Mvvm.POCO;
	using Lanmerel.Keep.WebApi.Model;

	public class GlobalSearchItemViewModel : InfoViewModel<BaseInfo>
	{
		protected GlobalSearchItemViewModel(BaseInfo item) : base(item)
		{
		}

		public static Task<GlobalSearchItemViewModel> Create(BaseInfo item)
		{
			return Task.FromResult(ViewModelSource.Create(() => new GlobalSearchItemViewModel(item)));
		}
	}
}
