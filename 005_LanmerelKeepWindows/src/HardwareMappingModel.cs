/*
 * Holds the maximum reader, input and output counts for one hardware kind, with a separate mapping
 * array for each of those three kinds.
 */
namespace Lanmerel.Keep.Windows
{
    public class HardwareMappingModel
    {
        public int MaxReaders { get; set; }
        public int MaxInputs { get; set; }
        public int MaxOutputs { get; set; }
        public HardwareMappingItemModel[] ReaderMappings { get; set; }
        public HardwareMappingItemModel[] InputMappings { get; set; }
        public HardwareMappingItemModel[] OutputMappings { get; set; }
    }
}
