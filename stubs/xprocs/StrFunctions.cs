// Stands in for the maker's helper library xprocs (not available here): string checks.
using System;
using System.Globalization;
using System.Linq;

namespace xprocs
{
    public static class StrFunctions
    {
        /// <summary>
        /// True when s is a date in the given format and within min..max (both inclusive; for a
        /// value without time of day the bounds are compared by day).
        /// </summary>
        public static bool IsValidDateString(this string s, string format = "dd.MM.yyyy", DateTime? min = null, DateTime? max = null)
        {
            if (!TryParseDate(s, format, out DateTime d))
                return false;
            bool byDay = d.TimeOfDay == TimeSpan.Zero;
            if (min.HasValue && d < (byDay ? min.Value.Date : min.Value))
                return false;
            if (max.HasValue && d > max.Value)
                return false;
            return true;
        }

        /// <summary>
        /// True when s is non-empty and holds the digits 0-9 only.
        /// </summary>
        public static bool IsNumeric(this string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// True when s is a whole number (optional leading sign) that fits an int.
        /// </summary>
        public static bool IsNumericInt(string s)
        {
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsNumericInt(string s, int min, int max)
        {
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int v)
                   && v >= min && v <= max;
        }

        /// <summary>
        /// True when s is a number in the current culture (as Decimal.Parse reads it).
        /// </summary>
        public static bool IsNumericDouble(string s)
        {
            return !string.IsNullOrWhiteSpace(s)
                   && double.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out _);
        }

        /// <summary>
        /// True when s is 1..digitsBefore digits, optionally followed by the separator and
        /// 1..digitsAfter digits; a leading '-' only when allowNegative.
        /// </summary>
        public static bool IsDoubleString(string s, bool allowNegative, char separator, int digitsBefore, int digitsAfter)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            if (s[0] == '-')
            {
                if (!allowNegative)
                    return false;
                s = s.Substring(1);
            }
            string[] parts = s.Split(separator);
            if (parts.Length > 2)
                return false;
            if (parts[0].Length < 1 || parts[0].Length > digitsBefore || !parts[0].IsNumeric())
                return false;
            return parts.Length == 1
                   || (parts[1].Length >= 1 && parts[1].Length <= digitsAfter && parts[1].IsNumeric());
        }

        /// <summary>
        /// A text filter: the wildcard stands for any characters; every other character is
        /// literal. Valid when s holds at least one character that is not the wildcard.
        /// </summary>
        public static bool IsValidWildcardString(string s, char wildcard)
        {
            return !string.IsNullOrWhiteSpace(s) && s.Any(c => c != wildcard && !char.IsWhiteSpace(c));
        }

        /// <summary>
        /// True when s is a 9-digit institution code (IK).
        /// </summary>
        public static bool IsValidIK(string s)
        {
            return s != null && s.Length == 9 && s.IsNumeric();
        }

        // Date filter syntax: "D" (that day / that moment),
        // "<D", "<=D", ">D", ">=D", or the inclusive range "D1-D2" with D1 <= D2; D in the given
        // format (the format must not contain '-'); spaces around the operator and '-' allowed.
        public static bool IsValidDateFilterString(string s, string format)
        {
            return IsValidFilter(s, format);
        }

        public static bool IsValidDateTimeFilterString(string s, string format)
        {
            return IsValidFilter(s, format);
        }

        private static bool IsValidFilter(string s, string format)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            s = s.Trim();
            foreach (var op in new[] { "<=", ">=", "<", ">" })
            {
                if (s.StartsWith(op, StringComparison.Ordinal))
                    return TryParseDate(s.Substring(op.Length).Trim(), format, out _);
            }
            int dash = s.IndexOf('-');
            if (dash < 0)
                return TryParseDate(s, format, out _);
            return TryParseDate(s.Substring(0, dash).Trim(), format, out DateTime from)
                   && TryParseDate(s.Substring(dash + 1).Trim(), format, out DateTime to)
                   && from <= to;
        }

        private static bool TryParseDate(string s, string format, out DateTime d)
        {
            d = default(DateTime);
            return s != null
                   && DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }
    }
}
