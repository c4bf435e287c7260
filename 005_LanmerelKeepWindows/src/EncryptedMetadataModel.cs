/*
 * Holds metadata as an encrypted byte array; this class performs no encryption itself.
 */
namespace Lanmerel.Keep.Windows
{
    public class EncryptedMetadataModel
    {
        public byte[] EncryptedValues { get; set; }
    }
}
