using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;
using CyteVio;
using System.Threading;
using static Global;
using Utility.Common;
using Utility.Common.Processes;

public partial class MobileDevice30_Default : System.Web.UI.Page
{
    protected void Media_Browse_Click(object sender, EventArgs e)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Entered"));
        // Locate the corresponding media for the button clicked.
        //   If the button is clicked, property MediaItems will 
        //   contain the key, and MediaItems[key] yields the media item.
        //   if the button clicked does not include a media item for playback,
        //   PlayItem will be a null type.
        MediaInfoType mitem = null;
        int iMenu = pageMenu.Count - 1;
        string sButton = "";
        if (sender is ImageButton)
        {
            ImageButton b = (ImageButton)sender;
            sButton = b.ID;
        }
        else
        {
            LinkButton l = (LinkButton)sender;
            string key = sButton = l.ID;
            var x = pageMenu[iMenu].ButtonItems[key];
        }
        // Initialize the command, path and display name with the defaults for a directory. 
        string command = String.Format("BROWSE_{0}_LIST", Global.MediaInfo[pageDevice.DeviceID].MediaType);
        string path = "ROOT";
        string displayName = "Name";

        bool isSelected = true;
        // If an entry in MediaItems exists for the current button,
        //   we will treat it like a file (not a path).
        if (pageMenu[iMenu].MediaItems.Keys.Contains(sButton))
        {
            mitem = pageMenu[iMenu].MediaItems[sButton];
            command = mitem.Command;
            path = mitem.Path;
            displayName = mitem.DisplayName;
        }
        int ffmpegPID = 0;

        // Handle the "click".  If command is of type PLAY_MEDIA_PATH
        //   process as video, music, picture, list of video or music
        LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Command={0}", command));
        if (command != "PLAY_MEDIA_PATH")
        {
            // If this is a directory, preload the next menu items
            LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Preload next menu items"));
            Page.MaintainScrollPositionOnPostBack = false;
            GenerateJSONResponse("ScrollTop", "True");
            if(PreLoad_Media_Browse_Items(command, path))
            {
                Load_Media_Browse_Menu();
            }
        }
        else
        {
            // If this is a file, queue or stream the media to the device.
            // First, let's handle if this is being queued or dequeued.
            Page.MaintainScrollPositionOnPostBack = true;
            GenerateJSONResponse("ScrollTop", "False");
            // Clear the playlist in the event that we change devices
            //   or mediatypes for a queued action. This is handled 
            //   differently for any clients streaming.
            if (pageDevice.DeviceID.Equals(pageSelectedDevice.DeviceID))
            {
                switch (Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper())
                {
                    case "MOVIE":
                    case "RECORDED_TV":
                    case "VIDEO":

                        if (pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
                        {
                            ResetPlaylist();
                        }
                        break;
                    default:
                        if ((string)Session["CurrentMediaType"] != Global.MediaInfo[pageDevice.DeviceID].MediaType)
                        {
                            ResetPlaylist();
                        }
                        break;
                }
            }
            // Handle the button visual for queue and playlist addition.
            //   No client streaming yet so this is contained within the web client.
            LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Attempting for find TableCell Control ID=TC{0}", sButton));
            Control targetControl = this.FindControl("li_" + sButton);
            // The list item for the button may be absent. In that case the queued state is left
            // unchanged, so isSelected stays true.
            if (targetControl != null)
            {
                try
                {
                    HtmlGenericControl listItem = (HtmlGenericControl)targetControl;
                    // Item button is queued for client.
                    //    See if its already in the list of selected items.  If already there,
                    //      toggle the button.  If not already selected, add it.
                    if (pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
                    {
                        // Clicking an item that is already queued removes its highlight and treats
                        // the click as a dequeue. The list entry itself is not removed here, which
                        // is why IndexOf on it still finds the item further down.
                        if (pageMediaSelected[pageSelectedDevice.DeviceID].Contains(mitem))
                        { //If item is selected, unselect for queue
                            listItem.Attributes.Remove("class");
                            isSelected = false;
                        }
                        else
                        {
                            // Item is not found for the selected device.  Add it to the selected device's queue
                            listItem.Attributes.Add("class", "queue");
                            pageMediaSelected[pageSelectedDevice.DeviceID].Add(mitem);
                            Session["MediaSelected"] = pageMediaSelected;
                        }
                    }
                    else
                    {
                        // No items are in the selected device's queue.  Add the item to the selected device's queue.
                        //   This does not exist in the target client's queue.
                        listItem.Attributes.Add("class", "queue");
                        //   Add a new entry in the Media Selected dictionary for this device.
                        pageMediaSelected.Add(pageSelectedDevice.DeviceID, new List<MediaInfoType>());
                        pageMediaSelected[pageSelectedDevice.DeviceID].Add(mitem);
                        Session["MediaSelected"] = pageMediaSelected;
                    }
                }
                catch { }
            }

            // For remote clients, queue the media item to the selected client.
            if (!pageDevice.DeviceID.Equals(pageSelectedDevice.DeviceID))
            {

                string requestid = ELSATRARequestHandlerOut.GetNextRequestSequenceID();

                string req = String.Format("/{0}:{1}/{2}/{3}:{4}:", 
                    pageSelectedDevice.DeviceID, 
                    pageDevice.DeviceID, 
                    requestid, 
                    command,
                    path);
                new ELSATRARequestHandlerOut(req);
                Page.MaintainScrollPositionOnPostBack = true;
                GenerateJSONResponse("ScrollTop", "False");
                UpdatePageItems();
                return;
            }

            LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Entered Streaming Section"));
            // Render the output type for streaming.  
            //   Queued media to the local client is transcoded.  Pictures are ok but all other media types 
            //     will transcode and force a playlist.
            //   This can be changed later, but some media playback apps cannot handle different transcoder settings.
            int iLongWidth = Convert.ToInt16(Convert.ToInt16((string)Session["ScreenWidth"]) > Convert.ToInt16((string)Session["ScreenHeight"]) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);
            int iShortWidth = Convert.ToInt16(iLongWidth != Convert.ToInt16((string)Session["ScreenWidth"]) ? (string)Session["ScreenWidth"] : (string)Session["ScreenHeight"]);

            // Switch on transcode type (media)
            LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Attempting to stream {0}", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper()));
            switch (Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper())
            {
                case "PICTURE": // Image compression
                    // Pictures are requested at the larger screen dimension, with a height of "0".
                    int iSize = Math.Max(Convert.ToInt16((string)Session["ScreenWidth"]), Convert.ToInt16((string)Session["ScreenHeight"]));
                    string filename = Path.GetFileName(path);
                    // generate CAB handler for displaying image placeholder
                    string sURL = String.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}&type=Picture&Cache={4}", filename, sButton, iSize.ToString(), "0", HttpUtility.UrlEncode(displayName));
                    GenerateJSONResponse("ShowImagePlayer", sURL);
                    Session["CurrentMediaType"] = Global.MediaInfo[pageDevice.DeviceID].MediaType;
                    GenerateJSONResponse("ScrollTop", "False");
                    UpdatePageItems();
                    break;

                case "MUSIC":
                    LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Queuing media item for Device={0}", pageSelectedDevice.DeviceID));
                    //   Update the list of media in the PlayList - add the choosen cab for playback - update page image,
                    //     music playliist in CAB, media type; scroll top; refresh page objects on page.
                    UpdateXMLPlaylist(0);
                    if (isSelected)
                    {
                        // A full jPlayer load is sent only for the first selection or a change of
                        // media type. Later selections send just jp_Add with the index of the
                        // newest item.
                        if (!jsonReturnList.ContainsKey("CurrentItemIndex") || (string)Session["CurrentMediaType"] != Global.MediaInfo[pageDevice.DeviceID].MediaType)
                        {
                            // Add Load jp_Load - this is only necessary if this is the first selection
                            //  or changing to a new media type
                            if (!jsonResponseList.ContainsKey("jp_Load"))
                            {
                                jsonResponseList.Add("jp_Load", String.Format("{0}/{1}?cache={2}", Page.ResolveUrl("~/playlists"), Path.GetFileName((string)Context.Session["AudioPlaylistPath"]), Generate.RandomAlphaNumeric(5)));
                                jsonResponseList.Add("jp_MediaType", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper());
                                GenerateJPlayerPlaylist(0);
                            }
                        }
                        else
                        {
                            // Add Song jp_Add
                            int playlistIndex = pageMediaSelected[pageSelectedDevice.DeviceID].Count - 1;
                            jsonResponseList.Add("jp_Add", playlistIndex.ToString());
                            GenerateJPlayerPlaylist(playlistIndex);

                        }
                    }
                    else
                    {
                        // Remove song jp_Remove
                        int playlistIndex = pageMediaSelected[pageSelectedDevice.DeviceID].IndexOf(mitem);
                        jsonResponseList.Add("jp_Remove", playlistIndex.ToString());
                    }
                    Session["CurrentMediaType"] = Global.MediaInfo[pageDevice.DeviceID].MediaType;
                    // With more than one item queued, the page keeps its scroll position. The
                    // first item instead scrolls to the top and switches the player view.
                    if (pageMediaSelected[pageSelectedDevice.DeviceID].Count > 1)
                    {
                        GenerateJSONResponse("ScrollTop", "False");
                    }
                    else
                    {
                        GenerateJSONResponse("ScrollTop", "True");
                        GenerateJSONResponse("jp_SetPlayerView", "3");
                    }
                    UpdatePageItems();
                    break;

                case "MOVIE":
                case "RECORDED_TV":
                case "VIDEO":
                    LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Queuing media item for Device={0}", pageSelectedDevice.DeviceID));
                    //   Update the transcode media if this is a new song, transcoding, ffmpeg process, set the CAB for the player
                    //     Update music in CAB, media type; scroll top; refresh page objects on page.
                    ffmpegPID = StartVideoTranscode(Context, mitem);
                    // A PID of 0 means no stream was registered, so Global.ActiveStreams must not
                    // be indexed with it. The error text is appended to any ErrMsg already in the
                    // response.
                    if (ffmpegPID == 0)
                    {
                        // Transcoder Failed  
                        string logEntry = String.Format("Transcoder failed to start.  Invalid media type or media location", ffmpegPID.ToString());

                        if (!jsonResponseList.ContainsKey("ErrMsg"))
                        {
                            jsonResponseList.Add("ErrMsg", logEntry);
                        }
                        else
                        {
                            jsonResponseList["ErrMsg"] = string.Format("{0}\r\n{1}", jsonResponseList["ErrMsg"], logEntry);
                        }
                    }
                    else
                    {
                        // iOS clients are redirected straight to the transcoded file instead of
                        // the in-page player. The three-second sleep gives the transcoder more
                        // output before the redirect.
                        if (Global.ActiveStreams[ffmpegPID].Transcoder.PlatformInfo.Browser.Equals("iOS"))
                        {
                            Thread.Sleep(3000);
                            //   Stream if the file is an iPhone (due to a know bug) - see: http://www.pebblecode.com/blog/jplayer-and-videos-on-ipads.
                            string redirectURL = String.Format("{0}/{1}", Page.ResolveClientUrl(Global.TRANSCODE_URL), Path.GetFileName(Global.ActiveStreams[ffmpegPID].Transcoder.OutputVideo.VideoPath));
                            GenerateJSONResponse("Redirect", redirectURL);
                        }
                        else
                        {
                            if (isSelected)
                            {
                                jPlayerVideoPlay(ffmpegPID);
                                Session["CurrentMediaType"] = Global.MediaInfo[pageDevice.DeviceID].MediaType;
                            }
                            else
                            {
                                // Push the item index on jp_Remove.
                                int playlistIndex = pageMediaSelected[pageSelectedDevice.DeviceID].IndexOf(mitem);
                                jsonResponseList.Add("jp_Remove", playlistIndex.ToString());

                            }

                        }
                        Page.MaintainScrollPositionOnPostBack = false;
                        GenerateJSONResponse("ScrollTop", "True");
                    }
                    UpdatePageItems();
                    break;

                default:
                    LogEntry.Write(String.Format("MobileDevice_Default.Media_Browse_Click(): Unhandled media type for streaming.  Queuing media item"));
                    // Media types not handled above are only queued and are not streamed.
                    QueueMedia(sButton);
                    break;
            }

            return;
        }
    }

    /// <summary>
    /// Writes the playlist for the stream, then tells jPlayer to reload it. The random cache value
    /// forces a fresh fetch, and the response carries the output size of the stream.
    /// </summary>
    private void jPlayerVideoPlay(int ffmpegPID)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        //   Update the transcode media if this is a new song, transcoding, ffmpeg process, set the CAB for the player
        //     Update music in CAB, media type; scroll top; refresh page objects on page.
        UpdateXMLPlaylist(ffmpegPID);
        GenerateJSONResponse("jp_Load", String.Format("{0}/{1}?cache={2}", Page.ResolveUrl("~/playlists"), Path.GetFileName((string)Session["AudioPlaylistPath"]), Generate.RandomAlphaNumeric(5)));
        GenerateJSONResponse("jp_MediaType", Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper());
        //  Use jp_Add, jPlayer should refresh using playlist Cache
        GenerateJPlayerPlaylist(0);
        GenerateJSONResponse("VideoWidth", Global.ActiveStreams[ffmpegPID].Transcoder.OutputVideo.Width.ToString());
        GenerateJSONResponse("VideoHeight", Global.ActiveStreams[ffmpegPID].Transcoder.OutputVideo.Height.ToString());
        GenerateJSONResponse("jp_SetPlayerView", "1");
    }

    /// <summary>
    /// Starts or reuses an ffmpeg transcode for the item. It returns the ffmpeg PID, or 0 on any
    /// failure, with exceptions logged rather than thrown.
    /// </summary>
    private int StartVideoTranscode(HttpContext context, MediaInfoType minfo)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        LogEntry.Write(String.Format("MobileDevice_Default.StartVideoTranscode(): {0}", "Entered"));

        int ffmpegPID = 0;
        try
        {
            // An item with no path cannot be transcoded, and 0 tells the caller that the transcode
            // failed.
            if (string.IsNullOrEmpty(minfo.Path))
            {
                return 0;
            }
            VideoTranscoder transcoder = new VideoTranscoder(context);
            transcoder.PlatformInfo = GetPlatformInfo();
            try
            {
                // A missing or non-numeric session value falls back to 1000000. Convert.ToInt32 of
                // null gives 0, which does not throw, so a null value leaves the speed at 0.
                transcoder.ConnectionSpeed = Convert.ToInt32(Session["ConnectionSpeed"]);
            }
            catch
            {
                transcoder.ConnectionSpeed = 1000000;
            }
            transcoder.InitializeVideos(minfo.Path);
            // A non-zero result reuses a running transcode for the same input, and no new thread
            // is started.
            ffmpegPID = GetExistingProcess(transcoder);
            if (ffmpegPID.Equals(0))
            {
                //  Remove old active streams and their transcodings.
                RemoveActiveStreams();
                // Create a new thread and start it.  This thread will create new media
                //   The reason we do not wait for transcoding to finish is that we 
                //   want to periodically stream a video with 3 segments and replace the oldest.  
                //   The first segment is sufficient to begin playback.
                Thread transcodeThread = new Thread(new ThreadStart(transcoder.Transcode));
                // The thread is not joined. Playback can begin once the first output file exists,
                // while the transcoder keeps producing the later parts.
                transcodeThread.Start();

                //   Now, wait for a "complete" video stream video to be available 
                int iWait = 0;
                bool bFailed = false;

                // Wait until the file exists and the transcoder has exposed its process
                while ((!System.IO.File.Exists(transcoder.OutputVideo.VideoPath) || transcoder.FFmpegProcess == null) && iWait < 300 && !bFailed)
                {

                    if (transcoder.FFmpegProcess != null)
                    {
                        // The PID is taken as soon as the transcoder exposes its process, so a run
                        // that never writes the output file still reports a non-zero PID here. The
                        // check after the loop resets it to 0 in that case.
                        ffmpegPID = transcoder.FFmpegProcess.Id;
                        if (transcoder.FFmpegProcess.HasExited)
                        {
                            bFailed = true;
                        }
                    }
                    Thread.Sleep(100);
                    iWait++;
                }
                if (transcoder.FFmpegProcess != null)
                    ffmpegPID = transcoder.FFmpegProcess.Id;
                // First, update the ActiveStreamsCAB with transcoder, output video AND PID
                StreamType s = new StreamType();
                s.Device = pageDevice.DeviceID;
                s.User = pageDevice.DeviceName;
                s.Transcoder = transcoder;

                // A stream is registered only when both a PID and the output file exist. Callers
                // treat 0 as failure, and every other return value is a key into
                // Global.ActiveStreams.
                if ((!ffmpegPID.Equals(0)) && System.IO.File.Exists(transcoder.OutputVideo.VideoPath))
                {
                    // Global.ActiveStreams is shared across requests, so additions and removals go
                    // through Global._BigLock. A duplicate PID key makes Add throw, and the catch
                    // below then logs the error and returns that PID without a stream entry.
                    lock (Global._BigLock)
                    {
                        Global.ActiveStreams.Add(ffmpegPID, s);
                        // The web service's ResetActiveStreams finds a user's streams here
                        Global._activeTranscoders[ffmpegPID] = transcoder;
                        Global._activeProcessesByUser[ffmpegPID] = s.User;
                    }
                    //  Wait 1 second for stabilization of the video
                    Thread.Sleep(1000);
                }
                else
                {
                    ffmpegPID = 0;
                }
            }
        }
        catch (Exception ex)
        {
            //  Something is wrong if we fell through here.  Let's log an error
            LogEntry.Write(String.Format("MobileDevice_Default.StartVideoTranscode(): ***Exception. Exited with:\r\n{0}", ex.ToString()));
        }

        return ffmpegPID;

    }

    private int CalculateConnectionSpeed()
    {
        // Starts at 1 KB and doubles while a flush takes under a second, stopping once the size
        // reaches 4096. The sizes tried are 1024, 2048 and 4096.
        int iTransferSize = 1024; //size of data to transfer to compute speed 1 KB
        DateTime startTime, endTime;
        int speed = 0;
        TimeSpan transferTime = DateTime.Now - DateTime.Now;
        bool bContinue = false;
        string INCREMENT_STRING = "\n";
        string outstring = INCREMENT_STRING;
        try
        {
            while (!bContinue)
            {
                int currentLength = outstring.Length;
                //add more data to string
                for (int newLength = iTransferSize * 1000 / INCREMENT_STRING.Length, j = currentLength; j < newLength; j += j)
                {
                    outstring += outstring;
                }
                Response.Write(outstring);
                startTime = DateTime.Now;
                Response.Flush();
                endTime = DateTime.Now;
                transferTime = endTime - startTime;
                LogEntry.Write(String.Format("content_Default.CalculateConnectionSpeed(): Transferrred {0} bytes in {1} seconds", iTransferSize.ToString(), transferTime.TotalSeconds.ToString()));
                // TimeSpan.Seconds is only the whole-second part, so a transfer of 1.5 s counts as
                // 1 and a transfer of 0.9 s counts as 0.
                if (transferTime.Seconds < 1 && iTransferSize < 4096)
                {//Note: After browser receives the data, it will decide whether to display it or not. Since IE doesnt display data on every newline/carriage return it may take some more time to receive.
                    iTransferSize += iTransferSize;
                }
                else
                {
                    bContinue = true;
                }
            }
            // The result is bits per second. For example, 4096 * 1000 * 8 / 2 s gives 16384000. A
            // zero transfer time divides to infinity before the int cast.
            speed = (int)(iTransferSize * 1000 * 8 / transferTime.TotalSeconds);
        }
        catch (Exception ex)
        {
            LogEntry.Write(String.Format("content_Default.CalculateConnectionSpeed(): EXCEPTION: {0}", ex.ToString()));
            return 0;
        }
        return speed;
    }

    /// <summary>
    /// Builds the setup script for the jwplayer element "jsmediaplayer" at a fixed 720 x 404 size.
    /// The paths are inserted as they are, inside double quotes.
    /// </summary>
    private string GetJSstring(string imgPath, string videoPath)
    {

        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        var splayer = new StringBuilder();
        splayer.Append("<script type=\"text/javascript\"> ");
        splayer.Append("jwplayer(\"jsmediaplayer\").setup({");
        splayer.Append("height: 404,");
        splayer.Append("width: 720,");
        splayer.Append("autostart: true,");
        splayer.Append("allowfullscreen: true,");
        splayer.Append(String.Format("file: \"{0}\",",
                videoPath));
        splayer.Append("flashplayer: \"jwplayer/player.swf\",");
        splayer.Append(String.Format("image: \"{0}\"",
                imgPath));
        splayer.Append("});");
        splayer.Append("</script>");
        return splayer.ToString();
    }


    /// <summary>
    /// Both embed builders index Global.ActiveStreams by FFMpegID, so the ID must belong to a
    /// registered stream.
    /// </summary>
    private HtmlGenericControl GetJWPlayerEmbedHTML_Video(string btnID, int FFMpegID)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        var selObjEmbed = new HtmlGenericControl("embed");
        selObjEmbed.Attributes.Add("flashvars", "\"file=" + String.Format("VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}",
                                                        Path.GetFileName(Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.VideoPath),
                                                        btnID,
                                                        FFMpegID.ToString(),
                                                        Generate.RandomAlphaNumeric(15)) + "\" ");
        selObjEmbed.Attributes.Add("allowfullscreen", "\"true\" ");
        selObjEmbed.Attributes.Add("allowscriptaccess", "\"always\" ");
        selObjEmbed.Attributes.Add("id", "\"player1\" ");
        selObjEmbed.Attributes.Add("name", "\"player1\" ");
        selObjEmbed.Attributes.Add("src", "\"player.swf\" ");
        selObjEmbed.Attributes.Add("width", String.Format("\"{0}\" ", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Width.ToString()));
        selObjEmbed.Attributes.Add("height", String.Format("\"{0}\" ", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Height.ToString()));
        return selObjEmbed;
    }

    /// <summary>
    /// Audio uses the session's playlist file at a fixed 300 x 30 size. btnID is not used.
    /// </summary>
    private HtmlGenericControl GetJWPlayerEmbedHTML_Audio(string btnID)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }

        string sURL = String.Format("{0}/{1}?cache={2}",
            Page.ResolveUrl("~/playlists"),
            Path.GetFileName((string)Context.Session["AudioPlaylistPath"]),
            Generate.RandomAlphaNumeric(5));
        string sRedirect = String.Format("{0}?autostart=true&repeat=always&backcolor=222222&frontcolor=ffffff&cache={1}",
            sURL,
            Generate.RandomAlphaNumeric(15)
            );
        HtmlGenericControl selObjEmbed = new HtmlGenericControl("embed");
        selObjEmbed.Attributes.Add("flashvars", "file=" + sRedirect);
        selObjEmbed.Attributes.Add("allowfullscreen", "true ");
        selObjEmbed.Attributes.Add("allowscriptaccess", "always ");
        selObjEmbed.Attributes.Add("id", "player1");
        selObjEmbed.Attributes.Add("name", "player1");
        selObjEmbed.Attributes.Add("src", "player.swf ");
        selObjEmbed.Attributes.Add("width", string.Format("{0}", 300));
        selObjEmbed.Attributes.Add("height", string.Format("{0}", 30));
        return selObjEmbed;
    }

    private string GetJWPlayerEmbed(string btnID, int FFMpegID)
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        var selObjEmbed = new StringBuilder();
        selObjEmbed.Append("<embed ");
        selObjEmbed.Append("flashvars=\"file=" + String.Format("VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}",
                                                        Path.GetFileName(Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.VideoPath),
                                                        btnID,
                                                        FFMpegID.ToString(),
                                                        Generate.RandomAlphaNumeric(15)) + "\" ");
        selObjEmbed.Append("allowfullscreen=\"true\" ");
        selObjEmbed.Append("allowscriptaccess=\"always\" ");
        selObjEmbed.Append("id=\"player1\" ");
        selObjEmbed.Append("name=\"player1\" ");
        selObjEmbed.Append("src=\"player.swf\" ");
        selObjEmbed.Append(String.Format("width=\"{0}\" ", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Width.ToString()));
        selObjEmbed.Append(String.Format("height=\"{0}\" ", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Height.ToString()));
        selObjEmbed.Append("/> ");
        return selObjEmbed.ToString();
    }

    /// <summary>
    /// Streams are removed when their device is no longer active, or when more than 2 minutes have
    /// passed since the stream started and it is not actively streaming.
    /// </summary>
    private void RemoveOrphanedStreams()
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        List<int> removedStream = new List<int>();
        foreach (KeyValuePair<int, StreamType> pair in activeStreams)
        {
            int FFMpegPID = pair.Key;
            TimeSpan unActiveInterval = System.DateTime.Now - pair.Value.Transcoder.OutputVideo.StreamStartTime;
            StreamType s = pair.Value;
            // See if the device is still active.  If not, remove it.
            if (!(Global._alActiveDeviceList.ContainsKey(s.Device))
                //  The assumption is that 2 minutes would be long enough to start any stream playback
                //     and the stream is not actively streaming. 
                || ((unActiveInterval.TotalMinutes > 2 && !(Global.ActiveStreams[FFMpegPID].Transcoder.OutputVideo.bActivelyStreaming))))
            {

                try
                {
                    // Clearing bKeepAlive signals the transcoder to stop. Keys are collected and
                    // removed after the loop, because the loop iterates activeStreams.
                    Global.ActiveStreams[FFMpegPID].Transcoder.bKeepAlive = false;
                    Thread.Sleep(500);
                    removedStream.Add(FFMpegPID);
                }
                catch (Exception e) { }
            }
        }
        foreach(int removeKey in removedStream)
        {
            lock (Global._BigLock)
            {
                try
                {
                    Global.ActiveStreams.Remove(removeKey);
                }
                catch (Exception e){}
            }
        }
    }

    /// <summary>
    /// Kills every ffmpeg-ELSATRA process whose parent PID is not a key in activeStreams. This relies
    /// on stream keys matching the parent of the named process.
    /// </summary>
    protected void RemoveOrphanedProcesses()
    {
        LogEntry.Write(String.Format("MobileDevice_Default.RemoveOrphanedProcesses(): {0}", "Entered"));
        string processName = @"ffmpeg-ELSATRA";
        var possibleProcesses = Process.GetProcessesByName(processName);
        LogEntry.Write(String.Format("MobileDevice_Default.RemoveOrphanedProcesses(): {0} process found with name: {1}",
            possibleProcesses.Count().ToString(), processName));
        foreach (var possibleMatch in possibleProcesses)
        {
            Process parentProcess = ParentProcessUtilities.GetParentProcess(possibleMatch.Id);
            if (!activeStreams.ContainsKey(parentProcess.Id))
            {
                try{
                    LogEntry.Write(String.Format("MobileDevice_Default.RemoveOrphanedProcesses(): Killing unassigned process {0}", possibleMatch.Id.ToString()));
                    possibleMatch.Kill();
                } catch (Exception e)
                {
                    LogEntry.Write(String.Format("MobileDevice_Default.RemoveOrphanedProcesses(): Exception when attempting to kill process id {0}:  Exception: {1}"
                            , possibleMatch.Id.ToString(), e.ToString()));
                }
            }
        }


    }

    /// <summary>
    /// Deletes transcode output that no registered stream still claims, and keeps web.config. Temp
    /// files are kept when their base name equals that of a stream's temp input. Output files are
    /// kept when their base name contains the base name of a stream's output, which covers numbered
    /// segments such as name0.ts.
    /// </summary>
    protected void RemoveOrphanedVideoFiles()
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        // Clean up any orphaned files which do not have an ffmpeg transcoder running.

        //  Delete orphaned temp video/audio files 
        try
        {
            string[] files = Directory.GetFiles(Path.Combine(Context.Server.MapPath(Global.TRANSCODE_URL), "temp"), "*.*");
            int iCount = 0;
            foreach (string file in files)
            {
                // Bypass web.config
                bool bDelete = true;
                if (Path.GetFileName(file).ToLower().Equals("web.config"))
                    bDelete = false;
                else
                {
                    //Get the media from the source video removed by comparing the input video file for a null file
                    foreach (KeyValuePair<int, StreamType> pair in activeStreams)
                    {
                        StreamType s = pair.Value;
                        // If the file is matches the input video (and partial temp video file names match), do not delete
                        if (Path.GetFileNameWithoutExtension(file).Equals(Path.GetFileNameWithoutExtension(s.Transcoder.InputVideo.tempVideoPath)))
                        {
                            bDelete = false;
                            break;
                        }
                    }
                }
                if (bDelete)
                {
                    try
                    {
                        File.Delete(file);
                        iCount++;
                    }
                    catch (Exception e)
                    {
                        LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir():Exception: {0}", e.ToString()));
                    }
                }
            }
            LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir(): Deleted {0} files of type {1} from {2}",
                                    iCount.ToString(), "*.*", Path.Combine(Context.Server.MapPath(Global.TRANSCODE_URL), "temp")));
        }
        catch (DirectoryNotFoundException e)
        {
            LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir():DirectoryNotFoundException {0}", e.Message));
        }

        //  Delete orphaned video/audio files
        Dictionary<string, string> fileTypes = new Dictionary<string,string>() 
        {
            {"*.flv", Context.Server.MapPath(Global.STREAM_URL)},
            {"*.mp4", Context.Server.MapPath(Global.STREAM_URL)}, 
            {"*.webm", Context.Server.MapPath(Global.STREAM_URL)},
            {"*.m3u8", Context.Server.MapPath(Global.TRANSCODE_URL)},
            {"*.ts", Context.Server.MapPath(Global.STREAM_URL)},
            {"*.temp", Context.Server.MapPath(Global.TRANSCODE_URL)},
            {"*.log", Context.Server.MapPath(Global.TRANSCODE_URL)},
            {"*.mbtree", Context.Server.MapPath(Global.TRANSCODE_URL)}
        };
        foreach (KeyValuePair<string, string> type in fileTypes)
        {
            String sMedia = type.Value;
            String sType = type.Key;

            try
            {
                string[] files = Directory.GetFiles(sMedia, sType);
                int iCount = 0;
                foreach (string file in files)
                {
                    bool bDelete = true;
                    //Get the media from the source video removed by comparing the input video file for a null file
                    foreach (KeyValuePair<int, StreamType> pair in activeStreams)
                    {
                        StreamType s = pair.Value;
                        // If the file is matches the output video (and partial video file names match), do not delete
                        if (Path.GetFileNameWithoutExtension(file).Contains(Path.GetFileNameWithoutExtension(s.Transcoder.OutputVideo.VideoPath)))
                        {
                            bDelete = false;
                            break;
                        }

                    }
                    if (bDelete)
                    {
                        try
                        {
                            File.Delete(file);
                            iCount++;
                        }
                        catch (Exception e)
                        {
                            LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir():Exception: {0}", e.ToString()));
                        }
                    }
                }
                LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir(): Deleted {0} files of type {1} from {2}", iCount.ToString(), sType, sMedia));
            }
            catch (DirectoryNotFoundException e)
            {
                LogEntry.Write(String.Format("MobileDevice_Default.DeleteFilesinDir():DirectoryNotFoundException {0}", e.Message));
            }
        }
    }

    /// <summary>
    /// Stops this device's streams. The ffmpeg process is given up to 5 tries of 500 ms, about 2.5
    /// seconds, to exit after keep-alive is cleared, and is killed if it is still running. The
    /// output file is then deleted.
    /// </summary>
    private void RemoveActiveStreams()
    {
        if (bTrace)
        {
            System.Reflection.MethodBase mi = System.Reflection.MethodBase.GetCurrentMethod();
            Trace(String.Format("{0}(): {1} ({2})", mi.Name, (pageDevice != null ? pageDevice.DeviceName : "null"), (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }
        foreach (KeyValuePair<int, StreamType> pair in activeStreams)
        {
            StreamType s = pair.Value;
            if (s.Device.Equals(pageSelectedDevice.DeviceID))
            {
                int FFMpegPID = pair.Key;
                try
                {
                    // Process.GetProcessById throws for a PID that is not running. The catch then
                    // skips the stop and delete, but the entry is still removed below.
                    Process p = Process.GetProcessById(FFMpegPID);
                    if (p != null)
                    {
                        Global.ActiveStreams[FFMpegPID].Transcoder.bKeepAlive = false;
                        int iCounter = 0;
                        while (!Global.ActiveStreams[FFMpegPID].Transcoder.FFmpegProcess.HasExited && iCounter < 5)
                        {
                            Thread.Sleep(500);
                            iCounter++;
                        }
                        if (!Global.ActiveStreams[FFMpegPID].Transcoder.FFmpegProcess.HasExited)
                        {
                            KillProcessbyID(FFMpegPID);
                        }
                    }
                    if (System.IO.File.Exists(s.Transcoder.OutputVideo.VideoPath))
                    {
                        System.IO.File.Delete(s.Transcoder.OutputVideo.VideoPath);
                    }
                }
                catch (Exception)
                {
                }
                // The entry is removed under the shared lock even when stopping the process
                // failed.
                lock (Global._BigLock)
                {
                    Global.ActiveStreams.Remove(FFMpegPID);
                }
                Thread.Sleep(500);
            }
        }
    }

}
