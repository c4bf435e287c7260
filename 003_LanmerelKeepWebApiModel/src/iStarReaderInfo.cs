/*
 * Adds an index and reader type and mode enums to the reader model.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarReaderInfo : ReaderInfo
    {
        public int Index { get; set; }

        public iStarReaderTypes ReaderType { get; set; }
        public iStarReaderModes ReaderMode { get; set; }
    }
}
