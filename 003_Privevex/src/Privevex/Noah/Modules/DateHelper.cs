using System;

namespace Privevex.Noah.Modules
{
    internal static class DateHelper
    {
        /// <summary>
        /// True when both times fall on the same calendar day; the time of day is ignored.
        /// </summary>
        internal static bool IsSameDay(DateTime first, DateTime second)
        {
            return first.Date == second.Date;
        }
    }
}
