/*
 * Serves a video file chosen by the request's ButtonID by overriding members of
 * RangeRequestHandlerBase. GetFilePath turns the request and session into a path: a ButtonID of
 * TEST maps to a fixed test video, and any other name is looked up among the media items of the
 * last menu stored in the session. GetRequestedFileInfo and GetRequestedFileMimeType each call
 * GetFilePath. They supply a FileInfo and a content type, which is read from the registry and
 * defaults to video/mp4.
 */
using System;
using System.Web;


using System.Net;

using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using System.IO;
using Microsoft.VisualBasic;

public class MP4DownloadHandler : RangeRequestHandlerBase
{

    #region Protected Methods 

    /// <summary>
    /// Returns null when no path was found. Otherwise it returns a FileInfo that may point at a
    /// missing file, with Exists logged for tracing.
    /// </summary>
    public override FileInfo GetRequestedFileInfo(HttpContext context)
    {
        Global.LogEntry.Write(string.Format("MP4DownloadHandler.GetRequestedFileInfo(): Entered"));

        string videoPath = GetFilePath(context);

        // No file is named without a ButtonID or a menu to find it in
        if (videoPath == string.Empty)
            return null;

        FileInfo info = new FileInfo(videoPath);

        Global.LogEntry.Write(string.Format("MP4DownloadHandler.GetRequestedFileInfo(): FileInfo.Exists={0}", info.Exists.ToString()));

        return info;
    }

    /// <summary>
    /// True only for a UNC path whose host resolves to a loopback address or to an address of this
    /// machine, such as \\localhost\share\a.mp4. Local drive paths return false. The Uri
    /// constructor and the DNS lookups throw on malformed paths or unknown hosts.
    /// </summary>
    public Boolean IsPathLocalMachine(string path)
    {
        Uri _thepath = new Uri(path);
        bool _bResult = false;
        if (_thepath.IsUnc)
        {
            IPAddress[] _hostIP1 = Dns.GetHostAddresses(_thepath.Host);
            IPAddress[] _hostIP2 = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress _ip1 in _hostIP1)
            {
                if (IPAddress.IsLoopback(_ip1))
                {
                    _bResult = true;
                    break;
                }
                foreach (IPAddress _ip2 in _hostIP2)
                {
                    if (_ip1.Equals(_ip2))
                    {
                        _bResult = true;
                        break;
                    }
                }
                if (_bResult)
                    break;
            }
        }
        return _bResult;
    }

    public override string GetRequestedFileMimeType(HttpContext context)
    {
        string mime = "video/mp4";

        var sFilePath = GetFilePath(context);
        var sExtension = Path.GetExtension(sFilePath).ToLower();

        // Looks up the extension, dot included (such as ".mp4"), under HKEY_CLASSES_ROOT. Its
        // Content Type value, when present, replaces the video/mp4 default.
        RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sExtension);

        if (regKey != null && regKey.GetValue("Content Type") != null)
            mime = regKey.GetValue("Content Type").ToString();

        return mime;
    }

    /// <summary>
    /// Gets the requested video filepath based on the request button ID and 
    /// the media items of the last menu held in the session.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    private string GetFilePath(HttpContext context)
    {
        //Check that we have a ButtonId...
        Boolean bWeHaveButtonId = true;
        String buttonName = "";
        String filePath = string.Empty;

        List<Global.MenuItem> MenuCollection = null;

        if (context.Request["ButtonID"] == null)
        {
            bWeHaveButtonId = false;
        }
        else
        {
            buttonName = context.Request["ButtonID"];
        }
        
      

        // Compared in upper case, so test, Test and TEST all select the test clip. With no
        // ButtonID the name is empty and this check fails.
        if (buttonName.ToUpper() == "TEST")
        {
            return context.Server.MapPath("~/test/Rango.mp4");
        }


        if (bWeHaveButtonId && context.Session["Menu"] != null)
        {
            MenuCollection = new List<Global.MenuItem>((List<Global.MenuItem>)context.Session["Menu"]);
        }


        if (MenuCollection != null && MenuCollection.Count > 0)
        {
            // Only the last menu in the list is searched, by button name.
            int itemCollCount = (MenuCollection.Count - 1);
            Global.MediaInfoType MediaDetails = MenuCollection[itemCollCount].MediaItems[buttonName];
            filePath = MediaDetails.Path;
        }

        return (filePath);
    }

    #endregion Protected Methods   
}
