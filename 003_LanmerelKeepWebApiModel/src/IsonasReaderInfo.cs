/*
 * Adds a ushort reader number, 0 through 65535, to the reader model.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasReaderInfo : ReaderInfo
    {
        public ushort ReaderNumber { get; set; }
    }
}
