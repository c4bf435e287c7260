/*
 * Wraps a NoteInfo for binding, reading and writing its creation time, text and user through the
 * item-property helpers, and keeps a separate view-level IsDirty flag that is raised whenever the
 * text is assigned.
 */
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    public class NoteViewModel : BaseViewModel<NoteInfo>
    {
        #region Properties

        public DateTime CreatedOn
        {
            // The stored value is converted on every read: a Utc or Unspecified Kind is shifted to
            // local time, while a Local value comes back unchanged.
            get => GetItemProperty(() => CreatedOn).ToLocalTime();
            set => SetItemProperty(() => CreatedOn, value);
        }

        public string NoteText
        {
            get => GetItemProperty(() => NoteText);
            set
            {
                SetItemProperty(() => NoteText, value);
                // Set after the text is stored, even when the new text equals the old one.
                IsDirty = true;
            }
        }

        public ObjectLinkItem User
        {
            get => GetItemProperty(() => User);
            set => SetItemProperty(() => User, value);
        }

        public bool IsDirty { get => GetProperty(() => IsDirty); set => SetProperty(() => IsDirty, value); }
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NoteViewModel(NoteInfo note = default) : base(note) { }

        #endregion
    }
}
