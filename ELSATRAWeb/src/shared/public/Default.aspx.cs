/*
 * Builds a JSON playlist for client script from an XML file named by the "ID" query value.
 * Page_Load resolves that file inside the "playlists" folder under Global.COMMON_APP_PATH and
 * reads it only when IsInsideFolder confirms the resolved path stays within that folder; otherwise
 * it uses an empty list. GetRSSPlaylistItems turns each "item" element into a dictionary of title,
 * media link, poster and item number. The serialized list goes into the JSPlaylist hidden field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
public class shared_public_Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected ScriptManager ScriptManager1;
    protected HiddenField scrollTop;
    protected HiddenField JSCommand;
    protected HiddenField JSPlaylist;
    protected HiddenField JSReturn;
    protected HtmlAnchor btnNavBack;
    protected Label lblDeviceName;
    protected HtmlAnchor btnNavMessage;
    protected HtmlAnchor btnSelectDevice;
    protected Label lblSelectedDevice;
    protected UpdatePanel upHeader;
    protected HtmlGenericControl Div1;
    protected HtmlGenericControl contentWrapper;
    protected TextBox txtMessage;
    protected HtmlAnchor btnSendText;
    protected HtmlGenericControl sendText;
    protected HtmlAnchor btnPlayMedia;
    protected HtmlAnchor btnMessaging;
    protected HtmlAnchor btnDeviceInfo;
    protected HtmlAnchor btnSignOut_js;
    protected UpdatePanel upFooter;
    protected HtmlGenericControl buttonFooter;
    protected HtmlGenericControl Div2;
    protected HtmlForm form1;
    protected HtmlGenericControl Body1;

    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    protected void Page_Load(object sender, System.EventArgs e)
    {
        string strPlaylistID = Request.QueryString["ID"];
        string strPlaylistFolder = Path.GetFullPath(Path.Combine(Global.COMMON_APP_PATH, "playlists"));
        // GetFullPath collapses ".." segments, so an ID such as "..\x" resolves to the parent of
        // the playlists folder and fails the containment check below. A missing ID concatenates as
        // empty, giving ".xml".
        string strPlaylistPath = Path.GetFullPath(Path.Combine(strPlaylistFolder, strPlaylistID + ".xml"));
        List<Dictionary<string, string>> items;
        if (IsInsideFolder(strPlaylistFolder, strPlaylistPath))
        {
            items = GetRSSPlaylistItems(strPlaylistPath);
        }
        else
        {
            items = new List<Dictionary<string, string>>();
        }
        // Every double quote in the JSON, including any inside titles or links, becomes a single
        // quote.
        JSPlaylist.Value = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(items).Replace("\"", "'");
    }
    
    private static bool IsInsideFolder(string strFolder, string strFullPath)
    {
        // The separator is appended so that a sibling such as "playlists2" does not pass as being
        // under "playlists". The comparison ignores case.
        string strBase = strFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return strFullPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
    }

    private List<Dictionary<string, string>> GetRSSPlaylistItems(string strPlaylist)
    {
        List<Dictionary<string, string >> items = new List < Dictionary<string, string>>();
        // A missing playlist file yields an empty list rather than an error.
        if (File.Exists(strPlaylist))
        {
            XElement contextElement = XElement.Load(strPlaylist);
            if (contextElement != null)
            {
                IEnumerable<XElement> playlistItems = contextElement.Descendants("item");
                foreach (XElement element in playlistItems)
                {
                    Global.MediaInfoType mediaInfo = new Global.MediaInfoType();
                    // Each explicit string cast yields null when the child element is absent.
                    mediaInfo.CoverArtPath = (string)element.Element("coverart");
                    mediaInfo.DisplayName = (string)element.Element("title");
                    mediaInfo.Path = (string)element.Element("path");
                    string strLink = (string)element.Element("link") ?? string.Empty;
                    // If the link has no "?", IndexOf returns -1, so the whole link is treated as
                    // the query string. For example, "play.aspx?a=1&item=42" gives "a=1&item=42".
                    string strQueryString = strLink.Substring(strLink.IndexOf("?") + 1);
                    string[] qs = strQueryString.Split('&');
                    string showID = string.Empty;
                    foreach (string queryPair in qs)
                    {
                        // The first pair containing "item=" supplies the show ID with that text
                        // removed, so "item=42" gives "42". If no pair matches, the ID stays
                        // empty.
                        if (queryPair.Contains("item="))
                        {
                            showID = queryPair.Replace("item=", "");
                            break;
                        }
                    }
                    Dictionary<string, string> itemDic = new Dictionary<string, string>();
                    itemDic.Add("title", mediaInfo.DisplayName);
                    // The media link is keyed by the path's extension without its dot, lowercased:
                    // "Movie.MP4" gives "mp4", and a path without an extension gives "".
                    itemDic.Add(Path.GetExtension(mediaInfo.Path).TrimStart('.').ToLower(), strLink);
                    itemDic.Add("poster", mediaInfo.CoverArtPath);
                    // "itemnum" holds that show ID from the link's query string.
                    itemDic.Add("itemnum", showID);
                    items.Add(itemDic);
                }
            }
        }
        return items;
    }

}
