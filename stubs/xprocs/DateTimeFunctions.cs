// Stands in for the maker's helper library xprocs (not available here): date calculations.
using System;

namespace xprocs
{
    public static class DateTimeFunctions
    {
        /// <summary>
        /// Years from 'from' to 'to' as a fraction: full years plus the part of the year that has
        /// begun (e.g. 01.01.2020 to 01.07.2021 gives about 1.5). Negative when 'to' is earlier.
        /// </summary>
        public static double CalcTotalYearDiff(DateTime from, DateTime to)
        {
            if (to < from)
                return -CalcTotalYearDiff(to, from);
            int years = to.Year - from.Year;
            if (from.AddYears(years) > to)
                years--;
            DateTime start = from.AddYears(years);
            DateTime next = from.AddYears(years + 1);
            return years + (to - start).TotalDays / (next - start).TotalDays;
        }
    }
}
