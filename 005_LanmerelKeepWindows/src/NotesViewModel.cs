/*
 * Runs a modal notes dialog for one keep object. ShowDialog creates the view model, watches its
 * draft Note for edits and blocks until the window closes. Initialize loads the item and wraps its
 * notes in the Notes collection. Saving then sends the draft to the server, removes deleted notes
 * and appends the draft locally. It also writes the resulting list back onto KeepObject and
 * broadcasts a refresh message.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core.ServerMode;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking.VisualElements;
using DevExpress.Xpf.Docking;

namespace Lanmerel.Keep.Windows
{
    public class NotesViewModel : DocumentViewModel<BaseInfo>
    {
        NotesView NotesView { get; set; }
        public BaseInfo KeepObject { get; set; }
        public virtual ObservableCollection<NoteViewModel> Notes { get; set; }
        public override string Caption => Properties.Resources.Notes_for + " " + Item.CommonName;
        public PromptButtons ButtonResult { get; set; }
        public virtual NoteViewModel Note { get; set; } = new NoteViewModel();
        public NotesViewModel(BaseInfo keepObject) : base(keepObject) { }

        public static NotesViewModel ShowDialog(BaseInfo keepObject)
        {
            // ViewModelSource.Create builds a DevExpress POCO proxy, so assigning the virtual
            // Notes and Note properties raises change notifications for the view.
            var model = ViewModelSource.Create(() => new NotesViewModel(keepObject));
            model.KeepObject = keepObject;

            // Event Handlers
            model.Note.PropertyChanged += new PropertyChangedEventHandler(model.NotePropertyChanged);

            // Show Modal Dialog
            model.NotesView = new NotesView() { Owner = GlobalContext.MainView };
            model.NotesView.DataContext = model;
            // This call returns only after the window closes, so the returned model's KeepObject
            // already holds any notes saved while it was open.
            model.NotesView.ShowDialog();
            return model;
        }

        private void NotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Edits that arrive before initialization has finished are not counted as unsaved
            // changes.
            if (IsInitialized)
            {
                IsDirty = true;
            }
        }
        
        protected override async Task Initialize()
        {
            // The item must be loaded before its Notes are read; a null Notes array yields an
            // empty collection.
            await LoadItem();

            // Initializing Note Collection
            Notes = Item.Notes != null ? new ObservableCollection<NoteViewModel>(Item.Notes.Select(x => new NoteViewModel(x))) : new ObservableCollection<NoteViewModel>();
            this.AddCollectionChangedEventHandler(Notes);
        }

        public void DeleteNote(NoteViewModel note)
        {
            Notes.Remove(note);
        }

        public override async Task Saving()
        {
            try
            {
                if (Key != null)
                {
                    // Add the Note on the server
                    if (IsDirty)
                    {
                        var noteInfo = Note.Item;
                        var noteKeepObject = await GlobalContext.Client.AddNoteAsync<BaseInfo>(Item, Note.Item);

                        // Since we are adding one at a time, the newest one will be the last
                        noteInfo.Key = noteKeepObject.Notes.Last().Key;
                    }

                    // Remove any Deleted Notes
                    foreach (var changeTracker in ChangeTrackers.ToList())
                    {
                        // Only trackers for NoteViewModel entries marked Delete lead to a server
                        // call, but every tracker is removed afterwards; iterating a snapshot lets
                        // entries leave ChangeTrackers inside the loop.
                        if (changeTracker.KeepObject is NoteViewModel note &&
                            changeTracker.ChangeType == ChangeType.Delete)
                        {
                            await GlobalContext.Client.RemoveNoteAsync(Item, note.Item);
                        }

                        ChangeTrackers.Remove(changeTracker);
                    }
                }

                // Add the new note
                if (IsDirty)
                {
                    // The time and the user's name are stamped when the draft joins the local
                    // list.
                    Note.Item.CreatedOn = DateTime.Now;
                    Note.Item.User = new ObjectLinkItem() { CommonName = GlobalContext.CurrentUser.CommonName };
                    Notes.Add(Note);
                }

                // Reset note
                Note = new NoteViewModel();
                // The replacement draft needs its own subscription, or typing into it would never
                // set IsDirty.
                Note.PropertyChanged += new PropertyChangedEventHandler(NotePropertyChanged);

                // Reset our changes
                ChangeTrackers.Clear();
                IsDirty = false;

                // Update the object to return to the caller (we'll update the view too in case they keep the window open)
                KeepObject.Notes = Notes.Select(x => x.Item).ToArray();

                Messenger.Default.Send(new RefreshRequired()
                {
                    ForType = typeof(NoteInfo),
                    ItemKey = Key,
                    Object = KeepObject.Notes
                });
            }
            catch (Exception ex)
            {
                // The error is reported and not rethrown, so a failed save still returns normally
                // to SaveClose.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "NotesViewModel", "Saving"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override async void SaveClose()
        {
            // Saving catches its own errors, so the window closes even when the save fails.
            await Saving();
            NotesView.Close();
        }

        public void Cancel()
        {
            // Closes without saving, so any text typed into the draft note is discarded.
            NotesView.Close();
        }
    }
}
