/*
 * Plain data holder for the fields and Base64 images from one ID scan, which Scanner serializes to
 * JSON for the success event.
 */
namespace Lanmerel.Keep.Scanner.Models
{
    public class IdModel
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string NameFirst { get; set; }
        public string NameLast { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string ImageBase64 { get; set; }
        /// <summary>
        /// FaceBase64 can be set only inside this assembly, as ScanId does.
        /// </summary>
        public string FaceBase64 { get; internal set; }
        public string Country { get; set; }
        public string CountryIso2 { get; set; }
        public string CountryIso3 { get; set; }
        public string IdNumber { get; set; }
        public string License { get; set; }
    }
}
