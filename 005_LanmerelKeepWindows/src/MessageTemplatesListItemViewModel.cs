using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for the message template list item
    /// </summary>
    public class MessageTemplatesListItemViewModel : InfoViewModel<MessageTemplateInfo>
    {
        /// <summary>
        /// Gets if the message is email or a text message
        /// </summary>
        public string MessageType => Item.IsHtml ? Resources.Email : Resources.Text_Message;

        /// <summary>
        /// Sets the message template info
        /// </summary>
        /// <param name="messageTemplate"></param>
        public MessageTemplatesListItemViewModel(MessageTemplateInfo messageTemplate) : base(messageTemplate) { }
    }
}
