using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The part of a dialog that lists the objects linked to the one being edited (its DataContext).
    /// For the Permissions dialog: the folder's groups and users without a right (GroupsAndUsers)
    /// and the folder's rights on Keep objects held by one of them (AssignedGroupsAndUsers, a row
    /// per right named after its holder); a row moves between the two lists, and the
    /// DataContext's RefreshAssociationsCommand writes the rights added, changed and removed.
    /// </summary>
    public class LinkAssociations : ContentControl
    {
        /// <summary>
        /// The rights as loaded or last written, with their actions then.
        /// </summary>
        private readonly Dictionary<PermissionItemViewModel, string[]> written = new Dictionary<PermissionItemViewModel, string[]>();

        public DelegateCommand<PermissionItemViewModel> AssignCommand { get; }

        public DelegateCommand<PermissionItemViewModel> UnassignCommand { get; }

        public LinkAssociations()
        {
            AssignCommand = new DelegateCommand<PermissionItemViewModel>(x => Move(x, ((PermissionsViewModel)DataContext).GroupsAndUsers, ((PermissionsViewModel)DataContext).AssignedGroupsAndUsers), x => x != null);
            UnassignCommand = new DelegateCommand<PermissionItemViewModel>(x => Move(x, ((PermissionsViewModel)DataContext).AssignedGroupsAndUsers, ((PermissionsViewModel)DataContext).GroupsAndUsers), x => x != null);
            DataContextChanged += async (sender, e) =>
            {
                if (e.NewValue is PermissionsViewModel viewModel)
                    await Load(viewModel);
            };
        }

        private static string CredentialKey(PermissionItemViewModel permission) => permission.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Credential")?.LinkedObjectKey;

        private static void Move(PermissionItemViewModel permission, ObservableCollection<PermissionItemViewModel> from, ObservableCollection<PermissionItemViewModel> to)
        {
            if (from.Remove(permission))
                to.Add(permission);
        }

        private async Task Load(PermissionsViewModel viewModel)
        {
            try
            {
                viewModel.RefreshAssociationsCommand = new DelegateCommand(async () => await Write(viewModel));

                List<BaseInfo> credentials = (await GlobalContext.Client.GetGroupsAsync(viewModel.Folder)).Cast<BaseInfo>().Concat(await GlobalContext.Client.GetUsersAsync(viewModel.Folder)).ToList();
                // The folder's rights on Keep objects (those of the Keep API application, as the
                // group screen's KeepObjectPermissions) whose Credential is one of its groups or
                // users, shown under the holder's name; a user's own account right, which applies
                // to its holder, is no folder right and stays out.
                foreach (OperationRightInfo right in (await GlobalContext.Client.GetOperationRightsAsync(viewModel.Folder)).Where(x => x.ObjectLinks.Any(y => y.Relation == "Application" && y.LinkedObjectKey == GlobalContext.KeepApiApp.Key)))
                {
                    BaseInfo credential = credentials.SingleOrDefault(x => right.ObjectLinks.Any(y => y.Relation == "Credential" && y.LinkedObjectKey == x.Key));
                    if (credential != null && !right.ObjectLinks.Any(y => y.Relation == "AppliesTo" && y.LinkedObjectKey == credential.Key))
                    {
                        right.CommonName = credential.CommonName;
                        var permission = new PermissionItemViewModel(right, null);
                        written[permission] = permission.Item.Actions;
                        viewModel.AssignedGroupsAndUsers.Add(permission);
                    }
                }

                // A new right of a group or user covers every type in the folder.
                viewModel.GroupsAndUsers = new ObservableCollection<PermissionItemViewModel>(credentials.Where(x => viewModel.AssignedGroupsAndUsers.All(y => CredentialKey(y) != x.Key))
                    .Select(x => new PermissionItemViewModel(new OperationRightInfo { CommonName = x.CommonName, System = "*", ObjectLinks = new[] { x.AsObjectLink("Credential") } }, GlobalContext.KeepApiApp.Key)));

                // The rows listed here are no edits, though the tracker that the dialog attaches
                // on loading counts those added after it as added.
                viewModel.ChangeTrackers.Clear();
                viewModel.RaisePropertyChanged(x => x.Caption);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(LinkAssociations), nameof(Load)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds the rights of the rows assigned since, updates those whose actions changed and
        /// deletes those un-assigned, with the calls of the group screen.
        /// </summary>
        private async Task Write(PermissionsViewModel viewModel)
        {
            try
            {
                foreach (PermissionItemViewModel permission in viewModel.AssignedGroupsAndUsers.Where(x => !written.ContainsKey(x)).ToList())
                {
                    permission.Item = await GlobalContext.Client.AddOperationRightsAsync(viewModel.Folder, "KeepApi", CredentialKey(permission), permission.Item, permission.AppliesTo);
                    written[permission] = permission.Item.Actions;
                }

                foreach (PermissionItemViewModel permission in written.Keys.ToList())
                {
                    if (!viewModel.AssignedGroupsAndUsers.Contains(permission))
                    {
                        await GlobalContext.Client.DeleteOperationRightsAsync(permission.Item);
                        written.Remove(permission);
                    }
                    else if (!permission.Item.Actions.SequenceEqual(written[permission]))
                    {
                        await GlobalContext.Client.UpdateOperationRightsAsync(permission.Item);
                        written[permission] = permission.Item.Actions;
                    }
                }

                await GlobalContext.LoadOperationRights();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(LinkAssociations), nameof(Write)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
