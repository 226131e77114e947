/*
 * Appends timestamped lines to the text file Path/Filename.txt. The backing fields are static, so
 * every Log instance shares one file and one set of settings even though the properties are per
 * instance. Initialize creates the folder and recreates the file with a header, replacing earlier
 * contents. Write reopens the file for each line and calls Initialize again once at least two
 * whole days have passed since the last start. File errors in either method are caught and
 * ignored.
 */
using System;
using System.IO;
using System.Web;

namespace Utility.Logging
{
    public class Log
    {
        private static bool enableLog = true;
        public bool EnableLog
        {
            get { return enableLog; }
            set { enableLog = value; }
        }

        private static string path = "";
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private static string filename = "";
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Stays at DateTime.MinValue until Initialize runs, so a first Write with no earlier
        /// Initialize starts a new file.
        /// </summary>
        private static DateTime dtLogStart;

        public void Initialize()
        {
            if (enableLog == true)
            {
                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    dtLogStart = DateTime.Now;
                    
                    StreamWriter sw = File.CreateText(System.IO.Path.Combine(path, filename + ".txt"));
                    sw.WriteLine("God is.");
                    sw.WriteLine("Log started at: " + string.Format("{0:F}", dtLogStart));
                    sw.Close();
                }
                catch { }
            }
        }
        public void Write(string strLogMessage)
        {
            DateTime dt = DateTime.Now;

            // TimeSpan.Days counts whole days, so this is true only from two full days after
            // dtLogStart.
            if ((dt - dtLogStart).Days > 1)
            {
                Initialize();
            }


            if (enableLog == true)
            {
                try
                {
				    StreamWriter sw = File.AppendText(System.IO.Path.Combine(path, filename + ".txt"));
                    sw.WriteLine(string.Format("{0:F}: {1}", dt, strLogMessage));
				    sw.Close();
                }
                catch { }
            }
        }
    }
}
