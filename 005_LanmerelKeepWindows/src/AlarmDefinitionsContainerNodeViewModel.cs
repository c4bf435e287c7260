/*
 * Shows a folder's alarm definitions as a tree branch that loads on demand. The constructor adds
 * one DummyNodeViewModel and subscribes to RefreshRequired. ExpandingAsync fetches the definitions
 * from GlobalContext.Client and replaces Nodes with one sorted item node for each. A refresh
 * message for this folder and AlarmDefinitionInfo forces the node open and reloads it. The two
 * event triggers send ShowDocumentRequest messages whose factories run only when the request is
 * handled.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class AlarmDefinitionsContainerNodeViewModel : ContainerNodeViewModel
    {
        public AlarmDefinitionsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Alarm_Definitions;

            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Both checks must match: a refresh for another folder, or for another type in
                // this folder, is ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AlarmDefinitionInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static AlarmDefinitionsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new AlarmDefinitionsContainerNodeViewModel(folder));
        }

        #region ExpandingAsync

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var alarmDefinitionsInfo = await GlobalContext.Client.GetAlarmDefinitionsAsync(Folder);
                // Items are sorted by CommonName with the default string comparer, so names Zeta
                // and Alpha become Alpha, Zeta. An empty result leaves no children.
                Nodes = new ObservableCollection<NodeViewModel>(alarmDefinitionsInfo.OrderBy(x => x.CommonName).Select(x => AlarmDefinitionsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // On failure the node collapses and gets back a DummyNodeViewModel, the same kind
                // of child the constructor starts with.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #endregion

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = "AlarmDefinitionsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await AlarmDefinitionsListViewModel.Create(Folder)
            });
        }

        public void AddAlarmDefinition()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await AlarmDefinitionViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
