/*
 * Wraps an event type for document display, with four properties passing through to the wrapped
 * item and labelled from Resources through Display attributes. Create builds the DevExpress POCO
 * instance, sets caption, icon and folder, and starts the document clean. Initialize loads
 * nothing. CreateAlarmDefinition broadcasts a ShowDocumentRequest whose factory builds an
 * AlarmDefinitionViewModel for this folder and this document's Key.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class EventTypeViewModel : DocumentViewModel<EventTypeInfo>
    {
        #region Constructors

        protected EventTypeViewModel(EventTypeInfo item) : base(item)
        {
        }
        #endregion

        #region Properties

        [Display(Name = nameof(Resources.Message_Template_Long), ResourceType = typeof(Resources))]
        public string MessageTemplateLong
        {
            get => GetItemProperty(() => MessageTemplateLong);
            set => SetItemProperty(() => MessageTemplateLong, value);
        }

        [Display(Name = nameof(Resources.Message_Template_Short), ResourceType = typeof(Resources))]
        public string MessageTemplateShort
        {
            get => GetItemProperty(() => MessageTemplateShort);
            set => SetItemProperty(() => MessageTemplateShort, value);
        }

        [Display(Name = nameof(Resources.Priority), ResourceType = typeof(Resources))]
        public int Priority
        {
            get => GetItemProperty(() => Priority);
            set => SetItemProperty(() => Priority, value);
        }

        [Display(Name = nameof(Resources.Requires_Acknowledgement), ResourceType = typeof(Resources))]
        public bool RequiresAcknowledgement
        {
            get => GetItemProperty(() => RequiresAcknowledgement);
            set => SetItemProperty(() => RequiresAcknowledgement, value);
        }

        #endregion

        #region Factory Method, Caption, and Icon
        // Factory method - makes a new viewmodel instance, configures it, and returns it in a task.
        public static Task<EventTypeViewModel> Create(FolderInfo folder, EventTypeInfo eventType)
        {
            var viewModel = ViewModelSource.Create(() => new EventTypeViewModel(eventType));
            // No fallback caption is used, and a null eventType throws here.
            viewModel.Caption = eventType.CommonName;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("Images/Toolbox Items/Subreport_16x16.png");
            viewModel.Folder = folder;
            // Leaves the newly made document marked unmodified once setup is done.
            viewModel.IsDirty = false;
            return Task.FromResult(viewModel);
        }
        #endregion

        #region Panel methods

        #region Initialization
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }
        #endregion

        [Display(AutoGenerateField = false)]
        public void CreateAlarmDefinition()
        {
            // The factory runs only when a receiver invokes it. It passes this document's Key as
            // the third argument to AlarmDefinitionViewModel.Create.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await AlarmDefinitionViewModel.Create(Folder, null, Key)
            });
        }

        #endregion
    }
}
