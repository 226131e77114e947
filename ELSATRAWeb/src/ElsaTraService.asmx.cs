/*
 * Exposes script-callable web methods that return media catalogue data as JSON to a browser
 * session. Each session-enabled method first runs Initialize, which loads the device records kept
 * in the session and checks them against the shared active-device table in Global. If the check
 * fails, the connection is flagged as reset. If it passes, the device's last access time is
 * stamped. On a valid device, Initialize also stops every transcoding process recorded under the
 * selected device's name, removing its entries from the shared Global tables under Global._BigLock
 * and deleting its temporary files. GetMediaData then turns one of the global media lists into an
 * array of Media records wrapped in an Items object, or clears the session and returns the reset
 * flag instead.
 */
using ELSATRA.Security;
using CyteVio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class _30WebService : System.Web.Services.WebService
{
    private const int MAX_IMAGE_PER_PAGE = 5;

    private List<Global.MenuItem> pageMenu;

    private Global.DeviceStructure pageDevice;
    private Global.DeviceStructure pageSelectedDevice;

    private Table tblContent;

    private int screenMin;
    private int screenMax;

    private Dictionary<byte, bool> pageDeviceConnectNotifyFlags = new Dictionary<byte, bool>();

    private bool bConnectionReset = false;

    private Dictionary<string, string>[] MediaBrowseListOptions = new Dictionary<string, string>[] { };

    private Dictionary<string, bool> jsonResponseList = new Dictionary<string, bool>();

    /// <summary>
    /// Serializes jsonResponseList on each read, so it holds only what Initialize has added during
    /// this request.
    /// </summary>
    private string JSONResetResponse
    {
        get
        {
            return new JavaScriptSerializer().Serialize(jsonResponseList);
        }
    }

    public _30WebService()
    {
    }

    private void Initialize()
    {
        pageDevice = (Global.DeviceStructure)Session["Device"];
        pageSelectedDevice = (Global.DeviceStructure)Session["SelectedDevice"];

        // A session that never registered a device is reset like one whose device has gone
        bConnectionReset = pageDevice == null || pageSelectedDevice == null || !ValidateActiveDevice();

        if (!bConnectionReset)
        {
            // Stores the smaller and larger of the session's width and height, so orientation does
            // not matter: 1024 wide and 768 high gives screenMin 768 and screenMax 1024.
            screenMin = (System.Convert.ToInt16(Session["ScreenWidth"]) <= System.Convert.ToInt16(Session["ScreenHeight"])) ? (System.Convert.ToInt16(Session["ScreenWidth"])) : (System.Convert.ToInt16(Session["ScreenHeight"]));
            screenMax = (System.Convert.ToInt16(Session["ScreenWidth"]) >= System.Convert.ToInt16(Session["ScreenHeight"])) ? (System.Convert.ToInt16(Session["ScreenWidth"])) : (System.Convert.ToInt16(Session["ScreenHeight"]));

            // Runs on every successful Initialize, so each session-enabled call ends any transcode
            // still recorded for the selected device.
            ResetActiveStreams();

            //check for active device and update last access time
            lock (Global._BigLock)
            {
                // ValidateActiveDevice has just confirmed this key exists, and the write is made
                // under the shared lock used by the other per-stream tables.
                Global._alActiveDeviceList[pageDevice.DeviceID].LastUpdate = DateTime.Now;
            }

        }
        else
        {
            // This makes JSONResetResponse produce {"bConnectionReset":true}.
            jsonResponseList.Add("bConnectionReset", true);
        }
    }

    /// <summary>
    /// Returns true only when the session device's ID is present in the global active list and the
    /// name stored there equals the session device's name.
    /// </summary>
    private bool ValidateActiveDevice()
    {
        bool retVal = true;

        if (!Global._alActiveDeviceList.ContainsKey(pageDevice.DeviceID))
        {
            retVal = false;
        }
        else if (Global._alActiveDeviceList[pageDevice.DeviceID].DeviceName != pageDevice.DeviceName)
        {
            retVal = false;
        }

        return retVal;
    }

    private void ResetActiveStreams()
    {
        // Snapshots are taken so the loop can keep enumerating while RemoveStream deletes from the
        // global tables, and so the transcoder's file paths remain readable after its entry is
        // gone.
        Dictionary<int, TranscodeEngine> tmpTranscoders = new Dictionary<int, TranscodeEngine>(Global._activeTranscoders);
        Dictionary<int, string> tmpSessionArray = new Dictionary<int, string>(Global._activeProcessesByUser);

        if(tmpSessionArray.ContainsValue(pageSelectedDevice.DeviceName))
        {
            foreach (KeyValuePair<int, string> kvPair in tmpSessionArray)
            {
                if (kvPair.Value == pageSelectedDevice.DeviceName)
                {
                    // Any exception here, such as an ID missing from the transcoder snapshot,
                    // skips the rest of this entry and the loop continues with the next process.
                    try
                    {
                        int i = kvPair.Key;

                        lock(Global._BigLock)
                        {
                            // Keep-alive is cleared before streaming is marked off, and the
                            // half-second sleep holds the shared lock, which blocks other requests
                            // for that time.
                            Global._activeTranscoders[i].bKeepAlive = false;
                            System.Threading.Thread.Sleep(500);
                            Global._activeTranscoders[i].OutputVideo.bActivelyStreaming = false;
                        }

                        System.Threading.Thread.Sleep(1000);

                        // The kill comes before the table removal, and kill failures are ignored,
                        // so the entries are removed even when the process has already exited.
                        KillProcessbyID(i);
                        RemoveStream(i);

                        System.Threading.Thread.Sleep(500);

                        // Reads from the snapshot because RemoveStream has already dropped this
                        // transcoder from the global table.
                        if (System.IO.File.Exists(tmpTranscoders[i].InputVideo.tempVideoPath))
                        {
                            //remove input temp file
                            System.IO.File.Delete(tmpTranscoders[i].InputVideo.tempVideoPath);
                        }

                        if (System.IO.File.Exists(tmpTranscoders[i].OutputVideo.VideoPath))
                        {
                            //remove out temp file
                            System.IO.File.Delete(tmpTranscoders[i].OutputVideo.VideoPath);
                        }

                    }
                    catch (Exception){}
                }
            }
        }

    }

    #region Utility Functions

    /// <summary>
    /// Looks up the operating-system process by ID and kills it. A failed lookup, such as for an ID
    /// with no running process, throws and is ignored here.
    /// </summary>
    protected void KillProcessbyID(int pid)
    {
        try
        {
            Process proc = Process.GetProcessById(pid);
            proc.Kill();
            System.Threading.Thread.Sleep(500); 
        }
        catch
        {
            //disregard error, probably due to streaming already being stopped.
        }
    }

    /// <summary>
    /// Removes the ID from every per-stream table inside one lock, so other requests never see a
    /// stream half-removed.
    /// </summary>
    protected void RemoveStream(int processID)
    {
        lock (Global._BigLock)
        {
            Global._activeProcessesByUser.Remove(processID);
            Global._activeStreamNames.Remove(processID);
            Global._activeStreamUrls.Remove(processID);
            Global._activeVideoUrls.Remove(processID);
            Global._activeInputVideos.Remove(processID);
            Global._activeOutputVideos.Remove(processID);
            Global._activeTranscoders.Remove(processID);
            Global.ActiveStreams.Remove(processID);
        }
    }

    #endregion Utility Functions
  
    # region Web Service Methods

 
    [WebMethod(EnableSession = true)]
    public string HelloWorld()
    {
        return "Hello World";
    }

    [WebMethod]
    public string HelloToYou(string name)
    {
      return "Hello " + name;
    }
    
    [WebMethod]
    [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
    public string GetDeviceList(string name)
    {

	   String JSONString = String.Empty;
	   return JSONString;
    }

	
    /// <summary>
    /// Returns {"Items":[…]} for type Movie, Music, Picture, Video or TV. Any other type leaves the
    /// source list empty, so the loop never runs and the result is {"Items":[]}.
    /// </summary>
    [WebMethod(EnableSession=true)]
    [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
    public string GetMediaData(string type, string nocache)
    {
        // Must come first because it loads the device fields and sets bConnectionReset.
        Initialize();

        if (bConnectionReset)
        {
            // Clearing the session means later calls also find no device and keep receiving the
            // reset response.
            Session.Clear();
            return JSONResetResponse;
        }
        
        List<Media> MediaList = new List<Media>();
        Dictionary<string, Global.MediaInfoType> MediaSourceList = new Dictionary<string, Global.MediaInfoType>();

        switch (type)
        {
            case ("Movie"):
                // A copy is iterated so later changes to the shared list do not affect the loop.
                MediaSourceList = new Dictionary<string, Global.MediaInfoType>(Global._movieList);
                break;
            case ("Music"):
                MediaSourceList = new Dictionary<string, Global.MediaInfoType>(Global._musicList);
                break;
            case ("Picture"):
                MediaSourceList = new Dictionary<string, Global.MediaInfoType>(Global._pictureList);
                break;
            case ("Video"):
                MediaSourceList = new Dictionary<string, Global.MediaInfoType>(Global._videoList);
                break;
            case ("TV"):
                MediaSourceList = new Dictionary<string, Global.MediaInfoType>(Global._recordedTVList);
                break;
        }

        foreach (KeyValuePair<string, Global.MediaInfoType> kvpair in MediaSourceList)
        {
            Media media = new Media();
            media.ID = kvpair.Key;
            media.Name = MediaSourceList[kvpair.Key].DisplayName;
            // Removes every occurrence of the type's local root from the path. With root
            // C:\Media\Movies, the path C:\Media\Movies\A\b.avi becomes \A\b.avi. MediaLocalPath
            // must contain an entry for every type that reaches this loop.
            media.RelativePath = (MediaSourceList[kvpair.Key].Path).Replace(Global.MediaLocalPath[type],"");

            MediaList.Add(media);
        }

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string JSONString = serializer.Serialize(MediaList);

        //wrap root element for jquery
        JSONString = JSONString.Insert(0, "{\"Items\":");
        // For example, [{"Name":"x",…}] becomes {"Items":[{"Name":"x",…}]}.
        JSONString += "}";

        return JSONString;
    }
 
    /// <summary>
    /// Each property name becomes a JSON key in the serialized item.
    /// </summary>
    public class Media
    {
        public string Name { get; set; }
        public string RelativePath { get; set; }
        public string ID { get; set; }
    }


    #endregion Web Service Methods

}
