using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using BRABEVIO.Common.Collections;


namespace BRABEVIO.Common.Date
{
    public sealed class BRABEVIODate
    {

        private readonly DateTime _MISSING_DATE_VALUE = DateTime.MinValue;


        /// <summary>
        /// End of the range a keyword names, always 23:59:59 local time. The keyword must not be
        /// null; case and a leading ** are ignored, and an unrecognized keyword falls back to
        /// today.
        /// </summary>
        public static DateTime GetDateEndFromKeyword(string BRABEVIOKeyword)
        {
            DateTime now = DateTime.Now;
            DateTime todayEnd = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);

            //don't case sensitize this please
            switch (BRABEVIOKeyword.ToUpper())
            {
                case "**RNDATE":
                case "RNDATE":
                case "RUNDATE":
                    //today, end of day
                    return todayEnd;
                case "**CURDAY":
                case "CURDAY":
                    //today, end of day
                    return todayEnd;
                case "**CURWEK":
                case "CURWEK":
                    //Saturday of this week, end of day
                    return todayEnd.AddDays(-1 * (int)now.DayOfWeek).AddDays(6);
                case "**CURMON":
                case "CURMON":
                    //last day of this month, end of day
                    return new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 23, 59, 59);
                case "**PREDAY":
                case "PREDAY":
                    //Yesterday, end of day
                    return todayEnd.AddDays(-1);
                case "**PREWEK":
                case "PREWEK":
                    //Saturday of last week, end of day
                    return todayEnd.AddDays(-1 * (int)now.DayOfWeek - 7).AddDays(6);
                case "**PREMON":
                case "PREMON":
                    //last day of last month, end of day
                    DateTime previousMonth = todayEnd.AddMonths(-1);
                    return new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month), 23, 59, 59);
            }
            //For this to work correctly - there must be a default
            return todayEnd;
        }





        /// <summary>
        /// Start counterpart of GetDateEndFromKeyword, always 00:00:00 local time, with the same
        /// keyword matching and today as fallback.
        /// </summary>
        public static DateTime GetDateStartFromKeyword(string BRABEVIOKeyword)
        {
            DateTime now = DateTime.Now;
            DateTime todayStart = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            //don't case sensitize this please
            switch (BRABEVIOKeyword.ToUpper())
            {
                case "**RNDATE":
                case "RNDATE":
                case "RUNDATE":
                    //today, start at 00:00:00
                    return todayStart;
                case "**CURDAY":
                case "CURDAY":
                    //today, start at 00:00:00
                    return todayStart;
                case "**CURWEK":
                case "CURWEK":
                    //most recent Sunday, start at 00:00:00
                    return todayStart.AddDays(-1 * (int)now.DayOfWeek);
                case "**CURMON":
                case "CURMON":
                    //First of the month, start at 00:00:00
                    return new DateTime(now.Year, now.Month, 1, 0, 0, 0);
                case "**PREDAY":
                case "PREDAY":
                    //Yesterday, start at 00:00:00
                    return todayStart.AddDays(-1);
                case "**PREWEK":
                case "PREWEK":
                    //Sunday of last week, start at 00:00:00
                    return todayStart.AddDays(-1 * (int)now.DayOfWeek - 7);
                case "**PREMON":
                case "PREMON":
                    //A month ago 1st, start with 00:00:00
                    return new DateTime(now.Year, now.Month, 1, 0, 0, 0).AddMonths(-1);

            }
            //For this to work correctly - there must be a default
            return todayStart;
        }





        public static void GetDateRangeFromKeyword(string BRABEVIOKeyword, out DateTime dateStart, out DateTime dateEnd)
        {
            // Validating here keeps the today fallback in the two helpers unreachable through this
            // method.
            if (!BRABEVIODate.IsValidKeyword(BRABEVIOKeyword))
            {
                throw new ArgumentException("Invalid BRABEVIO date keyword '" + BRABEVIOKeyword + "' specified");
            }

            dateStart = GetDateStartFromKeyword(BRABEVIOKeyword);
            dateEnd = GetDateEndFromKeyword(BRABEVIOKeyword);

        }


        /// <summary>
        /// This list must match the cases in both Get...FromKeyword methods; a keyword handled
        /// there but missing here is rejected.
        /// </summary>
        public static bool IsValidKeyword(string BRABEVIOKeyword)
        {
            //don't case sensitize this please.
            switch (BRABEVIOKeyword.ToUpper())
            {
                case "RNDATE":
                case "**RNDATE":
                case "RUNDATE":
                case "**CURDAY":
                case "CURDAY":
                case "CURWEK":
                case "**CURWEK":
                case "CURMON":
                case "**CURMON":
                case "PREDAY":
                case "**PREDAY":
                case "PREWEK":
                case "**PREWEK":
                case "PREMON":
                case "**PREMON":
                    return true;
                default:
                    return false;
            }
        }


        public static string FormatDateUS(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd");
        }


        //Parse a US format date and associateds cimskeywords
        public static void ParseDate(string dateOrKeyword, out DateTime dateRangeStart, out DateTime dateRangeEnd)
        {
            if (BRABEVIODate.IsValidKeyword(dateOrKeyword))
            {
                BRABEVIODate.GetDateRangeFromKeyword(dateOrKeyword, out dateRangeStart, out dateRangeEnd);
            }
            else
            {
                CultureInfo enUsCulture = new CultureInfo("en-US");
                // A literal gives a range whose start and end are both midnight of that date; a
                // malformed value throws FormatException.
                dateRangeStart = DateTime.ParseExact(dateOrKeyword, "yyyyMMdd", enUsCulture);
                dateRangeEnd = dateRangeStart;
            }
        }
    }



}
