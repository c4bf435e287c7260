/*
 * Obsolete event payload carrying raw image bytes and a device name, so the compiler warns
 * wherever it is used.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    [Obsolete("Origianlly surfaced by the Keep Signature Pad for iOS, which is not in service")]
    public class ImageCapturedEventData
    {
        public Byte[] ImageData { get; set; }
        public String Device { get; set; }
    }
}
