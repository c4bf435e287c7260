/*
 * Leaf node for one LdapAgentInfo of a folder, created by the LDAP agents container.
 * Double-clicking sends a ShowDocumentRequest keyed by this node's Id, whose factory builds the
 * agent editor for this folder and agent.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// LdapAgentsItemNodeViewModel
    /// </summary>
    public class LdapAgentsItemNodeViewModel : ItemNodeViewModel<LdapAgentInfo>
    {
        /// <summary>
        /// Re-evaluated from GlobalContext.HasLdap for this folder each time it is read.
        /// </summary>
        public bool IsEnabled => GlobalContext.HasLdap(Folder);

        public LdapAgentsItemNodeViewModel(FolderInfo folder, LdapAgentInfo item)
            : base(folder, item)
        {
        }

        public static LdapAgentsItemNodeViewModel Create(FolderInfo folder, LdapAgentInfo item)
        {
            return ViewModelSource.Create(() => new LdapAgentsItemNodeViewModel(folder, item));
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The editor view model is built only when the receiver invokes ViewModelFactory.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await LdapAgentViewModel.Create(Folder, Item);
                }
            });
        }
        #endregion
    }
}
