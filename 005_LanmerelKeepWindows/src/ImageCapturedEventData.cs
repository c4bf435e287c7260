/*
 * Carries captured image bytes together with a string that names the capturing device.
 */
namespace Lanmerel.Keep.Windows
{
    public class ImageCapturedEventData
    {
        public ImageCapturedEventData()
        {
        }
        public byte[] ImageData { get; set; }
        public string Device { get; set; }
    }


}
