/*
 * Container node that groups the configuration sections of one folder. All child nodes are built
 * in the constructor rather than on expansion, so ExpandingAsync has nothing to load. Each child
 * receives the same folder that this node was given.
 */
using System.Threading.Tasks;

using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class GeneralConfigurationContainerNodeViewModel : ContainerNodeViewModel
    {
        #region POCO ctor //////////////////////////////////////////////////////////////////////////////////////////////
        protected GeneralConfigurationContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.General_Configuration;

            // Children are added in this fixed order, which is their order in Nodes. No
            // placeholder child is needed because the list is complete at construction.
            Nodes.Add(AlarmPriorityDefaultsContainerNodeViewModel.Create(folder));
            Nodes.Add(ApplicationsContainerNodeViewModel.Create(folder));
            Nodes.Add(AlarmDefinitionsContainerNodeViewModel.Create(folder));
            Nodes.Add(AlarmActionsContainerNodeViewModel.Create(folder));
            Nodes.Add(MessageTemplatesContainerNodeViewModel.Create(folder));
            Nodes.Add(SoundEffectsContainerNodeViewModel.Create(folder));
            Nodes.Add(CustomFormsContainerNodeViewModel.Create(folder));
            Nodes.Add(BadgeTypesContainerNodeViewModel.Create(folder));
            Nodes.Add(EditFloorplansContainerNodeViewModel.Create(folder));
            Nodes.Add(UsersContainerNodeViewModel.Create(folder));
            Nodes.Add(GroupsContainerNodeViewModel.Create(folder));
            Nodes.Add(ServiceContainersContainerNodeViewModel.Create(folder));
            Nodes.Add(LdapAgentsContainerNodeViewModel.Create(folder));

            // The system settings node is added only for an InstanceInfo folder that is not a
            // shared instance. Any other folder gets just the thirteen nodes above.
            if (folder is InstanceInfo masterInstance && !masterInstance.IsSharedInstance())
            {
                Nodes.Add(SystemSettingsContainerNodeViewModel.Create(folder));
            }
        }

        public static GeneralConfigurationContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new GeneralConfigurationContainerNodeViewModel(folder));
        }
        #endregion

        /// <summary>
        /// A completed task is returned because the children already exist. Expanding this node
        /// fetches nothing.
        /// </summary>
        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }
    }
}
