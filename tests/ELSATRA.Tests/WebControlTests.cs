extern alias web;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using AVBOXTCPServer;
using EvreTor;
using Xunit;
using Device = web::Global.DeviceStructure;
using WebGlobal = web::Global;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The site's client in this process on the real server, browsers registered through it as
    /// content_Default registers them, and a Media Center device. Each request runs the controller
    /// page's Page_Load, its controls made as the markup declares them, then the handler the post names.
    /// </summary>
    public class WebControl : IDisposable
    {
        public readonly ProtocolClient MediaCenter = new ProtocolClient();
        public readonly Device MediaCenterDevice, Anna, Ben;

        public WebControl()
        {
            ServerHost.Start();
            // Pages read the web configuration of an application at "/"
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", ServerHost.DataDirectory);
            WebGlobal.Initialize();
            WebGlobal.GetEnvSettings();
            WebGlobal.StartClient();
            WaitFor(() => WebGlobal._dataSetLoaded && WebGlobal._devicesLoaded ? "" : null);
            MediaCenter.ReadUntil("CONNECTED");
            string id = MediaCenter.Request("/00/02/REGISTER:??:Den PC:Media Center:Den:Desc:caps:127.0.0.1:", "REGISTERED").Split(':')[2];
            // The site hears of the Media Center with the device list that comes after a registration of its own
            Anna = Register("anna");
            Ben = Register("ben");
            MediaCenterDevice = WaitFor(() => WebGlobal._alActiveDeviceList.Values.FirstOrDefault(d => d.DeviceID.ToString() == id));
        }

        public static T WaitFor<T>(Func<T> value) where T : class
        {
            for (int i = 0; i < 100 && value() == null; i++)
                Thread.Sleep(200);
            return value();
        }

        /// <summary>A device of this user's browser, registered as a Web Controller.</summary>
        public Device Register(string user)
        {
            string name = string.Format("WC{0} ({0})", user);
            web::CyteVio.TransactionEngine.SendMessage(string.Format("/00/{0}/REGISTER:??:{1}:Web Controller:Internet:Web based control device:Send, Receive:127.0.0.1:{2}:",
                web::CyteVio.ELSATRARequestHandlerOut.GetNextRequestSequenceID(), name, user));
            Device device = WaitFor(() => WebGlobal._alActiveDeviceList.Values.FirstOrDefault(d => d.DeviceName == name));
            // As content_Default's SetupSessionVariables does once the server has answered
            device.UserName = user;
            WebGlobal.MediaInfo[device.DeviceID] = new WebGlobal.MediaInfoStructure();
            return device;
        }

        public void Dispose()
        {
            MediaCenter.Dispose();
            WebGlobal.StopClient();
        }
    }

    /// <summary>A request as the web server hands it over, the site's root in the test's data folder.</summary>
    public class Request : SimpleWorkerRequest
    {
        public Request(string page, string query) : base("/", ServerHost.DataDirectory, page, query, new StringWriter()) { }

        public override string MapPath(string virtualPath)
        {
            return Path.Combine(ServerHost.DataDirectory, virtualPath.TrimStart('~', '/'));
        }
    }

    public class Browser
    {
        public readonly Device Device;
        private readonly SessionStateItemCollection session = new SessionStateItemCollection();

        public Browser(Device device)
        {
            Device = device;
            session["Device"] = device;
            session["SelectedDevice"] = device;
            session["Menu"] = new List<WebGlobal.MenuItem>();
            session["ScreenWidth"] = "480";
            session["ScreenHeight"] = "800";
        }

        public object this[string key] { get { return session[key]; } set { session[key] = value; } }

        /// <summary>One postback of the controller page from this control (__EVENTTARGET), through Page_Load.</summary>
        public web::MobileDevice30_Default Post(string target)
        {
            HttpContext.Current = new HttpContext(new Request("content/mobile/x30/Default.aspx", "__EVENTTARGET=" + target));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(Device.UserName), new string[0]);
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s" + Device.DeviceID, session,
                new HttpStaticObjectsCollection(), 20, false, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            web::MobileDevice30_Default page = Take(new web::MobileDevice30_Default());
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => typeof(Control).IsAssignableFrom(f.FieldType) && f.FieldType.GetConstructor(Type.EmptyTypes) != null))
            {
                Control control = (Control)Activator.CreateInstance(field.FieldType);
                control.ID = field.Name;
                page.Controls.Add(control);
                field.SetValue(page, control);
            }
            Call(page, "Page_Load", page, EventArgs.Empty);
            return page;
        }

        /// <summary>What Page.ProcessRequest does before the page's events: the page takes the request's context.</summary>
        public static T Take<T>(T page) where T : Page
        {
            foreach (object part in new object[] { HttpContext.Current, HttpContext.Current.Request, HttpContext.Current.Response })
                typeof(Page).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(f => f.FieldType == part.GetType()).SetValue(page, part);
            return page;
        }

        /// <summary>Posts a menu button (a LinkButton of that ID and label) and runs Menu_Click.</summary>
        public web::MobileDevice30_Default Click(string id, string label = "")
        {
            web::MobileDevice30_Default page = Post(id);
            Call(page, "Menu_Click", new LinkButton { ID = id, Text = label }, EventArgs.Empty);
            return page;
        }

        public static object Call(object page, string method, params object[] args)
        {
            return page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(page, args);
        }

        public static string Html(Control control)
        {
            StringWriter text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        /// <summary>The texts of a control and all it holds.</summary>
        public static IEnumerable<string> Texts(Control control)
        {
            return new[] { control.GetType().GetProperty("Text")?.GetValue(control) as string }
                .Concat(control.Controls.Cast<Control>().SelectMany(Texts));
        }

        public static T Control<T>(Page page, string id) where T : Control
        {
            return (T)page.FindControl(id);
        }

        /// <summary>The key of the button with this label in the menu on top.</summary>
        public string Key(string label)
        {
            return ((List<WebGlobal.MenuItem>)session["Menu"]).Last().ButtonItems.First(b => b.Value == label).Key;
        }
    }

    public class WebControlTests : IClassFixture<WebControl>
    {
        private readonly WebControl site;

        public WebControlTests(WebControl site)
        {
            this.site = site;
        }

        /// <summary>A new session of this device's browser, the controller page opened with that device selected.</summary>
        private Browser Open(Device device, Device selected)
        {
            Browser browser = new Browser(device);
            browser["SelectedDevice"] = selected;
            browser.Post("UpdateTimer");
            return browser;
        }

        [Fact]
        public void TextSentFromOneBrowserIsShownInTheOthersInbox()
        {
            Browser anna = Open(site.Anna, site.Ben), ben = Open(site.Ben, site.Ben);
            web::MobileDevice30_Default page = anna.Post("btnSendText");
            Browser.Control<TextBox>(page, "txtMessage").Text = "Dinner at eight";
            Browser.Call(page, "Text_Message_Click", page, EventArgs.Empty);

            // Ben's page takes the text in (CheckRequestInBucket) and shows the unread-message icon
            Assert.NotNull(WebControl.WaitFor(() => Browser.Control<Control>(ben.Post("UpdateTimer"), "btnNavMessage").Visible ? "" : null));
            Browser.Call(ben.Post("btnNavMessage"), "imgMessage_Click", null, null);
            ben.Click(ben.Key("View Text Messages"), "View Text Messages");
            page = ben.Click("anna");
            Assert.Contains("<li class=\"incoming\">Dinner at eight</li>", Browser.Html(Browser.Control<Control>(page, "contentArea")));
            Assert.Equal(anna.Device.DeviceID, ((Device)ben["SelectedDevice"]).DeviceID);
        }

        [Fact]
        public void TitlePickedWithTheBrowserAsTargetIsQueuedInItsMediaMessages()
        {
            Browser anna = Open(site.Anna, site.Anna);
            foreach (string label in new[] { "Play Media", "Movies", "By Title", "Alien" })
                anna.Click(anna.Key(label), label);
            // The server sends the resolved path back to the browser's own device, which has no sender
            string path = Path.Combine(ServerHost.MediaDirectory, "Movie", "Alien", "Alien.mp4");
            Assert.NotNull(WebControl.WaitFor(() => { anna.Post("UpdateTimer"); return WebGlobal.MediaInfo[site.Anna.DeviceID].MediaQueue.FirstOrDefault(q => q.Path == path); }));
            Assert.Same(site.Anna, anna["Device"]);
        }

        [Fact]
        public void UpdateMediaListsFetchesTheSitesCataloguesAgain()
        {
            ServerHost.MediaFile("Movie", "Ran", "Ran.mp4");
            Browser anna = Open(site.Anna, site.Anna);
            anna.Click(anna.Key("Play Media"), "Play Media");
            anna.Click(anna.Key("Update Media Lists"), "Update Media Lists");
            // The server's rescan answers MEDIA_LIST_UPDATED; the site's title lists then hold the new movie
            Assert.NotNull(WebControl.WaitFor(() => WebGlobal._movieList.Values.FirstOrDefault(m => m.DisplayName == "Ran")));
        }

        [Fact]
        public void RemotePadSendsEachKeyToTheSelectedDevice()
        {
            Browser anna = Open(site.Anna, site.MediaCenterDevice);
            web::MobileDevice30_Default page = anna.Click(anna.Key("Remote Control"), "Remote Control");
            Assert.Contains("'bToggleRemoteControlPad':'True'", Browser.Control<HiddenField>(page, "JSCommand").Value);

            page = anna.Post("ButtonControlInterface");
            Browser.Call(page, "Remote_Button_Click", new ImageMap(), new ImageMapEventArgs("VOL_UP"));
            Assert.StartsWith(string.Format("/{0}:{1}/", site.MediaCenterDevice.DeviceID, anna.Device.DeviceID), site.MediaCenter.ReadUntil("VOL_UP:"));
        }

        [Fact]
        public void SendUrlSendsTheTypedUrlOnlyFromItsSendButton()
        {
            Browser ben = Open(site.Ben, site.MediaCenterDevice);
            ben.Click(ben.Key("Play Media"), "Play Media");
            ben.Click(ben.Key("Send URL"), "Send URL");
            // A timer tick on the Send URL page neither sends nor complains
            Assert.DoesNotContain("Popup", Browser.Control<HiddenField>(ben.Post("UpdateTimer"), "JSCommand").Value);

            web::MobileDevice30_Default page = ben.Post("BTN_txtGoUrl");
            Browser.Control<TextBox>(page, "txtGoUrl").Text = "http://example.org/trailer";
            Browser.Call(page, "Menu_Click", new LinkButton { ID = "BTN_txtGoUrl" }, EventArgs.Empty);
            Assert.EndsWith("/GO_URL:http://example.org/trailer:", site.MediaCenter.ReadUntil("GO_URL"));
            Assert.Contains("The Url was sent successfully", Browser.Control<HiddenField>(page, "JSCommand").Value);
        }

        [Fact]
        public void MediaStatusFromDeviceInformationShowsTheDevicesReplies()
        {
            Browser anna = Open(site.Anna, site.MediaCenterDevice);
            anna.Click(anna.Key("Device Information"), "Device Information");
            Dictionary<string, string> replies = new Dictionary<string, string> { { "GET_MEDIA_STATE", "MEDIA_STATE:Playing" },
                { "GET_MEDIA_TYPE", "MEDIA_TYPE:" }, { "GET_MEDIA_POSITION", "MEDIA_POSITION:750" }, { "GET_VOLUME_LEVEL", "VOLUME_LEVEL:40" }, { "GET_DISC_INFO", "DISC_INFO:Alien" } };
            Thread device = new Thread(() =>
            {
                for (int i = 0; i < replies.Count; i++)
                {
                    string[] request = site.MediaCenter.ReadUntil("/GET_").Split('/', ':');
                    site.MediaCenter.Send(string.Format("/{0}/{1}/00:{2}:00:", request[1], request[2], replies[request[3]]));
                }
            });
            device.Start();
            web::MobileDevice30_Default page = anna.Click(anna.Key("Media Status"), "Media Status");
            device.Join();
            List<string> status = Browser.Texts(Browser.Control<Table>(page, "tblMenu")).ToList();
            foreach (string value in new[] { "Playing", "Not Available", "750", "40" })
                Assert.Contains(value, status);
        }

        [Fact]
        public void SignOutRemovesTheDeviceFromTheServerAndEndsTheSession()
        {
            Device device = site.Register("fay");
            Browser fay = Open(device, device);
            web::MobileDevice30_Default page = fay.Click(fay.Key("Sign Out"), "Sign Out");
            Assert.Null(fay["Device"]);
            Assert.Contains("login", page.Response.RedirectLocation, StringComparison.OrdinalIgnoreCase);
            Assert.NotNull(WebControl.WaitFor(() =>
            {
                lock (TCPConnection.BigLock)
                    return TCPConnection.alActiveConnectionList.Cast<ConnectionStructure>().Any(c => c.DeviceID == fay.Device.DeviceID) ? null : "";
            }));
        }

        [Fact]
        public void SpeedDetectTimesTwoMegabytesAndStreamsRedirectsToThePortal()
        {
            Browser ben = Open(site.Ben, site.Ben);
            Browser.Call(Browser.Take(new web::content_mobile_SpeedDetect()), "Page_Load", null, EventArgs.Empty);
            Assert.IsType<int>(ben["ConnectionSpeed"]);

            ben.Post("UpdateTimer");
            web::streams_Default streams = Browser.Take(new web::streams_Default());
            Browser.Call(streams, "Page_Load", null, EventArgs.Empty);
            Assert.Equal("http://" + WebGlobal.MYAVBOX_DOMAIN, HttpContext.Current.Response.RedirectLocation);
        }

        [Fact]
        public void PlayMediaPageTakesAStreamWhoseTranscoderPidIsAbove32767()
        {
            HttpContext.Current = new HttpContext(new Request("content/mobile_2_0/play_media.aspx", "ffmpegPID=40000&ButtonID=MEDIA_BROWSE_3000"));
            WebGlobal.ActiveStreams[40000] = new WebGlobal.StreamType { Transcoder = new web::VideoTranscoder(HttpContext.Current) };
            WebGlobal.ActiveStreams[40000].Transcoder.OutputVideo.VideoPath = "/stream/clip.mp4";
            web::content_mobile_2_0_PlayMedia page = Browser.Take(new web::content_mobile_2_0_PlayMedia());
            foreach (string field in new[] { "domVideoPath", "domImagePath", "imgBack" })
                page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, field == "imgBack" ? (Control)new ImageButton() : new HiddenField());
            Browser.Call(page, "Page_Load", page, EventArgs.Empty);
            Assert.StartsWith("VideoHandler/clip.mp4?ButtonID=MEDIA_BROWSE_3000,40000&", ((HiddenField)page.GetType().GetField("domVideoPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Value);
            WebGlobal.ActiveStreams.Remove(40000);
            HttpContext.Current = null;
        }

        [Fact]
        public void MobileCommandsOfASelectedDeviceMissingFromTheDataSetAreNone()
        {
            // A browser whose selected device has left the site's device list
            Device browser = new Device { DeviceName = "WCgone (gone)", SelectedDeviceID = 250 };
            WebGlobal._instanceList.Add(browser);
            try
            {
                WebGlobal.LoadMobileDeviceCommands(browser.DeviceName);
                Assert.Empty(WebGlobal._MobileDeviceCommandList);
            }
            finally
            {
                WebGlobal._instanceList.Remove(browser);
            }
        }

        [Fact]
        public void RequestLeftWithoutSequenceGetsOneAndItsReplyClearsIt()
        {
            new web::CyteVio.ELSATRARequestHandlerOut("/00/??/GET_TIME:");
            // The server's TIME reply is matched to the listed request by its sequence and takes it off the list
            Assert.NotNull(WebControl.WaitFor(() =>
            {
                lock (web::CyteVio.ELSATRAMessageHandler.MessageLock)
                    return web::CyteVio.ELSATRARequestHandlerOut._alRequestListOut.Cast<string>().Any(r => r.Contains("GET_TIME")) ? null : "";
            }));
        }

        [Fact]
        public void RequestKeepsItsParametersBeforeAChecksumAndABadChecksumIsAChecksumError()
        {
            string request = "/00/12/PING:a:b:";
            request += string.Format("/{0}", web::CyteVio.ELSATRAProtocolStatus.GenerateChecksum(request));
            web::CyteVio.TransactionStructure ts = new web::CyteVio.TransactionStructure();
            Assert.True(web::CyteVio.TransactionStructure.transactionDeConstructor(request, ref ts));
            Assert.Equal("a:b:", ts.MsgParams);
            Assert.Equal(web::CyteVio.ELSATRAProtocolStatus.STATUS_SUCCESS, web::CyteVio.ELSATRAProtocolStatus.GetProtocolStatusCode(ref request, ref ts));
            // A checksum above 255, and a request whose parameters lack their closing colon
            foreach (string bad in new[] { "/00/12/PING:a:b:/300", "/00/12/PING:a" })
            {
                string message = bad;
                ts = new web::CyteVio.TransactionStructure();
                web::CyteVio.TransactionStructure.transactionDeConstructor(message, ref ts);
                Assert.Equal(web::CyteVio.ELSATRAProtocolStatus.STATUS_CHECKSUM_ERR, web::CyteVio.ELSATRAProtocolStatus.GetProtocolStatusCode(ref message, ref ts));
            }
        }
    }
}
