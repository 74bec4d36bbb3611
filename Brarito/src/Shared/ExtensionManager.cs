/*
 * Extension methods used across the app. Most conversions return -1, false or an empty string
 * instead of throwing. Also here are a bracket-aware splitter for comma-joined text, Turkish text
 * helpers, Json.NET and DataTable shortcuts, short tap animations and a popup back shortcut.
 */
using Brarito.Pattern.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Brarito.Shared
{
    public static class ExtensionManager
    {
        #region Conversions

        /// <summary>
        /// True for null, an empty string and an empty collection.
        /// </summary>
        public static bool IsNull(this object value) => value == null || (value is IEnumerable items && !items.GetEnumerator().MoveNext());

        /// <summary>
        /// Enums give their number; text that is not a whole number gives -1.
        /// </summary>
        public static int ToInt(this object value) => value is Enum ? Convert.ToInt32(value) : int.TryParse(value?.ToString(), out int result) ? result : -1;

        /// <summary>
        /// Null or non-numeric text gives -1, which callers cannot tell apart from a real -1.
        /// </summary>
        public static long ToLong(this string value) => long.TryParse(value, out long result) ? result : -1;

        /// <summary>
        /// A bool passes through. Other values parse as "true" or "false" in any letter case, and
        /// anything else gives false.
        /// </summary>
        public static bool ToBool(this object value) => value is bool result ? result : bool.TryParse(value?.ToString(), out result) && result;

        /// <summary>
        /// Only text reading 1 gives true; "0", other text and null give false, because ToInt turns
        /// unreadable text into -1.
        /// </summary>
        public static bool ToBoolFromInt(this string value) => value.ToInt() == 1;

        public static string ToDefaultString(this object value) => value?.ToString() ?? string.Empty;

        /// <summary>
        /// Turkish short form: 1500 → "1,5B" (bin), 2300000 → "2,3M" (milyon).
        /// </summary>
        public static string ToReadableNumber(this string value)
        {
            // Text below 1000, and non-numeric text that ToLong turns into -1, comes back
            // unchanged. Results are truncated, not rounded: 1999 → 19.99 → floor 19 → 1.9 →
            // "1,9B".
            long number = value.ToLong();
            CultureInfo culture = CultureInfo.GetCultureInfo("tr-TR");

            // Example: 2350000 / 100000 = 23.5, floor 23, / 10 = 2.3, which the tr-TR decimal
            // comma writes as "2,3M".
            if (number >= 1000000)
                return (Math.Floor(number / 100000d) / 10).ToString("0.#", culture) + "M";
            if (number >= 1000)
                return (Math.Floor(number / 100d) / 10).ToString("0.#", culture) + "B";
            return value;
        }

        /// <summary>
        /// InitializeManager stamps notifications with this in tr-TR.
        /// </summary>
        public static string ToDateString(this DateTime value, string cultureName) => value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.GetCultureInfo(cultureName));

        public static Transfer ToTransfer(this string value) => new Transfer(value);

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);

        #endregion Conversions

        #region Text

        public static bool Search(this string text, string value, StringComparison comparison) => text != null && text.IndexOf(value, comparison) >= 0;

        /// <summary>
        /// Splits only at separators outside JSON brackets and quotes, so "[{"a":1,"b":2}],5" gives
        /// the JSON whole at index 0 and "5" at index 1. A missing index gives null.
        /// </summary>
        public static string StringArray(this string value, string separator, int index, bool removeEmptyEntries = false)
        {
            List<string> parts = new List<string>();
            // depth counts open JSON brackets; start marks where the current part begins.
            int depth = 0, start = 0;
            bool isInQuotes = false;

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (isInQuotes)
                {
                    // Skips the character after a backslash, so an escaped quote does not end the
                    // quoted text.
                    if (c == '\\') i++;
                    else if (c == '"') isInQuotes = false;
                }
                else if (c == '"') isInQuotes = true;
                else if (c == '[' || c == '{') depth++;
                else if (c == ']' || c == '}') depth--;
                else if (depth == 0 && string.CompareOrdinal(value, i, separator, 0, separator.Length) == 0)
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + separator.Length;
                    // Moves i to the separator's last character, so the loop resumes right after
                    // it; this also handles separators longer than one character.
                    i = start - 1;
                }
            }
            // The last part is always added, so "a,b," gives "a", "b" and "". With
            // removeEmptyEntries the index counts non-empty parts only.
            parts.Add(value.Substring(start));

            return (removeEmptyEntries ? parts.FindAll(t => t.Length > 0) : parts).ElementAtOrDefault(index);
        }

        public static string RemoveTurkishChars(this string value)
        {
            StringBuilder builder = new StringBuilder(value);
            // The two strings are paired by position, so each Turkish letter becomes the Latin
            // letter at the same index, for example ı → i and İ → I.
            string turkish = "çÇğĞıİöÖşŞüÜ", latin = "cCgGiIoOsSuU";

            for (int i = 0; i < turkish.Length; i++)
                builder.Replace(turkish[i], latin[i]);
            return builder.ToString();
        }

        /// <summary>
        /// "\r\n" is replaced first, so a Windows line break becomes one space rather than two.
        /// </summary>
        public static string RemoveNewLines(this string value) => value?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

        public static string ToTrimAll(this string value) => value?.Trim();

        #endregion Text

        #region Json and tables

        public static T DeserializeWithJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        public static string SerializeWithJson(this object value) => JsonConvert.SerializeObject(value);

        public static List<DataRow> GetRows(this DataTable table) => table.Rows.Cast<DataRow>().ToList();

        /// <summary>
        /// Rows[0] throws on an empty table, so callers need at least one row.
        /// </summary>
        public static DataRow GetFirstRow(this DataTable table) => table.Rows[0];

        /// <summary>
        /// A DBNull cell gives an empty string, and a missing column throws.
        /// </summary>
        public static string FromRow(this DataRow row, string column) => row[column].ToString();

        #endregion Json and tables

        #region Animations

        /// <summary>
        /// Shrinks to 90% and back, 75 ms each way; awaiting it delays the caller about 150 ms.
        /// </summary>
        public static async Task PlayAnimation(this View view)
        {
            await view.ScaleTo(0.9, 75);
            await view.ScaleTo(1, 75);
        }

        /// <summary>
        /// Fades to half opacity and back, 75 ms each way.
        /// </summary>
        public static async Task PlayLowerAnimation(this View view)
        {
            await view.FadeTo(0.5, 75);
            await view.FadeTo(1, 75);
        }

        /// <summary>
        /// Grows by 10% and back, 75 ms each way.
        /// </summary>
        public static async Task PlayUpperAnimation(this View view)
        {
            await view.ScaleTo(1.1, 75);
            await view.ScaleTo(1, 75);
        }

        #endregion Animations

        #region Navigation

        /// <summary>
        /// Extension form of NavigationManager.PopupNavigateBack, for "this.PopupNavigateBack()".
        /// </summary>
        public static void PopupNavigateBack(this PopupPage popup) => NavigationManager.PopupNavigateBack(popup);

        #endregion Navigation
    }
}
