using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.ActiveDirectory.Models
{
    /// <summary>
    /// Represents Meta data for a person being synced.
    /// </summary>
    public class PersonMetaData
    {
        /// <summary>
        /// Represents the update sequence marker of the last time a person was changed.
        /// </summary>
        public string uSnChanged { get; set; }

        /// <summary>
        /// Represents the timestamp of the last time a person was changed.
        /// </summary>
        public DateTime whenChanged { get; set; }

        /// <summary>
        /// Returns a strongly typed PersonMetaData object from the provided dictionary.
        /// </summary>
        /// <param name="properties">The list of properties to compile a PersonMetaData object from.</param>
        /// <returns>A newly created PersonMetaData object.</returns>
        public static PersonMetaData GetPersonMetaDataFromProperties(Dictionary<string, IEnumerable<object>> properties)
        {
            var personMetaData = new PersonMetaData();
            IEnumerable<object> properityValues;

            // When usnchanged is present but empty, the second TryGetValue overwrites
            // properityValues with the entrycsn values. When neither key has a value, uSnChanged
            // stays null.
            if (properties.TryGetValue("usnchanged", out properityValues) && properityValues.Any()
                || properties.TryGetValue("entrycsn", out properityValues) && properityValues.Any())
            {
                personMetaData.uSnChanged = properityValues.First().ToString();
            }

            if (properties.TryGetValue("whenchanged", out properityValues) && properityValues.Any()
                || properties.TryGetValue("modifytimestamp", out properityValues) && properityValues.Any())
            {
                // The first value must be a boxed DateTime or the cast throws. SpecifyKind only
                // relabels it as UTC and does not shift the clock time.
                personMetaData.whenChanged = DateTime.SpecifyKind((DateTime)properityValues.First(), DateTimeKind.Utc);
            }

            return personMetaData;
        }

        /// <summary>
        /// Determines if the meta data in the incoming object matches this one.
        /// </summary>
        /// <param name="obj">The incoming object to be compared.</param>
        /// <returns>true if both are similar, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var objAsPerson = obj as PersonMetaData;
            if (objAsPerson == null) { return false; }

            // This is a reference comparison, because the type defines no == operator.
            if (objAsPerson == this) { return true; }

            // Both fields must match exactly. The marker is compared as an ordinal string and the
            // timestamp by ticks.
            if (this.uSnChanged != objAsPerson.uSnChanged)
            {
                return false;
            }
            else if (this.whenChanged != objAsPerson.whenChanged)
            {
                return false;
            }

            return true;
        }
    }
}
