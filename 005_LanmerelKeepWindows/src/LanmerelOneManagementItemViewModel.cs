using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows;

public class LanmerelOneManagementItemViewModel : BaseViewModel<PersonInfo>
{
    public virtual string BadgeType { get; set; }

    public virtual string ReaderLinks { get; set; }

    public virtual InviteStatus Status { get; set; }

    public LanmerelOneManagementItemViewModel(PersonInfo person) : base(person)
    {
        // Links with relation "DorveviaReader" are joined with commas, for example "A, B"; a null
        // person or link list gives an empty string.
        ReaderLinks = string.Join(", ", person?.ObjectLinks?.Where(x => x.Relation == "DorveviaReader").Select(x => x.CommonName) ?? Enumerable.Empty<string>());
        // SingleOrDefault throws if a person has more than one "BadgeType" link; with none the
        // badge type is null.
        BadgeType = person?.ObjectLinks?.SingleOrDefault(x => x.Relation == "BadgeType")?.CommonName;
    }
}
