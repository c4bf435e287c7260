/*
 * Given and family name pair used as the name of OrigoNewUserRequest.
 */
namespace Lanmerel.Keep.Origo
{
    public class OrigoRequestName
    {
        public string familyName { get; set; }
        public string givenName { get; set; }
    }
}
