using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web;
using Utility.Common.Processes;

/// <summary>
/// Screen and browser of the client a video is transcoded for.
/// </summary>
public class PlatformInfoType
{
    public string Browser { get; set; }
    public float Version { get; set; }
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
}

/// <summary>
/// An input or output video of the transcoder.
/// </summary>
public class VideoInfo
{
    public string VideoPath { get; set; }
    public string tempVideoPath { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int VideoBitRate { get; set; }
    public int AudioBitRate { get; set; }
    public string VideoCodec { get; set; }
    public string VideoFormat { get; set; }
    public string VideoExt { get; set; }
    public long FileSize { get; set; }
    public TimeSpan Duration { get; set; }
    public DateTime StreamStartTime { get; set; }
    public bool bActivelyStreaming { get; set; }

    public VideoInfo()
    {
        StreamStartTime = DateTime.Now;
    }

    /// <summary>
    /// An output video for the input file, with the settings of the template and the input's duration.
    /// </summary>
    public VideoInfo(string inputPath, VideoInfo template) : this()
    {
        VideoPath = template.VideoPath;
        tempVideoPath = template.tempVideoPath;
        Width = template.Width;
        Height = template.Height;
        VideoBitRate = template.VideoBitRate;
        AudioBitRate = template.AudioBitRate;
        VideoCodec = template.VideoCodec;
        VideoFormat = template.VideoFormat;
        VideoExt = template.VideoExt;
        Duration = TranscodeEngine.Probe(inputPath).Duration;
    }
}

/// <summary>
/// Transcodes one input video with ffmpeg. The ffmpeg process is named ffmpeg-ELSATRA and is the child
/// of FFmpegProcess (a shell), so the pages can find streams whose parent is gone; clearing bKeepAlive
/// stops it.
/// </summary>
public class TranscodeEngine
{
    public const string FFMPEG_NAME = "ffmpeg-ELSATRA";

    protected string streamDir;
    protected string transcodeDir;
    protected string tempDir;

    public VideoInfo InputVideo { get; set; }
    public VideoInfo OutputVideo { get; set; }
    public bool bKeepAlive { get; set; }
    public PlatformInfoType PlatformInfo { get; set; }
    public int ConnectionSpeed { get; set; }
    public Process FFmpegProcess { get; set; }

    public TranscodeEngine(string transcodeDir, string streamDir, string tempDir)
    {
        this.transcodeDir = transcodeDir;
        this.streamDir = streamDir;
        this.tempDir = tempDir;
        PlatformInfo = new PlatformInfoType();
        InputVideo = new VideoInfo();
        OutputVideo = new VideoInfo();
    }

    /// <summary>
    /// Reads the input's size and duration, and sets the output for the platform and connection speed.
    /// </summary>
    public void InitializeVideos(string path)
    {
        InputVideo = Probe(path);
        string name = Utility.Common.Generate.RandomAlphaNumeric(12);
        InputVideo.tempVideoPath = Path.Combine(tempDir, name + ".log");

        VideoInfo output = new VideoInfo();
        output.VideoCodec = "libx264";
        bool bHLS = PlatformInfo.Browser == "iOS";
        output.VideoFormat = bHLS ? "m3u8" : "mp4";
        output.VideoExt = "." + output.VideoFormat;
        output.VideoPath = Path.Combine(bHLS ? transcodeDir : streamDir, name + output.VideoExt);

        int width = InputVideo.Width > 0 ? InputVideo.Width : 640;
        if (PlatformInfo.ScreenWidth > 0 && PlatformInfo.ScreenWidth < width)
            width = PlatformInfo.ScreenWidth;
        output.Width = width - (width % 2);
        int height = InputVideo.Width > 0 ? InputVideo.Height * output.Width / InputVideo.Width : output.Width * 9 / 16;
        output.Height = height - (height % 2);

        int speed = ConnectionSpeed > 0 ? ConnectionSpeed : 1000000;
        output.AudioBitRate = speed < 1000000 ? 64000 : 128000;
        output.VideoBitRate = Math.Max((int)(speed * 0.8) - output.AudioBitRate, 100000);
        output.Duration = InputVideo.Duration;
        OutputVideo = output;
    }

    /// <summary>
    /// Thread body: runs ffmpeg until it ends or bKeepAlive is cleared.
    /// </summary>
    public void Transcode()
    {
        bKeepAlive = true;
        Directory.CreateDirectory(tempDir);
        Directory.CreateDirectory(Path.GetDirectoryName(OutputVideo.VideoPath));
        Directory.CreateDirectory(streamDir);

        // A copy, not a link: Mono names a process after the file it runs (a link's target)
        string ffmpeg = Path.Combine(tempDir, FFMPEG_NAME);
        if (!File.Exists(ffmpeg))
            Process.Start("cp", string.Format("\"{0}\" \"{1}\"", FindProgram("ffmpeg"), ffmpeg)).WaitForExit();

        string args = string.Format("-y -i {0} -vf scale={1}:{2} -c:v {3} -preset veryfast -b:v {4} -c:a aac -b:a {5} ",
            Quote(InputVideo.VideoPath), OutputVideo.Width, OutputVideo.Height, OutputVideo.VideoCodec, OutputVideo.VideoBitRate, OutputVideo.AudioBitRate);
        if (OutputVideo.VideoFormat == "m3u8")
            args += string.Format("-f hls -hls_time 4 -hls_list_size 0 -hls_segment_filename {0} -hls_base_url stream/ ",
                Quote(Path.Combine(streamDir, Path.GetFileNameWithoutExtension(OutputVideo.VideoPath) + "%d.ts")));
        else
            args += "-movflags frag_keyframe+empty_moov -f mp4 ";
        args += Quote(OutputVideo.VideoPath);

        // The shell stays the parent of ffmpeg-ELSATRA (the command is not its last one)
        ProcessStartInfo psi = new ProcessStartInfo("/bin/sh",
            string.Format("-c \"{0} {1} </dev/null 2>{2}; exit $?\"", Quote(ffmpeg), args, Quote(InputVideo.tempVideoPath)));
        psi.UseShellExecute = false;
        OutputVideo.StreamStartTime = DateTime.Now;
        FFmpegProcess = Process.Start(psi);

        while (!FFmpegProcess.WaitForExit(250))
        {
            if (!bKeepAlive)
            {
                foreach (Process p in Process.GetProcessesByName(FFMPEG_NAME))
                {
                    try
                    {
                        if (ParentProcessUtilities.GetParentProcessId(p.Id) == FFmpegProcess.Id)
                            p.Kill();
                    }
                    catch (Exception) { }
                }
            }
        }
    }

    /// <summary>
    /// Size and duration of a video file, read with ffprobe (zero when it cannot be read).
    /// </summary>
    public static VideoInfo Probe(string path)
    {
        VideoInfo info = new VideoInfo();
        info.VideoPath = path;
        try
        {
            ProcessStartInfo psi = new ProcessStartInfo(FindProgram("ffprobe"),
                "-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=nw=1 " + Quote(path));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    string[] kv = line.Split('=');
                    double value;
                    if (kv.Length != 2 || !double.TryParse(kv[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                        continue;
                    if (kv[0] == "width") info.Width = (int)value;
                    else if (kv[0] == "height") info.Height = (int)value;
                    else if (kv[0] == "duration") info.Duration = TimeSpan.FromSeconds(value);
                }
                p.WaitForExit();
            }
            info.FileSize = new FileInfo(path).Length;
        }
        catch (Exception e)
        {
            Global.LogEntry.Write(string.Format("TranscodeEngine.Probe(): {0}", e.Message));
        }
        return info;
    }

    private static string FindProgram(string name)
    {
        foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin").Split(Path.PathSeparator))
        {
            string file = Path.Combine(dir, name);
            if (File.Exists(file))
                return file;
        }
        return name;
    }

    private static string Quote(string s)
    {
        return "'" + s.Replace("'", "'\\''") + "'";
    }
}

/// <summary>
/// The transcoder for a web request: its folders are the site's transcoder, stream and temp folders.
/// </summary>
public class VideoTranscoder : TranscodeEngine
{
    public VideoTranscoder(HttpContext context)
        : base(context.Server.MapPath(Global.TRANSCODE_URL), context.Server.MapPath(Global.STREAM_URL),
               Path.Combine(context.Server.MapPath(Global.TRANSCODE_URL), "temp"))
    {
    }
}
