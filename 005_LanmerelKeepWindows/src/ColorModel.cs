namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Named colour. The format of Value is set by whoever uses it.
    /// </summary>
    public class ColorModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
