/*
 * A badge field that prints text, with its font family, size, style and weight, color and
 * alignment, plus flags for upper case and auto sizing.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BadgeTypeTextField : BadgeTypeField
    {
        public string Text { get; set; }
        public int FontSize { get; set; }
        public string TextAlignment { get; set; }
        public string FontFamily { get; set; }
        public string Color { get; set; }
        public bool UpperCase { get; set; }
        public bool AutoSize { get; set; }
        public string FontStyle { get; set; }
        public string FontWeight { get; set; }
    }
}
