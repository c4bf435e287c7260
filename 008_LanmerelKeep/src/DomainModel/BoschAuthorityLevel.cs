/*
 * Panel peripheral holding an Authorities string array marked with the AllowUpdate attribute.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschAuthorityLevel : BoschPanelPeripheral
    {
        [AllowUpdate]
        public string[] Authorities { get; set; }
    }
}
