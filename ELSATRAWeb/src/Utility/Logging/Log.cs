/*
 * Writes timestamped lines to one text file at Path/Filename.txt and starts it afresh once it is
 * more than three days old. Initialize creates the folder and writes a header. Write calls
 * Initialize again when the file is missing or old, then appends the message. Every file error
 * inside the try blocks is swallowed, so a failed write is silently lost.
 */
using System;

namespace Utility.Logging
{
    public class Log
    {
        /// <summary>
        /// When false, neither Initialize nor Write touches the file.
        /// </summary>
        private bool enableLog = true;

        private string path = "";

        private string filename = "";

        private DateTime dtLogStart ;

        private string deviceID = string.Empty;

        /// <summary>
        /// Path and Filename should be set before the first call, since the file name is built from
        /// them each time.
        /// </summary>
        public void Initialize()
        {
            if (enableLog)
            {
                try
                {
                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(path);
                    System.IO.StreamWriter swLog;

                    // Set on each call, so it marks the latest start of the current file.
                    dtLogStart = DateTime.Now;

                    string NomeLog = System.IO.Path.Combine(path, filename + ".txt") ;
                 
                    // A missing file or one created over three days ago is truncated by
                    // CreateText, the old one dated anew, since truncating keeps its creation time;
                    // otherwise the new lines are appended.
                    if (!System.IO.File.Exists(NomeLog ))
                        swLog = System.IO.File.CreateText(NomeLog);
                    else if (System.IO.File.GetCreationTimeUtc(NomeLog).AddDays(3) < DateTime.UtcNow)
                    {
                        System.IO.File.SetCreationTimeUtc(NomeLog, DateTime.UtcNow);
                        swLog = System.IO.File.CreateText(NomeLog);
                    }
                    else
                        swLog = System.IO.File.AppendText(NomeLog);


                    swLog.WriteLine("God is love.");
                  

                    swLog.WriteLine("Log started at: " + string.Format("{0:F}", dtLogStart));
                    swLog.Close();
                }
                catch { }
            }
        }

        public void Write(string strLogMessage)
        {
            DateTime dtCurrent = DateTime.Now;

            string NomeLog = System.IO.Path.Combine(path, filename + ".txt");

            // For a missing file GetCreationTimeUtc returns a time in 1601, so the first test also
            // catches that case. Either way, Initialize restarts or creates the file before the
            // append.
            if (System.IO.File.GetCreationTimeUtc(NomeLog).AddDays(3) < DateTime.UtcNow || !System.IO.File.Exists(NomeLog))
                Initialize();

            if (enableLog)
            {
                try
                {

                    System.IO.StreamWriter swLog = System.IO.File.AppendText(NomeLog);
                    // Prefixes each line with the current culture's full date and time pattern
                    // ({0:F}).
                    swLog.WriteLine(string.Format("{0:F}: {1}", dtCurrent, strLogMessage));
                    swLog.Close();
                }
                catch { }
            }
        }

        public bool EnableLog
        {
            get
            {
                return enableLog;
            }
            set
            {
                enableLog = value;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }


        public string DeviceID
        {
            get
            {
                return deviceID;
            }
            set
            {
                deviceID = value;
            }
        }

    }
}
