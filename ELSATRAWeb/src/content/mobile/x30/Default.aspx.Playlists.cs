/*
 * Builds a device's media playlist from the selected media slots, writes it as an RSS file (or an
 * older playlist/tracklist XML file) in the shared playlists folder, and reads such files back
 * into media lists and player item lists. The playlist overloads keep the selection in
 * Session["MusicPlaylist"] and the written file's path in Session["AudioPlaylistPath"], and the
 * readers use that path to compare old and new lists. The file name for RSS and video playlists is
 * always the upper-cased media type, an underscore and the device's playlist name, so writers and
 * readers meet on one file per device and media type. The file also asks the remote device for its
 * media status and waits for the replies, and builds a menu of text-message senders.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Runtime.InteropServices;
using CyteVio;
using Utility.Common;
using System.Xml.Linq;
using System.Xml;

public partial class MobileDevice30_Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /**** Start Playlist Methods *****/
    //*********************************************
    // Convert pageMediaSelected to Playlist Format
    //*********************************************
    protected void UpdateXMLPlaylist(int ffmpegID)
    {
        // With tracing on, logs the method name and the device name and ID, writing "null" for
        // both when no device is set on the page.
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        // mediaQueue is a copy of the device's queue that the rest of this method does not read.
        List<Global.MediaQItem> mediaQueue = new List<Global.MediaQItem>(Global.MediaInfo[pageDevice.DeviceID].MediaQueue);
        Dictionary<string, Global.MediaInfoType> tempMediaList = new Dictionary<string, Global.MediaInfoType>();
        int updateItemIndex;

        // If an audio item is removed, remove it from the selected list as well
        if (jsonReturnList != null && jsonReturnList.ContainsKey("jp_Remove"))
        {
            // The index sent by the player for a removed item blanks that slot instead of shifting
            // the list, so every other item keeps its slot number and its key in the playlist.
            updateItemIndex = Convert.ToInt16(jsonReturnList["jp_Remove"]);
            if (pageMediaSelected[pageDevice.DeviceID].Count > updateItemIndex)
            {
                pageMediaSelected[pageDevice.DeviceID][updateItemIndex] = null;
            }
        }

        if (pageMediaSelected.ContainsKey(pageDevice.DeviceID))
        {
            // Keys are the slot numbers as strings, so slots [A, null, C] give the keys "0" and
            // "2". Those keys become the ButtonID and item values in the generated URLs.
            for (int i = 0; i < pageMediaSelected[pageDevice.DeviceID].Count; i++)
            {
                if (pageMediaSelected[pageDevice.DeviceID][i] != null)
                {
                    tempMediaList.Add(i.ToString(), pageMediaSelected[pageDevice.DeviceID][i]);
                }
            }
        }

        Session["MusicPlaylist"] = tempMediaList;

        // Music gets an audio RSS playlist. Any other media type gets a video playlist tied to the
        // transcoder stream ffmpegID, and its path is still stored under the same session key.
        if (Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper().Equals("MUSIC"))
        {
            Session["AudioPlaylistPath"] = GenerateRSSPlaylist(tempMediaList);
        }
        else
        {
            Session["AudioPlaylistPath"] = GenerateVideoPlaylistItem(tempMediaList, ffmpegID);
        }
    }

    protected void UpdateXMLPlaylist()
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        List<Global.MediaQItem> mediaQueue = new List<Global.MediaQItem>(Global.MediaInfo[pageDevice.DeviceID].MediaQueue);
        Dictionary<string, Global.MediaInfoType> tempMediaList = new Dictionary<string, Global.MediaInfoType>();
        JavaScriptSerializer jSerializer = new JavaScriptSerializer();
        // JSReturn holds a JSON object of string pairs sent back by the page script.
        // CurrentItemIndex in it is the player's current position.
        Dictionary<string, string> currentJSReturnList = jSerializer.Deserialize<Dictionary<string, string>>(JSReturn.Value);
        int itemIndex;
        int currentItem;
        string itemPath;

        if (pageMediaSelected.ContainsKey(pageDevice.DeviceID))
        {
            itemIndex = 0;
            foreach (Global.MediaInfoType media in pageMediaSelected[pageDevice.DeviceID])
            {
                // Keys are the slot numbers as strings, as in the other overload; a slot set to
                // null by a removal is skipped.
                itemPath = itemIndex.ToString();
                if (media != null)
                    tempMediaList.Add(itemPath, media);
                itemIndex++;
            }
        }

        // itemIndex becomes the position the player jumps to, returned as JWItem. It stays 0 when
        // the page sent no JSON.
        itemIndex = 0;
        if (currentJSReturnList != null)
        {
            // The old list is read from the file named in the session before GenerateRSSPlaylist
            // below overwrites it. Reversing that order would compare the new list with itself.
            Dictionary<string, Global.MediaInfoType> origMediaList = GetRSSPlaylist();
            // If media list item was replaced, load next or first item
            if (origMediaList.Count > tempMediaList.Count)
            {
                currentItem = 0;
                foreach (KeyValuePair<string, Global.MediaInfoType> data in tempMediaList)
                {
                    if (origMediaList.ContainsKey(data.Key) && !data.Value.Path.Equals(origMediaList[data.Key].Path))
                    {
                        // With old 0:a, 1:b, 2:c and new 0:a, 1:x, the difference is found at
                        // position 1. A CurrentItemIndex of 0 gives 1 > 0, so the jump is to 1. A
                        // CurrentItemIndex of 2 keeps 2.
                        if (currentItem > Convert.ToInt16(currentJSReturnList["CurrentItemIndex"]))
                        {
                            itemIndex = (Convert.ToInt16(currentJSReturnList["CurrentItemIndex"]) + 1);
                        }
                        else
                        {
                            itemIndex = (Convert.ToInt16(currentJSReturnList["CurrentItemIndex"]));
                        }
                        break;
                    }
                    currentItem++;
                }
                // The walk only reaches the end when no path differed, and then playback restarts
                // at position 0. A break always leaves currentItem below the count.
                if (currentItem >= tempMediaList.Count)
                {
                    itemIndex = 0;
                }
            }
            // Otherwise, load next item in list
            else
            {
                // When the list did not shrink, the player moves one past its current position.
                itemIndex = (Convert.ToInt16(currentJSReturnList["CurrentItemIndex"]) + 1);
            }
        }

        jsonResponseList.Add("JWItem", itemIndex.ToString());
        Session["MusicPlaylist"] = tempMediaList;

        Session["AudioPlaylistPath"] = GenerateRSSPlaylist(tempMediaList);
    }


    /// <summary>
    /// Writes a playlist/tracklist/track document to a file named only by the device's playlist
    /// name, with no media-type prefix, so it is a different file from the RSS playlists. It
    /// returns that file's full path.
    /// </summary>
    protected string GenerateXMLPlaylist(Dictionary<string, Global.MediaInfoType> tempMediaList)
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        string playlistFolder = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        string currentPlaylist = Path.Combine(playlistFolder, Global.MediaInfo[pageDevice.DeviceID].XmlPlaylistName);

        XmlWriterSettings writerSettings = new XmlWriterSettings();
        // Indent and NewLineOnAttributes only affect layout. Readers in this file use element
        // names, not positions.
        writerSettings.NewLineOnAttributes = true;
        writerSettings.Indent = true;

        using (XmlWriter playlistGen = XmlWriter.Create(currentPlaylist, writerSettings))
        {
            playlistGen.WriteStartDocument();
            playlistGen.WriteStartElement("playlist");
            playlistGen.WriteAttributeString("version", "1");

            playlistGen.WriteStartElement("tracklist");

            foreach (KeyValuePair<string, Global.MediaInfoType> data in tempMediaList)
            {
                playlistGen.WriteStartElement("track");

                string pathName = @"." + @"/AudioHandler/" + Path.GetFileName(data.Value.Path);
                // Each track URL gets its own random 15-character cache value (10 characters for
                // the image), so a client cache never serves one track's response for another.
                playlistGen.WriteElementString("location", pathName + "?ButtonID=" + data.Key + "&type=MusicPlaylist" + "&cache=" + Generate.RandomAlphaNumeric(15));
                playlistGen.WriteElementString("title", data.Value.DisplayName);
                string coverArtName = @"ImageHandler/" + Path.GetFileName(data.Value.CoverArtPath) + "?ButtonID=" + data.Key + "&Width=" + "0" + "&Height=" + "0" + "&type=MusicPlaylist" + "&Cache=" + Generate.RandomAlphaNumeric(10);
                playlistGen.WriteElementString("image", coverArtName);
                playlistGen.WriteEndElement();
            }

            // The two closes end tracklist and then playlist. Disposing the writer ends the
            // document and flushes the file.
            playlistGen.WriteEndElement();
            playlistGen.WriteEndElement();
        }
        return currentPlaylist;
    }

    protected string GenerateRSSPlaylist(Dictionary<string, Global.MediaInfoType> tempMediaList)
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        // For example, media type "music" with playlist name "p1.xml" gives "MUSIC_p1.xml" in the
        // playlists folder.
        string playlistFile = string.Format("{0}_{1}", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper(), Global.MediaInfo[pageDevice.DeviceID].XmlPlaylistName);
        string playlistFolder = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        string currentPlaylist = Path.Combine(playlistFolder, playlistFile);

        // The old file's channel link (its share link once shared) is read before Save replaces the
        // file and is kept. It is empty when no file exists yet or when it cannot be read.
        string currentLink = GetXMLElement(currentPlaylist, "link");

        string handlerFolder = "AudioHandler";
        // Declares the Media RSS namespace under the "media" prefix for the content and thumbnail
        // elements of each item.
        XNamespace media = "http://search.yahoo.com/mrss/";

        // An empty or null old link falls back to the default address in <link>. The id element
        // takes the old value as is and is empty when there was none.
        XElement playlistRSS = new XElement("rss",
            new XAttribute(XNamespace.Xmlns + "media", media),
            new XAttribute("version", "2.0"),
            new XElement("channel",
                new XElement("title", "ELSATRA Music Playlist"),
                new XElement("link", string.IsNullOrEmpty(currentLink) ? "http://www.homemedia.example" : currentLink),
                new XElement("description", "ELSATRA is a software system designed to provide media access and control of home media."),
                new XElement("id", currentLink)
                )
            );

        // One cache token is shared by every URL in this generation. Tokens differ between
        // generations, so each rewrite of the file gets new URLs.
        string nocacheID = Generate.RandomAlphaNumeric(15);

        foreach (KeyValuePair<string, Global.MediaInfoType> data in tempMediaList)
        {
            string coverArtName = @"ImageHandler/" + Path.GetFileName(data.Value.CoverArtPath) + @"?ButtonID=" + data.Key + @"&Width=" + @"0" + @"&Height=" + @"0" + @"&type=MusicPlaylist" + @"&cache=" + nocacheID;
            string pathName = @"./" + handlerFolder + "/" + Path.GetFileName(data.Value.Path) + @"?ButtonID=" + data.Key + @"&type=MusicPlaylist";

            XElement playlistItem = new XElement("item",
                new XElement("title", data.Value.DisplayName),
                new XElement("description", data.Value.DisplayName),
                new XElement("link", @"./" + handlerFolder + @"/playlist?type=RSSPlaylist&ID=" + Path.GetFileNameWithoutExtension(currentPlaylist) + @"&item=" + data.Key + @"&cache=" + nocacheID),
                new XElement("itemnumber", data.Key),
                new XElement("path", data.Value.Path),
                new XElement("type", Path.GetExtension(data.Value.Path).Substring(1).ToLower()),
                new XElement("capath", data.Value.CoverArtPath),
                new XElement("coverart", @"./ImageHandler/folder.jpg?type=RSSPlaylist&ID=" + Path.GetFileNameWithoutExtension(currentPlaylist) + @"&item=" + data.Key + @"&cache=" + nocacheID),
                new XElement(media + "content",
                    new XAttribute("url", pathName)
                    ),
                new XElement(media + "thumbnail",
                    new XAttribute("url", coverArtName)
                    )
                );

            playlistRSS.Element("channel").Add(playlistItem);
        }

        // Save replaces the whole file. Apart from the channel link read above, nothing from the
        // earlier file survives.
        playlistRSS.Save(currentPlaylist);

        return currentPlaylist;
    }

    protected string GenerateVideoPlaylistItem(Dictionary<string, Global.MediaInfoType> tempMediaList, int ffmpegID)
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Every item in the video playlist gets this same path: the transcoder output of stream
        // ffmpegID, mapped to a server folder under the stream URL. Each item's path and type
        // therefore describe the stream, not the item's own file.
        string playbackPath = Context.Server.MapPath(Global.STREAM_URL + @"/" + Path.GetFileName(Global.ActiveStreams[ffmpegID].Transcoder.OutputVideo.VideoPath));
        string playlistFile = string.Format("{0}_{1}", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper(), Global.MediaInfo[pageDevice.DeviceID].XmlPlaylistName);
        string playlistFolder = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        string currentPlaylist = Path.Combine(playlistFolder, playlistFile);

        string handlerFolder = "VideoHandler";
        XNamespace media = "http://search.yahoo.com/mrss/";
        // The channel carries only the fixed default link and no id element. Rewriting a video
        // playlist therefore does not keep an earlier link, unlike the music playlist.
        XElement playlistRSS = new XElement("rss",
            new XAttribute(XNamespace.Xmlns + "media", media),
            new XAttribute("version", "2.0"),
            new XElement("channel",
                new XElement("title", "ELSATRA Video Playlist"),
                new XElement("link", "http://www.homemedia.example"),
                new XElement("description", "ELSATRA is a software system designed to provide media access and control of home media.")
                )
            );

        foreach (KeyValuePair<string, Global.MediaInfoType> data in tempMediaList)
        {
            string coverArtName = @"ImageHandler/" + Path.GetFileName(data.Value.CoverArtPath) + @"?ButtonID=" + data.Key + @"&Width=" + @"0" + @"&Height=" + @"0" + @"&type=MusicPlaylist" + @"&cache=" + Generate.RandomAlphaNumeric(10);
            string pathName = @"./" + handlerFolder + "/" + Path.GetFileName(data.Value.Path) + @"?ButtonID=" + data.Key + @"&type=MusicPlaylist";

            XElement playlistItem = new XElement("item",
                new XElement("title", data.Value.DisplayName),
                new XElement("description", data.Value.DisplayName),
                new XElement("link", @"./" + handlerFolder + @"/playlist?type=RSSPlaylist&ID=" + Path.GetFileNameWithoutExtension(currentPlaylist) + @"&item=" + data.Key +  @"&ffmpegPID=" + ffmpegID),
                new XElement("itemnumber", data.Key),
                new XElement("path", playbackPath),
                new XElement("type", Path.GetExtension(playbackPath).Substring(1).ToLower()),
                new XElement("capath", data.Value.CoverArtPath),
                new XElement("coverart", @"./ImageHandler/folder.jpg?type=RSSPlaylist&ID=" + Path.GetFileNameWithoutExtension(currentPlaylist) + @"&item=" + data.Key),
                new XElement(media + "content",
                    new XAttribute("url", pathName)
                    ),
                new XElement(media + "thumbnail",
                    new XAttribute("url", coverArtName)
                    )
                );

            playlistRSS.Element("channel").Add(playlistItem);
        }

        playlistRSS.Save(currentPlaylist);

        return currentPlaylist;

    }

    /// <summary>
    /// Reads the RSS playlist file for the current device and media type. It adds the player items
    /// to jPlayerMediaItemList and writes them as JSON to the JSPlaylist field. itemNum 0 takes
    /// every item, and any other value takes only the item with that number.
    /// </summary>
    private void GenerateJPlayerPlaylist(int itemNum)
    {
        string playlistFile = string.Format("{0}_{1}", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper(), Global.MediaInfo[pageDevice.DeviceID].XmlPlaylistName);
        string playlistFolder = Path.Combine(Global.COMMON_APP_PATH, "playlists");
        string currentPlaylist = Path.Combine(playlistFolder, playlistFile);

        GetRSSPlaylistItems(currentPlaylist, itemNum);

        // Every double quote in the JSON becomes a single quote, so the field's value contains no
        // double quotes.
        JSPlaylist.Value = new JavaScriptSerializer().Serialize(jPlayerMediaItemList).Replace("\"", "'");
    }

    /// <summary>
    /// Returns the text of the named child of the file's channel element. A missing element gives
    /// null, because casting a missing XElement to string yields null. A missing file, a missing
    /// channel or any load error is caught and gives an empty string.
    /// </summary>
    private string GetXMLElement(string strPlaylist, string strElementName)
    {
        try
        {
            string currentChannelID = string.Empty;
            if (File.Exists(strPlaylist))
            {
                XElement playlistRSS = XElement.Load(strPlaylist);
                if (playlistRSS != null)
                {
                    currentChannelID = (string)playlistRSS.Element("channel").Element(strElementName);
                    return currentChannelID;
                }
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Sets the named child of the channel element and saves the file. SetElementValue adds the
    /// element when it is absent and removes it when strValue is null. A missing file does nothing,
    /// and any error is caught and dropped.
    /// </summary>
    private void UpdateXMLElement(string strPlaylist, string strElementName, string strValue)
    {
        try
        {
            if (File.Exists(strPlaylist))
            {
                XElement playlistRSS = XElement.Load(strPlaylist);
                if (playlistRSS != null)
                {
                    playlistRSS.Element("channel").SetElementValue(strElementName, strValue);
                    playlistRSS.Save(strPlaylist);
                }
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// Rebuilds the slot-keyed media list from the playlist file recorded in
    /// Session["AudioPlaylistPath"]. Only the file name from that path is used, joined back to the
    /// playlists folder. A missing file gives an empty list.
    /// </summary>
    private Dictionary<string, Global.MediaInfoType> GetRSSPlaylist()
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        Dictionary<string, Global.MediaInfoType> retMediaList = new Dictionary<string, Global.MediaInfoType>();
        string playlistPath = Path.Combine(Path.Combine(Global.COMMON_APP_PATH, "playlists"), Path.GetFileName((string)Session["AudioPlaylistPath"]));

        if (File.Exists(playlistPath))
        {
            XElement playlistRSS = XElement.Load(playlistPath);
            if (playlistRSS != null)
            {
                var query = playlistRSS.Descendants("item");

                foreach (var rsschild in query)
                {
                    Global.MediaInfoType playlistMedia = new Global.MediaInfoType();
                    // CoverArtPath is filled from the coverart handler URL, not from the capath
                    // element that holds the original file path.
                    playlistMedia.CoverArtPath = (string)rsschild.Element("coverart");
                    playlistMedia.DisplayName = (string)rsschild.Element("title");
                    playlistMedia.Path = (string)rsschild.Element("path");

                    string mediaRequest = (string)rsschild.Element("link");

                    // The key is the value of the first query part containing "item=". A link
                    // without one gives the empty string as the key, and a second item with the
                    // same key makes Add throw.
                    string[] arrQueryStrings = mediaRequest.Substring(mediaRequest.IndexOf("?") + 1).Split('&');
                    string mediaItemIndex = string.Empty;

                    foreach (string queryString in arrQueryStrings)
                    {
                        if (queryString.Contains("item="))
                        {
                            mediaItemIndex = queryString.Replace("item=", "");
                            break;
                        }
                    }

                    retMediaList.Add(mediaItemIndex, playlistMedia);
                }
            }
        }

        return retMediaList;
    }

    /// <summary>
    /// Reads the same way as the parameterless overload, but from the file at the given full path
    /// rather than from the session path.
    /// </summary>
    private Dictionary<string, Global.MediaInfoType> GetRSSPlaylist(string strPlaylist)
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        Dictionary<string, Global.MediaInfoType> retMediaList = new Dictionary<string, Global.MediaInfoType>();

        if (File.Exists(strPlaylist))
        {
            XElement playlistRSS = XElement.Load(strPlaylist);
            if (playlistRSS != null)
            {
                var query = playlistRSS.Descendants("item");

                foreach (var rsschild in query)
                {
                    Global.MediaInfoType playlistMedia = new Global.MediaInfoType();
                    playlistMedia.CoverArtPath = (string)rsschild.Element("coverart");
                    playlistMedia.DisplayName = (string)rsschild.Element("title");
                    playlistMedia.Path = (string)rsschild.Element("path");

                    string mediaRequest = (string)rsschild.Element("link");

                    string[] arrQueryStrings = mediaRequest.Substring(mediaRequest.IndexOf("?") + 1).Split('&');
                    string mediaItemIndex = string.Empty;

                    foreach (string queryString in arrQueryStrings)
                    {
                        if (queryString.Contains("item="))
                        {
                            mediaItemIndex = queryString.Replace("item=", "");
                            break;
                        }
                    }

                    retMediaList.Add(mediaItemIndex, playlistMedia);
                }
            }
        }

        return retMediaList;
    }

    /// <summary>
    /// Turns each RSS item into a player entry holding its title, a URL keyed by its media format
    /// and its slot number. Entries are appended to the shared jPlayerMediaItemList, which this
    /// method does not clear, and that list is returned.
    /// </summary>
    private List<Dictionary<string, string>> GetRSSPlaylistItems(string strPlaylist, int addItemNum)
    {
        int mediaItemIndex = 0;

        if (File.Exists(strPlaylist))
        {
            XElement playlistRSS = XElement.Load(strPlaylist);
            if (playlistRSS != null)
            {
                var query = playlistRSS.Descendants("item");

                foreach (var rsschild in query)
                {
                    Global.MediaInfoType playlistMedia = new Global.MediaInfoType();
                    playlistMedia.CoverArtPath = (string)rsschild.Element("coverart");
                    playlistMedia.DisplayName = (string)rsschild.Element("title");
                    playlistMedia.Path = (string)rsschild.Element("path");

                    string mediaRequest = (string)rsschild.Element("link");
                    // Add nocache to prevent mediaRequest from being stored locally and sending back the same exact item for all items in Music Playlist
                    mediaRequest += @"&nocache=" + Generate.RandomAlphaNumeric(5);

                    // The nocache part is added at the end, so splitting the query still finds the
                    // same item value as in the stored link.
                    string[] arrQueryStrings = mediaRequest.Substring(mediaRequest.IndexOf("?") + 1).Split('&');
                    string itemIndex = string.Empty;

                    foreach (string queryString in arrQueryStrings)
                    {
                        if (queryString.Contains("item="))
                        {
                            itemIndex = queryString.Replace("item=", "");
                            break;
                        }
                    }

                    Dictionary<string, string> mediaItem = new Dictionary<string, string>();
                    mediaItem.Add("title", playlistMedia.DisplayName);
                    string extName = Path.GetExtension(playlistMedia.Path).Substring(1).ToLower();
                    // The extension is used as the format key, and "webm" is stored as "webmv".
                    // For example, "song.MP3" yields the key "mp3" with the link as its value.
                    extName = (extName.Equals("webm")) ? "webmv" : extName;
                    mediaItem.Add(extName, mediaRequest);
                    mediaItem.Add("itemnum", itemIndex);
                    // An item whose link has no item value leaves itemIndex empty, and
                    // Convert.ToInt16 then throws.
                    mediaItemIndex = Convert.ToInt16(itemIndex);
                    if (addItemNum.Equals(0) || addItemNum.Equals(mediaItemIndex))
                    {
                        jPlayerMediaItemList.Add(mediaItem);
                    }
                }
            }
        }

        return jPlayerMediaItemList;
    }

    /**** End Playlist Methods *****/


    /**** Start Display Text Messages Methods ****/
    protected void Load_Text_Message_List_Menu()
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        Global.MenuItem textListMenu = new Global.MenuItem();
        List<Global.MobileTextMessagePane> mediaTextList = new List<Global.MobileTextMessagePane>(Global.MediaInfo[pageDevice.DeviceID].TextQueue);
        // Walks the text queue from its last entry to its first. Both the key and the label are
        // the sender's user name, so each sender appears once, in the order they are first met
        // from the end.
        for (int i = mediaTextList.Count - 1; i >= 0; i--)
        {
            // OriginatorID must be present in the active device list, or the indexer fails.
            string currentUniqueID = Global._alActiveDeviceList[mediaTextList[i].OriginatorID].UserName;
            string currentMenuDisplayName = Global._alActiveDeviceList[mediaTextList[i].OriginatorID].UserName;

            if (!textListMenu.ButtonItems.ContainsKey(currentUniqueID))
            {
                textListMenu.ButtonItems.Add(currentUniqueID, currentMenuDisplayName);
            }
        }

        textListMenu.MenuType = "TEXT_MESSAGE_LIST_MENU";
        // The menu is added to the page's menu list, and a copy of that list is stored in the
        // session before the page items are refreshed.
        pageMenu.Add(textListMenu);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        UpdatePageItems();
    }



    /**** End Display Text Messages Methods ****/

    /**** Start Media Items Reset Methods ****/
    protected void PreLoad_Media_Status_Items()
    {
        if (bTrace)
        {
            MethodBase thisMethod = MethodInfo.GetCurrentMethod();
            Trace(string.Format("{0}(): {1} ({2})", thisMethod.Name, pageDevice != null ? pageDevice.DeviceName : "null", pageDevice != null ? pageDevice.DeviceID.ToString() : "null"));
        }

        // Get RequestOutBucket List from Session
        List<string> pageRequestOutBucket;
        if (Session["RequestOutBucket"] != null)
        {
            // Works on a copy of the session list and stores it back only after all five requests
            // are added.
            pageRequestOutBucket = new List<string>((List<string>)Session["RequestOutBucket"]);
        }
        else
        {
            pageRequestOutBucket = new List<string>();
        }

        // Initialize the media status values before making the requests (the messages and lists stay)
        Global.MediaInfo[pageDevice.DeviceID].MediaStatus = new Global.MediaStatusItem();

        string currentMediaCMD = string.Empty;
        string requestPacketID = string.Empty;
        string currentMediaArgs = string.Empty;
        string requestPacket = string.Empty;

        // 1. Get Media State
        currentMediaCMD = "GET_MEDIA_STATE";
        requestPacketID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        currentMediaArgs = @"";
        // Packets have the form /device/sequence/COMMAND:args with empty args, for example
        // "/7/42/GET_MEDIA_STATE:". They are addressed to pageSelectedDevice, while the status
        // being filled belongs to pageDevice.
        requestPacket = string.Format(@"/{0}/{1}/{2}:{3}", pageSelectedDevice.DeviceID.ToString(), requestPacketID, currentMediaCMD, currentMediaArgs);
        pageRequestOutBucket.Add(requestPacket);

        // Each packet is recorded in the bucket and then sent by constructing the outgoing
        // handler. The five commands differ only in their name and sequence ID.
        new ELSATRARequestHandlerOut(requestPacket);


        // 2. Get Current Media Type
        currentMediaCMD = "GET_MEDIA_TYPE";
        requestPacketID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        currentMediaArgs = @"";
        requestPacket = string.Format(@"/{0}/{1}/{2}:{3}", pageSelectedDevice.DeviceID.ToString(), requestPacketID, currentMediaCMD, currentMediaArgs);
        pageRequestOutBucket.Add(requestPacket);

        new ELSATRARequestHandlerOut(requestPacket);


        // 3. Get Media Position
        currentMediaCMD = "GET_MEDIA_POSITION";
        requestPacketID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        currentMediaArgs = @"";
        requestPacket = string.Format(@"/{0}/{1}/{2}:{3}", pageSelectedDevice.DeviceID.ToString(), requestPacketID, currentMediaCMD, currentMediaArgs);
        pageRequestOutBucket.Add(requestPacket);

        new ELSATRARequestHandlerOut(requestPacket);


        // 4. Get Current Volume Level
        currentMediaCMD = "GET_VOLUME_LEVEL";
        requestPacketID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        currentMediaArgs = @"";
        requestPacket = string.Format(@"/{0}/{1}/{2}:{3}", pageSelectedDevice.DeviceID.ToString(), requestPacketID, currentMediaCMD, currentMediaArgs);
        pageRequestOutBucket.Add(requestPacket);

        new ELSATRARequestHandlerOut(requestPacket);


        // 5. Get Current Disc Playback Info
        currentMediaCMD = "GET_DISC_INFO";
        requestPacketID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
        currentMediaArgs = @"";
        requestPacket = string.Format(@"/{0}/{1}/{2}:{3}", pageSelectedDevice.DeviceID.ToString(), requestPacketID, currentMediaCMD, currentMediaArgs);
        pageRequestOutBucket.Add(requestPacket);

        new ELSATRARequestHandlerOut(requestPacket);

        Session["RequestOutBucket"] = pageRequestOutBucket;

        // Check for retrieved messages
        int respLoop = 0;
        // Polls the incoming responses once a second, for at most 30 rounds. The request thread
        // can be held for about 30 seconds, and the loop ends as soon as the status reports
        // Initialized.
        while (!Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Initialized && respLoop < 30)
        {
            CheckResponseInBucket();
            respLoop++;
            Thread.Sleep(1000);
        }

        if (Global.MediaInfo[pageDevice.DeviceID].MediaStatus.Initialized)
        {
            Display_Media_Status_Page();
        }
        else
        {
            // On timeout the user sees a short message. The log records which of the five loaded
            // flags were set, to show which reply never arrived.
            string errMsg;
            errMsg = string.Format("Action timed-out while waiting for a server response");
            string logMsg = string.Format("MobileDevice_Default.PreLoad_Media_Status_Items(): ERROR: Timed-out while waiting for a server response.\r\n");
            logMsg += string.Format("Global.MediaInfo[pageDevice.DeviceID].StateLoaded={0}", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.StateLoaded.ToString());
            logMsg += string.Format("Global.MediaInfo[pageDevice.DeviceID].TypeLoaded={0}", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.TypeLoaded.ToString());
            logMsg += string.Format("Global.MediaInfo[pageDevice.DeviceID].VolumeLoaded={0}", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.VolumeLoaded.ToString());
            logMsg += string.Format("Global.MediaInfo[pageDevice.DeviceID].PositionLoaded={0}", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.PositionLoaded.ToString());
            logMsg += string.Format("Global.MediaInfo[pageDevice.DeviceID].InfoLoaded={0}", Global.MediaInfo[pageDevice.DeviceID].MediaStatus.InfoLoaded.ToString());

            ErrMsg(errMsg, logMsg);
        }
    }
    /**** End Media Items Reset Methods ****/
}
