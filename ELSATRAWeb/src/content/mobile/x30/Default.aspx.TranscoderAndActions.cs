/*
 * Backs the mobile page's transcoding and user actions. The stream helpers search the
 * active-stream tables for streams that belong to the selected device, or for a running transcoder
 * whose output matches a new request. GetPlatformInfo and SetAudioVideoParams turn the user agent
 * and the session values (Platform, ScreenWidth, ScreenHeight, ConnectionSpeed) into a platform, a
 * resolution, bit rates and a container; SetAudioVideoParams reads the VideoPlayer value that
 * GetPlatformInfo stores. Click handlers build request strings of the form
 * "/selected:page/seq/COMMAND:arg:" and pass them to ELSATRARequestHandlerOut. Playlist and
 * message handlers update Session, Global.MediaInfo and the JSON response list before the page is
 * redrawn.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Script.Serialization;
using static Global;
using CyteVio;
using ELSATRA.Security;


public partial class MobileDevice30_Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Returns the keys of activeStreams whose stream Device equals the selected device's ID, in
    /// enumeration order. If none match, the list is empty, not null.
    /// </summary>
    private List<int> GetActiveStreamList()
    {
        MethodBase method;
        // When bTrace is set, writes the current method's name plus the page device's name and ID,
        // with "null" standing in for each when pageDevice is not set. The same trace line opens
        // most methods below.
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        List<int> active = new List<int>();
        foreach (KeyValuePair<int, StreamType> kvp in activeStreams)
        {
            StreamType stream = kvp.Value;
            if (stream.Device.Equals(pageSelectedDevice.DeviceID))
            {
                active.Add(kvp.Key);
            }
        }
        return active;
    }

    /// <summary>
    /// Looks for a stream in Global.ActiveStreams that already transcodes the same input file for
    /// the selected device into the same output. It returns the Id of that transcoder process, or 0
    /// when there is no match.
    /// </summary>
    int GetExistingProcess(VideoTranscoder newTranscoder)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        foreach (KeyValuePair<int, StreamType> kvp in Global.ActiveStreams)
        {
            StreamType stream = kvp.Value;
            // Matching on device and input path first means the output settings are compared only
            // for streams of the same source file.
            if (stream.Device.Equals(pageSelectedDevice.DeviceID) &&  stream.Transcoder.InputVideo.VideoPath.Equals(newTranscoder.InputVideo.VideoPath))
            {
                // Output height and audio bit rate are not compared. Two requests that differ only
                // in those values therefore count as the same output.
                bool foundExisting = true;
                foundExisting &= newTranscoder.OutputVideo.Width == stream.Transcoder.OutputVideo.Width;
                foundExisting &= newTranscoder.OutputVideo.VideoBitRate == stream.Transcoder.OutputVideo.VideoBitRate;
                foundExisting &= newTranscoder.OutputVideo.VideoCodec == stream.Transcoder.OutputVideo.VideoCodec;
                foundExisting &= newTranscoder.OutputVideo.VideoExt == stream.Transcoder.OutputVideo.VideoExt;
                foundExisting &= newTranscoder.OutputVideo.VideoFormat == stream.Transcoder.OutputVideo.VideoFormat;

                if (foundExisting)
                {
                    // The first matching stream in enumeration order wins.
                    return stream.Transcoder.FFmpegProcess.Id;
                }
            }
        }
        return 0;
    }


    /// <summary>
    /// Builds a PlatformInfoType from the session's Platform and screen size, then overrides
    /// Browser from the user agent. For the iOS and fallback platforms it also sets the session's
    /// VideoFormat and VideoPlayer.
    /// </summary>
    private PlatformInfoType GetPlatformInfo()
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        PlatformInfoType platformInfo = new PlatformInfoType();

        // The session value is only a starting point. Every branch below replaces Browser, and the
        // iOS test still reads this session value through platformInfo.Browser.
        platformInfo.Browser = (string)Session["Platform"];

        platformInfo.ScreenHeight = Convert.ToInt16((string)Session["ScreenHeight"]);
        platformInfo.ScreenWidth = Convert.ToInt16((string)Session["ScreenWidth"]);

        // Get the OperatingSystem
        int indx = Request.UserAgent.IndexOf("(") + 1;
        // Takes the text between the first "(" and the first ")". For "X (Linux; Android 2.3.6;
        // Build) Y" that gives "Linux; Android 2.3.6; Build". If there is no "(", or ")" comes
        // first, the whole user agent is used.
        int fin = Request.UserAgent.IndexOf(")");
        String osInfo = (fin > indx) ? Request.UserAgent.Substring(indx, fin - indx) : Request.UserAgent;
        if(osInfo.ToUpper().Contains("ANDROID"))
        {
            platformInfo.Browser = "Android";
            string[] userinfo = Regex.Split(osInfo, ";");
            foreach (var userKeyString in userinfo)
            {
                if (userKeyString.ToUpper().Contains("ANDROID"))
                {
                    // For the segment " Android 2.3.6", removing "ANDROID" and trimming leaves
                    // "2.3.6". The part before the first dot, 2, is the major version, so Version
                    // becomes 2.0. A major version of 3 or more gives 3.0.
                    string version = userKeyString.ToUpper().Replace("ANDROID", "").Trim();
                    int major = Convert.ToInt16(version.Split('.')[0]);
                    if (major >= 3)
                    {
                        platformInfo.Version = 3.0f;
                    }
                    else
                    {
                        platformInfo.Version = 2.0f;
                    }
                }
            }
        }
        else if (osInfo.ToUpper().Contains("MSIE"))
        {
            // The Android and MSIE branches leave VideoFormat and VideoPlayer as they already are
            // in the session.
            platformInfo.Browser = "Windows";
        }
        else if (osInfo.ToUpper().Contains("IPHONE") || platformInfo.Browser.ToUpper().Contains("IPX"))
        {
            // iOS gets "M2TS" with an "HLS" player. SetAudioVideoParams sends any player value
            // other than the fallback one to the m3u8 output.
            platformInfo.Browser = "iOS";
            Session["VideoFormat"] = "M2TS";
            Session["VideoPlayer"] = "HLS";
        }
        else  // Set to laptop specs
        {
            platformInfo.Browser = "Other";
            Session["VideoFormat"] = "x264";
            Session["VideoPlayer"] = "JWPlayer";

        }
        return platformInfo;
    }



    /// <summary>
    /// Picks the output width, height, audio and video bit rates and container for the transcoder
    /// from session values, then estimates the output file size. It changes oTranscoder.OutputVideo
    /// in place and also returns it.
    /// </summary>
    private VideoInfo SetAudioVideoParams(TranscodeEngine oTranscoder)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams():{0}", "Entered"));

        int platformBR = Convert.ToInt32((string)Session["ConnectionSpeed"]);
        // Takes 0.707 of the reported connection speed and rounds it to whole thousands. For
        // example, 3000000 gives 3000000 * 0.707 / 1000 = 2121, so maxBitRate is 2121000.
        // Math.Round rounds exact halves to the even neighbour.
        int maxBitRate = (int)(Math.Round((platformBR * 0.707 / 1000)) * 1000.0);

        int[] screensizes = { 1920, 1280, 720, 640, 480, 320 };  // Allowable resolutions. 
        // screenWidth is the longer side of the screen and screenHeight the shorter, whatever the
        // device orientation. A 720 x 1280 session gives screenWidth 1280 and screenHeight 720.
        int screenWidth = Convert.ToInt16((Convert.ToInt16((string)Session["ScreenWidth"]) > Convert.ToInt16((string)Session["ScreenHeight"])) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);
        int screenHeight = Convert.ToInt16((screenWidth != Convert.ToInt16((string)Session["ScreenWidth"])) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);
        try
        {
            // The widths are tried from largest to smallest. The first one that both the screen
            // and the input video can hold is used, and each bit-rate branch breaks out. If the
            // input or the screen is narrower than 320, nothing in the loop runs and width and bit
            // rates keep their earlier values.
            foreach (int screenwidth in screensizes)  
            {
                if (screenWidth >= screenwidth && oTranscoder.InputVideo.Width >= screenwidth)
                {
                    oTranscoder.OutputVideo.Width = screenwidth;
                    oTranscoder.OutputVideo.Height = oTranscoder.OutputVideo.Width * 9 / 16;  // Input will be 16:9 and sometimes not rect
                    // Height is width * 9 / 16, forced to an even number. 1280 gives 720, but 720
                    // gives 405, which is odd and becomes 404.
                    int height = ((oTranscoder.OutputVideo.Height % 2) == 0) ? oTranscoder.OutputVideo.Width * 9 / 16 : oTranscoder.OutputVideo.Width * 9 / 16 - 1;
                    oTranscoder.OutputVideo.Height = height;
                    
                    if (maxBitRate < 1000000) // Below 1 mbps
                    {
                        oTranscoder.OutputVideo.AudioBitRate = 64000;
                        // Below 1 Mbps, 80% of the budget is used and audio is taken out of it.
                        // For a speed of 1000000, maxBitRate is 707000; 707000 * 0.8 / 1000 =
                        // 565.6, which rounds to 566, so video gets 566000 - 64000 = 502000.
                        oTranscoder.OutputVideo.VideoBitRate = (int)Math.Round((maxBitRate*0.8 / 1000.0)) * 1000 - (int)oTranscoder.OutputVideo.AudioBitRate;
                        break;
                    }
                    else if (maxBitRate < 2000000) // Below 2 mbps
                    {
                        oTranscoder.OutputVideo.AudioBitRate = 64000;
                        oTranscoder.OutputVideo.VideoBitRate = maxBitRate - (int)oTranscoder.OutputVideo.AudioBitRate;
                        break;
                    }
                    else if (maxBitRate > 12000000) // Above 12 mbps
                    {
                        oTranscoder.OutputVideo.AudioBitRate = 192000;
                        // Above 12 Mbps, video is capped at 12000000 and audio is added on top of
                        // that, not taken out of the budget.
                        oTranscoder.OutputVideo.VideoBitRate = 12000000;
                        break;

                    }
                    else  // set to default for now. 
                    {
                        oTranscoder.OutputVideo.AudioBitRate = 128000;
                        // Between 2 and 12 Mbps, audio gets 128000 and video the rest. With the
                        // 2121000 example, video gets 1993000.
                        oTranscoder.OutputVideo.VideoBitRate = maxBitRate - (int)oTranscoder.OutputVideo.AudioBitRate;
                        break;
                    }
                }
            }
            // Only the fallback platform's player value leads to .flv output, with Android getting
            // format "flv" and others "libx264". Every other player value gets an m3u8 playlist.
            // In each case the output path's extension is changed to match.
            if ((string)Session["VideoPlayer"] == "JWPlayer")
            {
                if ((string)Session["Platform"] == "Android")
                {
                    oTranscoder.OutputVideo.VideoFormat = "flv";
                    oTranscoder.OutputVideo.VideoExt = ".flv";
                    oTranscoder.OutputVideo.VideoPath = Path.ChangeExtension(oTranscoder.OutputVideo.VideoPath, oTranscoder.OutputVideo.VideoExt);
                }
                else
                {
                    oTranscoder.OutputVideo.VideoFormat = "libx264";
                    oTranscoder.OutputVideo.VideoExt = ".flv";
                    oTranscoder.OutputVideo.VideoPath = Path.ChangeExtension(oTranscoder.OutputVideo.VideoPath, oTranscoder.OutputVideo.VideoExt);
                }

            }
            else
            {
                oTranscoder.OutputVideo.VideoFormat = "m3u8";
                oTranscoder.OutputVideo.VideoExt = ".m3u8";
                oTranscoder.OutputVideo.VideoPath = Path.ChangeExtension(oTranscoder.OutputVideo.VideoPath, oTranscoder.OutputVideo.VideoExt);
            }
            // The output VideoInfo is rebuilt from the input path together with the settings
            // chosen above. The file size is worked out again after this, because the inline
            // comment notes that the duration may change.
            oTranscoder.OutputVideo = new VideoInfo(oTranscoder.InputVideo.VideoPath, oTranscoder.OutputVideo);

            // Duration may have changed so recalc filesize
            oTranscoder.OutputVideo.FileSize = EstimateFileSize(oTranscoder.InputVideo, oTranscoder.OutputVideo);

            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set maxBitRate = {0}", maxBitRate.ToString()));
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set OutputVideo.VideoBitRate = {0}", oTranscoder.OutputVideo.VideoBitRate.ToString()));
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set OutputVideo.AudioBitRate = {0}", oTranscoder.OutputVideo.AudioBitRate.ToString()));
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set OutputVideo.Width = {0}", oTranscoder.OutputVideo.Width.ToString()));
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set OutputVideo.Height = {0}", oTranscoder.OutputVideo.Height.ToString()));
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Set OutputVideo.FileSize = {0}", oTranscoder.OutputVideo.FileSize.ToString()));
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed. The caller then gets OutputVideo in whatever
            // state it had reached.
            Global.LogEntry.Write(string.Format("MobileDevice_Default.SetAudioVideoParams(): Exception: {0}", ex.ToString()));
        }
        return oTranscoder.OutputVideo;
      }

    /// <summary>
    /// Estimates the output size in bytes as total bit rate / 8 * duration in seconds.
    /// </summary>
    private long EstimateFileSize(VideoInfo inVideo, VideoInfo outVideo)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        TimeSpan inDuration = inVideo.Duration;
        // Only hours, minutes and seconds are counted, so days and fractions of a second are
        // dropped. 1:02:03 gives (1 * 60 + 2) * 60 + 3 = 3723 seconds.
        int inSeconds = ((inDuration.Hours * 60 + inDuration.Minutes) * 60) + inDuration.Seconds;

        double bitRate = outVideo.VideoBitRate + outVideo.AudioBitRate;

        //FileSize (bytes) = TotalBitsPerSecond /8 * TimeInSeconds
        long fileSize = (long)(bitRate / 8) * inSeconds;

        return fileSize;



    }


    /// <summary>
    /// Tries to kill the process with the given ID. It checks HasExited before each attempt and
    /// makes up to five attempts, waiting one second after each. Any exception, including one for a
    /// process ID that does not exist, is ignored, so the caller gets no sign of failure.
    /// </summary>
    protected void KillProcessbyID(int pid)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        try
        {
            Process p = Process.GetProcessById(pid);
            for (int i = 0; ((!p.HasExited) && (i < 5)); i++)
            {
                p.Kill();
                Thread.Sleep(1000 /*milliseconds */);
            }
        }
        catch
        {
            // ignore.
        }
    }

    // Only delete files not in the active processes list(global). 
    protected void DeleteFilesNotInUse(string strDir, string strFileName) 
    {
        // Deletes the files in strDir that match the strFileName pattern, skipping any whose base
        // name is a value in the global active-process map. A missing directory is logged and not
        // thrown.
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        // Works on a copy of the shared map, so changes made by other requests while this runs do
        // not affect the loop.
        Dictionary<int, string> actives = new Dictionary<int, string>(Global._activeProcessesByUser);
        try
        {
            string[] files = System.IO.Directory.GetFiles(strDir, strFileName);
            int cnt = 0;
            foreach (string file in files)
            {
                // The extension is checked again because Directory.GetFiles, given a pattern with
                // a three-letter extension such as "*.flv", also returns files whose extension
                // only starts with those letters.
                if (Path.GetExtension(file).ToUpper() == Path.GetExtension(strFileName).ToUpper())
                {
                    // A file is kept when its name without extension, for example "abc" for
                    // "abc.flv", equals any value in the active map.
                    if (!actives.ContainsValue(Path.GetFileNameWithoutExtension(file)))
                    {
                        try
                        {
                            // If one file cannot be deleted, the failure is logged and the loop
                            // goes on. cnt counts only the files that were removed.
                            System.IO.File.Delete(file);
                            cnt++;
                        }
                        catch (Exception ex)
                        {
                            Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir():Exception: {0}", ex.ToString()));
                        }
                    }
                }
            }
            Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir(): Deleted {0} files of type {1} from {2}", cnt.ToString(), strFileName, strDir));
        }
        catch (System.IO.DirectoryNotFoundException ex)
        {
            Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir():DirectoryNotFoundException {0}", ex.Message));
        }
    }


    /// <summary>
    /// Deletes every file in strDir that matches the pattern, with no check for files in use.
    /// Per-file failures are logged, and a missing directory is logged rather than thrown.
    /// </summary>
    protected void DeleteFilesinDir(string strDir, string strFileName)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        try
        {
            string[] files = System.IO.Directory.GetFiles(strDir, strFileName);
            int cnt = 0;
            foreach (string file in files)
            {
                try
                {
                    System.IO.File.Delete(file);
                    cnt++;
                }
                catch (Exception ex)
                {
                    Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir():Exception: {0}", ex.ToString()));
                }
            }
            Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir(): Deleted {0} files of type {1} from {2}", cnt.ToString(), strFileName, strDir));
        }
        catch (System.IO.DirectoryNotFoundException ex)
        {
            Global.LogEntry.Write(string.Format("MobileDevice_Default.DeleteFilesinDir():DirectoryNotFoundException {0}", ex.Message));
        }
    }

    /// <summary>
    /// Only writes the trace line.
    /// </summary>
    protected void loadImage_Click(object sender, ImageClickEventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
    }

    /// <summary>
    /// Asks the selected device to play the media named by the clicked link. The request sent is
    /// "/selected:page/seq/PLAY_MEDIA:name:", and the page is refreshed afterwards.
    /// </summary>
    protected void Media_List_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        LinkButton thisButton = (LinkButton)sender;

        string prmCommand = "PLAY_MEDIA";
        string prmDisplayName = thisButton.Text;
        // Each outgoing request takes a fresh sequence number from ELSATRARequestHandlerOut.
        string prmSeqno = ELSATRARequestHandlerOut.GetNextRequestSequenceID();

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_List_Click(): Entered Command={0}", prmCommand));

        string prmRequest = "/" + pageSelectedDevice.DeviceID.ToString() + ":" + pageDevice.DeviceID.ToString() + "/" + prmSeqno + "/" + prmCommand + ":" + prmDisplayName + ":";
        new ELSATRARequestHandlerOut(prmRequest);
        UpdatePageItems();
    }

    protected void Remote_Button_Click(object sender, ImageMapEventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        // The hotspot's PostBackValue is the remote key. The value "ELSATRA" reloads the
        // remote-control page; every other value is sent to the selected device as a command with
        // no argument.
        string remoteKey = e.PostBackValue;
        if (remoteKey != "ELSATRA")
        {
            string prmSeqno = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string prmRequest = "/" + pageSelectedDevice.DeviceID.ToString() + ":" + pageDevice.DeviceID.ToString() + "/" + prmSeqno + "/" + remoteKey + ":";
            new ELSATRARequestHandlerOut(prmRequest);
        }
        else
        {
            Load_Remote_Control_Page();
        }
    }

    protected void Trailer_Click(object sender, EventArgs e)
    {
        // The trailer URL is the text of the lbTrailer link. It is HTML-decoded so that entities
        // such as &amp; become literal characters in the GO_URL request.
        LinkButton thisButton = (LinkButton)this.FindControl("lbTrailer");
        string url = HttpUtility.HtmlDecode(thisButton.Text);
        string prmCommand = "GO_URL";
        string prmSeqno = ELSATRARequestHandlerOut.GetNextRequestSequenceID();

        string prmRequest = "/" + pageSelectedDevice.DeviceID.ToString() + ":" + pageDevice.DeviceID.ToString() + "/" + prmSeqno + "/" + prmCommand + ":" + url + ":";
        new ELSATRARequestHandlerOut(prmRequest);


    }
    protected void Go_Url_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        string url = string.Empty;
        TextBox txtGo = (TextBox)this.FindControl("txtGoUrl");
        url = txtGo.Text;
        Uri urlResult;
        // TryCreate with RelativeOrAbsolute accepts relative strings as well, so this check turns
        // away only text that cannot form any URI. Either way, the user gets a Popup entry in the
        // JSON response.
        if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out urlResult))
        {
            string prmCommand = "GO_URL";
            string prmSeqno = ELSATRARequestHandlerOut.GetNextRequestSequenceID();

            string prmRequest = "/" + pageSelectedDevice.DeviceID.ToString() + ":" + pageDevice.DeviceID.ToString() + "/" + prmSeqno + "/" + prmCommand + ":" + url + ":";
            new ELSATRARequestHandlerOut(prmRequest);
            GenerateJSONResponse("Popup", "The Url was sent successfully");
        }
        else
        {
            GenerateJSONResponse("Popup", "The Url could not be sent.  Please check the format: \r\n " + url);
        }
        UpdatePageItems();
    }




    protected void plShare_Click(object sender, EventArgs e)
    {
        Share_Playlist();
    }

    /// <summary>
    /// Uploads or re-shares the current audio playlist. It sends the user, the playlist file name
    /// and any existing share ID to the upload handler as one encrypted value, stores the returned
    /// link in the playlist's "link" element, and returns it as ShareUrl.
    /// </summary>
    protected void Share_Playlist()
    {
        // The 24-byte Key and 8-byte IV go to EncrypDecrypClass.GetEncryptedByteString to encrypt
        // the upload payload.
        Byte[] Key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        Byte[] IV = { 1, 2, 3, 4, 5, 6, 7, 8 };
        WebClient client = new WebClient();
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("User", HttpContext.Current.User.Identity.Name);
        dictionary.Add("Filename", Path.GetFileNameWithoutExtension((string)Session["AudioPlaylistPath"]));

        string existingUrl = string.Empty;
        existingUrl = GetXMLElement((string)Session["AudioPlaylistPath"], "link");

        string guid = string.Empty;
        // An empty link, or the placeholder link, is treated as never shared, so ID is sent empty.
        // Otherwise the ID query parameter of the stored link is reused.
        if (existingUrl.Equals("http://www.homemedia.example") || string.IsNullOrEmpty(existingUrl))  // No link so upload 
        {
            existingUrl = string.Empty;
        }
        else
        {
            Uri myUrl = new Uri(existingUrl);
            guid = HttpUtility.ParseQueryString(myUrl.Query).Get("ID");
        }

        dictionary.Add("ID", guid);

        // The dictionary is serialized to JSON and URL-encoded before it is encrypted.
        string encryptedData = Server.UrlEncode(new JavaScriptSerializer().Serialize(dictionary)).Replace("\"", "'");
        string passphrase = EncrypDecrypClass.GetEncryptedByteString(encryptedData, Key, IV);

        // The response body of the upload handler is used as the new share link, both in the file
        // and in the response.
        string newLink = client.DownloadString(string.Format("http://{0}/shared/plUpload.ashx?Upload={1}", Global.MYAVBOX_DOMAIN, passphrase));
        
        UpdateXMLElement((string)Session["AudioPlaylistPath"], "link", newLink);

        GenerateJSONResponse("ShareUrl", newLink);
        UpdatePageItems();
    }

    /// <summary>
    /// Sets the current playlist file's "title" element to the client's "Rename" value, if that
    /// value was sent. Errors are swallowed, and the playlist menu is reloaded whatever happens.
    /// </summary>
    protected void btnRename_Click(object sender, EventArgs e)
    {
        string prmFile = (string)Session["AudioPlaylistPath"];
        if (File.Exists(prmFile))
        {
            try
            {
                if (jsonReturnList.ContainsKey("Rename"))
                {
                    UpdateXMLElement(prmFile, "title", jsonReturnList["Rename"]);
                }
            }
            catch { }
        }
        Load_Media_Playlist_Menu(string.Empty);
    }

    /// <summary>
    /// Delete playlist file in load menu
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        // A delete failure is swallowed. The in-memory playlist is still reset and the menu
        // reloaded.
        string prmFile = (string)Session["AudioPlaylistPath"];
        if (File.Exists(prmFile))
        {
            try
            {
                File.Delete(prmFile);
            }
            catch { }
        }
        ResetPlaylist();
        Load_Media_Playlist_Menu(string.Empty);
    }

    protected void NewPlaylist_click(object sender, EventArgs e)
    {
        ResetPlaylist();
        UpdatePageItems();
    }

    /// <summary>
    /// Remove all playlist items from JukeBox
    /// </summary>
    protected void ResetPlaylist()
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }
        // Clears only the selection list of the selected device, then writes the selection map
        // back to the session.
        if (pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
        {
            pageMediaSelected[pageSelectedDevice.DeviceID].Clear();
        }
        Session["MediaSelected"] = pageMediaSelected;

        // Replaces the page device's MediaInfo entry with a fresh one. It keeps the MediaType,
        // upper-cased, and the text and media queues, so everything else in the old entry is
        // dropped.
        string tmpMediaType = Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper();
        // A new playlist name; the messages sent to this device stay
        MediaInfoStructure oldInfo = Global.MediaInfo[pageDevice.DeviceID];
        Global.MediaInfo[pageDevice.DeviceID] = new MediaInfoStructure();
        Global.MediaInfo[pageDevice.DeviceID].MediaType = tmpMediaType;
        Global.MediaInfo[pageDevice.DeviceID].TextQueue = oldInfo.TextQueue;
        Global.MediaInfo[pageDevice.DeviceID].MediaQueue = oldInfo.MediaQueue;

        // Removes any jp_Load or jp_SetPlayerView already queued in this response, so they do not
        // come with the clear and reload commands added next.
        if (jsonResponseList.ContainsKey("jp_Load"))
        {
            jsonResponseList.Remove("jp_Load");
        }
        if (jsonResponseList.ContainsKey("jp_SetPlayerView"))
        {
            jsonResponseList.Remove("jp_SetPlayerView");
        }
        GenerateJSONResponse("jp_ClearPlaylist", "");
        GenerateJSONResponse("jp_LoadPlayer", "");
    }


    protected void Text_Message_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Text_Message_Click(): Entered "));

        // A user picked from the text message list is messaged as the selected device; the one
        // selected before is kept in LastDevice, which UpdatePageItems restores on leaving.
        DeviceStructure partner = Global._alActiveDeviceList.Values.FirstOrDefault(d => sender is LinkButton && d.UserName == ((LinkButton)sender).ID);
        // This branch runs only when the last menu is the text-message list and the sender's ID
        // matches a user name. It switches to that user's device and opens messaging; the earlier
        // device is kept in Session["LastDevice"].
        if (pageMenu[pageMenu.Count - 1].MenuType == "TEXT_MESSAGE_LIST_MENU" && partner != null)
        {
            Session["LastDevice"] = pageSelectedDevice.DeviceID;
            pageSelectedDevice = partner;
            UpdateSelectedDevice();
            btnMessaging_Click(sender, e);
            return;
        }

        string txtSendText = txtMessage.Text;
        // Empty text sends nothing, but the message page is still redrawn.
        if (!string.IsNullOrEmpty(txtSendText))
        {
            SendTextMessage(pageSelectedDevice.DeviceID, txtSendText);
            txtMessage.Text = "";

            // The sent text is also recorded as an outgoing, right-aligned pane in the page
            // device's TextQueue. The entry is created first if it does not exist.
            MobileTextMessagePane messPane = new MobileTextMessagePane();
            messPane.InitRowItem(txtSendText,   HorizontalAlign.Right);
            messPane.OriginatorID = pageSelectedDevice.DeviceID;
            if (!Global.MediaInfo.ContainsKey(pageDevice.DeviceID))
            {
                Global.MediaInfo[pageDevice.DeviceID] = new MediaInfoStructure();
            }
            messPane.isOutgoing = true;
            Global.MediaInfo[pageDevice.DeviceID].TextQueue.Add(messPane);
        }
        Display_Text_Message_Page(pageSelectedDevice.DeviceID);

    }



    protected void Send_Text_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Send_Text_Click(): Entered "));

        // Unlike Text_Message_Click, this sends the text box's value without checking whether it
        // is empty.
        string txtSendText = GetTextControlValue("txtSendText", contentArea);
        
        SendTextMessage(pageSelectedDevice.DeviceID, txtSendText);
        Display_Text_Message_Page(pageSelectedDevice.DeviceID);
    }


    protected void View_Message_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.View_Message_Click(): Entered "));
        
        LinkButton thisButton = (LinkButton)sender;
        string buttonText = thisButton.Text;
        // The choice depends on the button's visible text, compared without regard to case. Text
        // that contains neither phrase does nothing.
        if (buttonText.ToUpper().Contains("VIEW MEDIA MESSAGES"))
        {
            Load_Media_Message_List_Menu();
        }
        else if(buttonText.ToUpper().Contains("VIEW TEXT MESSAGES"))
        {
            Load_Text_Message_List_Menu();
        }
    }

    /// <summary>
    /// Shows one queued media message in the content table. Its index comes from the button ID, so
    /// "MEDIA_MESSAGE_3" gives index 3.
    /// </summary>
    protected void Media_Message_Click(object sender, EventArgs e)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_Message_Click(): Entered "));

        LinkButton thisButton = (LinkButton)sender;
        string buttonID = thisButton.ID.Replace("MEDIA_MESSAGE_", "");
        // Convert.ToByte limits the index to 0 to 255. A larger number or a non-numeric suffix
        // throws.
        byte thisIndex = Convert.ToByte(buttonID);

        MediaInfoType newMedia = new MediaInfoType();
        // Works on a copy of the page device's MediaQueue. If the index is past its end, the
        // item's DisplayName and Path stay unset.
        List<MediaQItem> newList = new List<MediaQItem>(Global.MediaInfo[pageDevice.DeviceID].MediaQueue);
        int pageIndex = pageMenu.Count - 1;  // Save the previous page for the return button. 

        newMedia.Command = "PLAY_MEDIA_PATH";
        if (newList.Count > thisIndex)
        {
            newMedia.DisplayName = newList[thisIndex].Name;
            newMedia.Path = Session["AudioPlaylistPath"].ToString();
        }

        // screenHeight is the shorter screen side, as in SetAudioVideoParams. It is passed to the
        // item pane as its size.
        int screenWidth = Convert.ToInt16((Convert.ToInt16((string)Session["ScreenWidth"]) > Convert.ToInt16((string)Session["ScreenHeight"])) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);
        int screenHeight = Convert.ToInt16((screenWidth != Convert.ToInt16((string)Session["ScreenWidth"])) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);


        tblContent.Rows.Clear();

        MobileMediaItem itemPane = new MobileMediaItem();
        // Sessions whose Platform is anything other than "iPx" get the item built by
        // InitAudioItem_JWPlayer, which is also given the button ID suffix and the queue count.
        if ((string)Session["Platform"] != "iPx")
        {
            itemPane.InitAudioItem_JWPlayer(thisButton.ID, buttonID, newMedia, screenHeight, newList.Count);
        }
        else
        {
            itemPane.InitAudioItem(thisButton.ID, newMedia, screenHeight);
        }
        tblContent.Rows.Add(itemPane.TRItem);
        Global.LogEntry.Write(string.Format("MobileDevice_Default.Media_Message_Click(): ImageUrl=\r\n{0}", itemPane.TRItem.ToString()));

        // Pushes a copy of the current last menu entry, so the return button comes back to this
        // page. The session receives a new list, not the pageMenu object itself.
        pageMenu.Add(pageMenu[pageIndex]);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);

    }




    /// <summary>
    /// Adds the media item with key buttonID from the page device's MediaList to the selected
    /// device's selection list, creating the list when needed and skipping items already in it. If
    /// the selected device is another device, a PLAY_MEDIA_PATH request with the item's path is
    /// also sent to it.
    /// </summary>
    protected void QueueMedia(string buttonID)
    {
        MethodBase method;
        if (bTrace) { method = System.Reflection.MethodBase.GetCurrentMethod(); Trace(string.Format("{0}(): {1} ({2})", method.Name, (null != pageDevice) ? pageDevice.DeviceName : "null", (null != pageDevice) ? pageDevice.DeviceID.ToString() : "null")); }

        Global.LogEntry.Write(string.Format("MobileDevice_Default.QueueMedia(): Entered "));
        try
        {
            MediaInfoType mediaItem = Global.MediaInfo[pageDevice.DeviceID].MediaList[buttonID];

            if (pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
            {
                if (!pageMediaSelected[pageSelectedDevice.DeviceID].Contains(mediaItem))
                    pageMediaSelected[pageSelectedDevice.DeviceID].Add(mediaItem);
            }
            else
            {
                pageMediaSelected.Add(pageSelectedDevice.DeviceID, new List<MediaInfoType>());
                pageMediaSelected[pageSelectedDevice.DeviceID].Add(mediaItem);
            }
            Session["MediaSelected"] = pageMediaSelected;

            if (!pageDevice.DeviceID.Equals(pageSelectedDevice.DeviceID))
            {
                string prmCommand = "PLAY_MEDIA_PATH";
                string prmSeqno = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                string prmRequest = "/" + pageSelectedDevice.DeviceID.ToString() + ":" + pageDevice.DeviceID.ToString() + "/" + prmSeqno + "/" + prmCommand + ":" + mediaItem.Path + ":";
                new ELSATRARequestHandlerOut(prmRequest);
            }
        }
        catch (Exception ex)
        {
            // Any failure, such as a buttonID that is not in MediaList, is logged, and nothing
            // after the failing step runs.
            Global.LogEntry.Write(string.Format("MobileDevice_Default.QueueMedia(): ERROR - {0}", ex));
        }
    }
}
