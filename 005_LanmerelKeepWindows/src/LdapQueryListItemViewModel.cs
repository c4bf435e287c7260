/*
 * Wraps an LDAP query for list display, adding the common name of the folder its InInstance link
 * points to and a Yes/No text for its Disabled flag.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class LdapQueryListItemViewModel : InfoViewModel<LdapQueryInfo>
    {
        public string Instance { get; set; }

        public LdapQueryListItemViewModel(LdapQueryInfo ldapQuery) : base(ldapQuery)
        {
            // Empty string when the query has no InInstance link or no loaded folder has that key.
            Instance = GlobalContext.Folders.SingleOrDefault(x => x.Key == ldapQuery.ObjectLinks.SingleOrDefault(y => y.Relation == "InInstance")?.LinkedObjectKey)?.CommonName ?? "";
        }

        public virtual string IsDisabled
        {
            get
            {
                // A null Disabled counts as not disabled, so only true gives "Yes".
                if (Item.Disabled == null || Item.Disabled == false)
                {
                    return "No";
                }
                else
                    return "Yes";
            }
        }
    }
}
