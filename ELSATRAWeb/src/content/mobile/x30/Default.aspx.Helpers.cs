using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using CyteVio;
using static Global;
using MenuItem = Global.MenuItem;

/// <summary>
/// Members of the mobile controller page that the other parts of the class call: the JSON reply to
/// the page script, tracing, the media menus, messages, remote pad and sign out.
/// </summary>
public partial class MobileDevice30_Default : System.Web.UI.Page
{
    public const string TEXT_MESSAGE_COMMAND = "TEXT_MESSAGE";

    private bool bTrace = false;
    private bool bSetBtnDefaults = true;
    private Dictionary<string, string> jsonResponseList = new Dictionary<string, string>();
    private List<Dictionary<string, string>> jPlayerMediaItemList = new List<Dictionary<string, string>>();
    private Dictionary<byte, bool> pageDeviceConnectNotifyFlags = new Dictionary<byte, bool>();

    /// <summary>
    /// A copy of Global.ActiveStreams, so callers may remove streams while they walk it.
    /// </summary>
    private Dictionary<int, StreamType> activeStreams
    {
        get { lock (Global._BigLock) return new Dictionary<int, StreamType>(Global.ActiveStreams); }
    }

    private new void Trace(string message)
    {
        Global.TraceLog.Write(message);
    }

    /// <summary>
    /// Sets (or replaces) one command of the JSON sent to the page script in JSCommand.
    /// </summary>
    protected void GenerateJSONResponse(string key, string value)
    {
        jsonResponseList[key] = value;
    }

    protected void ErrMsg(string userText, string logText)
    {
        if (!string.IsNullOrEmpty(logText))
            LogEntry.Write(logText);
        GenerateJSONResponse("ErrMsg", userText);
    }

    protected string GetTextControlValue(string id, Control container)
    {
        TextBox textBox = container.FindControl(id) as TextBox;
        return textBox != null ? textBox.Text : string.Empty;
    }

    /* Media menus ***********************************************************************************/

    private Dictionary<string, MediaInfoType> GetMediaTypeList(string mediaType)
    {
        switch (mediaType)
        {
            case "MOVIE": return Global._movieList;
            case "MUSIC": return Global._musicList;
            case "PICTURE": return Global._pictureList;
            case "VIDEO": return Global._videoList;
            case "RECORDED_TV": return Global._recordedTVList;
            default: return new Dictionary<string, MediaInfoType>();
        }
    }

    /// <summary>
    /// Drops a media list on top of the menu stack, so a new sort or search replaces it.
    /// </summary>
    private void PopMediaMenu()
    {
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        string[] mediaMenus = { "MEDIA_BROWSE_MENU", "MEDIA_BROWSE_BY_PAGE_MENU", "MEDIA_LIST_MENU", "PLAYLIST_BROWSE_MENU" };
        while (pageMenu.Count > 1 && mediaMenus.Contains(pageMenu[pageMenu.Count - 1].MenuType))
            pageMenu.RemoveAt(pageMenu.Count - 1);
    }

    private void PushMenu(MenuItem menu)
    {
        menu.MenuChanged = true;
        pageMenu.Add(menu);
        Session["Menu"] = new List<MenuItem>(pageMenu);
        UpdatePageItems();
    }

    /// <summary>
    /// The ways to list one media type. Button keys are the protocol commands.
    /// </summary>
    protected void Load_Media_List_Options_Menu(string label)
    {
        MenuItem options = new MenuItem();
        string mediaType = Global.MediaInfo[pageDevice.DeviceID].MediaType;
        string[,] sorts;
        switch (mediaType)
        {
            case "MOVIE": sorts = new string[,] { { "Title", "GET_MOVIE_LIST" }, { "Genre", "BROWSE_MOVIE_BY_GENRE" }, { "Folder", "BROWSE_MOVIE_LIST" } }; break;
            case "MUSIC": sorts = new string[,] { { "Song", "GET_MUSIC_LIST" }, { "Folder", "BROWSE_MUSIC_LIST" } }; break;
            case "PICTURE": sorts = new string[,] { { "Picture", "GET_PICTURE_LIST" }, { "Folder", "BROWSE_PICTURE_LIST" } }; break;
            case "VIDEO": sorts = new string[,] { { "Video", "GET_VIDEO_LIST" }, { "Folder", "BROWSE_VIDEO_LIST" } }; break;
            default: sorts = new string[,] { { "Recording", "GET_RECORDED_TV_LIST" }, { "Folder", "BROWSE_RECORDED_TV_LIST" } }; break;
        }
        for (int i = 0; i < sorts.GetLength(0); i++)
        {
            options.ButtonItems.Add(sorts[i, 1], string.Format("By {0}", sorts[i, 0]));
            options.ButtonDesc.Add(sorts[i, 1], string.Format("{0} listed by {1}", label, sorts[i, 0].ToLower()));
        }
        options.MenuType = "MEDIA_OPTIONS_MENU";
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        PushMenu(options);
    }

    /// <summary>
    /// Runs a sort command of the sort bar: a full list, the playlists, or a browse on the server.
    /// </summary>
    protected void Load_Media_Menu(string sortCommand)
    {
        if (sortCommand.StartsWith("GET_"))
            Load_Media_List_Menu(string.Empty);
        else if (sortCommand == "LIST_PLAYLIST")
            Load_Media_Playlist_Menu(string.Empty);
        else if (PreLoad_Media_Browse_Items(sortCommand, null))
        {
            PopMediaMenu();
            Session["Menu"] = new List<MenuItem>(pageMenu);
            Load_Media_Browse_Menu();
        }
        else
            UpdatePageItems();
    }

    /// <summary>
    /// The full list of the current media type from the server's catalogue, filtered by a search text.
    /// </summary>
    protected void Load_Media_List_Menu(string search)
    {
        MenuItem list = new MenuItem();
        foreach (KeyValuePair<string, MediaInfoType> kvp in GetMediaTypeList(Global.MediaInfo[pageDevice.DeviceID].MediaType))
        {
            if (string.IsNullOrEmpty(search) || (kvp.Value.DisplayName ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                list.ButtonItems.Add(kvp.Key, kvp.Value.DisplayName);
                list.MediaItems.Add(kvp.Key, kvp.Value);
            }
        }
        if (list.ButtonItems.Count == 0)
            ErrMsg(string.IsNullOrEmpty(search) ? "There are no items to display." : string.Format("No items match \"{0}\".", search), "");
        list.MenuType = "MEDIA_LIST_MENU";
        PopMediaMenu();
        PushMenu(list);
    }

    /// <summary>
    /// The browse reply in MediaInfo[device].MediaList. Pictures come MAX_IMAGE_PER_PAGE a page.
    /// </summary>
    protected void Load_Media_Browse_Menu()
    {
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        if (Global.MediaInfo[pageDevice.DeviceID].MediaType == "PICTURE"
            && Global.MediaInfo[pageDevice.DeviceID].MediaList.Count > MAX_IMAGE_PER_PAGE)
            PushMenu(GetMediaPage(0));
        else
        {
            MenuItem browse = new MenuItem();
            foreach (KeyValuePair<string, MediaInfoType> kvp in Global.MediaInfo[pageDevice.DeviceID].MediaList)
            {
                browse.ButtonItems.Add(kvp.Key, kvp.Value.DisplayName);
                browse.MediaItems.Add(kvp.Key, kvp.Value);
            }
            browse.MenuType = "MEDIA_BROWSE_MENU";
            PushMenu(browse);
        }
    }

    /// <summary>
    /// The next page ("More...") of the paged browse menu on top.
    /// </summary>
    protected void Load_Media_BrowseByPage_Menu()
    {
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        PushMenu(GetMediaPage(pageMenu[pageMenu.Count - 1].LastIndex));
    }

    private MenuItem GetMediaPage(int start)
    {
        MenuItem page = new MenuItem();
        List<KeyValuePair<string, MediaInfoType>> items = Global.MediaInfo[pageDevice.DeviceID].MediaList.ToList();
        int end = Math.Min(start + MAX_IMAGE_PER_PAGE, items.Count);
        for (int i = start; i < end; i++)
        {
            page.ButtonItems.Add(items[i].Key, items[i].Value.DisplayName);
            page.MediaItems.Add(items[i].Key, items[i].Value);
        }
        if (end < items.Count)
            page.ButtonItems.Add("MEDIA_BROWSE_MORE", "More...");
        page.LastIndex = end;
        page.MenuType = "MEDIA_BROWSE_BY_PAGE_MENU";
        return page;
    }

    /// <summary>
    /// The saved playlists of the current media type (playlists\{TYPE}_*.xml), titles matching filter.
    /// </summary>
    protected void Load_Media_Playlist_Menu(string filter)
    {
        string mediaType = Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper();
        string folder = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        MenuItem playlists = new MenuItem();
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder, mediaType + "_*.xml").OrderByDescending(f => f))
            {
                try
                {
                    XElement channel = XDocument.Load(file).Root.Element("channel");
                    string title = (string)channel.Element("title") ?? Path.GetFileNameWithoutExtension(file);
                    if (!string.IsNullOrEmpty(filter) && title.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    string key = "PLAYLIST_" + Path.GetFileNameWithoutExtension(file);
                    MediaInfoType item = new MediaInfoType();
                    item.Command = "BROWSE_PLAYLIST_LIST";
                    item.Path = file;
                    item.DisplayName = title;
                    playlists.ButtonItems.Add(key, title);
                    playlists.ButtonDesc.Add(key, string.Join(", ", channel.Elements("item").Select(x => (string)x.Element("title"))));
                    playlists.MediaItems.Add(key, item);
                }
                catch (Exception ex)
                {
                    LogEntry.Write(string.Format("MobileDevice_Default.Load_Media_Playlist_Menu(): {0}: {1}", file, ex.Message));
                }
            }
        }
        playlists.MenuType = "PLAYLIST_BROWSE_MENU";
        PopMediaMenu();
        PushMenu(playlists);
    }

    /* Messages ***************************************************************************************/

    protected void SendTextMessage(byte deviceID, string text)
    {
        new ELSATRARequestHandlerOut(string.Format("/{0}:{1}/{2}/{3}:{4}:", deviceID, pageDevice.DeviceID,
            ELSATRARequestHandlerOut.GetNextRequestSequenceID(), TEXT_MESSAGE_COMMAND, text));
    }

    /// <summary>
    /// Takes this device's requests from Global.RequestInBucket: texts go to its TextQueue, media sent
    /// to it (PLAY_MEDIA_PATH, or PLAY_MEDIA with the path the server resolved) to its MediaQueue;
    /// a request with no sender reads as from 0.
    /// </summary>
    protected void CheckRequestInBucket()
    {
        string me = pageDevice.DeviceID.ToString();
        List<MessagePair> mine;
        lock (Global._BigLock)
        {
            mine = Global.RequestInBucket.Where(m => m.MessageTS != null && Convert.ToInt32(m.MessageTS.DeviceToID) == pageDevice.DeviceID).ToList();
            Global.RequestInBucket.RemoveAll(mine.Contains);
        }
        if (mine.Count == 0)
            return;
        if (!Global.MediaInfo.ContainsKey(pageDevice.DeviceID))
            Global.MediaInfo[pageDevice.DeviceID] = new MediaInfoStructure();
        foreach (MessagePair message in mine)
        {
            byte from;
            byte.TryParse(message.MessageTS.DeviceFromID, out from);
            string text = (message.MessageTS.MsgParams ?? "").TrimEnd(':');
            if (message.MessageTS.Message == TEXT_MESSAGE_COMMAND)
            {
                MobileTextMessagePane pane = new MobileTextMessagePane();
                pane.InitRowItem(text, HorizontalAlign.Left);
                pane.OriginatorID = from;
                pane.isOutgoing = false;
                Global.MediaInfo[pageDevice.DeviceID].TextQueue.Add(pane);
            }
            else if (message.MessageTS.Message == "PLAY_MEDIA_PATH" || message.MessageTS.Message == "PLAY_MEDIA")
            {
                MediaQItem item = new MediaQItem();
                item.DeviceID = from;
                item.UserName = Global._alActiveDeviceList.ContainsKey(from) ? Global._alActiveDeviceList[from].UserName : from.ToString();
                item.Path = text;
                item.Name = Path.GetFileName(text.Replace('\\', '/'));
                Global.MediaInfo[pageDevice.DeviceID].MediaQueue.Add(item);
            }
        }
    }

    /// <summary>
    /// Takes the replies to the requests this page sent (Session["RequestOutBucket"], matched by
    /// addressee and sequence) from Global.ResponseInBucket into MediaInfo[device].MediaStatus; an
    /// answered PLAY_MEDIA_PATH lowers QueuedCommands. Empty values read as the server reads them.
    /// </summary>
    protected void CheckResponseInBucket()
    {
        List<string> sent = Session["RequestOutBucket"] == null ? new List<string>() : new List<string>((List<string>)Session["RequestOutBucket"]);
        List<MessagePair> mine = new List<MessagePair>();
        lock (Global._BigLock)
        {
            foreach (MessagePair message in Global.ResponseInBucket.ToList())
            {
                string request = sent.FirstOrDefault(s => s.Split('/').Length > 3 && message.MessageTS != null
                    && Convert.ToByte(s.Split('/')[1].Split(':')[0]) == Convert.ToByte(message.MessageTS.DeviceToID)
                    && Convert.ToByte(s.Split('/')[2]) == Convert.ToByte(message.MessageTS.Sequence));
                if (request == null)
                    continue;
                sent.Remove(request);
                mine.Add(message);
                Global.ResponseInBucket.Remove(message);
            }
        }
        MediaStatusItem status = Global.MediaInfo[pageDevice.DeviceID].MediaStatus;
        foreach (MessagePair message in mine)
        {
            string value = (message.MessageTS.MsgParams ?? "").TrimEnd(':');
            switch (message.MessageTS.Message)
            {
                case "MEDIA_STATE": status.State = value == "" ? "Idle" : value; status.StateLoaded = true; break;
                case "MEDIA_TYPE": status.Type = value == "" ? "Not Available" : value; status.TypeLoaded = true; break;
                case "MEDIA_POSITION": status.Position = value == "" ? "Not Available" : value; status.PositionLoaded = true; break;
                case "VOLUME_LEVEL":
                case "VOLUME_LEVEL_SET": status.Volume = value; status.VolumeLoaded = true; break;
                case "DISC_INFO":
                case "MEDIA_INFO": status.Info = message.MessageTS.MsgParams; status.InfoLoaded = true; break;
                case "MEDIA_PATH_PLAYING": QueuedCommands = Math.Max(QueuedCommands - 1, 0); break;
            }
        }
        Session["RequestOutBucket"] = sent;
    }

    protected void Load_Message_Menu()
    {
        MenuItem messages = new MenuItem();
        messages.ButtonItems.Add("VIEW_TEXT_MESSAGES", "View Text Messages");
        messages.ButtonDesc.Add("VIEW_TEXT_MESSAGES", string.Format("{0} text messages", Global.MediaInfo[pageDevice.DeviceID].TextQueue.Count));
        messages.ButtonItems.Add("VIEW_MEDIA_MESSAGES", "View Media Messages");
        messages.ButtonDesc.Add("VIEW_MEDIA_MESSAGES", string.Format("{0} media items sent to you", Global.MediaInfo[pageDevice.DeviceID].MediaQueue.Count));
        messages.MenuType = "VIEW_MESSAGE_MENU";
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        pageMenu.Add(messages);
        Session["Menu"] = new List<MenuItem>(pageMenu);
    }

    protected void Load_Media_Message_List_Menu()
    {
        MenuItem list = new MenuItem();
        List<MediaQItem> queue = Global.MediaInfo[pageDevice.DeviceID].MediaQueue;
        for (int i = 0; i < queue.Count; i++)
        {
            list.ButtonItems.Add(string.Format("MEDIA_MESSAGE_{0}", i), queue[i].Name);
            list.ButtonDesc.Add(string.Format("MEDIA_MESSAGE_{0}", i), string.Format("From {0}", queue[i].UserName));
        }
        list.MenuType = "MEDIA_MESSAGE_LIST_MENU";
        pageMenu = new List<MenuItem>((List<MenuItem>)Session["Menu"]);
        PushMenu(list);
    }

    /* Remote control and sign out *******************************************************************/

    /// <summary>
    /// Shows the remote pad (the ImageMap ButtonControlInterface) over the current menu.
    /// </summary>
    protected void Load_Remote_Control_Page()
    {
        bToggleRemoteControlPad = true;
        SetRemoteButtonPadSize();
        GenerateJSONResponse("bToggleRemoteControlPad", "True");
        UpdatePageItems();
    }

    /// <summary>
    /// Fits the remote pad to the smaller screen side, scaling its hot spots with it. Its natural
    /// width is kept in the attribute data-width.
    /// </summary>
    protected void SetRemoteButtonPadSize()
    {
        ImageMap pad = FindControl("ButtonControlInterface") as ImageMap;
        if (pad == null || pad.Width.IsEmpty || screenMin <= 0)
            return;
        double natural = Convert.ToDouble(pad.Attributes["data-width"] ?? pad.Width.Value.ToString());
        double factor = Math.Min(1.0, screenMin / natural) * natural / pad.Width.Value;
        foreach (HotSpot spot in pad.HotSpots)
        {
            RectangleHotSpot rect = spot as RectangleHotSpot;
            CircleHotSpot circle = spot as CircleHotSpot;
            if (rect != null)
            {
                rect.Left = (int)(rect.Left * factor); rect.Top = (int)(rect.Top * factor);
                rect.Right = (int)(rect.Right * factor); rect.Bottom = (int)(rect.Bottom * factor);
            }
            else if (circle != null)
            {
                circle.X = (int)(circle.X * factor); circle.Y = (int)(circle.Y * factor); circle.Radius = (int)(circle.Radius * factor);
            }
        }
        pad.Width = Unit.Pixel((int)(pad.Width.Value * factor));
        if (!pad.Height.IsEmpty)
            pad.Height = Unit.Pixel((int)(pad.Height.Value * factor));
        pad.Attributes["data-width"] = natural.ToString();
    }

    /// <summary>
    /// Disconnects this device from the server, ends the session and signs the user out.
    /// </summary>
    protected void Sign_Out()
    {
        new ELSATRARequestHandlerOut(string.Format("/00/{0}/DISCONNECT:{1}:", ELSATRARequestHandlerOut.GetNextRequestSequenceID(), pageDevice.DeviceID));
        lock (Global._BigLock)
            Global._alActiveDeviceList.Remove(pageDevice.DeviceID);
        Session.Clear();
        Session.Abandon();
        FormsAuthentication.SignOut();
        FormsAuthentication.RedirectToLoginPage();
    }
}
