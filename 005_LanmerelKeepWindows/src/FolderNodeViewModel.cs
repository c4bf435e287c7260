/*
 * Folder and instance nodes of the navigation tree. A folder node starts with a placeholder;
 * expanding it checks the folder's license, loads the child folders (an instance node for each
 * InstanceInfo child), then adds the navigation group nodes and sorts them. Selection follows
 * FolderChanged messages, and unless AlwaysShowNavigation is set, selecting a node adds the
 * navigation groups and deselecting removes them, so only the selected folder shows them.
 * RefreshRequired messages reload the folder and its children or apply a rename. Generic item
 * nodes carry one BaseInfo together with its folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class FolderNodeViewModel : ContainerNodeViewModel
    {
        private FolderInfo ParentFolder { get; set; }

        /// <summary>
        /// The property is virtual so the POCO proxy raises change notifications and calls
        /// OnIsSelectedChanged.
        /// </summary>
        public virtual bool IsSelected { get; set; }

        /// <summary>
        /// The DevExpress POCO proxy calls this after IsSelected changes, following the
        /// On&lt;Property&gt;Changed convention; it acts only when navigation is not always shown.
        /// </summary>
        public void OnIsSelectedChanged()
        {
            if (!GlobalContext.UserSettings.AlwaysShowNavigation)
            {
                if (IsSelected)
                {
                    IsExpanded = true;
                    // A loaded node gets back the groups it lost with the selection: an expanded node
                    // does not load again, and GetFolders keeps the nodes while its folders are unchanged.
                    if (!Nodes.Any(x => x is DummyNodeViewModel || (x is ContainerNodeViewModel && !(x is FolderNodeViewModel))))
                    {
                        AddNavigationNodes();
                        SortNodes();
                    }
                }
                else
                {
                    // Deselection drops every non-folder container and people node; instance nodes
                    // stay because they derive from FolderNodeViewModel. ToList copies the matches
                    // first so the removals do not disturb the enumeration.
                    foreach (NodeViewModel viewModel in Nodes.Where(x => x is ContainerNodeViewModel || x is PeopleNodeViewModel).Where(x => !(x is FolderNodeViewModel)).ToList())
                    {
                        Nodes.Remove(viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// When EnableNavigation is set, adds the navigation groups in display order. The video
        /// group appears only if at least one video player plugin is loaded.
        /// </summary>
        private void AddNavigationNodes()
        {
            if (GlobalContext.UserSettings.EnableNavigation)
            {
                Nodes.Add(AccessControlContainerNodeViewModel.Create(Folder));
                Nodes.Add(AccessConfigurationContainerNodeViewModel.Create(Folder));
                Nodes.Add(GeneralConfigurationContainerNodeViewModel.Create(Folder));
                Nodes.Add(HardwareProvisioningContainerNodeViewModel.Create(Folder));
                if(GlobalContext.VideoPlayerPlugins.Any())
                    Nodes.Add(VideoManagementContainerNodeViewModel.Create(Folder));
                Nodes.Add(VisitorManagementContainerNodeViewModel.Create(Folder));
            }
        }

        /// <summary>
        /// The order is: the six navigation groups in fixed sequence, then the other non-instance
        /// nodes (plain folders), then shared instances, then the remaining instances, each run
        /// sorted by name. Example: folder "Z", shared instance "B" and instance "A" sort as Z, B,
        /// A after the groups. Assigning a new collection replaces Nodes instead of moving its
        /// items.
        /// </summary>
        private void SortNodes()
        {
            Nodes = new ObservableCollection<NodeViewModel>(Nodes.OrderByDescending(x => x is AccessControlContainerNodeViewModel)
                                                                 .ThenByDescending(x => x is AccessConfigurationContainerNodeViewModel)
                                                                 .ThenByDescending(x => x is GeneralConfigurationContainerNodeViewModel)
                                                                 .ThenByDescending(x => x is HardwareProvisioningContainerNodeViewModel)
                                                                 .ThenByDescending(x => x is VideoManagementContainerNodeViewModel)
                                                                 .ThenByDescending(x => x is VisitorManagementContainerNodeViewModel)
                                                                 .ThenByDescending(x => !(x is InstanceNodeViewModel))
                                                                 .ThenByDescending(x => x is InstanceNodeViewModel && (((InstanceNodeViewModel)x).Folder as InstanceInfo)?.IsSharedInstance() == true)
                                                                 .ThenBy(x => x.CommonName));
        }

        protected FolderNodeViewModel(FolderInfo folder) : base(folder)
        {
            // The placeholder makes the tree show an expander before the children load;
            // ExpandingAsync clears it.
            Nodes.Add(new DummyNodeViewModel());
            CommonName = folder.CommonName;

            // On a refresh for this folder's instances or folders, the folder itself is fetched
            // again by its Href and then its children are reloaded; errors go to HandleException
            // without a message box.
            this.Register<RefreshRequired>(async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(InstanceInfo) || x.ForType == typeof(FolderInfo))
                    {
                        IsExpanded = true;
                        try
                        {
                            Folder = await GlobalContext.Client.GetFolderAsync(Folder.Href);
                            await ExpandingAsync();
                        }
                        catch (Exception ex)
                        {
                            GlobalContext.HandleException(ex, nameof(FolderNodeViewModel), nameof(RefreshRequired));
                        }
                    }
                }

                // A message that carries an item key and a name renames this node when the key is
                // its folder's, whatever the message's folder key or type.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    if (Folder.Key == x.ItemKey)
                    {
                        Folder.CommonName = x.CommonName;
                        CommonName = x.CommonName;
                    }
                }
            });

            // When navigation is always shown, only the root instance starts expanded.
            if (GlobalContext.UserSettings.AlwaysShowNavigation)
                IsExpanded = Folder.Key == GlobalContext.RootInstance.Key;

            IsSelected = Folder.Key == GlobalContext.CurrentFolder.Key;
            // Every folder node listens; a FolderChanged message selects the node with the
            // matching key and deselects all the others.
            Messenger.Default.Register<FolderInfo>(this, Tokens.FolderChanged, false, x =>
            {
                IsSelected = Folder.Key == x.Key;
            });
        }

        public static FolderNodeViewModel Create(FolderInfo folder, bool folderOnly = false)
        {
            // Creating the node through ViewModelSource gives a proxy whose virtual properties
            // notify bindings.
            return ViewModelSource.Create(() => new FolderNodeViewModel(folder));
        }

        private async Task GetFolders()
        {
            try
            {
                FolderInfo[] folders = await GlobalContext.Client.GetChildFoldersAsync(Folder);

                // Rebuilding is skipped when the node count equals the folder count and each
                // node's name matches some folder. Example: nodes A, B with folders A, B return
                // early. When navigation groups are present the counts differ (2 folders against 7
                // or 8 nodes), so the list is rebuilt.
                if (Nodes.Count > 0 && Nodes.All(x => folders.Any(y => y.CommonName == x.CommonName)) && Nodes.Count == folders.Length)
                    return;

                Nodes.Clear();

                // Licenses are keyed by folder Key; an instance with no entry gets a null license,
                // so its image can only be the disabled, shared or generic one.
                Dictionary<string, LicenseRequestModel> licenses = GlobalContext.GetLicenses(folders);

                foreach (FolderNodeViewModel nodeViewModel in Nodes.OfType<FolderNodeViewModel>().Where(x => !folders.Any(y => y.Key == x.Folder.Key)).ToList())
                {
                    Messenger.Default.Unregister<RefreshRequired>(nodeViewModel);
                    FolderExplorerViewModel.UnregisterNodes(nodeViewModel.Nodes);
                    Nodes.Remove(nodeViewModel);
                }

                foreach (FolderInfo fInfo in folders)
                {
                    // Children that are InstanceInfo become instance nodes with their license; all
                    // others become plain folder nodes.
                    FolderNodeViewModel temp = fInfo is InstanceInfo ? InstanceNodeViewModel.Create((InstanceInfo)fInfo, licenses.ContainsKey(fInfo.Key) ? licenses[fInfo.Key] : null) : FolderNodeViewModel.Create(fInfo);

                    Nodes.Add(temp);
                    RaisePropertyChanged(() => temp);
                }

                // The groups are added after the children and collapsed along with them; SortNodes
                // then moves them to the front.
                AddNavigationNodes();

                // Every child is collapsed, the folder nodes as well.
                foreach (NodeViewModel node in Nodes)
                    node.IsExpanded = false;

                SortNodes();
            }
            catch (Exception e)
            {
                // A failure is reported in a message box and not rethrown, so callers such as
                // ExpandingAsync and AddFolder carry on.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(FolderExplorerViewModel), "GetFolders"), Resources.Error, System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        public void Rename()
        {
            InputDialogViewModel<RenameModel> model = InputDialogViewModel<RenameModel>.ShowDialog("Rename", new RenameModel { DisplayName = Folder.CommonName }, false);
            model.CallBack = async x =>
            {
                if (x == PromptButtons.Ok)
                {
                    // The server is updated first; the local names change only after SetCommonName
                    // returns, and the FolderChanged message then selects this folder in every
                    // folder node.
                    await GlobalContext.Client.SetCommonName(Folder, model.Model.DisplayName);
                    CommonName = model.Model.DisplayName;
                    Folder.CommonName = model.Model.DisplayName;
                    Messenger.Default.Send(Folder, Tokens.FolderChanged);
                }
            };
        }

        public async Task Permissions()
        {
            await PermissionsViewModel.ShowDialog(Folder, Folder);
        }

        public async Task AddFolder()
        {
            // The children are loaded first so the suggested name is built against the current
            // child folder names.
            await GetFolders();

            string name = GlobalContext.GetNameWithNumber(Resources.New_Folder, Nodes.OfType<FolderNodeViewModel>().Select(x => x.CommonName));
            InputDialogViewModel<RenameModel> model = InputDialogViewModel<RenameModel>.ShowDialog(Resources.Add_Folder, new RenameModel { DisplayName = name }, false);

            model.CallBack = async promptButton =>
            {
                if (promptButton == PromptButtons.Ok)
                {
                    await GlobalContext.Client.AddChildFolderAsync(Folder, model.Model.DisplayName);

                    // A node that is already open reloads its children right here so the new
                    // folder appears; a collapsed node is only opened.
                    if (!IsExpanded)
                        IsExpanded = true;
                    else
                        await GetFolders();
                }
            };
        }

        public override async Task ExpandingAsync()
        {
            // The dummy node is removed first, and the license check for this folder is awaited
            // before the child folders are fetched.
            ClearDummyNode();
            await GlobalContext.CheckForLicense(Folder);
            await GetFolders();
        }

        public void AddInstance()
        {
            InstanceViewModel.ShowDialog(Folder, null);
        }
    }

    public class InstanceNodeViewModel : FolderNodeViewModel
    {
        public System.Windows.Media.ImageSource Image { get; set; }
        /// <summary>
        /// The property is virtual so the proxy notifies bindings; Create sets it once.
        /// </summary>
        public virtual bool IsSharedInstance { get; set; }

        public InstanceNodeViewModel(FolderInfo folder) : base(folder) { }

        public static InstanceNodeViewModel Create(InstanceInfo childFolder, LicenseRequestModel license)
        {
            // The name, image and shared flag are set after the proxy is created, because Create
            // has the license and the constructor does not.
            InstanceNodeViewModel temp = ViewModelSource.Create(() => new InstanceNodeViewModel(childFolder));
            temp.CommonName = childFolder.CommonName;
            temp.Image = temp.GetImage(license);
            temp.IsSharedInstance = childFolder?.IsSharedInstance() ?? false;
            return temp;
        }

        /// <summary>
        /// Returns the first matching icon in this precedence: disabled, then shared, then by the
        /// license's requesting components from the enterprise codes down to demo, and otherwise
        /// the generic icon. With a null license only the first two checks and the fallback apply.
        /// </summary>
        public System.Windows.Media.ImageSource GetImage(LicenseRequestModel license)
        {
            if(((InstanceInfo)Folder).IsDisabled)
            {
                return GlobalContext.DISABLED_INSTANCE;
            }

            if (((InstanceInfo)Folder).IsSharedInstance())
            {
                return GlobalContext.SHARED_INSTANCE;
            }

            if (license != null)
            {
                if (license.RequestingComponents.Any(x => x.PrivateProductCode == "ENTERPRISEInstance" || x.PrivateProductCode == "DEMOtoENTERPRISEInstance" || x.PrivateProductCode == "STANDARDtoENTERPRISEInstance"))
                    return GlobalContext.ENTERPRISE_INSTANCE;
                if (license.RequestingComponents.Any(x => x.PrivateProductCode == "STANDARDInstance" || x.PrivateProductCode == "DEMOtoSTANDARDInstance"))
                    return GlobalContext.STANDARD_INSTANCE;
                if (license.RequestingComponents.Any(x => x.PrivateProductCode == "VARInstance"))
                    return GlobalContext.VAR_INSTANCE;
                if (license.RequestingComponents.Any(x => x.PrivateProductCode == "VARInstance" || x.PrivateProductCode == "DEMOInstance"))
                    return GlobalContext.DEMO_INSTANCE;
            }

            return GlobalContext.OTHER_INSTANCE;
        }
    }

    public class ItemNodeViewModel<T> : NodeViewModel where T : BaseInfo
    {
        /// <summary>
        /// The item must not be null, since its Key and CommonName are read at once. Id takes the
        /// item's Key, which the item nodes use as their document key.
        /// </summary>
        public ItemNodeViewModel(FolderInfo folder, T item)
        {
            Item = item;
            Id = Item.Key;
            CommonName = Item.CommonName;
            Folder = folder;
        }

        public T Item { get; set; }

        public FolderInfo Folder { get; set; }
    }
}
