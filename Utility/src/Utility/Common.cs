using System;

using Microsoft.Win32;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Net.Mail;
using System.Windows.Forms;
using System.DirectoryServices;

/*
 * Utility.Common
 *
 * Helper functions and methods to help
 * me for common tasks in applications.
 * 
 * No. 1 helper: convert an integer to
 * its base 36 representation
 * No. 2 helper: generate a RANDOM number
 * and convert that to base 36
 */
namespace Utility
{
	/// <summary>
	/// Provides various helper functions and methods for
	/// some common tasks dealing with ELSATRA.NET
	/// </summary>
	public static class Common
	{
		#region constants and enumerations

		#endregion
		#region fields

		#endregion
		#region properties

		#endregion
		#region methods

		/// <summary>
		/// Turns a decimal string into one base 36 digit. Values over 35 are reduced modulo 36, so
		/// "40" gives "4" and "47" gives "B". Negative, non-numeric or out-of-range input makes a
		/// conversion throw, and null is returned.
		/// </summary>
		public static string ConvertToBase36(string strValue)
		{
			try
			{
				//first convert base10 to base 36
				if(Convert.ToInt16(strValue) > 35)
					strValue = (Convert.ToInt16(strValue) % 36).ToString();

				if(Convert.ToByte(strValue) < 10)
					return Convert.ToByte(strValue).ToString();

				// 10 maps to 'A' and 35 maps to 'Z'.
				return Convert.ToChar((Convert.ToByte(strValue) - 10) + 'A').ToString();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Convert a base 36 character to its numeric equivalent
		/// </summary>
		public static int ConvertFromBase36(char c)
		{
			// Expects digits or uppercase letters. Characters below '0' give 0, and lowercase
			// letters give values above 35.
			int value = c;

			if(value >= 'A')
				return (value - 'A') + 10;

			if(value >= '0')
				return value - '0';

			return 0;
		}

		public static string RandomAlphaNumeric(int digits)
		{
			Random randObj = new Random();
			StringBuilder newRef = new StringBuilder();

			// Zero or negative digits returns an empty string.
			for(int d = 0; d <= (digits - 1); d++)
			{
				char token;
				int fvRandom;

				// generate alphanumeric character
				fvRandom = Convert.ToInt32(Math.Floor(36 * randObj.NextDouble()));
				// NextDouble is below 1, so fvRandom is always between 0 and 35.
				if(fvRandom < 10)
				{
					// number 0 to 9 requested
					token = Convert.ToChar(fvRandom + '0');
				}
				else
				{
					// letter A to Z requested
					token = Convert.ToChar((fvRandom - 10) + 'A');
				}
				newRef.Append(token);

				//pause the thread a little
				System.Threading.Thread.Sleep(10);
			}
			return newRef.ToString();
		}

		/// <summary>
		/// Returns the message text that IISVirtualRoot reports through its out parameter.
		/// </summary>
		public static string DeleteVDir(string metabasePath,
										string vDirName,
										string physicalPath)
		{
			//delete virtual directory
			System.EnterpriseServices.Internal.IISVirtualRoot vDirDelete =
				new System.EnterpriseServices.Internal.IISVirtualRoot();

			string hResult;
			vDirDelete.Delete(metabasePath,
							  @"x:\thisisadummy\directorycreatedby\avboxsothereal\directorywontbedeleted",
							  vDirName,
							  out hResult);
			return hResult;
		}

		/// <summary>
		/// Create a virtual directory on IIS
		/// </summary>
		public static string CreateVDir(string metabasePath,
										string vDirName,
										string physicalPath)
		{
			//create virtual directory
			System.EnterpriseServices.Internal.IISVirtualRoot vDirCreate =
				new System.EnterpriseServices.Internal.IISVirtualRoot();

			string hResult;
			vDirCreate.Create(metabasePath,
							  physicalPath,
							  vDirName,
							  out hResult);
			return hResult;
		}
		#endregion
	}
}
