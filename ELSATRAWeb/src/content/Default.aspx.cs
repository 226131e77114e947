/*
 * Registers a web browser as a controller device with a back-end server over a shared TCP
 * connection, then hands the session a content path. On a postback whose PostPage value is not
 * "-2", Page_Load checks the product expiration and the user limit, then checks the transaction
 * engine and message handler threads and the server state flags in Global. It then either
 * registers a new device or reuses a complete session. Registering clears same-named entries,
 * sends a REGISTER message and polls the shared active device list. Success fills session values
 * for platform, screen size, video format and connection speed. Failure goes through
 * ConnectionError, which counts retries in session and sets PostPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;


/// <summary>
///Represents the ELSATRA Web Service Client over the web.
///</summary>
public partial class content_Default : Page {
    /// <summary>
    /// Set to true by CheckDeviceRegistered once the session device's name appears in the active
    /// device list. It lives on the page instance, so it starts false on every request and is only
    /// meaningful after a check has run in the same request.
    /// </summary>
    private bool thisRegistered;
    /// <summary>
    /// Platform, width and height are copied from the PlatType, PageWidth and PageHeight hidden
    /// fields by LoadPageVariables. SetupSessionVariables later writes them into session.
    /// </summary>
    private string strPlat;
    private string width;
    private string height;
    private string deviceName = "";
    /// <summary>
    /// Defaults to "User" when the session has no rights yet. It is read from session early in
    /// Page_Load so it can be written back after each Session.Clear in RegisterNewClient and
    /// ConnectionError.
    /// </summary>
    private string strUserRights = "User";

    protected void Page_Load(object sender, EventArgs e)
    {
        bool bTCPConnectionValid;

        // The format argument is not referenced by the text, so this only writes a separator line
        // marking the start of a request.
        Global.LogEntry.Write(string.Format("********************************** Content/Default.aspx Connection to ELSATRA Server **************************************", Global.teThread.IsAlive.ToString()));
        Global.LogEntry.Write(string.Format("content_Default.Page_Load(): Entered by {0} from IP Address: {1}", HttpContext.Current.User.Identity.Name, Request.UserHostAddress));

        // Response.Redirect with a single argument ends the request, so an unauthenticated caller
        // never reaches the registration logic below.
        if (!Request.IsAuthenticated)
        {
            Global.LogEntry.Write(string.Format("content_Default.Page_Load(): ERROR: Request not authenticated.  Redirect back to portal.example", Request.UserAgent.ToString(), Request.UserHostAddress));
            Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));
        }

        Global.LogEntry.Write(string.Format("content_Default.Page_Load():Authenticated device: {0}\r\nIP Address: {1}", Request.UserAgent.ToString(), Request.UserHostAddress));

        try
        {
            //
            // Check if session has right information
            //
            if (Session["UserRights"] != null)
            {
                strUserRights = (string)Session["UserRights"];
            }

            // The first GET does nothing here; work happens only on postbacks. Once PostPage holds
            // "-2" (set by ProductError or by ConnectionError after too many retries), later
            // postbacks skip everything in this block.
            if (Page.IsPostBack && !PostPage.Value.Equals("-2"))
            {
                LoadPageVariables();

                // Check for valid trial or production license.
                if (string.IsNullOrEmpty(Global.Product_Expiration) || Convert.ToDouble(Global.Product_Expiration) <= 0)
                {
                    // A missing expiration is reported as an "ELSATRA Server" parameter error, not
                    // as an expired product.
                    if (string.IsNullOrEmpty(Global.Product_Expiration))
                    {
                        ProductError("ELSATRA Server");
                    }
                    else
                    {
                        ProductError("Expiration");
                    }

                    return;
                }

                //
                // Check for the user limit.  
                //
                var bResult = this.checkForUserLimit();
                // When the limit is reached, an admin frees a slot by disconnecting the oldest
                // device and carries on registering, while any other user gets the limit message
                // and processing stops.
                if (!bResult)
                {
                    string strRights = (string)Session["UserRights"];
                    if (strRights != null && strRights.ToUpper().Equals("ADMIN"))
                    {
                        // Shortcut logic to validate the currently visiting device for the user, bypassing stale devices not yet disconnected.
                        this.SignOutUser();
                    }
                    else
                    {
                        ProductError("Users");
                        return;
                    }
                }

                // If this fails, ValidTCPConnection has already set PostPage to "0" and nothing
                // else happens in this request.
                bTCPConnectionValid = ValidTCPConnection();

                if (bTCPConnectionValid)
                {
                    // A true flag means an earlier request already sent a REGISTER message for
                    // this session, so this request only polls for the result instead of
                    // registering again.
                    if (this.ClientConnecting())
                    {
                        this.WaitforClientRegistration();
                    }
                    else
                    {
                        // A session holding Device, Menu, SelectedDevice and ContentPath is reused
                        // as it stands; only an incomplete one is registered again. Page_Load
                        // always passes false here, so RegisterNewClient takes its new-client
                        // branch.
                        bool bSession = ValidSession();
                        if (!bSession)
                        {
                            //
                            // Register a new client to the Transaction Engine 
                            //
                            RegisterNewClient(bSession);
                        }
                    }

                    // This check is needed for the reuse path, which skips
                    // WaitforClientRegistration and would otherwise leave thisRegistered false.
                    CheckDeviceRegistered();

                    if (thisRegistered)
                    {
                        Global.LogEntry.Write(string.Format("content_Default.Page_Load(): Registration was successfull"));
                        //
                        // Clean up session
                        //
                        Session["bClientConnecting"] = null;
                        // "10" marks success in the hidden field. Storing ContentPath also
                        // completes the set of keys ValidSession needs, so the next postback
                        // reuses this session.
                        PostPage.Value = "10";
                        SetupSessionVariables();
                        lblMessage.Text = "Please wait...";

                        string sPath = "mobile/Default.aspx";
                        Session.Add("ContentPath", sPath);
                       
                    }
                    else
                    {
                        Global.LogEntry.Write(string.Format("content_Default.Page_Load(): FAIL: Registration was unsuccessfull"));
                        // Clears the session, so the next postback will fail ValidSession and
                        // register again, with the retry count carried forward.
                        ConnectionError();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception in the registration path, such as a non-numeric product value or a
            // missing session entry, ends in a redirect to the configured domain.
            Global.LogEntry.Write(string.Format("content_Default.Page_Load():PAGE ERROR: {0}", ex.ToString()));
            Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));
        }
    }


    /// <summary>
    /// Returns true only when four Global flags all hold: connected to server, device registered,
    /// data set loaded and app devices loaded.
    /// </summary>
    private bool ValidTCPConnection()
    {
        Global.LogEntry.Write(string.Format("content_Default.ValidConnection(): Entered"));
        Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Transaction Engine thread teThread={0}", Global.teThread.IsAlive.ToString()));
        Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Message Handler thread mhThread={0}", Global.mhThread.IsAlive.ToString()));

        // The connected flag is recomputed only when a TCP client exists. It needs both worker
        // threads alive and the socket connected. With no client, the previous value of the flag
        // is kept.
        if (CyteVio.TransactionEngine._tcpClient != null)
        {
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():TransactionEngine._tcpClient.Connected={0}", CyteVio.TransactionEngine._tcpClient.Connected.ToString()));

            Global._connectedToServer = (Global.teThread.IsAlive && Global.mhThread.IsAlive && CyteVio.TransactionEngine._tcpClient.Connected);
        }
        else
        {
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection(): ERROR: TransactionEngine._tcpClient is NULL"));
        }

        Boolean bConnectionValid = (Global._connectedToServer && Global._deviceRegistered && Global._dataSetLoaded && Global._App_devicesLoaded);
        if (bConnectionValid)
        {
            return (true);
        }
        else
        {
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():ERROR: bConnectionValid = Global._connectedToServer && Global._deviceRegistered && Global._dataSetLoaded && Global._App_devicesLoaded={0}.  Details below:", bConnectionValid));
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Global._connectedToServer={0}", Global._connectedToServer));
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Global._deviceRegistered={0}", Global._deviceRegistered));
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Global._dataSetLoaded={0}", Global._dataSetLoaded));
            Global.LogEntry.Write(string.Format("content_Default.ValidConnection():Global._App_devicesLoaded={0}", Global._App_devicesLoaded));

            // "0" is the value ConnectionError also uses for its first retries.
            PostPage.Value = "0";
            return (false);
        }
    }


    /// <summary>
    /// A session counts as usable only when all four keys are present. RegisterNewClient sets Menu
    /// and Device, SetupSessionVariables sets SelectedDevice, and Page_Load sets ContentPath. A
    /// session that has been half set up therefore registers again.
    /// </summary>
    private bool ValidSession ()
    {
        if (Session["Device"] == null)
            return false;

        if (Session["Menu"] == null)
            return false;

        if (Session["SelectedDevice"] == null)
            return false;

        if (Session["ContentPath"] == null)
            return false;

        return true;
    }

    /// <summary>
    /// Reads the flag RegisterNewClient sets after sending REGISTER. A missing entry means no
    /// registration is in progress; Page_Load clears it to null after success.
    /// </summary>
    private bool ClientConnecting()
    {
        Global.LogEntry.Write(string.Format("content_Default.ClientConnecting():Entered"));

        //
        // Check if the client is already connecting.  This flag is set below if a new client is being registered.
        //
        if (Session["bClientConnecting"] == null)
        {
            return (false);
        }
        else
        {
            bool bResult = (bool)Session["bClientConnecting"];
            Global.LogEntry.Write(string.Format("content_Default.ClientConnecting():bClientConnecting={0}", bResult.ToString()));
            return (bResult);
        }
    }

    //
    // *****************************************************************
    // Female device user limit check
    // *****************************************************************
    //
    private bool checkForUserLimit()
    {
        Global.LogEntry.Write(string.Format("content_Default.checkForUserLimit(): Entered"));

        // The loop stops at the first point where the count reaches the limit. Example: with
        // Product_Users "3" and three devices with IDs of 100 or more, the count hits 3 and the
        // result is false. With an empty list the result is true, even for a limit of 0.
        bool bResult = true;
        int iUserCnt = 0;

        foreach (KeyValuePair<byte, Global.DeviceStructure> pKV in Global._alActiveDeviceList)
        {
            // only count female devices
            if (pKV.Key >= 100)
                ++iUserCnt;

            // The check runs on every entry, not only the counted ones. A limit of 0 therefore
            // fails on the first entry of a non-empty list.
            if (iUserCnt >= Convert.ToInt16(Global.Product_Users))
            {
                Global.LogEntry.Write(string.Format("content_Default.checkForUserLimit(): FAIL: User Limit of {0} exceeded", Global.Product_Users));
                bResult = false;
                break;
            }
        }

        return (bResult);
    }

    /// <summary>
    /// Picks the device with ID 100 or more that has the oldest LastUpdate and sends the server a
    /// DISCONNECT for it.
    /// </summary>
    private void SignOutUser()
    {
        Global.LogEntry.Write(string.Format("content_Default.SignOutUser(): Entered"));
        //
        // Clean up session
        //
        string strNextRequestSequenceID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();

        byte iLastOldestDevice = 0;
        // Starting one day ahead means any real LastUpdate is earlier. If no device qualifies,
        // dtBase keeps this future value and iLastOldestDevice stays 0.
        System.DateTime dtBase = System.DateTime.Now.AddDays(1);
        // The loop walks a copy of the shared dictionary, so it does not enumerate the live
        // collection that other threads change.
        var alCopyList = new Dictionary<byte, Global.DeviceStructure>(Global._alActiveDeviceList);
        foreach (Global.DeviceStructure tmp in alCopyList.Values)
        {
            // only sign out female devices
            if (tmp.DeviceID >= 100 && tmp.LastUpdate < dtBase)
            {
                dtBase = tmp.LastUpdate;
                iLastOldestDevice = tmp.DeviceID;
            }
        }

        //
        // Time out stale devices quickly.  
        //
        DateTime dtNow = System.DateTime.Now;
        // With no candidate found, this span is negative, so only the admin test can pass.
        TimeSpan iStaleCheck = dtNow - dtBase;
        var strUserRights = (string)Session["UserRights"];
        // Page_Load calls this only for admins, so from there the first condition always holds.
        // The 24-hour test (1440 minutes) matters only for other callers.
        if (strUserRights.ToUpper().Equals("ADMIN") || iStaleCheck.TotalMinutes > (24 * 60))
        {
            if (!iLastOldestDevice.Equals((byte)0))
            {
                //
                // User has admin rights, logging in a new user will disconnect their oldest device.
                //
                CyteVio.TransactionEngine.SendMessage(string.Format("/00/{0}/DISCONNECT:{1}:", CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID(), iLastOldestDevice.ToString()));
            }
            else
            {
                // No device with ID 100 or more was found to disconnect. Page_Load does not return
                // after SignOutUser, so registration still proceeds after this message is set.
                ProductError("Users");
            }
        }
    }


    /// <summary>
    /// Reads the client's platform and screen size from hidden fields posted back by the page.
    /// </summary>
    private void LoadPageVariables ()
    {
        Global.LogEntry.Write(string.Format("content_Default.LoadPageVariables(): Entered"));

        strPlat = this.PlatType.Value;
        width = this.PageWidth.Value;
        height = this.PageHeight.Value;

        // Makes sure a playlists folder exists under the common application path.
        // Directory.CreateDirectory would also succeed on an existing folder.
        string path = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }


    /// <summary>
    /// Runs only after a successful registration, when Session["Device"] carries the ID assigned by
    /// the server.
    /// </summary>
    private void SetupSessionVariables()
    {
        Global.LogEntry.Write(string.Format("content_Default.SetupSessionVariables(): Entered"));

        Session["Platform"] = this.strPlat;
        Session["ScreenWidth"] = this.width;
        Session["ScreenHeight"] = this.height;

        GetUserAgentParams();

        var cDevice = (Global.DeviceStructure)Session["Device"];

        // The indexer requires the device ID to be in the active list, which CheckDeviceRegistered
        // confirmed just before. The lock serializes this write with other users of _BigLock.
        lock (Global._BigLock)
        {
            Global._alActiveDeviceList[cDevice.DeviceID].UserName = cDevice.UserName; 
        }
        //
        // Setup Device for messaging
        //
        if (Session["SelectedDevice"] == null)
        {
            var cSelectedDevice = new Global.DeviceStructure();
            cSelectedDevice.DeviceID = cDevice.DeviceID;
            Session.Add("SelectedDevice", cSelectedDevice);
        }

        // Each registration starts this device ID with a new, empty media info entry, replacing
        // any entry left by an earlier device with the same ID.
        Global.MediaInfo[cDevice.DeviceID] = new Global.MediaInfoStructure();

        int iConnSpeed = CalculateConnectionSpeed();

        Session["ConnectionSpeed"] = iConnSpeed.ToString();

        // The fixed speed of 10,000,000 divided by 1000 gives 10000, which the log line below
        // labels as Kbps.
        int iConnKBps = iConnSpeed / 1000;
        Global.LogEntry.Write(string.Format("content_Default.Page_Load():The new client device (Device ID={0}) connected with the following parametrics:", cDevice.DeviceID.ToString()));
        Global.LogEntry.Write(string.Format("                                                   Platform={0}, ", Session["Platform"].ToString()));
        Global.LogEntry.Write(string.Format("                                                   ScreenWidth={0}, ", Session["ScreenWidth"].ToString()));
        Global.LogEntry.Write(string.Format("                                                   ScreenHeight={0}, ", Session["ScreenHeight"].ToString()));
        Global.LogEntry.Write(string.Format("                                                   ConnectionSpeed={0}Kbps \r\n", iConnKBps.ToString()));
    }


    /// <summary>
    /// Chooses a video format and player per client. Android's major version selects the format;
    /// otherwise an iPhone user agent or an "IPX" platform gets M2TS with HLS, and everything else
    /// gets x264.
    /// </summary>
    private void GetUserAgentParams()
    {
        Global.LogEntry.Write(string.Format("content_Default.GetUserAgentParams(): Entered"));

        // Takes the text between the first "(" and the first ")". A user agent without "(" starts
        // at index 0. A user agent without ")" gives a negative length, and Substring throws,
        // which Page_Load catches.
        int iStartIndex = Request.UserAgent.IndexOf("(") + 1;
        int iEndIndex = Request.UserAgent.IndexOf(")");
        string strDeviceAgent = Request.UserAgent.Substring(iStartIndex, (iEndIndex - iStartIndex));
        if (strDeviceAgent.ToUpper().Contains("ANDROID"))
        {
            // Example: "Linux; U; Android 2.3.6; GT" splits on ";" into parts, and " Android
            // 2.3.6" gives major version 2, which selects FLV.
            string[] arrBits = System.Text.RegularExpressions.Regex.Split(strDeviceAgent, ";");
            foreach (string strBit in arrBits)
            {
                if (strBit.ToUpper().Contains("ANDROID"))
                {
                    // The major version, before the first ".", is read. For "Android 4.4.2" that is
                    // 4, which selects M2TS with HLS. A non-number major version throws. If
                    // several parts mention Android, the last one wins.
                    string strOS = strBit.ToUpper().Replace("ANDROID", "").Trim();
                    int iOSBit = Convert.ToInt16(strOS.Split('.')[0]);
                    if (iOSBit >= 4)
                    {
                        Session["VideoFormat"] = "M2TS";
                        Session["VideoPlayer"] = "HLS";
                    }
                    else
                    {
                        Session["VideoFormat"] = "FLV";
                        Session["VideoPlayer"] = "JWPlayer";
                    }
                }
            }
        }
        else
        {
            if (strDeviceAgent.ToUpper().Contains("IPHONE") || this.PlatType.Value.ToUpper().Contains("IPX"))
            {
                Session["VideoFormat"] = "M2TS";
                Session["VideoPlayer"] = "HLS";
            }
            else
            {
                Session["VideoFormat"] = "x264";
                Session["VideoPlayer"] = "JWPlayer";
            }
        }
    }

    /// <summary>
    /// Always returns 10,000,000 and measures nothing; SetupSessionVariables stores it as the
    /// session connection speed.
    /// </summary>
    private int CalculateConnectionSpeed()
    {
        int iConnSpeed = 10000000; //assume fast connection

        return (iConnSpeed);
    }

    //*********************************************************************
    //
    // Register a New Client
    // This subroutine adds a new client and allocates DeviceName and Ip Address...
    //
    //*********************************************************************
    protected bool RegisterNewClient (bool bSessionOK)
    {
        // Returns true once REGISTER was sent and the wait has finished, even if the wait timed
        // out; success is judged afterwards by thisRegistered. Returns false only when sending
        // fails.
        Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): Entered"));

        //*****************************************************
        // New Device Getting Assigned an Address by the Server
        //
        DisplayMessage("Registering your device...");

        if (!bSessionOK)
        {
            int retry = 0;
            if (!bSessionOK)
            {
                // Session.Clear would wipe the retry counter, so it is saved and restored.
                // Otherwise ConnectionError could never advance past its first stage.
                retry = Session["retry"] != null ? (int)Session["retry"] : 0;
                Session.Clear();
                Session["retry"] = retry;
            }
            // The rights read at the start of Page_Load are restored after the clear, so admin
            // status survives re-registration.
            Session["UserRights"] = strUserRights;

            lblMessage.Text = "Establishing connection to ELSATRA Server...";

            //
            // monitor class variables
            //
            if (Global.bLogInitialized)
            {
                Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): **********************************************"));
                Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): A new client web device is connecting"));
                Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): **********************************************"));
            }

            //
            // Device connecting, get the ip address from the registry
            //
            Global.IPAddress = Global.ReadRegistryItem("IPAddress");

            //
            // Setup the menu selections for this instance of this user.
            //
            var alMenu = new List<Global.MenuItem>();
 
            // The menu starts empty; together with Device it satisfies part of the ValidSession
            // check.
            Session.Add("Menu", alMenu);
        }
        else
        {
            Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): **********************************************"));
            Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): A client device is re-connecting"));
            Global.LogEntry.Write(string.Format("content_Default.RegisterNewClient(): **********************************************"));
        }

        //*********************************************************
        // Create the new device type and register with the server
        //
        string strSessionID = System.Web.HttpContext.Current.Session.SessionID;
        var NewDevice = new Global.DeviceStructure();
        // Create the device name
        var strSplit = System.Text.RegularExpressions.Regex.Split(HttpContext.Current.User.Identity.Name, "@");
        // The name is "WC", then the last five characters of the session ID, then the user name in
        // parentheses. Example: a session ID ending "k3p9q" and user "a@b" give "WCk3p9q (a@b)".
        // CheckDeviceRegistered and ClearExistingDevices match devices on this exact name.
        this.deviceName = NewDevice.DeviceName = string.Format("WC{0} ({1})", strSessionID.Substring(strSessionID.Length - 5), HttpContext.Current.User.Identity.Name);
        NewDevice.DeviceType = "Web Controller";
        NewDevice.DeviceLocation = "Internet";
        NewDevice.DeviceDescription = "Web based control device";
        NewDevice.DeviceCapabilities = "Send, Receive";
        NewDevice.DeviceIP = Request.UserHostAddress;
        NewDevice.SessionID = strSessionID;
        NewDevice.UserName = HttpContext.Current.User.Identity.Name;
        Session.Add("Device", NewDevice);
        Session["DeviceName"] = NewDevice.DeviceName;

        Global.LogEntry.Write(string.Format("*************************** Begin New Session Instance: DeviceName={0}", NewDevice.DeviceName));

        //
        // Alert the server to the new device via a web message
        //
        string strNextRequestSequenceID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        // Fields are separated by ":" with a trailing ":". User or host text containing ":" would
        // shift the fields the server reads.
        string strMsgOut = string.Format("/00/{0}/REGISTER:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:", strNextRequestSequenceID, "??", NewDevice.DeviceName, NewDevice.DeviceType, NewDevice.DeviceLocation, NewDevice.DeviceDescription, NewDevice.DeviceCapabilities, NewDevice.DeviceIP, NewDevice.UserName);

        // Entries with the same name are removed before sending, so the name match in
        // CheckDeviceRegistered can only find the device the server creates for this request.
        ClearExistingDevices(NewDevice.DeviceName);

        if (CyteVio.TransactionEngine.SendMessage(strMsgOut))
        {
            //
            // Track out bound requests so the response can be sequenced
            //
            lock (CyteVio.ELSATRAMessageHandler.MessageLock)
            {
                CyteVio.ELSATRARequestHandlerOut._alRequestListOut.Add(strMsgOut);
            }

            Global._loadCommands = true;

            // Setting the flag before the blocking wait lets a postback arriving during or after a
            // timeout go straight to waiting instead of sending a second REGISTER.
            Session["bClientConnecting"] = true;
            WaitforClientRegistration();
            return true;
        }
        else
        {
            lblMessage.Text = "Unable to register device.  Please ensure ELSATRA Server is started."; 
            return false;
        }
    }

    /// <summary>
    /// Blocks the request thread, polling the active device list up to 20 times with a one-second
    /// sleep after each check. That is about 20 seconds at most, and at least one second even on
    /// immediate success.
    /// </summary>
    private void WaitforClientRegistration()
    {
        Global.LogEntry.Write(string.Format("content_Default.WaitforClientRegistration(): Entered"));
        //
        // Check if the client was registered so we can allow it to continue.
        //
        int loopcounter = 0;
        thisRegistered = false;
        while (thisRegistered == false && loopcounter < 20)
        {
            CheckDeviceRegistered();
            loopcounter++;
            Thread.Sleep(1000);
        }
        // Reads the device from session only for the log line; its ID has been updated if
        // registration succeeded.
        var cDevice = (Global.DeviceStructure)Session["Device"];
        Global.LogEntry.Write(string.Format("content_Default.WaitforClientRegistration(): Client registration of Device {0} {1}", cDevice.DeviceID, (thisRegistered) ? "was Successful" : "FAILED"));
    }

    //*********************************************************************
    // CheckDeviceRegistered()
    // look up the session device in the active device list and
    // take over the id the server assigned to it
    //*********************************************************************
    private bool CheckDeviceRegistered()
    {
        // get our newly assigned id we got from the server
        bool bResult = false;
        // Uses the first active device with the same name and copies the server-assigned ID into
        // the session copy of the device.
        Global.DeviceStructure cDevice = (Global.DeviceStructure)Session["Device"];
        if (cDevice != null)
        {
            foreach (Global.DeviceStructure tmp in Global._alActiveDeviceList.Values)
            {
                if (cDevice.DeviceName == tmp.DeviceName)
                {
                    thisRegistered = true;
                    cDevice.DeviceID = tmp.DeviceID;
                    // Writing the device back keeps the session entry current with the new ID.
                    Session["Device"] = cDevice;
                    bResult = true;
                    break;
                }
            }
        }

        return bResult;
    }

    //*********************************************************************
    // ClearExistingDevices()
    //  
    //*********************************************************************
    protected void ClearExistingDevices(string strDeviceName)
    {
        Global.LogEntry.Write(string.Format("content_Default.ClearExistingDevices(): Entered"));

        lock (CyteVio.ELSATRAMessageHandler.MessageLock)
        {
            // The dictionary cannot be changed while it is being enumerated. After each removal
            // the foreach is left by break, and the outer loop starts a fresh pass until a pass
            // finds no match.
            bool bFound = true;
            while (bFound)
            {
                bFound = false;
                foreach (Global.DeviceStructure tmp in Global._alActiveDeviceList.Values)
                {
                    if (strDeviceName == tmp.DeviceName)
                    {
                        Global.LogEntry.Write(string.Format("content_Default.ClearExistingDevices(): Attempting to remove DeviceID={0}", tmp.DeviceID.ToString()));
                        CyteVio.TransactionEngine.SendMessage(string.Format("/00/19/DISCONNECT:{0}:", tmp.DeviceID.ToString()));
                        Global._alActiveDeviceList.Remove(tmp.DeviceID);
                        // The one-second pause runs while MessageLock is held, so each removal
                        // also stalls other code waiting on that lock.
                        Thread.Sleep(1000);
                        bFound = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Type names are compared case-insensitively. Every branch except the server one sets PostPage
    /// to "-2", which makes later postbacks skip all processing in Page_Load.
    /// </summary>
    private void ProductError(string strErrType)
    {
        Global.LogEntry.Write(string.Format("content_Default.ProductError(): Entered"));
        if (strErrType.ToLower().Equals("elsatra server"))
        {
            // ConnectionError sets the retry state (PostPage); the product text replaces its message.
            this.ConnectionError();
            lblMessage.Text = "Received invalid connection parameter from ELSATRA Server.  <br/><br/> ";
            lblMessage.Text += "Please verify the ELSATRA Server control panel is running and your version of ELSATRA Server is up to date.";
            Global.LogEntry.Write(string.Format("content_Default.ProductError(): Product Invalid Param Error: {0}", lblMessage.Text));
        }
        else if (strErrType.ToLower().Equals("expiration"))
        {
            lblMessage.Text = "Your product has expired.  <br/><br/> ";
            lblMessage.Text += "To continue using this product, please add more time via the Product Information page or Account Management.";
            PostPage.Value = "-2";
            Global.LogEntry.Write(string.Format("content_Default.ProductError(): Product Expired Error: {0}", lblMessage.Text));
        }
        else if (strErrType.ToLower().Equals("users"))
        {
            lblMessage.Text = "The user limit for this product has been reached.  <br/><br/> ";
            lblMessage.Text += "You may increase your user limit at portal.example, or log off from another user device in order to continue.";
            PostPage.Value = "-2";
            Global.LogEntry.Write(string.Format("content_Default.ProductError(): Product User Limit Error: {0}", lblMessage.Text));
        }
        else
        {
            lblMessage.Text = "An unknown product error has occurred.  <br/><br/> ";
            lblMessage.Text += "Please ensure your product has not expired, or you have available users.";
            PostPage.Value = "-2";
            Global.LogEntry.Write(string.Format("content_Default.ProductError(): Product Error: {0}", lblMessage.Text));
        }
    }

    /// <summary>
    /// Turns a failed registration into a staged retry. It disconnects this session's device if it
    /// has an ID of 100 or more, clears the session keeping only the rights, and stores the retry
    /// count plus one.
    /// </summary>
    private void ConnectionError()
    {
        Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Entered"));
        int maxRetry = 5;

        // The count survives the clear below because it is read first and written back at the end.
        int retry = Session["retry"] != null ? (int)Session["retry"] : 0;

        Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Retry={0}", retry.ToString()));
        if (Session["DeviceName"] != null)
        {
            Global.LogEntry.Write(string.Format("content_Default.ConnectionError():Attempting to disconnect device: {0}", Global.GetDeviceIDbyName(Session["DeviceName"].ToString())));
            byte iDeviceID = Convert.ToByte(Global.GetDeviceIDbyName(Session["DeviceName"].ToString()));
            if (iDeviceID >= 100)
            {
                new CyteVio.ELSATRARequestHandlerOut(string.Format("/00/19/DISCONNECT:{0}:", iDeviceID.ToString()));
            }
        }
        Session.Clear();
        Session["UserRights"] = strUserRights;

        // Stages by stored retry count. Counts 0 and 1 give "0" with a wait message. Count 2 sends
        // a DISCONNECT for device 1 and gives "-1". Counts 3 to 5 give "-1", showing 3, 2 and then
        // 1 attempts remaining. Count 6 and above gives "-2" and stops.
        if (retry < 2)
        {
            lblMessage.Text = "There was a problem registering your device with the ELSATRA Server.<br/><br/> ";
            lblMessage.Text += "Please wait a few seconds while another attempt is made.";
            PostPage.Value = "0";
            Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Attempting connect retry: {0}", lblMessage.Text));
        }
        else if (retry == 2)
        {
            new CyteVio.ELSATRARequestHandlerOut(string.Format("/00/19/DISCONNECT:{0}:", 1.ToString()));
            lblMessage.Text = "Unable to register your device with the ELSATRA Server.<br/><br/> ";
            lblMessage.Text += "Please wait while an attempt is made to reset the ELSATRA Web Server connection.";
            PostPage.Value = "-1";
            Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Attempting to disconnect ELSATRA Web Server: {0}", lblMessage.Text));
        }
        else if (retry <= maxRetry)
        {
            lblMessage.Text = "Unable to register your device with the ELSATRA Server.<br/><br/> ";
            // maxRetry - retry + 1 counts the current attempt as well: retry 3 shows 5 - 3 + 1 =
            // 3.
            lblMessage.Text += string.Format("Please verify the ELSATRA Server is running properly. Attempts remaining: {0}", maxRetry - retry + 1);
            PostPage.Value = "-1";
            Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Waiting after disconnect ELSATRA Web Server: {0}", lblMessage.Text));
        }
        else
        {
            lblMessage.Text = "Failed to register your device with the ELSATRA Server.<br/><br/> ";
            lblMessage.Text += "Please verify the ELSATRA Server is running properly before attempting to reconnect.";
            PostPage.Value = "-2";
            Global.LogEntry.Write(string.Format("content_Default.ConnectionError(): Connection failure: {0}", lblMessage.Text));
        }
        Session["retry"] = retry + 1;
    }

    private void DisplayMessage(string strMessage)
    {
    }

    //*********************************************************************
    //
    // BuildHTML_Page
    // 
    //
    //*********************************************************************
    protected string BuildHTML_Page(string strContent)
    {
        // Builds an XHTML page head with viewport meta tags and a black body, then appends the
        // given content as it stands.
        string strResult = string.Empty;

        strResult += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"> \n";
        strResult += "<html xmlns=\"http://www.w3.org/1999/xhtml\"> \n";
        strResult += "<head id=\"Head1\"> \n";
        strResult += "<title>ELSATRA Web Controller</title> \n";
        strResult += "<meta name=\"viewport\" content=\"width=device-width\" /> \n";
        strResult += "<meta name = \"viewport\" content = \"initial-scale = 1.0\" /> \n";
        strResult += "<meta name=\"apple-mobile-web-app-capable\" content=\"yes\" /> \n";
        strResult += "</head> \n";
        strResult += "<body id=\"Body1\" style=\"font-family: Verdana; background-color: #000000\"> \n";
        strResult += strContent;

        return (strResult);
    }

    //*********************************************************************
    //
    // BuildHTML_TableMessage
    // 
    //
    //*********************************************************************
    protected string BuildHTML_TableMessage(string strMessage)
    {
        // Wraps the message in a centered one-cell table whose span carries the same lblMessage id
        // as the page's label.
        string strResult = string.Empty;

        strResult += "<table id=\"tblMessage\" align=\"Center\" border=\"0\" style=\"width:100%;\"> \n";
        strResult += "<tr align=\"center\" valign=\"middle\" style=\"width:100%;\"> \n";
        strResult += "<td id=\"tcMessage\" align=\"center\" valign=\"middle\" style=\"width:100%;\"><span id=\"lblMessage\" style=\"color:White;\"> \n";
        strResult += strMessage;
        strResult += "</span></td> \n";
        strResult += "</tr> \n";
        strResult += "</table> \n";

        return (strResult);
    }

    //*********************************************************************
    //
    // BuildHTML_JSRedirect
    // 
    //
    //*********************************************************************
    protected string BuildHTML_JSRedirect(string strUrl, bool bHistory)
    {
        // Emits a script that navigates to strUrl. When bHistory is false, it first steps back by
        // the full history length. The URL is inserted inside single quotes as it stands.
        string strResult = string.Empty;

        strResult += "<script language=javascript> \n";
        strResult += "{ \n";
        if (!bHistory)
        {
            strResult += " var Backlen=history.length; \n";
            strResult += " history.go(-Backlen); \n";
        }
        strResult += " window.location.href='" + strUrl + "';  \n";
        strResult += "} \n";
        strResult += "</script> \n";

        return (strResult);
    }

    /// <summary>
    /// Writes the same script as BuildHTML_JSRedirect straight into the response instead of
    /// returning it.
    /// </summary>
    protected void JSRedirect(string strUrl, bool bHistory)
    {
        Response.Write("<script language=javascript>");
        Response.Write("{");
        if (!bHistory)
        {
            Response.Write(" var Backlen=history.length;");
            Response.Write(" history.go(-Backlen);");
        }
        Response.Write(" window.location.href='" + strUrl + "'; ");
        Response.Write("}");
        Response.Write("</SCRIPT>");
    }

    /// <summary>
    /// Sends a registered client on to the control page. A session missing any of Device, Menu or
    /// SelectedDevice is sent back to this registration page first.
    /// </summary>
    protected void ShowRegistrationPage()
    {
        if (!Request.IsAuthenticated)
        {
            Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));
        }

        if (Session["Device"] == null || Session["Menu"]==null || Session["SelectedDevice"]== null)
        {
            Response.Redirect("~/content/Default.aspx");
        }

        if (Page.IsPostBack)
        {
            Session["bMediaPlayerShow"] = false;

            int iWidth = Convert.ToInt16(Session["ScreenWidth"]);
            int iHeight = Convert.ToInt16(Session["ScreenHeight"]);
            var cDevice = (Global.DeviceStructure)Session["Device"];
            // Log entries written after this point carry the device ID from session.
            Global.LogEntry.DeviceID = cDevice.DeviceID.ToString();

            var alMenu = new List<Global.MenuItem>((List<Global.MenuItem>)Session["Menu"]);
            var iCount = alMenu.Count;


            // Every width bucket below resolves to the same control page URL.
            string strControlPage = string.Format("{0}/Default.aspx", Page.ResolveClientUrl(Global.AVBOXWS_URL));

            if (iWidth > 1000)
            {
                strControlPage = string.Format("{0}/Default.aspx", Page.ResolveClientUrl(Global.AVBOXWS_URL));
            }
            else if (iWidth > 200)
            {
                strControlPage = string.Format("{0}/Default.aspx", Page.ResolveClientUrl(Global.AVBOXWS_URL));
            }

            JSRedirect(strControlPage, true);

            // Flush sends the script to the client, and Response.End then stops the rest of the
            // page from rendering.
            Response.Flush();
            Response.End();
        }
    }
}
