/*
 * A single email entry; OrigoNewUserRequest carries these in its emails array.
 */
namespace Lanmerel.Keep.Origo
{
    public class OrigoEmail
    {
        public string value { get; set; }
    }

}
