/*
 * Fetches the folder's message templates, stores them sorted by common name in Templates, then
 * selects the one the current item links as its LanmerelOne template.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
	public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
	{
		public async Task LoadMessageTemplates()
		{
			try
			{
				var result = await GlobalContext.Client.GetMessageTemplatesAsync(Folder);
				Templates = new ObservableCollection<MessageTemplateInfo>(result.OrderBy(x => x.CommonName));
				// More than one matching link makes SingleOrDefault throw, which lands in the
				// catch below.
				var lanmerelOneTemplateKey = Item?.ObjectLinks?.SingleOrDefault(x => x.Relation == "LanmerelOneMessageTemplate");
				// Without a link, LanmerelOneTemplate keeps its previous value.
				if (lanmerelOneTemplateKey != null)
					LanmerelOneTemplate = Templates?.SingleOrDefault(x => x.Key == lanmerelOneTemplateKey.LinkedObjectKey);
			}
			catch (Exception ex)
			{
				// Errors are reported, not rethrown, so awaiting callers never see them.
				GlobalContext.HandleException(ex, "BadgeTypeViewModel", "LoadMessageTemplates");
			}
		}
	}
}
