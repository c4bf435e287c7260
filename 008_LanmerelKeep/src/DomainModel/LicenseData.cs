using System.Xml.Serialization;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The product features of a stored licence certificate (License.Certificate, XML).
    /// </summary>
    [XmlRoot("License")]
    public class LicenseData
    {
        [XmlArray("ProductFeatures"), XmlArrayItem("Feature")]
        public LicenseFeature[] Features { get; set; } = new LicenseFeature[0];
    }

    public class LicenseFeature
    {
        [XmlAttribute("name")]
        public string Feature { get; set; }

        [XmlText]
        public long Value { get; set; }
    }
}
