/*
 * Holds the program-wide logger and a set of byte status and error codes, plus a plain holder for
 * one device's details. Global.Initialize points the shared logger and the framework
 * "DataDirectory" setting at a folder under the common application-data area, so it needs to run
 * before anything writes to the log. ConnectionStructure is filled row by row by
 * DataConnection.GetDeviceDetails and read by DataConnection.UpdateDeviceList, which writes its
 * fields back to the DeviceList table.
 */
using System;

namespace SeltaTra
{
    class Global
    {
        #region Constants
        /// <summary>
        /// Upper bound for device IDs: DataConnection.GetNextAvailDeviceID searches only 0 to 24
        /// for a free ID.
        /// </summary>
        public const int MAX_DEVICES = 25;
        #endregion Constants

        #region Member Variables
        /// <summary>
        /// One logger shared by every class in the program; Initialize sets its enabled flag, path
        /// and file name.
        /// </summary>
        public static Utility.Logging.Log LogEntry = new Utility.Logging.Log();
        private static string LogFilename = "EvreTorConfiguration";

        public static string AVBOXCONTROLS_DOMAIN        = "mediacontrol.example";
        /// <summary>
        /// These codes are static fields, not constants, so any code can change them at runtime.
        /// They fall in ranges: states 0 to 3, activation errors 16 to 21, ping errors 32 to 38,
        /// alerts 160 to 164 and database errors 224 to 228, with 84, 100 and 255 outside those
        /// groups.
        /// </summary>
        public static byte   STATUS_INACTIVE= 0;
        public static byte   STATUS_ACTIVE  = 1;
        public static byte   STATUS_ALERT   = 2;
        public static byte   STATUS_DISABLED= 3;
        public static byte   ERR_ACTIVATION_KEY_INVALID = 16;
        public static byte   ERR_ACTIVATION_KEY_IN_USE  = 17;
        public static byte   ERR_ACTIVATION_KEY_ALERT   = 18;
        public static byte   ERR_ACTIVATION_KEY_DISABLED= 19;
        public static byte   ERR_ACTIVATION_INVALID_PARAM = 20;
        public static byte   ERR_ACTIVATION_DATE_ERR      = 21;
        public static byte   ERR_PING_KEY_INVALID = 32;
        public static byte   ERR_PING_KEY_IN_USE  = 33;
        public static byte   ERR_PING_KEY_ALERT   = 34;
        public static byte   ERR_PING_KEY_DISABLED= 35;
        public static byte   ERR_PING_INVALID_PARAM = 36;
        public static byte   ERR_PING_DATE_ERR      = 37;
        public static byte   ERR_PING_REG_MISMATCH  = 38;
        public static byte   ERR_ALERT_LOCAL_SERVER_DATE = 160;
        public static byte   ERR_ALERT_LAST_UPDATE = 161;
        public static byte   ERR_ALERT_IP          = 162;
        public static byte   ERR_ALERT_HWID        = 163;
        public static byte   ERR_ALERT_SWID        = 164;
        public static byte   ERR_ERROR_DB_USERS = 224;
        public static byte   ERR_ERROR_DB_DEALERS= 225;
        public static byte   ERR_ERROR_DB_LICENSES= 226;
        public static byte   ERR_ERROR_DB_IP = 227;
        public static byte   ERR_ERROR_DB_UPDATES= 228;
        public static byte STATUS_LOCAL_ACTIVATION_INVALID_PARAM = 84;
        public static byte STATUS_LOCAL_PING_INVALID_PARAM = 100;
        public static byte   STATUS_TEST    = 255;
        #endregion Member Variables


        #region Methods
        /// <summary>
        /// The folder is the common application-data folder plus two fixed names; on Windows this
        /// is usually C:\ProgramData\ELSATRA\ELSATRA Server.
        /// </summary>
        public static void Initialize( )
        {
            //  The base path of the file system.  This means that the application treats 
            //  the  designated directory as a read/write area, rather than treating the
            //  installed directory as a read/write area (which may not be permitted by 
            //  the OS, if, for example, the program is installed under "Program Files"
            //    - in the USA and UK, this is normally "C:\Program Files" 


            string Directory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                                "ELSATRA", "ELSATRA Server");

            // The framework substitutes this value for |DataDirectory| in connection strings. A
            // connection string that uses that token resolves here only if this runs before the
            // first connection opens.
            AppDomain.CurrentDomain.SetData("DataDirectory", Directory);

            // Log files go to a Logs subfolder of the same data directory, under the name held in
            // LogFilename.
            Global.LogEntry.EnableLog = true;
            Global.LogEntry.Path = System.IO.Path.Combine(Directory, "Logs");
            Global.LogEntry.Filename = LogFilename;
            Global.LogEntry.Initialize();
        }
        #endregion Methods
    }
    #region ConnectionStructure
    /// <summary>
    /// Represents the client connection information
    /// </summary>
    public class ConnectionStructure
    {
        #region Constants

        #endregion Constants

        #region Member Variables
        /// <summary>
        /// 0xff (255) is the "no ID yet" value: DataConnection.UpdateDeviceList treats a structure
        /// still holding it as a new device and assigns the next free ID.
        /// </summary>
        byte        deviceID                = 0xff;
        /// <summary>
        /// "??" marks a text field not filled from the database. A failed GetDeviceDetails lookup
        /// hands back a fresh instance with these defaults.
        /// </summary>
        string      deviceName              = "??";
        string      deviceFriendlyname      = "";
        string      deviceLocation          = "??";
        string      deviceDescription       = "??";
        string      deviceIP                = "??";
        string      deviceType              = "??";
        string      deviceCapabilities      = "??";
        bool        deviceEventsEnabled     = false;
        /// <summary>
        /// Only GetDeviceDetails sets this, and only when it matched the device by its DeviceID
        /// column.
        /// </summary>
        bool        deviceRegistered        = false;
        int         timerTicks              = 0;
        #endregion Member Variables


        public ConnectionStructure()
        {

        }

        #region Accessors

        public byte DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }
        public string DeviceFriendlyname
        {
            get { return deviceFriendlyname; }
            set { deviceFriendlyname = value; }
        }
        public string DeviceLocation
        {
            get { return deviceLocation; }
            set { deviceLocation = value; }
        }
        public string DeviceDescription
        {
            get { return deviceDescription; }
            set { deviceDescription = value; }
        }
        public string DeviceIP
        {
            get { return deviceIP; }
            set { deviceIP = value; }
        }
        public string DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
        public string DeviceCapabilities
        {
            get { return deviceCapabilities; }
            set { deviceCapabilities = value; }
        }
        public bool DeviceEventsEnabled
        {
            get { return deviceEventsEnabled; }
            set { deviceEventsEnabled = value; }
        }
        public bool DeviceRegistered
        {
            get { return deviceRegistered; }
            set { deviceRegistered = value; }
        }
        public int TimerTicks
        {
            get { return timerTicks; }
            set { timerTicks = value; }
        }
        #endregion Accessors
    }
    #endregion ConnectionStructure
}
