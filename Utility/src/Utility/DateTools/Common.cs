/*
 * Converts a DateTime to a Julian date with a day fraction, rounded to five decimal places.
 * January and February count as months 13 and 14 of the previous year, and a Gregorian correction
 * applies from 15 October 1582 on.
 */
using System;
using System.Web;

namespace Utility.DateTools
{
	public static class Common
	{
		public static double ConvertDateToJulian(DateTime dt)
		{
			double aD;
			int y = dt.Year;
			int m = dt.Month;
			int d = dt.Day;
			int hh = dt.Hour;
			int mm = dt.Minute;
			int ss = dt.Second;
			double a;
			double aY;
			double aM;

			if(m > 2)
			{
				aY = y;
				aM = m + 1;
			}
			else
			{
				aY = y - 1;
				aM = m + 13;
			}

			double julianDate = Math.Floor((Math.Floor(365.25 * aY) +
											Math.Floor(30.6001 * aM) +
											d + 1720995.0));
			int IGREG = (15 + 31 * (10 + 12 * 1582));        //Gregorian Calendar adopted Oct. 15, 1582

			if((d + 31 * (m + 12 * y)) >= IGREG)          //change over to Gregorian calendar
			{
				a = Math.Floor(0.01 * aY);
				julianDate = julianDate + 2 - a + Math.Floor(0.25 * a);
			}

			// Julian days begin at noon, so 06:00 gives -0.25, which becomes 0.75 of the previous
			// day.
			aD = (hh / 24.00) - 0.5;
			if(aD < 0.00)
			{
				aD = aD + 1.000;
				julianDate = julianDate - 1;
			}
			double julianTime = aD + ((mm + ss / 60.00) / 60.00) / 24.00;
			double rsl = (julianDate + julianTime) * 100000.00;
			double lsl = Math.Floor(rsl);
			// Only a remainder above one half rounds up; exactly half rounds down.
			if((rsl - lsl) > 0.500)
				lsl = lsl + 1;

			return (lsl / 100000.00);
		}
	}
}
