using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using QRCoder;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Text, type, resource and image helpers shared by the views and view models.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// The time zones a user can pick: Windows id to display name.
        /// </summary>
        public static Dictionary<string, string> GlobalTimeZones { get; } =
            TimeZoneInfo.GetSystemTimeZones().ToDictionary(x => x.Id, x => x.DisplayName);

        /// <summary>
        /// Turns a phrase into a property name: "door open time" gives DoorOpenTime (PascalCase) or
        /// doorOpenTime (camelCase).
        /// </summary>
        public static string ConvertToNamingConvention(this string phrase, NamingConvention namingConvention)
        {
            phrase = Regex.Replace(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(phrase ?? string.Empty), @"\s+", "");
            if (namingConvention != NamingConvention.PascalCase && phrase.Length > 0)
                phrase = char.ToLowerInvariant(phrase[0]) + phrase.Substring(1);
            return phrase;
        }

        public static string CapitilizeWord(string word)
        {
            return string.IsNullOrEmpty(word) ? word : char.ToUpperInvariant(word[0]) + word.Substring(1);
        }

        /// <summary>
        /// "AccessLevel" gives "Access Level"; with preserveAcronyms "ABCReader" gives "ABC Reader"; with allowEndNumbers
        /// a number after a word stands apart: "Reader12" gives "Reader 12".
        /// </summary>
        public static string AddSpacesToSentence(this string text, bool preserveAcronyms = false, bool allowEndNumbers = false)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            var newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) && i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                        newText.Append(' ');
                if (allowEndNumbers && char.IsDigit(text[i]) && char.IsLetter(text[i - 1]))
                    newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }

        /// <summary>
        /// The name followed by the lowest number not yet used among the existing names: "Text 1", "Text 2"...
        /// </summary>
        public static string GetNameWithNumber(string name, IEnumerable<string> existingNames)
        {
            var names = new HashSet<string>(existingNames.Where(x => x != null));
            var number = 1;
            while (names.Contains($"{name} {number}"))
                number++;
            return $"{name} {number}";
        }

        public static DateTime RoundToNearestN(DateTime dateTime, int minutes)
        {
            if (minutes <= 0)
                return dateTime;
            var interval = TimeSpan.FromMinutes(minutes).Ticks;
            return new DateTime((dateTime.Ticks + interval / 2) / interval * interval, dateTime.Kind);
        }

        public static bool CheckBase64String(string base64)
        {
            base64 = base64.Trim();
            return base64.Length % 4 == 0 && Regex.IsMatch(base64, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        public static string RemoveByteOrderMark(this string text) => text?.TrimStart('\uFEFF');

        public static bool HasNoData(string text) => string.IsNullOrWhiteSpace(text);

        public static T DeepClone<T>(T source)
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, settings), settings);
        }

        public static object Clone(object source)
        {
            return source == null ? null : JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), source.GetType());
        }

        public static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                var current = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == current)
                    return true;
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        /// <summary>
        /// Adds the type and every base type up to BaseInfo to the list.
        /// </summary>
        public static void GetBaseTypes(Type type, List<Type> types)
        {
            while (type != null && type != typeof(object))
            {
                types.Add(type);
                type = type.BaseType;
            }
        }

        /// <summary>
        /// The names under which rights are granted for a type: DorveviaReaderInfo gives
        /// DorveviaReader, Reader... up to BaseInfo (excluded).
        /// </summary>
        public static IEnumerable<string> GetTypeNames(Type type)
        {
            var types = new List<Type>();
            GetBaseTypes(type, types);
            return types.Where(x => x != typeof(BaseInfo) && x != typeof(object)).Select(x => x.Name.Replace("Info", string.Empty));
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child is T t)
                    yield return t;
                foreach (var childOfChild in FindVisualChildren<T>(child))
                    yield return childOfChild;
            }
        }

        /// <summary>
        /// Reads a resource of this assembly (pack URI) as bytes.
        /// </summary>
        public static byte[] UriToByteArray(Uri uri)
        {
            using (var stream = Application.GetResourceStream(uri).Stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static string UriToString(Uri uri)
        {
            using (var reader = new StreamReader(Application.GetResourceStream(uri).Stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A login QR code: its picture and the one-time code it carries, which the QR login polls the server with.
        /// </summary>
        public static Tuple<Bitmap, string> CreateQRCode()
        {
            var code = Guid.NewGuid().ToString("N");
            var content = JsonConvert.SerializeObject(new { Address = ServerAddress, Code = code });
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCode(data))
                return new Tuple<Bitmap, string>(qrCode.GetGraphic(20), code);
        }

        /// <summary>
        /// A scheduled work week report's time adjustment as the minutes its times are rounded to (0: not rounded).
        /// </summary>
        public static int ConvertScheduledReporting(Lanmerel.Keep.JobRunner.Jobs.WorkWeekTimeAdjustmentOptions timeAdjustment)
        {
            switch (timeAdjustment)
            {
                case Lanmerel.Keep.JobRunner.Jobs.WorkWeekTimeAdjustmentOptions.NearestQuarterHour: return 15;
                case Lanmerel.Keep.JobRunner.Jobs.WorkWeekTimeAdjustmentOptions.NearestHalfHour: return 30;
                case Lanmerel.Keep.JobRunner.Jobs.WorkWeekTimeAdjustmentOptions.NearestHour: return 60;
                default: return 0;
            }
        }
    }
}
