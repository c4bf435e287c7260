using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class MessageTemplateInfo : BaseInfo
    {
        public string Template { get; set; }
        public bool IsHtml { get; set; }
        public string SubjectLineTemplate { get; set; }
    }
}
