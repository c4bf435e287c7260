/*
 * Wraps a UserInfo as a grid row. It derives display values from the object links and converts the
 * login and password-change times to local time, also offering each time as a string in the
 * default format.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class UsersListItemViewModel : InfoViewModel<UserInfo>
    {
        public string Person => Item.ObjectLinks.SingleOrDefault(x => x.Relation == nameof(Person))?.CommonName;
        public DateTime LastLogin => Item.LastLoginOn.ToLocalTime();
        public string LastLoginString => Item.LastLoginOn.ToLocalTime().ToString();
        public DateTime LastPasswordChange => Item.LastPasswordChange.ToLocalTime();
        public string LastPasswordChangeString => Item.LastPasswordChange.ToLocalTime().ToString();
        public string FolderName => Item.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance")?.CommonName;
        /// <summary>
        /// Joins every MemberOf link: two groups A and B give "A, B", and no groups give an empty
        /// string.
        /// </summary>
        public string UserGroups => string.Join(", ", Item.ObjectLinks.Where(x => x.Relation == "MemberOf").Select(x => x.CommonName));

        public UsersListItemViewModel(UserInfo user) : base(user)
        {
        }
    }
}
