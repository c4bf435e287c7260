/*
 * Data holder carrying only a visitor classification value.
 */
using System.Dynamic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Dorvevia.Actions;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class VisitorModel
    {
        public VisitorClassificationType VisitorClassification { get; set; }
    }
}
