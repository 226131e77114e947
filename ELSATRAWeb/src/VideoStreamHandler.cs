using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// Streams a transcoder's output while ffmpeg is still writing it: VideoHandler/{file}?ButtonID={button},{ffmpegPID}
/// (or &amp;ffmpegPID=). OutputVideo.bActivelyStreaming is true while it sends. A request without a
/// running stream (HLS segments) gets the named file from the stream folder.
/// </summary>
public class VideoStreamHandler : IHttpHandler, IReadOnlySessionState
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string buttonID = context.Request["ButtonID"] ?? "";
        string pid = buttonID.Contains(",") ? buttonID.Substring(buttonID.IndexOf(',') + 1) : context.Request["ffmpegPID"];

        Global.StreamType stream = null;
        int ffmpegPID;
        if (int.TryParse(pid, out ffmpegPID))
        {
            lock (Global._BigLock)
            {
                Global.ActiveStreams.TryGetValue(ffmpegPID, out stream);
            }
        }

        string path = stream != null ? stream.Transcoder.OutputVideo.VideoPath
            : Path.Combine(context.Server.MapPath(Global.STREAM_URL), Path.GetFileName(context.Request.FilePath));
        if (!File.Exists(path))
        {
            context.Response.StatusCode = 404;
            return;
        }

        context.Response.ContentType = GetMimeType(path);
        context.Response.BufferOutput = false;
        byte[] buffer = new byte[64 * 1024];
        VideoInfo output = stream != null ? stream.Transcoder.OutputVideo : null;
        try
        {
            if (output != null) output.bActivelyStreaming = true;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                while (context.Response.IsClientConnected)
                {
                    int read = fs.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                    {
                        context.Response.OutputStream.Write(buffer, 0, read);
                        context.Response.Flush();
                    }
                    else if (stream != null && !stream.Transcoder.FFmpegProcess.HasExited)
                    {
                        Thread.Sleep(200);      // ffmpeg is still writing
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        finally
        {
            if (output != null) output.bActivelyStreaming = false;
        }
    }

    private static string GetMimeType(string path)
    {
        switch (Path.GetExtension(path).ToLower())
        {
            case ".flv": return "video/x-flv";
            case ".m3u8": return "application/vnd.apple.mpegurl";
            case ".ts": return "video/MP2T";
            case ".webm": return "video/webm";
            default: return "video/mp4";
        }
    }
}
