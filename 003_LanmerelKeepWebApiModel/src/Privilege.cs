using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Legacy privileges of a user or group; the values are bits, stored as numbers.
    /// </summary>
    [Flags]
    public enum Privilege
    {
        None = 0,
        Read = 4,
        Create = 8,
        Update = 16,
        Delete = 32,
        Publish = 128
    }
}
