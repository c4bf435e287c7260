/*
 * A tree node labelled People for one folder. Its double-click handler and AddPerson each send a
 * ShowDocumentRequest through the default Messenger, carrying a key and an async factory that
 * builds the document's view model. The receiver of those messages decides whether to open a new
 * document.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class PeopleNodeViewModel : NodeViewModel
    {
        #region Public properties

        public FolderInfo Folder { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is public, yet Create is the path that yields the DevExpress-generated
        /// subclass with notifying virtual members.
        /// </summary>
        public PeopleNodeViewModel(FolderInfo folder)
        {
            CommonName = Resources.People;
            Folder = folder;
        }

        public static PeopleNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new PeopleNodeViewModel(folder));
        }

        #endregion

        #region Handlers
        public virtual void DoubleClick()
        {
            // Keyed by the folder key, so each folder maps to its own people list document key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Folder.Key,
                ViewModelFactory = async () => await PeopleListViewModel.Create(Folder)
            });
        }

        public void AddPerson()
        {
            // The key is null, unlike DoubleClick, which sends the folder key; the person view
            // model is built only when the factory is invoked.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () =>
                    await PersonViewModel.Create(Folder, null, false)
            });
        }
        #endregion

    }
}
