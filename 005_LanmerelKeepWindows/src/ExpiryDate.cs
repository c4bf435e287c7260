/*
 * Holds one settable date and time at which something expires.
 */
using System;

public class ExpiryDate
{
    public DateTime ExpiresOn { get; set; }
}
