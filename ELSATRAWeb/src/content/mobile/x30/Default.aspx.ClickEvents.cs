/*
 * Handles the mobile page's button, image and menu clicks on postback. Navigation is a stack of
 * Global.MenuItem entries held in Session["Menu"], and the MenuType of the top entry decides which
 * handler a menu click reaches. Handlers turn the clicked control's ID into a label through the
 * top entry's ButtonItems. They then load another menu, update that device's entry in
 * Global.MediaInfo (keyed by pageDevice.DeviceID), or build a delimited command string and pass it
 * to a new outbound request handler. Two paths block the request thread: the browse preload waits
 * for a reply to fill MediaList, and remote playlist playback throttles on QueuedCommands.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class MobileDevice30_Default : System.Web.UI.Page
{
    #region CyteVio Functions

    /// <summary>
    /// Sends a browse command to the ELSATRA Server for the current device and blocks the request
    /// thread until the reply fills MediaList. Returns true only when a non-empty list arrived; a
    /// timeout or an empty list shows an error and returns false.
    /// </summary>
    protected bool PreLoad_Media_Browse_Items(string strCommand, string strParams)
    {
        // Send a command to the ELSATRA Server to update it's list of media lists.  It also re-reads all select playlists.
        string strOutMediaLists = string.Empty;

        // When tracing is on, logs the method name with the device name and ID, printing "null" if
        // pageDevice is unset. Each method below opens with this same block.
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        // Process the command currently displayed.
        string strRequestID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        bool bReturn = false;

        // MediaList is set to null before the command goes out because the wait loop below treats
        // any non-null value as the reply. A device whose entry reads as null first gets a new
        // MediaInfoStructure so the loop has something to poll.
        if (Global.MediaInfo[pageDevice.DeviceID] != null)
            Global.MediaInfo[pageDevice.DeviceID].MediaList = null;
        else
        {
            Global.MediaInfo.Add(pageDevice.DeviceID, new Global.MediaInfoStructure());
            Global.MediaInfo[pageDevice.DeviceID].MediaList = null;
        }

        // Request format is "/device/request/command:", with no selected-device part, unlike the
        // UPDATE_MEDIA_LIST and playback commands. Example: device 5, request ID 17, command X
        // gives "/5/17/X:", and params "p" extend it to "/5/17/X:p:".
        strOutMediaLists = string.Format("/{0}/{1}/{2}:", pageDevice.DeviceID.ToString(), strRequestID, strCommand);

        if (strParams != null)
            strOutMediaLists += string.Format("{0}:", strParams);

        // The handler object is not kept; constructing it with the command string is the only call
        // made to dispatch the request.
        new CyteVio.ELSATRARequestHandlerOut(strOutMediaLists);

        int iTimeout = 0;

        // Polls once a second for up to 30 tries, so a reply that never comes holds the request
        // for about 30 seconds. The loop relies on code outside this method setting MediaList to a
        // non-null list.
        while (Global.MediaInfo[pageDevice.DeviceID].MediaList == null && iTimeout < 30)
        {
            iTimeout++;
            System.Threading.Thread.Sleep(1000);
        }

        // A further 100 ms pause runs after the loop whether it ended by reply or by timeout.
        System.Threading.Thread.Sleep(100);

        // A MediaList that is still null means the wait ran out. The trace text then always
        // records "null" for the count.
        if (Global.MediaInfo[pageDevice.DeviceID].MediaList == null)
        {
            string strErrorMsg = string.Format("Action timed-out while waiting for a server response");
            string strErrorMsgTrace = string.Format("MobileDevice_Default.PreLoad_Media_Browse_Items(): ERROR: Timed-out while waiting for a server response.  Global.MediaInfo[pageDevice.DeviceID].MediaList={0}",
                Global.MediaInfo[pageDevice.DeviceID].MediaList == null ? "null" : Global.MediaInfo[pageDevice.DeviceID].MediaList.Count.ToString());

            ErrMsg(strErrorMsg, strErrorMsgTrace);
        }
        else if (Global.MediaInfo[pageDevice.DeviceID].MediaList.Count == 0)
        {
            // An empty reply is reported apart from a timeout, so the user message points at
            // folder access and re-indexing, with the MediaType filled into both places in the
            // text.
            string strErrorMsgTrace2 = string.Format("MobileDevice_Default.PreLoad_Media_Browse_Items(): ELSATRA Server returned 0 items after being sent command: {0} .  Ensure network drive is accessible from the ELSATRA Server system", strCommand);

            ErrMsg(string.Format("There are no items to display.  \r\n\r\n     1) Please ensure the network path for the {0} folder is accessible.\r\n     2) If you've recently added or removed items from your {0} folder, select the Update Media Lists button to re-index your media files", Global.MediaInfo[pageDevice.DeviceID].MediaType), strErrorMsgTrace2);
        }
        else
        {
            // Reached only when a non-empty list arrived. Callers such as Media_Options_Click open
            // the browse menu only on this result.
            bReturn = true;
        }

        return bReturn;
    }

    #endregion

    #region Button_Click Events

    /// <summary>
    /// Logs the selected device, refreshes the notification bar and sets lblIsAutoUpdate back to
    /// "false". It reads pageSelectedDevice.DeviceID directly, so a selected device is expected to
    /// be set.
    /// </summary>
    protected void autoUpdate_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.autoUpdate_Click() Entered: selectedDeviceID={0}",
                                pageSelectedDevice.DeviceID.ToString()));

        UpdateNotificationBar();

        lblIsAutoUpdate.Text = "false";
    }

    /// <summary>
    /// Runs a search only when the box holds real input, meaning neither the "Search..."
    /// placeholder nor whitespace. Anything else leaves the page unchanged.
    /// </summary>
    protected void Media_Search_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Load Media items based on media type and user input
        if (!(txtSearch.Text.Equals("Search...") || txtSearch.Text.Trim().Equals(string.Empty)))
        {
            // The typed text is saved before the box is reset to the placeholder, so the search
            // uses the user's words while the page shows the placeholder again.
            string strTemp = txtSearch.Text;
            txtSearch.Text = "Search...";
            Load_Media_List_Menu(strTemp);
        }
    }

    /// <summary>
    /// The sender must be a LinkButton, since its Text is both the key into pageMediaSort and the
    /// switch value.
    /// </summary>
    protected void Media_Sort_Menu_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        LinkButton objBtn = (LinkButton)sender;
        string strSortType = string.Empty;
        string strSortText = objBtn.Text;

        // The pageMediaSort lookup runs before the switch for every label, including Share, Rename
        // and Delete, even though only the default branch uses strSortType.
        strSortType = pageMediaSort[strSortText];

        // Labels are matched in upper case, so "Share" and "SHARE" both share the playlist. Rename
        // and Delete are called with null sender and args, so those handlers must not read them.
        switch (strSortText.ToUpper())
        {
            case "SHARE":
                Share_Playlist();
                break;
            case "RENAME":
                btnRename_Click(null, null);
                break;
            case "DELETE":
                btnDelete_Click(null, null);
                break;
            default:
                Load_Media_Menu(strSortType);
                break;
        }
    }

    /// <summary>
    /// Pops the top menu off the stack and shows what is beneath. It also tells the client to reset
    /// the player view and not to scroll to the top.
    /// </summary>
    protected void btnBack_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.btnBack_Click() Entered: Back button pressed"));
        // pageMenu is a copy of the session list, and a new copy is written back. Later edits to
        // pageMenu therefore reach Session only when it is reassigned.
        pageMenu = new System.Collections.Generic.List<Global.MenuItem>((System.Collections.Generic.List<Global.MenuItem>)Session["Menu"]);

        int iCount = pageMenu.Count - 1;

        // The guard keeps RemoveAt from running with iCount at -1 on an empty stack. Example:
        // [ROOT, MEDIA_TYPES] becomes [ROOT]; [ROOT] becomes [], which the next check answers by
        // loading the root menu.
        if (pageMenu.Count > 0)
        {
            pageMenu.RemoveAt(iCount);
            Session["Menu"] = new System.Collections.Generic.List<Global.MenuItem>(pageMenu);
        }

        if (pageMenu.Count == 0)
        {
            Load_Root_Menu();
        }

        // These two JSON entries are what set this button apart from imgBack_Click, which pops the
        // menu the same way but sends neither.
        GenerateJSONResponse("jp_SetPlayerView", "0");
        GenerateJSONResponse("ScrollTop", bool.FalseString);

        UpdatePageItems();
    }

    /// <summary>
    /// Opens the player. If the JSReturn field is empty, it first queues the current playlist URL,
    /// the media type and the playlist starting at index 0.
    /// </summary>
    protected void btnNavMedia_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Check if the control is not already holding media info before setting play items
        if (String.IsNullOrEmpty(JSReturn.Value))
        {
            // The playlist URL is the ~/playlists folder plus the file name from
            // Session["AudioPlaylistPath"], with a random five-character cache value. A replayed
            // playlist then gets a fresh URL.
            jsonResponseList.Add("jp_Load", string.Format("{0}/{1}?cache={2}",
                this.Page.ResolveUrl("~/playlists"),
                System.IO.Path.GetFileName((string)Context.Session["AudioPlaylistPath"]),
                Utility.Common.Generate.RandomAlphaNumeric(5)));

            jsonResponseList.Add("jp_MediaType", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper());

            GenerateJPlayerPlaylist(0);
        }

        // The toggle is queued whether or not a playlist was loaded just above.
        jsonResponseList.Add("jp_TogglePlayer", "true");

        UpdatePageItems();
    }

    /// <summary>
    /// Opens the device list; picking a device there is handled by Select_Device_Click through
    /// Menu_Click.
    /// </summary>
    protected void btnSelectDevice_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Load_Device_List_Menu();
    }

    /// <summary>
    /// Opens the media-type menu, passing true exactly as Root_Click does for "Play Media".
    /// </summary>
    protected void btnPlayMedia_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Load_Media_Types_Menu(true);
    }

    /// <summary>
    /// Pushes a SEND_TEXT menu so Menu_Click routes the next clicks to Text_Message_Click. The top
    /// of the stack is read without a count check, so the stack must hold at least one entry.
    /// </summary>
    protected void btnMessaging_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        pageMenu = new System.Collections.Generic.List<Global.MenuItem>((System.Collections.Generic.List<Global.MenuItem>)Session["Menu"]);
        int iCount = pageMenu.Count - 1;
        Global.MenuItem objMenuItem = new Global.MenuItem();

        // Pushes only when the top is not already SEND_TEXT, so repeated clicks do not stack
        // duplicate message screens.
        if (pageMenu[iCount].MenuType != "SEND_TEXT")
        {
            objMenuItem.MenuType = "SEND_TEXT";
            pageMenu.Add(objMenuItem);
            Session["Menu"] = new System.Collections.Generic.List<Global.MenuItem>(pageMenu);
        }

        UpdatePageItems();
    }

    /// <summary>
    /// Shows device details; clicks on that screen come back through Device_Info_Click.
    /// </summary>
    protected void btnDeviceInfo_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Display_Device_Info();
    }

    /// <summary>
    /// Sign-out here and the "Log Out"/"Sign Out" root labels all go to the same Sign_Out call.
    /// </summary>
    protected void btnSignOut_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Sign_Out();
    }

    /// <summary>
    /// Pops the menu stack the same way as btnBack_Click but queues no JSON. Select_Device_Click
    /// calls it with a null args object to leave the device list.
    /// </summary>
    protected void imgBack_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.imgBack_Click() Entered: Back button pressed"));
        pageMenu = new System.Collections.Generic.List<Global.MenuItem>((System.Collections.Generic.List<Global.MenuItem>)Session["Menu"]);

        int iCount = pageMenu.Count - 1;

        if (pageMenu.Count > 0)
        {
            pageMenu.RemoveAt(iCount);
            Session["Menu"] = new System.Collections.Generic.List<Global.MenuItem>(pageMenu);
        }

        if (pageMenu.Count == 0)
        {
            Load_Root_Menu();
        }

        UpdatePageItems();
    }

    /// <summary>
    /// Only writes a log entry; the page is not re-rendered here.
    /// </summary>
    protected void imgMedia_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.imgMedia_Click() Entered: Media button pressed"));
    }

    /// <summary>
    /// Opens the message menu only when the device has queued media or text messages. The page is
    /// re-rendered either way.
    /// </summary>
    protected void imgMessage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.imgMessage_Click() Entered: Message button pressed"));

        // Both queues of the page device's Global.MediaInfo entry are read directly, so that entry
        // and its queues must exist.
        if (Global.MediaInfo[pageDevice.DeviceID].MediaQueue.Count > 0 || Global.MediaInfo[pageDevice.DeviceID].TextQueue.Count > 0)
        {
            Load_Message_Menu();
        }

        UpdatePageItems();
    }

    /// <summary>
    /// Single entry point for menu item clicks. It saves the clicked control and the current scroll
    /// position, then dispatches on the top menu's MenuType.
    /// </summary>
    protected void Menu_Click(object sender, EventArgs e)
    {
        // Find out what control is Requesting Menu Items.  This event should path all events, using
        // the value in the TYPE switch-case to call up the appropriate Menu Click event for processing.
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Menu_Click() Entered:"));

        try
        {
            // A sender that is not a LinkButton, such as the ImageButton accepted by
            // Playlist_Browse_Click, throws on the cast. The empty catch then leaves the previous
            // ButtonSelected value in place.
            Session["ButtonSelected"] = (LinkButton)sender;
        }
        catch { };

        // The handlers reached from the switch read pageMenu without reloading it from Session, so
        // this load must happen before they run.
        pageMenu = new System.Collections.Generic.List<Global.MenuItem>((System.Collections.Generic.List<Global.MenuItem>)Session["Menu"]);
        int iCount = pageMenu.Count - 1;

        // The client's scroll position is stored on the menu entry being left, before the handler
        // may push a new one.
        if (jsonReturnList != null && jsonReturnList.ContainsKey("ScrollPosition"))
        {
            pageMenu[iCount].LastScrollPosition = jsonReturnList["ScrollPosition"];
        }

        // SEND_TEXT and TEXT_MESSAGE_LIST_MENU share one handler. Any MenuType not listed falls to
        // the default branch and the click does nothing.
        switch (pageMenu[iCount].MenuType)
        {
            case "ROOT_MENU":
                Root_Click(sender, e);
                break;

            case "DEVICE_LIST_MENU":
                Select_Device_Click(sender, e);
                break;

            case "DEVICE_INFO":
                Device_Info_Click(sender, e);
                break;

            case "MEDIA_TYPES_MENU":
                Media_Types_Click(sender, e);
                break;

            case "MEDIA_OPTIONS_MENU":
                Media_Options_Click(sender, e);
                break;

            case "MEDIA_BROWSE_MENU":
                Media_Browse_Click(sender, e);
                break;

            case "PLAYLIST_BROWSE_MENU":
                Playlist_Browse_Click(sender, e);
                break;

            case "MEDIA_BROWSE_BY_PAGE_MENU":
                Media_BrowseByPage_Click(sender, e);
                break;

            case "MEDIA_LIST_MENU":
                Media_List_Click(sender, e);
                break;

            case "SEND_URL":
                Go_Url_Click(sender, e);
                break;

            case "SEND_TEXT":
            case "TEXT_MESSAGE_LIST_MENU":
                Text_Message_Click(sender, e);
                break;

            case "VIEW_MESSAGE_MENU":
                View_Message_Click(sender, e);
                break;

            case "MEDIA_MESSAGE_LIST_MENU":
                Media_Message_Click(sender, e);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Maps the clicked button's ID to its label through the top menu's ButtonItems, then runs the
    /// action for that label. Device_Info_Click also routes here.
    /// </summary>
    protected void Root_Click(object sender, EventArgs e)
    {
        // Loops through the buttons for this level, looking for the sender values then
        // sets the appropriate menu to display.  This is the Root Menu.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        pageMenu = new System.Collections.Generic.List<Global.MenuItem>((System.Collections.Generic.List<Global.MenuItem>)Session["Menu"]);
        int iCount = pageMenu.Count - 1;
        Global.MenuItem objMenuItem = new Global.MenuItem();

        LinkButton objBtn = (LinkButton)sender;

        string strID = objBtn.ID;
        // The button ID must be a key of the top entry's ButtonItems; the label it returns, not
        // the ID, selects the action.
        string strButton = pageMenu[iCount].ButtonItems[strID];
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Root_Click() Entered:  Button={0}",
                                strButton));

        // Labels are compared in upper case, and several actions accept two spellings, such as
        // "PLAY MEDIA"/"SELECT_MEDIA" and "LOG OUT"/"SIGN OUT". A label with no case does nothing.
        switch (strButton.ToUpper())
        {
            case "SELECT DEVICE":
                Load_Device_List_Menu();
                break;

            case "PLAY MEDIA":
            case "SELECT_MEDIA":
                Load_Media_Types_Menu(true);
                break;

            case "REMOTE CONTROL":
                Load_Remote_Control_Page();
                break;

            case "SEND MESSAGE":
            case "MESSAGING":
                btnMessaging_Click(sender, e);
                break;

            case "DEVICE INFO":
            case "DEVICE INFORMATION":
                Load_Device_Info_Page();
                break;

            case "MEDIA STATUS":
                PreLoad_Media_Status_Items();
                break;

            case "LOG OUT":
            case "SIGN OUT":
                Sign_Out();
                break;
        }
    }

    /// <summary>
    /// Turns the clicked device button into the selected device, then returns to the previous menu.
    /// </summary>
    protected void Select_Device_Click(object sender, EventArgs e)
    {
        // Looks up the device selected from the device list and makes it the selected device.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Select_Device_Click() Entered: "));

        LinkButton objBtn = (LinkButton)sender;

        string strID = objBtn.ID;
        // Button IDs carry an "ID" prefix before the numeric device ID; "ID12" becomes byte 12.
        // Convert.ToByte throws on text that is not a number from 0 to 255.
        byte byDeviceID = System.Convert.ToByte(strID.Replace("ID", ""));

        // An ID not in the active device list only shows an error. pageSelectedDevice keeps its
        // previous value, and the steps below still run.
        if (!Global._alActiveDeviceList.ContainsKey(byDeviceID))
        {
            ErrMsg(string.Format("An error occurred while attempting to set up the selected device: {0}",
                byDeviceID), "");
        }
        else
        {
            pageSelectedDevice = Global._alActiveDeviceList[byDeviceID];
        }

        // The selected-device update and the back navigation run on both branches, so the device
        // list closes even after an error.
        UpdateSelectedDevice();

        imgBack_Click(sender, null);
    }

    /// <summary>
    /// Logs the click and hands it to Root_Click, which acts only on the labels it recognises.
    /// </summary>
    protected void Device_Info_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Device_Info_Click() Entered: "));
        // Root_Click acts on the labels it knows ("Media Status"); the other rows only show values.
        Root_Click(sender, e);
    }

    /// <summary>
    /// Sets the device's MediaType from the clicked label and opens the options menu for it. It can
    /// also open the URL page or ask the server to rebuild its media lists. pageMenu must already
    /// have been loaded by Menu_Click.
    /// </summary>
    protected void Media_Types_Click(object sender, EventArgs e)
    {
        // Loops through the buttons for this level, looking for the sender values then
        // sets the appropriate menu to display.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        LinkButton objBtn = (LinkButton)sender;
        string strID = objBtn.ID;
        int iCount = pageMenu.Count - 1;
        string strButton = pageMenu[iCount].ButtonItems[strID];
        string strRequestID = string.Empty;
        string strCommand = string.Empty;
        string strOutMediaLists = string.Empty;

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_Types_Click() Entered: Button={0}",
                                strButton));

        switch (strButton.ToUpper())
        {
            // Plural labels map to singular type codes, for example "MOVIES" to "MOVIE" and
            // "RECORDED TV" to "RECORDED_TV". The original label is what is passed on to the
            // options menu.
            case "MOVIES":
                Global.MediaInfo[pageDevice.DeviceID].MediaType = "MOVIE";
                Load_Media_List_Options_Menu(strButton);
                break;
            case "MUSIC":
                Global.MediaInfo[pageDevice.DeviceID].MediaType = "MUSIC";
                Load_Media_List_Options_Menu(strButton);
                break;
            case "PICTURES":
                Global.MediaInfo[pageDevice.DeviceID].MediaType = "PICTURE";
                Load_Media_List_Options_Menu(strButton);
                break;
            case "VIDEOS":
                Global.MediaInfo[pageDevice.DeviceID].MediaType = "VIDEO";
                Load_Media_List_Options_Menu(strButton);
                break;
            case "RECORDED TV":
                Global.MediaInfo[pageDevice.DeviceID].MediaType = "RECORDED_TV";
                Load_Media_List_Options_Menu(strButton);
                break;
            case "SEND URL":
                Display_GoURL_Page();
                break;
            // Sends the rebuild request and returns without waiting for or checking any reply.
            case "UPDATE MEDIA LISTS":
                strCommand = "UPDATE_MEDIA_LIST";
                strRequestID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                string strParams = string.Empty;

                // Format is "/selected:device/request/command:params". Example: selected device 3,
                // page device 5, request 9 gives "/3:5/9/UPDATE_MEDIA_LIST:", because strParams is
                // empty.
                strOutMediaLists = string.Format("/{0}:{1}/{2}/{3}:{4}",
                     pageSelectedDevice.DeviceID.ToString(),
                     pageDevice.DeviceID.ToString(),
                     strRequestID,
                     strCommand,
                     strParams);

                new CyteVio.ELSATRARequestHandlerOut(strOutMediaLists);

                break;
        }

        // CurrentMediaType is written only while it is unset. Later type choices in the same
        // session leave it unchanged.
        if (Session["CurrentMediaType"] == null)
            Session["CurrentMediaType"] = Global.MediaInfo[pageDevice.DeviceID].MediaType;
    }

    /// <summary>
    /// Turns the clicked option into a server command. The ButtonItems key whose value matches the
    /// label becomes the command, so button IDs double as command names.
    /// </summary>
    protected void Media_Options_Click(object sender, EventArgs e)
    {
        // Loops through the buttons for this level, looking for the sender values then
        // sets the appropriate menu to display.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        LinkButton objBtn = (LinkButton)sender;
        string strID = objBtn.ID;
        int iMenuCount = pageMenu.Count - 1;
        string strButton = pageMenu[iMenuCount].ButtonItems[strID];
        string strCommand = string.Empty;
        string strRequestID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_Options_Click(): Entered: Button={0}",
                                strButton));

        //
        // Send the appropriate command to the ELSATRA Server to load the next menu.
        //
        foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in
            pageMenu[iMenuCount].ButtonItems)
        {
            // Reverse lookup by label. If two keys share a label, the first one enumerated wins.
            // With no match, strCommand stays empty and goes to the browse preload below.
            if (strButton == kvp.Value)
            {
                strCommand = kvp.Key;
                break;
            }
        }

        // Commands containing "GET_" open the list menu at once with an empty search and skip the
        // server round trip.
        if (strCommand.Contains("GET_"))
        {
            Load_Media_List_Menu(String.Empty);
            return;
        }

        // The browse menu opens only when the preload got a non-empty list back. On timeout or an
        // empty list, the preload has already shown an error.
        if (PreLoad_Media_Browse_Items(strCommand, null))
        {
            Load_Media_Browse_Menu();
        }
    }

    /// <summary>
    /// Handles paged browse lists. "More..." loads the next page, and any other label is treated as
    /// a normal browse selection.
    /// </summary>
    protected void Media_BrowseByPage_Click(object sender, EventArgs e)
    {
        // Loops through the buttons for this level, looking for the sender values then
        // sets the appropriate menu to display.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        LinkButton objBtn = (LinkButton)sender;
        string strID = objBtn.ID;
        int iCount = pageMenu.Count - 1;
        string strButton = pageMenu[iCount].ButtonItems[strID];

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_BrowseByPage_Click(): Entered: Button={0}",
                                strButton));

        if (strButton.ToUpper() == "MORE...")
        {
            Load_Media_BrowseByPage_Menu();
        }
        else
        {
            Media_Browse_Click(sender, e);
        }
    }

    /// <summary>
    /// Loads the clicked playlist into the session and the selected-device media list. It then
    /// plays the list here when the selected device is this page's device, or queues it to the
    /// remote device otherwise.
    /// </summary>
    protected void Playlist_Browse_Click(object sender, EventArgs e)
    {
        // Loads the selected playlist and plays it on this device or sends it to the selected remote device.

        if (bTrace)
        {
            System.Reflection.MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})",
                mb.Name,
                (pageDevice != null) ? pageDevice.DeviceName : "null",
                (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.MediaInfoType objPlaylist = null;

        int iCount = pageMenu.Count - 1;

        string strID = "";

        // The ID can come from an ImageButton or a LinkButton. Any other sender type fails the
        // LinkButton cast.
        if (sender is ImageButton)
        {
            System.Web.UI.WebControls.ImageButton objImgBtn = (ImageButton)sender;
            strID = objImgBtn.ID;
        }
        else
        {
            LinkButton objBtn = (LinkButton)sender;
            string strRssId = strID = objBtn.ID;
            string strRssLabel = pageMenu[iCount].ButtonItems[strRssId];
        }

        // Only an ID found in the top menu's MediaItems is acted on. Otherwise the method just
        // re-renders the page.
        if (pageMenu[iCount].MediaItems.Keys.Contains<string>(strID))
        {
            objPlaylist = pageMenu[iCount].MediaItems[strID];

            Session["AudioPlaylistPath"] = objPlaylist.Path;
            // The playlist name is the file name with every "TYPE_" prefix for the current media
            // type removed. With type "music", the file "MUSIC_Party.xml" becomes "Party.xml".
            Global.MediaInfo[pageDevice.DeviceID].XmlPlaylistName = System.IO.Path.GetFileName(objPlaylist.Path).Replace(
                String.Format("{0}_", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper()), "");

            // The session path and the playlist name are both set before GetRSSPlaylist runs. The
            // playlist it returns is kept in the session.
            System.Collections.Generic.Dictionary<string, Global.MediaInfoType> MusicPlaylist = GetRSSPlaylist();
            Session["MusicPlaylist"] = MusicPlaylist;

            // The selected device's list is created if missing, then cleared and refilled in
            // playlist order, so earlier selections do not carry over.
            if (!pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
                pageMediaSelected[pageSelectedDevice.DeviceID] = new System.Collections.Generic.List<Global.MediaInfoType>();
            pageMediaSelected[pageSelectedDevice.DeviceID].Clear();

            foreach (System.Collections.Generic.KeyValuePair<string, Global.MediaInfoType> item in MusicPlaylist)
            {
                pageMediaSelected[pageSelectedDevice.DeviceID].Add(item.Value);
            }

            Session["MediaSelected"] = pageMediaSelected;

            // Local playback sends the playlist URL, player view "3", the media type and the
            // jPlayer playlist from index 0 as JSON.
            if (pageDevice.DeviceID.Equals(pageSelectedDevice.DeviceID))
            {
                GenerateJSONResponse("jp_Load", string.Format("{0}/{1}?cache={2}",
                    this.Page.ResolveUrl("~/playlists"),
                    System.IO.Path.GetFileName((string)Context.Session["AudioPlaylistPath"]),
                    Utility.Common.Generate.RandomAlphaNumeric(5)));
                GenerateJSONResponse("jp_SetPlayerView", "3");
                GenerateJSONResponse("jp_MediaType", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper());

                GenerateJPlayerPlaylist(0);
            }
            else // (This is a Remote Control device)
            {
                // Remote playback first sends STOP to the selected device, then sends one
                // PLAY_MEDIA_PATH per playlist item.
                string strCommand = "STOP";

                // Process the command currently displayed.
                string strRequestID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                string strCommandOut = string.Format("/{0}:{1}/{2}/{3}:{4}",
                    pageSelectedDevice.DeviceID.ToString(),
                    pageDevice.DeviceID.ToString(),
                    strRequestID,
                    strCommand,
                    string.Empty);
                new CyteVio.ELSATRARequestHandlerOut(strCommandOut);

                if (Session["RequestOutBucket"] == null) Session["RequestOutBucket"] = new System.Collections.Generic.List<string>();

                // QueuedCommands counts PLAY commands sent in this call. While it is above 20,
                // each item waits.
                QueuedCommands = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, Global.MediaInfoType> kvp in MusicPlaylist)
                {
                    int iTimeCount = 0;
                    // Waits up to 10 seconds, calling CheckResponseInBucket once a second. Nothing
                    // in this loop lowers QueuedCommands, so the wait relies on that call doing
                    // so.
                    while (QueuedCommands > 20 && iTimeCount < 10)
                    {
                        iTimeCount++;
                        System.Threading.Thread.Sleep(1000);
                        CheckResponseInBucket();
                    }
                    // If the count is still above 20 after ten tries, this item is not sent and
                    // the loop goes on to the next one.
                    if (iTimeCount < 10)
                    {
                        // The bucket receives the previous command string before the next is
                        // built. For two items it ends as [STOP, PLAY first], and the last PLAY
                        // sent is not added.
                        System.Collections.Generic.List<string> Bucket = new System.Collections.Generic.List<string>((System.Collections.Generic.List<string>)
                            Session["RequestOutBucket"]);
                        Bucket.Add(strCommandOut);
                        Session["RequestOutBucket"] = Bucket;

                        strCommand = "PLAY_MEDIA_PATH";
                        strRequestID = CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                        // Example: selected device 3, page device 5, request 21, item path "x.mp3"
                        // gives "/3:5/21/PLAY_MEDIA_PATH:x.mp3:", with a trailing colon after the
                        // path.
                        strCommandOut = string.Format("/{0}:{1}/{2}/{3}:{4}:",
                             pageSelectedDevice.DeviceID.ToString(),
                             pageDevice.DeviceID.ToString(),
                             strRequestID,
                             strCommand,
                             kvp.Value.Path);

                        new CyteVio.ELSATRARequestHandlerOut(strCommandOut);

                        QueuedCommands++;
                    }
                    // Every item adds a 100 ms pause, even when skipped, so a 50-item playlist
                    // holds the request at least 5 seconds.
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        // Runs on all paths, including when the clicked ID matched no playlist.
        UpdatePageItems();
    }

    #endregion
}
