/*
 * Holds a server's process-wide settings, startup steps, per-connection record and media details.
 * Global keeps static settings, status byte codes, the shared log and the database link. Its
 * Initialize method sets the data folder, configures the log, and resolves the web server address
 * from an ini file or the registry. It then builds the start URL and ping instance ID, creates the
 * DataConnection and loads its device list, and creates the shared MediaInfo. VideoInfo and
 * AudioInfo read Global._selectedMedia.Info in their field initializers, so a
 * NullReferenceException is thrown if either is created while _selectedMedia is still null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using Utility.Logging;
using System.Management;

using AVBOXTCPServer;
using EvreTor;

namespace EvreTor
{
    #region Floating windows classes and structures
    /// <summary>
    /// Static holder for shared state. Initialize must run before WEBSERVER_START_URL,
    /// WEBSERVER_PING_INSTANCE_ID, DBlink and _selectedMedia hold their working values.
    /// </summary>
    class Global
    {
        public const string REG_KEY = @"SOFTWARE\ELSATRA\ELSATRA Server";
        public const string LOGFILENAME = "EvreTor";
        public const int REQ_SEQ_START = 1;
        public const int MAX_SEQUENCE = 25;

        public static string AVBOXCONTROLS_DOMAIN = "device-hub.example";
        public static string MYAVBOX_DOMAIN = "user-portal.example";
        public static string AVBOXWS_DOMAIN = "localhost";

        /// <summary>
        /// These URLs are built once by the static field initializers, which run in textual order,
        /// so they use the domain value declared above. Assigning AVBOXCONTROLS_DOMAIN later does
        /// not rebuild them.
        /// </summary>
        public static string SEND_WEBSERVER_LAN_IP_URL = "http://" + AVBOXCONTROLS_DOMAIN + "/ping/StoreWebServerLocalIP.aspx";
        public static string PING_URL = "http://" + AVBOXCONTROLS_DOMAIN + "/ping/Default.aspx";
        public static string GET_WEBSERVER_LAN_IP_URL = "http://" + AVBOXCONTROLS_DOMAIN + "/ping/GetWebServerLocalIP.aspx";

        /// <summary>
        /// Empty until CheckCreateConfigFile fills it with a bare host or "host/vdir". If that
        /// method returns without an exception, the value is never empty.
        /// </summary>
        public static string WEBSERVER_LAN_IP = "";
        public static string WEBSERVER_LAN_VDIR = "";
       
        public static string WEBSERVER_START_PATH = "AppStart.aspx?Device=ELSATRA&AppID=";
        /// <summary>
        /// The initial value points at localhost. Initialize overwrites it using WEBSERVER_LAN_IP.
        /// </summary>
        public static string WEBSERVER_START_URL = "http://" + AVBOXWS_DOMAIN + "/" + WEBSERVER_START_PATH;
        /// <summary>
        /// Set in Initialize to the start URL followed by five random alphanumeric characters.
        /// </summary>
        public static string WEBSERVER_PING_INSTANCE_ID = "";

        public static bool bLocalWebServerStarted = false;

        public static string ProductKey;
        public static string LastUpdate;
        public static string Product_Users;
        public static string Product_Devices;
        public static string Product_Expiration;
        public static string StatusCode;
        public static Version AppVersion = new Version();
        public static int intMaxDevices = 0;
        public static bool bWebCapable = false;
        public static ArrayList alDBDeviceList;

        public static Utility.Logging.Log LogEntry = new Utility.Logging.Log();

        // STATUS CODES
        public static byte STATUS_INACTIVE = 0x00;
        /// <summary>
        /// The codes are grouped by their high hex digit: 0x0_ general status, 0x1_ activation,
        /// 0x2_ ping, 0xE_ database, and 0x5_ and 0x6_ local. STATUS_TEST uses 0xFF.
        /// </summary>
        public static byte STATUS_ACTIVE = 0x01;
        public static byte STATUS_ALERT = 0x02;
        public static byte STATUS_DISABLED = 0x03;
        // ACTIVATION CODES
        public static byte STATUS_ACTIVATION_KEY_INVALID = 0x10;
        public static byte STATUS_ACTIVATION_KEY_IN_USE = 0x11;
        public static byte STATUS_ACTIVATION_KEY_ALERT = 0x12;
        public static byte STATUS_ACTIVATION_KEY_DISABLED = 0x13;
        public static byte STATUS_ACTIVATION_INVALID_PARAM = 0x14;
        public static byte STATUS_ACTIVATION_DATE_ERR = 0x15;
        public static byte ERR_ACTIVATION_USER_ERR = 0x16;
        public static byte ERR_ACTIVATION_KEY_EXPIRED = 0x17;
        // PING CODES
        public static byte STATUS_PING_KEY_INVALID = 0x20;
        public static byte STATUS_PING_KEY_IN_USE = 0x21;
        public static byte STATUS_PING_KEY_ALERT = 0x22;
        public static byte STATUS_PING_KEY_DISABLED = 0x23;
        public static byte STATUS_PING_INVALID_PARAM = 0x24;
        public static byte STATUS_PING_DATE_ERR = 0x25;
        public static byte STATUS_PING_REG_MISMATCH = 0x26;
        // DATABASE CODES
        public static byte STATUS_ERROR_DB_USERS = 0xE0;
        public static byte STATUS_ERROR_DB_DEALERS = 0xE1;
        public static byte STATUS_ERROR_DB_LICENSES = 0xE2;
        public static byte STATUS_ERROR_DB_IP = 0xE3;
        public static byte STATUS_ERROR_DB_UPDATES = 0xE4;
        public static byte STATUS_ERROR_DB_DEVICES = 0xE5;
        public static byte STATUS_ERROR_DB_EXPIRATION = 0xE6;
        public static byte STATUS_TEST = 0xFF;
        // LOCAL CODES
        public static byte STATUS_LOCAL_ACTIVATION_INVALID_PARAM = 0x54;
        public static byte STATUS_LOCAL_PING_INVALID_PARAM = 0x64;


        /// <summary>
        /// Shared by VideoInfo and AudioInfo, which parse its Info string. It stays null until
        /// Initialize assigns it.
        /// </summary>
        public static MediaInfo _selectedMedia = null;

        // Global vars
        public static DataConnection DBlink = null;
        /// <summary>
        /// The order matters. The log path lies under the data folder, the config must be resolved
        /// before the start URL is built from it, and the media holder comes last.
        /// </summary>
        public static void Initialize()
        {
            string strAppDataPath = Path.Combine(
	            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "ELSATRA", "ELSATRA Server");

            // Sets the value that the |DataDirectory| token in ADO.NET connection strings resolves
            // to. It is set before DBlink is created later in this method.
            AppDomain.CurrentDomain.SetData("DataDirectory", strAppDataPath);

            // Setup Debug Log
            Global.LogEntry.EnableLog = true;
            Global.LogEntry.Path = Path.Combine(strAppDataPath, "Logs");
            Global.LogEntry.Filename = Global.LOGFILENAME;
            // Called after Path and Filename are assigned, so the log starts with those settings.
            Global.LogEntry.Initialize();

            Global.LogEntry.Write("ELSATRA Server Version = " + Application.ProductVersion);

            // Must come before the start URL is built below, because that URL embeds
            // WEBSERVER_LAN_IP.
            CheckCreateConfigFile(strAppDataPath);

            Global.LogEntry.Write("ELSATRA Web Server IP = " + Global.WEBSERVER_LAN_IP);

            Global.WEBSERVER_START_URL = String.Format("http://{0}/{1}", Global.WEBSERVER_LAN_IP, Global.WEBSERVER_START_PATH);
            Global.WEBSERVER_PING_INSTANCE_ID = Global.WEBSERVER_START_URL + Utility.Common.RandomAlphaNumeric(5);

            Global.DBlink = new DataConnection();
            Global.DBlink.SetDeviceList();

            _selectedMedia = new MediaInfo();
        }

        /// <summary>
        /// Reads or creates EvreTor.ini in the data folder. When there is no file, or its entry is
        /// empty, the address comes from the registry virtual directory, or "localhost" if that is
        /// empty too.
        /// </summary>
        private static void CheckCreateConfigFile(string strPath)
        {
            try
            {
                // The ini file sits directly in the data folder passed in by Initialize.
                string strFullPath = Path.Combine(strPath, "EvreTor.ini");
                Global.LogEntry.Write(String.Format("Global.CheckCreateConfigFile(): Configuration file path is {0}", strFullPath));

                // A missing file is created with the resolved address, so the next start reads
                // that value back instead of querying the registry again.
                if (!File.Exists(strFullPath))
                {
                    ResolveWebServerVDir();

                    if (String.IsNullOrEmpty(Global.WEBSERVER_LAN_VDIR))
                    {
                        Global.WEBSERVER_LAN_IP = "localhost";
                    }
                    else
                    {
                        Global.WEBSERVER_LAN_IP = String.Format("{0}/{1}", Global.AVBOXWS_DOMAIN, Global.WEBSERVER_LAN_VDIR);
                    }

                    Global.LogEntry.Write(String.Format("Global.CheckCreateConfigFile(): {0}", "Creating a new ELSATRA config file"));

                    // File.CreateText creates the file with UTF-8 text. The single key=value line
                    // written below is the format the read branch expects.
                    StreamWriter sw = File.CreateText(strFullPath);

                    sw.WriteLine(String.Format("WEBSERVER_LAN_IP={0}", Global.WEBSERVER_LAN_IP));

                    sw.Close();
                }
                else
                {
                    Global.LogEntry.Write(String.Format("Global.CheckCreateConfigFile(): {0}", "Reading existing ELSATRA config file"));

                    StreamReader sr = new StreamReader(strFullPath);
                    String strLine;

                    // Every line containing the key overwrites the value, so the last matching
                    // line wins. Replace removes the key text wherever it appears, so
                    // "WEBSERVER_LAN_IP=myhost" yields "myhost". A file without the key leaves the
                    // field as it was.
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        if (strLine.Contains("WEBSERVER_LAN_IP="))
                        {
                            Global.WEBSERVER_LAN_IP = strLine.Replace("WEBSERVER_LAN_IP=", "");
                        }
                    }

                    sr.Close();

                    // An existing file whose key is missing or blank falls back to the registry or
                    // localhost, but the file itself is not rewritten.
                    if (String.IsNullOrEmpty(Global.WEBSERVER_LAN_IP))
                    {
                        ResolveWebServerVDir();

                        if (String.IsNullOrEmpty(Global.WEBSERVER_LAN_VDIR))
                        {
                            Global.WEBSERVER_LAN_IP = "localhost";
                        }
                        else
                        {
                            Global.WEBSERVER_LAN_IP = String.Format("{0}/{1}", Global.AVBOXWS_DOMAIN, Global.WEBSERVER_LAN_VDIR);
                        }
                    }
                }

                Global.LogEntry.Write(String.Format("Global.CheckCreateConfigFile(): Exiting successfully", ""));

                // A final guard so that WEBSERVER_LAN_IP is non-empty whenever this block
                // finishes.
                if ((String.IsNullOrEmpty(Global.WEBSERVER_LAN_IP) ))
                {
                    Global.WEBSERVER_LAN_IP = "localhost";
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, not rethrown. Initialize then continues with
                // whatever WEBSERVER_LAN_IP held at that point.
                Global.LogEntry.Write("Error creating config.  Check folder permissions (Users/TrustedInstallers)\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the virtual directory value from the plain Setup subkey first. It then tries the
        /// Wow6432Node subkey only if the first read came back null or empty. WEBSERVER_LAN_VDIR is
        /// left null or empty when both reads are.
        /// </summary>
        private static void ResolveWebServerVDir()
        {
            string strSubKey = @"SOFTWARE\ELSATRA\Setup";


            //try registry 32 bit subkey
            Global.WEBSERVER_LAN_VDIR = Global.ReadRegistryItem(strSubKey, "ELSATRAWebServerVPath");

            //try registry 64 bit subkey incase the strKey is not found in the 32 bit
            if (String.IsNullOrEmpty(Global.WEBSERVER_LAN_VDIR))
            {
                strSubKey = @"SOFTWARE\Wow6432Node\ELSATRA\Setup";

                Global.WEBSERVER_LAN_VDIR = Global.ReadRegistryItem(strSubKey, "ELSATRAWebServerVPath");
            }
        }

        /// <summary>
        /// Requests GET_WEBSERVER_LAN_IP_URL and stores the first line of the reply in
        /// WEBSERVER_LAN_IP. It returns true only when that line is non-empty. A null reply, an
        /// empty first line or any exception returns false and leaves the field unchanged.
        /// </summary>
        private static bool ResolveWebServerLANIP()
        {

            Global.LogEntry.Write("ResolveWebServerLANIP(): Entered");

            string strWebServerIP = "";

            try
            {
                Utility.WebPostRequest.WebPostRequest req = new Utility.WebPostRequest.WebPostRequest(Global.GET_WEBSERVER_LAN_IP_URL);

                string strResponse = req.GetResponse();

                if (strResponse != null)
                {
                    // A firewall appended a HTML Break tag to response so we have to seperate the break tags if any
                    string[] response = Regex.Split(strResponse, "\r\n");
                    // Regex.Split on CRLF yields the text before the first line break, or the
                    // whole reply if there is none. A reply of "myhost\r\n<br>" gives "myhost".
                    strWebServerIP =  response[0];

                    if (!String.IsNullOrEmpty(strWebServerIP))
                    {
                        Global.WEBSERVER_LAN_IP = strWebServerIP;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogEntry.Write(String.Format("ResolveWebServerLANIP: ERROR: {0}", ex.ToString()));
            }

            return false;       // default
        }


        /// <summary>
        /// Points the registry helper at the given subkey, then reads the named value. The result
        /// is returned exactly as the helper's Read produces it.
        /// </summary>
        public static string ReadRegistryItem(string strSubKey, string strKey)
        {
            string strVal = "";

            Utility.ModifyRegistry.ModifyRegistry myRegistry = new Utility.ModifyRegistry.ModifyRegistry();

            myRegistry.SubKey = strSubKey;

            strVal = myRegistry.Read(strKey);


            return strVal;
        }
    }
    #endregion

    /// <summary>
    /// A per-connection record pairing a TCPConnection with device details. String fields start as
    /// "??", except the friendly name, which starts empty. DeviceID starts at 0xFF, both flags
    /// start false and TimerTicks starts at 0.
    /// </summary>
    public class ConnectionStructure
    {

        private TCPConnection connector;
        public TCPConnection Connector
        {
            get { return this.connector; }
            set { this.connector = value; }
        }


        /// <summary>
        /// Starts at 0xFF, the largest byte value, until a real ID is assigned.
        /// </summary>
        private byte deviceID = 0xFF;
        public byte DeviceID
        {
            get { return this.deviceID; }
            set { this.deviceID = value; }
        }

        private string deviceName = "??";
        public string DeviceName
        {
            get { return this.deviceName; }
            set { this.deviceName = value; }
        }


        private string deviceFriendlyname = "";
        public string DeviceFriendlyname
        {
            get { return this.deviceFriendlyname; }
            set { this.deviceFriendlyname = value; }
        }

        private string deviceLocation = "??";       
        public string DeviceLocation
        {
            get { return this.deviceLocation; }
            set { this.deviceLocation = value; }
        }

        private string deviceDescription = "??";
        public string DeviceDescription
        {
            get { return this.deviceDescription; }
            set { this.deviceDescription = value; }
        }

        private string deviceIP = "??";
        public string DeviceIP
        {
            get { return this.deviceIP; }
            set { this.deviceIP = value; }
        }

        private string deviceType = "??";
        public string DeviceType
        {
            get { return this.deviceType; }
            set { this.deviceType = value; }
        }

        private string sessionID = "??";
        public string SessionID
        {
            get { return this.sessionID; }
            set { this.sessionID = value; }
        }

        private string deviceCapabilities = "??";
        public string DeviceCapabilities
        {
            get { return this.deviceCapabilities; }
            set { this.deviceCapabilities = value; }
        }

        private bool deviceEventsEnabled;
        public bool DeviceEventsEnabled
        {
            get { return this.deviceEventsEnabled; }
            set { this.deviceEventsEnabled = value; }
        }

        private bool deviceRegistered;
        public bool DeviceRegistered
        {
            get { return this.deviceRegistered; }
            set { this.deviceRegistered = value; }
        }


        /// <summary>
        /// A plain counter with no logic here. Any incrementing or resetting happens in the
        /// callers.
        /// </summary>
        private int timerTicks;
        public int TimerTicks
        {
            get { return this.timerTicks; }
            set { this.timerTicks = value; }
        }
    }

    #region MEDIA CLASSES
    /// <summary>
    /// Holds the latest media state, type, position, volume and info strings, each starting as
    /// "Unknown", with a flag per field. Callers set each flag once the matching field has been
    /// filled.
    /// </summary>
    public class MediaInfo
    {
        private bool stateLoaded;
        private bool positionLoaded;
        private bool volumeLoaded;
        private bool infoLoaded;
        private bool typeLoaded;
        /// <summary>
        /// Written by the Initialized setter but never read. The getter computes its result from
        /// the five flags instead.
        /// </summary>
        private bool initialized;

        private string state = "Unknown";
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        private string type = "Unknown";
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string position = "Unknown";
        public string Position
        {
            get { return position; }
            set { position = value; }
        }

        private string volume = "Unknown";
        public string Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        private string info = "Unknown";
        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        public bool StateLoaded
        {
            get { return stateLoaded; }
            set { stateLoaded = value; }
        }

        public bool TypeLoaded
        {
            get { return typeLoaded; }
            set { typeLoaded = value; }
        }

        public bool PositionLoaded
        {
            get { return positionLoaded; }
            set { positionLoaded = value; }
        }

        public bool VolumeLoaded
        {
            get { return volumeLoaded; }
            set { volumeLoaded = value; }
        }

        public bool InfoLoaded
        {
            get { return infoLoaded; }
            set { infoLoaded = value; }
        }

        public bool Initialized
        {
            // True only when all five loaded flags are set. Assigning Initialized does not change
            // what this returns.
            get { return PositionLoaded && InfoLoaded && StateLoaded && TypeLoaded && VolumeLoaded; }
            set { initialized = value; }
        }

        public VideoInfo  Video
        {
            // Each access builds a new VideoInfo, which parses the current Info at that moment.
            // Two reads can therefore differ if Info changes between them.
            get { return new VideoInfo(); }
        }

        public AudioInfo Audio
        {
            get { return new AudioInfo(); }
        }

        #region VIDEO CLASS
        /// <summary>
        /// Parses Info as comma-separated label,value segments in the fixed order Name, Title,
        /// Duration, URI, ending with one extra character. For "Name,A,Title,B,Duration,C,URI,D,"
        /// the markers are found at 7, 15 and 26, and the length is 32.
        /// </summary>
        public class VideoInfo
        {
            Dictionary<string, string> videoPair = new Dictionary<string, string>();

            /// <summary>
            /// Field initializers run before the constructor body, so these offsets reflect Info at
            /// construction time. Matching on the upper-cased copy makes the labels
            /// case-insensitive.
            /// </summary>
            int titleIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TITLE,");
            int durationIndex = Global._selectedMedia.Info.ToUpper().IndexOf("DURATION,");
            int uriIndex = Global._selectedMedia.Info.ToUpper().IndexOf("URI,");

            public VideoInfo()
            {
                videoPair = VideoPair;
            }

            public string Name
            {
                get
                {
                    // Takes everything up to the character before "Title", dropping the separating
                    // comma. In the example that is Substring(0, 6), giving "Name,A". If the
                    // marker is absent, IndexOf returns -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    return Global._selectedMedia.Info.Substring(0, titleIndex - 1);
                }
            }

            public string Title
            {
                get
                {
                    // The segment runs to the comma before the next marker. In the example, 15 - 7
                    // - 1 = 7, giving "Title,B".
                    int count = (durationIndex - titleIndex) - 1;
                    return Global._selectedMedia.Info.Substring(titleIndex, count);
                }
            }

            public string Duration
            {
                get
                {
                    // In the example, 26 - 15 - 1 = 10, giving "Duration,C".
                    int count = (uriIndex - durationIndex) - 1;
                    return Global._selectedMedia.Info.Substring(durationIndex, count);
                }
            }

            public string URI
            {
                get
                {
                    // Drops the final character of Info. In the example, 32 - 26 - 1 = 5, giving
                    // "URI,D".
                    int count = (Global._selectedMedia.Info.Length - uriIndex) - 1;
                    return Global._selectedMedia.Info.Substring(uriIndex, count);
                }
            }

            /// <summary>
            /// Rebuilt from scratch on every read, with the label as key and the text after the
            /// first comma as value. The example gives {"Title":"B", "Duration":"C"}. Extra commas
            /// in a value are cut off after the second part, and a segment with no comma makes
            /// arInfo[1] throw IndexOutOfRangeException.
            /// </summary>
            public Dictionary<string, string> VideoPair
            {
                get
                {
                    videoPair.Clear();
                    string[] arInfo = Title.Split((',')); //arInfo = Title, Sample Movie
                    videoPair.Add(arInfo[0], arInfo[1]);

                    arInfo = Duration.Split((','));
                    videoPair.Add(arInfo[0], arInfo[1]);
                    return videoPair;
                }
            }
        }
        #endregion

        #region AUDIO CLASS
        /// <summary>
        /// Parses Info as label,value segments in the fixed order AlbumTitle, TrackArtist, Genre,
        /// ReleaseDate, Label, TrackNumber, TrackDuration, TrackTitle, TrackComposer, URI,
        /// AlbumArtist, ProductionCompany. Info must end with one extra character. Each property
        /// slices from its marker to the comma before the next marker, as in VideoInfo.
        /// </summary>
        public class AudioInfo
        {
            Dictionary<string, string> audioPair = new Dictionary<string, string>();

            /// <summary>
            /// All eleven offsets come from the upper-cased Info at construction. A missing label
            /// gives -1 and makes the matching slices throw.
            /// </summary>
            int trackartistIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TRACKARTIST,");
            int genreIndex = Global._selectedMedia.Info.ToUpper().IndexOf("GENRE,");
            int releasedateIndex = Global._selectedMedia.Info.ToUpper().IndexOf("RELEASEDATE,");
            int labelIndex = Global._selectedMedia.Info.ToUpper().IndexOf("LABEL,");
            int tracknumberIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TRACKNUMBER,");
            int trackdurationIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TRACKDURATION,");
            int tracktitleIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TRACKTITLE,");
            int trackcomposerIndex = Global._selectedMedia.Info.ToUpper().IndexOf("TRACKCOMPOSER,");
            int uriIndex = Global._selectedMedia.Info.ToUpper().IndexOf("URI,");
            int albumartistIndex = Global._selectedMedia.Info.ToUpper().IndexOf("ALBUMARTIST,");
            int productioncompanyIndex = Global._selectedMedia.Info.ToUpper().IndexOf("PRODUCTIONCOMPANY,");

            public AudioInfo()
            {
                // Runs AudioPair once, so a malformed Info makes the constructor throw.
                audioPair = AudioPair;
            }

            public string AlbumTitle
            {
                get
                {
                    // Everything before the comma that precedes "TrackArtist". The leading
                    // AlbumTitle segment has no marker of its own.
                    return Global._selectedMedia.Info.Substring(0, trackartistIndex - 1);
                }
            }

            public string TrackArtist
            {
                get
                {
                    int count = (genreIndex - trackartistIndex) - 1;
                    return Global._selectedMedia.Info.Substring(trackartistIndex, count);
                }
            }

            public string Genre
            {
                get
                {
                    int count = (releasedateIndex - genreIndex) - 1;
                    return Global._selectedMedia.Info.Substring(genreIndex, count);
                }
            }

            public string ReleaseDate
            {
                get
                {
                    int count = (labelIndex - releasedateIndex) - 1;
                    return Global._selectedMedia.Info.Substring(releasedateIndex, count);
                }
            }

            public string Label
            {
                get
                {
                    int count = (tracknumberIndex - labelIndex) - 1;
                    return Global._selectedMedia.Info.Substring(labelIndex, count);
                }
            }

            public string TrackNumber
            {
                get
                {
                    int count = (trackdurationIndex - tracknumberIndex) - 1;
                    return Global._selectedMedia.Info.Substring(tracknumberIndex, count);
                }
            }

            public string TrackDuration
            {
                get
                {
                    int count = (tracktitleIndex - trackdurationIndex) - 1;
                    return Global._selectedMedia.Info.Substring(trackdurationIndex, count);
                }
            }

            public string TrackTitle
            {
                get
                {
                    int count = (trackcomposerIndex - tracktitleIndex) - 1;
                    return Global._selectedMedia.Info.Substring(tracktitleIndex, count);
                }
            }

            public string TrackComposer
            {
                get
                {
                    int count = (uriIndex - trackcomposerIndex) - 1;
                    return Global._selectedMedia.Info.Substring(trackcomposerIndex, count);
                }
            }

            public string URI
            {
                get
                {
                    int count = (albumartistIndex - uriIndex) - 1;
                    return Global._selectedMedia.Info.Substring(uriIndex, count);
                }
            }

            public string AlbumArtist
            {
                get
                {
                    int count = (productioncompanyIndex - albumartistIndex) - 1;
                    return Global._selectedMedia.Info.Substring(albumartistIndex, count);
                }
            }

            public string ProductionCompany
            {
                get
                {
                    // Runs to the end of Info minus its last character, like VideoInfo.URI.
                    int count = (Global._selectedMedia.Info.Length - productioncompanyIndex) - 1;
                    return Global._selectedMedia.Info.Substring(productioncompanyIndex, count);
                }
            }

            /// <summary>
            /// Holds only five of the twelve segments: AlbumTitle, TrackArtist, Genre, ReleaseDate
            /// and TrackTitle. Dictionary.Add throws ArgumentException if two segments start with
            /// the same label, and a segment without a comma throws IndexOutOfRangeException.
            /// </summary>
            public Dictionary<string, string> AudioPair
            {
                get
                {
                    audioPair.Clear();
                    string[] arInfo = AlbumTitle.Split((',')); //arInfo = AlbumTitle, Aja
                    audioPair.Add(arInfo[0], arInfo[1]);

                    arInfo = TrackArtist.Split((',')); //arInfo = TrackArtist, Steelly Dan
                    audioPair.Add(arInfo[0], arInfo[1]);

                    arInfo = Genre.Split((',')); //arInfo = Genre, Rock
                    audioPair.Add(arInfo[0], arInfo[1]);

                    arInfo = ReleaseDate.Split((',')); //arInfo = ReleaseDate, 1977
                    audioPair.Add(arInfo[0], arInfo[1]);

                    arInfo = TrackTitle.Split((',')); //arInfo = TrackTitle, Deacon Blues
                    audioPair.Add(arInfo[0], arInfo[1]);

                    return audioPair;
                }
            }
        }
        #endregion

    }
    #endregion
}
