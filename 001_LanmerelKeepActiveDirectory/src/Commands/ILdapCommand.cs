/*
 * Contract for command objects: PrepareCommand fills FullCommand for sending, and Action later
 * handles the success flag and returned bytes.
 */
namespace Lanmerel.Keep.ActiveDirectory.Commands
{
    public interface ILdapCommand
    {
        byte CommandNumber { get; set; }

        byte[] DataBytes { get; set; }

        int Length { get; set; }

        byte[] FullCommand { get; set; }

        void PrepareCommand();

        void Action(bool success, byte[] dataBytes, SyncRunner syncRunner);

        bool NoLog { get; set; }
    }
}
