/*
 * Command 0x01 builds a three-byte request of 0x01, a length of one and the command number, and
 * Action ignores the reply.
 */
namespace Lanmerel.Keep.ActiveDirectory.Commands
{
    using System;

    internal class WhatAreYou0X01 : ILdapCommand
    {
        public byte CommandNumber { get; set; }

        public byte[] DataBytes { get; set; }

        public int Length { get; set; }

        public byte[] FullCommand { get; set; }

        public bool NoLog { get; set; }

        public WhatAreYou0X01()
        {
            this.CommandNumber = 0x01;
        }

        public void PrepareCommand()
        {
            // The length byte 0x01 counts only the command byte, so no data follows it.
            this.FullCommand = new[] { (byte)0x01, (byte)0x01, this.CommandNumber };
        }

        public void Action(bool success, byte[] dataBytes, SyncRunner syncRunner)
        {
        }
    }
}
