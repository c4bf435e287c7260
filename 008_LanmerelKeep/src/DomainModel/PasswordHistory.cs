/*
 * Records one earlier password hash and the time it was set.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class PasswordHistory
    {
        public string PasswordHash { get; set; }
        public DateTime SetOn { get; set; }
    }
}
