using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AreaAssignmentInfo : BaseInfo
    {
    }
}
