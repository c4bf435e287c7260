/*
 * A badge field that carries a barcode symbology name and the value to encode.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BadgeTypeBarcodeField : BadgeTypeField
    {
        public string BarcodeSymbology { get; set; }

        public string Value { get; set; }
    }
}
