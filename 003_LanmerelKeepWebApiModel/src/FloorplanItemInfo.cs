/*
 * Base floorplan item placed at integer X and Y coordinates with a rotation.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class FloorplanItemInfo : BaseInfo
    {
        public Int32 X { get; set; }
        public Int32 Y { get; set; }
        public int Rotation { get; set; }
    }
}
