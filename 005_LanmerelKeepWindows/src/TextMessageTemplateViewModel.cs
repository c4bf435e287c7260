/*
 * Edits one plain-text message template in a modal window and stores it through the shared web API
 * client. ShowDialog wraps a template and its folder in a POCO view model, attaches a new owned
 * window to it and blocks until that window closes. Saving asks the user for a display name, then
 * adds or updates the template depending on whether it already has an Href. It then broadcasts a
 * RefreshRequired message so folder lists reload, and closes the window. Delete hands the same
 * delete, refresh and close sequence to the base class as an action, and LoadTextMessageTemplates
 * separately fills a name-sorted list of the folder's non-HTML templates.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class TextMessageTemplateViewModel : DocumentViewModel<MessageTemplateInfo>
    {
        /// <summary>
        /// Set during creation in ShowDialog and closed by Cancel, so Saving and Delete both depend
        /// on it being present.
        /// </summary>
        public TextMessageTemplateView TextMessageTemplateView { get; set; }

        /// <summary>
        /// Virtual so the DevExpress POCO proxy raises a change notification when
        /// LoadTextMessageTemplates replaces the whole collection.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> TextMessageTemplates { get; set; }

        /// <summary>
        /// Has no backing field; reads and writes go through the base item-property helpers, so the
        /// value lives on the wrapped MessageTemplateInfo.
        /// </summary>
        public string Template { get => GetItemProperty(() => Template); set => SetItemProperty(() => Template, value); }
        protected TextMessageTemplateViewModel(MessageTemplateInfo item) : base(item)
        {
        }

        public static TextMessageTemplateViewModel ShowDialog(FolderInfo folder, MessageTemplateInfo messageTemplate)
        {
            // The object initializer runs inside the factory lambda, so Folder and the window are
            // set on the generated proxy before anything else touches it.
            var viewModel = ViewModelSource.Create<TextMessageTemplateViewModel>(() => new TextMessageTemplateViewModel(messageTemplate)
            {
                Folder = folder,
                TextMessageTemplateView = new TextMessageTemplateView()
                {
                    Owner = GlobalContext.MainView
                }
            });
            // A template with no name yet gets the localized "new template" caption instead.
            viewModel.TextMessageTemplateView.Title = (viewModel.CommonName) ?? Properties.Resources.New_Text_Message_Template;
            viewModel.TextMessageTemplateView.Icon = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/text_message.png"));
            viewModel.TextMessageTemplateView.DataContext = viewModel;
            // Blocks until the window closes; the caller then reads the final state from the
            // returned instance.
            viewModel.TextMessageTemplateView.ShowDialog();

            return viewModel;
        }

        protected override async Task Initialize()
        {
            await LoadItem();
        }
        public async Task LoadTextMessageTemplates()
        {
            try
            {
                //Only text email templates
                var result = (await GlobalContext.Client.GetMessageTemplatesAsync(Folder)).Where(x => !x.IsHtml).OrderBy(x => x.CommonName);
                // Each template gets its own lightweight wrapper, and the order set by OrderBy is
                // kept in the collection.
                TextMessageTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(result.Select(x => new BaseViewModel<MessageTemplateInfo>(x)));
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, "TextMessageTemplateViewModel", "LoadTextMessageTemplates");
            }
        }
        public async override Task Saving()
        {
            try
            {
                // Asks for the name first; if the prompt is dismissed, nothing is sent and the
                // editor stays open.
                var displayTextViewModel = DisplayTextViewModel.ShowDialog(Properties.Resources.Text_Message_Template, CommonName);
                if (displayTextViewModel.ButtonResult == PromptButtons.Ok)
                {
                    CommonName = displayTextViewModel.DisplayName;

                    // An empty Href marks a template the server has never stored. The add call
                    // returns the stored copy, which replaces Item so that a later save takes the
                    // update path.
                    if (string.IsNullOrEmpty(Href))
                    {
                        Item = await GlobalContext.Client.AddMessageTemplateAsync(Folder, Item);
                    }
                    else
                    {
                        await GlobalContext.Client.UpdateMessageTemplateAsync(Item);
                    }

                    // Reached only after the server call succeeds; a thrown exception skips this,
                    // the refresh and the close, and goes straight to the error box.
                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(MessageTemplateInfo)
                    });
                    // Closing only on success keeps unsaved edits visible when the save fails.
                    Cancel();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "TextMessageTemplateViewModel", "Saving"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        public override void Delete(Action action)
        {
            // The passed-in action is replaced, so base.Delete receives this sequence. Because the
            // async lambda runs as a plain Action, its exceptions cannot reach a caller, so it
            // catches and shows them itself.
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteMessageTemplateAsync(Item);
                    // Unlike the save refresh, this message carries ItemKey so receivers can
                    // identify the removed template.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(MessageTemplateInfo),
                        ItemKey = Item.Key
                    });
                    Cancel();
                }
                catch(Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, "EmailTemplateViewModel", "Delete"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            });
            base.Delete(action);
        }
        public void Cancel()
        {
            TextMessageTemplateView.Close();
        }
    }
}
