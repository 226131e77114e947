using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

/// <summary>
/// Serves a song to the browser's player, with byte ranges: AudioHandler/{file}?ButtonID={key}&amp;type=MusicPlaylist
/// (the session's MusicPlaylist), AudioHandler/playlist?type=RSSPlaylist&amp;ID={playlist}&amp;item={key}
/// (an item of a playlist file), or AudioHandler/{file}?ButtonID={key} (the menu on top).
/// </summary>
public class AudioHandler : RangeRequestHandlerBase
{
    private string path;

    public override FileInfo GetRequestedFileInfo(HttpContext context)
    {
        Global.MediaInfoType item = GetMediaItem(context);
        path = item == null ? null : item.Path;
        return string.IsNullOrEmpty(path) ? null : new FileInfo(path);
    }

    public override string GetRequestedFileMimeType(HttpContext context)
    {
        switch (Path.GetExtension(path).ToLower())
        {
            case ".mp3": return "audio/mpeg";
            case ".m4a":
            case ".aac": return "audio/mp4";
            case ".ogg": return "audio/ogg";
            case ".wav": return "audio/wav";
            case ".flac": return "audio/flac";
            case ".wma": return "audio/x-ms-wma";
            default: return "application/octet-stream";
        }
    }

    /// <summary>
    /// The media item a handler URL names by its type and ButtonID (or playlist ID and item), or null.
    /// Its Path is the media file, its CoverArtPath the cover art.
    /// </summary>
    public static Global.MediaInfoType GetMediaItem(HttpContext context)
    {
        string type = context.Request.QueryString["type"];
        string button = context.Request.QueryString["ButtonID"];
        try
        {
            if (type == "RSSPlaylist")
            {
                string file = Path.Combine(Global.COMMON_APP_PATH, "playlists", Path.GetFileName(context.Request.QueryString["ID"] + ".xml"));
                XElement item = XElement.Load(file).Descendants("item").First(x => (string)x.Element("itemnumber") == context.Request.QueryString["item"]);
                Global.MediaInfoType media = new Global.MediaInfoType();
                media.Path = (string)item.Element("path");
                media.CoverArtPath = (string)item.Element("capath");
                media.DisplayName = (string)item.Element("title");
                return media;
            }
            if (type == "MusicPlaylist")
                return ((Dictionary<string, Global.MediaInfoType>)context.Session["MusicPlaylist"])[button];
            List<Global.MenuItem> menu = (List<Global.MenuItem>)context.Session["Menu"];
            return menu[menu.Count - 1].MediaItems[button];
        }
        catch (Exception e)
        {
            Global.LogEntry.Write(string.Format("AudioHandler.GetMediaItem(): {0} ({1})", e.Message, context.Request.Url.PathAndQuery));
            return null;
        }
    }
}
