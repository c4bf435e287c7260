/*
 * Holds a folder's elevator access levels as a tree branch that loads only when it expands. The
 * constructor adds a placeholder child and listens for RefreshRequired. ExpandingAsync clears the
 * placeholder, fetches the levels through GlobalContext.Client and replaces Nodes with item nodes
 * sorted by name. DoubleClick opens the folder's level list and AddElevatorAccessLevel opens an
 * editor created without an item; both do it by message.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

#endregion

namespace Lanmerel.Keep.Windows
{
	public class ElevatorAccessContainerNodeViewModel : ContainerNodeViewModel
	{
		public ElevatorAccessContainerNodeViewModel(FolderInfo folder) : base(folder)
		{
			CommonName = Resources.Elevator_Access;
			Nodes.Add(new DummyNodeViewModel());

			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(ElevatorAccessLevelInfo))
				{
					// IsExpanded is set before the reload, so a refresh also opens a collapsed
					// branch.
					IsExpanded = true;
					await ExpandingAsync();
				}
			});
		}

		public static ElevatorAccessContainerNodeViewModel Create(FolderInfo folder)
		{
			return ViewModelSource.Create(() => new ElevatorAccessContainerNodeViewModel(folder));
		}

		public override async Task ExpandingAsync()
		{
			try
			{
				ClearDummyNode();

				var elevatorAccessLevels = await GlobalContext.Client.GetElevatorAccessLevelsAsync(Folder);
				Nodes = new ObservableCollection<NodeViewModel>(elevatorAccessLevels.OrderBy(x => x.CommonName)
					.Select(x => ElevatorAccessItemNodeViewModel.Create(Folder, x)));
			}
			catch (Exception ex)
			{
				// On failure the error appears in a modal box, the branch collapses and a
				// placeholder is added back to Nodes, which the failed load never replaced.
				// Expanding again then retries the load.
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				IsExpanded = false;
				Nodes.Add(new DummyNodeViewModel());
			}
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = nameof(ElevatorAccessLevelsListViewModel) + Folder.Key,
				ViewModelFactory = async () => await ElevatorAccessLevelsListViewModel.Create(Folder)
			});
		}

		public void AddElevatorAccessLevel()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () => await ElevatorAccessLevelViewModel.Create(Folder)
			});
		}
	}
}
