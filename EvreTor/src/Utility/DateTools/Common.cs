/*
 * Converts a DateTime to an astronomical Julian Day number, with the time of day as a fraction
 * rounded to five decimal places; the calendar fields are read as given and milliseconds are
 * ignored.
 */
using System;

namespace Utility.DateTools
{
    public static class Common
    {
        /// <summary>
        /// January and February count as months 13 and 14 of the previous year. For 2000-01-01
        /// 12:00:00, yearx is 1999 and monthx is 14, giving 730134 + 428 + 1 + 1720995 = 2451558.
        /// The century correction then adds 2 - 19 + 4, and the zero time fraction leaves
        /// 2451545.0.
        /// </summary>
        public static double ConvertDateToJulian(DateTime dt)
        {
            int year = dt.Year;//year
            int month = dt.Month;//month
            int day = dt.Day;//day
            int hour = dt.Hour;//hour
            int minute = dt.Minute;//minute
            int second = dt.Second;//second

            double yearx;
            double monthx;
            double tempDouble;
            if (month > 2)
            {
                yearx = year; //as is
                monthx = (month + 1);
            }
            else
            {
                yearx = year - 1;
                monthx = (month + 13);
            }
            double tempJulian = Math.Floor(Math.Floor(365.25 * yearx) + Math.Floor(30.6001 * monthx) + day + 1720995);
            int IGREG = 588829;
            if ((day + 31 * (month + 12 * year)) >= IGREG)
            {
                tempDouble = Math.Floor((0.01 * yearx));
                tempJulian = tempJulian + 2 - tempDouble + Math.Floor(0.25 * tempDouble);
            }
            // Julian days start at noon, so midnight gives -0.5, which becomes 0.5 of the previous
            // day number: 2000-01-01 00:00:00 yields 2451544.5.
            double tempFrac = (hour / 24.0) - 0.5;
            if (tempFrac < 0.0)
            {
                tempFrac += 1.0; tempJulian -= 1;
            }
            tempFrac = tempFrac + (minute + (second / 60.0)) / 60.0 / 24.0;
            // Rounds to five decimals by scaling by 100000, flooring, and adding one when the
            // remainder exceeds one half.
            double tempdJulian = (tempJulian + tempFrac) * 100000.0;
            double tempLong = Math.Floor(tempdJulian);
            if ((tempdJulian - tempLong) > 0.5)
            {
                tempLong += 1.0;
            }
            return tempLong / 100000.0;
        }
    }
}
