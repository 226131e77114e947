/*
 * Runs a Media Center add-in client. Start names this machine's device, opens the log under the
 * shared application-data folder, and loads or creates an ini file holding the server address and
 * debug flag. It then starts a 1.5-second status timer, records whether the host is a console or
 * an extender, and hands the calling thread to StartClient, which never returns. StartClient keeps
 * a TransactionEngine thread running and creates the message handler once the static
 * _connectedToServer flag turns true. Most state is static and shared between these threads:
 * connection flags, the device list, and ResponseDisplayQueue, which StartClient's exception
 * handlers fill and timer1_Tick drains into the log.
 */
using System;
using System.Collections.Generic;

using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter;

using System.Web;
using System.Windows.Forms;

using System.IO;
using System.Threading;

using System.Text.RegularExpressions;
using System.Collections;

using Utility;
using Utility.Logging;

namespace CyteVio
{
    /// <summary>
    /// Plain holder for one device's identity and role; every field keeps its placeholder default
    /// until code such as Start or GetEnvSettings overwrites it.
    /// </summary>
    public class DeviceStructure
    {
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

        public bool IsExtender
        {
            get { return isExtender; }
            set { isExtender = value; }
        }

        /// <summary>
        /// Start replaces DeviceName and GetEnvSettings replaces DeviceType and IsExtender for
        /// ThisDevice; the other fields keep these defaults unless set elsewhere.
        /// </summary>
        byte deviceID = 0xFF;
        string deviceName = "??";
        string deviceFriendlyName = "??";
        string deviceLocation = "??";
        string deviceDescription = "??";
        string deviceIP = "??";
        string deviceType = "Media Center";
        string deviceCapabilities = "Send, Receive";
        bool isExtender;
    }
    /// <summary>
    /// Add-in model object whose constructor publishes itself in the static _instance, so
    /// StartClient can pass it to the message handler; almost everything else here is static and
    /// shared across threads.
    /// </summary>
    public class Application : ModelItem
    {
        /// <summary>
        /// Queried by ResolveServerIP only when no ini file exists yet; the first line of its reply
        /// becomes SERVER.
        /// </summary>
        public const string LOCALIP_URL = "http://discovery.example/ping/GetLocalIP.aspx";
        public const int MAX_SEQUENCE = 25;
        public const int REQ_SEQ_START = 1;
        /// <summary>
        /// Given to the logger as the file name inside the Logs folder under the data path.
        /// </summary>
        public const string LOGFILENAME = "CyteVio";

        /// <summary>
        /// Both flags are set together from the DEBUG= line of the ini file and stay false unless
        /// that line says true.
        /// </summary>
        public static bool debuggerMode = false;
        public static bool logLongMessages = false;

        //Automatic variables
        public static string SERVER = "localhost";
        
        
        //Other variables
        public static DeviceStructure ThisDevice = new DeviceStructure();

        //Lists and tables
        public static object _BigLock = new object();
        /// <summary>
        /// Holds exception objects added by StartClient's catch blocks; timer1_Tick logs them and
        /// removes them one at a time under _BigLock.
        /// </summary>
        public static ArrayList ResponseDisplayQueue = new ArrayList();
        /// <summary>
        /// Cleared under _BigLock and the message lock before each new connection attempt;
        /// timer1_Tick casts every entry to DeviceStructure, so only that type may be added.
        /// </summary>
        public static ArrayList _alActiveDeviceList = new ArrayList();


        //Key variables
        public static bool _connectedToServer = false;
        /// <summary>
        /// Keeps StartClient's wait loop running; it turns false either when a connection is seen
        /// or when the retry budget runs out.
        /// </summary>
        public static bool _attemptToConnect = true;
        /// <summary>
        /// Both are reset to false by every timer tick that finds the client disconnected, so they
        /// read true only while connected.
        /// </summary>
        public static bool _deviceRegistered = false;
        public static bool _dataSetLoaded = false;
        public static bool _devicesLoaded = false;
        public static bool _loadCommands = false;
        public static bool _showConnectionMessage = true;
        public static DeviceStructure _selectedDevice = new DeviceStructure();
        /// <summary>
        /// Each maps a string key to a command, a path and a display name for one kind of media.
        /// </summary>
        public static Dictionary<string, MediaInfoType> _movieList = new Dictionary<string, MediaInfoType>();
        public static Dictionary<string, MediaInfoType> _musicList = new Dictionary<string, MediaInfoType>();
        public static Dictionary<string, MediaInfoType> _pictureList = new Dictionary<string, MediaInfoType>();
        public static Dictionary<string, MediaInfoType> _recordedTVList = new Dictionary<string, MediaInfoType>();
        public static Dictionary<string, MediaInfoType> _videoList = new Dictionary<string, MediaInfoType>();

        public static string[] MediaList = null;
        /// <summary>
        /// Current media item whose Info text VideoInfo and AudioInfo parse; those types read it in
        /// their field initializers, so it must be non-null before Video or Audio is used.
        /// </summary>
        public static MediaInfo _selectedMedia;

        /// <summary>
        /// Three settable strings for one media entry; none of them is validated.
        /// </summary>
        public class MediaInfoType
        {
            string command;
            public string Command
            {
                get { return command; }
                set { command = value; }
            }

            string path;
            public string Path
            {
                get { return path; }
                set { path = value; }
            }

            string displayName;
            public string DisplayName
            {
                get { return displayName; }
                set { displayName = value; }
            }
        }

        /// <summary>
        /// Fires every 1500 ms once Start wires up timer1_Tick and starts it.
        /// </summary>
        Microsoft.MediaCenter.UI.Timer timer1 = new Microsoft.MediaCenter.UI.Timer();
        public static DataConnection DBlink = new DataConnection();
        /// <summary>
        /// Start sets Path and Filename and calls Initialize before its first Write.
        /// </summary>
        public static Log LogEntry = new Log();

        /// <summary>
        /// Copied from MyAddIn's static fields when Application's statics are initialized; later
        /// changes to MyAddIn's fields do not show up here.
        /// </summary>
        public static IntPtr _wmcAppPtr = MyAddIn._wmcAppPtr;
        public static IntPtr _ehProcessPtr = MyAddIn._ehProcessPtr;

        /// <summary>
        /// Replaced on every reconnect pass in StartClient.
        /// </summary>
        public static Thread teThread;
        public static Application _instance;

        private AddInHost host;

        /// <summary>
        /// Stores the host and publishes this instance in _instance; StartClient later hands
        /// _instance to the message handler, so construction must come first.
        /// </summary>
        public Application(AddInHost host)
        {
            this.host = host;
            _instance = this;
        }

        /// <summary>
        /// Returns null when no host was given; GetEnvSettings reads host directly instead and
        /// falls back to a console setting if that throws.
        /// </summary>
        public MediaCenterEnvironment MediaCenterEnvironment
        {
            get { return ((host != null) ? host.MediaCenterEnvironment : null); }
        }

        /// <summary>
        /// Status of one playing item as four strings, each paired with a Loaded flag; Video and
        /// Audio parse the Info text of the static _selectedMedia, not of this instance.
        /// </summary>
        public class MediaInfo
        {
            VideoInfo video;
            AudioInfo audio;

            string state = "Unknown";
            public string State
            {
                get { return state; }
                set { state = value; }
            }

            string type = "Unknown";
            public string Type
            {
                get { return type; }
                set { type = value; }
            }

            string position = "Unknown";
            public string Position
            {
                get { return position; }
                set { position = value; }
            }

            string info = "Unknown";
            public string Info
            {
                get { return info; }
                set { info = value; }
            }

            bool stateLoaded = false;
            public bool StateLoaded
            {
                get { return stateLoaded; }
                set { stateLoaded = value; }
            }

            bool typeLoaded = false;
            public bool TypeLoaded
            {
                get { return typeLoaded; }
                set { typeLoaded = value; }
            }

            bool positionLoaded = false;
            public bool PositionLoaded
            {
                get { return positionLoaded; }
                set { positionLoaded = value; }
            }

            bool infoLoaded = false;
            public bool InfoLoaded
            {
                get { return infoLoaded; }
                set { infoLoaded = value; }
            }

            bool initialized = false;
            public bool Initialized
            {
                // Derived from the four Loaded flags, not from the stored field, so it turns true
                // only once State, Type, Position and Info have all been marked loaded.
                get { return PositionLoaded && InfoLoaded && StateLoaded && TypeLoaded; }
                set { initialized = value; }
            }

            /// <summary>
            /// Splits Info written as key,value pairs with a separator after the last value. For
            /// "Name,Clip,Title,Intro,Duration,90,URI,file," titleIndex is 10, durationIndex is 22
            /// and uriIndex is 34. That yields "Name,Clip", "Title,Intro", "Duration,90" and
            /// "URI,file"; each length subtracts one to drop the separator before the next marker.
            /// </summary>
            public class VideoInfo
            {
                Dictionary<string, string> videoPair = new Dictionary<string, string>();

                /// <summary>
                /// Field initializers run before the constructor body, so these read _selectedMedia
                /// at construction. Markers are found on an upper-cased copy, so any case matches,
                /// while the substrings keep the original text. A missing marker gives -1 and makes
                /// at least one Substring below throw ArgumentOutOfRangeException.
                /// </summary>
                int titleIndex = _selectedMedia.Info.ToUpper().IndexOf("TITLE,");
                int durationIndex = _selectedMedia.Info.ToUpper().IndexOf("DURATION,");
                int uriIndex = _selectedMedia.Info.ToUpper().IndexOf("URI,");

                public VideoInfo()
                {
                    // Builds the dictionary at construction, so malformed Info throws out of the
                    // constructor and therefore out of MediaInfo.Video.
                    videoPair = VideoPair;
                }

                public string Name
                {
                    get
                    {
                        // Takes everything before the Title marker, minus the one separator
                        // character.
                        int iLength = titleIndex - 1;
                        return (_selectedMedia.Info.Substring(0, iLength));
                    }
                }

                public string Title
                {
                    get
                    {
                        int iLength = durationIndex - titleIndex - 1;
                        return (_selectedMedia.Info.Substring(titleIndex, iLength));
                    }
                }

                public string Duration
                {
                    get
                    {
                        int iLength = uriIndex - durationIndex - 1;
                        return (_selectedMedia.Info.Substring(durationIndex, iLength));
                    }
                }

                public string URI
                {
                    get
                    {
                        // Runs to the end but stops one character short, so Info is expected to
                        // end with a separator after the URI value; without it, the value's last
                        // character is lost.
                        int iLength = (_selectedMedia.Info.Length) - uriIndex - 1;
                        return (_selectedMedia.Info.Substring(uriIndex, iLength));
                    }
                }

                /// <summary>
                /// Rebuilt on every read. Each segment is split on commas and parts 0 and 1 become
                /// key and value, so a value containing a comma keeps only its first piece. A
                /// segment with no comma throws IndexOutOfRangeException, and a repeated key makes
                /// Add throw ArgumentException.
                /// </summary>
                public Dictionary<string, string> VideoPair
                {
                    get
                    {
                        videoPair.Clear();
                        string[] s = Name.Split(',');
                        videoPair.Add(s[0], s[1]);

                        s = Title.Split(',');
                        videoPair.Add(s[0], s[1]);

                        s = Duration.Split(',');
                        videoPair.Add(s[0], s[1]);

                        s = URI.Split(',');
                        videoPair.Add(s[0], s[1]);

                        return videoPair;
                    }
                }
            }

            /// <summary>
            /// Same scheme as VideoInfo for a track. Info must hold the markers in the order the
            /// index fields below assume, starting with the album title segment and ending with
            /// ProductionCompany plus a trailing separator. Each property's length is the distance
            /// to the next marker.
            /// </summary>
            public class AudioInfo
            {
                Dictionary<string, string> audioPair = new Dictionary<string, string>();

                /// <summary>
                /// Read from _selectedMedia when the object is created, as in VideoInfo; if the
                /// markers appear in another order, some lengths turn negative and Substring
                /// throws.
                /// </summary>
                int trackartistIndex = _selectedMedia.Info.ToUpper().IndexOf("TRACKARTIST,");
                int genreIndex = _selectedMedia.Info.ToUpper().IndexOf("GENRE,");
                int releasedateIndex = _selectedMedia.Info.ToUpper().IndexOf("RELEASEDATE,");
                int labelIndex = _selectedMedia.Info.ToUpper().IndexOf("LABEL,");
                int tracknumberIndex = _selectedMedia.Info.ToUpper().IndexOf("TRACKNUMBER,");
                int trackdurationIndex = _selectedMedia.Info.ToUpper().IndexOf("TRACKDURATION,");
                int tracktitleIndex = _selectedMedia.Info.ToUpper().IndexOf("TRACKTITLE,");
                int trackcomposerIndex = _selectedMedia.Info.ToUpper().IndexOf("TRACKCOMPOSER,");
                int uriIndex = _selectedMedia.Info.ToUpper().IndexOf("URI,");
                int albumartistIndex = _selectedMedia.Info.ToUpper().IndexOf("ALBUMARTIST,");
                int productioncompanyIndex = _selectedMedia.Info.ToUpper().IndexOf("PRODUCTIONCOMPANY,");

                public AudioInfo()
                {
                    audioPair = AudioPair;
                }

                public string AlbumTitle
                {
                    get
                    {
                        // The text before the first marker, minus its separator, is the album
                        // title segment.
                        int iLength = trackartistIndex - 1;
                        return (_selectedMedia.Info.Substring(0, iLength));
                    }
                }

                public string TrackArtist
                {
                    get
                    {
                        int iLength = genreIndex - trackartistIndex - 1;
                        return (_selectedMedia.Info.Substring(trackartistIndex, iLength));
                    }
                }

                public string Genre
                {
                    get
                    {
                        int iLength = releasedateIndex - genreIndex - 1;
                        return (_selectedMedia.Info.Substring(genreIndex, iLength));
                    }
                }

                public string ReleaseDate
                {
                    get
                    {
                        int iLength = labelIndex - releasedateIndex - 1;
                        return (_selectedMedia.Info.Substring(releasedateIndex, iLength));
                    }
                }

                public string Label
                {
                    get
                    {
                        int iLength = tracknumberIndex - labelIndex - 1;
                        return (_selectedMedia.Info.Substring(labelIndex, iLength));
                    }
                }

                public string TrackNumber
                {
                    get
                    {
                        int iLength = trackdurationIndex - tracknumberIndex - 1;
                        return (_selectedMedia.Info.Substring(tracknumberIndex, iLength));
                    }
                }

                public string TrackDuration
                {
                    get
                    {
                        int iLength = tracktitleIndex - trackdurationIndex - 1;
                        return (_selectedMedia.Info.Substring(trackdurationIndex, iLength));
                    }
                }

                public string TrackTitle
                {
                    get
                    {
                        int iLength = trackcomposerIndex - tracktitleIndex - 1;
                        return (_selectedMedia.Info.Substring(tracktitleIndex, iLength));
                    }
                }


                public string TrackComposer
                {
                    get
                    {
                        int iLength = (uriIndex) - trackcomposerIndex - 1;
                        return (_selectedMedia.Info.Substring(trackcomposerIndex, iLength));
                    }
                }

                public string URI
                {
                    get
                    {
                        int iLength = albumartistIndex - uriIndex - 1;
                        return (_selectedMedia.Info.Substring(uriIndex, iLength));
                    }
                }

                public string AlbumArtist
                {
                    get
                    {
                        int iLength = productioncompanyIndex - albumartistIndex - 1;
                        return (_selectedMedia.Info.Substring(albumartistIndex, iLength));
                    }
                }

                public string ProductionCompany
                {
                    get
                    {
                        // Stops one character before the end, expecting a trailing separator as in
                        // VideoInfo.URI.
                        int iLength = (_selectedMedia.Info.Length) - productioncompanyIndex - 1;
                        return (_selectedMedia.Info.Substring(productioncompanyIndex, iLength));
                    }
                }

                /// <summary>
                /// Rebuilt on each read in the order listed, with the same split, index and
                /// duplicate-key rules as VideoPair.
                /// </summary>
                public Dictionary<string, string> AudioPair
                {
                    get
                    {
                        audioPair.Clear();
                        string[] s = AlbumTitle.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = TrackArtist.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = Genre.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = ReleaseDate.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = Label.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = TrackNumber.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = TrackTitle.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = TrackComposer.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = URI.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = AlbumArtist.Split(',');
                        audioPair.Add(s[0], s[1]);

                        s = ProductionCompany.Split(',');
                        audioPair.Add(s[0], s[1]);

                        return audioPair;
                    }
                }
            }

            /// <summary>
            /// Each read creates a new parser over the current _selectedMedia.Info, so the result
            /// follows whichever item is selected at that moment.
            /// </summary>
            public VideoInfo Video
            {
                get
                {
                    return (new VideoInfo ());
                }
            }

            /// <summary>
            /// Same per-read construction as Video, using the audio markers.
            /// </summary>
            public AudioInfo Audio
            {
                get
                {
                    return (new AudioInfo());
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order. The log is set up before any Write, the ini file sets
        /// SERVER before StartClient connects, and StartClient comes last because it loops forever,
        /// so Start never returns to its caller.
        /// </summary>
        public void Start()
        {
            ThisDevice.DeviceName = "default";
            // A device-name failure is kept here and logged only after the log is initialized
            // below.
            bool showWarning = false;
            string errMsg = "";
            try
            {
                // Produces a name like "MACHINE (user)"; if either lookup throws, the name stays
                // "default".
                ThisDevice.DeviceName = string.Format("{0} ({1})", Environment.MachineName, Environment.UserName);
            }
            catch (Exception e)
            {
                showWarning = true;
                errMsg = e.ToString();
            }
            

            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ELSATRA", "ELSATRA Media Center Client");
            // Sets the AppDomain value that ADO.NET substitutes for |DataDirectory| in connection
            // strings, pointing it at the folder that also holds the ini file.
            AppDomain.CurrentDomain.SetData("DataDirectory", logPath);
            // Set the Log path
            LogEntry.EnableLog = true;
            LogEntry.Path = Path.Combine(logPath, "Logs");
            LogEntry.Filename = LOGFILENAME;
            LogEntry.Initialize();

            if (showWarning)
                LogEntry.Write(string.Format("Start():  ERROR: Device detection failed with message\r\n{0}", errMsg));


            LogEntry.Write(string.Format("_wmcHandle={0}, _ehProcessPtr={1}", _wmcAppPtr.ToString(), _ehProcessPtr));
            // Display the Entry Point Info
            DisplayEntryPointInfo();

            // Runs before the timer and StartClient, so SERVER already holds the configured or
            // discovered address when connecting starts.
            CheckCreateConfigFile(logPath);


            LogEntry.Write("Starting timer1");
            // The interval is 1500 ms.
            timer1.Tick += new EventHandler(timer1_Tick);
            timer1.Interval = 1500;
            timer1.Start();
            // Records console versus extender in ThisDevice before StartClient takes over this
            // thread.
            GetEnvSettings();
            StartClient();

        }

        /// <summary>
        /// Reads or writes CyteVio.ini in strPath. A missing file is created with DEBUG=FALSE and
        /// with SERVER set to the address from ResolveServerIP, or to the current value if that
        /// fails. An existing file is scanned line by line with case-sensitive key matching, so
        /// "server=" lines are ignored. Any exception is logged, and values read before the failing
        /// line are kept.
        /// </summary>
        private static void CheckCreateConfigFile(string strPath)
        {
            try
            {
                string sPath = Path.Combine(strPath, "CyteVio.ini");
                LogEntry.Write(string.Format("Application.CheckCreateConfigFile(): Configuration file path is {0}", sPath)); 

                if (!File.Exists(sPath))
                {
                    // The result is ignored; on failure SERVER keeps its earlier value,
                    // "localhost" unless it was set before.
                    ResolveServerIP();
                    LogEntry.Write(string.Format("Application.CheckCreateConfigFile(): Server = {0}", "Creating a new ELSATRA config file"));
                    // Create file
                    StreamWriter sw = File.CreateText(sPath);
                    sw.WriteLine(string.Format("SERVER={0}", SERVER));
                    sw.WriteLine("DEBUG=FALSE");
                    sw.Close();
                }
                else
                {
                    LogEntry.Write(string.Format("Application.CheckCreateConfigFile(): Server = {0}", "Reading existing ELSATRA config file"));
                    StreamReader sr = new StreamReader (sPath);
                    string input;
                    while ((input = sr.ReadLine()) != null)
                    {
                        if (input.Contains("SERVER="))
                        {
                            // The whole line is upper-cased first, so "SERVER=myhost" yields
                            // "MYHOST"; a later SERVER= line overwrites an earlier one.
                            SERVER = input.ToUpper().Replace("SERVER=", "");
                        }
                        else if (input.Contains("DEBUG="))
                        {
                            // Convert.ToBoolean accepts "TRUE" or "FALSE"; any other value throws
                            // FormatException, which the outer catch logs, and the remaining lines
                            // are not read.
                            debuggerMode =  logLongMessages = Convert.ToBoolean (input.ToUpper().Replace("DEBUG=",""));
                        }
                    }
                    sr.Close();
                }

                LogEntry.Write(string.Format("Application.CheckCreateConfigFile(): Server = {0}", SERVER));
            }
            catch (Exception e)
            {
                LogEntry.Write("Error creating config.  Check folder permissions (Users/TrustedInstallers)\r\n" + e.ToString());
            }
          
            LogEntry.Write("ELSATRA Server=" + SERVER);

        }

        /// <summary>
        /// Posts to LOCALIP_URL and takes the first CRLF-separated line of the reply as SERVER,
        /// returning true only then. A null reply, an empty first line or any exception returns
        /// false and leaves SERVER unchanged.
        /// </summary>
        private static bool ResolveServerIP()
        {
            Application.LogEntry.Write("ResolveServerIP(): Entered");
            string url = "";

            try
            {
                Utility.WebPostRequest.WebPostRequest postit = new Utility.WebPostRequest.WebPostRequest(LOCALIP_URL);

                string resp = postit.GetResponse();

                if (resp != null)
                {
                    string[] vals = Regex.Split(resp, "\r\n");
                    url = vals[0];
                    if (url != "")
                    {
                        SERVER = url;
                        return (true);
                    }
                }
            }
            catch (Exception exc)
            {
                LogEntry.Write(string.Format("ResolveServerIP: ERROR: {0}", exc.ToString()));
            }

            return (false);

        } 

        /// <summary>
        /// This loop never exits. Every 30 seconds, when the client is disconnected, it clears the
        /// shared message, request and response lists and the device list, starts a new
        /// TransactionClient thread and waits for it to connect.
        /// </summary>
        public static void StartClient()
        {
            
            // if this is the first call or the server connection is lost
            while (true)
            {
                // The lists are cleared only before a new connection, under the locks the
                // handler threads take, so nothing queued on a live connection is dropped.
                if (!_connectedToServer)
                {
                    // The two locks are always taken in this order here, so other code holding
                    // both should take them in the same order.
                    lock (_BigLock)
                    lock (ELSATRAMessageHandler.MessageLock)
                    {
                        ELSATRAMessageHandler._alMessageList.Clear();
                        ELSATRARequestHandlerIn._alRequestListIn.Clear();
                        ELSATRARequestHandlerOut._alRequestListOut.Clear();
                        ELSATRAResponseHandlerIn.responseList.Clear();
                        _alActiveDeviceList.Clear();
                    }
                }

                //while not connected
                if (!_connectedToServer)
                {
                    // A fresh thread is needed on each pass because a Thread that has run cannot
                    // be started again.
                    teThread = new Thread(new ThreadStart(TransactionEngine.TransactionClient));
                    _attemptToConnect = true;
                  
                    try
                    {
                        LogEntry.Write(string.Format("Application.StartClient: Starting teThread, _showConnectionMessage={0}", _showConnectionMessage.ToString()));
                        teThread.Start();
                        // Polls every 500 ms. count runs from 0 to 50 while _attemptToConnect
                        // stays true, so after 51 sleeps (about 25.5 s) the loop gives up with
                        // count at 51.
                        int iRetry = 50;
                        int count = 0;
                        LogEntry.Write("Waiting to establish connection to server");
                         while (_attemptToConnect)
                         {
                             if (_connectedToServer)
                             {
                                 LogEntry.Write("Starting mhThread");
                                 _attemptToConnect = false;
                                 // Created once per successful connection and given _instance, so
                                 // the Application constructor must already have run.
                                 new ELSATRAMessageHandler(_instance);
                             }
                             else
                             {
                                 //while the max number of attempts hasn't been exceed and trying to connect,
                                 _attemptToConnect = count < iRetry;

                                 count++;
                                 Thread.Sleep(500);
                             }
                        }

                        // True only when the retry budget ran out; a connection seen in time
                        // leaves count at 50 or less.
                        if (count > iRetry)
                        {
                            LogEntry.Write("Application.StartClient(): Failed connection attempt to server.  Exiting.");
                        }
                         
                    }

                    catch (System.Threading.ThreadStateException e)
                    {
                        LogEntry.Write("ThreadStateException");
                        // The exception is queued rather than shown here; timer1_Tick writes it to
                        // the log on its next tick.
                        ResponseDisplayQueue.Add(e);
                    }
                    catch (System.Threading.ThreadInterruptedException ei)
                    {
                        LogEntry.Write("ThreadInterruptedException");
                        ResponseDisplayQueue.Add(ei);
                    }
                }
                // The wait applies after a connection too, so this loop notices a dropped
                // connection up to 30 s late; the next pass then clears the lists and reconnects.
                Thread.Sleep(30000);

            }
        }

        /// <summary>
        /// Logs each key and value that MyAddIn placed in _entryPointInfo; a failure, such as a
        /// null value's ToString, is logged once and the remaining entries are skipped.
        /// </summary>
        private void DisplayEntryPointInfo()
        {
            // Parse the _entryPointInfo List
            try
            {
                foreach (string o in MyAddIn._entryPointInfo.Keys)
                {
                    LogEntry.Write(string.Format("EntryPoint Key: {0}, Value: {1}", o, MyAddIn._entryPointInfo[o].ToString()));
                }
            }
            catch
            {
                LogEntry.Write(string.Format("Failed to extract key values from entryPointInfo"));
            }
        }


        /// <summary>
        /// Runs every 1500 ms. It drains ResponseDisplayQueue into the log oldest first, then logs
        /// the connection status. A disconnected tick also clears _deviceRegistered and
        /// _dataSetLoaded, so "Registered" and "Dataset Loaded" are written only while connected.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Display ResponseDisplayQueue from the errorhandler
            LogEntry.Write("timer1_Tick entered");
            if (ResponseDisplayQueue.Count > 0) { LogEntry.Write("Response Display Queue:"); }
            while (ResponseDisplayQueue.Count > 0)
            {
                lock (_BigLock)
                {
                    // Index 0 is the oldest entry, because StartClient appends with Add.
                    LogEntry.Write(ResponseDisplayQueue[0].ToString());
                    ResponseDisplayQueue.RemoveAt(0);
                }
            }

            foreach (object devObj in _alActiveDeviceList)
            {
                DeviceStructure dev = (DeviceStructure)devObj;
            }

            

            if (_connectedToServer)
            {
                LogEntry.Write("Connected");
            }
            else
            {
                _deviceRegistered = false;
                _dataSetLoaded = false;
                LogEntry.Write("Disconnected");

            }
            if (_deviceRegistered) { LogEntry.Write("Registered"); }
            if (_dataSetLoaded) { LogEntry.Write("Dataset Loaded"); }
        }

        private void GetEnvSettings()
        {
            // device refers to the shared ThisDevice, so the changes below are visible to all code
            // that reads it.
            DeviceStructure device = ThisDevice;

            LogEntry.Write("GetEnvSettings(): started");
            LogEntry.Write("Determining if Media Center extender");
            try
            {
                // A host reporting Console as true is treated as a full Media Center; a missing
                // key or false counts as an extender. A non-Boolean value makes the cast throw,
                // and that, like a null host, lands in the catch, which assumes a console.
                if (host.MediaCenterEnvironment.Capabilities.ContainsKey("Console") && (Boolean) host.MediaCenterEnvironment.Capabilities["Console"])
                {
                    device.IsExtender = false;
                    device.DeviceType = "Media Center";
                }
                else
                {
                    device.IsExtender = true;
                    device.DeviceType = "XBOX360";
                } 
            }
            catch
            {
                device.IsExtender = false;
                device.DeviceType = "Media Center";
            }

            LogEntry.Write("GetEnvSettings(): _deviceType = " + device.DeviceType);
        }
    }
}
