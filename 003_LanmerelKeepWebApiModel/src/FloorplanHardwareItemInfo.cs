/*
 * Floorplan item that also records a hardware type name.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class FloorplanHardwareItemInfo : FloorplanItemInfo
    {
        public String HardwareType { get; set; }
    }
}
