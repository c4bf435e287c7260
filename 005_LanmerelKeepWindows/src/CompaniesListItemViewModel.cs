/*
 * Adapts a company GenericInfo for the companies grid. It derives contact names and an employee
 * count from the item's object links each time they are read.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class CompaniesListItemViewModel : GenericInfoViewModel<GenericInfo, ViewModel>
    {
        #region Properties

        public string Contact
        {
            get
            {
                // SingleOrDefault throws if two links carry the Contact relation. With none, the
                // null-conditional makes the result null.
                return Item.ObjectLinks.SingleOrDefault(x => x.Relation == Constants.Relations.Contact)?.CommonName;
            }
        }

        public string AlternateContact
        {
            get
            {
                return Item.ObjectLinks.SingleOrDefault(x => x.Relation == Constants.Relations.AlternateContact)?.CommonName;
            }
        }

        public int NumberOfEmployees
        {
            get
            {
                // Every link with the Employee relation is counted, so a company without such
                // links shows 0.
                return Item.ObjectLinks.Where(x => x.Relation == Constants.Relations.Employee).Count();
            }
        }

        #endregion

        #region Constructor

        public CompaniesListItemViewModel(GenericInfo item)
            : base(item)
        {

        }

        #endregion
    }
}
