/*
 * Maps small integers to single base-36 digits and back, turns a bool into 0 or 1, and replaces
 * the character at one position in a string. The base-36 encoders reduce values above 35 modulo 36
 * and return null when a conversion fails.
 */
using System;
using System.Linq;
using System.Web;

namespace Utility.Common
{
    public static class Conversion
    {
        public static string ConvertToBase36(int intValue)
        {
            try
            {
                // Negative values skip this reduction, and Convert.ToByte then throws, so they
                // return null.
                if (intValue > 35)
                {
                    intValue = intValue % 36;
                }

                if (intValue < 10)
                {
                    return System.Convert.ToByte(intValue).ToString();
                }
                else
                {
                    // Values 10 to 35 map to 'A' to 'Z'. For example, 40 becomes 4 and returns
                    // "4", and 11 returns "B".
                    return System.Convert.ToChar(intValue - 10 + 65).ToString();
                }
            }
            catch
            {
                return null;
            }
        }

        public static string ConvertToBase36(string strValue)
        {
            try
            {
                // The string is parsed as Int16, so non-numeric text or values outside its range
                // throw and return null.
                if (System.Convert.ToInt16(strValue) > 35)
                {
                    strValue = (System.Convert.ToInt16(strValue) % 36).ToString();
                }

                if (System.Convert.ToByte(strValue) < 10)
                {
                    return System.Convert.ToByte(strValue).ToString();
                }
                else
                {
                    return System.Convert.ToChar(System.Convert.ToByte(strValue) - 10 + 65).ToString();
                }
            }
            catch
            {
                return null;
            }
        }
        public static int ConvertFromBase36(char c) {
            int i = (int)c;
            // Only '0' to '9' and 'A' to 'Z' give digits 0 to 35. Lowercase letters give larger
            // values, such as 42 for 'a', and characters below '0' give 0.
            if (i >= 65) {
                return i - 65 + 10;
            } else if (i >= 48) {
                return i - 48;
            } else {
                return 0;
            }
        }
        public static int ConvertBoolToInt(bool bVal)
        {
            if (bVal == false)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        public static string ReplaceCharPosition(string strString, int intPos, string strNewChar)
        {
            // A negative position never matches any index, so the input is copied unchanged. A
            // longer strNewChar lengthens the result.
            if (intPos >= strString.Length)
            {
                return strString;
            }

            System.Text.StringBuilder strReturn = new System.Text.StringBuilder();

            for (int intIndex = 0; intIndex < strString.Length; intIndex++)
            {
                if (intIndex == intPos)
                {
                    strReturn.Append(strNewChar);
                }
                else
                {
                    strReturn.Append(strString[intIndex]);
                }
            }
            return strReturn.ToString();
        }
    }
}
