/*
 * Wraps a person for the area occupants grid, adding the area name passed in and the reader and
 * entry time read from the person's InArea link metadata.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.RichEdit;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class AreaOccupantsListItemViewModel : InfoViewModel<PersonInfo>
    {
        internal class MetaTemplate
        {
            public string Reader { get; set; }
            public System.DateTime EntryTime { get; set; }
        }

        public virtual string Reader { get; set; }
        public virtual string EntryTime { get; set; }
        public virtual string AreaName { get; set; }

        public AreaOccupantsListItemViewModel(PersonInfo person, string areaName = "") : base(person)
        {
            var anon = new MetaTemplate();
            // SingleOrDefault throws if the person has more than one InArea link; MetaTemplate
            // only supplies the shape the BSON metadata is read into.
            var v = Item.ObjectLinks.SingleOrDefault(ol => ol.Relation == "InArea")?.MetaDataBson?.FromBsonAnonymousType(anon);

            AreaName = areaName;
            Reader = v.Reader;
            // The entry time is converted to local time and formatted with the current culture's
            // default date and time pattern.
            EntryTime = v.EntryTime.ToLocalTime().ToString();
        }
    }
}
