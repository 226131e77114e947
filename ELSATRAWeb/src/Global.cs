using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Threading;
using CyteVio;
using Utility.ModifyRegistry;
using System.Net;
using System.Text;
using Utility.Logging;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.InteropServices;
using Utility.Common;
using ELSATRA.Security;
using System.Xml.Serialization;
using Image = System.Web.UI.WebControls.Image;

/// <summary>
/// Summary description for Global
/// </summary>
public static class Global
{
    public const string LOGFILENAME = "ELSATRAWebServer";			// Name of log file

    #region Constant Definitions

    /// <summary>
    /// GetUpdatedDeviceIDList keeps a device whose idle time is up to and including this many
    /// minutes.
    /// </summary>
    public const int WEBCONTROLLER_DEVICE_TIMEOUT = 1440;       // Timeout in minutes (24 Hours = 1440 Minutes)
    public const int MAX_SEQUENCE = 50;							// Request sequence ID maximum value
    public const int REQ_SEQ_START = 1;							// Request sequence ID starting value

    // Message terminator: ASC ends a one-line reply, VBR heads a multi-part reply (ended by a 00 line)
    public enum TermType : byte { ASC = 0, VBR = 1 }

    // Protocol status codes (CyteVio.ELSATRAProtocolStatus: STATUS_SUCCESS = 0, STATUS_NETWORK_ERR = 18)
    public enum StatusType : byte { OK = 0, NONETWORK = 18 }

    #endregion

    #region Global Variable Declarations

    public static string VERSION = "0.9.8";
    public static string AVBOXCONTROLS_DOMAIN = "mediavendor.example";
    public static string MYAVBOX_DOMAIN = "vendorportal.example";
    public static string RENMEVIO_DOMAIN = "renmevio.example";

    public static string SERVER_LAN_IP = "localhost";
    public static string WEBSERVER_LAN_IP = "";
    /// <summary>
    /// Static field initializers run in textual order, so these URLs capture AVBOXCONTROLS_DOMAIN
    /// as initialized above. Assigning a new domain later does not change them.
    /// </summary>
    public static string GET_SERVER_LAN_IP_URL = "http://" + AVBOXCONTROLS_DOMAIN + "/ping/GetLocalIP.aspx";
    public static string SEND_WEBSERVER_LAN_IP_URL = "http://" + AVBOXCONTROLS_DOMAIN + "/ping/StoreWebServerLocalIP.aspx";

    public static string AVBOXWS_URL = "~/content/mobile/x30";              // Path to ELSATRA transcode and stream folder
    /// <summary>
    /// Built once at type initialization. XCODER_DIR_URL and TRANSCODE_URL become
    /// "~/content/mobile/x30/transcoder", and STREAM_URL becomes
    /// "~/content/mobile/x30/transcoder/stream". Later changes to AVBOXWS_URL do not reach them.
    /// </summary>
    public static string XCODER_DIR_URL = AVBOXWS_URL + "/transcoder";			// Path to ELSATRA transcode folder
    public static string TRANSCODE_URL = XCODER_DIR_URL;			// Path to ELSATRA transcode folder
    public static string STREAM_URL = TRANSCODE_URL + "/stream";			// Path to ELSATRA stream folder to hold FFMPEG converted files

    public static string Product_Users;
    public static string Product_Devices;
    public static string Product_Expiration;
    public static string User_Rights;

    public static MediaInfoStructure _selectedMedia;
    public static string IPAddress;

    /// <summary>
    /// Resolves to the CommonApplicationData folder plus ELSATRA\ELSATRA Web Server. Initialize
    /// builds the same path again for the ini file, so the logs and the ini share one folder.
    /// </summary>
    public static string COMMON_APP_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ELSATRA", "ELSATRA Web Server");

    public static bool debuggerMode = true;
    public static bool logLongMessages = false;

    public static bool bLogInitialized = false;
    public static Log LogEntry = new Log();
    public static Log TraceLog = new Log();

    public static DeviceStructure _dsApplicationDevice = new DeviceStructure();

    public static string APP_ID = "";
    public static string challengeID = null;
    public static bool bChallengeOK = false;

    private static Version AppVersion = new Version(); 		// Application Version

    public static string NetCredentialsByteString = "";     // Premium Credentials

    /// <summary>
    /// InitMediaPaths holds this lock while clearing and refilling MediaLocalPath and MediaURL.
    /// Readers of those two dictionaries need the same lock to avoid seeing them half-built.
    /// </summary>
    public static object _BigLock = new object();

    public static ArrayList ResponseDisplayQueue = new ArrayList();
    public static Dictionary<byte, DeviceStructure> _alActiveDeviceList = new Dictionary<byte, DeviceStructure>();

    public static ArrayList _instanceList = new ArrayList();
    public static List<string> _commandList = new List<string>();
    public static List<string> _MobileDeviceCommandList = new List<string>();
    public static bool _connectedToServer = false;
    public static bool _deviceRegistered = false;
    public static bool _dataSetLoaded = false;                  // Flag tells if dataset is loaded with system info: devices, commands, SMTP account info, etc
    public static bool _App_devicesLoaded = false;                  // Flag tells if dataset is loaded with system info: devices, commands, SMTP account info, etc
    public static bool _devicesLoaded = false;
    public static bool _loadCommands = false;
    public static bool _pageLoad = true;
    public static DeviceStructure _selectedDevice = new DeviceStructure();

    // Thread for transaction engine
    public static Thread teThread = new Thread(new ThreadStart(TransactionEngine.TransactionClient));

    // Thread for message handler
    public static Thread mhThread = new Thread(new ThreadStart(ELSATRAMessageHandler.MessageEngine));

    // Data connection
    public static CyteVio.DataConnection DBlink = new CyteVio.DataConnection();

    /// <summary>
    /// Key and IV serve both the request and the reply in PingLocalIPInfo. They must be filled in
    /// before Initialize runs.
    /// </summary>
    private static byte[] Key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };       // Encryption key (set at deployment)
    private static byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };         // Encryption IV (set at deployment)

    #endregion

    #region Media Definitions
    
    public static IntPtr _wmcAppPtr = IntPtr.Zero;
    public static Dictionary<int, string> _activeProcessesByUser = new Dictionary<int, string>();
    public static Dictionary<int, string> _activeStreamUrls = new Dictionary<int, string>();
    public static Dictionary<int, string> _activeVideoUrls = new Dictionary<int, string>();
    public static Dictionary<int, string> _activeStreamNames = new Dictionary<int, string>();

    public static Dictionary<int, VideoInfo> _activeInputVideos = new Dictionary<int, VideoInfo>();
    public static Dictionary<int, VideoInfo> _activeOutputVideos = new Dictionary<int, VideoInfo>();
    public static Dictionary<int, TranscodeEngine> _activeTranscoders = new Dictionary<int, TranscodeEngine>();

    public static Dictionary<int, StreamType> ActiveStreams = new Dictionary<int, StreamType>();

    public class StreamType
    {
        public VideoTranscoder Transcoder { get; set; }
        public string User { get; set; }
        public byte Device { get; set; }
    }
    #endregion

    #region Media Storage Variable Declarations

    //---------------------------------------------------------------
    // Storage of media meta data (XML format only)
    //---------------------------------------------------------------
    public static Dictionary<string, string> _mediaList = new Dictionary<string, string>();

    public static Dictionary<string, MediaInfoType> _movieList = new Dictionary<string, MediaInfoType>();   // Movies
    public static Dictionary<string, MediaInfoType> _musicList = new Dictionary<string, MediaInfoType>();   // Music
    public static Dictionary<string, MediaInfoType> _pictureList = new Dictionary<string, MediaInfoType>();   // Pictures
    public static Dictionary<string, MediaInfoType> _recordedTVList = new Dictionary<string, MediaInfoType>();   // Recorded TV
    public static Dictionary<string, MediaInfoType> _videoList = new Dictionary<string, MediaInfoType>();   // Videos

    public static Dictionary<byte, MediaInfoStructure> MediaInfo = new Dictionary<byte, MediaInfoStructure>();

    public static List<MessagePair> RequestInBucket = new List<MessagePair>();     // Bucket for holding XML packets of ELSATRARequestType coming from the CyteVio layer for the application code (above CyteVio layer)
    public static List<MessagePair> ResponseInBucket = new List<MessagePair>();    // Bucket for holding XML packets of ELSATRAResponseType coming from the application code (above CyteVio layer) for the CyteVio layer 

    // Media types (registry key prefixes for the media paths and URLs)
    public static string[] MediaTypes = new string[] { "Movie", "Music", "Picture", "Video", "TV" };
    /// <summary>
    /// Keyed by the MediaTypes names. InitMediaPaths fills them from registry values such as
    /// "Movie-Path" and "Movie-URL".
    /// </summary>
    public static Dictionary<string, string> MediaLocalPath = new Dictionary<string, string>();
    public static Dictionary<string, string> MediaURL = new Dictionary<string, string>();
    public static List<MenuItem> MediaMenu = new List<MenuItem>();

    public class MediaInfoStructure
    {
        private MediaStatusItem mediaStatus = new MediaStatusItem();
        private Dictionary<string, Global.MediaInfoType> mediaList = new Dictionary<string, Global.MediaInfoType>();
        private List<MediaQItem> mediaQueue = new List<MediaQItem>();
        private List<MobileTextMessagePane> textQueue = new List<MobileTextMessagePane>();

        private string mediaType = "MUSIC";
        private DateTime localDT = DateTime.Now;

        /// <summary>
        /// ToString("s") yields a sortable timestamp of the form yyyy-MM-ddTHH:mm:ss. Colons are
        /// replaced with '-' because Windows file names cannot contain ':'.
        /// </summary>
        private string xmlPlaylistName = DateTime.Now.ToString("s").Replace(':', '-') + ".xml";
        private string rssPlaylistName;

        public MediaStatusItem MediaStatus
        {
            get { return mediaStatus; }
            set { mediaStatus = value; }
        }

        // Media List [FileName - File Path + Data]
        public Dictionary<string, Global.MediaInfoType> MediaList
        {
            get { return mediaList; }
            set { mediaList = value; }
        }

        public List<MediaQItem> MediaQueue
        {
            get { return mediaQueue; }
            set { mediaQueue = value; }
        }

        public List<MobileTextMessagePane> TextQueue
        {
            get { return textQueue; }
            set { textQueue = value; }
        }

        public string MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        public string XmlPlaylistName
        {
            get { return xmlPlaylistName; }
            set { xmlPlaylistName = value; }
        } 
        
        public string RssPlaylistName
        {
            // The getter recomputes the name from XmlPlaylistName every time, swapping the
            // extension for .rss, so a value given to the setter is replaced on the next read.
            // Example: "name.xml" gives "name.rss".
            get { rssPlaylistName = Path.ChangeExtension(XmlPlaylistName, "rss"); return rssPlaylistName; }
            set { rssPlaylistName = value; }
        }
    }

    public class MediaInfoType
    {
        private string command;
        private string path;
        private string displayName;
        private string coverartName;
        private string xmlMetaData;
        private string itemNum;

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string CoverArtPath
        {
            get { return coverartName; }
            set { coverartName = value; }
        }

        public string XmlMetaData
        {
            get { return xmlMetaData; }
            set { xmlMetaData = value; }
        }

        public string ItemNum
        {
            get { return itemNum; }
            set { itemNum = value; }
        }
    }

    public class TextQItem
    {
        private byte deviceID;
        private string userName;
        private string message;

        public byte DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }

    public class MediaQItem
    {
        private byte deviceID;
        private string userName;
        private string name;
        private string path;
        private string url;

        public byte DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string URL
        {
            get { return url; }
            set { url = value; }
        }

    }

    public class MediaStatusItem
    {
        private string state = "Unknown";
        private string type = "Unknown";
        private string position = "Unknown";
        private string volume = "Unknown";
        private string info = "Unknown";

        private bool stateLoaded = false;
        private bool positionLoaded = false;
        private bool volumeLoaded = false;
        private bool infoLoaded = false;
        private bool typeLoaded = false;

        private Dictionary<string, string> audioPair = new Dictionary<string, string>();
        private Dictionary<string, string> videoPair = new Dictionary<string, string>();

        private bool initialized = false;

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Position
        {
            get { return position; }
            set { position = value; }
        }

        public string Volume
        {
            get { return volume; }
            set { volume = value; }
        }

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
            get
            {
                bool bResult = false;

                // Readiness comes only from the five Loaded flags. A value assigned through the
                // setter is stored in initialized but does not change what the getter returns.
                if (PositionLoaded && InfoLoaded && StateLoaded && TypeLoaded && VolumeLoaded)
                {
                    bResult = true;
                }
                return bResult;
            }
            set { initialized = value; }
        }

        // Returns VideoPair, which is a dictionary consisting of the parsed AVTransportURIMetaData container
        public Dictionary<string, string> VideoPair
        {
            get
            {
                string[] strLabels = new string[] { "TITLE,", "DURATION,", "URI," };

                // Rebuilt from Info on every read, so each access parses again and returns a new
                // dictionary. Changes made to a returned dictionary are not kept. With the default
                // Info of "Unknown" no label is found and the read throws.
                videoPair = new Dictionary<string, string>(GetPairs(strLabels, info));

                return videoPair;
            }
        }

        // Returns AudioPair, which is a dictionary consisting of the parsed AVTransportURIMetaData container
        public Dictionary<string, string> AudioPair
        {
            get
            {
                // Labels must appear in Info in exactly this order, since each slice ends where
                // the next label begins.
                string[] strLabels = new string[] { "ALBUMTITLE,", "TRACKARTIST,", "GENRE,", "RELEASEDATE,", "LABEL,", "TRACKNUMBER,", "TRACKDURATION,", "TRACKTITLE,", "TRACKCOMPOSER,", "URI,", "ALBUMARTIST," , "PRODUCTIONCOMPANY," };

                audioPair = new Dictionary<string, string>(GetPairs(strLabels, info));

                return audioPair;
            }
        }

        /// <summary>
        /// Splits Info into key/value pairs, using the labels as markers in the order given. Every
        /// label must occur in Info, each after the one before it. Info must also end with a comma,
        /// because the last value loses its final character. Matching ignores case, but keys keep
        /// the case found in Info. Example: "Title,Song,Duration,0:03:21,URI,a.mp3," gives
        /// Title=Song, Duration=0:03:21 and URI=a.mp3.
        /// </summary>
        private Dictionary<string, string> GetPairs(string[] strLabels, string strInfo)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();

            int intFrom = 0;
            int intTo = 0;
            string[] strItemPair;

            for (int count = 0; count < strLabels.Length; count++)
            {
                // IndexOf takes the first occurrence. A label that also ends a longer word, such
                // as TITLE, inside ALBUMTITLE, matches there if that word comes first. A missing
                // label gives -1, and the Substring below then throws ArgumentOutOfRangeException.
                intFrom = strInfo.ToUpper().IndexOf(strLabels[count]);

                int intLen;

                if (count != strLabels.Length - 1)
                {
                    // In the example above, DURATION, starts at 11 and TITLE, at 0, so the TITLE
                    // slice is 11 - 0 - 1 = 10 characters: "Title,Song".
                    intTo = strInfo.ToUpper().IndexOf(strLabels[count + 1]);
                    intLen = (intTo - intFrom) - 1;         // -1 removes trailing comma
                }
                else
                    intLen = (strInfo.Length - intFrom) - 1;         // -1 removes trailing comma

                string sSubStr = strInfo.Substring(intFrom, intLen);

                // Split substring into correct key and value pair (key, value)
                strItemPair = sSubStr.Split(',');
                // Only the text up to the first comma after the label is kept, so "Title,A,B,"
                // gives the value "A". Add throws if the same key text occurs twice.
                pairs.Add(strItemPair[0], strItemPair[1]);
            }

            return pairs;
        }

    }

    #endregion

    public class Instance
    {
        DeviceStructure thisDevice = new DeviceStructure();
        public DeviceStructure ThisDevice
        {
            get { return thisDevice; }
            set { thisDevice = value; }
        }

    }


    // This structure is for all devices attached to ELSATRA System
    public class DeviceStructure
    {
        /// <summary>
        /// A new DeviceStructure has ID 255 until DeviceID is set. 255 passes the "&gt;= 100" tests
        /// used when listing devices and loading mobile commands.
        /// </summary>
        private byte deviceID = 0xFF;
        private string deviceName = "??";
        private string deviceFriendlyName = "??";
        private string deviceLocation = "??";
        private string deviceDescription = "??";
        private string deviceIP = "??";
        private string deviceType = "Web Controller";
        private string deviceCapabilities = "Send, Receive";
        private string sessionID = "";
        private string userName = "";

        /// <summary>
        /// Starts at creation time, so a new device counts as active for the full
        /// WEBCONTROLLER_DEVICE_TIMEOUT until LastUpdate is set.
        /// </summary>
        private DateTime lastUpdate = new DateTime(DateTime.Now.Ticks);   // Last time this device was accessed
        private bool isExtender = false;

        /// <summary>
        /// Defaults to 0. GetSelectedDeviceID then returns "0", which LoadMobileDeviceCommands
        /// treats as below its 100 threshold.
        /// </summary>
        private byte selectedDeviceID = 0;                  // This is the ID of the device that is selected by the Web Controller (GetMatches)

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

        public string DeviceFriendlyName
        {
            get { return deviceFriendlyName; }
            set { deviceFriendlyName = value; }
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

        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        public bool IsExtender
        {
            get { return isExtender; }
            set { isExtender = value; }
        }

        public byte SelectedDeviceID
        {
            get { return selectedDeviceID; }
            set { selectedDeviceID = value; }
        }

    }

    #region HTTP Message Definitions

    #region -------------------------- MESSAGE PAIR ---------------------------------

    public class MessagePair
    {
        private string messageStr;
        private TransactionStructure messageTS;

        public string MessageStr
        {
            get { return messageStr; }
            set { messageStr = value; }
        }

        public TransactionStructure MessageTS
        {
            get { return messageTS; }
            set { messageTS = value; }
        }
    }

    #endregion -------------------- END MESSAGE PAIR ---------------------------------

    #region ---------------------------------------------------------------------------------------------------------
    // Class jPlayerMP3Item represents one audio item (song).  The XML playlist contains multiple items.
    // The Global class takes care of building the XML list
    // Each item represents a song to play from the iPhone, (jplayer.org Version 2.0.0:  beta)
    // Each item contains 4 fields - item title, path to song, path to poster (cover art), button ID (in case user pressed a song item)
    // Example: <item itemnum="1"><title>5.02 Monster Ballads 3000.mp3</title><mp3>MEDIAmusic/5.02 Monster Ballads 3000.mp3</mp3><poster>details.aspx?cover=5.02 Monster Ballads 3000.mp3</poster></item>
    // This item class is stored in the list:  MediaType-New List<jPlayerMP3Item>  (e.g., "MEDIAmusic-Item", "MEDIAvideo-Item")
    #endregion ------------------------------------------------------------------------------------------------------
    public class jPlayerMP3Item
    {
        private string sTitle, sMp3, sPoster, sItemnum;

        /// <summary>
        /// The lower-case property names match the playlist element names &lt;title&gt;,
        /// &lt;mp3&gt; and &lt;poster&gt; in the example above, so keep them in step.
        /// </summary>
        public string title
        {
            get { return sTitle; }
            set { sTitle = value; }
        }

        public string mp3
        {
            get { return sMp3; }
            set { sMp3 = value; }
        }

        public string poster
        {
            get { return sPoster; }
            set { sPoster = value; }
        }
        public string itemnum
        {
            get { return sItemnum; }
            set { sItemnum = value; }
        }
    }
    #region ---------------------------------------------------------------------------------------------------------
    // Class Item represents one menu item in a playlist.  The XML playlist contains multiple items.
    // The Global class takes care of building the XML list
    // Each item contains 1 fields - item title
    // Example: <item itemnum="1"><title>5.02 Monster Ballads 3000.mp3</title></item>
    // This item class is stored in the list:  MediaType-New List<MenuItem>  (e.g., "MEDIAmusic-MenuItem", "MEDIAvideo-MenuItem")
    #endregion ------------------------------------------------------------------------------------------------------
    public class MenuItem
    {
        private string location = "";
        private int lastIndex = 0;       // Last index number of previous page (used for SONGLIST)

        private Dictionary<string, string> buttonItems = new Dictionary<string, string>();     // Button Item, ItemName,  ButtonID
        private Dictionary<string, string> buttonDesc = new Dictionary<string, string>();     // Button Item, ItemName,  ItemDescription
        private Dictionary<string, string> buttonImg = new Dictionary<string, string>();       // Button Item, ItemName, ItemImagePath

        private Dictionary<string, Global.MediaInfoType> mediaItems = new Dictionary<string, Global.MediaInfoType>();   // Media Items [KEY: Button strFileName - VALUE: MediaType]
        private string menuType = "";
        /// <summary>
        /// Starts true, so a newly created menu counts as changed.
        /// </summary>
        private bool menuChanged = true;
        private string menuOrientation = "Vertical";

        /// <summary>
        /// Expected values are the two in ButtonModeType: "TEXT" or "IMAGE".
        /// </summary>
        private string buttonMode = "TEXT";
        private Table menuTargetTable;
        private HtmlGenericControl contentArea;
        private string lastScrollPosition = "0";


        public string ButtonMode
        {
            get { return buttonMode; }
            set  { buttonMode = value; }
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        public Dictionary<string, string> ButtonItems
        {
            get { return buttonItems; }
            set { buttonItems = value; }
        }

        public Dictionary<string, string> ButtonDesc
        {
            get { return buttonDesc; }
            set { buttonDesc = value; }
        }

        public Dictionary<string, string> ButtonImg
        {
            get { return buttonImg; }
            set { buttonImg = value; }
        }

        public Dictionary<string, Global.MediaInfoType>  MediaItems
        {
            get { return mediaItems; }
            set { mediaItems = value; }
        }

        public string MenuType
        {
            get { return menuType; }
            set { menuType = value; }
        }

        public int LastIndex
        {
            get { return lastIndex; }
            set { lastIndex = value; }
        }

        public bool MenuChanged
        {
            get { return menuChanged; }
            set { menuChanged = value; }
        }

        public string MenuOrientation
        {
            get { return menuOrientation; }
            set { menuOrientation = value; }
        }

        public Table MenuTargetTable
        {
            get { return menuTargetTable; }
            set { menuTargetTable = value; }
        }

        public HtmlGenericControl ContentArea
        {
            get { return contentArea; }
            set { contentArea = value; }
        }
        public string LastScrollPosition
        {
            get { return lastScrollPosition; }
            set { lastScrollPosition = value; }
        }
    }

    #region ------------------------- BUTTON MODE STRUCT ------------------------------------

    /// <summary>
    /// Read-only holders for the two ButtonMode strings, "TEXT" and "IMAGE".
    /// </summary>
    public class ButtonModeType
    {
        private string text = "TEXT";
        private string image = "IMAGE";

        public string Text
        {
            get { return text; }
        }

        public string Image
        {
            get { return image; }
        }
    }
    #endregion

    #region ------------------- MOBILE DEVICE - MEDIA HTML ITEM DETAIL ---------------------------
    // This class creates rows that contain HTML media controls (audio/video) for mobile devices using HTML5
    public class MobileMediaItem
    {
        /// <summary>
        /// Each Init method replaces trItem and tcItem, so an instance holds only the row from its
        /// most recent Init call.
        /// </summary>
        TableRow trItem;
        TableCell tcItem;

        //--------------- IMAGE ITEM -----------------------------
        public void InitImageItem(string strID, string strLabel)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitImageItem(): Entered"));
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            ImageButton btnImgItem = new ImageButton();
            btnImgItem.ID = string.Format("{0}", strID);
            tcItem.Controls.Add(btnImgItem);

            trItem.Cells.Add(tcItem);
        }

        //------------------- AUDIO ITEM ----------------------
        public void InitAudioItem(string strID, Global.MediaInfoType mInfo, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItem(): Entered"));

            int screenHeight = 0;
            // Width is capped at 640, and the player height is a tenth of the width. 480 gives 48;
            // 1024 is cut to 640 and gives 64.
            if (screenWidth >= 640)
                screenWidth = 640;

            screenHeight = screenWidth / 10;          // Default for display

            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            // Only the file name of mInfo.Path goes into the URL. The random 15-character nocache
            // value makes each URL distinct, so the browser does not reuse a cached response.
            string strSrcUrl = string.Format("AudioHandler/{0}?ButtonID={1}&type=MusicItem&nocache={2}", Path.GetFileName(mInfo.Path), strID, Utility.Common.Generate.RandomAlphaNumeric(15));
            string strHTML;
            strHTML = "";
            // Browsers that support <audio> ignore the nested <embed>. It is only rendered as
            // fallback content where <audio> is not supported.
            strHTML += "<" + @"audio" + @" autoplay controls id=""audioPlayer"">";
            strHTML += "<source src=\"" + strSrcUrl + @""" /> ";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";
            strHTML += @"quality=""best"" wmode=""transparent"" type=""application/x-shockwave-flash"" pluginspage=""http://www.macromedia.com/go/getflashplayer"">";
            strHTML += @"</" + @"embed" + @">";
            strHTML += @"</" + @"audio" + @">";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItem(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        //------------------- AUDIO ITEM ----------------------
        public void InitAudioItem_JWPlayer(string strButtonID, string strID, Global.MediaInfoType mInfo, int screenWidth, int playlistCount)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItem(): Entered"));

            int screenHeight = 0;
            if (screenWidth >= 640)
                screenWidth = 640;

            // A 16:9 height with integer division: 640 gives 360, 480 gives 270, 400 gives 225.
            screenHeight = screenWidth * 9 / 16;          // Default for display

            // Sixty per playlist item: 5 items give a playlist area of 300.
            int playListSize = (playlistCount * 60);

            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strButtonID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            // item= carries strID, while the cell ID uses strButtonID.
            string strSrcUrl = string.Format("transcoder/temp/{0}?autostart=true&repeat=always&item={2}&playlist.position=bottom&playlist.size={4}&backcolor=222222&frontcolor=ffffff", Path.GetFileName(mInfo.Path), strButtonID, strID, Utility.Common.Generate.RandomAlphaNumeric(15), playListSize);
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "autostart=" + "\"" + "true" + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "repeat=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> "; 
            
            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItem_JWPlayer(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitAudioItemAndroid(string strID, Global.MediaInfoType mInfo, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItemAndroid(): Entered"));

            if (screenWidth >= 640)
                screenWidth = 640;

            int screenHeight = screenWidth / 10;          // Default for display


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            string strHTML;
            strHTML = "";
            strHTML += "<embed src=\"http://www.google.com/reader/ui/3523697345-audio-player.swf\" ";
            strHTML += "flashvars=" + "\"" + "audioUrl=" + string.Format("AudioHandler/{0}?ButtonID={1}&type=MusicItem&autostart=true", Path.GetFileName(mInfo.Path), strID, Utility.Common.Generate.RandomAlphaNumeric(15)) + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"quality=""best"" wmode=""transparent"" type=""application/x-shockwave-flash"" pluginspage=""http://www.macromedia.com/go/getflashplayer"">";
            strHTML += @"</" + @"embed" + @">";


            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitAudioItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        //----------------------- VIDEO ITEM ---------------------
        public void InitVideoItem(string strID, Global.MediaInfoType mInfo, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): Entered"));

            int screenHeight = 0;
            if (screenWidth >= 720)
            {
                screenWidth = 720;
                screenHeight = 405;                             // On 16x9, width is 720, height is 405
            }
            else
            {
                screenHeight = screenWidth * 9 / 16;          // Default for video display 16x9
            }

            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            // The HTML5 source has no autostart parameter. The Flash fallback below adds
            // autostart=true.
            string strSrcUrl = string.Format("MediaHandler/{0}?ButtonID={1}", Path.GetFileName(mInfo.Path), strID);
            string strHTML;
            strHTML = "";
            strHTML += "<" + @"video" + @" autoplay controls id=" + "\"" + @"videoPlayer" + "\"" + "> ";
            strHTML += "<source src=\"" + strSrcUrl + @""" /> ";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + string.Format("MediaHandler/{0}?ButtonID={1}&autostart=true", Path.GetFileName(mInfo.Path), strID) + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += "stretching=" + "\"" + string.Format(@"{0}", "exactfit") + "\"" + " ";
            strHTML += @"/> ";
            strHTML += @"</" + @"video" + @"> ";
            
            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemHLS(string strID, int ffmpegID)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): Entered"));

            int screenWidth;
            int screenHeight;
            if (_activeOutputVideos.ContainsKey(ffmpegID))
            {
                screenWidth = _activeOutputVideos[ffmpegID].Width;
                screenHeight = _activeOutputVideos[ffmpegID].Height;
            }


            string strSrcUrl = "";
            // _activeStreamUrls must already hold ffmpegID, or the indexer throws
            // KeyNotFoundException. An .m3u8 extension, in any case, is linked directly from
            // transcoder/; any other file goes through VideoHandler.
            if (Path.GetExtension(_activeStreamUrls[ffmpegID]).ToUpper().Contains("M3U8"))
            {
                strSrcUrl = string.Format("./transcoder/{0}", Path.GetFileName(_activeStreamUrls[ffmpegID]));
            }
            else 
            {
                // ButtonID carries strID and ffmpegID separated by a comma. strID "V3" and
                // ffmpegID 7 give ButtonID=V3,7.
                strSrcUrl = string.Format("./VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}", Path.GetFileName(_activeStreamUrls[ffmpegID]), strID, ffmpegID.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15));
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            string strHTML;
            strHTML = "";
            strHTML += "<" + @"video" + @" controls ";
            strHTML += " src=" + @"""" + strSrcUrl + @"""" + @" > ";
            strHTML += @"</" + @"video" + @"> ";

            strHTML += @"<p id=" + @"""" + @"loadStatus" + @"""" + @">MOVIE LOADING...</p>";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemJWPlayer(string strID, int ffmpegID)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): Entered"));

            int screenWidth = 0;
            int screenHeight = 0;

            // Size comes from the transcoder's output video. Without an entry for ffmpegID, both
            // values stay 0 and the player is emitted at 0 x 0.
            if (_activeOutputVideos.ContainsKey(ffmpegID))
            {
                screenWidth = _activeOutputVideos[ffmpegID].Width;
                screenHeight = _activeOutputVideos[ffmpegID].Height;
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            // Unlike _activeOutputVideos above, _activeStreamUrls is not checked first and must
            // contain ffmpegID.
            string strSrcUrl = string.Format("./VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}", Path.GetFileName(_activeStreamUrls[ffmpegID]), strID, ffmpegID.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15));
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";

            tcItem.Text = strHTML;
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemiOS(string strID, string strStreamName, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): Entered"));

            int screenHeight = 0;

            if (screenWidth >= 720)
            {
                screenWidth = 720;
                screenHeight = 405;                             // On 16x9, width is 720, height is 405
            }
            else
            {
                screenHeight = screenWidth * 9 / 16;          // Default for video display 16x9
            }

            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            // strStreamName is given without an extension, so "abc" becomes "transcoder/abc.m3u8".
            string strSrcUrl = string.Format("transcoder/{0}.m3u8", strStreamName);
            string strHTML;
            strHTML = "";
            strHTML += "<" + @"video" + @" autoplay controls id=" + "\"" + @"videoPlayer" + "\"" + "> ";
            strHTML += "<source src=\"" + strSrcUrl + @""" /> ";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + string.Format("transcoder/{0}.m3u8?&autostart=true", strStreamName) + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += "stretching=" + "\"" + string.Format(@"{0}", "exactfit") + "\"" + " ";
            strHTML += @"/> ";
            strHTML += @"</" + @"video" + @"> ";
            

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItem(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemAndroid(string strID, int ffmpegID)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): Entered"));

            int screenWidth = 0;
            int screenHeight = 0;

            if (_activeOutputVideos.ContainsKey(ffmpegID))
            {
                screenWidth = _activeOutputVideos[ffmpegID].Width;
                screenHeight = _activeOutputVideos[ffmpegID].Height;
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            string strSrcUrl = string.Format("./VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}", Path.GetFileName(_activeStreamUrls[ffmpegID]), strID, ffmpegID.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15));
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemAndroid(string strID, int screenWidth, int ffmpegID)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): Entered"));

            int screenHeight = 0;
            // Android variants cap at 640 x 360, while the HTML5 and iOS video rows cap at 720 x
            // 405. Both sizes are 16:9.
            if (screenWidth >= 640)
            {
                screenWidth = 640;
                screenHeight = 360;                             // On 16x9, width is 640, height is 360
            }
            else
            {
                screenHeight = screenWidth * 9 / 16;          // Default for video display 16x9
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            string strSrcUrl = string.Format("VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}", Path.GetFileName(_activeStreamUrls[ffmpegID]), strID, ffmpegID.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15));
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemAndroid(string strID, Global.MediaInfoType mInfo, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): Entered"));

            int screenHeight = 0;
            if (screenWidth >= 640)
            {
                screenWidth = 640;
                screenHeight = 360;                             // On 16x9, width is 640, height is 360
            }
            else
            {
                screenHeight = screenWidth * 9 / 16;          // Default for video display 16x9
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            string strSrcUrl = string.Format("VideoHandler/{0}?ButtonID={1}&autostart=true&nocache={2}&transcodeto={3}", Path.GetFileName(mInfo.Path), strID, Utility.Common.Generate.RandomAlphaNumeric(15), screenWidth);
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        public void InitVideoItemAndroid(string strID, string strStreamName, int screenWidth)
        {
            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): Entered"));

            int screenHeight = 0;
            if (screenWidth >= 640)
            {
                screenWidth = 640;
                screenHeight = 360;                             // On 16x9, width is 640, height is 360
            }
            else
            {
                screenHeight = screenWidth * 9 / 16;          // Default for video display 16x9
            }


            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;


            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;


            // ".flv" is appended to the stream name under transcoder/stream/, the folder that
            // STREAM_URL names.
            string strSrcUrl = string.Format("transcoder/stream/{0}.flv?autostart=true", strStreamName);
            string strHTML;
            strHTML = "";
            strHTML += "<embed ";
            strHTML += "flashvars=" + "\"" + "file=" + strSrcUrl + "\"" + " ";
            strHTML += "allowfullscreen=" + "\"" + @"true" + "\"" + " ";
            strHTML += "allowscriptaccess=" + "\"" + @"always" + "\"" + " ";
            strHTML += "id=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "name=" + "\"" + @"player1" + "\"" + " ";
            strHTML += "src=" + "\"" + @"player.swf" + "\"" + " ";
            strHTML += "width=" + "\"" + string.Format(@"{0}", screenWidth) + "\"" + " ";
            strHTML += "height=" + "\"" + string.Format(@"{0}", screenHeight) + "\"" + " ";
            strHTML += @"/> ";

            tcItem.Text = strHTML;

            Global.LogEntry.Write(string.Format("Global.MobileMediaItem.InitVideoItemAndroid(): HTML to folllow:\r\n{0}", strHTML));

            trItem.Cells.Add(tcItem);
        }

        //-------------------
        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCItem
        {
            get { return tcItem; }
            set { tcItem = value; }
        }

    }
    #endregion

    #region ------------------ MOBILE DEVICE - MEDIA ITEM DETAIL ------------------
    // Each object represents one media element (audio, video, image)
    // Elements are stored in a dictionary  Dict<string, MobileMediaItem>
    // [key, object] is [file name, object]


    #region ------------------------- MOBILE BUTTON ITEM (TEXT, IMAGE) ---------------

    public class MobileButtonItem
    {
        TableRow trItem;
        TableCell tcItem;

        // Use only LinkButtonItem or ImageButtonItem
        LinkButton linkbuttonItem;                  // For text-based button (use trLabelItem)
        ImageButton imagebuttonItem;                // For image-based button (use trImageItem)

        Image imageItem;



        //--------------- TEXT ITEM -----------------------------
        public void InitTextItem(string strID, string strLabel)
        {
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.Height = 40;
            tcItem.Width = Unit.Percentage(80);
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            linkbuttonItem = new LinkButton();
            // The cell ID is "TC" + strID and the link ID is strID, so strID must be unique within
            // the table for both to stay unique.
            linkbuttonItem.ID = strID;
            linkbuttonItem.Text = string.Format("{0}", strLabel);
            linkbuttonItem.ForeColor = Color.White;
            linkbuttonItem.Font.Bold = true;
            linkbuttonItem.Font.Size = FontUnit.Point(10);

            tcItem.Controls.Add(linkbuttonItem);

            trItem.Cells.Add(tcItem);
        }

        //--------------- BUTTON IMAGE ITEM -----------------------------
        public void InitButtonImageItem(string strID, Global.MediaInfoType mInfo, int screenWidth, int screenHeight)
        {
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.ForeColor = Color.White;
            tcItem.Font.Bold = true;
            tcItem.Font.Size = FontUnit.Point(8);
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            imagebuttonItem = new ImageButton();
            imagebuttonItem.ID = string.Format("{0}", strID);
            
            // Width and Height go to ImageHandler as query values alongside the file name.
            imagebuttonItem.ImageUrl = string.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}", Path.GetFileName(mInfo.Path), strID, screenWidth, screenHeight);
            
            tcItem.Controls.Add(imagebuttonItem);

            trItem.Cells.Add(tcItem);
        }

        //--------------- IMAGE ITEM -----------------------------
        public void InitImageItem(string strID, Global.MediaInfoType mInfo, int screenWidth, int screenHeight)
        {
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.Style.Add("padding", "5px");
            tcItem.ForeColor = Color.White;
            tcItem.Font.Bold = true;
            tcItem.Font.Size = FontUnit.Point(8);
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            imageItem = new Image();
            imageItem.ID = string.Format("{0}", strID);

            imageItem.ImageUrl = string.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}", Path.GetFileName(mInfo.Path), strID, screenWidth, screenHeight);

            tcItem.Controls.Add(imageItem);

            trItem.Cells.Add(tcItem);
        }

        //-------------------
        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCItem
        {
            get { return tcItem; }
            set { tcItem = value; }
        }

        // Use only LinkButtonItem or ImageButtonItem
        public LinkButton LinkButtonItem                  // For text-based button (use trLabelItem)
        {
            get { return linkbuttonItem; }
            set { linkbuttonItem = value; }
        }

        public ImageButton ImageButtonItem               // For image-based button (use trImageItem)
        {
            get { return imagebuttonItem; }
            set { imagebuttonItem = value; }
        }

        public Image ImageItem
        {
            get { return imageItem; }
            set { imageItem = value; }
        }
        //--------------- DEVICE ITEM -----------------------------
        public void Init_Device(string strID, string strLabel)
        {
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;
            trItem.BorderWidth = Unit.Pixel(0);

            tcItem = new TableCell();
            tcItem.ID = string.Format("TC{0}", strID);
            tcItem.BorderWidth = Unit.Pixel(0);
            tcItem.Style.Add("padding", "0px");
            tcItem.Height = 25;
            tcItem.Width = Unit.Percentage(80);
            tcItem.HorizontalAlign = HorizontalAlign.Center;
            tcItem.VerticalAlign = VerticalAlign.Middle;

            linkbuttonItem = new LinkButton();
            linkbuttonItem.ID = strID;
            linkbuttonItem.Text = string.Format("{0}", strLabel);
            linkbuttonItem.ForeColor = Color.Red;
            linkbuttonItem.Font.Bold = true;
            linkbuttonItem.Font.Name = "Verdana";
            linkbuttonItem.Font.Size = FontUnit.Point(10);

            tcItem.Controls.Add(linkbuttonItem);

            trItem.Cells.Add(tcItem);
        }
    }
    #endregion ---------------
    #region ------------------------ MOBILE TEXT MESSAGE BOX -------------------------

    public class MobileTextMessagePane
    {
        TableRow trItem;
        TableCell tcLeftItem;
        TableCell tcRightItem;

        TextBox messageBox;
        private byte originatorID;
        private bool isoutgoing = false;
        private bool wasviewed = false;


        /// <summary>
        /// Builds a two-cell row. The message goes in the 80% cell on the side given by haAlign,
        /// and the other cell stays empty as a 20% spacer. Any value other than Left puts the
        /// message on the right.
        /// </summary>
        public void InitRowItem(string strMessage, HorizontalAlign haAlign)
        {
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            //------------ Left Cell
            tcLeftItem = new TableCell();
            tcLeftItem.HorizontalAlign = HorizontalAlign.Left;
            tcLeftItem.VerticalAlign = VerticalAlign.Middle;
            tcLeftItem.Font.Name = "Verdana";
            tcLeftItem.Font.Size = FontUnit.Point(10);

            //-------------- Right Cell
            tcRightItem = new TableCell();
            tcRightItem.HorizontalAlign = HorizontalAlign.Right;
            tcRightItem.VerticalAlign = VerticalAlign.Middle;
            tcRightItem.Font.Name = "Verdana";
            tcRightItem.Font.Size = FontUnit.Point(10);

            //---------------- Message box
            messageBox = new TextBox();
            messageBox.Text = strMessage;
            messageBox.TextMode = TextBoxMode.MultiLine;
            // Disabled and read-only: the box is for display, and a disabled input's value is not
            // posted back.
            messageBox.Enabled = false;
            messageBox.ReadOnly = true;
            messageBox.Font.Size = FontUnit.Point(10);
            messageBox.Width = Unit.Percentage(100);

            //----------- If horizontal alignment is set to 'Left', the message item will be contained in left cell
            if (haAlign == HorizontalAlign.Left)
            {
                tcRightItem.Width = Unit.Percentage(20);
                tcLeftItem.Width = Unit.Percentage(80);
                tcLeftItem.BackColor = Color.LightGoldenrodYellow;
                tcLeftItem.Style.Add("text-align", "left");
                tcLeftItem.BorderWidth = Unit.Pixel(10);
                tcLeftItem.BorderStyle = BorderStyle.Solid;
                tcLeftItem.BorderColor = Color.Transparent;
                tcLeftItem.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                // TableCell.Text is written out without encoding, so the message is HTML-encoded
                // here.
                tcLeftItem.Text = HttpUtility.HtmlEncode(strMessage);
            }
            else         // With horizontal alignment is set to 'Right', the message item will be contained in right cell
            {
                tcLeftItem.Width = Unit.Percentage(20);
                tcRightItem.Width = Unit.Percentage(80);
                tcRightItem.Style.Add("text-align", "left");
                tcRightItem.BorderWidth = Unit.Pixel(10);
                tcRightItem.BorderStyle = BorderStyle.Solid;
                tcRightItem.BorderColor = Color.Transparent;
                tcRightItem.BackColor = Color.LightGray;
                tcRightItem.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                TCRightItem.Text = HttpUtility.HtmlEncode(strMessage);
            }

            trItem.Cells.Add(tcLeftItem);
            trItem.Cells.Add(tcRightItem);
        }

        //-------------------
        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCLeftItem
        {
            get { return tcLeftItem; }
            set { tcLeftItem = value; }
        }

        public TableCell TCRightItem
        {
            get { return tcRightItem; }
            set { tcRightItem = value; }
        }

        //--------------

        public TextBox MessageBox
        {
            get { return messageBox; }
            set { messageBox = value; }
        }
        public byte OriginatorID
        {
            get { return originatorID; }
            set { originatorID = value; }
        }

        public bool isOutgoing
        {
            get { return isoutgoing; }
            set { isoutgoing = value; }
        }

        public bool  wasViewed
        {
            get { return wasviewed; }
            set { wasviewed = value; }
        }

    }
    #endregion ------------------------- END TEXT MESSAGE BOX -------------------------
    #region --------------------- TEXT MESSAGE PREVIEW BOX ---------------------------
    public class MobileTextMessagePreviewButton
    {
        TableRow trItem = new TableRow();
        TableCell tcItem = new TableCell();

        LinkButton linkbuttonItem;                  // For text-based button (use trLabelItem)

        public void InitButtonItem(MobileTextMessagePane msgItem, string strImageUrl)
        {
            Table table1 = new Table();
            TableRow tr1 = new TableRow();
            tr1.VerticalAlign = VerticalAlign.Middle;
            TableCell tc1 = new TableCell();
            tc1.HorizontalAlign = HorizontalAlign.Left;
            tc1.VerticalAlign = VerticalAlign.Middle;

            linkbuttonItem = new LinkButton();
            // The ID is "ID_" plus the originator, for example ID_101, so two preview buttons for
            // the same originator in one container would share an ID.
            linkbuttonItem.ID = string.Format("ID_{0}", msgItem.OriginatorID);
            // OriginatorID must be a key in _alActiveDeviceList, or the indexer throws
            // KeyNotFoundException.
            linkbuttonItem.Text = string.Format("{0}", Global._alActiveDeviceList[msgItem.OriginatorID].DeviceName);
            linkbuttonItem.ForeColor = Color.White;
            linkbuttonItem.Font.Bold = true;
            linkbuttonItem.Font.Name = "Verdana";
            linkbuttonItem.Font.Size = FontUnit.Point(10);

            tc1.Controls.Add(linkbuttonItem);
            tr1.Controls.Add(tc1);
            table1.Rows.Add(tr1);

            Table table2 = new Table();
            TableRow tr2 = new TableRow();
            tr2.VerticalAlign = VerticalAlign.Middle;
            TableCell tc2 = new TableCell();
            tc2.HorizontalAlign = HorizontalAlign.Left;
            tc2.VerticalAlign = VerticalAlign.Middle;
            tc2.Font.Name = "Verdana";
            tc2.Font.Size = FontUnit.Point(8);
            tc2.ForeColor = Color.White;
            // The preview is cut to 30 characters plus "..." and encoded after cutting, so an
            // entity such as &amp; is never split. A 45-character message shows only its first 30.
            if (msgItem.MessageBox.Text.Length > 30)
            {
                tc2.Text = string.Format("{0}...", HttpUtility.HtmlEncode(msgItem.MessageBox.Text.Substring(0, 30)));
            }
            else
            {
                tc2.Text = HttpUtility.HtmlEncode(msgItem.MessageBox.Text);
            }

            tr2.Controls.Add(tc2);
            table2.Rows.Add(tr2);


            // strImageUrl is written straight into the CSS background-image property, so it must
            // be a complete CSS value such as url(...).
            tcItem.Style.Add("background-image", strImageUrl);
            tcItem.Controls.Add(table1);
            tcItem.Controls.Add(table2);
            trItem.Controls.Add(tcItem);
        }

        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCItem
        {
            get { return tcItem; }
            set { tcItem = value; }
        }

        // Use only LinkButtonItem or ImageButtonItem
        public LinkButton LinkButtonItem                  // For text-based button (use trLabelItem)
        {
            get { return linkbuttonItem; }
            set { linkbuttonItem = value; }
        }


    }
    #endregion -------------------- END TEXT MESSAGE PREVIEW BOX ---------------------------

    #region --------------------- TEXT MESSAGE ITEM ---------------------------
    public class MobileTextMessageItem
    {
        private byte originatorID;

        public byte OriginatorID
        {
            get { return originatorID; }
            set { originatorID = value; }
        }

        private string message = String.Empty;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
    #endregion ------------------- END TEXT MESSAGE ITEM ---------------------------

    #region ------------------------ MOBILE TEXT INPUT ROW -------------------------

    public class MobileTextInputRow
    {
        TableRow trItem;
        TableCell tcLeftItem;
        TableCell tcRightItem;

        TextBox txtItem;			// (For Input Box)
        Button btnItem;				// (For Input Box)

        public void Init_Texbox_Row(string strID, string strLabel, string strJavaScriptFunction)
        {
            //------------------
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            //------------ Left Cell
            tcLeftItem = new TableCell();
            tcLeftItem.ID = string.Format("TC{0}", strID);
            tcLeftItem.Style.Add("padding", "5px");
            tcLeftItem.Width = Unit.Percentage(80);
            tcLeftItem.HorizontalAlign = HorizontalAlign.Right;
            tcLeftItem.VerticalAlign = VerticalAlign.Middle;

            txtItem = new TextBox();
            txtItem.ID = strID;
            txtItem.TextMode = TextBoxMode.MultiLine;
            txtItem.Rows = 3;
            txtItem.Width = Unit.Percentage(80);

            tcLeftItem.Controls.Add(txtItem);

            //-------------- Right Cell
            tcRightItem = new TableCell();
            tcRightItem.Style.Add("padding", "5px");
            tcRightItem.Width = Unit.Percentage(20);
            tcRightItem.HorizontalAlign = HorizontalAlign.Left;
            tcRightItem.VerticalAlign = VerticalAlign.Middle;

            btnItem = new Button();
            // The button ID is "BTN_" + strID, next to the TextBox whose ID is strID.
            btnItem.ID = string.Format("BTN_{0}", strID);
            btnItem.Text = string.Format("{0}", strLabel);
            btnItem.ForeColor = Color.White;
            btnItem.Font.Bold = false;
            btnItem.Font.Name = "Verdana";
            btnItem.Font.Size = FontUnit.Point(10);

            tcRightItem.Controls.Add(btnItem);

            //--------------

            trItem.Cells.Add(tcLeftItem);
            trItem.Cells.Add(tcRightItem);
        }

        public void Init_Label_Row(string strID, string strLabel)
        {
            //------------------
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black;

            //------------ Left Cell
            tcLeftItem = new TableCell();
            tcLeftItem.Style.Add("padding", "5px");
            tcLeftItem.Height = 25;
            tcLeftItem.Width = Unit.Percentage(80);
            tcLeftItem.HorizontalAlign = HorizontalAlign.Center;
            tcLeftItem.VerticalAlign = VerticalAlign.Middle;
            // The label goes into TableCell.Text unencoded, so the caller must pass HTML-safe
            // text.
            tcLeftItem.Text = strLabel;

            tcLeftItem.ForeColor = Color.White;
            tcLeftItem.Font.Name = "Verdana";
            tcLeftItem.Font.Size = FontUnit.Point(10);

            //-------------- Right Cell
            tcRightItem = new TableCell();
            tcRightItem.Style.Add("padding", "5px");
            tcRightItem.Width = Unit.Percentage(20);
            tcRightItem.HorizontalAlign = HorizontalAlign.Left;
            tcRightItem.VerticalAlign = VerticalAlign.Middle;

            //--------------

            trItem.Cells.Add(tcLeftItem);
            trItem.Cells.Add(tcRightItem);
        }

        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCLeftItem
        {
            get { return tcLeftItem; }
            set { tcLeftItem = value; }
        }

        public TableCell TCRightItem
        {
            get { return tcRightItem; }
            set { tcRightItem = value; }
        }

        //--------------

        public TextBox TXTItem
        {
            get { return txtItem; }
            set { txtItem = value; }
        }

        public Button BTNItem
        {
            get { return btnItem; }
            set { btnItem = value; }
        }
    }
    #endregion ------------------------- MOBILE TEXT INPUT ROW -------------------------

    #region ------------------------ MOBILE TABLE ITEM -------------------------

    public class MobileTableItem
    {
        TableRow trItem;
        TableCell tcLeftItem;
        TableCell tcRightItem;

        LinkButton linkbuttonItem;                  // For text-based button (use trLabelItem)

        public void BuildTextOnlyRow(string strLeftLabel, string strRightLabel)
        {
            //------------------
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black; ;

            //------------ Left Cell
            tcLeftItem = new TableCell();
            tcLeftItem.Style.Add("padding", "5px");
            tcLeftItem.Height = 25;
            tcLeftItem.Width = Unit.Percentage(50);
            tcLeftItem.HorizontalAlign = HorizontalAlign.Left;
            tcLeftItem.VerticalAlign = VerticalAlign.Middle;
            // Both labels go into TableCell.Text unencoded, so callers must pass HTML-safe text.
            tcLeftItem.Text = strLeftLabel;

            tcLeftItem.ForeColor = Color.White;
            tcLeftItem.Font.Name = "Verdana";
            tcLeftItem.Font.Size = FontUnit.Point(10);

            //-------------- Right Cell
            tcRightItem = new TableCell();
            tcRightItem.Style.Add("padding", "5px");
            tcRightItem.Height = 25;
            tcRightItem.HorizontalAlign = HorizontalAlign.Left;
            tcRightItem.VerticalAlign = VerticalAlign.Middle;
            tcRightItem.Text = strRightLabel;

            tcRightItem.ForeColor = Color.White;
            tcRightItem.Font.Name = "Verdana";
            tcRightItem.Font.Size = FontUnit.Point(10);

            //--------------

            trItem.Cells.Add(tcLeftItem);
            trItem.Cells.Add(tcRightItem);
        }

        //--------------- Client Info ----------------------------
        public void BuildTextAndLinkRow(string strLeftLabel, string strRightLabel)
        {
            //------------------
            trItem = new TableRow();
            trItem.VerticalAlign = VerticalAlign.Middle;
            trItem.BackColor = Color.Black; ;
            trItem.BorderWidth = Unit.Pixel(0);

            //------------ Left Cell
            tcLeftItem = new TableCell();
            tcLeftItem.Style.Add("padding", "5px");
            tcLeftItem.Height = 25;
            tcLeftItem.Width = Unit.Percentage(50);
            tcLeftItem.HorizontalAlign = HorizontalAlign.Left;
            tcLeftItem.VerticalAlign = VerticalAlign.Middle;
            tcLeftItem.Text = strLeftLabel;

            tcLeftItem.ForeColor = Color.White;
            tcLeftItem.Font.Name = "Verdana";
            tcLeftItem.Font.Size = FontUnit.Point(10);

            //-------------- Right Cell
            tcRightItem = new TableCell();
            tcRightItem.Style.Add("padding", "5px");
            tcRightItem.Height = 25;
            tcRightItem.HorizontalAlign = HorizontalAlign.Left;
            tcRightItem.VerticalAlign = VerticalAlign.Middle;

            linkbuttonItem = new LinkButton();
            // strRightLabel doubles as the LinkButton's ID, so two rows in one naming container
            // cannot share a right label.
            linkbuttonItem.ID = strRightLabel;
            linkbuttonItem.Text = string.Format("{0}", strRightLabel);
            linkbuttonItem.ForeColor = Color.White;
            linkbuttonItem.Font.Bold = false;
            linkbuttonItem.Font.Name = "Verdana";
            linkbuttonItem.Font.Size = FontUnit.Point(10);

            tcRightItem.Controls.Add(linkbuttonItem);

            //--------------

            trItem.Cells.Add(tcLeftItem);
            trItem.Cells.Add(tcRightItem);
        }

        //-------------------
        public TableRow TRItem
        {
            get { return trItem; }
            set { trItem = value; }
        }

        public TableCell TCLeftItem
        {
            get { return tcLeftItem; }
            set { tcLeftItem = value; }
        }

        public TableCell TCRightItem
        {
            get { return tcRightItem; }
            set { tcRightItem = value; }
        }

        //--------------

        // Use only LinkButtonItem or ImageButtonItem
        public LinkButton LinkButtonItem                  // For text-based button (use trLabelItem)
        {
            get { return linkbuttonItem; }
            set { linkbuttonItem = value; }
        }
    }
    #endregion ------------------ MOBILE TABLE ITEM -------------------------
    #endregion

    #endregion



    /// <summary>
    /// Initializes the environment structure AppEnv
    /// </summary>
    public static void Initialize()
    {
        _dsApplicationDevice.DeviceName = string.Format("ELSATRA Web Server");

        // Pending outgoing requests and messages from a previous run are dropped before the device
        // and media state is reset.
        ELSATRARequestHandlerOut._alRequestListOut.Clear();

        ELSATRAMessageHandler._alMessageList.Clear();

        ResponseDisplayQueue.Clear();

        //---------------
        _alActiveDeviceList.Clear();
        _instanceList.Clear();
        _commandList.Clear();
        _MobileDeviceCommandList.Clear();

        _connectedToServer = false;
        _deviceRegistered = false;
        _dataSetLoaded = false;
        _devicesLoaded = false;
        _loadCommands = false;
        _pageLoad = true;
        _selectedDevice.DeviceID = 0;
        //--------------- Media Properties

        _selectedMedia = new MediaInfoStructure();

        _movieList.Clear();
        _musicList.Clear();
        _pictureList.Clear();
        _recordedTVList.Clear();
        _videoList.Clear();
        _activeStreamUrls.Clear();
        _activeStreamNames.Clear();
        _activeProcessesByUser.Clear();
        _activeVideoUrls.Clear();
        _activeInputVideos.Clear();
        _activeOutputVideos.Clear();

        // These registry reads run before LogEntry is configured below. Any logging added to them
        // would happen before Initialize() is called on the log.
        InitMediaPaths();
        //--------------------
        NetCredentialsByteString = ReadRegistryItem("NetCredentials");
        //----------------------

        string strCommonAppPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "ELSATRA", "ELSATRA Web Server");
        //--------------

        LogEntry.EnableLog = true;
        // Both logs are set up before SetServerLANIP runs, because that method and everything it
        // calls write to LogEntry. Log files go to COMMON_APP_PATH\Logs, the same folder that
        // holds ELSATRAWebServer.ini.
        LogEntry.Path = Path.Combine(COMMON_APP_PATH, "Logs");
        LogEntry.Filename = LOGFILENAME;
        LogEntry.DeviceID = "1";

        // Initialize Log
        LogEntry.Initialize();          // METHOD 4 - No args version made public

        TraceLog.EnableLog = true;
        TraceLog.Path = Path.Combine(COMMON_APP_PATH, "Logs");
        TraceLog.Filename = "TRACE";
        LogEntry.DeviceID = "1";

        // Initialize Log
        TraceLog.Initialize();          // METHOD 4 - No args version made public

        //---------------- Determine the server LAN IP
        SERVER_LAN_IP = SetServerLANIP(strCommonAppPath);

        //---------------- Wait for message engine to quit, and then create server, and start it
        while (mhThread.IsAlive)
        {
            // Blocks with no time limit until the message-engine thread has ended. If that thread
            // never ends, Initialize never returns.
            Thread.Sleep(1000);
        }

        Thread.Sleep(3000);

        // A Thread object can be started only once. Any thread not running now, whether finished
        // or never started, is replaced with a fresh one so StartClient can call Start on it.
        if (!teThread.IsAlive)
        {
            // Create thread
            teThread = new Thread(TransactionEngine.TransactionClient);
        }
        if (!mhThread.IsAlive)
        {
            mhThread = new Thread(ELSATRAMessageHandler.MessageEngine);
        }

        TransactionEngine.CloseAllConnections();
        // The outgoing request list is emptied both before the wait and after closing connections,
        // so it is empty when StartClient runs next.
        ELSATRARequestHandlerOut._alRequestListOut.Clear();
    }

    #region Get EXTENDED FILE PROPERTIES
    /// <summary>
    /// Extension method (Global is static), called as fileInfo.GetDetails(). Returns shell column
    /// header mapped to this file's value for that column, skipping columns where the value is
    /// empty.
    /// </summary>
    public static Dictionary<string, string> GetDetails(this FileInfo fi)
    {
        Dictionary<string, string> metaData = new Dictionary<string, string>();
        Dictionary<int, string> dict = new Dictionary<int, string>();
        Shell32.Shell shell = new Shell32.Shell();
        // NameSpace returns null for a folder the shell cannot open, and ParseName then throws
        // NullReferenceException.
        Shell32.Folder objFolder = shell.NameSpace(fi.DirectoryName);

        Shell32.FolderItem folderItem = objFolder.ParseName(fi.Name);
        // Only columns 0 to 149 are queried.
        for (int i = 0; i < 150; i++)
        {
            // With a null item GetDetailsOf returns the column's header text. With the item it
            // returns that file's value.
            string value = objFolder.GetDetailsOf(null, i);
            string value2 = objFolder.GetDetailsOf(folderItem, i);
            if (value2 != null && value2 != "")
            {
                // Add throws ArgumentException if two non-empty columns share the same header
                // text.
                metaData.Add(value, value2);
                dict.Add(i, value2);
            }
        }
        return metaData;
    }

    public static string GetVideoLength(this FileInfo fi)
    {
        Dictionary<string, string> metaData = new Dictionary<string, string>();
        Dictionary<int, string> dict = new Dictionary<int, string>();

        Shell32.Shell shell = new Shell32.Shell();
        Shell32.Folder objFolder = shell.NameSpace(fi.DirectoryName);

        Shell32.FolderItem folderItem = objFolder.ParseName(fi.Name);
        // Returns the shell's display text for column 27, not a parsed TimeSpan.
        string value2 = objFolder.GetDetailsOf(folderItem, 27);

        return value2;
    }
    #endregion

    /// <summary>
    /// config file creation and location
    /// </summary>
    /// <returns>Server Address</returns>
    private static string SetServerLANIP(string path)
    {
        // Precedence, lowest to highest: the starting value of SERVER_LAN_IP, the address returned
        // by the online service, "localhost" when the registry shows a local server install, and a
        // non-empty SERVER_LAN_IP line in ELSATRAWebServer.ini. On a first run, the ini file is
        // written with whatever the earlier steps chose.
        string strServerIPfromConfigFile;               // Server IP read from config file
        string strHostPCAddress;                        // Host PC address

        //------------------------- STEP ONE - Report this web server's LAN IP to the online service

        strHostPCAddress = PingLocalIPInfo();

        // PingLocalIPInfo returns null on a failed request or a "no address" reply. It returns ""
        // when the reply did not decrypt to exactly two lines. Both count as failure here.
        if (string.IsNullOrEmpty(strHostPCAddress))
            Global.LogEntry.Write(string.Format("Global.SetServerLANIP(): FAILED to upload ELSATRA Web Server LAN IP to online DB, SERVER_LAN_IP returned: {0}", "0.0.0.0"));
        else
            Global.LogEntry.Write(string.Format("Global.SetServerLANIP(): SUCCESSFULLY uploadED ELSATRA Web Server LAN IP to online DB, SERVER_LAN_IP returned: {0}", SERVER_LAN_IP));

        // If ELSATRA server is running from local install, then set server LAN IP to 'localhost'
        if (CheckServerLocalInstall())
        {
            SERVER_LAN_IP = "localhost";
        }
        else if (!string.IsNullOrEmpty(strHostPCAddress))
        {
            // With no local install and no usable reply, SERVER_LAN_IP keeps its previous value,
            // which is "localhost" on first start.
            SERVER_LAN_IP = strHostPCAddress;
        }

        //----------------- STEP TWO - Check for existing config file, create if not found
        strServerIPfromConfigFile = CheckCreateConfigFile(path);                       // If config file doesnt exist, will create and write SERVER_LAN_IP=

        // If nothing returned from config file, then try again
        if (!string.IsNullOrEmpty(strServerIPfromConfigFile))
        {
            // A value read from an existing ini file overrides both earlier steps.
            SERVER_LAN_IP = strServerIPfromConfigFile;
        }
        else
        {
            // Try deleting the config file, and try again, to start the process all over
            string strIniConfigFile = Path.Combine(path, "ELSATRAWebServer.ini");

            // Delete the file if it exists and try again
            if (File.Exists(strIniConfigFile))
            {
                // One way to get here is an ini file whose SERVER_LAN_IP= line is empty. Deleting
                // it lets the next call write a fresh file from the current SERVER_LAN_IP, which
                // this branch leaves unchanged.
                Global.LogEntry.Write(String.Format(@"Global.SetServerLANIP(): DELETING: {0}", strIniConfigFile));
                File.Delete(strIniConfigFile);
                Thread.Sleep(200);
            }

            // Recall CheckCreateConfigFile, since we just erased the config file
            strServerIPfromConfigFile = CheckCreateConfigFile(path);
        }

        //---------------- If Server local IP was not able to be set, then error out
        if (string.IsNullOrEmpty(strServerIPfromConfigFile))
        {
            // Only logged. Startup continues with the SERVER_LAN_IP chosen in step one.
            Global.LogEntry.Write(string.Format("Global.SetServerLANIP(): An unknown error occurred while attempting to set up the config file.  strServerIPfromConfigFile={0}", strServerIPfromConfigFile));
        }

        //------------------- STEP FINAL - SET AND DIAGNOSE SERVER IP
        Global.LogEntry.Write(string.Format("Global.SetServerLANIP(): SERVER_LAN_IP is set.  SERVER_LAN_IP={0}", SERVER_LAN_IP));

        return SERVER_LAN_IP;
    }

    /// <summary>
    /// Sends this web server's LAN address to the online service and reads back the server IP it returns
    /// ------------WARNING--------------
    /// THIS METHOD SHOULD NOT CALL (INDIRECTLY) ANY METHODS THAT ARE REQUIRED TO BE RUN FIRST, AFTER TRTYING TO FIND LOCAL IP,
    /// AND FINAL SERVER IP IS NOT SET YET
    /// e.g., ALWAYS TEST THROOUGH TEDIOUS DIAGNOSTICS FROM SetServerLANIP() after any changes to code use
    /// </summary>
    /// <returns>Treated message received from the online service</returns>
    public static string PingLocalIPInfo()
    {
        Global.LogEntry.Write(string.Format("PingLocalIPInfo: Entered"));

        // ----- Determine LAN IP
        string strLocalIP = "";
        string strServerIPfromConfigFile = "";
        // Only the first IPv4 address in the resolver's order is used. If the machine has no IPv4
        // address at all, an empty address is still sent.
        string strHostName = Dns.GetHostName();				// Get system host name
        System.Net.IPAddress[] localIPArray = Dns.GetHostAddresses(strHostName);	// Get system IP addresses

        //  Select IPv4 address from list of IP address associated with this machine (if more than 1)
        // ------------- LOCAL IP is IPv4 for ELSATRA need this one
        foreach (System.Net.IPAddress ipA in localIPArray)
        {
            // Comparing the enum name "InterNetwork" is the same as testing for
            // AddressFamily.InterNetwork (IPv4). IPv6 addresses report InterNetworkV6 and are
            // skipped.
            if (ipA.AddressFamily.ToString() == "InterNetwork")
            {
                strLocalIP = ipA.ToString();
                break;
            }
        }

        // Set before any network call, so WEBSERVER_LAN_IP holds the local address even when the
        // post below fails.
        WEBSERVER_LAN_IP = strLocalIP;
        // -------------------------

        Global.LogEntry.Write(string.Format("PingLocalIPInfo: WEBSERVER_LAN_IP = {0}", strLocalIP));

        //----------------------- Add local IP and server name
        string strDataToAdd = "";
        string strEncrypted = "";

        // The plaintext is two CRLF-separated lines: the local IPv4 address, then the fixed name
        // "ELSATRA Web Server".
        strDataToAdd += string.Format("{0}\r\n", strLocalIP);
        strDataToAdd += string.Format("{0}", "ELSATRA Web Server");

        // The same Key and IV decrypt the reply below, so the online service must hold the same
        // pair.
        strEncrypted = EncrypDecrypClass.GetEncryptedByteString(strDataToAdd, Key, IV);

        // ---------------- Send server LAN IP request
        try
        {
            Utility.WebPostRequest.WebPostRequest wPing;

            //----------- Add URL of server, and all values to be sent
            wPing = new Utility.WebPostRequest.WebPostRequest(SEND_WEBSERVER_LAN_IP_URL);

            // The payload travels in the form field "encbytedata". The reply "encbytedata=null" is
            // checked for below.
            wPing.Add("encbytedata", strEncrypted);

            //---------------- Handle server returns
            Global.LogEntry.Write(string.Format("PingLocalIPInfo: Attempting to Ping = {0}", SEND_WEBSERVER_LAN_IP_URL));

            string strWebResponse = wPing.GetResponse();

            if (strWebResponse != null)
            {
                //--------------------- Stage 1 - Get the Web Response string only----------------
                string[] sPageArray = Regex.Split(strWebResponse, "\r\n");
                // Only the first line of the response body is treated as the encrypted payload.
                // Anything after the first CRLF is ignored.
                string sWebResponsePageOnly = sPageArray[0];

                //---------------------------- Stage 2 - DECRYPT page contents
                string sWebResponse = EncrypDecrypClass.DecryptByteString(sWebResponsePageOnly, Key, IV);

                //------------------------------ Stage 3 - PARSE page contents
                Global.LogEntry.Write(string.Format("PingLocalIPInfo(): Web site returned: {0}", sWebResponse.Substring(0)));

                string[] sArrayWebResponse;

                sArrayWebResponse = Regex.Split(sWebResponse, @"\r\n");

                // Exactly two lines are expected: the server address, then one more item that is
                // only logged. Any other count skips this block and returns "" rather than null.
                if (sArrayWebResponse.Length == 2)
                {
                    strServerIPfromConfigFile = sArrayWebResponse[0];
                    string strDataItem = sArrayWebResponse[1];

                    Global.LogEntry.Write(string.Format("PingLocalIPInfo(): decrypted returned: {0}, {1}", strServerIPfromConfigFile, strDataItem));

                    if (strServerIPfromConfigFile == "0.0.0.0" || strServerIPfromConfigFile == "encbytedata=null")
                    {
                        strServerIPfromConfigFile = null;
                        return strServerIPfromConfigFile;
                    }
                }

                Global.LogEntry.Write(string.Format("PingLocalIPInfo(): Returning: {0}", strServerIPfromConfigFile));
                return strServerIPfromConfigFile;
            }
        }
        catch (Exception ex)
        {
            Global.LogEntry.Write(string.Format("PingLocalIPInfo: ERROR: {0}", ex.ToString()));
        }
        // Reached on an exception or a null response.
        return null;
    }

    /// <summary>
    /// Sets up config file from zero, if config file does not exist, and checks port setings, as well as server IP definitions
    /// </summary>
    /// <param name="strPath">the path to the config file</param>
    /// <returns>Returns the SERVER_LAN_IP</returns>
    /// 
    /// THIS METHOD SHOULD NOT CALL (INDIRECTLY) ANY METHODS THAT ARE REQUIRED TO BE RUN FIRST, AFTER TRTYING TO FIND LOCAL IP,
    /// AND FINAL SERVER IP IS NOT SET YET
    /// e.g., ALWAYS TEST THROOUGH TEDIOUS DIAGNOSTICS FROM SetServerLANIP() after any changes to code use
    private static string CheckCreateConfigFile(string strPath)
    {
        //  DEPENDANCY: DIRECTORY PATH IS SUCCESSFULLY SET
        Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): Entered"));
        // Starts from the current SERVER_LAN_IP. That value is returned unchanged when the file
        // exists without a SERVER_LAN_IP line, or when an exception is caught.
        string strServerLANIP = SERVER_LAN_IP;

        try
        {
            string strIniConfigFile = Path.Combine(strPath, "ELSATRAWebServer.ini");

            Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): Configuration file path is {0}", strIniConfigFile));
            //-------------------- First Create Initial ELSATRA Config File - Create or read if existing
            if (!File.Exists(strIniConfigFile))
            {
                //-------------------- IF CONFIG FILE DOES NOT EXIST, CREATE NEW CONFIG FILE
                if (!string.IsNullOrEmpty(strServerLANIP))
                {
                    Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): {0}", "Creating a new ELSATRA config file"));
                    Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): SERVER_LAN_IP={0}", strServerLANIP));

                    //-------------------- Create file for writing
                    System.IO.StreamWriter sr;
                    // A new file is written only when there is a non-empty address to put in it.
                    // Otherwise no file is created and the empty value is returned.
                    sr = File.CreateText(strIniConfigFile);

                    //--------------------- Write the server IP to file for first time server usage
                    sr.WriteLine(String.Format(@"SERVER_LAN_IP={0}", strServerLANIP));

                    sr.Close();
                }
                else
                {
                    Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): {0}", "FAILED to create a new ELSATRA config file"));
                }
            }
            else
            {
                Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): Server = {0}", "Reading existing ELSATRA config file"));

                //------------------- Read in existing file
                System.IO.StreamReader sr = new System.IO.StreamReader(strIniConfigFile);

                string line;

                // Every line is scanned, so if several lines contain SERVER_LAN_IP= the last one
                // wins.
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains("SERVER_LAN_IP="))
                    {
                        // Contains matches anywhere in the line, and Replace removes every
                        // occurrence. "SERVER_LAN_IP=localhost" gives "localhost". An empty
                        // "SERVER_LAN_IP=" line gives "", which SetServerLANIP handles by
                        // recreating the file.
                        strServerLANIP = line.Replace("SERVER_LAN_IP=", "");
                        Global.LogEntry.Write(string.Format("Global.CheckCreateConfigFile(): read 'SERVER_LAN_IP={0}' from the config file", strServerLANIP));
                    }
                }
                sr.Close();
            }
        }
        catch (Exception ex)
        {
            Global.LogEntry.Write("Error creating config.  Check folder permissions (Users/TrustedInstallers)\r\n" + ex.ToString());
        }

        return strServerLANIP;
    }

    /// <summary>
    /// Checks whether the server is a local install or not.
    /// </summary>
    /// <returns>Returns the true or false</returns>
    /// ------------WARNING--------------
    /// THIS METHOD SHOULD NOT CALL (INDIRECTLY) ANY METHODS THAT ARE REQUIRED TO BE RUN FIRST, AFTER TRTYING TO FIND LOCAL IP,
    /// AND FINAL SERVER IP IS NOT SET YET
    /// e.g., ALWAYS TEST THROOUGH TEDIOUS DIAGNOSTICS FROM SetServerLANIP() after any changes to code use
    private static bool CheckServerLocalInstall()
    {
        string _registrySubKey = "SOFTWARE\\ELSATRA\\Setup";
        string _registryPathKey = "EvreTorPath";

        string strPath = ReadRegistryItem(_registrySubKey, _registryPathKey);

        // If the Registry Key does not exist, try the 64bit hive (x86 version on an 64 bit OS will end up here)
        if (string.IsNullOrEmpty(strPath))
        {
            _registrySubKey = "SOFTWARE\\Wow6432Node\\ELSATRA\\Setup";
            strPath = ReadRegistryItem(_registrySubKey, _registryPathKey);
        }

        // If nothing was  found in registry, then server not installed locally
        if (string.IsNullOrEmpty(strPath))
        {
            // Only the presence of a non-empty EvreTorPath value matters. The path itself
            // is not checked on disk.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Pings the online service to get server IPv4
    /// </summary>
    /// <returns>Returns the IPv4</returns>
    /// ------------WARNING--------------
    /// THIS METHOD SHOULD NOT CALL (INDIRECTLY) ANY METHODS THAT ARE REQUIRED TO BE RUN FIRST, AFTER TRTYING TO FIND LOCAL IP,
    /// AND FINAL SERVER IP IS NOT SET YET
    /// e.g., ALWAYS TEST THROOUGH TEDIOUS DIAGNOSTICS FROM SetServerLANIP() after any changes to code use
    private static string ResolveServerIP()
    {
        Global.LogEntry.Write(string.Format("Global.ResolveServerIP(): Entered"));

        string strServerIPfromConfigFile = "";

        try
        {
            //----------- Add server request values
            Utility.WebPostRequest.WebPostRequest wPing = new Utility.WebPostRequest.WebPostRequest(GET_SERVER_LAN_IP_URL);

            //---------------- Handle server returns
            Global.LogEntry.Write(string.Format("Global.ResolveServerIP(): Attempting to Ping = {0}", GET_SERVER_LAN_IP_URL));

            string strWebResponse = wPing.GetResponse();

            if (strWebResponse != null)
            {
                //--------------------- Get the Web Response string only----------------
                string[] sPageArray = Regex.Split(strWebResponse, "\r\n");

                // The first response line is taken as-is, with no decryption, unlike
                // PingLocalIPInfo. The method returns "" when an exception is caught.
                strServerIPfromConfigFile = sPageArray[0];

                if (!string.IsNullOrEmpty(strServerIPfromConfigFile))
                {
                    Global.LogEntry.Write(string.Format("Global.ResolveServerIP(): Set SERVER_LAN_IP = {0}", strServerIPfromConfigFile));
                }
            }
        }
        catch (Exception ex)
        {
            Global.LogEntry.Write(string.Format("ResolveServerIP: ERROR: {0}", ex.ToString()));
        }
        return strServerIPfromConfigFile;
    }

    /// <summary>
    /// Overloaded method to access registry item.  Requires the full key to the item (sSubKey)
    /// </summary>
    /// <param name="strSubKey"></param>
    /// <param name="strKey"></param>
    /// <returns>registry item value</returns>
    public static string ReadRegistryItem(string strSubKey, string strKey)
    {
        string strValue = "";

        // Create registry object
        ModifyRegistry myRegistry = new ModifyRegistry();

        // Registry Key to write or read from
        myRegistry.SubKey = strSubKey;

        // Read values from host registry
        strValue = myRegistry.Read(strKey);

        return strValue;
    }

    /// <summary>
    /// StartClient starts the thread that runs the CyteVio (TransactionEngine) code, waits for connectedToServer flag to set true, and then starts the 
    /// thread that runs the ELSATRAMessageHandler code
    /// </summary>
    /// <returns></returns>
    public static bool StartClient()
    {
        Global.LogEntry.Write(string.Format("Global.StartClient: {0}", "Entered"));

        // teThread.Start throws ThreadStateException if this Thread object was already started,
        // and the catch below then returns false. Initialize replaces stopped threads so that a
        // later call can start them again.
        try
        {
            //---------- Open and startup the transaction engine thread
            teThread.Start();

            bool retVal = false;

            //---------------- Spin, while waiting for the connection to the ELSATRA Web Server
            while (!retVal)
            {
                // Polls every 100 ms with no time limit. StartClient returns only after
                // _connectedToServer turns true or an exception is thrown, so the message handler
                // never starts before the connection exists.
                if (_connectedToServer)                    
                {
                    //-------------------------  Only 'after' connection is successful, then start the message handler thread
                    Global.LogEntry.Write(string.Format("Global.StartClient: {0}", "Attempting to start MessageEngine"));
                    mhThread.Start();

                    retVal = true;
                }
                Thread.Sleep(100);
            }

            return true;
        }
        catch (ThreadStateException tse)
        {
            // The exception object itself, not just its message, is queued for display.
            ResponseDisplayQueue.Add(tse);
            return false;
        }
        catch (ThreadInterruptedException tie)
        {
            ResponseDisplayQueue.Add(tie);
            return false;
        }
    }

    /// <summary>
    /// StopClient sends the 'DISCONNECT' message to the ELSATRA web server (sets this device as disconnected on the server)
    /// </summary>
    public static void StopClient()
    {
        CyteVio.TransactionEngine.SendMessage("/00/19/DISCONNECT:");
        Thread.Sleep(1000);
    }


    /// <summary>
    /// Reads the local path and URL registry items of each media type
    /// </summary>
    static private void InitMediaPaths()
    {
        lock (Global._BigLock)
        {
            //---------------- Empty out Media_Path list
            MediaLocalPath.Clear();
            // Cleared first because Add throws on a key that already exists, and InitMediaPaths
            // runs on every Initialize.
            MediaURL.Clear();

            foreach (string subKeyItem in MediaTypes)
            {
                // Values are stored as returned, empty ones included, so every MediaTypes entry
                // gets a key in both dictionaries.
                string strKeyPath = string.Format("{0}-Path", subKeyItem);
                string strKeyURL = string.Format("{0}-URL", subKeyItem);

                // Read the individual registry items (the actual media paths and URLs)
                string sURL = ReadRegistryItem(strKeyURL);
                string sPath = ReadRegistryItem(strKeyPath);

                // Add local path values
                MediaLocalPath.Add(subKeyItem, sPath);

                // Add URL values
                MediaURL.Add(subKeyItem, sURL);
            }
        }
    }

    /// <summary>
    /// Overloaded method to access registry item.  Must belong to application in ModifyRegistry.cs init sub key.  In this case "SOFTWARE\ELSATRA\ELSATRA Server"
    /// </summary>
    /// <param name="strKey"></param>
    /// <returns>registry item value</returns>
    public static string ReadRegistryItem(string strKey)
    {
        // Always reads under SOFTWARE\ELSATRA\ELSATRA Server. Use the two-argument overload for
        // any other key.
        string strValue = "";

        // Create registry object
        ModifyRegistry myRegistry = new ModifyRegistry();

        // Registry Key to write or read from
        myRegistry.SubKey = "SOFTWARE\\ELSATRA\\ELSATRA Server";

        // Read values from host registry
        strValue = myRegistry.Read(strKey);

        return strValue;
    }

    /// <summary>
    /// Sets the environment settings of the application device
    /// </summary>
    public static void GetEnvSettings()
    {
        // aDevice refers to _dsApplicationDevice itself, not a copy, so the settings below change
        // the shared application device.
        Global.DeviceStructure aDevice = _dsApplicationDevice;                  // Get from DeviceList for this running application device/software config

        LogEntry.Write("Global.GetEnvSettings(): started");

        aDevice.IsExtender = false;
        aDevice.DeviceType = "Web Controller";

        LogEntry.Write("Global.GetEnvSettings(): _deviceType = " + aDevice.DeviceType);
    }

    /// <summary>
    /// Returns the Device ID (as string) of a device when provided the device name
    /// </summary>
    /// <param name="strDeviceName"></param>
    /// <returns>Device ID (string) of the device</returns>
    public static string GetDeviceIDbyName(string strDeviceName)
    {
        string strDeviceID = "0";

        // foreach casts each element to DeviceStructure, so _instanceList must hold only
        // DeviceStructure objects; any other type throws InvalidCastException. The first matching
        // name wins, and "0" means no match.
        foreach (DeviceStructure aDevice in _instanceList)
        {
            if (aDevice.DeviceName == strDeviceName)
            {
                strDeviceID = aDevice.DeviceID.ToString();
                break;
            }
        }
        return strDeviceID;
    }
    //====================================================================================
    /// <summary>
    /// Gets the device ID of selected target device for the client that is running in the Web Controller
    /// </summary>
    /// <param name="thisDeviceName"></param>
    /// <returns>Device ID (string) of the device</returns>
    public static string GetSelectedDeviceID(string thisDeviceName)
    {
        string strDeviceID = "0";

        foreach (DeviceStructure aDevice in Global._instanceList)
        {
            if (aDevice.DeviceName == thisDeviceName)
            {
                strDeviceID = aDevice.SelectedDeviceID.ToString();
                break;
            }

        }
        return strDeviceID;
    }
    //====================================================================================
    /// <summary>
    /// Set the device ID of selected target device for the client that is running in the Web Controller
    /// </summary>
    /// <param name="thisDeviceName"></param>
    /// <param name="selectedDeviceID"></param>
    public static void SetSelectedDeviceID(string thisDeviceName, string selectedDeviceID)
    {
        foreach (DeviceStructure aDevice in Global._instanceList)
        {
            if (aDevice.DeviceName == thisDeviceName)
            {
                // Convert.ToByte accepts "0" to "255", and a null string gives 0. Non-numeric text
                // throws FormatException and out-of-range values throw OverflowException. With no
                // matching name, nothing changes.
                aDevice.SelectedDeviceID = Convert.ToByte(selectedDeviceID);
                break;
            }

        }
    }
    /// <summary>
    /// Draws the list of device IDs colon (:) separated of active devices from the _alActiveDeviceList<byte,DeviceStructure> dictionary to populate
    /// the dropdownlist
    /// </summary>
    /// <returns></returns>
    //====================================================================================
    public static string GetUpdatedDeviceIDList()
    {
        string strDevices = "";

        string strRequestEntry = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();

        // Clone dbActiveDevice dictionary to a new list (allows modification of original list at the same time)
        Dictionary<byte, Global.DeviceStructure> clonedActiveDevList = new Dictionary<byte, Global.DeviceStructure>(Global._alActiveDeviceList); 

        foreach (Global.DeviceStructure anActiveDevice in clonedActiveDevList.Values)
        {
            // Only IDs of 100 and above are listed.
            if (anActiveDevice.DeviceID >= 100)
            {
                // Check each device for idle time; only devices within the timeout (in minutes) are listed
                DateTime dtNow = DateTime.Now;

                TimeSpan tsResults = dtNow - anActiveDevice.LastUpdate;

                // Inclusive: a device idle for exactly 1440 minutes is still listed.
                if (tsResults.TotalMinutes <= WEBCONTROLLER_DEVICE_TIMEOUT)
                {
                    if (strDevices == "")
                    {
                        strDevices = anActiveDevice.DeviceID.ToString();
                    }
                    else
                    {
                        // The result is colon-separated in dictionary order, for example
                        // "100:101:105". It is "" when no device qualifies.
                        strDevices += string.Format(@":{0}", anActiveDevice.DeviceID.ToString());
                    }
                }
            }
        }

        return strDevices;
    }
    /// <summary>
    /// Fills _commandList for _selectedDevice. A command is kept when its Device column contains
    /// the selected device's type (case-insensitive substring) and its Status is DONE (added as-is)
    /// or TEST (added with a "&lt;TEST&gt;" prefix). Any other status is skipped.
    /// </summary>
    public static void LoadCommands()
    {
        //-------------------- Pull back a command list based on this device
        ArrayList AC = new ArrayList();

        string sDevice = _selectedDevice.DeviceID.ToString();       // Set this in device list to connect to the client
        string type = DBlink.GetFieldData(@"DeviceList", @"DeviceType", sDevice, @"DeviceID");

        AC = DBlink.GetColumnData(@"CommandList", @"Command");
        // Cleared even when the device type cannot be read, which leaves the list empty in that
        // case.
        _commandList.Clear();

        if (type != null)
        {
            foreach (string aCommand in AC)
            {

                // Assumes every command row has non-null Status and Device values, since ToUpper
                // is called on both.
                string sStatus = DBlink.GetFieldData(@"CommandList", @"Status", aCommand, @"Command");
                string sDevices = DBlink.GetFieldData(@"CommandList", @"Device", aCommand, @"Command");

                // Check if the current commands expected device contains the client name from Device List, is done, or is test cases
                if (sDevices.ToUpper().Contains(type.ToUpper()))
                {
                    // Substring match: the type "Media Center" matches a Device value "Media
                    // Center, XBox360", and any longer name that contains it.
                    if (sStatus.ToUpper() == "DONE")
                        _commandList.Add(aCommand);
                    else if (sStatus.ToUpper() == "TEST")
                        _commandList.Add(string.Format("<TEST>{0}",aCommand));
                }
            }
        }
    }

    /// <summary>
    /// Pulls the commands from the iPhoneCommands table whose menu matches the type of the device selected by the given device
    /// </summary>
    /// <param name="selectedDeviceName"></param>
    public static void LoadMobileDeviceCommands(string selectedDeviceName)
    {
        //-------------------- Pull back a command list based on this device
        System.Collections.ArrayList AC = new System.Collections.ArrayList();

        // GetSelectedDeviceID returns "0" for an unknown name and the stored selected ID
        // otherwise. Convert.ToByte below needs a value from 0 to 255.
        string sDevice = GetSelectedDeviceID(selectedDeviceName);       // Set this in device list to connect to the client

        string type = "Web Controller";				// DEFAULT TO WEB CONTROLLER WHEN DEVICE ID == 255

        // Get the DEVICE CLIENT TYPE, ONLY IF DEVICE_ID IS A CONNECTED DEVICE!!!!
        if (Convert.ToByte(sDevice) >= 100)
        {
            type = DBlink.GetFieldData(@"DeviceList", @"DeviceType", sDevice, @"DeviceID");
        }

        // This will pull back the MC commands ("MC" is the DB designator) for Xbox and MediaCenter
        // So if selected Media device is "XBox360", it will convert type to "MediaCenter" and pull back the right exposed MC commands from the db
        if (type != null && type.ToUpper() == "XBOX360")
            type = "Media Center";

        AC = DBlink.GetColumnData(@"iPhoneCommands", @"Command");

        // Cleared before the loop, so a type with no matching Menu value yields an empty list.
        _MobileDeviceCommandList.Clear();

        if (type != null)
        {
            foreach (string aCommand in AC)
            {

                string strMenuValue = DBlink.GetFieldData(@"iPhoneCommands", @"Menu", aCommand, @"Command");

                // Case-insensitive substring match of the device type against the Menu column.
                if (strMenuValue.ToUpper().Contains(type.ToUpper()))
                {
                    _MobileDeviceCommandList.Add(aCommand);
                }
            }
        }
    } 


    /// <summary>
    /// max is exclusive: RandomNumber(1000, 9999) gives 1000 to 9998. Each call seeds a new Random
    /// from the clock, so calls made close together can return the same number.
    /// </summary>
    private static int RandomNumber(int min, int max)
    {
        Random random = new Random();
        return random.Next(min, max);
    }
    private static string RandomString(int size, bool lowerCase)
    {
        StringBuilder builder = new StringBuilder();
        Random random = new Random();
        char ch;
        for (int i = 0; i < size; i++)
        {
            // 26 * NextDouble() + 65 lies in [65, 91), so the floor gives 65 to 90, which is 'A'
            // to 'Z'.
            ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
            builder.Append(ch);
        }
        if (lowerCase)
            return builder.ToString().ToLower();
        return builder.ToString();
    }
    /// <summary>
    /// Ten characters: four lower-case letters, four digits, then two upper-case letters, for
    /// example "kqfz4821MB".
    /// </summary>
    public static string GetRandomAlphanumeric()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(RandomString(4, true));
        builder.Append(RandomNumber(1000, 9999));
        builder.Append(RandomString(2, false));
        return builder.ToString();
    }
    public static Label WriteToPage(string strOut)
    {
        Label output = new Label();
        // Label.Text is rendered without encoding, so strOut must already be HTML-safe.
        output.Text = string.Format(@"{0}", strOut);
        output.ForeColor = System.Drawing.Color.White;
        output.Font.Bold = false;
        return output;
    }
}
