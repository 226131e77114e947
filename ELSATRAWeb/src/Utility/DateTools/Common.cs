/*
 * Converts a DateTime to a Julian day number that includes the fraction of the day, rounded to
 * five decimal places.
 */
using System;

namespace Utility.DateTools
{
    public static class Common
    {

        /// <summary>
        /// Trace for 2000-01-01 12:00:00: January counts as month 14 of 1999. Then F = 730134 + 428
        /// + 1 + 1720995 = 2451558, and the Gregorian correction gives 2451558 + 2 - 19 + 4 =
        /// 2451545. Noon adds 0, so the result is 2451545.0.
        /// </summary>
        public static double ConvertDateToJulian(DateTime dt)
        {
            int fYear = Convert.ToInt16(String.Format("{0:yyyy}", dt));
            int fMonth = Convert.ToInt16(String.Format("{0:%M}", dt));
            int fDay = Convert.ToInt16(String.Format("{0:%d}", dt));
            int fHour = Convert.ToInt16(String.Format("{0:%H}", dt));
            int fMin = Convert.ToInt16(String.Format("{0:%m}", dt));
            int fSec = Convert.ToInt16(String.Format("{0:%s}", dt));
            double YEAR, E, F, G, ut, day;

            if (fMonth > 2)
            {
                YEAR = fYear;
                E = fMonth + 1;
            }
            else
            {
                YEAR = fYear - 1;
                E = fMonth + 13;
            }
            F = Math.Floor(Math.Floor(365.25 * YEAR) + Math.Floor(30.6001 * E) + fDay + 1720995.0);
            // Encodes 15 October 1582 with 31-day months and 372-day years, matching the test
            // below; the value is 588829.
            int IGREG = 15 + 31 * (10 + 12 * 1582);
            if (((((31.0 * fMonth) + (372.0 * fYear) + fDay) >= IGREG))) 	// test whether to change to Gregorian Calendar
            {
                G = Math.Floor(.01 * YEAR);
                F = F + 2 - G + Math.Floor(.25 * G);
            }
            // Julian days start at noon, so hours before 12 borrow one day from F.
            ut = (fHour / 24.00 - 0.5);
            if ((ut < 0))
            {
                ut = ut + 1;
                F = F - 1;
            }
            day = ut + (fMin + fSec / 60.0) / 60.0 / 24.0;
            day = (F + day) * 100000;
            F = Math.Floor(day);
            if ((day - F > 0.5))
            {
                F = F + 1.0;
            }

            return F / 100000.0;
        }
    }
}
