using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
    }
}
