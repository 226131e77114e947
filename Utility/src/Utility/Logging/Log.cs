using System;
using System.IO;				// for log file access
using System.Web;
using System.Security;

namespace Utility.Logging
{
	/// <summary>
	/// Writes messages to a text log file
	/// </summary>
	public class Log
	{
		#region constants

		#endregion
		#region fields

		/// <summary>
		/// The fields are static, so all Log instances write to the same file.
		/// </summary>
		static DateTime dtLogStart;
		static bool enableLog = true;
		static string path = "";
		static string filename = "";

		#endregion
		#region properties

		public bool EnableLog
		{
			get { return enableLog; }
			set { enableLog = value; }
		}
	
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		#endregion
		#region methods

		public void Initialize()
		{
			if(enableLog)
			{
				// try to create log file, give up if it does not work
				try
				{
					// make sure the directory is there
					if(!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}

					// remember the start time to keep track of when dates come around
					dtLogStart = DateTime.Now;

					// CreateText overwrites any existing file, so each restart discards earlier
					// entries.
					using (StreamWriter logFile = File.CreateText(System.IO.Path.Combine(path, filename + ".txt")))
					{
						logFile.WriteLine("God is.");
						logFile.WriteLine("Log started at: "
											+ dtLogStart.ToString("F"));
						logFile.Close();
					}
				}
				catch
				{
				}
			}
		}

		public void Write(string strLogMessage)
		{
			DateTime dtNow = DateTime.Now;

			// check the date, if it's more than 1 day since this log was initialized,
			// start the log again
			TimeSpan ts = dtNow - dtLogStart;
			// Without Initialize, dtLogStart is DateTime.MinValue, so the first Write calls it.
			// Otherwise the restart happens only after two whole days.
			if(ts.Days > 1)
			{
				Initialize();
			}

			// check if logging is on, skip if it is not
			if(enableLog)
			{
				// Write failures are ignored and the message is lost.
				try
				{
					// AppendText creates the file if it does not exist
					using (StreamWriter logFile = File.AppendText(System.IO.Path.Combine(path, filename + ".txt")))
					{
						logFile.WriteLine(string.Format("{0:F}: {1}", dtNow, strLogMessage));
						logFile.Close();
					}
				}
				catch(SecurityException ex_security)
				{
				}
				catch(Exception e)
				{
				}
			}
		}

		#endregion
	}
}
