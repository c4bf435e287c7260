/*
 * Panel peripheral adding no members beyond the inherited link ids and Index.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschSked : BoschPanelPeripheral
    {
    }
}
