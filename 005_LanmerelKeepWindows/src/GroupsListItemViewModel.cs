using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Adds nothing to InfoViewModel; it exists so the list has a concrete item type for groups.
    /// </summary>
    public class GroupsListItemViewModel : InfoViewModel<GroupInfo>
    {
        ///<summary>
        ///Creates and initializes an instance of the GroupsListItemViewModel that represents the specified group.
        ///</summary>
        public GroupsListItemViewModel(GroupInfo group) : base(group)
        {
        }
    }
}
