/*
 * Builds an eight-byte request for command 0x15 that asks for a number of raw history events
 * starting at a given event number. The constructor stores the count and a byte-reversed copy of
 * the event number. PrepareCommand then packs them behind a 0x01 byte and the length byte. Action
 * does nothing with the reply.
 */
namespace Lanmerel.Keep.ActiveDirectory.Commands
{
    using System;
    using System.Threading;

    internal class RequestRawHistoryEvents0X15 : ILdapCommand
    {
        public byte CommandNumber { get; set; }

        public byte[] DataBytes { get; set; }

        public int Length { get; set; }

        public byte[] FullCommand { get; set; }

        public bool IsForEventPolling { get; set; }

        public int NumberOfEvents { get; set; }

        public byte[] StartingEventNumber { get; set; }

        public AutoResetEvent EventReceived { get; set; }

        public bool NoLog { get; set; }

        public RequestRawHistoryEvents0X15(int numberOfEvents, uint eventNumber, bool isForEventPolling = false)
        {
            this.CommandNumber = 0x15;
            this.NumberOfEvents = numberOfEvents;
            this.StartingEventNumber = BitConverter.GetBytes(eventNumber);
            // GetBytes uses host byte order, so on a little-endian host the reversal yields most
            // significant byte first; for example, 0x00000102 is stored as 00 00 01 02.
            Array.Reverse(this.StartingEventNumber);
            // Polling requests are also marked NoLog.
            this.IsForEventPolling = this.NoLog = isForEventPolling;
            // A length of 6 counts the bytes after the length byte: the command byte, the count
            // byte and the four event-number bytes.
            this.Length = 0x6;
            this.EventReceived = new AutoResetEvent(false);
        }

        public void PrepareCommand()
        {
            // The cast keeps only the low byte of NumberOfEvents; for example, 300 is sent as 44.
            this.FullCommand = new[] { (byte)0x01, (byte)this.Length, this.CommandNumber, (byte)this.NumberOfEvents, this.StartingEventNumber[0], this.StartingEventNumber[1], this.StartingEventNumber[2], this.StartingEventNumber[3] };
        }

        public void Action(bool success, byte[] dataBytes, SyncRunner syncRunner)
        {
        }
    }
}
