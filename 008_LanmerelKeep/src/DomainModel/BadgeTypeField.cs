/*
 * Base for badge layout fields, holding what every field kind shares: integer position, stacking
 * order, size, rotation, opacity, border, badge side and alignment. The barcode, ID photo, image
 * and text field classes derive from it.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel
{
    public class BadgeTypeField : KeepObject
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int ZIndex { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Opacity { get; set; }
        public double BorderThickness { get; set; }
        public string BorderBrush { get; set; }
        public int Rotation { get; set; }
        public BadgeSides BadgeSide { get; set; }
        public HorizontalAlignmentTypes HorizontalAlignment { get; set; }
        public VerticalAlignmentTypes VerticalAlignment { get; set; }
    }
}
