/*
 * Shows a folder's configuration templates as a tree branch that loads on expand; the templates
 * are fetched as generic records of type ConfigurationTemplate. A placeholder child is added
 * first. ExpandingAsync removes it, fetches the generics and rebuilds Nodes from them, and puts
 * the placeholder back if the load fails. A RefreshRequired message for this folder forces the
 * branch open and reloads it.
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
	public class ConfigurationTemplatesContainerNodeViewModel : ContainerNodeViewModel
	{
		public ConfigurationTemplatesContainerNodeViewModel(FolderInfo folder) : base(folder)
		{
			CommonName = Resources.Configuration_Templates;
			Nodes.Add(new DummyNodeViewModel());

			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				// All three checks must match: the folder, GenericInfo as the type, and the
				// generic type name, because GenericInfo is fetched by a type-name string.
				if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ConfigurationTemplate")
				{
					IsExpanded = true;
					await ExpandingAsync();
				}
			});
		}

		public static ConfigurationTemplatesContainerNodeViewModel Create(FolderInfo folder)
		{
			return ViewModelSource.Create(() => new ConfigurationTemplatesContainerNodeViewModel(folder));
		}

		public override async Task ExpandingAsync()
		{
			try
			{
				ClearDummyNode();
				var generics = await GlobalContext.Client.GetGenericsAsync(Folder, "ConfigurationTemplate");
				Nodes = new ObservableCollection<NodeViewModel>(generics.OrderBy(x => x.CommonName).Select(x => ConfigurationTemplatesItemNodeViewModel.Create(Folder, x)));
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
				Key = nameof(ConfigurationTemplatesListViewModel) + Folder.Key,
				ViewModelFactory = async () => await ConfigurationTemplatesListViewModel.Create(Folder)
			});
		}

		/// <summary>
		/// This request sends a null Key, unlike the other requests here, which key by type name
		/// plus folder or by node Id.
		/// </summary>
		public void AddConfigurationTemplate()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = null,
				ViewModelFactory = async () => await ConfigurationTemplateViewModel.Create(Folder)
			});
		}
	}
}
