/*
 * Builds the fixed Access Control branch of a folder's tree. The constructor fills Nodes at once
 * with nine child container nodes, each made by its own Create factory for the same folder, so
 * nothing has to be fetched when the branch expands and ExpandingAsync has no work to do.
 */
#region

using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class AccessControlContainerNodeViewModel : ContainerNodeViewModel
	{
		protected AccessControlContainerNodeViewModel(FolderInfo folder) : base(folder)
		{
			CommonName = Resources.Access_Control;
			// Nodes holds the children in the order they are added here, so moving these lines
			// changes their order.
			Nodes.Add(NewContainerNodeViewModel.Create(folder));
			Nodes.Add(BatchContainerNodeViewModel.Create(folder));
			Nodes.Add(ListContainerNodeViewModel.Create(folder));
			Nodes.Add(EventHistoryContainerNodeViewModel.Create(folder));
			Nodes.Add(LiveMonitoringContainerNodeViewModel.Create(folder));
			Nodes.Add(VisualVerificationContainerNodeViewModel.Create(folder));
			Nodes.Add(ViewFloorplansContainerNodeViewModel.Create(folder));
			Nodes.Add(GenerateReportsContainerNodeViewModel.Create(folder));
			Nodes.Add(AuditLogEntriesContainerNodeViewModel.Create(folder));
		}

		public static AccessControlContainerNodeViewModel Create(FolderInfo folder)
		{
			return ViewModelSource.Create(() => new AccessControlContainerNodeViewModel(folder));
		}

		public override Task ExpandingAsync()
		{
			return Task.CompletedTask;
		}
	}
}
