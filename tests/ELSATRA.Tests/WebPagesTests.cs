using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AVBOXTCPServer;
using EvreTor;
using Xunit;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The served site started by the server as it starts it (the start-up GET carries the licence
    /// values), with a users database and a movie library the tests make.
    /// </summary>
    public class PagesSite : IDisposable
    {
        public readonly ServedSite Site;
        private readonly List<string> libraryMovies;

        public PagesSite()
        {
            ServerHost.Start();
            libraryMovies = EvreTorApp.MediaPath["Movie"];
            // The MediaLibrary folder of movies, one folder each
            string movies = Path.Combine(ServerHost.DataDirectory, "PagesMovies");
            foreach (string movie in new[] { "Alien", "Brazil", "Heat" })
            {
                Directory.CreateDirectory(Path.Combine(movies, movie));
                File.WriteAllText(Path.Combine(movies, movie, movie + ".mp4"), "movie");
            }
            EvreTorApp.MediaPath["Movie"] = new List<string> { movies };
            EvreTorApp.UpdateMediaList("Movie", EvreTorApp.MediaPath["Movie"]);

            Site = new ServedSite();
            string data = Path.Combine(ServerHost.DataDirectory, "site", "App_Data");
            DbProviderFactory sqlite = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
            using (DbConnection db = sqlite.CreateConnection())
            {
                db.ConnectionString = "Data Source=" + Path.Combine(data, "aspnetdb.sqlite");
                db.Open();
                Sql(db, File.ReadAllText(Path.Combine(data, "aspnetdb.sql")));
                foreach (string[] user in new[] { new[] { "anna", "secret", "1", "0" }, new[] { "uwe", "pw", "0", "0" }, new[] { "lena", "pw", "1", "1" } })
                    Sql(db, "INSERT INTO Users (Username, Password, IsApproved, IsLockedOut) VALUES (@p0, @p1, @p2, @p3)", user);
            }

            Global.WEBSERVER_START_URL = string.Format("http://{0}/{1}", ServedSite.Address, Global.WEBSERVER_START_PATH);
            Global.bWebCapable = true;
            EvreTorApp.StartLocalPinger();
            EvreTorApp.StartLocalWebServer();
            for (int i = 0; i < 100 && (WebServer() == null || !WebServer().DeviceEventsEnabled); i++)
                Thread.Sleep(200);
            Thread.Sleep(1000);
        }

        private static void Sql(DbConnection db, string sql, params string[] values)
        {
            using (DbCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The server's keep-alive ping of the site (every two minutes), which hands over the licence values.</summary>
        public static void KeepAlivePing()
        {
            typeof(EvreTorApp).GetMethod("PingLocalWebServer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        public static List<ConnectionStructure> Devices()
        {
            lock (TCPConnection.BigLock)
                return TCPConnection.alActiveConnectionList.Cast<ConnectionStructure>().ToList();
        }

        private static ConnectionStructure WebServer()
        {
            return Devices().FirstOrDefault(c => c.DeviceName == "ELSATRA Web Server");
        }

        public void Dispose()
        {
            EvreTorApp.LocalPinger.Stop();
            Global.bWebCapable = false;
            Site.Dispose();
            EvreTorApp.MediaPath["Movie"] = libraryMovies;
            EvreTorApp.UpdateMediaList("Movie", libraryMovies);
        }
    }

    /// <summary>A browser's side of the pages: cookies, the last page, and postbacks with its own fields.</summary>
    public class PagesBrowser
    {
        private readonly CookieContainer cookies = new CookieContainer();
        public string Page = "", Location;

        public string Get(string path)
        {
            return Send(path, null);
        }

        /// <summary>Posts the last page's hidden fields (event target and values as given) back to path.</summary>
        public string Post(string path, params string[] nameValues)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Page, "<input [^>]*type=\"hidden\"[^>]*>"))
                form[Attribute(input.Value, "name")] = WebUtility.HtmlDecode(Attribute(input.Value, "value"));
            for (int i = 0; i < nameValues.Length; i += 2)
                form[nameValues[i]] = nameValues[i + 1];
            return Send(path, string.Join("&", form.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))));
        }

        private static string Attribute(string tag, string name)
        {
            Match m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>The full name of the page's input whose name ends with the given one.</summary>
        public string Input(string name)
        {
            return Regex.Match(Page, "name=\"([^\"]*" + Regex.Escape(name) + ")\"").Groups[1].Value;
        }

        private string Send(string path, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ServedSite.Address + path);
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = false;
            request.Timeout = 90000;
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120";
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(form);
                using (Stream s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) { response = (HttpWebResponse)e.Response; }
            using (response)
            {
                Location = response.Headers["Location"];
                string text = new StreamReader(response.GetResponseStream()).ReadToEnd();
                if (response.StatusCode == HttpStatusCode.OK)
                    Page = text;
                return text;
            }
        }

        public string LogIn(string user, string password)
        {
            Get("/Account/Login.aspx");
            return Post("/Account/Login.aspx", Input("UserName"), user, Input("Password"), password, Input("LoginButton"), "Log In");
        }

        /// <summary>content/Default.aspx as its script posts it: screen size and platform.</summary>
        public string Register()
        {
            Get("/content/Default.aspx");
            return Post("/content/Default.aspx", "PageWidth", "480", "PageHeight", "800", "PlatType", "Linux");
        }

        public string Hidden(string id)
        {
            return WebUtility.HtmlDecode(Attribute(Regex.Match(Page, "<input [^>]*id=\"" + id + "\"[^>]*>").Value, "value"));
        }

        public string Text(string id)
        {
            return Regex.Match(Page, "<span id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value;
        }

        /// <summary>The controller's menu entries (their labels) in page order.</summary>
        public List<string> Menu()
        {
            return Regex.Matches(Page, "<h3>([^<]*)</h3>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        /// <summary>A postback of the controller as a click on the control (or the menu entry labelled so) does it.</summary>
        public void Click(string idOrLabel, params string[] nameValues)
        {
            Match entry = Regex.Match(Page, "__doPostBack\\(&#39;(\\w+)&#39;,&#39;&#39;\\)[^>]*>(?:(?!</a>).)*<h3>" + Regex.Escape(idOrLabel) + "</h3>", RegexOptions.Singleline);
            string target = entry.Success ? entry.Groups[1].Value : idOrLabel;
            Post("/content/mobile/x30/Default.aspx", new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", "" }.Concat(nameValues).ToArray());
        }
    }

    public class WebPagesTests : IClassFixture<PagesSite>
    {
        public WebPagesTests(PagesSite site)
        {
        }

        private static PagesBrowser Controller(string user)
        {
            PagesBrowser browser = new PagesBrowser();
            browser.LogIn(user, "secret");
            browser.Register();
            // The page's script posts again while PostPage is "0" (a second later) or "-1" (five)
            for (int i = 0; i < 30 && (browser.Hidden("PostPage") == "0" || browser.Hidden("PostPage") == "-1"); i++)
            {
                Thread.Sleep(browser.Hidden("PostPage") == "0" ? 1000 : 5000);
                browser.Post("/content/Default.aspx");
            }
            Assert.Equal("10", browser.Hidden("PostPage"));
            browser.Get("/content/mobile/Default.aspx");
            browser.Post("/content/mobile/Default.aspx");
            Assert.Equal("/content/mobile/x30/Default.aspx", browser.Location);
            browser.Get(browser.Location);
            return browser;
        }

        [Fact]
        public void LogInSignsAUserInOrGivesTheLoginPagesMessage()
        {
            PagesBrowser browser = new PagesBrowser();
            Assert.Contains("There is no user in the database with the username nobody", browser.LogIn("nobody", "x"));
            Assert.Contains("has not yet been approved", browser.LogIn("uwe", "pw"));
            Assert.Contains("has been locked out", browser.LogIn("lena", "pw"));
            browser.LogIn("anna", "wrong");
            Assert.Null(browser.Location);
            browser.LogIn("anna", "secret");
            Assert.Equal("/content/Default.aspx", browser.Location);
        }

        [Fact]
        public void RegisterPageAddsAUserWhoThenLogsIn()
        {
            PagesBrowser browser = new PagesBrowser();
            browser.Get("/Account/Register.aspx?ReturnUrl=");
            string[] form = { browser.Input("UserName"), "anna", browser.Input("$Password"), "secret2", browser.Input("ConfirmPassword"), "secret2",
                browser.Input("Email"), "nina@example.org", browser.Input("StepNextButtonButton"), "Create User" };
            Assert.Contains("Please enter a different user name.", browser.Post("/Account/Register.aspx?ReturnUrl=", form));
            form[1] = "nina";
            Assert.Contains("Your account has been successfully created.", browser.Post("/Account/Register.aspx?ReturnUrl=", form));
            browser.Post("/Account/Register.aspx?ReturnUrl=", browser.Input("ContinueButtonButton"), "Continue");
            Assert.Equal("/Account/Login.aspx?ReturnUrl=", browser.Location);
            browser.LogIn("nina", "secret2");
            Assert.Equal("/content/Default.aspx", browser.Location);
        }

        [Fact]
        public void RegisteringTheBrowserAddsItToTheServerAndTheControllerShowsTheRootMenu()
        {
            PagesBrowser browser = Controller("anna");
            ConnectionStructure device = PagesSite.Devices().Single(c => c.DeviceName.EndsWith(" (anna)") && c.DeviceID.ToString() == Regex.Match(browser.Text("lblDeviceName"), @"\((\d+)\)").Groups[1].Value);
            Assert.Equal("Web Controller", device.DeviceType);
            Assert.True(device.DeviceID >= 100);
            // iPhoneCommands rows whose menu names the Web Controller, and Sign Out
            Assert.Equal(new[] { "Play Media", "Messaging", "Device Information", "Sign Out" }, browser.Menu());
        }

        [Fact]
        public void WithoutLicenceValuesTheBrowserIsNotRegisteredAndGetsTheProductMessage()
        {
            PagesBrowser browser = new PagesBrowser();
            // The keep-alive ping of a server that holds no licence values
            string expiration = Global.Product_Expiration, users = Global.Product_Users;
            Global.Product_Expiration = Global.Product_Users = null;
            PagesSite.KeepAlivePing();
            Global.Product_Expiration = expiration;
            Global.Product_Users = users;
            try
            {
                int devices = PagesSite.Devices().Count;
                browser.LogIn("anna", "secret");
                browser.Register();
                Assert.StartsWith("Received invalid connection parameter from ELSATRA Server.", browser.Text("lblMessage"));
                Assert.Equal(devices, PagesSite.Devices().Count);
            }
            finally
            {
                PagesSite.KeepAlivePing();
            }
        }

        [Fact]
        public void ControllerPicksADeviceAndBrowsesMoviesByTitleFolderAndSearchWithDetails()
        {
            using (ProtocolClient hall = new ProtocolClient())
            {
                hall.ReadUntil("CONNECTED");
                hall.Request("/00/02/REGISTER:??:Hall PC:Media Center:Hall:Desc:caps:127.0.0.1:", "REGISTERED");
                PagesBrowser browser = Controller("anna");

                browser.Click("btnSelectDevice");
                Assert.Contains("Hall PC", browser.Menu());
                browser.Click("Hall PC");
                Assert.Equal("Device: Hall PC", browser.Text("lblSelectedDevice"));
                browser.Click("Play Media");
                browser.Click("Movies");
                Assert.Equal(new[] { "By Title", "By Genre", "By Folder" }, browser.Menu());

                browser.Click("By Title");
                Assert.Equal(new[] { "Alien", "Brazil", "Heat" }, browser.Menu());
                // A title is played on the picked device by its name (the text of its menu button),
                // which the server finds in its library
                browser.Click("Brazil");
                Assert.Contains(Path.Combine("PagesMovies", "Brazil", "Brazil.mp4"), hall.ReadUntil("PLAY_MEDIA:"));
                browser.Click("btnNavBack");
                browser.Click("By Folder");
                Assert.Equal(new[] { "Alien", "Brazil", "Heat" }, browser.Menu());
                Assert.Contains("'ShowMediaSort':'True'", browser.Hidden("JSCommand"));
                browser.Click("btnMediaSort_Search", "txtSearch", "bra");
                Assert.Equal(new[] { "Brazil" }, browser.Menu());

                // The sort bar's Folder, then a movie's folder: its file, with the server's metadata
                browser.Click("btnMediaSort3");
                browser.Click("Alien");
                Assert.Equal(new[] { "Alien" }, browser.Menu());
                Assert.Contains("In space no one can hear you scream.", browser.Page);
                Assert.Contains("Directed by:  Ridley Scott", browser.Page);
                // The trailer link shows its address as text, and a click sends it to the picked device
                Assert.Contains(">http://www.youtube.com/v/alien1979tr?autoplay=1&amp;hd=1</a>", browser.Page);
                browser.Click("lbTrailer");
                Assert.Contains("/GO_URL:http://www.youtube.com/v/alien1979tr?autoplay=1&hd=1:", hall.ReadUntil("GO_URL:"));
            }
        }

        [Fact]
        public void AControllerRequestWithoutARegisteredDeviceGoesToTheStartPageWithoutAnError()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ELSATRA", "ELSATRA Web Server", "Logs", "ELSATRAWebServer.txt");
            PagesBrowser browser = new PagesBrowser();
            browser.LogIn("anna", "secret");
            string before = File.ReadAllText(log);
            browser.Get("/content/mobile/x30/Default.aspx");
            Assert.Equal("/content/Default.aspx", browser.Location);
            Assert.DoesNotContain("GENERAL ERROR", File.ReadAllText(log).Substring(before.Length));
        }
    }
}
