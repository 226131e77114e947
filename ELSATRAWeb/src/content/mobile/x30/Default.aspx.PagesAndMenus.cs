/*
 * Builds the menus and content screens of a mobile device-control page: root commands, the device
 * list, device information, media types, media status, a send-URL form and a text-messaging view.
 * Menus are MenuItem objects kept as a stack in pageMenu, with the last entry being the current
 * screen. Each loader appends one item tagged with a MenuType and stores a copy of the list in
 * Session["Menu"] so a later request can restore it. Load_Root_Menu starts a new stack, while
 * Display_GoURL_Page and Load_Device_List_Menu first restore it from session and skip the push
 * when the top already has their type. Display methods fill tblContent or contentArea, wire link
 * buttons to Menu_Click, and most finish through UpdateNotificationBar or UpdatePageItems;
 * per-device media state and message queues come from Global.MediaInfo keyed by
 * pageDevice.DeviceID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Threading;
using System.Web.Services;
using System.Reflection;

public partial class MobileDevice30_Default : System.Web.UI.Page
{
    #region INTERFACE
    /// <summary>
    /// Shows six label/value rows for pageSelectedDevice in tblContent, then pushes a DEVICE_INFO
    /// entry onto the current pageMenu without first restoring it from session.
    /// </summary>
    protected void Display_Device_Info_old()
    {
        // Every method here opens with this guard, so the reflection lookup only runs when tracing
        // is on; it logs the method name plus pageDevice's name and ID, or "null" when pageDevice
        // is unset.
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        // Clearing first keeps a repeated call from stacking a second set of rows under the old
        // ones.
        tblContent.Rows.Clear();

        #region BUILD DEVICE ROW
        Global.MobileTableItem mtiDeviceID = new Global.MobileTableItem();
        // The rows describe pageSelectedDevice, the device chosen in the menus, which can differ
        // from pageDevice named in the trace line.
        mtiDeviceID.BuildTextOnlyRow("Device ID:", pageSelectedDevice.DeviceID.ToString());
        tblContent.Rows.Add(mtiDeviceID.TRItem);

        Global.MobileTableItem mtiDeviceNameRow = new Global.MobileTableItem();
        mtiDeviceNameRow.BuildTextOnlyRow("Device Name:", pageSelectedDevice.DeviceName);
        tblContent.Rows.Add(mtiDeviceNameRow.TRItem);

        Global.MobileTableItem mtitDeviceType = new Global.MobileTableItem();
        mtitDeviceType.BuildTextOnlyRow("Device Type:", pageSelectedDevice.DeviceType);
        tblContent.Rows.Add(mtitDeviceType.TRItem);

        Global.MobileTableItem mtiDeviceDescription = new Global.MobileTableItem();
        mtiDeviceDescription.BuildTextOnlyRow("Device Description:", pageSelectedDevice.DeviceDescription);
        tblContent.Rows.Add(mtiDeviceDescription.TRItem);

        Global.MobileTableItem mtiDeviceLocation = new Global.MobileTableItem();
        mtiDeviceLocation.BuildTextOnlyRow("Device Location:", pageSelectedDevice.DeviceLocation);
        tblContent.Rows.Add(mtiDeviceLocation.TRItem);

        Global.MobileTableItem mtiDeviceIP = new Global.MobileTableItem();
        mtiDeviceIP.BuildTextOnlyRow("Device IP:", pageSelectedDevice.DeviceIP);
        tblContent.Rows.Add(mtiDeviceIP.TRItem);

        #endregion

        Global.MenuItem infoItem = new Global.MenuItem();
        infoItem.MenuType = "DEVICE_INFO";
        pageMenu.Add(infoItem);
        // The session gets its own list, so later Add calls on pageMenu do not reach
        // Session["Menu"] until it is stored again; the MenuItem objects themselves are shared by
        // both lists.
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        UpdateNotificationBar();
    }

    /// <summary>
    /// Renders the media status of pageDevice as rows, adding the video or audio key/value stats
    /// when the type matches, and pushes a MEDIA_INFO menu entry.
    /// </summary>
    protected void Display_Media_Status_Page()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        tblContent.Rows.Clear();
        // Media State
        Global.MobileTableItem mtiMediaState = new Global.MobileTableItem();
        // Needs an entry in Global.MediaInfo for pageDevice.DeviceID; every row below reads the
        // same entry.
        mtiMediaState.BuildTextOnlyRow("Media State:", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.State);
        tblContent.Rows.Add(mtiMediaState.TRItem);

        // Media Type
        Global.MobileTableItem mtiMediaType = new Global.MobileTableItem();
        mtiMediaType.BuildTextOnlyRow("Media Type:", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Type);
        tblContent.Rows.Add(mtiMediaType.TRItem);

        // Media Position
        Global.MobileTableItem mtiMediaPosition = new Global.MobileTableItem();
        // Position and Volume are the only rows built with a link button, and both route their
        // clicks to Menu_Click.
        mtiMediaPosition.BuildTextAndLinkRow("Media Position:", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Position);
        mtiMediaPosition.LinkButtonItem.Click += new EventHandler(Menu_Click);
        tblContent.Rows.Add(mtiMediaPosition.TRItem);

        // Media Volume
        Global.MobileTableItem mtiMediaVol = new Global.MobileTableItem();
        mtiMediaVol.BuildTextAndLinkRow("Media Volume:", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Volume);
        mtiMediaVol.LinkButtonItem.Click += new EventHandler(Menu_Click);
        tblContent.Rows.Add(mtiMediaVol.TRItem);

        // Media Control KV Pairs      
        if (Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Type == "Video")
        {
            // Build a KV Pair with the Video Control stats
            foreach (KeyValuePair<string, string> pair in Global.MediaInfo[pageDevice.DeviceID].MediaStatus.VideoPair)
            {
                // Each pair becomes one row, so a pair ("A", "1") shows label "A: " and value "1";
                // the Type comparisons above are case-sensitive, and any other type gets only the
                // four fixed rows.
                Global.MobileTableItem mtiMediaStr = new Global.MobileTableItem();
                mtiMediaStr.BuildTextOnlyRow(string.Format("{0}: ", pair.Key), string.Format("{0}", pair.Value));
                tblContent.Rows.Add(mtiMediaStr.TRItem);
            }
        }
        else if (Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Type == "Audio")
        {
            // Build a KV Pair with the Audio Control stats
            foreach (KeyValuePair<string, string> pair in Global.MediaInfo[pageDevice.DeviceID].MediaStatus.AudioPair)
            {
                Global.MobileTableItem mtiMediaStr = new Global.MobileTableItem();
                mtiMediaStr.BuildTextOnlyRow(string.Format("{0}: ", pair.Key), string.Format("{0}", pair.Value));
                tblContent.Rows.Add(mtiMediaStr.TRItem);
            }
        }
        // Pushes onto pageMenu as it stands, so pageMenu must already hold the current stack when
        // this runs.
        Global.MenuItem infoItem = new Global.MenuItem();
        infoItem.MenuType = "MEDIA_INFO";
        pageMenu.Add(infoItem);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        UpdateNotificationBar();
    }

    /* Build the GO URL Page */
    protected void Display_GoURL_Page()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Restores the stack from session; Session["Menu"] must hold a non-empty list, since a
        // null value makes the List constructor throw and an empty one makes pageMenu[last] index
        // -1.
        pageMenu = new List<Global.MenuItem>((List<Global.MenuItem>)Session["Menu"]);
        int last = pageMenu.Count - 1;

        // This page draws into contentArea, not tblContent, building a div holding a prompt
        // paragraph and an input row.
        contentArea.Controls.Clear();
        #region constructionsite

        HtmlGenericControl divGoUrl = new HtmlGenericControl("div");
        divGoUrl.Attributes.Add("class", "contentFull");
        
        HtmlGenericControl brGoUrl = new HtmlGenericControl("br");
        divGoUrl.Controls.Add(brGoUrl);

        HtmlGenericControl pNoteURL = new HtmlGenericControl("p");
        pNoteURL.InnerText = "Enter the URL to send to the selected device:";
        pNoteURL.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
        pNoteURL.Style.Add(HtmlTextWriterStyle.MarginBottom, "3px");
        pNoteURL.Style.Add(HtmlTextWriterStyle.MarginLeft, "20px");
        divGoUrl.Controls.Add(pNoteURL);

        HtmlGenericControl divInputField = new HtmlGenericControl("div");
        divInputField.Attributes.Add("class", "inputField");
        // The display value "table" lays the div out as a table so the text box span and the Send
        // span share one line.
        divInputField.Style[HtmlTextWriterStyle.Display] = "table";

        HtmlGenericControl spnInputTxt = new HtmlGenericControl("span");
        TextBox txtInput = new TextBox();
        txtInput.ID = "txtGoUrl";
        txtInput.Style.Add(HtmlTextWriterStyle.Width, "90%");
        // The box starts with the scheme prefix, and the onfocus select lets the first keystroke
        // replace the whole value.
        txtInput.Text = "http://";
        txtInput.Attributes.Add("onfocus", "this.select();");
        spnInputTxt.Controls.Add(txtInput);
        divInputField.Controls.Add(spnInputTxt);

        HtmlGenericControl spnInputBtn = new HtmlGenericControl("span");
        LinkButton btnInput = new LinkButton();
        // The button ID comes from the text box ID, giving "BTN_txtGoUrl", which lets Menu_Click
        // tell this Send button apart from other buttons.
        btnInput.ID = string.Format("BTN_{0}", "txtGoUrl");
        btnInput.Text = string.Format("{0}", "Send");
        btnInput.Style.Add(HtmlTextWriterStyle.Margin, "5px");
        // As with any dynamically added control, the click only reaches Menu_Click if the button
        // is rebuilt with the same ID on the postback.
        btnInput.Click += new EventHandler(Menu_Click);
        spnInputBtn.Controls.Add(btnInput);
        divInputField.Controls.Add(spnInputBtn);

        divGoUrl.Controls.Add(divInputField);
        contentArea.Controls.Add(divGoUrl);
        #endregion

        // Guards against pushing twice when the page is redrawn: a stack [ROOT_MENU,
        // MEDIA_TYPES_MENU, SEND_URL] stays at three entries on a second call.
        if (pageMenu[last].MenuType != "SEND_URL")
        {
            Global.MenuItem inputField = new Global.MenuItem();
            inputField.MenuType = "SEND_URL";
            pageMenu.Add(inputField);
            Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        }
        UpdateNotificationBar();
    }

    /* Returns a message if one is available and not viewed */
    private Global.MobileTextMessagePane GetUnviewedMessage()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Works on a copy of the device's queue, so a null queue behaves the same as an empty one
        // and the method returns null.
        List<Global.MobileTextMessagePane> _MsgList;
        if (Global.MediaInfo[pageDevice.DeviceID].TextQueue != null)
            _MsgList = new List<Global.MobileTextMessagePane>(Global.MediaInfo[pageDevice.DeviceID].TextQueue);
        else
            _MsgList = new List<Global.MobileTextMessagePane>();
        // Scans in queue order, so the oldest unviewed message wins when several are waiting.
        for (int i = 0; i < _MsgList.Count; i++)
        {
            // The returned pane is the same object held in the queue, so setting its wasViewed
            // flag also changes the queued entry.
            if (_MsgList[i].wasViewed == false) { return _MsgList[i]; }
        }
        return null;    // There is no unviewed msg
    }

    /* Build a "message composition page" from all outgoing and incoming messages for the dest device */
    protected void Display_Text_Message_Page(byte addresseeID)
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Copies the queue so it can be written back whole below; a null queue becomes an empty
        // list here.
        List<Global.MobileTextMessagePane> _MsgList;
        if (Global.MediaInfo[pageDevice.DeviceID].TextQueue != null)
            _MsgList = new List<Global.MobileTextMessagePane>(Global.MediaInfo[pageDevice.DeviceID].TextQueue);
        else
            _MsgList = new List<Global.MobileTextMessagePane>();

        contentArea.Controls.Clear();
        // The header is added to contentArea after the clear and before the message list, so it
        // sits above the conversation.
        CreateMediaContentHeader("Messaging", pageSelectedDevice.DeviceName);
        HtmlGenericControl container = new HtmlGenericControl("div");
        container.Attributes.Add("class", "messaging");
        HtmlGenericControl containerItem = new HtmlGenericControl("ul");

        for (int i = 0; i < _MsgList.Count; i++)
        {
            // Matches on OriginatorID only, so outgoing and incoming messages stored under the
            // addressee's ID appear together in queue order.
            if (_MsgList[i].OriginatorID == addresseeID)
            {
                HtmlGenericControl msgList = new HtmlGenericControl("li");
                // The class decides which side of the conversation the item is styled as,
                // "outgoing" or "incoming".
                if (_MsgList[i].isOutgoing == true) msgList.Attributes.Add("class", "outgoing");
                else if (_MsgList[i].isOutgoing == false) msgList.Attributes.Add("class", "incoming");
                // InnerText HTML-encodes the text, so markup inside a message shows as literal
                // characters.
                msgList.InnerText = _MsgList[i].MessageBox.Text;
                containerItem.Controls.Add(msgList);
                // Marks each shown message as viewed, so GetUnviewedMessage stops returning it.
                _MsgList[i].wasViewed = true;
            }
        }
        // Writes the copied list back, so a queue that was null is now an empty list; the panes
        // are the same objects, now flagged as viewed.
        Global.MediaInfo[pageDevice.DeviceID].TextQueue = _MsgList;
        container.Controls.Add(containerItem);
        contentArea.Controls.Add(container);

        // Finishes by sending the JSON flags that switch the client into messaging mode and
        // refresh the notification bar.
        Display_Send_Text_Page();
    }

    protected void Display_Text_Message_Page_old(byte addresseeID)
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        List<Global.MobileTextMessagePane> _MsgList;
        if (Global.MediaInfo[pageDevice.DeviceID].TextQueue != null)
            _MsgList = new List<Global.MobileTextMessagePane>(Global.MediaInfo[pageDevice.DeviceID].TextQueue);
        else
            _MsgList = new List<Global.MobileTextMessagePane>();
        #region FILL TABLE

        // Each matching message's own TRItem goes into a nested fixed-layout, full-width,
        // word-wrapping table placed in a single-cell row, so long text wraps inside the screen
        // width.
        tblContent.Rows.Clear();
        for (int i = 0; i < _MsgList.Count; i++)
        {
            if (_MsgList[i].OriginatorID == addresseeID)
            {
                Table tblRow = new Table();
                tblRow.Style.Add("table-layout", "fixed");
                tblRow.Style.Add("width", "100%");
                tblRow.Style.Add("word-wrap", "break-word");
                // Unlike the newer method, this version neither changes wasViewed nor writes the
                // queue back.
                tblRow.Rows.Add(_MsgList[i].TRItem);
                TableRow newRow = new TableRow();
                TableCell cell = new TableCell();
                cell.Controls.Add(tblRow);
                newRow.Controls.Add(cell);
                tblContent.Rows.Add(newRow);
            }
        }
        #endregion
        Display_Send_Text_Page();
    }

    protected void Display_Send_Text_Page()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }

        // A request with no event source also takes this branch, because a null parameter is not
        // equal to "UpdateTimer".
        if (Request.Params.Get(postEventSourceID) != "UpdateTimer")
        // Reset text window to all CSS styling
        {
            GenerateJSONResponse("ShowMessaging", "True");
        }
        else
        // Maintain previous text window CSS styling
        {
            GenerateJSONResponse("ShowMessaging", "Reset");
        }
        // This is to prevent changing CSS for textarea to Absolute Footer   
        GenerateJSONResponse("ShowFooter", "False");
        // Sends no menu push; the calling page has already set up its content.
        UpdateNotificationBar();
    }

    protected void Load_Root_Menu()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): selectedDeviceID={0}", pageSelectedDevice.DeviceID.ToString()));
        // Starts a fresh stack, so the root menu is always its only and bottom entry, and earlier
        // navigation is dropped.
        pageMenu = new List<Global.MenuItem>();
        
        // The command names come from the "Command" column of the iPhoneCommands table; each name
        // is checked against the device type below.
        ArrayList alMenuItems = Global.DBlink.GetColumnData("iPhoneCommands", "Command");
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): alMenuItems={0} items", alMenuItems.Count));

        // The three dictionaries share the same four keys; a database command missing from
        // dictCmdText is skipped, so only these four can appear, plus Sign Out.
        Dictionary<string, string> dictCmdText = new Dictionary<string, string>();
        Dictionary<string, string> dictCmdImageUrl = new Dictionary<string, string>();
        Dictionary<string, string> dictCmdDescription = new Dictionary<string, string>();
        dictCmdText.Add("Play Media", "Play Media");
        dictCmdText.Add("Send Message", "Messaging");
        dictCmdText.Add("Remote Control", "Remote Control");
        dictCmdText.Add("Device Info", "Device Information");
        dictCmdImageUrl.Add("Play Media", "images/ELSATRA-Main-Media-60x60.png");
        dictCmdImageUrl.Add("Send Message", "images/ELSATRA-Message-Icon-60x60.png");
        dictCmdImageUrl.Add("Remote Control", "images/ELSATRA-Remote-Control-60x60.png");
        dictCmdImageUrl.Add("Device Info", "images/ELSATRA-Button-info-60x60.png");
        dictCmdDescription.Add("Play Media", "Movies, Music, Pictures, Videos, and Recorded TV");
        dictCmdDescription.Add("Send Message", "Send text messages or view inbox messages");
        dictCmdDescription.Add("Remote Control", "emotely control Windows Media Center or XBOX 360");
        dictCmdDescription.Add("Device Info", "Get device information and media status");
        // A null device type falls back to "Web Controller", and the XBOX360 type is mapped to
        // "Media Center", so both share the commands listed for Media Center.
        string strDeviceType = pageSelectedDevice.DeviceType ?? "Web Controller";
        if (strDeviceType.ToUpper() == "XBOX360") strDeviceType = "Media Center";
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strDeviceType={0}", strDeviceType));
        Global.MenuItem mainRoot = new Global.MenuItem();
        // Button keys take the form ROOT_MENU_<index>, starting at 1000.
        int iBtnIdx = 1000;
        if (strDeviceType != null)
        {
            foreach (string strCommand in alMenuItems)
            {
                if (dictCmdText.ContainsKey(strCommand)) 
                {
                    Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0}", strCommand));
                    // Each command's "Menu" field holds the device types it applies to; the match
                    // is a case-insensitive substring test, so a field "Media Center, Web
                    // Controller" accepts both types.
                    string strMenuOptions = Global.DBlink.GetFieldData("iPhoneCommands", "Menu", strCommand, "Command");
                    if (strMenuOptions.ToUpper().Contains(strDeviceType.ToUpper()))
                    {
                        string strCmd = string.Format("{0}_{1}", "ROOT_MENU", iBtnIdx);
                        mainRoot.ButtonItems.Add(strCmd, dictCmdText[strCommand]);
                        mainRoot.ButtonImg.Add(strCmd, dictCmdImageUrl[strCommand]);
                        mainRoot.ButtonDesc.Add(strCmd, dictCmdDescription[strCommand]);
                        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0} added to MENU", dictCmdText[strCommand]));
                    }
                }
                // The index advances for every database command, shown or not, so a key marks the
                // command's position in the column; with five commands where only the first and
                // fourth match, the keys are ROOT_MENU_1000 and ROOT_MENU_1003.
                iBtnIdx++;
            }
            // Sign Out takes the next index after the loop, which is 1000 plus the number of
            // database commands, for example ROOT_MENU_1005 after five.
            string strSignOutCmd = string.Format("{0}_{1}", "ROOT_MENU", iBtnIdx);
            mainRoot.ButtonItems.Add(strSignOutCmd, "Sign Out");
            mainRoot.ButtonImg.Add(strSignOutCmd, "images/ELSATRA-Lock-60x60.png");
            mainRoot.ButtonDesc.Add(strSignOutCmd, "Securely disconnect the Selected Device");
            Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0} added to MENU", "Log Out"));
            mainRoot.MenuType = "ROOT_MENU";
            pageMenu.Add(mainRoot);
            // Stores only the root menu and renders nothing, so the caller must draw the page
            // itself.
            Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        }
    }

    /// <summary>
    /// Older root menu builder: it shows every command whose Menu field matches the device type,
    /// uses the raw command name as the label, and sets no images or descriptions.
    /// </summary>
    protected void Load_Root_Menu_old()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): selectedDeviceID={0}", pageSelectedDevice.DeviceID.ToString()));
        ArrayList alMenuItems = Global.DBlink.GetColumnData("iPhoneCommands", "Command");
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): alMenuItems={0} items", alMenuItems.Count));
        string strDeviceType = pageSelectedDevice.DeviceType ?? "Web Controller";
        if (strDeviceType.ToUpper() == "XBOX360") strDeviceType = "Media Center";
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strDeviceType={0}", strDeviceType));
        Global.MenuItem mainRoot = new Global.MenuItem();
        // Empties the existing list in place instead of replacing it, so pageMenu must already be
        // non-null.
        pageMenu.Clear();
        int iBtnIdx = 1000;
        if (strDeviceType != null)
        {
            foreach (string strCommand in alMenuItems)
            {
                Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0}", strCommand));
                string strMenuOptions = Global.DBlink.GetFieldData("iPhoneCommands", "Menu", strCommand, "Command");
                if (strMenuOptions.ToUpper().Contains(strDeviceType.ToUpper()))
                {
                    string strCmd = string.Format("{0}_{1}", "ROOT_MENU", iBtnIdx);
                    mainRoot.ButtonItems.Add(strCmd, strCommand);
                    Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0} added to MENU", strCommand));
                }
                iBtnIdx++;
            }
            string strSignOutCmd = string.Format("{0}_{1}", "ROOT_MENU", iBtnIdx);
            // The closing entry here is labelled "Log Out" and follows the same index rule as the
            // newer method.
            mainRoot.ButtonItems.Add(strSignOutCmd, "Log Out");
            Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strCommand={0} added to MENU", "Log Out"));
            mainRoot.MenuType = "ROOT_MENU";
            pageMenu.Add(mainRoot);
            Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        }
    }

    protected void Load_Device_List_Menu()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        // Restores the stack from session, with the same non-null, non-empty precondition as the
        // send-URL page.
        pageMenu = new List<Global.MenuItem>((List<Global.MenuItem>)Session["Menu"]);
        int last = pageMenu.Count - 1;
        // If the device list is already on top, the page is only redrawn, so repeated calls do not
        // stack duplicate lists.
        if (pageMenu[last].MenuType.Equals("DEVICE_LIST_MENU"))
        {
            UpdatePageItems();
            return;
        }
        Global.MenuItem deviceList = new Global.MenuItem();
        // Copying into a SortedDictionary orders the buttons by ascending byte device ID.
        SortedDictionary<byte, Global.DeviceStructure> sortedDevices =
            new SortedDictionary<byte, Global.DeviceStructure>(Global._alActiveDeviceList);
        foreach (Global.DeviceStructure device in sortedDevices.Values)
        {
            // Button keys are "ID" followed by the device ID, for example "ID5", so the chosen
            // device can be read back from the key.
            string strDevice = string.Format("ID{0}", device.DeviceID.ToString());
            // Skips ID 0 and any device whose name upper-cases to the web server's name;
            // DeviceName and DeviceType must be non-null because ToUpper is called on them.
            if (!device.DeviceID.Equals((byte)0) && !device.DeviceName.ToUpper().Equals("ELSATRA WEB SERVER"))
            {
                // Web controllers are labelled by user name and ID, for example "user (5)"; every
                // other type uses DeviceFriendlyName.
                if (device.DeviceType.ToUpper().Equals("WEB CONTROLLER") && !device.DeviceName.ToUpper().Equals("ELSATRA WEB SERVER"))
                {
                    deviceList.ButtonItems.Add(strDevice, string.Format("{0} ({1})", device.UserName.ToString(), device.DeviceID.ToString()));
                }
                else
                {
                    deviceList.ButtonItems.Add(strDevice, string.Format("{0}", device.DeviceFriendlyName));
                }
                string strBtnDescValue = string.Empty;
                // Type comparisons are on upper-cased strings; any type not matched below gets the
                // generic user icon and description.
                if (device.DeviceType.ToUpper() == "XBOX360")
                {
                    strBtnDescValue = string.Format("Microsoft Xbox 360 Client Device");
                    deviceList.ButtonImg.Add(strDevice, "images/xbox360-60x60.png");
                }
                else if (device.DeviceType.ToUpper() == "MEDIA CENTER")
                {
                    deviceList.ButtonImg.Add(strDevice, "images/ELSATRA-Media-Center-PC2-60x6.png");
                    strBtnDescValue = string.Format("Windows 7 Media Center Client Device");
                }
                else if (device.DeviceType.ToUpper() == "SERVER")
                {
                    deviceList.ButtonImg.Add(strDevice, "images/ELSATRA-symbol-60x60.png");
                    strBtnDescValue = string.Format("ELSATRA Server device");
                }
                else if (device.DeviceType.ToUpper() == "WEB CONTROLLER" && device.DeviceName.ToUpper() == "ELSATRA WEB SERVER")
                {
                    deviceList.ButtonImg.Add(strDevice, "images/ELSATRA-symbol-60x60.png");
                    strBtnDescValue = string.Format("ELSATRA Web Server device");
                }
                else
                {
                    deviceList.ButtonImg.Add(strDevice, "images/ELSATRA-User-Icon-3d3-60x.png");
                    strBtnDescValue = string.Format("ELSATRA User Device");
                }
                // Every listed device gets exactly one entry in each of ButtonItems, ButtonImg and
                // ButtonDesc under the same key.
                deviceList.ButtonDesc.Add(strDevice, strBtnDescValue);
            }
        }
        deviceList.MenuType = "DEVICE_LIST_MENU";
        pageMenu.Add(deviceList);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        UpdatePageItems();
    }

    /* Loads the ID, name, type, description, location and IP of the selected device */
    protected void Load_Device_Info_Page()
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): selectedDeviceID={0}", pageSelectedDevice.DeviceID.ToString()));
        // Each label becomes a button's text and its value becomes that button's description, so
        // the device fields show as a menu instead of table rows.
        Dictionary<string, string> dictDeviceInfo = new Dictionary<string, string>();
        dictDeviceInfo.Add("Device ID:", pageSelectedDevice.DeviceID.ToString());
        dictDeviceInfo.Add("Device Name:", pageSelectedDevice.DeviceName);
        dictDeviceInfo.Add("Device Type:", pageSelectedDevice.DeviceType);
        dictDeviceInfo.Add("Device Description:", pageSelectedDevice.DeviceDescription);
        dictDeviceInfo.Add("Device Location:", pageSelectedDevice.DeviceLocation);
        dictDeviceInfo.Add("Device IP:", pageSelectedDevice.DeviceIP);
        // The root menu's "Device Information" promises the media status too (Root_Click runs it).
        dictDeviceInfo.Add("Media Status", "State, type, position and volume of the media playing");
        string strDeviceType = pageSelectedDevice.DeviceType ?? "Web Controller";
        if (strDeviceType.ToUpper() == "XBOX360") strDeviceType = "Media Center";
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Root_Menu(): strDeviceType={0}", strDeviceType));
        Global.MenuItem mainRoot = new Global.MenuItem();
        // Keys run DEVICE_INFO_1000 to DEVICE_INFO_1006, one for each of the seven entries.
        int iBtnIdx = 1000;
        if (strDeviceType != null)
        {
            foreach (KeyValuePair<string, string> info in dictDeviceInfo)
            {               
                string strKey = string.Format("{0}_{1}", "DEVICE_INFO", iBtnIdx);
                mainRoot.ButtonItems.Add(strKey, info.Key);
                mainRoot.ButtonDesc.Add(strKey, info.Value);
                iBtnIdx++;
            }
            mainRoot.MenuType = "DEVICE_INFO";
            // Pushes onto pageMenu as it stands, without restoring it from session first, and then
            // redraws the page.
            pageMenu.Add(mainRoot);
            Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        }
        UpdatePageItems();
    }

    /// <summary>
    /// Builds a fixed seven-entry media menu; bUpdate chooses whether the page is redrawn at once
    /// or left for the caller to draw.
    /// </summary>
    protected void Load_Media_Types_Menu(bool bUpdate)
    {
        if (bTrace)
        {
            MethodBase currentMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", currentMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", (pageDevice != null) ? pageDevice.DeviceID.ToString() : "null"));
        }
        Global.MenuItem mediaTypes = new Global.MenuItem();
        // Each name here must also be a key in both dictionaries below, or the lookups in the loop
        // throw.
        string[] mediaList = { "Movies", "Music", "Pictures", "Videos", "Recorded TV", "Send URL", "Update Media Lists" };
        Dictionary<string, string> dictCmdImageUrl = new Dictionary<string, string>();
        Dictionary<string, string> dictCmdDescription = new Dictionary<string, string>();

        dictCmdImageUrl.Add("Movies", "images/ELSATRA-3D-Movies-Icon-60x60.png");
        dictCmdImageUrl.Add("Music", "images/ELSATRA-Music-Icon-60x60.png");
        dictCmdImageUrl.Add("Pictures", "images/ELSATRA-Pictures-Icon-60x60.png");
        dictCmdImageUrl.Add("Videos", "images/ELSATRA-Videos-60x60.png");
        dictCmdImageUrl.Add("Recorded TV", "images/ELSATRA-RecTV-60x60.png");
        dictCmdImageUrl.Add("Send URL", "images/internet-60x60.jpg");
        dictCmdImageUrl.Add("Update Media Lists", "images/ELSATRA-Button-refresh-60x.png");
        dictCmdDescription.Add("Movies", "Watch movies stored in your movie library");
        dictCmdDescription.Add("Music", "Listen to songs or create music playlists");
        dictCmdDescription.Add("Pictures", "View or send pictures and photos to the selelected device");
        dictCmdDescription.Add("Videos", "Watch or play home video recordings");
        dictCmdDescription.Add("Recorded TV", "Play recorded TV content");
        dictCmdDescription.Add("Send URL", "Send a link to a device for playback");
        dictCmdDescription.Add("Update Media Lists", "Get device information and media status");

        int iBtnIdx = 1000;
        foreach (string mediaType in mediaList)
        {
            // Keys follow list order, so "Movies" is MEDIA_TYPES_1000 and "Send URL" is
            // MEDIA_TYPES_1005.
            string strKey = string.Format("{0}_{1}", "MEDIA_TYPES", iBtnIdx);
            mediaTypes.ButtonItems.Add(strKey, mediaType);
            mediaTypes.ButtonImg.Add(strKey, dictCmdImageUrl[mediaType]);
            mediaTypes.ButtonDesc.Add(strKey, dictCmdDescription[mediaType]);
            Global.LogEntry.Write(string.Format("MobileDevice_Default.Load_Media_Types_Menu(): strCommand={0} added to MENU", mediaType));
            iBtnIdx++;
        }
        mediaTypes.MenuType = "MEDIA_TYPES_MENU";
        pageMenu.Add(mediaTypes);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        // When bUpdate is false, the menu is pushed and saved to session but not drawn.
        if (bUpdate)
        {
            UpdatePageItems();
        }
    }
    #endregion
}
