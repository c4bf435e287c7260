/*
 * Holds an array of KoneFlags values named FloorsFlags, which is null until assigned.
 */
using Lanmerel.Keep.Dorvevia.Models;

namespace Lanmerel.Keep.Windows
{
    public class KoneGlobalMaskConfiguration
    {
        public KoneFlags[] FloorsFlags { get; set; }
    }
}
