using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    /// <summary>
    /// Responsible for breaking out complex form types into their individual values.
    /// </summary>
    public static class CustomFormsHelper
    {
        /// <summary>
        /// Determines the possible fields that can be written to for this person based on the form provided.
        /// </summary>
        /// <param name="replaceSpace">True if the response should replace all spaces in the field. Noith including the spaces will 
        /// be included in the results.</param>
        /// <param name="customFormMap">A map of values conversions so that the connecter can be talked to in a more understandable language 
        /// than what Keep might have to offer.</param>
        /// <param name="customForms">One or more custom form responses from which we want to get the possible values to write to.</param>
        /// <returns>The possible values to write to as an array of strings.</returns>
        public static string[] GetCustomFormsAttributes(bool replaceSpace = false, Dictionary<string, string> customFormMap = null, params GenericInfo[] customForms)
        {
            // A null or empty form list yields an empty array rather than null.
            if (customForms == null || !customForms.Any()) { return new string[0]; }

            List<string> results = new List<string>();

            foreach (var form in customForms)
            {
                // A form with no Values string is skipped, and later forms are still read.
                if (string.IsNullOrEmpty(form.Values)) { continue; }

                try
                {
                    var decodedValues = JsonConvert.DeserializeAnonymousType(form.Values, new { XmlLayout = string.Empty });

                    // A form without an XmlLayout ends the whole call with an empty array and
                    // discards labels already gathered from earlier forms.
                    if (string.IsNullOrEmpty(decodedValues.XmlLayout)) { return new string[0]; }

                    // Labels come from every Element at any depth, in document order. Duplicates
                    // across elements or forms are kept.
                    var elements = XDocument.Parse(RemoveByteOrderMark(decodedValues.XmlLayout))
                                .Descendants("Element")
                                .Attributes("Label");

                    foreach (var element in elements)
                    {
                        if (string.IsNullOrEmpty(element.Value)) { continue; }

                        var value = element.Value;

                        // A mapped label is replaced by its mapped name. The map lookup uses the
                        // original label, and space removal is applied after mapping.
                        if (customFormMap?.ContainsKey(element.Value) == true)
                        {
                            value = customFormMap[value];
                        }

                        if (replaceSpace)
                        {
                            // Only the plain space character is removed. For example, "Badge
                            // Number" becomes "BadgeNumber", while tabs and other whitespace stay.
                            results.Add(value.Replace(" ", ""));
                        }
                        else
                        {
                            results.Add(value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One malformed form discards the results of every form, so callers get either
                    // all labels or none.
                    Log.Error(ex, "Could not process a Custom Form. Check to ensure properly formatted data has been provided.");
                    return new string[0];
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Determines the naming convention for the fields that can be written to for this person based on the form provided.
        /// </summary>
        /// <param name="customForms">One or more custom form responses from which we want to get the desired naming convention for values to write to.</param>
        /// <returns>The naming convention as an integer. 0 for PascalCase or 1 for camelCase. Defaults to 1 if none was detected.</returns>
        public static int GetCustomFormsNamingConvention(params GenericInfo[] customForms)
        {
            // Starts as camelCase (1), so a list with no usable convention yields 1.
            int naming = 1;
            if (customForms == null || !customForms.Any()) { return naming; }

            foreach (var form in customForms)
            {
                if (string.IsNullOrEmpty(form.Values)) { continue; }

                try
                {
                    var decodedValues = JsonConvert.DeserializeAnonymousType(form.Values, new { NamingConvention = -1 });

                    // A form without NamingConvention stops the loop and returns the value found
                    // so far. Later forms are not read.
                    if (decodedValues.NamingConvention == -1) { return naming; }
                    // Any integer is accepted. When several forms set it, the last one read wins.
                    naming = decodedValues.NamingConvention;
                }
                catch (Exception ex)
                {
                    // Invalid JSON in one form is logged and skipped, unlike the attribute reader.
                    Log.Warning(ex.ToString());
                }
            }

            return naming;
        }

        
        private static string RemoveByteOrderMark(string value)
        {
            // Some connectors send the data back w/ the BOM in the first few bytes. Remove 
            // those bytes so that XML processing is not invalidated.
            var bomMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
            if (value.StartsWith(bomMarkUtf8, StringComparison.Ordinal))
            {
                value = value.Remove(0, bomMarkUtf8.Length);
            }

            return value;
        }

        /// <summary>
        /// Fills in the person information based on a response from a connector.
        /// </summary>
        /// <param name="mappings">A list of field names that we want to work with.</param>
        /// <param name="properties">The data returned from the connector.</param>
        /// <result>A dictionary containing the fileds from the connector and their values that we can  work with.</result>
        public static Dictionary<string, object> FillInMetaData(string[] mappings, Dictionary<string, IEnumerable<object>> properties)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();

            // Lookups become case-insensitive. The copy throws an ArgumentException if the source
            // holds two keys that differ only by case.
            var caseInsensitiveProperties = new Dictionary<string, IEnumerable<object>>(properties, StringComparer.InvariantCultureIgnoreCase);

            foreach (var mapping in mappings)
            {
                var result = FieldsHelper.GetSingleValue<object>(mapping, caseInsensitiveProperties);

                if (result != null)
                {
                    // Keys keep the spelling used in mappings. A mapping listed twice with a value
                    // makes Add throw, and mappings without a value are left out.
                    results.Add(mapping, result);
                }
            }

            return results;
        }

        /// <summary>
        /// Converts a phrase from one naming convention to another.
        /// </summary>
        /// <param name="phrase">The phrase to convert.</param>
        /// <param name="namingConvention">The convention to convert to. 0 = PascalCase, 1 = camelCase.</param>
        /// <returns>The converted phrase as a string.</returns>
        public static string ConvertToNamingConvention(string phrase, int namingConvention)
        {
            // Any value other than 0 selects camelCase.
            if (namingConvention == 0)
            {
                return ConvertToPascalCase(phrase);
            }
            else
            {
                return ConvertToCamelCase(phrase);
            }
        }

        private static string ConvertToPascalCase(string phrase)
        {
            // ToTitleCase capitalises each word and lowercases the rest. Words written entirely in
            // capitals are left unchanged, so "ID number" becomes "IDNumber".
            phrase = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(phrase);
            phrase = Regex.Replace(phrase, @"\s+", "");
            return phrase;
        }

        private static string ConvertToCamelCase(string phrase)
        {
            phrase = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(phrase);
            phrase = Regex.Replace(phrase, @"\s+", "");
            // The phrase must contain a non-whitespace character, or phrase[0] throws. For
            // example, "first name" becomes "FirstName" and then "firstName".
            phrase = char.ToLowerInvariant(phrase[0]) + phrase.Substring(1);
            return phrase;
        }
    }
}
