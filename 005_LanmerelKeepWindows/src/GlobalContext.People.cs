using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Turns a report's people filter into the keys of the people it selects.
    /// </summary>
    public static partial class GlobalContext
    {
        private const int PEOPLE_PAGE_SIZE = 1000;

        /// <summary>
        /// The keys of the people a filter selects: the picked people themselves, or the people
        /// linked to the picked access levels or badge types, or the people in the picked folders.
        /// An empty array stands for everyone (All), so access levels or badge types that no one is
        /// linked to give the empty id, which is no one's.
        /// </summary>
        public static async Task<string[]> ConvertPersonFilters(PeopleFilterType filterType, IEnumerable<AssociationViewModel> items, FolderInfo folder)
        {
            var keys = (items ?? Enumerable.Empty<AssociationViewModel>()).Where(x => x?.Key != null).Select(x => x.Key).ToArray();
            switch (filterType)
            {
                case PeopleFilterType.All:
                    return new string[0];
                case PeopleFilterType.AccessLevels:
                    return (await GetPeopleAsync(folder)).Where(x => x.ObjectLinks?.Any(y => y.Relation == "AccessLevel" && keys.Contains(y.LinkedObjectKey)) == true).Select(x => x.Key).DefaultIfEmpty(ObjectId.Empty.ToString()).ToArray();
                case PeopleFilterType.BadgeType:
                    return (await GetPeopleAsync(folder)).Where(x => x.ObjectLinks?.Any(y => y.Relation == "BadgeType" && keys.Contains(y.LinkedObjectKey)) == true).Select(x => x.Key).DefaultIfEmpty(ObjectId.Empty.ToString()).ToArray();
                case PeopleFilterType.Folder:
                    return (await GetPeopleAsync(folder)).Where(x => keys.Contains(x.InFolderKey)).Select(x => x.Key).ToArray();
                default:
                    return keys;
            }
        }

        private static async Task<List<PersonInfo>> GetPeopleAsync(FolderInfo folder)
        {
            var people = new List<PersonInfo>();
            for (var page = 0; ; page++)
            {
                var batch = (await Client.GetPeopleAsync(folder, page, PEOPLE_PAGE_SIZE)).ToList();
                people.AddRange(batch);
                if (batch.Count < PEOPLE_PAGE_SIZE)
                    return people;
            }
        }

        /// <summary>
        /// A report row's custom form value: the row's member of that name (any letter case), or
        /// an empty text when the row has none.
        /// </summary>
        public static object GetCustomValue(object row, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return string.Empty;
            if (row is IDictionary<string, object> values)
                return values.FirstOrDefault(x => string.Equals(x.Key, propertyName, StringComparison.OrdinalIgnoreCase)).Value?.ToString() ?? string.Empty;
            return row?.GetType().GetProperties().FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase))?.GetValue(row)?.ToString() ?? string.Empty;
        }
    }
}
