/*
 * Stored image record with a category string and raw image bytes.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ImageInfo : BaseInfo 
    {
        public string Category { get; set; }
        public Byte[] Image { get; set; }
    }
}
