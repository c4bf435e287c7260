/*
 * Holds one report entry on top of a GenericInfo: its title, description, report metadata, report
 * and associated types, and column names. Each value is stored through the base class's generic
 * property accessors, keyed by the property expression.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.Windows
{
    public class GenerateReportsItemViewModel : GenericInfoViewModel<GenericInfo, ReportModel>
    {
        public string Title { get => GetGenericProperty(() => Title); set => SetGenericProperty(() => Title, value); }

        public string Description { get => GetGenericProperty(() => Description); set => SetGenericProperty(() => Description, value); }

        public ReportMetadataBase ReportItem { 
            get { return GetGenericProperty(() => ReportItem); } 
            set { SetGenericProperty(() => ReportItem, value); } 
        }

        /// <summary>
        /// Derived, not stored: scheduling is offered only once ReportItem holds metadata, and a
        /// null ReportItem gives false.
        /// </summary>
        public bool CanSchedule { get { return ReportItem != null; } }

        public Type ReportType { get => GetGenericProperty(() => ReportType); set => SetGenericProperty(() => ReportType, value); }

        public Type AssociatedType { get => GetGenericProperty(() => AssociatedType); set => SetGenericProperty(() => AssociatedType, value); }

        public string[] Columns { get => GetGenericProperty(() => Columns); set => SetGenericProperty(() => Columns, value); }

        public GenerateReportsItemViewModel(GenericInfo item)
            : base(item)
        {
            
        }
    }
}
