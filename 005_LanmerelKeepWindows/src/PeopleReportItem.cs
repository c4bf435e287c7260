using Lanmerel.Keep.Windows.Properties;

using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// This class is used for the generic PersonKeepComponent and serialize it for the reports
    /// </summary>
    public class PeopleReportItem {
        /// <summary>
        /// localized firstname
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.First_Name), ResourceType = typeof(Resources))]
        public string FirstName { get; set; }

        /// <summary>
        /// localized lastname
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Last_Name), ResourceType = typeof(Resources))]
        public string LastName { get; set; }

        /// <summary>
        /// localized person label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Person), ResourceType = typeof(Resources))]
        public string Person { get; set; }

        /// <summary>
        /// localized work email label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Work_Email), ResourceType = typeof(Resources))]
        public string WorkEmail { get; set; }

        /// <summary>
        /// localized home phone label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Home_Phone), ResourceType = typeof(Resources))]
        public string HomePhone { get; set; }

        /// <summary>
        /// localized work phone label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Work_Phone), ResourceType = typeof(Resources))]
        public string WorkPhone { get; set; }

        /// <summary>
        /// localized home street label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Home_Street), ResourceType = typeof(Resources))]
        public string HomeStreet { get; set; }
        ///<summary>
        /// localized work street label
        /// </summary>
        /// <value></value>
        [Display(Name = nameof(Resources.Work_Street), ResourceType = typeof(Resources))]
        public string WorkStreet { get; set; }

        /// <summary>
        /// custom data defined by the logged user
        /// </summary>
        /// <value></value>
        public string CustomData { get; set; }
    }
}
