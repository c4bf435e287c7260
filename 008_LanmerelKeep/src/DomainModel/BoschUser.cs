/*
 * Panel peripheral storing a user's name, pass code and window group number.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschUser : BoschPanelPeripheral
    {
        public string UserName { get; set; }

        public string PassCode { get; set; }

        public int UserWindowGroup { get; set; }
    }
}
