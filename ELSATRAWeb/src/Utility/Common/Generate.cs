/*
 * Builds short codes: random strings of digits and capital letters, and a code made from the month
 * and two-digit year, each passed through Conversion.ConvertToBase36.
 */
using System;
using System.Linq;
using System.Text;

namespace Utility.Common
{
    public static class Generate
    {
        /// <summary>
        /// Each character picks a value from 0 to 35, since NextDouble stays below 1. Values 0-9
        /// map to '0'-'9' and 10-35 map to 'A'-'Z', so 12 gives 12+65-10 = 77, which is 'M'. A zero
        /// or negative digits count returns an empty string.
        /// </summary>
        public static string RandomAlphaNumeric(int digits)
        {
            StringBuilder strRandom = new StringBuilder();
            Random randNum = new Random();
            for (int i = 0; i < digits; i++)
            {
                char digit;
                int randomInt = Convert.ToInt32(Math.Floor(36 * randNum.NextDouble()));

                if (randomInt < 10)
                {
                    digit = Convert.ToChar(randomInt + 48); // Random number 0 - 9
                }
                else
                {
                    digit = Convert.ToChar(randomInt + 65 - 10); // Random character A - Z
                }
                strRandom.Append(digit);
                // Pauses 10 ms per character, so a call lasts at least digits × 10 ms.
                System.Threading.Thread.Sleep(10);
            }
            return strRandom.ToString();
        }

        public static string DateCode()
        {
            DateTime dt = DateTime.Now;
            string an = Conversion.ConvertToBase36(string.Format("{0}", dt.ToString("MM")));
            string bn = Conversion.ConvertToBase36(string.Format("{0}", dt.ToString("yy")));
            return string.Format("{0}{1}", an, bn);
        }

        public static string  DateCode(DateTime currentDT)
        {
            string an = Conversion.ConvertToBase36(string.Format("{0}", currentDT.ToString("MM")));
            string bn = Conversion.ConvertToBase36(string.Format("{0}", currentDT.ToString("yy")));
            return string.Format("{0}{1}", an, bn);
        }
        
    }
}
