/*
 * Turns the attribute dictionaries produced by DirSync into person data and flags. FillPersonInfo
 * copies mapped single-valued attributes onto PersonInfo properties by reflection and reports
 * whether anything changed. The check methods read the deletion and disabled markers, and the Get
 * methods pull raw, cast or string values and a mailing address out of the same dictionary. Only
 * FillPersonInfo switches to a case-insensitive copy; the other methods use the caller's
 * dictionary comparer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using Serilog;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class FieldsHelper
    {
        public static Tuple<PersonInfo, bool> UpdatePersonInfo(PersonInfo person,
            Dictionary<string, string> personFieldsMapping,
            Dictionary<string, IEnumerable<object>> searchResult)
        {
            return FillPersonInfo(person, personFieldsMapping, searchResult);
        }

        private static Tuple<PersonInfo, bool> FillPersonInfo(PersonInfo person,
            Dictionary<string, string> personFieldsMapping,
            Dictionary<string, IEnumerable<object>> searchResult)
        {
            if (person == null) throw new ArgumentNullException("person");
            if (personFieldsMapping == null) throw new ArgumentNullException("personFieldsMapping");

            // The copy makes attribute lookups case-insensitive, so a mapping value finds its key
            // however either is capitalised, and the caller's dictionary is left untouched.
            searchResult = new Dictionary<string, IEnumerable<object>>(searchResult, StringComparer.OrdinalIgnoreCase);

            var personUpdated = false;

            // Each mapping pairs a PersonInfo property name (key) with an AD attribute name
            // (value). Empty attribute names and attributes missing from the result are skipped.
            foreach (var map in personFieldsMapping)
            {
                IEnumerable<object> adAttributeValue;
                if (!string.IsNullOrEmpty(map.Value) && searchResult.TryGetValue(map.Value, out adAttributeValue))
                {
                    var adValue = adAttributeValue.ToList();

                    // Only attributes with exactly one value are applied. Empty and multi-valued
                    // attributes leave the property unchanged.
                    if (adValue.Any() && adValue.Count == 1)
                    {
                        var property = person.GetType().GetProperty(map.Key);
                        if (property != null)
                        {
                            try
                            {
                                // CardAssignments is never overwritten from AD, even when it is
                                // mapped.
                                if (map.Key != "CardAssignments")
                                {
                                    // Values are compared by their string form, so a property
                                    // already holding "5" is not marked updated by an AD value of
                                    // 5.
                                    if (property.GetValue(person)?.ToString() != adValue.First().ToString())
                                    {
                                        property.SetValue(person, adValue.First(), null);
                                        personUpdated = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A value whose type the property cannot take makes SetValue
                                // throw. It is logged as a warning and the remaining mappings
                                // still run.
                                Log.Warning(property + "\n" + e + "\n");
                            }
                        }
                            
                    }
                }
            }

            //if BaseInfo.CommonName is null
            if (string.IsNullOrWhiteSpace(person.CommonName))
            {
                // For example, Surname "S" and GivenName "G" give "S, G". This also counts as an
                // update, so a person without a common name is always reported as changed.
                person.CommonName = person.Surname + ", " + person.GivenName;
                personUpdated = true;
            }

            return Tuple.Create(person, personUpdated);
        }

        /// <summary>
        /// Returns true only when isdeleted is present with at least one value and the first value
        /// is a boxed true. A first value of another type makes the cast throw.
        /// </summary>
        public static bool CheckForDeletion(Dictionary<string, IEnumerable<object>> properties)
        {
            IEnumerable<object> deletionMark;
            return properties.TryGetValue(
                    "isdeleted",
                    out deletionMark
                    ) && deletionMark.Any() &&
                   (bool) deletionMark.First();
        }

        //PPFT-1675: Provisioning Addin - Only import accounts which are active in AD
        public static bool CheckForDisabled(Dictionary<string, IEnumerable<object>> properties)
        {
            // Bit 2 of userAccountControl is the account-disabled flag: 514 & 2 = 2 gives true,
            // while 512 & 2 = 0 gives false. A missing or empty attribute counts as enabled.
            IEnumerable<object> disableFlag;
            return properties.TryGetValue(
                "useraccountcontrol",
                out disableFlag
            ) && disableFlag.Any() &&
            Convert.ToBoolean(Convert.ToInt32(disableFlag.First()) & 2);
           
        }

        /// <summary>
        /// Returns null when the attribute is absent; otherwise it returns every value converted
        /// with ToString.
        /// </summary>
        public static string[] GetAccessLevels(string value, Dictionary<string, IEnumerable<object>> properties)
        {
            List<string> accessLevels = null;
            IEnumerable<object> tmp;
            if (properties.TryGetValue(value, out tmp))
            {
                accessLevels = new List<string>(properties.Count);
                foreach (var t in tmp)
                {
                    accessLevels.Add(t.ToString());
                }
            }
            return accessLevels?.ToArray();
        }

        public static T[] GetValues<T>(string value,
                                               Dictionary<string, IEnumerable<object>> properties)
        {
            var watch = new Stopwatch();
            watch.Start();
            List<T> tmp = null;
            // An empty attribute name yields an empty array, while a named attribute that is
            // absent yields null, so callers can tell the two cases apart.
            if (string.IsNullOrEmpty(value))
            {
                tmp = new List<T>();
            }

             if (!string.IsNullOrEmpty(value) && properties.TryGetValue(value, out IEnumerable<object> propertyvlues))
            {
                tmp = new List<T>();
                foreach (var x in propertyvlues.ToList())
                {
                    try
                    {
                        // Values that cannot be cast to T are logged and left out, so the array
                        // can be shorter than the attribute's value list.
                        tmp.Add((T)x);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Get Values");
                    }
                }
            }
            watch.Stop();
            return tmp?.ToArray();
        }

        public static T GetSingleValue<T>(string value,
                                          Dictionary<string, IEnumerable<object>> properties)
        {
            T returnValue = default(T);
            if (string.IsNullOrEmpty(value))
            {
                return returnValue;
            }

            // The name is lowercased before lookup, so with a case-sensitive dictionary only
            // lowercase keys match. Only the first value is returned, and a present but empty
            // value list makes First throw.
            if (properties.TryGetValue(value.ToLowerInvariant(), out IEnumerable<object> adValues))
            {
                returnValue = (T)adValues.First();
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a home address from the address attributes that DirSync always requests. Each
        /// missing attribute leaves its field null.
        /// </summary>
        public static MailingAddressInfo GetMailingAddress(Dictionary<string, IEnumerable<object>> properties)
        {
            // Country prefers the "co" attribute and falls back to "c" only when "co" is absent.
            var retVal = new MailingAddressInfo
            {
                Street = GetSingleValue<string>("streetaddress", properties),
                City = GetSingleValue<string>("l", properties),
                Province = GetSingleValue<string>("st", properties),
                Country = GetSingleValue<string>("co", properties) ?? GetSingleValue<string>("c", properties),
                PostalCode = GetSingleValue<string>("postalcode", properties),
                Type = "Home"
            };

            return retVal;
        }
    }
}
