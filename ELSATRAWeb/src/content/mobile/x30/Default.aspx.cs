/*
 * Serves the mobile content page for a signed-in device. Each request checks that the session
 * still maps to a device in the shared active device list, copies session state into page fields
 * and cleans up leftovers. It then rebuilds the view from the top entry of the session menu stack.
 * UpdatePageItems drives the rebuild: it calls UpdateNotificationBar and UpdateSelectedDevice,
 * then picks a layout by MenuType, and Display_Menu_Items turns buttons into a list with optional
 * movie, music or picture detail. Instructions for client script collect in jsonResponseList and
 * go out through the JSCommand hidden field, while client replies arrive as JSON in JSReturn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Script.Serialization;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net.NetworkInformation;
using Utility.Common;
using MenuItem = Global.MenuItem;
using DeviceStructure = Global.DeviceStructure;
using MediaInfoType = Global.MediaInfoType;
using MobileTextMessagePane = Global.MobileTextMessagePane;


public partial class MobileDevice30_Default : System.Web.UI.Page, IRequiresSessionState
{
    private const int MAX_IMAGE_PER_PAGE = 5;
    /// <summary>
    /// Menu stack copied from Session["Menu"]; the last entry is the menu on screen and earlier
    /// entries are the levels the back button returns to.
    /// </summary>
    private List<MenuItem> pageMenu = null;
    /// <summary>
    /// The device this browser session belongs to, read from Session["Device"].
    /// </summary>
    private DeviceStructure pageDevice = null;
    /// <summary>
    /// The device the user currently controls; it can differ from pageDevice and falls back to it
    /// when it leaves the active list.
    /// </summary>
    private DeviceStructure pageSelectedDevice = null;
    private Dictionary<string, string> pageMediaSort = null;
    /// <summary>
    /// Selected media keyed by device ID; a non-empty list for pageDevice brings player and
    /// playlist handling into play.
    /// </summary>
    private Dictionary<byte, List<MediaInfoType>> pageMediaSelected = null;
    private Dictionary<string, string> MetaDataList = null;
    /// <summary>
    /// String pairs the client script sent back through the JSReturn hidden field, such as
    /// Milliseconds.
    /// </summary>
    private Dictionary<string, string> jsonReturnList = null;
    private Table tblContent = null;
    /// <summary>
    /// screenMin and screenMax hold the smaller and larger of the session's screen width and
    /// height, so they do not depend on orientation.
    /// </summary>
    private int screenMin, screenMax, QueuedCommands = 0;
    private bool bPlayMedia = false, 
                 bMediaPlayerShowing = false, bConnectionReset = false, 
                 bToggleRemoteControlPad = false;


    /* Page Layout Entry Points ************************************************************************/

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (bTrace)
            {
                MethodBase m = MethodInfo.GetCurrentMethod();

                Global.TraceLog.Write("******************************************************************");
                Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
            }

            tblContent = tblMenu;

            // Unauthenticated requests are logged with user agent and address and sent to the
            // public domain; Response.Redirect ends the request here, so nothing below runs for
            // them.
            if (!Request.IsAuthenticated)
            {
                Global.LogEntry.Write(string.Format("content_Default.Page_Load():UNAUTHORIZED ACCESS BY: {0}\r\nIP Address: {1}", Request.UserAgent.ToString(), Request.UserHostAddress));
                Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));
            }

            // A lost session or a device no longer matching the active list gets a redirect
            // instead of a page.
            if (!ValidActiveDevice())
            {
                // CLOSE CONNECTION
                ResetClientConnection();
            }
            else
            {
                // Must run before the steps below, since they all read the page fields and the
                // cleared jsonResponseList it prepares.
                InitPageSessionVariables();

                // JSReturn holds the client's reply as a flat JSON object of string values.
                jsonReturnList = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(JSReturn.Value);

                // Connection speed is the fixed constant divided by the reported time in seconds:
                // Milliseconds of 2000 gives 8394072 / 2 = 4197036. The value is parsed as Int16,
                // so a reply above 32767 throws and ends in the catch below, which resets the
                // connection.
                if ((jsonReturnList != null) && (jsonReturnList.ContainsKey("Milliseconds")))
                    Session["ConnectionSpeed"] = Math.Round(8394072.0 / (Convert.ToInt16(jsonReturnList["Milliseconds"]) / 1000.00), 0);

                // CLEAN UP
                // REMOVE DEVICE STREAMS
                RemoveOrphanedStreams();

                // REMOVE DEVICE PROCESSES
                RemoveOrphanedProcesses();

                // REMOVE VIDEO FILES
                RemoveOrphanedVideoFiles();

                // The active device list is shared across requests, so the LastUpdate stamp is
                // written under Global._BigLock.
                lock (Global._BigLock)
                    Global._alActiveDeviceList[pageDevice.DeviceID].LastUpdate = DateTime.Now;

                // IF ANY QUEUED REQUESTS EXIST - EXECUTE THEM
                CheckRequestInBucket();

                // LOAD ROOT MENU
                if (pageMenu == null) // NEW SESSION
                {
                    Load_Root_Menu();
                }
                else if (pageMenu.Count < 2) // REFRESH OF A NEW SESSION
                {
                    // A stack with fewer than two entries is dropped and rebuilt from the root
                    // menu.
                    pageMenu = null;
                    Load_Root_Menu();
                }

                // SET PAGE SCROLL POSITION TO TOP
                this.Page.MaintainScrollPositionOnPostBack = false;
                // ScrollTop starts as True for each request; UpdatePageItems may set it again to
                // False for timer refreshes and remote control buttons.
                GenerateJSONResponse("ScrollTop", "True");
 
                // SET PAGE ITEMS 
                if ((!IsPostBack) || (Request.Params.Get(postEventSourceID) != null))
                {
                    // Items are rebuilt on the first GET and on postbacks that name an event
                    // source; the remote pad is sized here only on the first GET, later through
                    // the REMOTE_CONTROL_MODE menu.
                    if (!IsPostBack)
                        SetRemoteButtonPadSize();

                    UpdatePageItems();

                    // bSetBtnDefaults is cleared once this request's items are built.
                    this.bSetBtnDefaults = false;
                }

                // DISPLAY ADDITIONAL SOFT BUTTONS
                // The Send URL box is made during Load, before its posted text is read, so only its
                // Send button (Menu_Click) sends the URL; here it would send "http://" on every postback.
                if ((!txtSearch.Text.Equals("Search...")) && (!txtSearch.Text.Trim().Equals(string.Empty)))
                    Media_Search_Click(sender, e);
            }
        }
        catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
        {
            // Any failure while building the page is logged and the browser is sent back to the
            // content start page, so the client never keeps a half-built state. A redirect's own
            // end of the request passes through.
            Global.LogEntry.Write("***********************************************************");
            Global.LogEntry.Write("Page_Load(): GENERAL ERROR ********************************");
            Global.LogEntry.Write("***********************************************************");
            Global.LogEntry.Write(ex.ToString());

            ResetClientConnection();
        }
    }

    /// <summary>
    /// Reads the ScriptManager's own form field, which on an async postback holds the update panel
    /// and the triggering control joined by '|', and returns the part before the first '|':
    /// "upMain|btnGo" gives "upMain". A missing field or one without '|' gives an empty string.
    /// </summary>
    public string GetAsyncPostBackID()
    {
        string pbControl = ScriptManager.GetCurrent(this.Page).UniqueID;
        string pbID = Request.Form[pbControl];

        return (!string.IsNullOrEmpty(pbID) && pbID.Contains('|') ? pbID.Split('|')[0] : string.Empty);
    }

    /// <summary>
    /// Returns true only when the session holds Device, Menu and SelectedDevice, the device ID is
    /// still in the shared active list, and that entry's DeviceName matches the session copy; a
    /// different name means the ID now belongs to another device. It also sets pageDevice, and any
    /// exception while checking counts as invalid.
    /// </summary>
    private bool ValidActiveDevice()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        try
        {
            if ((Session["Device"] == null) ||
                 (Session["Menu"] == null) ||
                 (Session["SelectedDevice"] == null))
            {
                Global.LogEntry.Write(string.Format("*********************Dropped Connection: Session Expiration"));
                return false;
            }

            pageDevice = (DeviceStructure)Session["Device"];

            if (!Global._alActiveDeviceList.ContainsKey(pageDevice.DeviceID))
            {
                Global.LogEntry.Write(string.Format("*********************Dropped Connection: !Global._alActiveDeviceList.ContainsKey({0})=, Device 2 (AVBOXWS) exists? {1}", pageDevice.DeviceID.ToString(), Global._alActiveDeviceList.ContainsKey(2).ToString()));
                return false;
            }
         
            if (Global._alActiveDeviceList[pageDevice.DeviceID].DeviceName != pageDevice.DeviceName)
            {
                Global.LogEntry.Write(string.Format("*********************Dropped Connection: Device ID reassigned, Global._alActiveDeviceList[pageDevice.DeviceID].DeviceName={0}, pageDevice.DeviceName={1}", Global._alActiveDeviceList[pageDevice.DeviceID].DeviceName, pageDevice.DeviceName));
                return false;
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies session state into page fields for this request. Screen sizes are stored as strings
    /// and parsed as Int16: width "480" and height "800" give screenMin 480 and screenMax 800, and
    /// the rotated pair gives the same result. MediaSelected and MediaSort go into new dictionaries
    /// with the same entries, so adding or removing keys leaves the session copy alone, though the
    /// lists inside are the same objects. pageMediaSort stays null when the session has none.
    /// </summary>
    private void InitPageSessionVariables()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        screenMin = Convert.ToInt16(Convert.ToInt16((string)Session["ScreenWidth"]) <= Convert.ToInt16((string)Session["ScreenHeight"]) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);
        screenMax = Convert.ToInt16(Convert.ToInt16((string)Session["ScreenWidth"]) >= Convert.ToInt16((string)Session["ScreenHeight"]) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);

        pageDevice = (DeviceStructure)Session["Device"];
        pageSelectedDevice = (DeviceStructure)Session["SelectedDevice"];
        pageMenu = (List<MenuItem>)Session["Menu"];

        if (Session["MediaSelected"] == null)
            pageMediaSelected = new Dictionary<byte, List<MediaInfoType>>();
        else
            pageMediaSelected = new Dictionary<byte, List<MediaInfoType>>((Dictionary<byte, List<MediaInfoType>>)Session["MediaSelected"]);

        if (Session["MediaSort"] != null)
            pageMediaSort = new Dictionary<string, string>((Dictionary<string, string>)Session["MediaSort"]);

        jsonResponseList.Clear();
    }

    /// <summary>
    /// Response.Redirect with only a URL ends the request, so callers do not continue past this
    /// call.
    /// </summary>
    private void ResetClientConnection()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Response.Redirect("~/content/Default.aspx");
    }

    /// <summary>
    /// Rebuilds the page for the menu on top of the stack. The caption, player and selected device
    /// are refreshed first so the layout sees current values; then the posting control adjusts
    /// scroll and remote pad instructions, the MenuType switch fills contentArea, and the
    /// instructions are serialized into JSCommand last so every key set above is included.
    /// </summary>
    protected void UpdatePageItems()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        int p = pageMenu.Count - 1;

        // PAGE ID
        UpdateNotificationBar();
        UpdateSelectedDevice();


        string postEventID = Request.Params.Get(postEventSourceID);

        if (!string.IsNullOrEmpty(postEventID))
        {
            switch (postEventID)
            {
                // Timer refreshes keep the scroll position and tell the client not to jump to the
                // top.
                case "UpdateTimer":
                    this.MaintainScrollPositionOnPostBack = true;
                    GenerateJSONResponse("ScrollTop", "False");
                    
                    break;
                default:
                    // Any control other than a current-menu button labelled REMOTE CONTROL (any
                    // case) or ButtonControlInterface hides the remote pad; those two keep the
                    // scroll position instead.
                    if ((!pageMenu[p].ButtonItems.ContainsKey(postEventID) || (! pageMenu[p].ButtonItems[postEventID].ToUpper().Equals("REMOTE CONTROL"))) &&
                         (postEventID != "ButtonControlInterface"))
                    {
                        GenerateJSONResponse("bToggleRemoteControlPad", "False");
                    }
                    else
                    {
                        GenerateJSONResponse("ScrollTop", "False");
                    }

                    // With media selected for this device, the player view is set to 0 unless an
                    // earlier step already chose one, in which case a non-zero view also scrolls
                    // to the top.
                    if ((pageMediaSelected.ContainsKey(pageDevice.DeviceID)) && (pageMediaSelected[pageDevice.DeviceID].Count > 0))
                    {   
                        if (jsonResponseList.ContainsKey("jp_SetPlayerView"))
                        {
                            if (jsonResponseList["jp_SetPlayerView"] != "0")
                                GenerateJSONResponse("ScrollTop", "True");
                        }
                        else
                        {
                            GenerateJSONResponse("jp_SetPlayerView", "0");
                        }
                    }
                    break;
            }
        }

        // Messaging is hidden and the footer shown on every rebuild.
        GenerateJSONResponse("ShowMessaging", "False");
        GenerateJSONResponse("ShowFooter", "True");

        // Outside the text message view, a device saved in LastDevice becomes the selected device
        // again and is then cleared, and the refresh timer returns to 30 seconds; the text view
        // uses 5 seconds instead.
        if (pageMenu[p].MenuType != "SEND_TEXT")
        {
            if (Session["LastDevice"] != null)
            {
                pageSelectedDevice = Global._alActiveDeviceList[(byte)Session["LastDevice"]];
                Session["SelectedDevice"] = pageSelectedDevice;
                Session["LastDevice"] = null;
            }

            UpdateTimer.Interval = 30000;
        }


        // LABEL TO INDICATE IF ON MEDIA OR PLAYLIST MENU TO USE JS ON MEDIA SORT DIV
        lblIsMediaMenu.Text = "false";
        if ((jsonResponseList.ContainsKey("ShowMediaSort")))
        {
            jsonResponseList["ShowMediaSort"] = "False";
            jsonResponseList.Remove("ShowMediaSort");
        }


        // *********************************** PAGE POPULATION USING  CONTROL METHODS ***************************
        switch (pageMenu[p].MenuType)
        {
            // The text view is cleared and redrawn for the selected device, and the stack is saved
            // back as a new list.
            case "SEND_TEXT":
                this.UpdateTimer.Interval = 5000;

                this.contentArea.Controls.Clear();
                Display_Text_Message_Page(this.pageSelectedDevice.DeviceID);

                Session["Menu"] = new List<MenuItem>(pageMenu);
                break;
            case "SEND_URL":
                Display_GoURL_Page();
                break;
            // Remote control mode only resizes the pad; contentArea keeps its controls.
            case "REMOTE_CONTROL_MODE":
                SetRemoteButtonPadSize();
                break;
            // Media and playlist browsing add the sort and search bar before the usual button
            // list.
            case "MEDIA_BROWSE_MENU":
            case "PLAYLIST_BROWSE_MENU":
                Display_Sort_Search_Bar();
                contentArea.Controls.Clear();
                Display_Menu_Items();
                Session["Menu"] = new List<MenuItem>(pageMenu);
                break;
            case "DEVICE_INFO":
                // Load_Device_Info_Page's rows are menu buttons; Display_Device_Info draws its own.
                if (pageMenu[p].ButtonItems.Count > 0)
                {
                    contentArea.Controls.Clear();
                    Display_Menu_Items();
                }
                break;
            // Any other menu type draws its buttons and saves the stack back to the session.
            default: // IS STANDARD MEDIA BROWSE MENU?
                contentArea.Controls.Clear();
                Display_Menu_Items();
                Session["Menu"] = new List<MenuItem>(pageMenu);
                break;
        }

        // The menu's saved scroll position is passed on for the client to restore.
        GenerateJSONResponse("LastPosition", pageMenu[p].LastScrollPosition);
        // Double quotes become single quotes before the JSON goes into the hidden field, including
        // any inside values.
        JSCommand.Value = new JavaScriptSerializer().Serialize(jsonResponseList).Replace("\"", "'");
    }

    /// <summary>
    /// Refreshes the caption bar, the player and the message indicator. It runs queued requests,
    /// loads a playlist into the client player when this device has media selected and the client
    /// sent no reply, and shows the message button when an unviewed message exists. It writes
    /// JSCommand itself, and UpdatePageItems writes it again later with more keys.
    /// </summary>
    protected void UpdateNotificationBar()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        int p = pageMenu.Count - 1;

        // DISPLAY CAPTION BAR
        lblDeviceName.Text = string.Format("{0} ({1})", pageDevice.UserName, pageDevice.DeviceID.ToString());

        // The back button shows only when there is a level to return to, that is at least two
        // entries.
        btnNavBack.Visible = (p > 0);

        // IF ANY QUEUED REQUESTS EXIST - EXECUTE THEM
        CheckRequestInBucket();


        // JPLAYER
        if (pageMediaSelected.ContainsKey(pageDevice.DeviceID))
        {
            // The player is only loaded when JSReturn is empty.
            if ((pageMediaSelected[pageDevice.DeviceID].Count > 0) && (string.IsNullOrEmpty(JSReturn.Value)))
            {
                bool validStream = true;
                string mediaType = Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper();

                // For movies, recorded TV and video, the first selected item's file must still
                // exist or no playlist is loaded; ResetPlaylist runs for these types either way.
                if ((mediaType.Equals("MOVIE")) || (mediaType.Equals("RECORDED_TV")) || (mediaType.Equals("VIDEO")))
                {
                    // VERIFY VIDEO HAS NOT BEEN DELETED FROM THE VIDEO CACHE
                    validStream = File.Exists(pageMediaSelected[pageDevice.DeviceID][0].Path);

                    ResetPlaylist();
                }

                if ((validStream) && (!jsonResponseList.ContainsKey("jp_Load")) && (Context.Session["AudioPlaylistPath"] != null))
                {
                    // jp_Load points at the session's playlist file under ~/playlists with a
                    // random five-character cache value; it is added at most once per request and
                    // only when a playlist path is in the session.
                    jsonResponseList.Add("jp_Load", string.Format("{0}/{1}?cache={2}", this.Page.ResolveUrl("~/playlists"), Path.GetFileName((string)Context.Session["AudioPlaylistPath"]), Generate.RandomAlphaNumeric(5))); // "?cache=" PLAYS THE TRACK INSTEAD OF THE CACHED COPY
                    jsonResponseList.Add("jp_MediaType", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper());

                    GenerateJPlayerPlaylist(0);
                }
            }

            // The nav media icon follows the selected device's media list, and is only set when
            // this device also has an entry.
            if (pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
                GenerateJSONResponse("bShowNavMediaIcon", (pageMediaSelected[pageSelectedDevice.DeviceID].Count > 0).ToString());
        }


        // UPDATE MESSAGING
        MobileTextMessagePane messagePane = GetUnviewedMessage();
        // A null from GetUnviewedMessage hides the message button.
        btnNavMessage.Visible = messagePane != null;

        // On the text view, an unviewed message from the device being messaged redraws the
        // conversation at once.
        if ((btnNavMessage.Visible) && (pageMenu[p].MenuType == "SEND_TEXT") && (messagePane != null))
        {
            if (messagePane.OriginatorID == pageSelectedDevice.DeviceID)
                Display_Text_Message_Page(pageSelectedDevice.DeviceID);
        }

        JSCommand.Value = new JavaScriptSerializer().Serialize(jsonResponseList).Replace("\"", "'");
    }

    /// <summary>
    /// Makes pageSelectedDevice and Session["SelectedDevice"] the current active-list entry,
    /// falling back to this browser's own device when the selected one has left the list. For Xbox
    /// 360 and Media Center devices it stores a true connect-notify flag once per ID in the
    /// session, and it writes the selected device label.
    /// </summary>
    protected void UpdateSelectedDevice()
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        byte deviceID = pageSelectedDevice.DeviceID;

        // MAKE SURE BROWSER IS SET TO ACTIVE DEVICE - IF DEVICE NO LONGER ACTIVE (I.E. STB OFFLINE)
        if (!Global._alActiveDeviceList.ContainsKey(deviceID))    // RESET SELECTED DEVICE
        {
            // The fallback also overwrites DeviceID on the old selected-device object before that
            // object is replaced.
            deviceID = pageSelectedDevice.DeviceID = pageDevice.DeviceID;
        }

        pageSelectedDevice = Global._alActiveDeviceList[deviceID];
        Session["SelectedDevice"] = pageSelectedDevice;

        if (Session["DeviceConnectNotifyFlags"] != null)
            pageDeviceConnectNotifyFlags = new Dictionary<byte, bool>((Dictionary<byte, bool>)Session["DeviceConnectNotifyFlags"]);

        // The flag is added only the first time; an existing entry for the ID keeps its value.
        if ((pageSelectedDevice.DeviceType.ToUpper() == "XBOX360") || (pageSelectedDevice.DeviceType.ToUpper() == "MEDIA CENTER"))
        {
            if (!pageDeviceConnectNotifyFlags.ContainsKey(deviceID))
            {
                pageDeviceConnectNotifyFlags.Add(deviceID, true);
                Session["DeviceConnectNotifyFlags"] = pageDeviceConnectNotifyFlags;
            }
        }

        // Web controllers other than the one named ELSATRA WEB SERVER show as user name and ID,
        // such as "Device: UserName (7)"; every other device shows its friendly name.
        if ((Global._alActiveDeviceList[deviceID].DeviceType.ToUpper().Equals("WEB CONTROLLER")) && (!Global._alActiveDeviceList[deviceID].DeviceName.ToUpper().Equals("ELSATRA WEB SERVER")))
            lblSelectedDevice.Text = string.Format("Device: {0} ({1})", Global._alActiveDeviceList[deviceID].UserName.ToString(), Global._alActiveDeviceList[deviceID].DeviceID.ToString());
        else
            lblSelectedDevice.Text = string.Format("Device: {0}", Global._alActiveDeviceList[deviceID].DeviceFriendlyName.ToString());
    }



    /* Display Base Menu and Media *********************************************************************/

    protected void Display_Menu_Items()     // THIS FUNCTION HAS ONLY HAD MEDIA INFO VERIFIED USING ELSATRA 2.0
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        MediaInfoType mediaRecord = null;

        // Builds a ul of menu buttons from the current menu, skipping buttons with an empty label,
        // and keeps the last button whose media item plays a media path. If one exists, this
        // device's Global.MediaInfo type picks the view: MOVIE and MUSIC draw detail before the
        // button list, PICTURE draws only its detail, and any other type draws only the buttons.
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        int p = pageMenu.Count - 1;

        HtmlGenericControl buttonMenu = new HtmlGenericControl("ul");
        string buttonCommand = string.Empty, playButtonName = string.Empty;

        buttonMenu.ID = "buttonMenu";

        // LOAD BUTTONS/MEDIA - THIS DOES NOT POPULATE CONTENT UNTIL AFTER A SELECTION IS MADE FROM THE MENU
        foreach (KeyValuePair<string, string> kvp in pageMenu[p].ButtonItems)
        {
            // SKIP EMPTY VALUES
            if (kvp.Value != "")
            {
                if (pageMenu[p].MediaItems.Keys.Contains(kvp.Key))
                {
                    mediaRecord = pageMenu[p].MediaItems[kvp.Key];
                    // buttonCommand is not reset per button, so a button without a media item
                    // carries the previous command; the check after the loop confirms the chosen
                    // key has a PLAY_MEDIA_PATH item.
                    buttonCommand = mediaRecord.Command;
                }

                buttonMenu.Controls.Add(GetMenuButton(p, kvp.Key));

                if (buttonCommand == "PLAY_MEDIA_PATH")
                    playButtonName = kvp.Key;
            }
        }


        if ((pageMenu[p].MediaItems.ContainsKey(playButtonName)) && (pageMenu[p].MediaItems[playButtonName].Command.Equals("PLAY_MEDIA_PATH")))
        {
            if (Global.MediaInfo[pageDevice.DeviceID].MediaType == "MOVIE")
            {
                DisplayMovieInfo(playButtonName);
                DisplayStandardMenuButtons(buttonMenu);
            }
            else if (Global.MediaInfo[pageDevice.DeviceID].MediaType == "MUSIC")
            {
                DisplayMusicInfo(playButtonName);
                DisplayStandardMenuButtons(buttonMenu);
            }
            else if (Global.MediaInfo[pageDevice.DeviceID].MediaType == "PICTURE")
            {
                DisplayPictureInfo(playButtonName);
            }
            else
                DisplayStandardMenuButtons(buttonMenu);
        }
        else
            DisplayStandardMenuButtons(buttonMenu);
    }

    /// <summary>
    /// Wraps the button list in a div of class buttonMenu2 and appends it after whatever
    /// contentArea already holds.
    /// </summary>
    protected void DisplayStandardMenuButtons(HtmlGenericControl ul)
    {
        HtmlGenericControl divList = new HtmlGenericControl("div");

        divList.Attributes.Add("class", "buttonMenu2");
        divList.Controls.Add(ul);
        contentArea.Controls.Add(divList);
    }

    /// <summary>
    /// Draws a movie header, cover art beside its metadata, and a synopsis. The title defaults to
    /// the folder holding the file: D:\Movies\Title\film.mkv has directory D:\Movies\Title, which
    /// splits into three parts, giving Title. When MetaDataList is set, its Title, Tagline and
    /// Overview entries are used instead, so all three keys must be present.
    /// </summary>
    protected void DisplayMovieInfo(string key)
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        int p = pageMenu.Count - 1;

        HtmlGenericControl control = GetHtmlMetaData(p, key);
        string moviePath = System.IO.Path.GetDirectoryName(pageMenu[p].MediaItems[key].Path);
        string[] pathList = moviePath.Split('\\');
        string title = ((pathList.Length >= 2) ? pathList[pathList.Length - 1] : string.Empty);
        title = ((MetaDataList != null) ? MetaDataList["Title"] : title);
        string tagline = ((MetaDataList != null) ? MetaDataList["Tagline"] : string.Empty);

        CreateMediaContentHeader(title, tagline);

        HtmlGenericControl divContentLeft = new HtmlGenericControl("div");

        divContentLeft.Attributes.Add("class", "contentLeft");

        HtmlGenericControl imgControl = GetHtmlCoverArt(p, key);

        divContentLeft.Controls.Add(imgControl);

        contentArea.Controls.Add(divContentLeft);

        HtmlGenericControl divContentRight = new HtmlGenericControl("div");

        divContentRight.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
        divContentRight.Attributes.Add("class", "contentRight");
        divContentRight.Controls.Add(control);

        contentArea.Controls.Add(divContentRight);

        if (MetaDataList != null)
        {
            HtmlGenericControl synopsis = new HtmlGenericControl("p");

            synopsis.Style.Add(HtmlTextWriterStyle.Margin, "0px 10px 10px");
            // Only the second format argument is used, so the paragraph holds the Overview text
            // with no label.
            synopsis.InnerText = string.Format("{1}", "Synopsis", MetaDataList["Overview"]);
            contentArea.Controls.Add(synopsis);
        }
    }

    /// <summary>
    /// Simpler layout: cover art in a div with ID caImg followed by the metadata control, with no
    /// header or synopsis.
    /// </summary>
    protected void DisplayMovieInfo_old(string key)
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        int p = pageMenu.Count - 1;

        HtmlGenericControl control = GetHtmlMetaData(p, key);
        HtmlGenericControl divContent = new HtmlGenericControl("div");

        divContent.ID = "caImg";
        divContent.Controls.Add(GetHtmlCoverArt(p, key));
        contentArea.Controls.Add(divContent);
        contentArea.Controls.Add(control);
    }

    /// <summary>
    /// Draws an album view: header, cover art on the left and track names on the right. Album and
    /// artist are the last two folders of the file's directory:
    /// D:\Music\ArtistName\AlbumName\01.mp3 gives album AlbumName and artist ArtistName; a
    /// single-segment directory gives that segment as artist and an empty album.
    /// </summary>
    protected void DisplayMusicInfo(string key)     // THIS FUNCTION WAS CREATED USING A PLAYER_REGISTER DEVICE
    {
        if (bTrace)
        {
            MethodBase m = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", m.Name, (pageDevice != null) ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        int p = pageMenu.Count - 1;
        string musicPath = System.IO.Path.GetDirectoryName(pageMenu[p].MediaItems[key].Path);
        string[] pathList = musicPath.Split('\\');
        string album = ((pathList.Length >= 2) ? pathList[pathList.Length - 1] : string.Empty);
        string artist = ((pathList.Length >= 2) ? pathList[pathList.Length - 2] : pathList[0]);

        CreateMediaContentHeader(album, artist);

        HtmlGenericControl divContentLeft = new HtmlGenericControl("div");

        divContentLeft.Attributes.Add("class", "contentLeft");

        HtmlGenericControl imgControl = GetHtmlCoverArt(p, key);

        divContentLeft.Controls.Add(imgControl);
        contentArea.Controls.Add(divContentLeft);

        HtmlGenericControl divContentRight = new HtmlGenericControl("div");

        divContentRight.Attributes.Add("class", "contentRight");

        HtmlGenericControl divList = new HtmlGenericControl("div");

        divList.Attributes.Add("class", "listItems");

        HtmlGenericControl ul = new HtmlGenericControl("ul");

        // Buttons without a media item of the same key (as Display_Menu_Items allows) are not listed.
        foreach (KeyValuePair<string, string> kvp in pageMenu[p].ButtonItems)
        {
            if (!pageMenu[p].MediaItems.ContainsKey(kvp.Key))
                continue;
            HtmlGenericControl li = new HtmlGenericControl("li");
                
            // Each track row is 30px high and holds a zero-margin paragraph with the item's
            // DisplayName.
            li.Style.Add(HtmlTextWriterStyle.Height, "30px");
                
            HtmlGenericControl p2 = new HtmlGenericControl("p");
                
            p2.Style.Add(HtmlTextWriterStyle.Margin, "0");
            p2.InnerText = pageMenu[p].MediaItems[kvp.Key].DisplayName;
            li.Controls.Add(p2);
            ul.Controls.Add(li);
        }

        divList.Controls.Add(ul);
        divContentRight.Controls.Add(divList);
        contentArea.Controls.Add(divContentRight);
    }
}
