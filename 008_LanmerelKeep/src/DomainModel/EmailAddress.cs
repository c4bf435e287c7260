using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Provides a structured format for email contact information for a person.
    /// </summary>
    public class EmailAddress : Address
    {
        /// <summary>
        /// Email address to use for a mailto: link on a HTML report.
        /// </summary>
        public string MailTo { get; set; }
    }
}
