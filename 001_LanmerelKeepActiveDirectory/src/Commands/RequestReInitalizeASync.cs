/*
 * A command with no bytes of its own: PrepareCommand leaves FullCommand unset, and Action only
 * logs a re-sync message for the runner's CommonName.
 */
namespace Lanmerel.Keep.ActiveDirectory.Commands
{
    using Serilog;

    public class RequestReInitalizeASync : ILdapCommand
    {
        public byte CommandNumber { get; set; }

        public byte[] DataBytes { get; set; }

        public int Length { get; set; }

        public byte[] FullCommand { get; set; }

        public bool NoLog { get; set; }

        public void PrepareCommand()
        {
        }

        public void Action(bool success, byte[] dataBytes, SyncRunner syncRunner)
        {
            // The message is logged only when success is false.
            if (!success)
            {
                Log.Information(syncRunner.SyncOption.CommonName + ": Re-Sync Complete.");
            }
        }
    }
}
