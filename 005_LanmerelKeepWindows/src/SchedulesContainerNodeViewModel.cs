/*
 * Makes a folder's schedules a tree branch that loads on expand and reloads on a matching
 * RefreshRequired message. ExpandingAsync clears the placeholder child added in the constructor,
 * fetches the schedules through GlobalContext.Client and rebuilds Nodes as item nodes sorted by
 * name. DoubleClick and AddSchedule post ShowDocumentRequest messages: one for the folder's
 * schedule list and one for an editor made without a schedule.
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
	public class SchedulesContainerNodeViewModel : ContainerNodeViewModel
	{
		public SchedulesContainerNodeViewModel(FolderInfo folder) : base(folder)
		{
			CommonName = Resources.Schedules;
			Nodes.Add(new DummyNodeViewModel());

			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(ScheduleInfo))
				{
					IsExpanded = true;
					await ExpandingAsync();
				}
			});
		}

		public static SchedulesContainerNodeViewModel Create(FolderInfo folder)
		{
			return ViewModelSource.Create(() => new SchedulesContainerNodeViewModel(folder));
		}

		public override async Task ExpandingAsync()
		{
			try
			{
				ClearDummyNode();

				var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
				// A new collection replaces Nodes rather than filling the old one, so the fetched
				// list is fully built before it is assigned. Names Monday and Friday come out as
				// Friday, Monday.
				Nodes = new ObservableCollection<NodeViewModel>(schedules.OrderBy(x => x.CommonName).Select(x => SchedulesItemNodeViewModel.Create(Folder, x)));
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				IsExpanded = false;
				Nodes.Add(new DummyNodeViewModel());
			}
		}

		public virtual void DoubleClick()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = nameof(SchedulesListViewModel) + Folder.Key,
				ViewModelFactory = async () => await SchedulesListViewModel.Create(Folder)
			});
		}

		public void AddSchedule()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () => await ScheduleViewModel.Create(Folder)
			});
		}
	}
}
