extern alias web;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using Xunit;
using WebGlobal = web::Global;
using MediaInfoType = web::Global.MediaInfoType;
using DeviceStructure = web::Global.DeviceStructure;

namespace ELSATRA.Tests
{
    /// <summary>
    /// Playing media in the browser, sending it to a device, and playlists: the controller page's own
    /// methods on a page object (its session and devices set as content_Default leaves them), the
    /// media handlers on requests made in this process, and the served site for shared playlists.
    /// </summary>
    public class WebMediaTests : IClassFixture<ServedSite>
    {
        private readonly ServedSite site;

        public WebMediaTests(ServedSite site)
        {
            this.site = site;
            // The site's application folder (the transcoder folders lie under it)
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", ServerHost.DataDirectory);
        }

        /// <summary>A request to the site in this process; the response is kept.</summary>
        private class Request : SimpleWorkerRequest
        {
            public readonly MemoryStream Body = new MemoryStream();
            public int Status = 200;
            public string Agent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120";
            private readonly string range;

            public Request(string page, string query, string range = null) : base(page, query, TextWriter.Null)
            {
                this.range = range;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderUserAgent ? Agent : index == HeaderRange ? range : null;
            }

            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        }

        private static HttpContext Context(Request request, byte deviceID = 0)
        {
            HttpContext context = new HttpContext(request);
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["ScreenWidth"] = "640";
            context.Session["ScreenHeight"] = "480";
            context.Session["Platform"] = "Other";
            context.Session["ConnectionSpeed"] = 1000000;
            context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("ann"), new string[0]);
            HttpContext.Current = context;
            return context;
        }

        private static byte[] Serve(IHttpHandler handler, Request request, Action<HttpContext> setup = null)
        {
            HttpContext context = Context(request);
            if (setup != null)
                setup(context);
            handler.ProcessRequest(context);
            context.Response.Flush();
            return request.Body.ToArray();
        }

        /// <summary>The controller page of a registered browser (device 100) whose selected device is target.</summary>
        private static web::MobileDevice30_Default Page(string mediaType, byte target = 100)
        {
            web::MobileDevice30_Default page = new web::MobileDevice30_Default();
            // As the page's markup and ProcessRequest set them
            page.AppRelativeVirtualPath = "~/content/mobile/x30/Default.aspx";
            Set(page, "_context", HttpContext.Current);
            Set(page, "_request", HttpContext.Current.Request);
            DeviceStructure me = new DeviceStructure { DeviceID = 100, DeviceName = "WCabcde (ann)", UserName = "ann" };
            Set(page, "pageDevice", me);
            Set(page, "pageSelectedDevice", target == 100 ? me : new DeviceStructure { DeviceID = target });
            Set(page, "pageMediaSelected", new Dictionary<byte, List<MediaInfoType>>());
            Set(page, "JSReturn", new HiddenField());
            Set(page, "JSPlaylist", new HiddenField());
            WebGlobal.MediaInfo[100] = new WebGlobal.MediaInfoStructure { MediaType = mediaType };
            Directory.CreateDirectory(Path.Combine(WebGlobal.COMMON_APP_PATH, "playlists"));
            return page;
        }

        private static void Set(object o, string field, object value)
        {
            Type type = o.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
        }

        private static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
        }

        private static MediaInfoType Item(string path, string cover = null)
        {
            return new MediaInfoType { Command = "PLAY_MEDIA_PATH", Path = path, DisplayName = Path.GetFileNameWithoutExtension(path), CoverArtPath = cover };
        }

        private static string Picture(int width, int height)
        {
            string path = Path.Combine(ServerHost.MediaDirectory, "Picture", "p" + width + ".jpg");
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            return path;
        }

        [Fact]
        public void TranscodeStartsOrReusesAStreamThatTheVideoHandlerSendsWhileFfmpegWritesIt()
        {
            // A live playlist: ffmpeg goes on writing until the test ends the playlist, however fast it is
            string clip = Path.Combine(ServerHost.MediaDirectory, "Video", "clip.m3u8");
            Process.Start("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=4:size=320x240:rate=25 -f lavfi -i sine=duration=4 -shortest -c:v libx264 -preset ultrafast -c:a aac -f hls -hls_list_size 0 \"" + clip + "\"").WaitForExit();
            File.WriteAllLines(clip, File.ReadAllLines(clip).Where(l => l != "#EXT-X-ENDLIST"));
            HttpContext context = Context(new Request("content/mobile/x30/Default.aspx", ""));
            web::MobileDevice30_Default page = Page("VIDEO");
            Set(page, "pageMediaSelected", new Dictionary<byte, List<MediaInfoType>> { { 100, new List<MediaInfoType> { Item(clip) } } });

            int pid = (int)Call(page, "StartVideoTranscode", context, Item(clip));
            try
            {
                Assert.NotEqual(0, pid);
                Assert.Equal(pid, (int)Call(page, "StartVideoTranscode", context, Item(clip)));
                // The orphan clean-up keeps an ffmpeg-ELSATRA whose parent is a registered stream
                Process ffmpeg = Process.GetProcessesByName("ffmpeg-ELSATRA").Single(p => web::Utility.Common.Processes.ParentProcessUtilities.GetParentProcess(p.Id).Id == pid);

                web::VideoInfo output = WebGlobal.ActiveStreams[pid].Transcoder.OutputVideo;
                File.AppendAllText(clip, "#EXT-X-ENDLIST\n");
                Request request = new Request("content/mobile/x30/VideoHandler/" + Path.GetFileName(output.VideoPath), "ButtonID=MEDIA_BROWSE_3000," + pid);
                byte[] body = Serve(new web::VideoContextHandler(), request);
                Assert.True(ffmpeg.HasExited);
                Assert.Equal(File.ReadAllBytes(output.VideoPath), body);
                Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(body, 4, 4));
                Assert.False(output.bActivelyStreaming);

                // The page's player gets the stream's playlist
                Call(page, "jPlayerVideoPlay", pid);
                Assert.Contains("VideoHandler/playlist?type=RSSPlaylist&ID=VIDEO_", ((HiddenField)page.GetType().GetField("JSPlaylist", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Value);
            }
            finally
            {
                File.AppendAllText(clip, "#EXT-X-ENDLIST\n");
                Call(page, "RemoveActiveStreams");
                if (context.Session["AudioPlaylistPath"] != null)
                    File.Delete((string)context.Session["AudioPlaylistPath"]);
                HttpContext.Current = null;
            }
            Assert.False(WebGlobal.ActiveStreams.ContainsKey(pid));
        }

        [Fact]
        public void AudioAndImageHandlersServeTheSessionsSongsPicturesAndCoverArt()
        {
            string song = ServerHost.MediaFile("Music", "Artist C", "Song C.mp3");
            string cover = Picture(200, 100);
            Request request = new Request("content/mobile/x30/AudioHandler/Song C.mp3", "ButtonID=0&type=MusicPlaylist", "bytes=1-3");
            byte[] body = Serve(new web::AudioHandler(), request, c => c.Session["MusicPlaylist"] = new Dictionary<string, MediaInfoType> { { "0", Item(song) } });
            Assert.Equal("edi", System.Text.Encoding.ASCII.GetString(body));
            Assert.Equal(206, request.Status);

            WebGlobal.MenuItem menu = new WebGlobal.MenuItem();
            menu.MediaItems.Add("MEDIA_BROWSE_3000", Item(Picture(400, 300)));
            menu.MediaItems["MEDIA_BROWSE_3000"].CoverArtPath = cover;
            foreach (string query in new[] { "type=Picture&Width=0&Height=150", "type=CoverArt&Width=100&Height=0" })
            {
                body = Serve(new web::ImageHandler(), new Request("content/mobile/x30/ImageHandler/x.jpg", "ButtonID=MEDIA_BROWSE_3000&" + query),
                    c => c.Session["Menu"] = new List<WebGlobal.MenuItem> { menu });
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(body)))
                    Assert.Equal(query.Contains("Picture") ? new Size(200, 150) : new Size(100, 50), image.Size);
            }
            HttpContext.Current = null;
        }

        [Fact]
        public void PlaylistFileRoundTripKeepsItsShareLinkAndTheDevicesMessages()
        {
            Context(new Request("content/mobile/x30/Default.aspx", ""));
            web::MobileDevice30_Default page = Page("MUSIC");
            List<MediaInfoType> songs = new List<MediaInfoType> { Item(ServerHost.MediaFile("Music", "Artist A", "Album 1", "Song A.mp3")), Item(ServerHost.MediaFile("Music", "Artist B", "Album 2", "Song B.mp3")) };
            Set(page, "pageMediaSelected", new Dictionary<byte, List<MediaInfoType>> { { 100, songs } });
            Call(page, "UpdateXMLPlaylist", 0);
            string file = (string)HttpContext.Current.Session["AudioPlaylistPath"];
            try
            {
                Assert.StartsWith(Path.Combine(WebGlobal.COMMON_APP_PATH, "playlists", "MUSIC_"), file);
                Call(page, "UpdateXMLElement", file, "link", "http://127.0.0.1/shared/public/Default.aspx?ID=x");
                Call(page, "UpdateXMLPlaylist", 0);
                Assert.Equal("http://127.0.0.1/shared/public/Default.aspx?ID=x", Call(page, "GetXMLElement", file, "link"));
                Dictionary<string, MediaInfoType> read = (Dictionary<string, MediaInfoType>)Call(page, "GetRSSPlaylist", file);
                Assert.Equal(songs.Select(s => s.Path), read.Values.Select(s => s.Path));

                WebGlobal.MediaInfo[100].TextQueue.Add(new WebGlobal.MobileTextMessagePane());
                Call(page, "ResetPlaylist");
                Assert.Single(WebGlobal.MediaInfo[100].TextQueue);
            }
            finally
            {
                File.Delete(file);
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TheQueuesPlaylistSkipsARemovedSongAndThePlayerLoadsIt()
        {
            Context(new Request("content/mobile/x30/Default.aspx", ""));
            web::MobileDevice30_Default page = Page("MUSIC");
            Set(page, "pageMediaSelected", new Dictionary<byte, List<MediaInfoType>> { { 100, new List<MediaInfoType> { Item(ServerHost.MediaFile("Music", "Artist A", "Album 1", "Song A.mp3")), null, Item(ServerHost.MediaFile("Music", "Artist B", "Album 2", "Song B.mp3")) } } });
            try
            {
                Call(page, "UpdateXMLPlaylist");
                Call(page, "GenerateJPlayerPlaylist", 0);
                string playlist = ((HiddenField)page.GetType().GetField("JSPlaylist", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Value;
                Assert.Contains("'title':'Song A'", playlist);
                Assert.Contains("'itemnum':'2'", playlist);
            }
            finally
            {
                if (HttpContext.Current.Session["AudioPlaylistPath"] != null)
                    File.Delete((string)HttpContext.Current.Session["AudioPlaylistPath"]);
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TheOrphanCleanUpKeepsTheTranscoderTempFoldersWebConfig()
        {
            Context(new Request("content/mobile/x30/Default.aspx", ""));
            web::MobileDevice30_Default page = Page("VIDEO");
            string temp = Path.Combine(ServerHost.DataDirectory, "content", "mobile", "x30", "transcoder", "temp");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "web.config"), "<configuration />");
            File.WriteAllText(Path.Combine(temp, "orphan.mp4"), "");
            Call(page, "RemoveOrphanedVideoFiles");
            HttpContext.Current = null;
            Assert.False(File.Exists(Path.Combine(temp, "orphan.mp4")));
            Assert.True(File.Exists(Path.Combine(temp, "web.config")));
        }

        [Fact]
        public void AnAndroid10BrowserIsTakenForTheNewerPlatform()
        {
            HttpContext context = Context(new Request("content/mobile/x30/Default.aspx", "") { Agent = "Mozilla/5.0 (Linux; Android 10; Pixel 3) AppleWebKit/537.36 Chrome/120 Mobile" });
            web::PlatformInfoType platform = (web::PlatformInfoType)Call(Page("VIDEO"), "GetPlatformInfo");
            // The registration page gives it HLS video
            web::content_Default registration = new web::content_Default();
            Set(registration, "_context", context);
            Set(registration, "_request", context.Request);
            Call(registration, "GetUserAgentParams");
            HttpContext.Current = null;
            Assert.Equal("Android", platform.Browser);
            Assert.Equal(3.0f, platform.Version);
            Assert.Equal("HLS", context.Session["VideoPlayer"]);
        }

        [Fact]
        public void MediaQueuedForAMediaCenterReachesItsConnectionThroughTheServer()
        {
            WebGlobal.Initialize();
            WebGlobal.GetEnvSettings();
            Assert.True(WebGlobal.StartClient());
            try
            {
                using (ProtocolClient device = new ProtocolClient())
                {
                    device.ReadUntil("CONNECTED");
                    byte id = Convert.ToByte(device.Request("/00/02/REGISTER:??:Lounge PC:Media Center:Lounge:Desc:caps:127.0.0.1:", "REGISTERED").Split(':')[2]);
                    for (int i = 0; i < 100 && !WebGlobal._dataSetLoaded; i++)
                        Thread.Sleep(200);
                    Context(new Request("content/mobile/x30/Default.aspx", ""));
                    web::MobileDevice30_Default page = Page("MOVIE", id);
                    string movie = Path.Combine(ServerHost.MediaDirectory, "Movie", "Alien", "Alien.mp4");
                    WebGlobal.MediaInfo[100].MediaList.Add("MEDIA_BROWSE_3000", Item(movie));

                    Call(page, "QueueMedia", "MEDIA_BROWSE_3000");
                    string request = device.ReadUntil("PLAY_MEDIA_PATH");
                    Assert.Contains(string.Format("PLAY_MEDIA_PATH:{0}:", movie), request);
                }
            }
            finally
            {
                HttpContext.Current = null;
                WebGlobal.StopClient();
            }
        }

        private static bool PortalAnswers()
        {
            try { return new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:8092/shared/plUpload.ashx?Upload=1") != null; }
            catch (WebException e) { return e.Response != null && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.BadGateway; }
        }

        [Fact]
        public void ASharedPlaylistIsUploadedToThePortalAndOpensThroughItsPublicLink()
        {
            // The portal stand-in, with the served site as the web server its links name
            string portal = Path.Combine(ServerHost.DataDirectory, "portal");
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            Process.Start("cp", string.Format("-r \"{0}\" \"{1}\"", Path.Combine(repo, "stubs", "PlaylistPortal"), portal)).WaitForExit();
            File.WriteAllText(Path.Combine(portal, "web.config"), File.ReadAllText(Path.Combine(portal, "web.config")).Replace("127.0.0.1:8080", ServedSite.Address));
            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Format("\"{0}\" 127.0.0.1:8092", Path.Combine(repo, "ELSATRAWeb", "serve.sh")));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["ELSATRA_SITE"] = portal;
            Process serve = Process.Start(psi);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8092");
            string file = null;
            try
            {
                Context(new Request("content/mobile/x30/Default.aspx", ""));
                web::MobileDevice30_Default page = Page("MUSIC");
                Set(page, "pageMediaSelected", new Dictionary<byte, List<MediaInfoType>> { { 100, new List<MediaInfoType> { Item(ServerHost.MediaFile("Music", "Artist A", "Album 1", "Song A.mp3")) } } });
                Call(page, "UpdateXMLPlaylist", 0);
                file = (string)HttpContext.Current.Session["AudioPlaylistPath"];
                for (int i = 0; i < 150 && !PortalAnswers(); i++)
                    Thread.Sleep(200);
                // The page's refresh afterwards needs the page's controls, which this page object lacks
                Assert.Contains("UpdatePageItems", Assert.Throws<TargetInvocationException>(() => Call(page, "Share_Playlist")).InnerException.StackTrace);
                string link = (string)Call(page, "GetXMLElement", file, "link");
                Assert.Equal(string.Format("http://{0}/shared/public/Default.aspx?ID={1}", ServedSite.Address, Path.GetFileNameWithoutExtension(file)), link);
                string html = site.GetText(link.Substring(("http://" + ServedSite.Address).Length));
                Assert.Contains("./AudioHandler/playlist?type=RSSPlaylist&amp;ID=" + Path.GetFileNameWithoutExtension(file) + "&amp;item=0", html);

                // The public page's player gets the song from the playlist file
                using (HttpWebResponse song = site.Get("/shared/public/AudioHandler/playlist?type=RSSPlaylist&ID=" + Path.GetFileNameWithoutExtension(file) + "&item=0"))
                    Assert.Equal("media", new StreamReader(song.GetResponseStream()).ReadToEnd());
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                HttpContext.Current = null;
                if (file != null)
                    File.Delete(file);
                Process.Start("kill", serve.Id.ToString()).WaitForExit();
                serve.WaitForExit(10000);
            }
        }

        [Fact]
        public void ASharedPlaylistListsAnItemWhosePathHasNoExtension()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<rss><channel><item><title>Song</title><path>/media/Song</path><link>./AudioHandler/playlist?ID=x&amp;item=0</link></item></channel></rss>");
            try
            {
                List<Dictionary<string, string>> items = (List<Dictionary<string, string>>)Call(new web::shared_public_Default(), "GetRSSPlaylistItems", file);
                Assert.Equal("0", Assert.Single(items)["itemnum"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AndroidVideoRowOfAMediaItemPlaysItThroughTheVideoHandler()
        {
            WebGlobal.MobileMediaItem row = new WebGlobal.MobileMediaItem();
            row.InitVideoItemAndroid("MEDIA_BROWSE_3000", Item("/media/Movie/Alien.mp4"), 800);
            Assert.Contains("file=VideoHandler/Alien.mp4?ButtonID=MEDIA_BROWSE_3000&", row.TCItem.Text);
        }
    }
}
