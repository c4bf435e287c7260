/*
 * Opens a non-modal progress window owned by the main view and returns its view model at once, so
 * the caller can keep setting DownloadPercent while the window stays open.
 */
namespace Lanmerel.Keep.Windows
{
	public class DownloadProgressViewModel : ViewModel
	{
		public DownloadProgressView DownloadProgressView { get; set; }
		public virtual int DownloadPercent { get; set; }

		public static DownloadProgressViewModel ShowDialog()
		{
			var vm = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new DownloadProgressViewModel());
			vm.DownloadProgressView = new DownloadProgressView() { Owner = GlobalContext.MainView };
			vm.DownloadProgressView.DataContext = vm;
			vm.DownloadProgressView.Show();
			return vm;
		}
	}
}
