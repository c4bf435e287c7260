using System;
using System.Threading.Tasks;
using System.Windows.Markup;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Commands the views bind to from XAML as {keep:GlobalCommands}. EditCommand shows the panel view model it is given as a document.
    /// </summary>
    public class GlobalCommands : MarkupExtension
    {
        public DelegateCommand<object> EditCommand { get; } = new DelegateCommand<object>(item =>
        {
            if (item is PanelViewModel viewModel)
                Messenger.Default.Send(new ShowDocumentRequest { Key = viewModel.Key, ViewModelFactory = () => Task.FromResult(viewModel) });
        });

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
