using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using WatTmdb.V3;
using ELSATRA.Security;
using Utility;




namespace EvreTor
{
    /// <summary>
    /// Every member the server uses is static, so the accept loop, both ping handlers and
    /// ProcessCommand all read and change the same device list and media index; only the removals
    /// in the ping paths take AVBOXTCPServer.TCPConnection.BigLock.
    /// </summary>
    public class EvreTorApp
    {
        /// <summary>
        /// Serves both as the server's own device ID and as the sequence field of messages the
        /// server raises itself, as in "/00/00/GET_AVAILABLE_DEVICES:", and it closes every
        /// response body built in ProcessCommand.
        /// </summary>
        public const String SERVER_ID = "00";
        public const String SERVER_NAME = "ELSATRA_SERVER";
        public static int MAX_DEVICES = 0;
        /// <summary>
        /// Separates the routing fields of a message, as in
        /// "/&lt;device&gt;/&lt;sequence&gt;/&lt;command&gt;:"; every response in ProcessCommand is
        /// built with this character written literally rather than through this field.
        /// </summary>
        public static String DELIMETER_MAJOR = "/";
        /// <summary>
        /// Splits command parameters and the stored response parameters through Regex.Split; ":"
        /// has no special meaning in a regular expression, so it splits literally, e.g. "5:Kitchen"
        /// gives ["5", "Kitchen"].
        /// </summary>
        public static String DELIMETER_MINOR = ":";
        public const int MAX_SEQUENCE = 10;
        /// <summary>
        /// Device IDs from this value upward belong to web controllers: REGISTER hands them out
        /// starting here, RemoveInactiveWebUsers only prunes IDs at or above it, and
        /// UpdateDeviceList only pings IDs below it.
        /// </summary>
        public const int WEB_ID_START = 100;
        /// <summary>
        /// With WEB_ID_START this bounds web controller IDs to 100 through 124; once all 25 are in
        /// use, REGISTER fails for a further web controller.
        /// </summary>
        public const int WEB_MAX_DEVICES = 25;
        public const String PROTOCOL_VERSION = "1.0.0.0";
        public const String DATE_FORMAT = "yyyy:mm:dd:hh:mm:ss:zzz";
        /// <summary>
        /// The listener's port, also used by StopServer, which connects to it on the loopback
        /// address so that a blocked Accept returns.
        /// </summary>
        private const int PortNumber = 10000;
        private const int BacklogSize = 20;
        public static String _ComSpec;
        public static String _SystemRoot;
        public static IntPtr WMCHandle = IntPtr.Zero;
        public static IntPtr thisHandle = IntPtr.Zero;
        public static bool debuggerMode = true;
        /// <summary>
        /// Keeps the accept loop in StartServer running; the loop only looks at it after Accept
        /// returns, so clearing it takes effect on the next inbound connection.
        /// </summary>
        public static bool bRunServer = true;
        /// <summary>
        /// Set at the start of StopServer so that any socket accepted while shutdown is in progress
        /// is never handed to a TCPConnection.
        /// </summary>
        private static bool bShuttingDown = false;

        /// <summary>
        /// Holds the encrypted answer to the most recent challenge from the local web site; both
        /// StartLocalWebServer and PingLocalWebServer overwrite it each time a challenge arrives.
        /// </summary>
        public static String strencChallengeID = null;
        public static ArrayList alDeviceList = new ArrayList();
        /// <summary>
        /// Holds only the most recently accepted socket and is overwritten on every loop pass; the
        /// TCPConnection built around it is not kept here.
        /// </summary>
        public static Socket connMain = null;
        /// <summary>
        /// Maps a media type key such as "Music" to its file index. Static initialisers run in
        /// textual order, so this dictionary exists before the seven fields below insert themselves
        /// into it.
        /// </summary>
        public static Dictionary<String, FileListMessage> MediaInfoList = new Dictionary<String, FileListMessage>();
        /// <summary>
        /// Maps each media type to its list of root folders. PreloadMediaItems fills it with
        /// Dictionary.Add, which throws on a repeated key, so it can be loaded only once; the list,
        /// browse and update commands all index it and throw KeyNotFoundException for a type that
        /// was never loaded.
        /// </summary>
        public static Dictionary<String, List<String>> MediaPath = new Dictionary<String, List<String>>();
        /// <summary>
        /// Each of these seven statements stores one new FileListMessage in MediaInfoList and keeps
        /// the same object in a named field. UpdateMediaList clears and refills that object in
        /// place rather than replacing it, so the named fields keep pointing at the live index.
        /// </summary>
        public static FileListMessage MovieList = MediaInfoList["Movie"] = new FileListMessage();
        public static FileListMessage DVDList = MediaInfoList["DVD"] = new FileListMessage();
        public static FileListMessage BluRayList = MediaInfoList["BluRay"] = new FileListMessage();
        public static FileListMessage VideoList = MediaInfoList["Video"] = new FileListMessage();
        public static FileListMessage MusicList = MediaInfoList["Music"] = new FileListMessage();
        public static FileListMessage PictureList = MediaInfoList["Picture"] = new FileListMessage();
        public static FileListMessage RecordedTVList = MediaInfoList["TV"] = new FileListMessage();
        /// <summary>
        /// Fixes the order in which PreloadMediaItems, UPDATE_MEDIA_LIST and the drive recheck at
        /// the end of ProcessCommand walk the media types; each entry must also be a key of
        /// MediaInfoList and of the right-hand side of Command_MediaType_xref.
        /// </summary>
        public static String[] MediaTypes = { "Movie", "Music", "Video", "Picture", "TV", "DVD", "BluRay" };
        /// <summary>
        /// Turns the token inside a command name into a MediaInfoList key: "GET_RECORDED_TV_LIST"
        /// is cut to "RECORDED_TV", which maps to "TV". A command whose token is missing here
        /// throws KeyNotFoundException, which ProcessCommand reports as a send failure.
        /// </summary>
        public static Dictionary<String, String> Command_MediaType_xref = new Dictionary<String, String>{
                { "MOVIE", "Movie"},
                { "MUSIC", "Music"},
                { "VIDEO", "Video"},
                { "PICTURE", "Picture" },
                { "RECORDED_TV", "TV" },
                { "BLURAY", "BluRay" },
                { "DVD", "DVD" }
        };
        /// <summary>
        /// Collects the media types touched by list and browse commands during one ProcessCommand
        /// call; List.Add keeps duplicates, and ProcessCommand clears it at its end, as does
        /// StartMediaUpdate after re-indexing each entry.
        /// </summary>
        public static List<String> MediaUpdateList = new List<String>();
        /// <summary>
        /// Wraps the list of FileItem entries for one media type; UpdateMediaList and GetFileList
        /// build it, and the list and browse commands read it.
        /// </summary>
        public class FileListMessage
        {
            private List<FileItem> _data = new List<FileItem>();

            public FileListMessage() {}

            /// <summary>
            /// Keeps the caller's list itself, not a copy, so later changes through either
            /// reference show up in both.
            /// </summary>
            public FileListMessage(List<FileItem> data)
            {
                _data = data;
            }

            public List<FileItem> Data
            {
                get { return _data; }
                set { _data = value; }
            }

            /// <summary>
            /// One indexed media file: full path, display name (file name without extension), item
            /// name (file name with extension), and Artist and Album taken from the two folders
            /// above it.
            /// </summary>
            public class FileItem
            {

                private string fullPath;
                private string displayName;
                private string itemName;
                public String Artist;
                public String Album;

                public string FullPath
                {
                    get { return fullPath; }
                    set { fullPath = value; }
                }

                public string DisplayName
                {
                    get { return displayName; }
                    set { displayName = value; }
                }

                public string ItemName
                {
                    get { return itemName; }
                    set { itemName = value; }
                }

                public FileItem() { }

                /// <summary>
                /// Takes Artist and Album from the folder names above the file.
                /// "D:\Music\Band\Record\01.mp3" splits on the Windows separator into five parts,
                /// so Artist is part 2 ("Band") and Album part 3 ("Record"); "Record\01.mp3" gives
                /// Album "Record" and Artist "Unknown"; a bare file name gives "Unknown" for both.
                /// </summary>
                public FileItem(string pfullPath, string pdisplayName, string pitemName)
                {
                    FullPath = pfullPath;
                    DisplayName = pdisplayName;
                    ItemName = pitemName;
                    string[] itemPath = pfullPath.Split(Path.DirectorySeparatorChar);
                    int artistPath = itemPath.Length - 3;
                    int albumPath = itemPath.Length - 2;
                    // With three or more parts both indices are valid; with exactly two, albumPath
                    // is 0 and artistPath would be -1, which is why that branch sets Artist to
                    // "Unknown" instead of indexing.
                    if (itemPath.Length > 2)
                    {
                        Artist = itemPath[artistPath];
                        Album = itemPath[albumPath];
                    }
                    else if (itemPath.Length > 1)
                    {
                        Album = itemPath[albumPath];
                        Artist = "Unknown";
                    }
                    else
                    {
                        Artist = "Unknown";
                        Album = "Unknown";
                    }
                }
            }
        }

        /// <summary>
        /// A simple key and value pair holding one metadata field.
        /// </summary>
        public class MediaMetadataItem
        {
            public String Key;
            public String Value;

            public MediaMetadataItem(String pkey, String pvalue)
            {
                Key = pkey;
                Value = pvalue;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Kernel32 call that copies a variable's value as single-byte characters into the given
        /// buffer and returns a nonzero length when the variable exists; GetEnvironmentSetting is
        /// its only caller here.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern long GetEnvironmentVariable(string name, byte[] value, long size);

        /// <summary>
        /// Created by StartELSATRAControlsPinger and StartLocalPinger; StopServer stops both inside
        /// empty catch blocks, so a pinger that was never started is passed over.
        /// </summary>
        public static PingTimer ELSATRAPinger = null;
        public static PingTimer LocalPinger = null;
        /// <summary>
        /// Blocks its calling thread for the whole server lifetime. It binds to every local IPv4
        /// address, adds the server's own device entry, closes the splash screen, starts listening
        /// and starting the local web site, then accepts clients until bRunServer is false. Any
        /// exception on the way, such as the port already being bound, is logged and ends the
        /// method; nothing retries.
        /// </summary>
        public static void StartServer()
        {
            try
            {
                Global.LogEntry.Write(String.Format("EvreTor.StartServer(): {0}", "Starting socket server"));
                Socket newsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Global.LogEntry.Write(String.Format("EvreTor.StartServer(): {0}", "New listener socket created"));
                // ReuseAddress lets the socket bind to port 10000 again right after a previous run
                // closed it, instead of failing while the old endpoint is still held by the
                // system.
                newsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                newsock.Bind(new IPEndPoint(IPAddress.Any, PortNumber));
                Global.LogEntry.Write(String.Format("EvreTor.StartServer(): Socket bound to port {0}", PortNumber));
                // Runs before Listen so that entry "00" is already in the device list when the
                // first client asks for GET_AVAILABLE_DEVICES.
                CreateNewConnectionDevice();
                Global.LogEntry.Write(String.Format("EvreTor.StartServer(): {0}", "Waiting for inbound connection..."));
                // Pauses half a second before the splash screen is hidden and closed.
                Thread.Sleep(500);
                SplashScreen.HideForm();
                SplashScreen.CloseForm();
                // Up to BacklogSize (20) pending connections may queue while the loop is busy
                // building the TCPConnection for an earlier one.
                newsock.Listen(BacklogSize);
                // With Global.bWebCapable set, this needs LocalPinger to exist; if it does not,
                // the exception is caught below and the server never enters the accept loop.
                StartLocalWebServer();
                while (bRunServer)
                {
                    // Accept blocks until a client connects; StopServer relies on this by opening
                    // its own loopback connection after clearing bRunServer.
                    connMain = newsock.Accept();
                    // Catches the wake-up connection made by StopServer: the socket is left
                    // untouched and the loop ends after a short pause.
                    if (bRunServer == false)
                    {
                        Thread.Sleep(500);
                        break;
                    }
                    if (!bShuttingDown)
                    {
                        Global.LogEntry.Write(String.Format("EvreTor.StartServer(): {0}", "A client device is attempting to connect..."));
                        // TCPConnection takes the accepted socket from here on; this loop keeps no
                        // reference beyond connMain, which the next Accept replaces.
                        new AVBOXTCPServer.TCPConnection(connMain);
                    }
                }
            }
            catch (Exception exc)
            {
                // The full exception is written twice, once with the failure prefix and once on
                // its own.
                Global.LogEntry.Write(String.Format("EvreTor.StartServer():Server start FAILED: {0}", exc.ToString()));
                Global.LogEntry.Write(exc.ToString());
            }
        }

        /// <summary>
        /// Shuts the server down in a fixed order: block new hand-offs, stop both pingers, zero the
        /// device limit, drop every client, close the splash screen once, show the optional
        /// message, then clear bRunServer and wake the accept loop. If any step in the main try
        /// block throws, the application is ended outright.
        /// </summary>
        public static void StopServer(String strMessage)
        {
            Global.LogEntry.Write(String.Format("EvreTor.StopServer(): Entered"));
            // Set before anything else so that a client connecting during the steps below is
            // refused by the accept loop.
            bShuttingDown = true;
            // Each pinger stop sits in its own empty catch, so a pinger that was never created
            // does not stop the rest of the sequence.
            try { ELSATRAPinger.Stop(); }
            catch { }
            try { LocalPinger.Stop(); }
            catch { }
            try
            {
                // Global.intMaxDevices is set to 0 before the disconnect; the same pairing appears
                // in CheckProductStatus.
                Global.intMaxDevices = 0;
                try { AVBOXTCPServer.TCPConnection.DisconnectAll(); }
                catch (Exception exc)
                {
                    Global.LogEntry.Write(String.Format("EvreTor.StopServer(): Error during disconnect sequence: {0}", exc.ToString()));
                }
                // Only the first shutdown sets ControlPanel.bStopServer and closes the splash
                // screen; a second StopServer call skips both.
                if (ControlPanel.bStopServer == false)
                {
                    ControlPanel.bStopServer = true;
                    SplashScreen.CloseForm();
                }
                if (!String.IsNullOrEmpty(strMessage))
                {
                    Global.LogEntry.Write(String.Format("EvreTor.StopServer():Server stopping with message : {0}", strMessage));
                    // MessageBox.Show is modal, so the accept loop is still running, but refusing
                    // clients, until the user dismisses the box.
                    System.Windows.Forms.MessageBox.Show(strMessage);
                }
                bRunServer = false;
                // The TcpClient constructor connects at once; Accept in StartServer returns this
                // socket, sees bRunServer false and leaves the loop. The client object is not
                // kept.
                new TcpClient("127.0.0.1", PortNumber);
            }
            catch (Exception exc) 
            {
                // Last resort when the orderly stop throws: Application.Exit, a pass of DoEvents
                // to let windows close, then Environment.Exit(0) ends the process whatever other
                // threads are doing.
                Global.LogEntry.Write(String.Format("EvreTor.StopServer(): Unknown error during stop sequence.  Forcing Application Exit: {0}", exc.ToString()));
                Application.Exit();
                Application.DoEvents();
                Environment.Exit(0); 
            }
        }

        /// <summary>
        /// Loads the root folders of every media type from the MediaLibrary table into MediaPath.
        /// Every media command reads MediaPath, so this must run once first; a second call throws
        /// on the first repeated key and leaves the dictionary unchanged from that point.
        /// </summary>
        public static void PreloadMediaItems()
        {
            foreach (String mediaType in MediaTypes)
            {
                MediaPath.Add(mediaType, Global.DBlink.GetFieldList("MediaLibrary", "MediaPath", mediaType, "MediaType"));
            }
        }

        public static bool CheckProductStatus()
        {
            // Both timestamps are in days, so a difference of 30 means thirty days; the result of
            // that comparison below does not change the return value.
            double currOATimeStamp = DateTime.Now.ToOADate();
            double lastOATimeStamp = Convert.ToDouble(Global.LastUpdate);

            Utility.ModifyRegistry.ModifyRegistry myRegistry = new Utility.ModifyRegistry.ModifyRegistry();
            myRegistry.SubKey = "SOFTWARE\\ELSATRA\\ELSATRA Server";
            String strKey = myRegistry.Read("ProductKey");
            String LastUpdate = EncrypDecrypClass.DecryptByteString(myRegistry.Read("LastUpdate"));
            String StatusCode = EncrypDecrypClass.DecryptByteString(myRegistry.Read("StatusCode"));
            // Any mismatch rewrites all four registry values, including Version, so after a
            // successful PingELSATRAControls, which has just advanced Global.LastUpdate, the
            // registry catches up here.
            if ((strKey != Global.ProductKey) || (Convert.ToByte(StatusCode) != Convert.ToByte(Global.StatusCode)) || (LastUpdate != Global.LastUpdate))
            {
                myRegistry.Write("ProductKey", String.Format("{0}", Global.ProductKey));
                myRegistry.Write("LastUpdate", EncrypDecrypClass.GetEncryptedByteString(Global.LastUpdate));
                myRegistry.Write("StatusCode", EncrypDecrypClass.GetEncryptedByteString(Global.StatusCode));
                myRegistry.Write("Version", Global.AppVersion.ToString());
            }
            if (strKey == "000-00000-0000")
            {
                Global.intMaxDevices = 0;
                AVBOXTCPServer.TCPConnection.DisconnectAll();
                System.Windows.Forms.MessageBox.Show("An error occurred with your product configuration settings.  Please re-run the ELSATRA Server Configuration utility.");
                // The accept loop reads bRunServer only after Accept returns, so the server stops
                // at the next inbound connection; false is returned to the caller.
                bRunServer = false;
                return false;
            }
            // A disabled status shows a message and returns false but, unlike the branch above,
            // leaves the server running.
            if (Convert.ToByte(Global.StatusCode) == Global.STATUS_DISABLED)
            {
                System.Windows.Forms.MessageBox.Show("There is a problem with the ELSATRA Server License.  Please contact a customer service representative at www.vendor-support.example.");
                return false;
            }
            if (((currOATimeStamp - lastOATimeStamp) > 30))
                return true;
            return true;
        }

        /// <summary>
        /// Creates LocalPinger and starts it with Minutes set to 1 and PingLocalWebServer as its
        /// handler. StartLocalWebServer later raises Minutes to 2 once the site reports itself
        /// started, and PingLocalWebServer drops it back to 1 after a failure.
        /// </summary>
        public static void StartLocalPinger()
        {
            LocalPinger = new PingTimer();
            LocalPinger.Minutes = 1;
            LocalPinger.Elapsed = new ElapsedEventHandler(LocalPingerElapsed);
            LocalPinger.Start();
        }

        private static void LocalPingerElapsed(object obj, ElapsedEventArgs e) 
        {
            PingLocalWebServer();
        }

        /// <summary>
        /// Same pattern as StartLocalPinger, with Minutes set to 60 and PingELSATRAControls as the
        /// handler.
        /// </summary>
        public static void StartELSATRAControlsPinger()
        {
            ELSATRAPinger = new PingTimer();
            ELSATRAPinger.Minutes = 60;
            ELSATRAPinger.Elapsed = new ElapsedEventHandler(ELSATRAPingerElapsed);
            ELSATRAPinger.Start();
        }

        private static void ELSATRAPingerElapsed(object obj, ElapsedEventArgs e)
        { 
            PingELSATRAControls(); 
        }

        /// <summary>
        /// Starts a new instance of the local web site by requesting Global.WEBSERVER_START_URL
        /// with a fresh five-character random suffix, then answers a challenge if the reply starts
        /// with one. Only a reply whose first line contains "APPLICATION STARTED" sets
        /// Global.bLocalWebServerStarted. A failed request is only logged, and the flag keeps its
        /// previous value.
        /// </summary>
        public static void StartLocalWebServer() 
        {
            string[] strStatus = null;
            if (Global.bWebCapable)
            {
                // The pinger is reset to 1 and restarted before the request, so a failed start is
                // retried on the next tick.
                LocalPinger.Stop();
                LocalPinger.Minutes = 1;
                LocalPinger.Start();
                Global.LogEntry.Write("EvreTor.StartLocalWebServer(): Entered");
                System.Net.WebClient client = new System.Net.WebClient();
                // The instance URL is kept in Global.WEBSERVER_PING_INSTANCE_ID, and every later
                // ping in PingLocalWebServer reuses it until the next start makes a new one.
                Global.WEBSERVER_PING_INSTANCE_ID = Global.WEBSERVER_START_URL + Utility.Common.RandomAlphaNumeric(5);
                try
                {
                    Global.LogEntry.Write(String.Format("StartLocalWebServer: Pinging: {0}", Global.WEBSERVER_PING_INSTANCE_ID));
                    String result = client.DownloadString(String.Format("{0}&Expiration={1}&Users={2}", Global.WEBSERVER_PING_INSTANCE_ID, Global.Product_Expiration, Global.Product_Users));
                    if (result != null)
                    {
                        // Replies are split on CRLF and only the first line is examined; the log
                        // shows at most the first 50 characters, and Math.Min keeps Substring
                        // valid for shorter replies.
                        strStatus = Regex.Split(result, "\r\n");
                        Global.LogEntry.Write(String.Format("StartLocalWebServer: returned: {0}", result.Substring(0, Math.Min(50, result.Length))));
                        // The test ignores case, but the "Challenge=" prefix is removed with a
                        // case-sensitive Replace, so "Challenge=abc" yields "abc" while
                        // "CHALLENGE=abc" would be sent back unchanged and encrypted.
                        if (strStatus[0].ToUpper().Contains("CHALLENGE"))
                        {
                            String strChallengeID = strStatus[0].Replace("Challenge=", "");
                            strencChallengeID = EncrypDecrypClass.GetEncryptedByteString(strChallengeID);
                            String strNewPing = String.Format("{0}&ChallengeResponse={1}&Expiration={2}&Users={3}",
                                                                Global.WEBSERVER_PING_INSTANCE_ID, strencChallengeID, Global.Product_Expiration, Global.Product_Users);
                            Global.LogEntry.Write(String.Format("StartLocalWebServer: Pinging: {0}", strNewPing));
                            // The second request repeats the same instance URL with
                            // ChallengeResponse added; its reply replaces the first and is checked
                            // for the started marker below.
                            result = client.DownloadString(strNewPing);
                        }
                        if (result != null)
                        {
                            strStatus = Regex.Split(result, "\r\n");
                            Global.LogEntry.Write(String.Format("StartLocalWebServer: returned: {0}", result.Substring(0, Math.Min(50, result.Length))));
                            // A reply with no challenge goes straight to this test on the same
                            // text.
                            if (strStatus[0].ToUpper().Contains("APPLICATION STARTED"))
                            {
                                // Once started, the pinger is restarted with Minutes set to 2, the
                                // polling cadence PingLocalWebServer then follows.
                                LocalPinger.Stop();
                                LocalPinger.Minutes = 2;
                                LocalPinger.Start();
                                Global.bLocalWebServerStarted = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.LogEntry.Write(String.Format("StartLocalWebServer: ERROR: {0}", e.ToString()));
                }
            }
        }

        /// <summary>
        /// Tick handler for LocalPinger. It first confirms the web site still has a device entry,
        /// starting a new instance instead when it does not; otherwise it polls the site, answering
        /// a challenge if one is asked. A first line of "DeviceList=..." prunes web controllers
        /// that are no longer listed; any other reply disconnects the web site's own device entry.
        /// An exception marks the site as stopped, removes its entry and drops the pinger back to
        /// Minutes 1.
        /// </summary>
        private static void PingLocalWebServer()
        {
            String[] strStatus = null;
            if (Global.bWebCapable)
            {
                // CheckLocalWebServer only ever clears the flag, so a site whose entry has gone
                // from the device list is restarted on this tick, and the tick ends there without
                // polling.
                CheckLocalWebServer();
                if (Global.bLocalWebServerStarted == false)
                {
                    StartLocalWebServer();
                    return;
                }
                Global.LogEntry.Write(String.Format("PingLocalWebServer: Entered"));
                try
                {
                    // A new WebClient is made on every tick; DownloadString throws on an HTTP
                    // error, which goes to the catch block below.
                    System.Net.WebClient client = new System.Net.WebClient();
                    // A site that challenges its caller renews the challenge after each answer, so each ping answers the current one
                    String result = client.DownloadString(String.Format("{0}&Expiration={1}&Users={2}", Global.WEBSERVER_PING_INSTANCE_ID, Global.Product_Expiration, Global.Product_Users));
                    // Unlike StartLocalWebServer, this tests the whole reply, not just its first
                    // line, for "CHALLENGE".
                    if (result.ToUpper().Contains("CHALLENGE"))
                    {
                        strencChallengeID = EncrypDecrypClass.GetEncryptedByteString(Regex.Split(result, "\r\n")[0].Replace("Challenge=", ""));
                        result = client.DownloadString(String.Format("{0}&ChallengeResponse={1}&Expiration={2}&Users={3}", Global.WEBSERVER_PING_INSTANCE_ID,
                                                            strencChallengeID, Global.Product_Expiration, Global.Product_Users));
                    }

                    // A healthy reply's first line looks like "DeviceList=101:103:", naming the
                    // web controller IDs the site still serves.
                    strStatus = Regex.Split(result, "\r\n");
                    Global.LogEntry.Write(String.Format("PingLocalWebServer: returned: {0}", result.Substring(0, Math.Min(50, result.Length))));
                    // Only the text after "DeviceList=" is passed on, e.g. "101:103:".
                    if (strStatus[0].Contains("DeviceList="))
                    {
                        RemoveInactiveWebUsers(strStatus[0].Replace("DeviceList=", ""));
                    }
                    else
                    {
                        // Any other reply counts as a failure: the first entry named "ELSATRA Web
                        // Server" is sent DISCONNECT and its socket dropped, and the method
                        // returns without restarting the site on this tick; the next tick finds
                        // the entry gone and calls StartLocalWebServer.
                        ConnectionStructure conn;
                        for (int i = 0; i < AVBOXTCPServer.TCPConnection.alActiveConnectionList.Count; i++)
                        {
                            conn = (ConnectionStructure)AVBOXTCPServer.TCPConnection.alActiveConnectionList[i];
                            if (conn.DeviceName == "ELSATRA Web Server")
                            {
                                Global.LogEntry.Write(String.Format("PingLocalWebServer: Communication FAILURE: Attempting to disconnect Device={0}", conn.DeviceID.ToString()));
                                String strCommand = "DISCONNECT";
                                String strSequence = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                                // Builds a request addressed to that device, e.g.
                                // "/101/7/DISCONNECT:" for ID 101 and sequence 7, using the shared
                                // sequence counter of ELSATRARequestHandlerOut.
                                String strELSATRACommand = String.Format("/{0}/{1}/{2}:", conn.DeviceID.ToString(), strSequence, strCommand);
                                new ELSATRARequestHandlerOut(strELSATRACommand);
                                // The one-second pause comes between handing the DISCONNECT to
                                // ELSATRARequestHandlerOut and closing the socket.
                                System.Threading.Thread.Sleep(1000);
                                AVBOXTCPServer.TCPConnection.Disconnect(conn.Connector);
                                break;
                            }
                        }
                        return;
                    }
                    if ((String.IsNullOrEmpty(result)) || (strStatus[0].Contains("DeviceList=") == false))
                    {
                        Global.bLocalWebServerStarted = false;
                        LocalPinger.Stop();
                        LocalPinger.Minutes = 1;
                        LocalPinger.Start();
                    }
                }
                catch (Exception e)
                {
                    // Network or parse errors mark the site as stopped; the next tick therefore
                    // calls StartLocalWebServer.
                    Global.LogEntry.Write(String.Format("PingLocalWebServer: ERROR: {0}", e.ToString()));
                    Global.bLocalWebServerStarted = false;
                    // Removing from the list while enumerating it is only valid because of the
                    // break straight after, which ends the enumeration before the enumerator is
                    // used again.
                    lock (AVBOXTCPServer.TCPConnection.BigLock)
                    {
                        foreach (ConnectionStructure cs in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (cs.DeviceName == "ELSATRA Web Server")
                            {
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(cs);
                                break;
                            }
                        }
                    }
                    LocalPinger.Stop();
                    LocalPinger.Minutes = 1;
                    LocalPinger.Start();
                }
            }
        }

        /// <summary>
        /// Takes the colon-separated IDs the web site still serves and removes every active entry
        /// with an ID of WEB_ID_START or more that is not among them. Entries below 100, the server
        /// and non-web devices, are never touched. If anything was removed, the server raises
        /// GET_AVAILABLE_DEVICES itself so connected clients get the new list.
        /// </summary>
        private static void RemoveInactiveWebUsers(String strDeviceList) 
        {
            bool bProcessRemove = false;
            List<byte> tmpDeviceList = new List<byte>();
            // Loops over a copy so that entries can be removed from the live list without breaking
            // the enumeration.
            ArrayList alTempList = new ArrayList(AVBOXTCPServer.TCPConnection.alActiveConnectionList);

            // A trailing colon gives an empty last token, which is skipped. Convert.ToByte throws
            // on any token that is not a number from 0 to 255, and the exception goes to
            // PingLocalWebServer's catch block.
            String[] strPingResponse = Regex.Split(strDeviceList, ":");
            foreach (String strDevice in strPingResponse)
            {
                if (!String.IsNullOrEmpty(strDevice))
                    tmpDeviceList.Add(Convert.ToByte(strDevice));
            }

            foreach (ConnectionStructure conn in alTempList)
            {
                //No need to remove the local server connection or API servers
                if (conn.DeviceID < WEB_ID_START) { continue; }

                // Worked example: with entries 0, 5, 101 and 102 and the list "101:103:", only 102
                // is removed; 0 and 5 are below 100, and 103 has no entry to keep.
                if (!tmpDeviceList.Contains(conn.DeviceID))
                {
                    bProcessRemove = true;
                    lock (AVBOXTCPServer.TCPConnection.BigLock)
                    {
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                    }
                }
            }
            // The request "/00/00/GET_AVAILABLE_DEVICES:" is given to ELSATRAMessageHandler with a
            // null connection.
            if (bProcessRemove)
            {
                String strCommand = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                new ELSATRAMessageHandler(strCommand, null);
            }
        }

        /// <summary>
        /// Prunes dead entries with IDs 1 to 99, the non-web devices other than the server. An
        /// entry with no connection or no client stream is removed; any other entry is sent a PING
        /// and removed if SendMessage reports failure. GET_AVAILABLE_DEVICES calls this just before
        /// building its reply, so the list it returns reflects this pruning.
        /// </summary>
        private static void UpdateDeviceList()
        {
            // Loops over a copy for the same reason as RemoveInactiveWebUsers: entries are removed
            // from the live list inside the loop.
            ArrayList alTempList = new ArrayList(AVBOXTCPServer.TCPConnection.alActiveConnectionList);
            List<byte> tmpDeviceList = new List<byte>();

            foreach (ConnectionStructure conn in alTempList)
            {
                // ID 0 is the server's own entry made by CreateNewConnectionDevice, which has no
                // connection and would otherwise be removed by the null test below.
                if (conn.DeviceID > 0 && conn.DeviceID < WEB_ID_START) 
                {
                    if(conn.Connector == null || conn.Connector._clientSockStream == null)
                    {
                        //Remove disconnected devices
                        lock (AVBOXTCPServer.TCPConnection.BigLock)
                        {
                            AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                        }
                    }
                    else 
                    {
                        // Check to see of all API/Devices are still connected
                        String strNextSequence = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                        // Sent as "/00/<sequence>/PING:", using the shared sequence counter.
                        String strMessage = String.Format("/{0}/{1}/{2}:", SERVER_ID, strNextSequence, "PING");
                        Boolean bStatus = AVBOXTCPServer.TCPConnection.SendMessage(strMessage, conn.Connector);
                        if (bStatus == false)
                        {
                            lock (AVBOXTCPServer.TCPConnection.BigLock)
                            {
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears Global.bLocalWebServerStarted when no entry named "ELSATRA Web Server" is in the
        /// device list; it never sets the flag, which only StartLocalWebServer does.
        /// </summary>
        public static void CheckLocalWebServer()
        {
            lock (AVBOXTCPServer.TCPConnection.BigLock)
            {
                foreach (ConnectionStructure cs in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                {
                    if (cs.DeviceName == "ELSATRA Web Server")
                    {
                        return;
                    }
                }
                // Reached only when the loop above found no match; the early return leaves the
                // flag as it was.
                Global.bLocalWebServerStarted = false;
            }
        }

        /// <summary>
        /// Tick handler for ELSATRAPinger. It posts the registry's product key, last update and
        /// status code, the current time and the first IPv4 address, joined by CRLF and encrypted,
        /// as the form field "encbytedata" to Global.PING_URL. The decrypted reply updates the
        /// Global product values, and certain status codes stop the server. It returns false after
        /// a stop or a warning, and true otherwise, including after a caught exception;
        /// CheckProductStatus runs before every true return.
        /// </summary>
        public static bool PingELSATRAControls()
        {
            Global.LogEntry.Write("PingELSATRAControls: Entered");
            double currOATimeStamp = DateTime.Now.ToOADate();

            String myIP = "";
            String hostName = Dns.GetHostName();
            IPAddress[] IPs = Dns.GetHostAddresses(hostName);
            // The first address whose family is InterNetwork, meaning IPv4, is used; with none,
            // myIP stays empty and an empty last line is sent.
            foreach (IPAddress ip in IPs)
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    myIP = ip.ToString();
                    break;
                }

            Utility.ModifyRegistry.ModifyRegistry myRegistry = new Utility.ModifyRegistry.ModifyRegistry();
            myRegistry.SubKey = "SOFTWARE\\ELSATRA\\ELSATRA Server";
            String strKey = myRegistry.Read("ProductKey");
            String LastUpdate = EncrypDecrypClass.DecryptByteString(myRegistry.Read("LastUpdate"));
            String StatusCode = EncrypDecrypClass.DecryptByteString(myRegistry.Read("StatusCode"));

            // This conversion sits outside the try block, so a stored value that is not a number
            // throws out of this method.
            double lastOATimeStamp = Convert.ToDouble(LastUpdate);
            String strData = "";
            String strParams = "";
            // The payload is five CRLF-separated lines, key, last update, status code, current OLE
            // Automation time and IP, with no trailing CRLF after the IP.
            strData += String.Format("{0}\r\n", strKey);
            strData += String.Format("{0}\r\n", LastUpdate);
            strData += String.Format("{0}\r\n", StatusCode);
            strData += String.Format("{0}\r\n", currOATimeStamp.ToString());
            strData += String.Format("{0}", myIP);

            strParams = EncrypDecrypClass.GetEncryptedByteString(strData);

            Utility.WebPostRequest.WebPostRequest wrGetURL;
            try
            {
                wrGetURL = new Utility.WebPostRequest.WebPostRequest(Global.PING_URL);
                wrGetURL.Add("encbytedata", strParams);

                // A null reply means no answer was received; a null is handled here, while an
                // exception from the request goes to the catch block.
                String strReturned = wrGetURL.GetResponse();
                if (strReturned == null)
                {
                    // Worked example: a stored LastUpdate of 45000.0 and a current time of 45031.5
                    // gives 45030.0 < 45031.5, more than 30 days without contact, so the user is
                    // warned and false is returned; the server itself keeps running.
                    if ((lastOATimeStamp + 30) < currOATimeStamp)
                    {
                        Global.LogEntry.Write("The ELSATRA Server requires an active internet connection to continue.");
                        MessageBox.Show("The ELSATRA Server requires an active internet connection to continue.");
                        return false;
                    }
                }
                else
                {
                    // Only the first line of the reply is used; it is itself an encrypted block
                    // whose decrypted text holds CRLF-separated fields: key, status, IP address,
                    // users, devices and expiration.
                    String[] sstrKeyData = Regex.Split(strReturned, "\r\n");
                    String returnedValue = sstrKeyData[0];  //Product Key returned from Server.dll call
                    String returnedKey = EncrypDecrypClass.DecryptByteString(returnedValue);
                    Global.LogEntry.Write("PingELSATRAControls(): response received");
                    String[] parsedKeyData = Regex.Split(returnedKey, "\r\n");
                    // Key and status are adopted as soon as at least two fields arrive, before any
                    // status handling below.
                    if (parsedKeyData.Length > 1)
                    {
                        Global.ProductKey = parsedKeyData[0];
                        Global.StatusCode = parsedKeyData[1];
                    }
                    if (parsedKeyData.Length >= 3)
                    {
                        // The status travels as decimal text, so "4" becomes 0x04 and "160"
                        // becomes 0xA0; text outside 0 to 255 throws and goes to the catch block.
                        byte StatusCode1 = Convert.ToByte(parsedKeyData[1]);
                        // The third field is stored in the registry as IPAddress on every reply
                        // with at least three fields, whatever the status.
                        myRegistry.Write("IPAddress", parsedKeyData[2]);

                        switch (StatusCode1)
                        {
                            case 0x00:  // Disabled
                            case 0x03:  // Invalid Product Key
                                // The current time and the status are saved to the registry before
                                // stopping, so the stored copy reflects this reply at the next
                                // start.
                                myRegistry.Write("LastUpdate", EncrypDecrypClass.GetEncryptedByteString(currOATimeStamp.ToString()));
                                myRegistry.Write("StatusCode", EncrypDecrypClass.GetEncryptedByteString(parsedKeyData[1]));
                                StopServer("There is a problem with the ELSATRA Server License.  Please contact a customer service representative at www.vendor-portal.example.\r\nIf you recently updated your product license, please re-run the ELSATRA Configuration utility and enter your new Product Key.");
                                return false;
                            // Returns false either way. StopServer runs only when the stored
                            // LastUpdate is more than 10 days old; this branch does not refresh
                            // LastUpdate, so the gap keeps growing on every hourly tick until that
                            // limit is passed.
                            case 0x10:
                                if ((lastOATimeStamp + 10) < currOATimeStamp)
                                {
                                    Global.LogEntry.Write("The ELSATRA Server failed to receieve a valid key for over 10 days.");
                                    StopServer("The ELSATRA Server requires an active internet connection to continue.  Please contact a customer service representative at www.vendor-portal.example.\r\nIf you recently updated your product license, please re-run the ELSATRA Configuration utility and enter your new Product Key.");
                                    return false;
                                }
                                return false;
                            case 0x04:  // Trial Expired
                                myRegistry.Write("LastUpdate", EncrypDecrypClass.GetEncryptedByteString(currOATimeStamp.ToString()));
                                myRegistry.Write("StatusCode", EncrypDecrypClass.GetEncryptedByteString(parsedKeyData[1]));
                                StopServer("Your product evaluation period has expired!\r\nPlease visit http://www.vendor-portal.example to purchase a retail product key.");
                                return false;
                            // These three codes, like any unlisted code, are only logged;
                            // processing continues with the user, device and expiration fields
                            // below.
                            case 0xA0:  // Product Expired
                            case 0xA1:  // Older Version
                            case 0xA2:  // Product License Suspended
                                Global.LogEntry.Write(String.Format("ELSATRA ping returned ALERT CONDITION: {0}", parsedKeyData[1]));
                                break;
                            default:
                                Global.LogEntry.Write(String.Format("ELSATRA ping returned Status Code: {0}", parsedKeyData[1]));
                                break;
                        }

                        // Users, devices and expiration are copied into Global;
                        // StartLocalWebServer and PingLocalWebServer send Product_Expiration and
                        // Product_Users with every request.
                        if (parsedKeyData.Length >= 5)
                        {
                            Global.Product_Users = parsedKeyData[3];
                            Global.Product_Devices = parsedKeyData[4];
                            Global.Product_Expiration = parsedKeyData[5];
                            // Expiration is read as a number, and zero or below stops the server;
                            // text that is not a number throws and goes to the catch block.
                            if (Convert.ToDouble(Global.Product_Expiration) <= 0)
                            {
                                Global.LogEntry.Write(String.Format("PingELSATRAControls(): The ELSATRA product key has expired.  ping returned: {0}", Global.Product_Expiration));
                                StopServer("The ELSATRA product key has expired.  Please verify your account information on www.vendor-portal.example.\r\nIf you recently updated your product license, please re-run the ELSATRA Configuration utility and enter your new Product Key.");
                                return false;
                            }
                        }
                        Global.LastUpdate = currOATimeStamp.ToString();  //Update the last successful update only after validating paramters are returned
                    }
                }
            }
            catch (Exception exc)
            {
                // Request, decryption and parse errors are only logged; the method then still
                // calls CheckProductStatus and returns true.
                Global.LogEntry.Write(String.Format("PingELSATRAControls: ERROR: {0}", exc.ToString()));
            }
            // After a full reply Global.LastUpdate has just moved forward, so CheckProductStatus
            // sees a mismatch and rewrites the registry copy.
            CheckProductStatus();
            return true;
        }

        public static void CheckUPnP()
        {
        } 
        /// <summary>
        /// Adds the server's own device entry: reads the row whose DeviceID is "00" from the device
        /// table, fills an empty friendly name from DeviceName, sets the first IPv4 address and
        /// appends it to the active list. The entry has no connection, so UpdateDeviceList and
        /// RemoveInactiveWebUsers both skip it by its ID of 0. A failure is logged and leaves the
        /// list without the server's entry.
        /// </summary>
        private static void CreateNewConnectionDevice()
        {
            Global.LogEntry.Write(String.Format("EvreTor.CreateNewConnectionDevice(): {0}", "Entered"));
            String myIP = "";
            String hostName = Dns.GetHostName();
            IPAddress[] IPs = Dns.GetHostAddresses(hostName);
            foreach (IPAddress ip in IPs)
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    myIP = ip.ToString();
                    break;
                }
            try
            {
                ConnectionStructure thisDevice = new ConnectionStructure();
                // GetDeviceDetails fills thisDevice through the ref parameter.
                Global.DBlink.GetDeviceDetails("DeviceID", SERVER_ID, ref thisDevice);
                if (thisDevice.DeviceFriendlyname == "" || thisDevice.DeviceFriendlyname == null)
                    thisDevice.DeviceFriendlyname = thisDevice.DeviceName;
                thisDevice.DeviceIP = myIP;
                // This entry is listed first, so GET_AVAILABLE_DEVICES normally starts its reply
                // with "0:".
                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(thisDevice);
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(String.Format("EvreTor.Main(): {0}", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the index of one media type and returns its new item count, or 0 after a
        /// failure. The existing FileListMessage is cleared and refilled in place so the named
        /// fields such as MusicList stay valid. Each root folder is indexed only when WakeHDD can
        /// list it, so an unreachable drive simply contributes nothing. GetFileList returns null on
        /// failure, and the following .Data access then throws, so the remaining roots are skipped
        /// and 0 is returned with the list left partly filled.
        /// </summary>
        public static int UpdateMediaList(String strMediaType, List<String> pathList)
        {
            Global.LogEntry.Write(String.Format("EvreTor.UpdateMediaList(): Loading {0} list into memory", strMediaType));
            FileListMessage tmpMedia = new FileListMessage();
            // Clearing comes before the extensions are read, so a database failure below leaves
            // this type empty until the next successful update.
            if(MediaInfoList.ContainsKey(strMediaType))
                MediaInfoList[strMediaType].Data.Clear();
            String[] extensions = null;
            try
            {
                // The stored list is split on commas without trimming. GetFileList only compares
                // Path.GetExtension of each entry, so "*.mp3, *.wma" still yields ".mp3" and
                // ".wma".
                extensions = Regex.Split(Global.DBlink.GetFieldData("MediaLibrary", "MediaExtensions", strMediaType, "MediaType"), ",");
                foreach (String path in pathList)
                {
                    if (WakeHDD(path))
                    {
                        // The seven preset types always exist in MediaInfoList, so their items are
                        // appended; the Add branch is only reached for a type key that was never
                        // preset.
                        tmpMedia = GetFileList(path, extensions);
                        if (MediaInfoList.ContainsKey(strMediaType))
                            MediaInfoList[strMediaType].Data.AddRange(tmpMedia.Data);
                        else
                            MediaInfoList.Add(strMediaType, tmpMedia);
                    }
                }

                // For a type that is not a MediaInfoList key and had no reachable root, this
                // lookup throws KeyNotFoundException, and the catch block makes the method return
                // 0.
                Global.LogEntry.Write(String.Format("{0} items were found", MediaInfoList[strMediaType].Data.Count.ToString()));
                return MediaInfoList[strMediaType].Data.Count;
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(String.Format("EvreTor.UpdateMediaList(): FAILURE Loading {0} list into memory\r\n{1}", strMediaType, e.ToString()));
            }
            return 0;
        }

        /// <summary>
        /// Handles one parsed request. The command's row in the command table supplies
        /// ResponseParams, whose first field strData[0] is echoed as the response code. Most
        /// branches only build strResponse as
        /// "/&lt;DeviceToID&gt;/&lt;Sequence&gt;/00:&lt;code&gt;:...:00:", and the shared tail adds
        /// "/&lt;checksum&gt;" and sends it. Branches that send their own replies set bSendResponse
        /// to false. Any exception leads to a single PROTOCOL_SEND_FAILURE through
        /// ELSATRAProtocolStatus.ProcessError.
        /// </summary>
        public static void ProcessCommand(ref String strRequest, ref TransactionStructure tsRequest)
        {
            Global.LogEntry.Write(String.Format("EvreTor.ProcessCommand(): {0}", "Entered"));
            Global.LogEntry.Write(String.Format("tsRequest.Device = {0}", tsRequest.DeviceToID));
            Global.LogEntry.Write(String.Format("tsRequest.Sequence = {0}", tsRequest.Sequence));
            Global.LogEntry.Write(String.Format("tsRequest.Message = {0}", tsRequest.Message));
            Global.LogEntry.Write(String.Format("tsRequest.MsgParams = {0}", tsRequest.MsgParams));
            // GetCommandDetails fills rs through the ref parameter; ResponseParams is then split
            // even for a command with no row.
            ProtocolStructure rs = new ProtocolStructure();
            Global.DBlink.GetCommandDetails("Command", tsRequest.Message, ref rs);
            if (rs != null)
                Global.LogEntry.Write(String.Format("rs.ResponseParams = {0}", rs.ResponseParams));
            
            String[] strData = Regex.Split(rs.ResponseParams, DELIMETER_MINOR);
            // An empty MsgParams still splits into one empty string, so commandParams[0] is always
            // present and is "" when no parameters were sent; higher indices throw when missing.
            String[] commandParams = Regex.Split(tsRequest.MsgParams, DELIMETER_MINOR);
            bool bSendResponse = true;
            // Every request waits 50 ms here before its branch runs, and another 50 ms at the end.
            Thread.Sleep(50); //Give the server a chance to see if any events should occur prior to sending response.
            String strResponse = "";
            try
            {
                // Unknown commands fall to default, which replies with whatever the command table
                // stores for them.
                switch (tsRequest.Message)
                {
                    // Worked example: DeviceToID 5, sequence 12 and code C give "/5/12/00:C:00:",
                    // and the tail then appends "/" and the checksum.
                    case "CONNECT":
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        break;
                    // The reply is completed with its checksum and sent here, half a second before
                    // the socket may be closed, because after a disconnect it could no longer be
                    // delivered; bSendResponse is cleared so the tail does not send it again.
                    case "DISCONNECT":
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                        new ELSATRAResponseHandlerOut(strResponse, tsRequest.Connector);//Explicitly send response prior to disconnect on this call
                        System.Threading.Thread.Sleep(500);
                        bool bSuspendUpdate = false;
                        ConnectionStructure tmpConn = new ConnectionStructure();
                        // With a device ID given, every entry sharing this socket is checked: an
                        // entry with that ID becomes tmpConn, and any entry with a different ID
                        // means the socket also carries other devices.
                        if (commandParams[0] != "")
                        {
                            foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                            {
                                if (conn.Connector == tsRequest.Connector)
                                {
                                    if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                                    {
                                        tmpConn = conn;
                                    }
                                    else
                                    {
                                        bSuspendUpdate = true;
                                    }
                                }
                            }
                        }
                        // If the socket carries other devices, only the named entry is removed and
                        // the socket is kept, and the server then raises GET_AVAILABLE_DEVICES;
                        // otherwise the whole socket is closed.
                        if (bSuspendUpdate)
                        {
                            AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(tmpConn);
                            String strCmd = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                            new ELSATRAMessageHandler(strCmd, tsRequest.Connector);
                        }
                        else
                        {
                            AVBOXTCPServer.TCPConnection.Disconnect(tsRequest.Connector);
                        }
                        bSendResponse = false;
                        break;
                    case "REFUSE":
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        break;
                    // Registers or re-registers the device on this socket: choose an ID when none
                    // was given, drop stale web controller entries, merge each field from the
                    // request, the database and the socket's current entry, persist, replace the
                    // entry, reply, then raise GET_AVAILABLE_DEVICES. The parameters are ID, name,
                    // type, location, description, capabilities, IP and an optional friendly name;
                    // fewer than seven throws IndexOutOfRangeException and goes to the outer
                    // catch.
                    case "REGISTER":
                        //First check to see if register is changing device name, type, & id 
                        bool bFail = false;
                        ConnectionStructure thisDevice = new ConnectionStructure();
                        ConnectionStructure currDevice = new ConnectionStructure();

                        // currDevice stays a blank ConnectionStructure when no entry uses this
                        // socket yet.
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.Connector == tsRequest.Connector)
                            {
                                currDevice = conn;
                                break;
                            }
                        }

                        //Web Controllers will reuse the same ID, but have different names
                        if (commandParams[0] == "??" || commandParams[0] == "" || commandParams[0] == "255")
                        {
                            // Only an ID of "??", "" or "255" triggers a lookup by name; a known
                            // name takes its stored row and ID from the database.
                            Global.DBlink.GetDeviceDetails("DeviceName", commandParams[1], ref thisDevice);
                            
                            // An ID still at 255 after the lookup leads to a new ID being chosen;
                            // 255 from GetNextAvailDeviceID below means none was available and the
                            // registration fails.
                            if (thisDevice.DeviceID == 255)
                            {
                                // Every type other than "Web Controller", and the web site itself
                                // even when it registers as that type, takes a database ID; only
                                // ordinary web controllers use the 100 to 124 range.
                                if (commandParams[2] != "Web Controller" || commandParams[1] == "ELSATRA Web Server")
                                {
                                    thisDevice.DeviceID = Global.DBlink.GetNextAvailDeviceID();
                                    if (thisDevice.DeviceID == 255)
                                        bFail = true;
                                }
                                else
                                {
                                    // Finds the lowest free web ID: the scan restarts at the top
                                    // of the list after each collision, so with 100 and 101 in use
                                    // it settles on 102; if 124 is also taken, the loop ends with
                                    // bFound still true and the registration fails.
                                    int newID = WEB_ID_START;
                                    bool bFound = true;
                                    while (bFound == true && newID < (WEB_ID_START+WEB_MAX_DEVICES))
                                    {
                                        bFound = false;
                                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                                        {
                                            if (conn.DeviceID == Convert.ToByte(newID))
                                            {
                                                bFound = true;
                                                newID++;
                                                break;
                                            }
                                        }
                                    }

                                    if (!bFound)
                                        thisDevice.DeviceID = Convert.ToByte(newID);
                                    else
                                        bFail = true;
                                }
                            }
                        }

                        // Removes stale web controller entries one at a time, restarting the
                        // enumeration after each removal because the list cannot change while it
                        // is enumerated. A registering web site drops every web controller entry;
                        // any other device drops web controllers that carry its own name.
                        bool bDone = true;
                        while (bDone)
                        {
                            bDone = false;
                            foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                            {
                                if ((commandParams[1] == "ELSATRA Web Server" && conn.DeviceType == "Web Controller") ||
                                    (conn.DeviceType == "Web Controller" && conn.DeviceName == commandParams[1]))
                                {
                                    AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                    bDone = true;
                                    break;
                                }
                            }
                        }
                        if (bFail != true)
                        {
                            // Each field follows the same rule: a request value other than "??" or
                            // "" wins; otherwise the database value is kept, and only when that is
                            // also "??" or "" does the socket's current entry supply it.
                            if (commandParams[1] == "??" || commandParams[1] == "")
                            {
                                if (thisDevice.DeviceName == "??" || thisDevice.DeviceName == "")
                                {
                                    thisDevice.DeviceName = currDevice.DeviceName;
                                }
                            } else
                                thisDevice.DeviceName = commandParams[1];
                            if (commandParams[2] == "??" || commandParams[2] == "")
                            {
                                if (thisDevice.DeviceType == "??" || thisDevice.DeviceType == "")
                                    thisDevice.DeviceType = currDevice.DeviceType;
                            }
                            else
                                thisDevice.DeviceType = commandParams[2];
                            if (commandParams[3] == "??" || commandParams[3] == "")
                            {
                                if (thisDevice.DeviceLocation == "??" || thisDevice.DeviceLocation == "")
                                    thisDevice.DeviceLocation = currDevice.DeviceLocation;
                            }
                            else
                                thisDevice.DeviceLocation = commandParams[3];
                            if (commandParams[4] == "??" || commandParams[4] == "")
                            {
                                if (thisDevice.DeviceDescription == "??" || thisDevice.DeviceDescription == "")
                                    thisDevice.DeviceDescription = currDevice.DeviceDescription;
                            }
                            else
                                thisDevice.DeviceDescription = commandParams[4];
                            if (commandParams[5] == "??" || commandParams[5] == "")
                            {
                                if (thisDevice.DeviceCapabilities == "??" || thisDevice.DeviceCapabilities == "")
                                    thisDevice.DeviceCapabilities = currDevice.DeviceCapabilities;
                            }
                            else
                                thisDevice.DeviceCapabilities = commandParams[5];
                            if (commandParams[6] == "??" || commandParams[6] == "")
                            {
                                if (thisDevice.DeviceIP == "??" || thisDevice.DeviceIP == "")
                                    thisDevice.DeviceIP = currDevice.DeviceIP;
                            }
                            else
                                thisDevice.DeviceIP = commandParams[6];
                            // The friendly name is merged only when an eighth parameter exists;
                            // otherwise the value from the database lookup is kept.
                            if (commandParams.Length > 7)
                            {
                                if (commandParams[7] == "??" || commandParams[7] == "")
                                {
                                    if (thisDevice.DeviceFriendlyname == "??" || thisDevice.DeviceFriendlyname == "")
                                        thisDevice.DeviceFriendlyname = currDevice.DeviceFriendlyname;
                                }
                                else
                                    thisDevice.DeviceFriendlyname = commandParams[7];
                            }
                            // A still-empty friendly name is filled by the fallback below.
                            if (thisDevice.DeviceFriendlyname == "" || thisDevice.DeviceFriendlyname == null)
                            {
                                // Takes the text inside the first pair of parentheses: "Player
                                // (Den)" gives "Den", and a name without parentheses is used
                                // whole.
                                String strFriendlyName = Regex.Match(thisDevice.DeviceName, "(?<=\\().+?(?=\\))").Value;
                                if (!String.IsNullOrEmpty(strFriendlyName))
                                    thisDevice.DeviceFriendlyname = strFriendlyName;
                                else
                                    thisDevice.DeviceFriendlyname = thisDevice.DeviceName;
                            }
                            // The entry is bound to this socket, so later DISCONNECT,
                            // ENABLE_EVENTS and DISABLE_EVENTS requests on the same socket find
                            // it.
                            thisDevice.Connector = tsRequest.Connector;
                            thisDevice.DeviceRegistered = true;
                            // Web controllers are not written to the device table; the web site's
                            // entry and every other type are.
                            if(thisDevice.DeviceType != "Web Controller")
                            {
                                Global.DBlink.UpdateDeviceList(thisDevice);
                            }
                            else if(thisDevice.DeviceName == "ELSATRA Web Server")
                            {
                                Global.DBlink.UpdateDeviceList(thisDevice);
                            }
                            //Remove the current device and replace it with the new one.
                            //Web client will reconnect with new ID after accepting connection
                            if (currDevice.DeviceType != "Web Controller")
                            {
                                // A non-web device always replaces its previous entry; a web
                                // controller's previous entry is removed only while it still
                                // carries the placeholder ID 255.
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(currDevice);
                            }
                            else
                            {
                                if (currDevice.DeviceID == 255)
                                    AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(currDevice);
                            }

                            // Removes every other entry already holding the chosen ID, again
                            // restarting the enumeration after each removal, so the list ends with
                            // exactly one entry for that ID.
                            bool bRemove;
                            do
                            {
                                bRemove = false;
                                foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                                {
                                    if (conn.DeviceID == thisDevice.DeviceID)
                                    {
                                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                        bRemove = true;
                                        break;
                                    }
                                }
                            }
                            while (bRemove);
                            AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(thisDevice);

                            // The reply carries the code and then ID, name, type, location,
                            // description, capabilities and IP; the friendly name is not included.
                            String strData2 = String.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}", strData[0], thisDevice.DeviceID, thisDevice.DeviceName,
                                                         thisDevice.DeviceType, thisDevice.DeviceLocation, thisDevice.DeviceDescription,
                                                         thisDevice.DeviceCapabilities, thisDevice.DeviceIP);
                            String strResponse2 = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData2, SERVER_ID);
                            strResponse2 += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse2));
                            new ELSATRAResponseHandlerOut(strResponse2, tsRequest.Connector);//Explicitly send response prior to next call
                            bSendResponse = false;
                            // After its own reply, the server raises GET_AVAILABLE_DEVICES over
                            // this connection.
                            String strTmpResponse = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                            new ELSATRAMessageHandler(strTmpResponse, tsRequest.Connector);
                        }
                        else
                        {
                            // A failed registration, with no free ID, is reported as
                            // PROTOCOL_SEND_FAILURE and no reply is built.
                            ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
                            bSendResponse = false;
                        }
                        break;

                    // Sent in three parts: a header with "01" where "00" normally ends, sent with
                    // its checksum through SendResponse; then the dataset itself; then the usual
                    // closing reply built here and sent by the shared tail. A failed dataset send
                    // is reported as a send failure instead.
                    case "GET_DSET":
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], "01");
                        strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                        // If the header cannot be sent, the break leaves strResponse holding the
                        // header, and the shared tail still appends a checksum and sends it.
                        if (!AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                            break;
                        System.Threading.Thread.Sleep(10);
                        // The pauses of 10 ms separate the header, the dataset and the closing
                        // reply.
                        if (AVBOXTCPServer.TCPConnection.SendXMLDataSet(DataConnection.dsELSATRA, tsRequest.Connector))
                        {
                            //all data and media has been sent.
                            System.Threading.Thread.Sleep(10);
                            strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        }
                        else
                        {
                            ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
                            bSendResponse = false;
                        }
                        break;
                    // Prunes dead devices first, then lists the ID of every remaining entry,
                    // including the server's own 0.
                    case "GET_AVAILABLE_DEVICES":
                        UpdateDeviceList();
                        String strDeviceList = "";
                        foreach (ConnectionStructure cs in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            // DeviceID is a byte, so IDs appear without padding: entries 0, 5 and
                            // 101 give "0:5:101:".
                            strDeviceList += cs.DeviceID + ":";
                        }
                        // No colon is placed between the ID list and the closing "00", because
                        // each ID already ends with one: "/to/seq/00:C:0:5:101:00:".
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDeviceList, SERVER_ID);
                        break;
                    // ACTIVE only when an entry with the requested ID exists; the ID must parse as
                    // a byte or the outer catch reports a send failure.
                    case "GET_DEVICE_STATE":
                        String strDeviceState = "INACTIVE";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDeviceState = "ACTIVE";
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDeviceState, SERVER_ID);
                        break;
                    case "GET_PROTOCOL":
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], PROTOCOL_VERSION, SERVER_ID);
                        break;
                    // Builds the time from its own format string; DATE_FORMAT is not used here.
                    case "GET_TIME":
                        DateTime CurrTime = DateTime.Now;
                        // Reads month as MM and hour as 24-hour HH. The zzz offset itself contains
                        // a colon, as in "+02:00", so the time fills eight colon-separated fields
                        // instead of seven.
                        String strServerTime = String.Format("{0:yyyy}:{1:MM}:{2:dd}:{3:HH}:{4:mm}:{5:ss}:{6:zzz}", CurrTime, CurrTime, CurrTime, CurrTime, CurrTime, CurrTime, CurrTime);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strServerTime, SERVER_ID);
                        break;
                    // This and the GET_* lookups that follow share one pattern: the first entry
                    // whose ID matches commandParams[0] supplies one field; otherwise a fixed
                    // placeholder is returned.
                    case "GET_NETWORK_SETTINGS":
                        String strIPAddress = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strIPAddress = conn.DeviceIP;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strIPAddress, SERVER_ID);
                        break;
                    case "GET_SYSTEM_CAPABILITIES":
                        String strCaps = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strCaps = conn.DeviceCapabilities;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strCaps, SERVER_ID);
                        break;
                    // Returns ID, name, friendly name, type, location, description, capabilities
                    // and IP; note that the friendly name is in third place here, unlike the
                    // REGISTER reply.
                    case "GET_DEVICE_INFO":
                        String strDevCategory = String.Empty;
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDevCategory = String.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}", conn.DeviceID, conn.DeviceName, conn.DeviceFriendlyname, conn.DeviceType, conn.DeviceLocation,
                                    conn.DeviceDescription, conn.DeviceCapabilities, conn.DeviceIP);
                                break;
                            }
                        }
                        // An unknown device still gets eight fields: its ID as a parsed byte, so
                        // "007" comes back as 7, followed by seven "??" placeholders.
                        if(String.IsNullOrEmpty(strDevCategory))
                            strDevCategory = String.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}", Convert.ToByte(commandParams[0]), "??", "??", "??", "??", "??", "??", "??");

                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDevCategory, SERVER_ID);
                        break;
                    case "GET_DEVICE_TYPE_NAME":
                        String strDevTypeName = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDevTypeName = conn.DeviceType;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDevTypeName, SERVER_ID);
                        break;
                    // This and the following SET_* cases share one pattern: take the entry with
                    // the requested ID out of the list, change one field, append it back at the
                    // end, persist it, reply with code, ID and new value, then raise
                    // GET_AVAILABLE_DEVICES. An unknown ID adds and persists a new blank
                    // ConnectionStructure with only that one field set.
                    case "SET_DEVICE_NAME":
                        ConnectionStructure connSndName = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndName = conn;
                                // Removal and re-adding move the entry to the end of the list, so
                                // the order of IDs in GET_AVAILABLE_DEVICES changes after each
                                // SET_* request.
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndName.DeviceName = commandParams[1];
                        // The same object is put back, so the connection, event flag and other
                        // fields carry over unchanged.
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndName);
                        Global.DBlink.UpdateDeviceList(connSndName);
                        String strData3 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData3, SERVER_ID);
                        String strTmpResponse2 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse2, tsRequest.Connector);
                        break;
                    case "SET_FRIENDLY_NAME":
                        ConnectionStructure connSndFName = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndFName = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndFName.DeviceFriendlyname = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndFName);
                        Global.DBlink.UpdateDeviceList(connSndFName);
                        String strData4 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData4, SERVER_ID);
                        String strTmpResponse3 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse3, tsRequest.Connector);
                        break;
                    case "SET_DEVICE_TYPE":
                        ConnectionStructure connSndType = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndType = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndType.DeviceType = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndType);
                        Global.DBlink.UpdateDeviceList(connSndType);
                        String strData5 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData5, SERVER_ID);
                        String strTmpResponse5 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse5, tsRequest.Connector);
                        break;
                    case "SET_DEVICE_LOCATION":
                        ConnectionStructure connSndLocation = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndLocation = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndLocation.DeviceLocation = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndLocation);
                        Global.DBlink.UpdateDeviceList(connSndLocation);
                        String strData6 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData6, SERVER_ID);
                        String strTmpResponse6 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse6, tsRequest.Connector);
                        break;
                    case "SET_DEVICE_DESCRIPTION":
                        ConnectionStructure connSndDesc = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndDesc = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndDesc.DeviceDescription = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndDesc);
                        Global.DBlink.UpdateDeviceList(connSndDesc);
                        String strData7 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData7, SERVER_ID);
                        String strTmpResponse7 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse7, tsRequest.Connector);
                        break;
                    case "SET_DEVICE_CAPABILITIES":
                        ConnectionStructure connSndCaps = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndCaps = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndCaps.DeviceCapabilities = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndCaps);
                        Global.DBlink.UpdateDeviceList(connSndCaps);
                        String strData8 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData8, SERVER_ID);
                        String strTmpResponse8 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse8, tsRequest.Connector);
                        break;
                    case "SET_DEVICE_IP":
                        ConnectionStructure connSndIP = new ConnectionStructure();
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                connSndIP = conn;
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(conn);
                                break;
                            }
                        }
                        connSndIP.DeviceIP = commandParams[1];
                        AVBOXTCPServer.TCPConnection.alActiveConnectionList.Add(connSndIP);
                        Global.DBlink.UpdateDeviceList(connSndIP);
                        String strData9 = String.Format("{0}:{1}:{2}", strData[0], commandParams[0], commandParams[1]);
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData9, SERVER_ID);
                        String strTmpResponse9 = String.Format("/{0}/{1}/{2}", SERVER_ID, SERVER_ID, "GET_AVAILABLE_DEVICES:");
                        new ELSATRAMessageHandler(strTmpResponse9, tsRequest.Connector);
                        break;
                    // Counts every entry in the device list, including the server's own.
                    case "GET_NUM_ZONES":
                        int numSystems = AVBOXTCPServer.TCPConnection.alActiveConnectionList.Count;
                        String strTotalZones = numSystems.ToString();
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strTotalZones, SERVER_ID);
                        break;
                    // Every entry bound to this socket gets the flag, not just one; DISABLE_EVENTS
                    // follows the same rule.
                    case "ENABLE_EVENTS":
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.Connector == tsRequest.Connector)
                            {
                                conn.DeviceEventsEnabled = true;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        break;
                    case "DISABLE_EVENTS":
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if (conn.Connector == tsRequest.Connector)
                            {
                                conn.DeviceEventsEnabled = false;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                        break;
                    case "GET_FRIENDLY_NAME":
                        String strFName = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strFName = conn.DeviceFriendlyname;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strFName, SERVER_ID);
                        break;
                    case "GET_DEVICE_LOCATION":
                        String strLocation = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strLocation = conn.DeviceLocation;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strLocation, SERVER_ID);
                        break;
                    case "GET_DEVICE_DESCRIPTION":
                        String strDescription = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDescription = conn.DeviceDescription;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDescription, SERVER_ID);
                        break;
                    case "GET_DEVICE_NAME":
                        String strDevName = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDevName = conn.DeviceName;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDevName, SERVER_ID);
                        break;
                    case "GET_DEVICE_IP":
                        String strDevIP = "UNKNOWN";
                        foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                        {
                            if(conn.DeviceID == Convert.ToByte(commandParams[0]))
                            {
                                strDevIP = conn.DeviceIP;
                                break;
                            }
                        }
                        strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strDevIP, SERVER_ID);
                        break;
                    // This and the key commands below send a keystroke to the active window with
                    // SendKeys.SendWait, which waits until it has been processed, then reply with
                    // the command table's stored text.
                    case "UP":
                        SendKeys.SendWait("{UP}");
                        String strData10 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        // The stored text goes directly before the closing "00" with no colon
                        // between them, unlike the strData[0] replies above.
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData10, SERVER_ID);
                        break;
                    case "DOWN":
                        SendKeys.SendWait("{DOWN}");
                        String strData11 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData11, SERVER_ID);
                        break;
                    case "LEFT":
                        SendKeys.SendWait("{LEFT}");
                        String strData12 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData12, SERVER_ID);
                        break;
                    case "RIGHT":
                        SendKeys.SendWait("{RIGHT}");
                        String strData13 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData13, SERVER_ID);
                        break;
                    case "ENTER":
                        SendKeys.SendWait("{ENTER}");
                        String strData14 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData14, SERVER_ID);
                        break;
                    case "SELECT":
                        // SELECT sends the same Enter key as ENTER.
                        SendKeys.SendWait("{ENTER}");
                        String strData15 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData15, SERVER_ID);
                        break;
                    case "BACK":
                        SendKeys.SendWait("{BACKSPACE}");
                        String strData16 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData16, SERVER_ID);
                        break;
                    case "PAGE_UP":
                        SendKeys.SendWait("{PGUP}");
                        String strData17 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData17, SERVER_ID);
                        break;
                    case "PAGE_DOWN":
                        SendKeys.SendWait("{PGDN}");
                        String strData18 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData18, SERVER_ID);
                        break;
                    case "HOME":
                        SendKeys.SendWait("{HOME}");
                        String strData19 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData19, SERVER_ID);
                        break;
                    case "CH_UP":
                        // In SendKeys notation "^" is Ctrl, "+" is Shift and braces name special
                        // keys, so "^+P" below is Ctrl+Shift+P and "{SUBTRACT}" is the keypad
                        // minus; "=" is sent as the plain character.
                        SendKeys.SendWait("=");
                        String strData20 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData20, SERVER_ID);
                        break;
                    case "CH_DOWN":
                        SendKeys.SendWait("{SUBTRACT}");
                        String strData21 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData21, SERVER_ID);
                        break;
                    case "VOL_UP":
                        SendKeys.SendWait("{F10}");
                        String strData22 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData22, SERVER_ID);
                        break;
                    case "VOL_DOWN":
                        SendKeys.SendWait("{F9}");
                        String strData23 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData23, SERVER_ID);
                        break;
                    case "PAUSE":
                        SendKeys.SendWait("^p");
                        String strData24 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData24, SERVER_ID);
                        break;
                    case "PLAY":
                        SendKeys.SendWait("^+P");
                        String strData25 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData25, SERVER_ID);
                        break;
                    case "STOP":
                        SendKeys.SendWait("^+S");
                        String strData26 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData26, SERVER_ID);
                        break;
                    case "SKIP_REWIND":
                        SendKeys.SendWait("^b");
                        String strData27 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData27, SERVER_ID);
                        break;
                    case "SKIP_FORWARD":
                        SendKeys.SendWait("^f");
                        String strData28 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData28, SERVER_ID);
                        break;
                    case "REWIND":
                        SendKeys.SendWait("^+B");
                        String strData29 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData29, SERVER_ID);
                        break;
                    case "FAST_FORWARD":
                        SendKeys.SendWait("^+F");
                        String strData30 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData30, SERVER_ID);
                        break;

                    // Lists one media type's indexed files. With more than two parameters, items
                    // commandParams[0] through commandParams[1] are returned inside one reply;
                    // otherwise a header, the entire list and a closing reply are sent separately.
                    // The type is also added to MediaUpdateList.
                    case "GET_BLURAY_LIST":
                    case "GET_DVD_LIST":
                    case "GET_PICTURE_LIST":
                    case "GET_RECORDED_TV_LIST":
                    case "GET_VIDEO_LIST":
                    case "GET_MUSIC_LIST":
                    case "GET_MOVIE_LIST":
                        {
                            //If the device does not accept messages, then return the entire list
                            //Web controller will request with a limit set of items and paging..
                            List<FileListMessage.FileItem> tmpResponseList = new List<FileListMessage.FileItem>();
                            // "GET_MUSIC_LIST" becomes "MUSIC", which Command_MediaType_xref turns
                            // into "Music".
                            String message = tsRequest.Message.Replace("GET_", "").Replace("_LIST", "");
                            String mediaType = Command_MediaType_xref[message];
                            // Copies the live index, so the loops below are not affected if
                            // UpdateMediaList clears it meanwhile.
                            if (MediaInfoList.ContainsKey(mediaType))
                            {
                                MediaUpdateList.Add(mediaType);
                                tmpResponseList.AddRange(MediaInfoList[mediaType].Data);
                            }
                            String strListResponse = "";
                            if (commandParams.Length > 2)
                            {
                                //A limit has been requested.
                                int start = Convert.ToInt16(commandParams[0]);
                                // end is inclusive and capped at the last index. Worked example:
                                // 250 items and parameters "0:49:x" give items 0 through 49, and
                                // because 49 < 249 a "more..." marker follows. Convert.ToInt16
                                // throws above 32767, and a start past the end of the list throws,
                                // both going to the outer catch.
                                int end = tmpResponseList.Count - 1;
                                if (Convert.ToInt16(commandParams[1]) < end)
                                    end = Convert.ToInt16(commandParams[1]);
                                for (int i = start; i <= end; i++)
                                {
                                    // The test ignores case but Replace does not, so a root
                                    // written in different case is found but left in the path.
                                    String strPath = tmpResponseList[i].FullPath;
                                    foreach (String path in MediaPath[mediaType])
                                    {
                                        if (tmpResponseList[i].FullPath.ToUpper().Contains(path.ToUpper()))
                                        {
                                            strPath = strPath.Replace(path, "");
                                            break;
                                        }
                                    }

                                    // Each item is "GET_MUSIC_LIST|<display
                                    // name>|<path>|###MEDIA###"; the list is one string in which
                                    // ###MEDIA### closes every item.
                                    strListResponse += String.Format("{0}|{1}|{2}|###MEDIA###", "GET_" + message + "_LIST", tmpResponseList[i].DisplayName, strPath);
                                }
                                // The marker is added only when items remain beyond end, and
                                // carries the original command with "more..." and "ROOT".
                                if (end < tmpResponseList.Count - 1)
                                {
                                    strListResponse += String.Format("{0}|{1}|{2}", tsRequest.Message, "more...", "ROOT");
                                }
                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strListResponse, SERVER_ID);

                            }
                            else
                            {
                                //Return the entire list without paging/conditional items.

                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], "01");
                                // The header ends with "01" where replies normally end with "00"
                                // and is sent at once with its checksum; if it fails, the break
                                // leaves the shared tail to send it again.
                                strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                                if (!AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                    break;
                                strListResponse = String.Empty;
                                String strPath = String.Empty;
                                // Unlike the paged branch, the path sent here is the item's folder
                                // relative to its root.
                                foreach (FileListMessage.FileItem fItem in tmpResponseList)
                                {
                                    try
                                    {
                                        foreach (String path in MediaPath[mediaType])
                                        {
                                            // Worked example: root "D:\Music" and file
                                            // "D:\Music\Band\a.mp3" give the folder
                                            // "D:\Music\Band", which becomes "\Band" and then
                                            // "Band"; a file directly in the root leaves an empty
                                            // string and is sent as "ROOT".
                                            String strCurrentPath = Path.GetDirectoryName(fItem.FullPath);
                                            if (strCurrentPath.Contains(path))
                                            {
                                                // strPath is declared outside the item loop, so when
                                                // no root matches an item, that item is sent with
                                                // the previous item's folder.
                                                strPath = strCurrentPath.Replace(path, "");
                                                if(!String.IsNullOrEmpty(strPath))
                                                {
                                                    strPath = strPath.Remove(0, 1);
                                                    break;
                                                }
                                                else
                                                {
                                                    strPath = "ROOT";
                                                    break;
                                                }
                                            }
                                        }
                                        strListResponse += String.Format("{0}|{1}|{2}|###MEDIA###", "GET_" + message + "_LIST", fItem.DisplayName, strPath);
                                    }
                                    catch (Exception)
                                    {
                                        Global.LogEntry.Write(String.Format("EvreTor.ProcessCommand().{0}: FAILED, fItem.FullPath={1}", tsRequest.Message, fItem.FullPath));
                                    }
                                }
                                // The whole list goes out in one SendResponse without a checksum;
                                // the closing reply built after it does get one from the shared
                                // tail.
                                strResponse = strListResponse;
                                System.Threading.Thread.Sleep(10);
                                if (AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                {
                                    //all data and media has been sent.
                                    System.Threading.Thread.Sleep(10);
                                    strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                                }
                                else
                                {
                                    ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
                                    bSendResponse = false;
                                }
                            }
                        }
                        break;

                    // Browses one folder level of a media type. commandParams[0] is the folder
                    // relative to each root, with "" or "ROOT" meaning the root itself;
                    // GetBrowseList's entries for every root are joined. Paging uses
                    // commandParams[1] and [2], because [0] holds the folder.
                    case "BROWSE_BLURAY_LIST":
                    case "BROWSE_DVD_LIST":
                    case "BROWSE_PICTURE_LIST":
                    case "BROWSE_RECORDED_TV_LIST":
                    case "BROWSE_VIDEO_LIST":
                    case "BROWSE_MUSIC_LIST":
                    case "BROWSE_MOVIE_LIST":
                        {
                            //If the device does not accept messages, then return the entire list
                            //Web controller will request with a limit set of items and paging..
                            String strListResponse = "";
                            List<String> tmpResponseList = new List<String>();
                            // "BROWSE_MOVIE_LIST" becomes "MOVIE", which maps to "Movie".
                            String message = tsRequest.Message.Replace("BROWSE_", "").Replace("_LIST", "");
                            String mediaType = Command_MediaType_xref[message];
                            MediaUpdateList.Add(mediaType);

                            foreach (String path in MediaPath[mediaType])
                            {
                                Boolean bProcessRequest = true;
                                String strCurrPath = commandParams[0];
                                // The same relative folder is tried under every root of the type,
                                // so folders with the same name under two roots are merged into
                                // one reply.
                                if (strCurrPath == "" || strCurrPath.ToUpper() == "ROOT")
                                    strCurrPath = path;
                                else
                                    strCurrPath = Path.Combine(path, strCurrPath);
                                if (bProcessRequest)                                    
                                    tmpResponseList.AddRange(GetBrowseList(strCurrPath, mediaType, path, tsRequest.Message));
                            }
                            if (commandParams.Length > 2)
                            {
                                //A limit has been requested.
                                int start = Convert.ToInt16(commandParams[1]);
                                int end = tmpResponseList.Count - 1;
                                if (Convert.ToInt16(commandParams[2]) < end)
                                    end = Convert.ToInt16(commandParams[2]);
                                for (int i = start; i <= end; i++)
                                {
                                    strListResponse += String.Format("{0}###MEDIA###", tmpResponseList[i]);
                                }
                                if (end < tmpResponseList.Count - 1)
                                {
                                    strListResponse += String.Format("{0}|{1}|{2}", tsRequest.Message, "more...", "ROOT");
                                }
                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strListResponse, SERVER_ID);
                            }
                            else
                            {
                                String metadataXML = string.Empty;
                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], "01");
                                strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                                if (!AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                    break;
                                // A browse that lands on a folder holding exactly one movie file
                                // returns one "PLAY_MEDIA_PATH|<name>|<full path>|<art>" entry;
                                // that entry alone is enriched with poster art and metadata.
                                if (tmpResponseList.Count == 1 && message == "MOVIE" && tmpResponseList[0].IndexOf("PLAY_MEDIA_PATH") == 0)
                                {
                                    metadataXML = GetMovieMetaData(tmpResponseList[0]);
                                    // An entry ending in "|" has no art yet; field 2 is the
                                    // movie's full path, so the art is searched for in its folder.
                                    if (tmpResponseList[0].EndsWith("|"))
                                        tmpResponseList[0] += GetCoverArtPath(tmpResponseList[0].Split('|')[2], 100);
                                    // A null from GetMovieMetaData is formatted as empty text,
                                    // leaving the entry ending in "|".
                                    tmpResponseList[0] += String.Format("|{0}", metadataXML);
                                }
                                foreach(String itm in tmpResponseList)
                                {
                                    strListResponse += String.Format("{0}###MEDIA###", itm);
                                }
                                strResponse = strListResponse;
                                System.Threading.Thread.Sleep(10);
                                if (AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                {
                                    //all data and media has been sent.
                                    System.Threading.Thread.Sleep(10);
                                    strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                                }
                                else
                                {
                                    ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
                                    bSendResponse = false;
                                }
                            }
                        }
                        break;

                    // Lists distinct folder names at the artist or album level of the index, one
                    // entry per name, by the folder layout FileItem reads. GENRE uses the Artist
                    // folder and TITLE uses the Album folder, so for movies these stand for the
                    // folder two levels up and the one directly above the file.
                    case "BROWSE_MUSIC_BY_ARTIST":
                    case "BROWSE_MUSIC_BY_ALBUM":
                    case "BROWSE_BLURAY_BY_GENRE":
                    case "BROWSE_BLURAY_BY_TITLE":
                    case "BROWSE_DVD_BY_GENRE":
                    case "BROWSE_DVD_BY_TITLE":
                    case "BROWSE_MOVIE_BY_GENRE":
                    case "BROWSE_MOVIE_BY_TITLE":
                        {
                            //If the device does not accept messages, then return the entire list
                            //Web controller will request with a limit set of items and paging..
                            String listType = "Artist";
                            String strListResponse = "";
                            List<String> tmpResponseList = new List<String>();
                            // "BROWSE_MUSIC_BY_ARTIST" is cut at "_BY_" to "BROWSE_MUSIC", then to
                            // "MUSIC", which maps to "Music".
                            String message = tsRequest.Message.Remove(tsRequest.Message.IndexOf("_BY_")).Replace("BROWSE_", "");
                            String mediaType = Command_MediaType_xref[message];
                            // Each entry is tagged "BROWSE_MUSIC_LIST" rather than the by-artist
                            // command, so a client can follow an entry by sending its relative
                            // path in a folder browse.
                            String strMsg = String.Format("BROWSE_{0}_LIST", message);
                            // listType starts as "Artist", so the chain only has to pick among the
                            // four known suffixes.
                            if (tsRequest.Message.Contains("ARTIST"))
                            {
                                listType = "Artist";
                            }
                            else if (tsRequest.Message.Contains("ALBUM"))
                            {
                                listType = "Album";
                            }
                            else if (tsRequest.Message.Contains("GENRE"))
                            {
                                listType = "Genre";
                            }
                            else if (tsRequest.Message.Contains("TITLE"))
                            {
                                listType = "Title";
                            }
                            MediaUpdateList.Add(mediaType);

                            // Entries are collected separately per root, so the same artist under
                            // two roots appears twice.
                            foreach (String path in MediaPath[mediaType])
                            {
                                tmpResponseList.AddRange(GetMediaList(strMsg, path, mediaType, listType));
                            }
                            // Paging follows the folder browse and uses commandParams[1] and [2];
                            // here commandParams[0] is not read.
                            if (commandParams.Length > 2)
                            {
                                //A limit has been requested.
                                int start = Convert.ToInt16(commandParams[1]);
                                int end = tmpResponseList.Count - 1;
                                if (Convert.ToInt16(commandParams[2]) < end)
                                    end = Convert.ToInt16(commandParams[2]);
                                for (int i = start; i <= end; i++)
                                {
                                    strListResponse += String.Format("{0}###MEDIA###", tmpResponseList[i]);
                                }
                                if (end < tmpResponseList.Count - 1)
                                {
                                    strListResponse += String.Format("{0}|{1}|{2}", tsRequest.Message, "more...", "ROOT");
                                }
                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], strListResponse, SERVER_ID);
                            }
                            else
                            {
                                strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], "01");
                                strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                                if (!AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                    break;
                                foreach (String itm in tmpResponseList)
                                {
                                    strListResponse += String.Format("{0}###MEDIA###", itm);
                                }
                                strResponse = strListResponse;
                                System.Threading.Thread.Sleep(10);
                                if (AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector))
                                {
                                    //all data and media has been sent.
                                    System.Threading.Thread.Sleep(10);
                                    strResponse = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData[0], SERVER_ID);
                                }
                                else
                                {
                                    ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
                                    bSendResponse = false;
                                }
                            }
                        }
                        break;

                    // Re-indexes every media type synchronously before replying, so the reply
                    // waits for every directory scan to finish.
                    case "UPDATE_MEDIA_LIST":
                        foreach (String media in MediaTypes)
                        {
                            UpdateMediaList(media, MediaPath[media]);
                        }
                        String strData31 = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strData31, SERVER_ID);
                        break;

                    // Replies with the command table's stored text, placed before "00" with no
                    // colon, as for the key commands.
                    default:
                        String strDefData = Global.DBlink.GetFieldData("CommandList", "ResponseParameters", tsRequest.Message, "Command");
                        strResponse = String.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, SERVER_ID, strDefData, SERVER_ID);
                        break;
                }
                // The checksum covers the whole reply text built so far; branches that already
                // sent their reply still pass through here but skip the send below.
                strResponse += String.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(strResponse));
                if (bSendResponse)
                    new ELSATRAResponseHandlerOut(strResponse, tsRequest.Connector);
                // After every command each media root is listed again; a root that can no longer
                // be listed triggers a full re-index of its type, once per failing root, so two
                // unreachable roots of one type rebuild it twice.
                foreach (String media in MediaTypes)
                {
                    foreach (String path in MediaPath[media])
                    {
                        if (!WakeHDD(path))
                        {
                            UpdateMediaList(media, MediaPath[media]);
                        }
                    }
                }

                // Types queued by the list and browse commands are dropped here without a
                // re-index; StartMediaUpdate is what would act on them.
                MediaUpdateList.Clear();
                Thread.Sleep(50);
            }
            catch (Exception exc)
            {
                // Reads commandParams[0] for the log line before reporting the failure through
                // ProcessError.
                Global.LogEntry.Write(String.Format("EvreTor.ProcessCommand().{0}: FAILED, Params={1}", tsRequest.Message, commandParams[0].ToString()));
                Global.LogEntry.Write("Exception: " + exc);
                ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.PROTOCOL_SEND_FAILURE);
            }
        }

        private static System.Timers.Timer timerSplashCheck = new System.Timers.Timer();

        /// <summary>
        /// Re-indexes every type queued in MediaUpdateList, a type queued twice being rebuilt
        /// twice, and then empties the queue.
        /// </summary>
        private static void StartMediaUpdate()
        {
            foreach (String strType in MediaUpdateList)
            {
                UpdateMediaList(strType, MediaPath[strType]);
            }
            MediaUpdateList.Clear();
        }

        /// <summary>
        /// Builds the entries for one folder level below searchPath within one root (mediaPath):
        /// subfolders as "&lt;command&gt;|&lt;name&gt;|&lt;path relative to root&gt;|&lt;art&gt;",
        /// sorted, then files as "PLAY_MEDIA_PATH|&lt;display name&gt;|&lt;full
        /// path&gt;|&lt;art&gt;", sorted. A searchPath equal to a file's full path instead adds
        /// "PLAY_MEDIA_PATH" and that path as two separate entries and stops the scan. Picture
        /// entries never get art.
        /// </summary>
        private static List<String> GetBrowseList(String searchPath, String mediaType, String mediaPath, String strCommand)
        {
            List<String> strReturnList = new List<String>();
            List<String> strItemList = new List<String>();
            List<String> strFileList = new List<String>();

            if (!MediaInfoList.ContainsKey(mediaType))
                return strReturnList;


            // Reads the live index directly, so a concurrent UpdateMediaList that clears it can
            // make this enumeration throw.
            FileListMessage tmp = MediaInfoList[mediaType];
            foreach (FileListMessage.FileItem fItem in tmp.Data)
            {
                // An exact file match ends the scan, but folder and file entries gathered before
                // it are still appended after the two entries by the loops below.
                if (fItem.FullPath == searchPath)
                {
                    strReturnList.Add(String.Format("PLAY_MEDIA_PATH"));
                    strReturnList.Add(String.Format("{0}", fItem.FullPath));
                    break;
                }
                // A plain substring test: any file whose path contains searchPath anywhere is
                // considered.
                if (fItem.FullPath.Contains(searchPath))
                {
                    String strTmpPath = fItem.FullPath.Replace(searchPath, "");
                    String strPath = "";
                    // Worked example: searchPath "D:\Music" and file "D:\Music\Band\Record\01.mp3"
                    // leave "\Band\Record\01.mp3", which splits into ["", "Band", "Record",
                    // "01.mp3"]; the first non-empty part, "Band", is the child at this level.
                    String[] strParts = strTmpPath.Split(Path.DirectorySeparatorChar);
                    if (strParts[0] != "")
                    {
                        strPath = strParts[0];
                    }
                    else
                    {
                        strPath = strParts[1];
                    }
                    if (strPath != "")
                    {
                        // For the example above RelativePath returns "Band", while the file's path
                        // relative to the root is "Band\Record\01.mp3"; they differ, so
                        // "Band|Band" becomes a folder entry. For a file directly under the search
                        // folder the two are equal and it becomes a file entry.
                        String strRelPath = RelativePath(fItem.FullPath, mediaType, strPath, searchPath, mediaPath);
                        // The root is cut from the full path and a leading separator dropped,
                        // making the path relative to the root for the comparison below.
                        String strTmpMediaPath = fItem.FullPath.Replace(mediaPath, "");
                        if (strTmpMediaPath.IndexOf(Path.DirectorySeparatorChar) == 0)
                            strTmpMediaPath = strTmpMediaPath.Remove(0, 1);
                        // Both lists are checked with Contains, so each folder and each file is
                        // listed once however many files lead to it.
                        if (strTmpMediaPath == strRelPath)
                        {
                            String strFileTmp = String.Format("{0}|{1}", fItem.DisplayName, fItem.FullPath);
                            if (!strFileList.Contains(strFileTmp))
                                strFileList.Add(strFileTmp);
                        }
                        else
                        {
                            String strTmp = String.Format("{0}|{1}", strPath, strRelPath);
                            if (!strItemList.Contains(strTmp))
                                strItemList.Add(strTmp);
                        }
                    }
                }
            }
            // Folders are sorted and listed before files, each group on its own.
            strItemList.Sort();
            foreach (String strTmpPath in strItemList)
            {
                String[] strParts = Regex.Split(strTmpPath, "\\|");
                // Folder art comes from the folder itself, picking the image whose height is
                // closest to 100 pixels.
                String strArtPath = (mediaType.Equals("Picture")) ? string.Empty : GetCoverArtPath(mediaPath, strParts[1], 100);
                strReturnList.Add(String.Format("{0}|{1}|{2}", strCommand, strTmpPath, strArtPath));
            }
            strFileList.Sort();
            foreach (String strTmpPath in strFileList)
            {
                String[] strParts = Regex.Split(strTmpPath, "\\|");
                // File art comes from the folder the file is in, using the overload that takes a
                // file path.
                String strArtPath = (mediaType.Equals("Picture")) ? string.Empty : GetCoverArtPath(strParts[1], 100);
                strReturnList.Add(String.Format("{0}|{1}|{2}", "PLAY_MEDIA_PATH", strTmpPath, strArtPath));
            }
            return strReturnList;
        }

        /// <summary>
        /// Lists one entry per distinct Artist or Album value among the files under searchPath, as
        /// "&lt;command&gt;|&lt;name&gt;|&lt;path relative to root&gt;|&lt;art&gt;". The first file
        /// seen for each name decides the relative path and art, and an unrecognised listType
        /// leaves the name empty so nothing is added. The duplicate check scans the list built so
        /// far for every file.
        /// </summary>
        private static List<String> GetMediaList(String strCommand, String searchPath, String mediaType, String listType)
        {
            List<String> strReturnList = new List<String>();

            FileListMessage tmp = MediaInfoList[mediaType];
            foreach (FileListMessage.FileItem fItem in tmp.Data)
            {
                if (fItem.FullPath.Contains(searchPath))
                {
                    String strPath = "";

                    // Worked example for "D:\Music\Band\Record\01.mp3": an Artist or Genre list
                    // uses "Band", an Album or Title list uses "Record".
                    if (listType == "Artist" || listType == "Genre")
                    {
                        strPath = fItem.Artist;
                    }
                    else if (listType == "Album" || listType == "Title")
                    {
                        strPath = fItem.Album;
                    }

                    // A name is already listed when an entry starts with "<command>|<name>|"; the
                    // trailing pipe keeps "Band" from matching an entry for "Band Two".
                    foreach (String str in strReturnList)
                    {
                        if (str.StartsWith(String.Format("{0}|{1}|", strCommand, strPath)))
                        {
                            strPath = "";
                            break;
                        }
                    }
                    if (strPath != "")
                    {
                        // searchPath is passed as both search path and root, so the relative path
                        // is counted from the root: "Band" for the artist and "Band\Record" for
                        // the album in the example above.
                        String strRelPath = RelativePath(fItem.FullPath, mediaType, strPath, searchPath, searchPath);
                        // Art is looked for in the file's own folder, at a target height of 300
                        // pixels.
                        String strArtPath = GetCoverArtPath(fItem.FullPath, 300);
                        strReturnList.Add(String.Format("{0}|{1}|{2}|{3}", strCommand, strPath, strRelPath, strArtPath));
                    }
                }
            }
            return strReturnList;
        }

        /// <summary>
        /// Returns the path relative to mediaPath that leads from searchPath down to and including
        /// the folder named fileItem. If fileItem never appears, it runs on to the last part, the
        /// file name. The full path must contain searchPath followed by a separator, or
        /// parsedPath[1] does not exist and the call throws.
        /// </summary>
        private static String RelativePath(String strFullPath, String strMediaType, String fileItem, String searchPath, String mediaPath)
        {
            // The part of the search path below the root, with its leading separator dropped,
            // becomes the start of the result; it is empty when the search is at the root.
            String reducedItem = searchPath.Replace(mediaPath, "");

            if (reducedItem.IndexOf(Path.DirectorySeparatorChar) == 0)
                reducedItem = reducedItem.Remove(0, 1);
            String strTempPath = strFullPath.Replace(searchPath, "");
            String[] parsedPath = strTempPath.Split(Path.DirectorySeparatorChar);
            // Worked example: root and searchPath "D:\Music", file "D:\Music\Band\Record\01.mp3",
            // fileItem "Record": the parts are ["", "Band", "Record", "01.mp3"], so the result
            // starts as "Band".
            if (reducedItem == "")
                strTempPath = parsedPath[1];
            else
                strTempPath = Path.Combine(reducedItem, parsedPath[1]);

            // Continuing the example: "Band" is not "Record", so the loop appends part 2,
            // "Record", matches and stops with "Band\Record". With fileItem "Band" the loop never
            // runs and the result stays "Band".
            int t = 2;
            bool bDone = false;

            // The loop is skipped entirely when the first part is already fileItem.
            while (bDone == false && ((t < parsedPath.Length) && (parsedPath[1] != fileItem)))
            {
                strTempPath = Path.Combine(strTempPath, parsedPath[t]);
                if (parsedPath[t] == fileItem)
                    bDone = true;
                t += 1;
            }
            return strTempPath;
        }

        /// <summary>
        /// Picks cover art for the folder formed by joining mediaBasePath and mediaRelativePath:
        /// folder.jpg if present; otherwise the top-level .jpg files, or failing those .png, or
        /// failing those .gif, choosing the image whose height is nearest imgHeight. An empty
        /// string means no image was found. A missing folder makes Directory.GetFiles throw, and
        /// the exception reaches the caller.
        /// </summary>
        private static String GetCoverArtPath(String mediaBasePath, String mediaRelativePath, int imgHeight)
        {
            String strCoverPath = string.Empty;
            List<String> lstAlbumArts = new List<String>();
            // A requested height of 0 is treated as 1.
            if(imgHeight == 0)
                imgHeight = 1;
            
            // folder.jpg wins before any image is opened, so the size comparison below only runs
            // for folders without it.
            String strPath = Path.Combine(mediaBasePath, mediaRelativePath);
            // first check if folder.jpg exists, and return it.
            if (File.Exists(Path.Combine(strPath, "folder.jpg")))
            {
                strCoverPath = Path.Combine(strPath, "folder.jpg");
                return strCoverPath;
            }

            // Each image type is tried only when the previous one found nothing, so a folder with
            // any .jpg never has its .png or .gif files considered.
            lstAlbumArts.AddRange(Directory.GetFiles(strPath, "*.jpg", SearchOption.TopDirectoryOnly));
            if (lstAlbumArts.Count <= 0)
                lstAlbumArts.AddRange(Directory.GetFiles(strPath, "*.png", SearchOption.TopDirectoryOnly));
            if (lstAlbumArts.Count <= 0)
                lstAlbumArts.AddRange(Directory.GetFiles(strPath, "*.gif", SearchOption.TopDirectoryOnly));
            if (lstAlbumArts.Count > 0)
            {
                // Worked example with target 100: images 90, 120 and 300 pixels high give deltas
                // 10, 20 and 200, so the 90-pixel image is chosen; on equal deltas the first one
                // found is kept, since only a strictly smaller delta replaces it.
                double closest_delta = 99999;
                foreach (String albArtPath in lstAlbumArts)
                {
                    // Each candidate is fully decoded as a Bitmap just to read its height.
                    System.Drawing.Image img = new Bitmap(albArtPath);
                    double delta = Math.Abs(img.Height - imgHeight);
                    strCoverPath = delta < closest_delta ? albArtPath : strCoverPath;
                    closest_delta = Math.Min(delta, closest_delta);
                }
                return strCoverPath;
            }
            return strCoverPath;
        }
        /// <summary>
        /// Same selection as the overload above, for the folder that contains currentPath; it takes
        /// a file path rather than a folder.
        /// </summary>
        private static String GetCoverArtPath(String currentPath, int imgHeight)
        {
            String strCoverPath = string.Empty;
            List<String> lstAlbumArts = new List<String>();
            // currentPath must be a file path: its folder is searched, so passing a folder path
            // would search that folder's parent.
            currentPath = Path.GetDirectoryName(currentPath);
            if (imgHeight == 0)
                imgHeight = 1;
            // first check if folder.jpg exists, and return it.
            if (File.Exists(Path.Combine(currentPath, "folder.jpg")))
            {
                strCoverPath = Path.Combine(currentPath, "folder.jpg");
            }
            else
            {
                lstAlbumArts.AddRange(Directory.GetFiles(currentPath, "*.jpg", SearchOption.TopDirectoryOnly));
                if (lstAlbumArts.Count <= 0)
                    lstAlbumArts.AddRange(Directory.GetFiles(currentPath, "*.png", SearchOption.TopDirectoryOnly));
                if (lstAlbumArts.Count <= 0)
                    lstAlbumArts.AddRange(Directory.GetFiles(currentPath, "*.gif", SearchOption.TopDirectoryOnly));
                if (lstAlbumArts.Count > 0)
                {
                    double closest_delta = 99999;
                    foreach (String albArtPath in lstAlbumArts)
                    {
                        System.Drawing.Image img = new Bitmap(albArtPath);
                        double delta = Math.Abs(img.Height - imgHeight);
                        strCoverPath = delta < closest_delta ? albArtPath : strCoverPath;
                        closest_delta = Math.Min(delta, closest_delta);
                    }
                }
            }
            return strCoverPath;
        }

        /// <summary>
        /// Takes a "PLAY_MEDIA_PATH|&lt;name&gt;|&lt;full path&gt;|..." entry and returns movie
        /// metadata XML. It uses metadata.xml beside the movie while that file's MetadataExpires
        /// lies in the future; otherwise it searches TMDb by the display name, takes the first
        /// result, fetches that movie's details, and saves them to metadata.xml. It also saves
        /// folder.jpg from the TMDb poster when that file is missing. Any exception makes it return
        /// null, and a failed configuration request or an empty search returns an empty string.
        /// </summary>
        private static String GetMovieMetaData(String strMediaInfo) 
        {
            Global.LogEntry.Write("EvreTor.GetMovieMetaData(): Entered");
            String strXmlString = String.Empty;
            String strMediaName = String.Empty;
            String strMediaPath = String.Empty;
            TmdbConfiguration config_result;
            List<MovieResult> movies_search_result = new List<MovieResult>();
            MovieResult result = new MovieResult();
            Dictionary<String, String> dictMetaData = new Dictionary<String, String>();
            // A new TMDb client is built for every call, so each enriched browse makes its own
            // configuration request.
            Tmdb Tmdb_api = new Tmdb("YOUR_TMDB_API_KEY");

            try
            {
                // The configuration supplies the poster base URL and sizes used below, so without
                // it nothing else is attempted.
                config_result = Tmdb_api.GetConfiguration();
                if (config_result == null) { return String.Empty; }
                char[] delimiters = new char[] { '|' };
                // Empty fields are removed before indexing, so field 1 is the display name and
                // field 2 the full path; with two or fewer fields the names stay empty and
                // metadata.xml is looked for in the working directory.
                String[] strMovieItem = strMediaInfo.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                if (strMovieItem.Length > 2)
                {
                    strMediaName = strMovieItem[1];
                    strMediaPath = Path.GetDirectoryName(strMovieItem[2]);
                }
                // Cache and poster both live in the movie's folder, so every movie in the same
                // folder shares one metadata.xml and one folder.jpg.
                String strMetaDataFile = Path.Combine(strMediaPath, "metadata.xml");
                if (File.Exists(strMetaDataFile))
                {
                    Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): Found existing metadata XML file: {0}", strMediaName));
                    StreamReader myInputFile = new StreamReader(strMetaDataFile);
                    strXmlString = myInputFile.ReadToEnd();
                    myInputFile.Close();
                    dictMetaData = MetaDataXMLtoList(strXmlString);
                    // MetadataExpires is written with DateTime.ToString and read back with
                    // Convert.ToDateTime, both in the current culture; a file missing that element
                    // makes the lookup throw, and the method returns null.
                    if (!String.IsNullOrEmpty(strXmlString) && (Convert.ToDateTime(dictMetaData["MetadataExpires"]) < System.DateTime.Now))
                    {
                        Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): Metadata Expired: {0} ", strMediaName));
                        strXmlString = string.Empty;
                        dictMetaData.Clear();
                    }
                }
                // An expired file has already had its dictionary cleared above, so no TmdbID from
                // it survives and the search below runs.
                if (String.IsNullOrEmpty(strXmlString))
                {
                    int TmdbMovieId = 0;

                    if (dictMetaData.ContainsKey("TmdbID"))
                        TmdbMovieId = Convert.ToInt16(dictMetaData["TmdbID"]);

                    if (TmdbMovieId <= 0)
                    {
                        Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): Searching TMDb for movie title: {0}", strMediaName));
                        int page = 1;

                        // Only page 1 of the search results is requested, and the first result is
                        // taken as the movie.
                        var MovieSearch = Tmdb_api.SearchMovie(strMediaName, page);
                        if (MovieSearch != null)
                        {
                            if (MovieSearch.results.Count == 0 || MovieSearch.results == null)
                                return string.Empty;
                            // The loop leaves after its first pass, so TmdbMovieId and result come
                            // from the first search result.
                            movies_search_result = new List<MovieResult>(MovieSearch.results);
                            foreach (MovieResult movie in movies_search_result)
                            {
                                Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): Title found.  Set TMDb movie ID: {0}", TmdbMovieId));
                                TmdbMovieId = movie.id;
                                result = movie;
                                break;
                            }
                        }
                        else
                        {
                            if (Tmdb_api.Error != null)
                            {
                                Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): TMDb Error during search: {0} {1} ", Tmdb_api.Error.status_code, Tmdb_api.Error.status_message));
                            }
                            else
                            {
                                Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): TMDb search returned null data: ", strMediaName));
                            }
                        }
                    }
                    // Stays at 0 after a failed or empty search, so no details are fetched and the
                    // XML stays empty; the poster step below still runs.
                    if (TmdbMovieId > 0)
                    {
                        Global.LogEntry.Write(String.Format("EvreTor.GetMovieMetaData(): Attempting to download the movie metadata for TMDb movie ID: {0}", TmdbMovieId));
                        var movie_result = Tmdb_api.GetMovieInfo(TmdbMovieId);
                        if (movie_result != null)
                        {
                            // MovietoXML builds the document and FormatXml re-indents it; an
                            // incomplete document makes FormatXml throw, which ends the method
                            // with null.
                            strXmlString = FormatXml(MovietoXML(movie_result, Tmdb_api));
                            if (!String.IsNullOrEmpty(strXmlString))
                            {
                                dictMetaData = MetaDataXMLtoList(strXmlString);
                                // An existing metadata.xml is overwritten here, whether it had
                                // expired or was unreadable.
                                StreamWriter myOutputFile = new StreamWriter(strMetaDataFile);
                                myOutputFile.WriteLine(strXmlString);
                                myOutputFile.Close();
                            }
                        }
                    }
                }
                // The poster is fetched only when folder.jpg is missing, independently of whether
                // the metadata came from the cache or from TMDb.
                String strPosterFile = Path.Combine(strMediaPath, "folder.jpg");
                String strPosterId = string.Empty;
                if (!File.Exists(strPosterFile))
                {
                    // Prefers the "w185" size when TMDb offers it, otherwise the middle entry of
                    // the list, e.g. index 3 of a six-entry list.
                    String strPosterSize = config_result.images.poster_sizes.Contains("w185") ? "w185" : config_result.images.poster_sizes[config_result.images.poster_sizes.Count / 2];
                    // Path.Combine joins the base URL and size with the platform separator unless
                    // the base already ends in a slash.
                    String strPosterBaseUrl = Path.Combine(config_result.images.base_url, strPosterSize);
                    if (dictMetaData.ContainsKey("PosterID"))
                    {
                        strPosterId = strPosterBaseUrl + dictMetaData["PosterID"];
                    }
                    else
                    {
                        strPosterId = strPosterBaseUrl + result.poster_path;
                    }
                    System.Drawing.Image image = null;
                    // DownloadImage returns null on any failure, so a missing poster leaves
                    // folder.jpg absent and the download is tried again on the next browse.
                    image = DownloadImage(strPosterId);
                    if (image != null)
                        image.Save(strPosterFile);
                }
            }
            catch (Exception)
            {
                // Every error inside the method, including network, file and parse errors, comes
                // back as null rather than an empty string.
                return null;
            }
            return strXmlString;
        }

        /// <summary>
        /// Flattens a metadata XML document into a dictionary from element name to text, keyed by
        /// the most recently opened element. For
        /// "&lt;MovieInfo&gt;&lt;Title&gt;Y&lt;/Title&gt;&lt;/MovieInfo&gt;" the entry is Title =
        /// "Y". Elements written empty, as an empty WriteElementString produces, have no text node
        /// and so no key, and a second element of the same name with text makes Add throw.
        /// </summary>
        private static Dictionary<String, String> MetaDataXMLtoList(String strXML)
        {
            StringBuilder output = new StringBuilder();
            Dictionary<String, String> dictKeyValue = new Dictionary<string, string>();

            using (XmlReader reader = XmlReader.Create(new StringReader(strXML)))
            {
                String strCurrElement = string.Empty;
                // Parse the string and collect the text of each element.
                while (reader.Read())
                {
                    // Whitespace from the indentation FormatXml adds is read as Whitespace nodes
                    // rather than Text, so it never becomes a value.
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            output.Append(reader.Name); 
                            strCurrElement = reader.Name;
                            break;
                        case XmlNodeType.Text:
                            // The reader has already turned character references back into
                            // characters, and they are encoded again here, so an "é" in the file
                            // comes back as "&#233;".
                            dictKeyValue.Add(strCurrElement, HTMLEncodeSpecialChars(reader.Value));
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.ProcessingInstruction:
                            break;
                        case XmlNodeType.Comment:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                        case XmlNodeType.EndEntity:
                            break;
                        case XmlNodeType.XmlDeclaration:
                            break;
                    }
                }
            }
            return dictKeyValue;
        }

        /// <summary>
        /// Writes the movie details as XML into memory and returns the text: a root element with
        /// MetadataExpires, 60 days from now, and Version, then a MovieInfo element with IDs,
        /// title, poster and backdrop paths, genres, rating, dates, studios, links, directors and
        /// actors. It makes four more TMDb requests, for releases, trailers and the cast twice. If
        /// any step throws, the exception is logged and whatever was already written is returned.
        /// </summary>
        private static String MovietoXML(TmdbMovie movie, Tmdb api)
        {
            MemoryStream myStrStream = new MemoryStream();
            try
            {
                // Disposing the writer flushes it into the stream; with default settings the
                // stream itself stays open, so it can be rewound and read afterwards.
                using (XmlWriter xmlWriter = XmlWriter.Create(myStrStream))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("ELSATRA");
                    // Stored in the current culture's date format; GetMovieMetaData compares
                    // against this value to decide when to fetch the metadata again.
                    xmlWriter.WriteElementString("MetadataExpires", DateTime.Now.AddDays(60).ToString());
                    xmlWriter.WriteElementString("Version", "3.0");
                    xmlWriter.WriteStartElement("MovieInfo");
                    xmlWriter.WriteElementString("TmdbID", String.IsNullOrEmpty(movie.id.ToString()) ? string.Empty : movie.id.ToString());
                    xmlWriter.WriteElementString("ImdbID", String.IsNullOrEmpty(movie.imdb_id) ? string.Empty : movie.imdb_id.ToString());
                    xmlWriter.WriteElementString("Title", String.IsNullOrEmpty(movie.title) ? string.Empty : HTMLEncodeSpecialChars(movie.title.ToString()));
                    xmlWriter.WriteElementString("PosterID", String.IsNullOrEmpty(movie.poster_path) ? string.Empty : movie.poster_path.ToString());
                    xmlWriter.WriteElementString("BackDropID", String.IsNullOrEmpty(movie.backdrop_path) ? string.Empty : movie.backdrop_path.ToString());
                    xmlWriter.WriteElementString("Genres", HTMLEncodeSpecialChars(String.Join(", ", GetGenreList(movie))));
                    xmlWriter.WriteElementString("MPAA", GetMPAA(movie, api));
                    xmlWriter.WriteElementString("Rating", String.IsNullOrEmpty(movie.vote_average.ToString()) ? string.Empty : movie.vote_average.ToString());
                    xmlWriter.WriteElementString("ReleaseDate", String.IsNullOrEmpty(movie.release_date) ? string.Empty : movie.release_date.ToString());
                    xmlWriter.WriteElementString("Duration", String.IsNullOrEmpty(movie.runtime.ToString()) ? string.Empty : movie.runtime.ToString());
                    xmlWriter.WriteElementString("Tagline", String.IsNullOrEmpty(movie.tagline) ? string.Empty : HTMLEncodeSpecialChars(movie.tagline.ToString()));
                    xmlWriter.WriteElementString("Overview", String.IsNullOrEmpty(movie.overview) ? string.Empty : HTMLEncodeSpecialChars(movie.overview.ToString()));
                    xmlWriter.WriteElementString("Studios", HTMLEncodeSpecialChars(String.Join(", ", GetStudioList(movie))));
                    xmlWriter.WriteElementString("HomepageUrl", String.IsNullOrEmpty(movie.homepage) ? string.Empty : movie.homepage.ToString());
                    xmlWriter.WriteElementString("TrailerUrl", GetTrailerUrl(movie, api));
                    xmlWriter.WriteElementString("Directors", HTMLEncodeSpecialChars(String.Join(", ", GetCastList(movie, "Director", api))));
                    xmlWriter.WriteElementString("Actors", HTMLEncodeSpecialChars(String.Join(", ", GetCastList(movie, "Actor", api))));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
            catch (Exception exc)
            {
                Global.LogEntry.Write("EvreTor.MovietoXML: Exception: " + exc);
            }
            // Rewinds so StreamReader reads the document from its first byte.
            myStrStream.Position = 0;
            StreamReader strReader = new StreamReader(myStrStream);
            String strReturned = strReader.ReadToEnd();
            return strReturned; 
        }

        /// <summary>
        /// Replaces every character above 127 with a decimal character reference, so "é" (233)
        /// becomes "&amp;#233;" and ASCII text passes through unchanged. XmlWriter later escapes
        /// the ampersand, so the file holds "&amp;amp;#233;", which reads back as the literal text
        /// "&amp;#233;".
        /// </summary>
        public static string HTMLEncodeSpecialChars(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // Each UTF-16 code unit is handled alone, so a character outside the Basic
                // Multilingual Plane becomes two references, one per surrogate.
                if (c > 127) // special chars
                {
                    sb.Append(String.Format("&#{0};", (int)c));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the certification of the first release country TMDb lists, whichever country
        /// that is, or an empty string when none is listed.
        /// </summary>
        private static String GetMPAA(TmdbMovie movie, Tmdb api) 
        {
            String strContentRating = string.Empty;
            TmdbMovieReleases releases = api.GetMovieReleases(movie.id);
            // The loop leaves after its first pass; it only serves to read the first element of
            // the collection.
            foreach (ReleaseCountry rc in releases.countries)
            {
                strContentRating = rc.certification;
                break;
            }
            return strContentRating;
        }

        /// <summary>
        /// Returns genre names in the order TMDb lists them; MovietoXML joins them with ", ".
        /// </summary>
        private static List<String> GetGenreList(TmdbMovie movie)
        {
            List<String> lstReturned = new List<String>();
            foreach (MovieGenre mg in movie.genres)
            {
                lstReturned.Add(mg.name);
            }
            return lstReturned;
        }

        private static List<String> GetStudioList(TmdbMovie movie)
        {
            List<String> lstReturned = new List<String>();
            foreach (ProductionCompany pc in movie.production_companies)
            {
                lstReturned.Add(pc.name);
            }
            return lstReturned;
        }

        /// <summary>
        /// Makes one cast request per call. "Actor" returns every cast name, any other job returns
        /// the crew whose job matches it ignoring case, so MovietoXML's two calls fetch the same
        /// cast data twice.
        /// </summary>
        private static List<String> GetCastList(TmdbMovie movie, String strJob, Tmdb api)
        {
            List<String> lstReturned = new List<String>();
            TmdbMovieCast cast = api.GetMovieCast(movie.id);
            if (strJob.Equals("Actor"))
            {
                foreach (Cast cst in cast.cast)
                {
                    lstReturned.Add(cst.name);
                }
            }
            else
            {
                // Only the exact job text matches, so "Director" does not pick up crew with jobs
                // such as "Assistant Director".
                foreach (Crew crw in cast.crew)
                {
                    if (crw.job.ToLower().Equals(strJob.ToLower()))
                    {
                        lstReturned.Add(crw.name);
                    }
                }
            }
            return lstReturned;
        }

        /// <summary>
        /// Returns a YouTube watch address for the first trailer TMDb lists, or an empty string
        /// when there are none.
        /// </summary>
        private static String GetTrailerUrl(TmdbMovie movie, Tmdb api)
        {
            String strReturned = String.Empty;
            TmdbMovieTrailers trailers = api.GetMovieTrailers(movie.id);
            foreach (Youtube yt in trailers.youtube)
            {
                strReturned = String.Format("http://www.youtube.com/watch?v={0}", yt.source);
                break;
            }
            return strReturned;
        }

        /// <summary>
        /// Reads an environment variable through the kernel32 import into a 256-byte buffer and
        /// rebuilds it byte by byte up to the first zero. It returns null when the call reports
        /// length 0, meaning the variable is missing or empty.
        /// </summary>
        private static String GetEnvironmentSetting(String envType)
        {
            String ReturnValue = null;
            byte[] ar = new byte[256];

            // Only a positive return value leads to the buffer being read.
            if (GetEnvironmentVariable(envType, ar, 256) > 0)
            {
                foreach (byte b in ar)
                {
                    if (b == 0)
                        break;
                    // Each byte is cast straight to a char, which matches the value only for ASCII
                    // text.
                    ReturnValue += (char)b;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Re-emits an XML string with indentation. LoadXml throws XmlException on text that is not
        /// well-formed, and the exception reaches the caller.
        /// </summary>
        private static String FormatXml(String sUnformattedXml)
        {
            XmlDocument xd = new XmlDocument();
            // With no resolver, loading the document fetches nothing external, such as a DTD named
            // in it.
            xd.XmlResolver = null;
            xd.LoadXml(sUnformattedXml);

            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            XmlTextWriter xtw = null;

            try
            {
                xtw = new XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;
                xd.WriteTo(xtw);
            }
            finally
            {
                // Closing the writer in finally flushes it into the StringBuilder even when
                // WriteTo throws partway.
                if (xtw != null) xtw.Close();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Downloads an image and returns it, or null after logging any failure.
        /// </summary>
        private static System.Drawing.Image DownloadImage(String _URL)
        {
            System.Drawing.Image _tmpImage = null;
            try
            {
                // Open a connection
                System.Net.HttpWebRequest _HttpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(_URL);
                _HttpWebRequest.AllowWriteStreamBuffering = true;
                // A five-second timeout, so a slow image server delays a movie browse by at most
                // about that long per request.
                _HttpWebRequest.Timeout = 5000;
                System.Net.WebResponse _WebResponse = _HttpWebRequest.GetResponse();

                // Request response:
                System.IO.Stream _WebStream = _WebResponse.GetResponseStream();
                System.IO.MemoryStream _ImageStream = new System.IO.MemoryStream();
                // The body is copied into memory first, so the image does not depend on the
                // network stream, which is closed below.
                _WebStream.CopyTo(_ImageStream);
                _ImageStream.Position = 0;

                // Create Image (from a copy that stays open while the image lives):
                _tmpImage = System.Drawing.Image.FromStream(_ImageStream);

                // Close connection:
                _WebResponse.Close();
                _WebResponse.Close();
            }
            catch (Exception ex)
            {
                Global.LogEntry.Write(String.Format("Exception caught in process: {0}", ex.ToString()));
                return null;
            }

            return _tmpImage;
        }

        /// <summary>
        /// Lists the files at the top of a root folder to wake the drive and test that it can be
        /// reached; it returns true when the listing works and false on any exception, such as a
        /// missing folder or an unreachable network share. UpdateMediaList uses it before indexing
        /// a root, and ProcessCommand after every command to spot roots that have gone away.
        /// </summary>
        private static bool WakeHDD(String rootDirectory) 
        {
            Global.LogEntry.Write(String.Format("EvreTor.WakeHDD(): Entered"));
            try
            {
                DateTime dtStarted = DateTime.Now; // time starting.
                List<String> tmpList = new List<String>();
                // Only the top level is read, so the check stays quick even for very large
                // libraries.
                tmpList.AddRange(Directory.GetFiles(rootDirectory, "*.*", SearchOption.TopDirectoryOnly));
                DateTime dtEnded = DateTime.Now; // time ended.

                // calculate the difference in times.
                TimeSpan totalTime = dtEnded - dtStarted;
                Global.LogEntry.Write(String.Format("EvreTor.WakeHDD(): Total {0} milliseconds to retrieve {1} files from '{2}'.", totalTime.TotalMilliseconds, tmpList.Count.ToString(), rootDirectory));
                return true;
            }
            catch (Exception exc)
            {
                Global.LogEntry.Write(String.Format("EvreTor.WakeHDD(): FAILED on '{0}'.  Ensure the network drive containing the media is accessible.", rootDirectory.ToString()));
                Global.LogEntry.Write(String.Format("EvreTor.WakeHDD(): Exception: \r\n{0}", exc.ToString()));
                return false;
            }
        }

	    /// <summary>
	    /// Indexes every file under rootDirectory, including subfolders, whose extension matches
	    /// one of the wildcards, ignoring case, and returns them as FileItems sorted by file name.
	    /// Any exception, such as a subfolder that cannot be read, is logged and returns null,
	    /// which UpdateMediaList turns into a failed update.
	    /// </summary>
	    private static FileListMessage GetFileList(string rootDirectory, String[] wildcards)
	    {
		    try
		    {
                List<String> tmpList = new List<String>();
                List<String> tmpAll = new List<String>();
                List<String>  sortList = new List<String>();
        	    
                DateTime dtStarted = DateTime.Now; // time starting.
                // The whole tree is listed once with "*.*" and filtered in memory, instead of
                // being listed once per extension.
                tmpAll.AddRange(Directory.GetFiles(rootDirectory, "*.*", SearchOption.AllDirectories));
                DateTime dtEnded = DateTime.Now; // time ended.
                // calculate the difference in times.
                TimeSpan totalTime = dtEnded - dtStarted;
                Global.LogEntry.Write(String.Format("EvreTor.GetFileList(): Total {0} seconds to retrieve {1} files of {2} extension types.", totalTime.TotalSeconds, tmpAll.Count.ToString(), "ALL"));
                dtStarted = DateTime.Now; // time starting
                foreach (String wildcard in wildcards)
		        {
			        // Only the extension part of each wildcard counts, so "*.mp3" and ".mp3" match
			        // the same files; a wildcard listed twice adds its files twice.
			        tmpList.AddRange(tmpAll.Where(s => Path.GetExtension(s).ToUpper() == Path.GetExtension(wildcard).ToUpper()).ToList<String>());
                    Thread.Sleep(5);
                }
                dtEnded = DateTime.Now; // time ended.
                totalTime = dtEnded - dtStarted;
                Global.LogEntry.Write(String.Format("EvreTor.GetFileList(): Total {0} seconds to filter {1} files of {2} extension types.", totalTime.TotalSeconds, tmpList.Count.ToString(), wildcards.Length));
        	    
                FileListMessage tmpMessage = new FileListMessage();
                int startPos = 0;
                String displayName, itemName;
                int length;
                foreach(String item in tmpList)
                {
                    // Everything after the last separator is the file name; a path without one
                    // keeps the whole string as the name.
                    startPos = item.LastIndexOf(Path.DirectorySeparatorChar);
                    if (startPos == -1)
                    {
                    	Global.LogEntry.Write("Invalid file path: " + item);
                    	startPos = 0;
                    }
                    startPos += 1;
                    // Worked example: "D:\Music\Band\01 Song.mp3" gives item name "01 Song.mp3"
                    // and display name "01 Song", the text between the separator and the last dot.
                    length = item.LastIndexOf(".") - startPos;
                    displayName = item.Substring(startPos, length);
                    itemName    = item.Substring(startPos);
                    sortList.Add(String.Format("{0}\u007c{1}\u007c{2}", itemName, displayName, item));
                }
                // Sorting the joined strings orders items by file name first and by full path when
                // file names are the same.
                sortList.Sort();
                foreach(String item in sortList)
                { 
                    String[] s = Regex.Split(item, "\\u007c");
			        // The split order is item name, display name, full path, so the constructor
			        // receives them reversed as full path, display name, item name.
			        tmpMessage.Data.Add(new FileListMessage.FileItem(s[2], s[1], s[0]));
                }
        	    
                Global.LogEntry.Write(String.Format("EvreTor.GetFileList(): Total items: {0}", tmpList.Count.ToString()));
                return tmpMessage;
            }
            catch (Exception exc)
            {
                // The wildcards array is formatted as its type name, not its contents.
                Global.LogEntry.Write(String.Format("EvreTor.GetFileList(): {0}, rootDirectory={1}, wildcards={2}", "FAILED", rootDirectory, wildcards));
                Global.LogEntry.Write(exc.ToString());
                return null;
            }
	    }

        /// <summary>
        /// Starts a process with the given arguments and returns at once without waiting; a start
        /// failure is shown on the splash screen's status line instead of being thrown.
        /// </summary>
        private static void runCommandTool(String strPathToTool, String strArguements)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = strPathToTool;
                proc.StartInfo.Arguments = strArguements;
                proc.Start();
            }
            catch (Exception e)
            {
                SplashScreen.SetStatus(e.Message);
            }
        }

        private String GetActiveWindowTitle()
        {
            const int nChars = 256;
            StringBuilder Buff = new StringBuilder(nChars);
            return Buff.ToString();
        }

        private void ProcessRequest(string strRequest)
        {

        }
    }
}
