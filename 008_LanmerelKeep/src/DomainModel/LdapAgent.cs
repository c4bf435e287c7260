/*
 * KeepObject holding one optional timestamp for the agent's latest ping.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class LdapAgent : KeepObject
    {
        public DateTime? LastPing { get; set; }
    }
}
