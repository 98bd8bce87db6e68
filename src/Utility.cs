using System;
using System.Collections.Generic;
using System.Globalization;

namespace CopyDb
{
    /// <summary>
    /// String and number helpers used by Program.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Returns the text between the first start and the next end after it, or null when
        /// either is missing. For example, "CREATE TABLE `parent` (" gives parent.
        /// </summary>
        public static string BetweenString(string value, string start, string end)
        {
            if (null == value) return null;
            int from = value.IndexOf(start);
            if (-1 == from) return null;
            from += start.Length;
            int to = value.IndexOf(end, from);
            if (-1 == to) return null;
            return value.Substring(from, to - from);
        }

        /// <summary>
        /// Returns the element that stands offset places after the first match of element, so
        /// offset 0 gives the one right after it. Returns null when there is none.
        /// </summary>
        public static string GetElementAfter(string[] elements, string element, int offset)
        {
            int found = Array.IndexOf(elements, element);
            if (-1 == found || found + 1 + offset >= elements.Length) return null;
            return elements[found + 1 + offset];
        }

        /// <summary>
        /// Joins the list into one string with the separator between items.
        /// </summary>
        public static string ListToString(List<string> list, char separator)
        {
            return String.Join(separator, list);
        }

        /// <summary>
        /// Formats number with the given decimals, grouping the digits only when groupDigits is
        /// set. For example, (1234, 0, false) gives 1234.
        /// </summary>
        public static string FormatNumber(int number, int decimals, bool groupDigits)
        {
            return number.ToString((groupDigits ? "N" : "F") + decimals, CultureInfo.InvariantCulture);
        }
    } // class Utility
} // namespace CopyDb
