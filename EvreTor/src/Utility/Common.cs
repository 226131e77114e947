/*
 * Converts single values to and from base-36 digits written 0-9 then A-Z, and builds random
 * strings from the same 36 characters using the cryptographic random number generator.
 */
using System;

namespace Utility
{
    public static class Common
    {
        /// <summary>
        /// Returns one digit only: values above 35 are reduced modulo 36, so "40" gives "4", and
        /// "11" gives "B" (11 - 10 + 65 is code 66). Text that is not a number, or a negative
        /// number, makes a conversion throw and returns null.
        /// </summary>
        public static string ConvertToBase36(string strValue)
        {
            char cConvertedValue;
            try
            {
                if (Convert.ToInt16(strValue) > 35)
                {
                    strValue = (Convert.ToInt16(strValue) % 36).ToString();
                }

                if (Convert.ToByte(strValue) < 10)
                {
                    return Convert.ToByte(strValue).ToString();
                }

                cConvertedValue = Convert.ToChar((Convert.ToByte(strValue) - 10) + 65);
            }
            catch
            {
                return null;
            }

            return cConvertedValue.ToString();
        }

        /// <summary>
        /// Inverse of one digit of ConvertToBase36: 'B' gives 66 - 65 + 10 = 11, '7' gives 7, and
        /// any character below '0' gives 0.
        /// </summary>
        public static int ConvertFromBase36(char c)
        {
            int cInt = (int)c;

            //Assumes char passed is either a capital alphabet or numeric only
            if (cInt >= 65)
            {
                //alphabet
                return (cInt - 65 + 10);
            }
            else if (cInt >= 48)
            {
                return (cInt - 48);
            }
            else
            {
                return 0;   
            }
        }

        #region RandomAlphaNumberGenerator
        /// <summary>
        /// Each character takes four fresh random bytes, reduces them modulo 36 and maps the result
        /// like ConvertToBase36. A digits value of zero or less returns an empty string.
        /// </summary>
        public static string RandomAlphaNumeric(int digits)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            char ch; 
            int num; 
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                for(int i=0;i<digits;i++)
                { 
                    random.GetBytes(buffer);
                    num = (int)(BitConverter.ToUInt32(buffer, 0) % 36);
                    if (num < 10)
                    {
                        ch = Convert.ToChar(num + 48);
                    }
                    else
                    {
                        ch = Convert.ToChar((num - 10) + 65);
                    }
                    
                    builder.Append(ch); 
                } 
            }
            return builder.ToString(); 
        }


        #endregion
    }
}
