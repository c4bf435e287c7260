/*
 * A hardware status display entry made of a bitmap image plus text and type strings.
 */
namespace Lanmerel.Keep.Windows
{
    public class HardwareStatus
    {
        public System.Windows.Media.Imaging.BitmapImage Image { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
    }
}
