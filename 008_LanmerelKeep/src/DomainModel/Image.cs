using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// This class is used primarily to serialize the binary content of an image
    /// It is loaded seperately.
    /// </summary>
    public class Image
    {
        /// <summary>
        /// Same as in the Imagepointer (used as the FileId for the GridFS)
        /// </summary>
        public ObjectId Id { get; set; }
        /// <summary>
        /// Quick revision of the underlying object type.
        /// Used to allow for PUTs of a new file onto an existing one, to check for integrity.
        /// </summary>
        public int _r { get; set; }
        /// <summary>
        /// Binary bytes of the actual image.  In most cases, not used here and it's saved/loaded to/from the GridFS 
        /// </summary>
        public byte[] ImageBytes { get; set; }
    }
}
