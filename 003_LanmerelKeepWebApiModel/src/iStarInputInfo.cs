/*
 * Adds an integer index and a free-text resistor configuration string to the input model.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarInputInfo : InputInfo
    {
        public int Index { get; set; }
        public string? ResistorConfig { get; set; }
    }
}
