/*
 * Lists a folder's card formats as a tree branch that is filled only when it expands. The
 * constructor seeds a placeholder child and subscribes to RefreshRequired messages. ExpandingAsync
 * swaps the placeholder for one item node per card format fetched through GlobalContext.Client,
 * and a matching refresh message opens the branch and reloads it. DoubleClick and AddCardFormat
 * only post ShowDocumentRequest messages and leave building the document to whoever handles them.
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
	public class CardFormatsContainerNodeViewModel : ContainerNodeViewModel
	{
		public CardFormatsContainerNodeViewModel(FolderInfo folder) : base(folder)
		{
			CommonName = Resources.Card_Formats;
			Nodes.Add(new DummyNodeViewModel());

			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				// Only refreshes aimed at this folder and at CardFormatInfo reload this branch;
				// any other message is ignored.
				if (x.FolderKey == Folder.Key && x.ForType == typeof(CardFormatInfo))
				{
					IsExpanded = true;
					await ExpandingAsync();
				}
			});
		}

		public static CardFormatsContainerNodeViewModel Create(FolderInfo folder)
		{
			return ViewModelSource.Create(() => new CardFormatsContainerNodeViewModel(folder));
		}

		public override async Task ExpandingAsync()
		{
			try
			{
				ClearDummyNode();

				var cardFormats = await GlobalContext.Client.GetCardFormatsAsync(Folder);
				// Items are sorted by CommonName with the default string comparer, so Beta and
				// Alpha show as Alpha, Beta. An empty result leaves no children and no
				// placeholder.
				Nodes = new ObservableCollection<NodeViewModel>(cardFormats.OrderBy(x => x.CommonName).Select(x => CardFormatsItemNodeViewModel.Create(Folder, x)));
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
				Key = nameof(CardFormatsListViewModel) + Folder.Key,
				ViewModelFactory = async () => await CardFormatsListViewModel.Create(Folder)
			});
		}

		public void AddCardFormat()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = Id,
				ViewModelFactory = async () => await CardFormatViewModel.Create(Folder)
			});
		}
	}
}
