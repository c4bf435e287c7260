/*
 * Lists an LDAP agent row. LastPing is converted to local time and formatted in the current
 * culture, or null when the agent has never pinged. Username is set separately and is not read
 * from the item.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
  public class LdapAgentsListItemViewModel : InfoViewModel<LdapAgentInfo>
  {
    public LdapAgentsListItemViewModel(LdapAgentInfo ldapAgent) : base(ldapAgent)
    {

    }

    public string LastPing
    {
      get
      {
        return Item.LastPing?.ToLocalTime().ToString();
      }
    }


    public string Username { get; set; }
  }
}
