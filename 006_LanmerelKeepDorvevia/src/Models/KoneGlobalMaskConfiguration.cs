/*
 * Array of KoneFlags, each a bitwise combination of floor access modifiers.
 */
namespace Lanmerel.Keep.Dorvevia.Models
{
    public class KoneGlobalMaskConfiguration
    {
        public KoneFlags[] FloorsFlags { get; set; }
    }
}
