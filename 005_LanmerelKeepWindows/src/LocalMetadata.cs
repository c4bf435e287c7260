using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    public class LocalMetadata : ReportMetadataBase
    {
        public virtual int TimeMode { get; set; } = 1;

        public LocalMetadata() { }

        public LocalMetadata(string reportType)
        {
            Type = reportType;
        }

        public bool IncludeChildFolders { get; set; }

        public string Type { get; set; }

        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public string AccessLevelKey { get; set; }

        public string PersonKey { get; set; }

        public CardStatusType CardStatus { get; set; }

        public bool CurrentOnly { get; set; }

        public DateTime? ExpiresAfter { get; set; }
        public DateTime? ExpiresBefore { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime ArrivedAfter { get; set; }
        public PeopleFilterType PeopleFilter { get; set; }
        public virtual int ContactWindow { get; set; }

        public string[] ForKeys { get; set; }

        public bool ActiveAccessLevelsOnly { get; set; }

        public string[] Readers { get; set; }

        public bool HidePersonalInfo { get; set; }
    }
}
