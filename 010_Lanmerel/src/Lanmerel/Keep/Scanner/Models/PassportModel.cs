/*
 * Plain data holder for one passport scan's fields and its Base64 page and face images, serialized
 * to JSON in Scanner's success event.
 */
namespace Lanmerel.Keep.Scanner.Models
{
    public class PassportModel
    {
        public string Country { get; set; }
        public string CountryLong { get; set; }
        /// <summary>
        /// Dates stay as the strings the library returns, with no parsing.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string ExpirationDate { get; set; }
        public string NameFirst { get; set; }
        public string NameLast { get; set; }
        public string NameMiddle { get; set; }
        public string Nationality { get; set; }
        public string NationalityLong { get; set; }
        public string PassportNumber { get; set; }
        public string PersonalNumber { get; set; }
        public string Sex { get; set; }
        public string ImageBase64 { get; set; }
        public string FaceBase64 { get; set; }
    }
}
