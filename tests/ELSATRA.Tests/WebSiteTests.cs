extern alias web;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using EvreTor;
using Microsoft.Win32;
using Xunit;
using WebGlobal = web::Global;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The web site as its users get it: a copy of ELSATRAWeb/site served by ELSATRAWeb/serve.sh
    /// (nginx + fastcgi-mono-server4), with the real server (ServerHost) behind it.
    /// </summary>
    public class ServedSite : IDisposable
    {
        public const string Address = "127.0.0.1:8090";
        private readonly Process serve;

        public ServedSite()
        {
            ServerHost.Start();
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            string root = Path.Combine(ServerHost.DataDirectory, "site");
            Process.Start("cp", string.Format("-r \"{0}\" \"{1}\"", Path.Combine(repo, "ELSATRAWeb", "site"), root)).WaitForExit();
            Directory.CreateDirectory(Path.Combine(root, "test"));
            File.WriteAllBytes(Path.Combine(root, "test", "Rango.mp4"), Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());

            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Format("\"{0}\" {1}", Path.Combine(repo, "ELSATRAWeb", "serve.sh"), Address));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["ELSATRA_SITE"] = root;
            serve = Process.Start(psi);
            for (int i = 0; i < 150 && !Answers("/ElsaTraService.asmx/HelloToYou?name=x"); i++)
                Thread.Sleep(200);
        }

        private bool Answers(string path)
        {
            using (HttpWebResponse response = Get(path))
                return response != null && response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>A request through nginx; returns the response whatever its status, or null when nothing answers.</summary>
        public HttpWebResponse Get(string path, Action<HttpWebRequest> setup = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + Address + path);
            request.AllowAutoRedirect = false;
            request.Timeout = 60000;
            if (setup != null)
                setup(request);
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) { return (HttpWebResponse)e.Response; }
        }

        public string GetText(string path, Action<HttpWebRequest> setup = null)
        {
            using (HttpWebResponse response = Get(path, setup))
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        public void Dispose()
        {
            Process.Start("kill", serve.Id.ToString()).WaitForExit();
            serve.WaitForExit(10000);
        }
    }

    public class WebSiteTests : IClassFixture<ServedSite>
    {
        private readonly ServedSite site;

        public WebSiteTests(ServedSite site)
        {
            this.site = site;
        }

        private static ConnectionStructure WebServerConnection()
        {
            lock (AVBOXTCPServer.TCPConnection.BigLock)
                return AVBOXTCPServer.TCPConnection.alActiveConnectionList.Cast<ConnectionStructure>().FirstOrDefault(c => c.DeviceName == "ELSATRA Web Server");
        }

        [Fact]
        public void ServerStartupGetStartsTheSiteAndRegistersIt()
        {
            Global.WEBSERVER_START_URL = string.Format("http://{0}/{1}", ServedSite.Address, Global.WEBSERVER_START_PATH);
            Global.bWebCapable = true;
            EvreTorApp.StartLocalPinger();
            try
            {
                EvreTorApp.StartLocalWebServer();
                // The site asks for the server's events once it holds the data set
                for (int i = 0; i < 100 && (WebServerConnection() == null || !WebServerConnection().DeviceEventsEnabled); i++)
                    Thread.Sleep(200);
                Assert.True(WebServerConnection().DeviceRegistered);
                Thread.Sleep(1000);
                // The server's next ping: the site answers with its device list once connected,
                // registered, and holding the data set and the devices
                Assert.StartsWith("DeviceList=", site.GetText(Global.WEBSERVER_PING_INSTANCE_ID.Substring(("http://" + ServedSite.Address).Length)));
            }
            finally
            {
                EvreTorApp.LocalPinger.Stop();
                Global.bWebCapable = false;
            }
        }

        [Fact]
        public void SecurityModuleRedirectsUnauthenticatedMobileRequests()
        {
            using (HttpWebResponse response = site.Get("/content/mobile/x30/Default.aspx"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("http://" + WebGlobal.MYAVBOX_DOMAIN, response.Headers["Location"]);
            }
        }

        [Fact]
        public void MediaHandlerServesByteRangesAndConditionalGets()
        {
            const string path = "/content/MediaHandler/Rango.mp4?ButtonID=TEST";
            string etag;
            using (HttpWebResponse response = site.Get(path, r => r.AddRange(100, 199)))
            {
                Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
                Assert.Equal("bytes 100-199/1000", response.Headers["Content-Range"]);
                byte[] body = new BinaryReader(response.GetResponseStream()).ReadBytes(200);
                Assert.Equal(Enumerable.Range(100, 100).Select(i => (byte)i), body);
                etag = response.Headers["ETag"];
            }
            using (HttpWebResponse response = site.Get(path, r => r.Headers["If-None-Match"] = etag))
                Assert.Equal(HttpStatusCode.NotModified, response.StatusCode);
            // A ButtonID in a session that holds no menu names no file
            using (HttpWebResponse response = site.Get("/content/MediaHandler/Rango.mp4?ButtonID=MEDIA_BROWSE_3000"))
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public void WebServiceAnswersAndResetsAnUnregisteredSession()
        {
            Assert.Contains("Hello World", site.GetText("/ElsaTraService.asmx/HelloWorld"));
            Assert.Contains("Hello Ann", site.GetText("/ElsaTraService.asmx/HelloToYou?name=Ann"));
            string json = site.GetText("/ElsaTraService.asmx/GetMediaData", r =>
            {
                r.Method = "POST";
                r.ContentType = "application/json";
                using (StreamWriter w = new StreamWriter(r.GetRequestStream()))
                    w.Write("{\"type\":\"Movie\",\"nocache\":\"1\"}");
            });
            Assert.Equal("{\"d\":\"{\\\"bConnectionReset\\\":true}\"}", json);
        }
    }

    /// <summary>The site's client side in this process, against the real server.</summary>
    public class WebClientTests
    {
        [Fact]
        public void StartClientLoadsCataloguesAndGetMediaDataServesThemToARegisteredSession()
        {
            ServerHost.Start();
            // The server's movie folder (holding Movie/Alien/Alien.mp4), as the installer names it to the site
            string movies = Path.Combine(ServerHost.MediaDirectory, "Movie");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ELSATRA\ELSATRA Server").SetValue("Movie-Path", movies);
            // The web service's JSON serializer reads the web configuration of an application at "/"
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", ServerHost.DataDirectory);

            WebGlobal.Initialize();
            WebGlobal.GetEnvSettings();
            Assert.True(WebGlobal.StartClient());
            try
            {
                for (int i = 0; i < 100 && !(WebGlobal._devicesLoaded && WebGlobal._movieList.Count > 0); i++)
                    Thread.Sleep(200);
                WebGlobal.DeviceStructure me = WebGlobal._alActiveDeviceList.Values.First(d => d.DeviceName == "ELSATRA Web Server");

                // A stream this device is watching, as the controller page registers it
                Process stream = Process.Start("sleep", "60");
                WebGlobal._activeTranscoders[stream.Id] = new web::TranscodeEngine(movies, movies, movies);
                WebGlobal._activeProcessesByUser[stream.Id] = me.DeviceName;

                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/ElsaTraService.asmx", ""), new HttpResponse(new StringWriter()));
                SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s1",
                    new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                HttpContext.Current.Session["Device"] = me;
                HttpContext.Current.Session["SelectedDevice"] = me;
                HttpContext.Current.Session["ScreenWidth"] = "480";
                HttpContext.Current.Session["ScreenHeight"] = "800";

                string json = new web::_30WebService().GetMediaData("Movie", "1");
                Assert.StartsWith("{\"Items\":[", json);
                Assert.Contains("{\"Name\":\"Alien\",\"RelativePath\":\"Alien\",\"ID\":\"MEDIA_BROWSE_30", json);
                Assert.True(stream.WaitForExit(5000));
                Assert.False(WebGlobal._activeTranscoders.ContainsKey(stream.Id));
            }
            finally
            {
                HttpContext.Current = null;
                WebGlobal.StopClient();
            }
        }

        [Fact]
        public void WebUpdateReadsTheVersionUnderTheNamedElement()
        {
            string xml = Path.GetTempFileName();
            File.WriteAllText(xml, "<updates><app><version>2.1</version><url>http://127.0.0.1/setup.exe</url></app></updates>");
            Type type = typeof(WebGlobal).Assembly.GetType("Utility.WebPostRequest.WebUpdate");
            object update = Activator.CreateInstance(type);
            type.GetProperty("XMLURL").SetValue(update, xml);
            type.GetProperty("ElementNode").SetValue(update, "app");
            // The root element has no attributes
            Assert.True(System.Threading.Tasks.Task.Run(() => type.GetMethod("GetWebUpdateInfo").Invoke(update, null)).Wait(60000));
            Assert.Equal(new Version(2, 1), type.GetProperty("NewVersion").GetValue(update));
            Assert.Equal("http://127.0.0.1/setup.exe", type.GetProperty("URL").GetValue(update));
        }
    }

    /// <summary>
    /// The server's start-up request and keep-alive pings answered by the site's own AppStart page
    /// in this process, which sees the server as a local caller or as one from the LAN.
    /// </summary>
    public class AppStartTests
    {
        private class AppStartRequest : System.Web.Hosting.SimpleWorkerRequest
        {
            public readonly MemoryStream Body = new MemoryStream();
            private readonly string caller;

            public AppStartRequest(string query, string caller) : base("AppStart.aspx", query, TextWriter.Null)
            {
                this.caller = caller;
            }

            public override string GetRemoteAddress() { return caller; }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("192.168.1.20")]
        public void SiteGetsTheLicenceAtStartUpAndEachKeepAliveItsDeviceList(string caller)
        {
            ServerHost.Start();
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", ServerHost.DataDirectory);
            System.Collections.Generic.List<string> answers = new System.Collections.Generic.List<string>();
            HttpListener site = new HttpListener();
            site.Prefixes.Add("http://127.0.0.1:8768/");
            site.Start();
            new Thread(() =>
            {
                while (site.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = site.GetContext(); } catch (Exception) { return; }
                    AppStartRequest request = new AppStartRequest(ctx.Request.Url.Query.TrimStart('?'), caller);
                    HttpContext.Current = new HttpContext(request);
                    web::ELSATRAAppStart page = Browser.Take(new web::ELSATRAAppStart());
                    Browser.Call(page, "Page_Load", page, EventArgs.Empty);
                    HttpContext.Current.Response.Flush();
                    lock (answers)
                        answers.Add(System.Text.Encoding.ASCII.GetString(request.Body.ToArray()));
                    ctx.Response.OutputStream.Write(request.Body.ToArray(), 0, (int)request.Body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Global.WEBSERVER_START_URL = "http://127.0.0.1:8768/AppStart.aspx?Device=ELSATRA&AppID=";
            Global.bWebCapable = true;
            EvreTorApp.StartLocalPinger();
            WebGlobal.Product_Expiration = null;
            try
            {
                EvreTorApp.StartLocalWebServer();
                Assert.True(Global.bLocalWebServerStarted);
                Assert.Equal(Global.Product_Expiration, WebGlobal.Product_Expiration);
                for (int i = 0; i < 300 && !(WebGlobal._deviceRegistered && WebGlobal._dataSetLoaded && WebGlobal._devicesLoaded); i++)
                    Thread.Sleep(100);
                // Two keep-alive periods: each answers the page's current challenge, if any, and gets the site's device list
                for (int ping = 0; ping < 2; ping++)
                {
                    PagesSite.KeepAlivePing();
                    lock (answers)
                        Assert.StartsWith("DeviceList=", answers.Last());
                }
            }
            finally
            {
                Global.bWebCapable = false;
                EvreTorApp.LocalPinger.Stop();
                site.Stop();
                HttpContext.Current = null;
                WebGlobal.StopClient();
            }
        }

        [Fact]
        public void ChallengeDecryptsOnlyWithItsKeyAndAFileKeepsOnlyItsLastText()
        {
            byte[] key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), iv = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            string challenge = web::ELSATRA.Security.EncrypDecrypClass.GetEncryptedByteString("AB12cd34", key, iv);
            Assert.Equal("AB12cd34", web::ELSATRA.Security.EncrypDecrypClass.DecryptByteString(challenge, key, iv));
            Assert.Null(web::ELSATRA.Security.EncrypDecrypClass.DecryptByteString(challenge, key.Reverse().ToArray(), iv));

            // A shorter text written over a longer one
            string file = Path.GetTempFileName();
            web::ELSATRA.Security.EncrypDecrypClass crypto = new web::ELSATRA.Security.EncrypDecrypClass();
            crypto.EncryptTextToFile(new string('x', 100), file, key, iv);
            crypto.EncryptTextToFile("short", file, key, iv);
            Assert.Equal("short" + Environment.NewLine, crypto.DecryptTextFromFile(file, key, iv));
        }
    }
}
