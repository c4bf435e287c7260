/*
 * Lists the LDAP agents of one folder, each shown with the common name of the user linked to it.
 * Create wraps a new instance through ViewModelSource and sets its caption and folder before
 * Initialize runs the first LoadData. A failure in that first load shows an error and closes the
 * panel. Later reloads come from RefreshRequired messages for this folder and the LdapAgentInfo
 * type. AddLdapAgent sends such a message after its dialog, so new agents appear through the same
 * handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class LdapAgentsListViewModel : ListViewModel<LdapAgentsListItemViewModel>
	{
		public LdapAgentsListViewModel()
		{
			// Folder is read when a message arrives, so this relies on Create having set it.
			// Matching both folder key and type ignores refreshes meant for other lists.
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(LdapAgentInfo))
				{
					await LoadData();
				}
			});
		}

		public static Task<LdapAgentsListViewModel> Create(FolderInfo folder)
		{
			return Task.FromResult(ViewModelSource.Create(() => new LdapAgentsListViewModel
			{
				Caption = Lanmerel.Keep.Windows.Properties.Resources.LDAP_Agents,
				CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Actions/OpenHyperlink_16x16.png"),
				Folder = folder
			}));
		}

		protected override async Task Initialize()
		{
			try
			{
				await LoadData();
			}
			catch (Exception e)
			{
				DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, nameof(LdapAgentsListViewModel), "Initialize"),
					Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK,
					MessageBoxImage.Error, MessageBoxResult.OK);
				Close();
			}
		}

		public async Task LoadData()
		{
			try
			{
				var ldapAgents = await GlobalContext.Client.GetLdapAgentsAsync(Folder);
				// Keeps users with exactly one LdapAgent link. A user with two such links makes
				// SingleOrDefault throw, which the catch below handles.
				var users = (await GlobalContext.Client.GetUsersAsync(Folder)).
					Where(x => x.ObjectLinks.SingleOrDefault(y => y.Relation == "LdapAgent") != null);
				ItemsCollection.Clear();
                // Username is the name of the single user whose links include this agent's key, or
                // null if none do. For example, an agent with key K and a user linked to K shows
                // that user's name.
                ItemsCollection.AddRange(ldapAgents.Select(x => new LdapAgentsListItemViewModel(x)
                {
                    Username = users.SingleOrDefault(y => y.ObjectLinks.SingleOrDefault(z => z.LinkedObjectKey == x.Key)
                        != null)?.CommonName
                }));
            }
			catch (Exception e)
			{
				// Before initialization the error goes back to Initialize, which shows it and
				// closes the panel. On a later refresh it is only passed to HandleException and
				// the panel stays open.
				if (!IsInitialized)
				{
					throw e;
				}

				GlobalContext.HandleException(e, nameof(LdapAgentsListViewModel), nameof(LoadData));
			}
		}

		public async Task AddLdapAgent()
		{
			await AddLDAPAgentViewModel.ShowDialog();
			Messenger.Default.Send(new RefreshRequired
			{
				FolderKey = Folder.Key,
				ForType = typeof(LdapAgentInfo)
			});
		}
	}
}
