/*
 * Pairs a floor number with a status string that generated C# code leaves out.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class FloorStatus
    {
        public Int32 Floor { get; set; }
        [GeneratorIgnore]
        public String Status { get; set; }
    }
}
