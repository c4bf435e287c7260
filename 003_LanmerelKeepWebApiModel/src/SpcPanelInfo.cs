namespace Lanmerel.Keep.WebApi.Model
{
    public class SpcPanelInfo : BaseInfo
    {
    }

    public class SpcPanelAreaInfo : BaseInfo
    {
    }

    public class SpcPanelZoneInfo : BaseInfo
    {
    }

    public class SpcPanelDoorInfo : BaseInfo
    {
    }

    public class SpcPanelOutputInfo : BaseInfo
    {
    }

    public class SpcPanelUserInfo : BaseInfo
    {
    }

    public class SpcPanelUserProfileInfo : BaseInfo
    {
    }

    public class SpcPanelCalendarInfo : BaseInfo
    {
    }

    public class SpcPanelStatusItem
    {
    }

    public class PanelRelationEntryItem : Item
    {
        public string SpcPanelId { get; set; }
    }

    public class PanelAreaEntryItem : Item
    {
        public string SpcPanelAreaId { get; set; }
    }

    public enum SpcPanelAreaMode
    {
    }

    public enum SpcPanelDoorMode
    {
    }

    public enum SpcPanelZoneStatus
    {
    }
}
