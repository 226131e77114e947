<%@ WebHandler Language="C#" Class="PlaylistUploadHandler" %>
// Stand-in for the upload handler of the maker's portal (MYAVBOX_DOMAIN/shared/plUpload.ashx), which
// is not reachable here. Upload= is the 3DES byte string (comma-separated) of the URL-encoded JSON
// {User, Filename, ID} that Share_Playlist sends; the answer is the public link of the playlist on
// the user's web server (appSettings WebServer), whose shared/public page reads playlists/{ID}.xml.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

public class PlaylistUploadHandler : IHttpHandler
{
    private static readonly byte[] Key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();
    private static readonly byte[] IV = Enumerable.Range(1, 8).Select(i => (byte)i).ToArray();

    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        byte[] data = context.Request.QueryString["Upload"].Split(',').Select(b => Convert.ToByte(b)).ToArray();
        string json;
        using (ICryptoTransform decryptor = new TripleDESCryptoServiceProvider().CreateDecryptor(Key, IV))
            json = HttpUtility.UrlDecode(Encoding.Unicode.GetString(decryptor.TransformFinalBlock(data, 0, data.Length)));
        Dictionary<string, string> upload = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);

        // A playlist shared before keeps its ID
        string id = string.IsNullOrEmpty(upload["ID"]) ? upload["Filename"] : upload["ID"];
        context.Response.ContentType = "text/plain";
        context.Response.Write(string.Format("http://{0}/shared/public/Default.aspx?ID={1}", ConfigurationManager.AppSettings["WebServer"], HttpUtility.UrlEncode(id)));
    }
}
