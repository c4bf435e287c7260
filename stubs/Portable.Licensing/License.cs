// Stands in for Portable.Licensing (not served): loads a licence's Id, Type and Expiration from its XML.
// No signing key exists here, so no signature ever verifies: every licence is refused as tampered.
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Portable.Licensing.Security.Cryptography;

namespace Portable.Licensing
{
    public enum LicenseType
    {
        Trial = 1,
        Standard = 2
    }

    public class License
    {
        readonly XElement _xml;

        License(XElement xml)
        {
            _xml = xml;
        }

        public Guid Id => Guid.TryParse(Value("Id"), out var id) ? id : Guid.Empty;

        public LicenseType Type => Enum.TryParse(Value("Type"), true, out LicenseType type) ? type : LicenseType.Trial;

        public DateTime Expiration => DateTime.TryParse(Value("Expiration"), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var expiration) ? expiration : DateTime.MaxValue;

        public static License Load(XmlReader xmlReader) => new License(XElement.Load(xmlReader, LoadOptions.None));

        public bool VerifySignature(string publicKey) => SignatureCheck.Verify(_xml, publicKey);

        string Value(string name) => _xml.Element(name)?.Value;
    }
}

namespace Portable.Licensing.Security.Cryptography
{
    internal static class SignatureCheck
    {
        // No key pair is made or held here, so nothing can be checked against the public key: refuse.
        public static bool Verify(XElement license, string publicKey) => false;
    }
}
