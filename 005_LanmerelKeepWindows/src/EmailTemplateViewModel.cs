/*
 * Edits an HTML email template through a rich-text (RTF) editor and saves it to the Keep Web API.
 * A `RichEditDocumentServer` converts between formats: the stored body is read as HTML, turned
 * into RTF for the editor, and every RTF change is turned back into HTML in `ConvertedHtml`.
 * `Initialize` loads the body before the user edits it. `Saving` writes the template record first,
 * then writes the HTML body as an image in the "Email Template" category attached to that record.
 * The `Image` property decides whether that body is added or updated.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Net;
using Lanmerel.Keep.Windows.Properties;
using System.Text;
using DevExpress.XtraRichEdit;
using System;
using DevExpress.XtraRichEdit.Import.OpenXml;
using DevExpress.XtraRichEdit.Import.Rtf;
using DevExpress.Office.Utils;

namespace Lanmerel.Keep.Windows
{
    public class EmailTemplateViewModel : DocumentViewModel<MessageTemplateInfo>
    {
        #region Fields

        /// <summary>
        /// Converter shared by `LoadTemplate` and the `RtfText` setter; each of them overwrites its
        /// content before reading it back.
        /// </summary>
        private RichEditDocumentServer RichEditDocumentServer { get; set; } = new RichEditDocumentServer();

        private string rtfText = string.Empty;
        public string RtfText
        {
            get => rtfText;
            set
            {
                if (value != rtfText)
                {
                    // The old text being empty marks the first load. For example, `LoadTemplate`
                    // moving the text from "" to loaded RTF gives false, so loading does not mark
                    // the document dirty.
                    var isInit = rtfText != ""; // IsDirty should only be set on public calls.
                    rtfText = value;

                    // Each change rebuilds the HTML from the new RTF, so `ConvertedHtml` always
                    // matches the editor content that `Saving` uploads.
                    RichEditDocumentServer.RtfText = rtfText;
                    RichEditDocumentServer.Options.Import.Html.AsyncImageLoading = false;
                    var customUriProvider = new CustomUriProvider();
                    convertedHtml = RichEditDocumentServer.Document.GetHtmlText(RichEditDocumentServer.Document.Range, customUriProvider);
                    RaisePropertyChanged(() => RtfText);
                    RaisePropertyChanged(() => ConvertedHtml);

                    // Before initialization the dirty flag is left alone; `Initialize` clears it
                    // after loading.
                    if (IsInitialized) IsDirty = isInit;
                }
            }
        }

        private string convertedHtml = string.Empty;

        /// <summary>
        /// Read-only HTML form of `RtfText`; it is updated only by that setter.
        /// </summary>
        public string ConvertedHtml => convertedHtml;
        #endregion

        #region Properties

        /// <summary>
        /// Stored body record for this template. It stays null until `LoadTemplate` finds one or
        /// `Saving` adds one, and `Saving` adds a new body when it is null or updates this one when
        /// it is not.
        /// </summary>
        private ImageInfo Image { get; set; }

        /// <summary>
        /// List of all email templates
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> EmailTemplates { get; set; }

        /// <summary>
        /// Credential expression item template (i.e. {%card.data.BadgeId%}).
        /// </summary>
        public virtual ObservableCollection<PropertyViewModel> ExpressionTemplate { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Protected because instances are built through `ViewModelSource` in `Create`, which
        /// generates the proxy that raises change notifications for the virtual properties.
        /// </summary>
        protected EmailTemplateViewModel(MessageTemplateInfo item) :
            base(item)
        {
            RichEditDocumentServer.Options.Import.Html.AsyncImageLoading = false;
        }

        /// <summary>
        /// Returns an already completed task; the remote loading happens later in `Initialize`. The
        /// template is forced to HTML so that the body saved from `ConvertedHtml` matches the flag.
        /// </summary>
        public static Task<EmailTemplateViewModel> Create(FolderInfo folder, MessageTemplateInfo emailTemplate = null, ObservableCollection<PropertyViewModel> expressionTemplate = null)
        {
            var viewModel = ViewModelSource.Create(() => new EmailTemplateViewModel(emailTemplate));
            viewModel.Folder = folder;
            // A template without a name is captioned with the new-template text.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Email_Template;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Mail/Mail_16x16.png");
            viewModel.ExpressionTemplate = expressionTemplate;
            viewModel.Item.IsHtml = true;

            return Task.FromResult(viewModel);
        }

        protected async override Task Initialize()
        {
            try
            {
                // Errors raised here, including those that `LoadTemplate` rethrows before
                // initialization, show a message box and close the document.
                await LoadTemplate();

                // Cleared after loading so that filling the editor does not count as a user edit.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EmailTemplateViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        private async Task LoadTemplate()
        {
            try
            {
                // Only templates that already have a key and a user allowed to read images get a
                // body; new templates start empty.
                if (Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    Image = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Email Template");
                    if(Image?.Image != null)
                    {
                        // The stored bytes are UTF-8 HTML. They are loaded as HTML and read back
                        // as RTF; assigning `RtfText` then regenerates `ConvertedHtml` from that
                        // RTF.
                        var rtfString = Encoding.UTF8.GetString(Image.Image);
                        RichEditDocumentServer.HtmlText = rtfString;
                        RtfText = RichEditDocumentServer.Document.GetRtfText(RichEditDocumentServer.Document.Range);
                    }
                        
                }

            }
            catch (Exception x)
            {
                // A template with no stored body comes back as 404 and simply keeps the empty
                // editor.
                if (x is FailedOutcomeException && ((FailedOutcomeException)x).HttpStatus == HttpStatusCode.NotFound)
                {
                    //if we are searching for an image that cannot be found. do not worry about it. Simply dont change the image.
                    return;
                }

                // Before initialization the error goes up to `Initialize`, which closes the
                // document; afterwards it is only handled and logged.
                if (!IsInitialized)
                {
                    throw x;
                }

                GlobalContext.HandleException(x, nameof(EmailTemplateViewModel), nameof(LoadEmailTemplates));
            }
        }


        #endregion

        #region Methods

        private async Task LoadEmailTemplates()
        {
            try
            {
                // Keeps only the folder's HTML templates, sorted by name, each wrapped in a plain
                // `BaseViewModel`.
                var emailTemplates = (await GlobalContext.Client.GetMessageTemplatesAsync(Folder)).Where(x => x.IsHtml).OrderBy(x => x.CommonName);
                EmailTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(emailTemplates.Select(x => new BaseViewModel<MessageTemplateInfo>(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(EmailTemplateViewModel), nameof(LoadEmailTemplates));
            }
        }
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
            {
                // Keeps the tab caption in step with the name, using the new-template text when
                // the name is blank.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Email_Template;
            }
        }

        public override async Task Saving()
        {
            try
            {
                // Name and subject are confirmed in a dialog; cancelling it skips the whole save
                // and leaves the dirty state unchanged.
                var diag = EmailMessageTemplateDialogViewModel.ShowDialog(Resources.Email_Template, CommonName, Item.SubjectLineTemplate);

                if (diag.ButtonResult == PromptButtons.Ok)
                {
                    CommonName = diag.DisplayName;
                    Item.SubjectLineTemplate = diag.SubjectLineTemplate;

                    // An empty `Href` means the template has never been stored.
                    if (string.IsNullOrEmpty(Href))
                    {
                        // `Item` is replaced by the server's copy so that the new key is set
                        // before the body is attached to it.
                        Item = await GlobalContext.Client.AddMessageTemplateAsync(Folder, Item);
                        Image = await AddImageAsync();
                    }
                    else
                    {
                        await GlobalContext.Client.UpdateMessageTemplateAsync(Item);
                        // Image is set by LoadTemplate or by an earlier save from this document.
                        // Otherwise the body is attached to the template now.
                        if (Image == null)
                        {
                            Image = await AddImageAsync();
                        }
                        else
                        {
                            // Overwrites the existing body record in place rather than adding a
                            // second one.
                            Image.Image = Encoding.UTF8.GetBytes(ConvertedHtml);
                            await GlobalContext.Client.UpdateImageAsync(Image);
                        }
                    }

                    IsDirty = false;

                    // Tells other views to reload this folder's templates, passing the key and the
                    // possibly changed name.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(MessageTemplateInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EmailTemplateViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Attaches the converted body to Item as its "Email Template" image and returns the
        /// stored image.
        /// </summary>
        private async Task<ImageInfo> AddImageAsync()
        {
            return await GlobalContext.Client.AddImageToObjectAsync(Item, new ImageInfo()
            {
                CommonName = Item.CommonName,
                Category = "Email Template",
                Image = Encoding.UTF8.GetBytes(ConvertedHtml)
            }, false);
        }
        /// <summary>
        /// The incoming action is replaced by one that deletes the template on the server,
        /// broadcasts a refresh for the folder, and closes the document; `base.Delete` receives
        /// this replacement.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async delegate
            {
                try
                {
                    await GlobalContext.Client.DeleteMessageTemplateAsync(Item);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(MessageTemplateInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EmailTemplateViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }
        #endregion
    }
}
