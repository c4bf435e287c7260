/*
 * Maps person rows to and from CSV with CsvHelper, one column per listed property under its own
 * name, and only these members are read or written. On reading, CardNumbers is split with empty
 * pieces dropped and spaces trimmed, so "123; 456;;" gives ["123", "456"]; the second ConvertUsing
 * writes the list back joined with ';'.
 */
using System;
using System.Linq;
using CsvHelper.Configuration;

namespace Lanmerel.Keep.Windows
{
    public class BatchPeopleItemViewModelMap : ClassMap<BatchPeopleItemViewModel>
    {
        public BatchPeopleItemViewModelMap()
        {
            Map(m => m.FirstName);
            Map(m => m.LastName);
            Map(m => m.BadgeType);
            // CardNumbers is a list kept in one field, its numbers separated by ';' as in the upload template.
            Map(m => m.CardNumbers).ConvertUsing(row => row.GetField(nameof(BatchPeopleItemViewModel.CardNumbers)).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim(' ')).ToList<object>())
                .ConvertUsing(m => string.Join(";", m.CardNumbers));
            Map(m => m.ManagerLevel);
            Map(m => m.MobilePhone);
            Map(m => m.WorkPhone);
            Map(m => m.HomePhone);
            Map(m => m.WorkEmail);
            Map(m => m.HomeEmail);
        }
    }
}
