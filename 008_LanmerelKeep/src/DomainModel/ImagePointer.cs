using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// A pointer to a bounce of memory that has a known type
    /// Generally a png or jpg.
    /// </summary>
    public class ImagePointer : KeepObject
    {
        /// <summary>
        /// What the image is for ("preview" , "ID-Photo")
        /// </summary>
        public string Category { get; set; }
    }
}
