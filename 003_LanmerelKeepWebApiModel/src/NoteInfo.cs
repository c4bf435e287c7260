using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Note with its author and creation time.
    /// </summary>
    public class NoteInfo:Item
    {
        /// <summary>
        /// The unique key of the note.
        /// </summary>
        [GeneratorIgnore]
        public String Key { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// The UserInfo for the individual by which the note was created.
        /// </summary>
        public ObjectLinkItem User { get; set; }
        public string NoteText { get; set; }
    }
}
