/*
 * Holds a certificate as a Base64 string, with its public key and password.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class Certificate
    {
        public string CertificateBase64Encoded { get; set; }
        public string PublicKey { get; set; }
        public string Password { get; set; }
    }
}
