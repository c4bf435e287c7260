/*
 * Text label on a floorplan. Font size and family are required, while color, style, weight,
 * background, wrapping, alignment, decorations, upper case, opacity and size are marked
 * GeneratorOptional, so generated code lets them be missing from the JSON.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class FloorplanLabelItemInfo : FloorplanItemInfo
    {
        public Int32 FontSize { get; set; }
        public String FontFamily { get; set; }

        [GeneratorOptional]
        public String Color { get; set; }
        [GeneratorOptional]
        public String FontStyle { get; set; }
        [GeneratorOptional]
        public String FontWeight { get; set; }
        [GeneratorOptional]
        public String BackgroundColor { get; set; }
        [GeneratorOptional]
        public String TextWrapping { get; set; }
        [GeneratorOptional]
        public String TextAlignment { get; set; }
        [GeneratorOptional]
        public String TextVerticalAlignment { get; set; }
        /// <summary>
        /// These nullable flags have three states, so null (no value given) stays distinct from an
        /// explicit false.
        /// </summary>
        [GeneratorOptional]
        public Boolean? TextStrikethrough { get; set; }
        [GeneratorOptional]
        public Boolean? TextUnderline { get; set; }
        [GeneratorOptional]
        public Boolean? TextOverline { get; set; }
        [GeneratorOptional]
        public Boolean? TextUpperCase { get; set; }
        [GeneratorOptional]
        public Double? TextOpacity { get; set; }
        [GeneratorOptional]
        public Int32? TextHeight { get; set; }
        [GeneratorOptional]
        public Int32? TextWidth { get; set; }
    }
}
