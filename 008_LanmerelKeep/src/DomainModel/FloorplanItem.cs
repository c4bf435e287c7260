namespace Lanmerel.Keep.DomainModel {    
    /// <summary>
    /// Base for anything placed on a floorplan; position is a percentage of the plan, so it does
    /// not depend on image size.
    /// </summary>
    public class FloorplanItem : KeepObject {

        /// <summary>X axis position as a percentage, representing the center point of the item.</summary>
        public int X { get; set; }

        /// <summary>Y axis position as a percentage, representing the center point of the item.</summary>
        public int Y { get; set; }

        /// <summary>Angle the item should be rotated to</summary>
        public int Rotation { get; set; }       

    }

    /// <summary>
    /// Marks a placed piece of hardware; HardwareType is a free string and is not checked here.
    /// </summary>
    public class FloorplanHardwareItem : FloorplanItem {

        /// <summary>Defines what the hardware is.  Reader, Input, or TI</summary>
        public string HardwareType { get; set; }
    }   

    /// <summary>
    /// Text label drawn on a floorplan with its own font settings.
    /// </summary>
    public class FloorplanLabelItem : FloorplanItem {

        /// <summary>Size of font</summary>
        public int FontSize { get; set; }

        /// <summary>Local fonts installed on server</summary>
        public string FontFamily { get; set; }

        /// <summary>Color can be a hexcode or full css color writtent </summary>
        public string Color { get; set; }

        public string FontStyle { get; set; }

        public string FontWeight { get; set; }


    }
}
