/*
 * Holds a delete flag, false by default, and a UsnChanged value for a command.
 */
namespace Lanmerel.Keep.ActiveDirectory.Commands
{
    public class LDAPCommands
    {
        public bool Delete { get; set; }

        public int UsnChanged { get; set; }

        public LDAPCommands()
        {
            this.Delete = false;
        }
    }
}
