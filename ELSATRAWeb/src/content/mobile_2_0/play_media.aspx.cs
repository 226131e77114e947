/*
 * Builds playback links for a stream that is already being transcoded, found in
 * Global.ActiveStreams by the ffmpegPID query value. Page_Load turns that stream's output file
 * name and the ButtonID into a video handler URL and a cover-art URL, stores both in hidden
 * fields, and makes the back image use browser history. The two helpers build an HTML5 video
 * element holding an embedded player, both aimed at the same transcode URL.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class content_mobile_2_0_PlayMedia : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string btnID;

        // A missing ffmpegPID converts to 0 and a non-numeric one throws; the value must be a key
        // in ActiveStreams.
        int ffmpeg_id = Convert.ToInt32(Request.QueryString["ffmpegPID"]);
        // The video URL sends this id joined to the stream id by a comma, plus a random
        // 15-character nocache value so each load's URL differs.
        btnID = Request.QueryString["ButtonID"];

        //image will always be folder.jpg, but need to construct path to one.
        domVideoPath.Value = string.Format("VideoHandler/{0}?ButtonID={1},{2}&autostart=true&nocache={3}", Path.GetFileName(Global.ActiveStreams[ffmpeg_id].Transcoder.OutputVideo.VideoPath), btnID, ffmpeg_id.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15));
        domImagePath.Value = string.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}&type=CoverArt&TmdbID={4}", "folder.jpg", btnID, 0, 0, 12345);
        // Returning false cancels the postback, so imgBack_Click never runs.
        imgBack.Attributes.Add("onClick", "javascript:history.back(); return false;");
    }

    protected void imgBack_Click(object sender, ImageClickEventArgs e)
    {
    }

    private HtmlGenericControl GetHTML5VideoHTML(string btnID, int FFMpegID)
    {
        string videoPath = String.Format("{0}/{1}", Global.TRANSCODE_URL, Path.GetFileName(Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.VideoPath));
        //Video element properties
        HtmlGenericControl movieObject = new HtmlGenericControl("source");
        movieObject.Attributes.Add("src", String.Format("{0}?ButtonID={1},{2}&autostart=true&nocache={3}", videoPath, btnID, FFMpegID.ToString(), Utility.Common.Generate.RandomAlphaNumeric(15)) + " ");

        HtmlGenericControl maincontainer = new HtmlGenericControl("video");
        maincontainer.Attributes.Add("autoplay", "autoplay");
        maincontainer.Attributes.Add("controls", "controls");
        maincontainer.Attributes.Add("id", "VideoPlayer");
        maincontainer.Controls.Add(movieObject);

        // Nested in the video element, the embed shows only where the browser cannot play the
        // video element.
        maincontainer.Controls.Add(GetJWPlayerEmbedHTML(btnID, FFMpegID, videoPath));
        return maincontainer;
    }

    private HtmlGenericControl GetJWPlayerEmbedHTML(string btnID, int FFMpegID, string videoPath)
    {
        HtmlGenericControl scriptEmbed = new HtmlGenericControl("embed");
        scriptEmbed.Attributes.Add("flashvars", "file=" + videoPath);
        scriptEmbed.Attributes.Add("allowfullscreen", "true");
        scriptEmbed.Attributes.Add("allowscriptaccess", "always");
        scriptEmbed.Attributes.Add("id", "player1");
        scriptEmbed.Attributes.Add("name", "player1");
        scriptEmbed.Attributes.Add("src", "player.swf");
        // Size comes from the transcoder output so the player matches the stream.
        scriptEmbed.Attributes.Add("width", String.Format("{0}", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Width.ToString()));
        scriptEmbed.Attributes.Add("height", String.Format("{0}", Global.ActiveStreams[FFMpegID].Transcoder.OutputVideo.Height.ToString()));
        return scriptEmbed;
    }
}
