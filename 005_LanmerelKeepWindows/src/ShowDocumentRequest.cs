/*
 * Requests a document by key and supplies an async factory that builds its panel view model only
 * when the factory is invoked and awaited.
 */
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    internal class ShowDocumentRequest
    {
        public Func<Task<PanelViewModel>> ViewModelFactory { get; set; }

        public string Key { get; set; }
    }
}
