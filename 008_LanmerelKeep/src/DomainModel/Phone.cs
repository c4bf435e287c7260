/*
 * An Address subtype that stores a phone number as a string.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class Phone : Address
    {
        public string Number { get; set; }
    }
}
