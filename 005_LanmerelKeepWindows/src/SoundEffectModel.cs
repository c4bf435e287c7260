/*
 * Identifies a sound effect by its common name alone, nothing else.
 */
namespace Lanmerel.Keep.Windows {
    public class SoundEffectModel {

        // Properties
        public string CommonName { get; set; }
    }
}
