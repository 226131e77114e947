using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using AVBOXTCPServer;
using EvreTor;
using Xunit;

namespace ELSATRA.Tests
{
    /// <summary>The server's protocol jobs, each through a TCP client, then the rules they rest on.</summary>
    public class ServerTests
    {
        private static string Register(ProtocolClient client, string name, string type)
        {
            client.ReadUntil("CONNECTED");
            return client.Request(string.Format("/00/02/REGISTER:??:{0}:{1}:Here:Desc:caps:127.0.0.1:", name, type), "REGISTERED").Split(':')[2];
        }

        /// <summary>Sends a request answered in three parts and returns the lines between start and end.</summary>
        private static string MultiPart(ProtocolClient client, string request, string name)
        {
            string head = request.Substring(0, request.IndexOf('/', 4) + 1) + "00:" + name + ":";
            Assert.StartsWith(head + "01:/", client.Request(request, head + "01:"));
            StringBuilder lines = new StringBuilder();
            for (string line = client.ReadUntil(""); !line.StartsWith(head + "00:"); line = client.ReadUntil(""))
                if (line != "")
                    lines.Append(line).Append('\n');
            return lines.ToString();
        }

        private static int Checksum(string text)
        {
            return text.Sum(c => (int)c) % 100;
        }

        private static string Media(params string[] parts)
        {
            return Path.Combine(ServerHost.MediaDirectory, Path.Combine(parts));
        }

        [Fact]
        public void DeviceConnectsAndRegisters()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                Assert.StartsWith("/00/", device.ReadUntil("CONNECTED"));
                string reply = device.Request("/00/02/REGISTER:??:Lounge PC:Media Center:Lounge:Desc:caps:127.0.0.1:", "REGISTERED");
                Assert.Matches(@"^/00/02/00:REGISTERED:\d+:Lounge PC:Media Center:Lounge:Desc:caps:127\.0\.0\.1:00:/\d+$", reply);
                // The ControlPanel's known devices show it as registered
                Assert.Contains(Global.alDBDeviceList.Cast<ConnectionStructure>(), c => c.DeviceName == "Lounge PC" && c.DeviceLocation == "Lounge");
            }
        }

        [Fact]
        public void DeviceDetailsAreSetStoredAndReturned()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                string id = Register(device, "Kitchen PC", "Media Center");
                device.Request(string.Format("/00/03/SET_FRIENDLY_NAME:{0}:Cook:", id), "FRIENDLY_NAME_SET");
                device.Request(string.Format("/00/04/SET_DEVICE_LOCATION:{0}:Kitchen:", id), "DEVICE_LOCATION_SET");
                Assert.StartsWith("/00/05/00:FRIENDLY_NAME:Cook:00:/", device.Request(string.Format("/00/05/GET_FRIENDLY_NAME:{0}:", id), "FRIENDLY_NAME:"));
                Assert.StartsWith("/00/06/00:DEVICE_TYPE_NAME:Media Center:00:/", device.Request(string.Format("/00/06/GET_DEVICE_TYPE_NAME:{0}:", id), "DEVICE_TYPE_NAME"));
                Assert.StartsWith(string.Format("/00/07/00:DEVICE_INFO:{0}:Kitchen PC:Cook:Media Center:Kitchen:Desc:caps:127.0.0.1:00:/", id),
                    device.Request(string.Format("/00/07/GET_DEVICE_INFO:{0}:", id), "DEVICE_INFO"));

                DataSet stored = new DataSet();
                stored.ReadXml(Path.Combine(ServerHost.DataDirectory, "AVBOXSQLDataSet.xml"));
                DataRow row = stored.Tables["DeviceList"].Select("DeviceID = " + id).Single();
                Assert.Equal("Cook", row["DeviceFriendlyname"]);
                Assert.Equal("Kitchen", row["DeviceLocation"]);
            }
        }

        [Fact]
        public void ServerAnswersProtocolTimeZonesAndDeviceState()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                string id = Register(device, "Lounge PC", "Media Center");
                Assert.Matches(@"^/00/03/00:PROTOCOL:1\.0\.0\.0:00:/\d+$", device.Request("/00/03/GET_PROTOCOL:", "PROTOCOL"));
                DateTime before = DateTime.Now.AddSeconds(-1);
                string time = device.Request("/00/04/GET_TIME:", "TIME");
                Assert.Matches(@"^/00/04/00:TIME:\d{4}(:\d\d){5}:[+-]\d\d:\d\d:00:/\d+$", time);
                Assert.InRange(DateTime.ParseExact(time.Substring(15, 19), "yyyy:MM:dd:HH:mm:ss", null), before, DateTime.Now);
                Assert.Matches(@"^/00/05/00:NUM_ZONES:\d+:00:/\d+$", device.Request("/00/05/GET_NUM_ZONES:", "NUM_ZONES"));
                string devices = device.Request("/00/06/GET_AVAILABLE_DEVICES:", "AVAILABLE_DEVICES");
                Assert.Contains("0", devices.Split(':'));
                Assert.Contains(id, devices.Split(':'));
                Assert.StartsWith("/00/07/00:DEVICE_STATE:ACTIVE:00:/", device.Request(string.Format("/00/07/GET_DEVICE_STATE:{0}:", id), "DEVICE_STATE"));
            }
        }

        [Fact]
        public void EventsBroadcastTheDeviceListAndDisconnectDropsTheDevice()
        {
            using (ProtocolClient watcher = new ProtocolClient())
            using (ProtocolClient device = new ProtocolClient())
            {
                Register(watcher, "Player", "Media Center");
                watcher.Request("/00/03/ENABLE_EVENTS:", "EVENTS_ENABLED");
                string id = Register(device, "Remote", "Media Center");
                Assert.Contains(id, watcher.ReadUntil("/00/00/00:AVAILABLE_DEVICES:").Split(':'));

                Assert.Matches(@"^/00/04/00:DISCONNECTED:00:/\d+$", device.Request("/00/04/DISCONNECT:", "DISCONNECTED"));
                Assert.DoesNotContain(id, watcher.ReadUntil("/00/00/00:AVAILABLE_DEVICES:").Split(':'));
                Assert.Contains(":DEVICE_STATE:INACTIVE:", watcher.Request(string.Format("/00/05/GET_DEVICE_STATE:{0}:", id), "DEVICE_STATE"));
                watcher.Request("/00/06/DISABLE_EVENTS:", "EVENTS_DISABLED");
            }
        }

        [Fact]
        public void DataSetIsSentAsXml()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                DataSet received = new DataSet();
                received.ReadXml(new StringReader(MultiPart(device, "/00/02/GET_DSET:", "DSET")));
                Assert.Equal(DataConnection.dsELSATRA.CommandList.Rows.Count, received.Tables["CommandList"].Rows.Count);
                Assert.Equal("ELSATRA Server", received.Tables["DeviceList"].Select("DeviceID = 0").Single()["DeviceName"]);
            }
        }

        [Fact]
        public void MediaListsComeFromTheScan()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                Assert.Contains("GET_MOVIE_LIST|Alien|Alien|###MEDIA###", MultiPart(device, "/00/02/GET_MOVIE_LIST:", "MOVIE_LIST"));
            }
        }

        [Fact]
        public void UpdateMediaListScansNewFiles()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                ServerHost.MediaFile("Video", "Clip.mp4");
                ServerHost.MediaFile("DVD", "Heat", "Heat.iso");
                Assert.Matches(@"^/00/02/00:MEDIA_LIST_UPDATED:00:/\d+$", device.Request("/00/02/UPDATE_MEDIA_LIST:", "MEDIA_LIST_UPDATED"));
                Assert.Contains("GET_VIDEO_LIST|Clip|ROOT|###MEDIA###", MultiPart(device, "/00/03/GET_VIDEO_LIST:", "VIDEO_LIST"));
                Assert.Contains("GET_DVD_LIST|Heat|Heat|###MEDIA###", MultiPart(device, "/00/04/GET_DVD_LIST:", "DVD_LIST"));
            }
        }

        [Fact]
        public void BrowseListsFoldersAndFilesWithCoverArt()
        {
            string artistArt = ServerHost.MediaFile("Music", "Artist A", "folder.jpg");
            string albumArt = ServerHost.MediaFile("Music", "Artist A", "Album 1", "folder.jpg");
            string album = Path.Combine("Artist A", "Album 1");
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                string root = MultiPart(device, "/00/02/BROWSE_MUSIC_LIST:ROOT:", "MUSIC_BROWSE_LIST");
                Assert.StartsWith("BROWSE_MUSIC_LIST|Artist A|Artist A|" + artistArt + "###MEDIA###BROWSE_MUSIC_LIST|Artist B|Artist B|###MEDIA###", root);
                Assert.Equal("PLAY_MEDIA_PATH|Song A|" + Media("Music", album, "Song A.mp3") + "|" + albumArt + "###MEDIA###\n",
                    MultiPart(device, "/00/03/BROWSE_MUSIC_LIST:" + album + ":", "MUSIC_BROWSE_LIST"));
                Assert.Contains("BROWSE_MUSIC_LIST|Album 1|" + album + "|" + albumArt + "###MEDIA###",
                    MultiPart(device, "/00/04/BROWSE_MUSIC_BY_ALBUM:", "MUSIC_BY_ALBUM"));
                Assert.Equal("", MultiPart(device, "/00/05/BROWSE_BLURAY_LIST:ROOT:", "BLURAY_BROWSE_LIST"));
            }
        }

        [Fact]
        public void BrowsingAMovieFolderFetchesItsMetadataAndPoster()
        {
            string folder = Media("Movie", "Alien");
            File.Delete(Path.Combine(folder, "folder.jpg"));
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                // The first browse fetches the poster and names it as the cover art
                string reply = MultiPart(device, "/00/02/BROWSE_MOVIE_LIST:Alien:", "MOVIE_BROWSE_LIST");
                Assert.StartsWith("PLAY_MEDIA_PATH|Alien|" + Path.Combine(folder, "Alien.mp4") + "|" + Path.Combine(folder, "folder.jpg") + "|", reply);
                Assert.Contains("<Title>Alien</Title>", reply);
            }
            Assert.Contains("<Directors>Ridley Scott</Directors>", File.ReadAllText(Path.Combine(folder, "metadata.xml")));
            using (Image poster = Image.FromFile(Path.Combine(folder, "folder.jpg")))
                Assert.True(poster.Height > 0);
        }

        [Fact]
        public void RequestsToADeviceAreRoutedAndItsRepliesComeBack()
        {
            using (ProtocolClient player = new ProtocolClient())
            using (ProtocolClient remote = new ProtocolClient())
            {
                string p = Register(player, "Player", "Media Center");
                string r = Register(remote, "Remote", "Media Center");
                remote.Send(string.Format("/{0}:{1}/07/PLAY_MEDIA:Alien:", p, r));
                Assert.Equal(string.Format("/{0}/07/PLAY_MEDIA:{1}:", p, Media("Movie", "Alien", "Alien.mp4")), player.ReadUntil("/07/"));
                player.Send(string.Format("/{0}/07/00:MEDIA_PLAYING:00:", p));
                Assert.Equal(string.Format("/{0}/07/00:MEDIA_PLAYING:00:", p), remote.ReadUntil("/07/"));

                remote.Send(string.Format("/{0}:{1}/08/PLAY_MUSIC:Song B:", p, r));
                Assert.Equal(string.Format("/{0}/08/PLAY_MUSIC:{1}:", p, Media("Music", "Artist B", "Album 2", "Song B.mp3")), player.ReadUntil("/08/"));
                remote.Send(string.Format("/{0}:{1}/09/STOP:", p, r));
                Assert.Equal(string.Format("/{0}:{1}/09/STOP:", p, r), player.ReadUntil("/09/"));
                player.Send(string.Format("/{0}/09/20:Device in standby:STATUS_STANDBY_ERR:0:", p));
                Assert.Matches(string.Format(@"^/{0}/09/20:Device in standby:STATUS_STANDBY_ERR:0:/\d+$", p), remote.ReadUntil("/09/"));
                Assert.Matches(string.Format(@"^/{0}/10/07:Media name not found:STATUS_INVALID_MEDIA_NAME:0:/\d+$", p),
                    remote.Request(string.Format("/{0}:{1}/10/PLAY_MEDIA:Nothing:", p, r), "/10/"));
            }
        }

        [Fact]
        public void RemoteKeysToTheServerAreSentAndAnswered()
        {
            using (ProtocolClient remote = new ProtocolClient())
            {
                remote.ReadUntil("CONNECTED");
                Assert.Matches(@"^/00/02/00:CH_UP_PRESSED:00:/\d+$", remote.Request("/00/02/CH_UP:", "/02/"));
                Assert.Matches(@"^/00/03/00:PAUSE_PRESSED:00:/\d+$", remote.Request("/00/03/PAUSE:", "/03/"));
            }
        }

        [Fact]
        public void LocalWebServerIsStartedAndKeptAlive()
        {
            // Answers as the web site's AppStart page does: a challenge, then started, then its users.
            HttpListener site = new HttpListener();
            site.Prefixes.Add("http://127.0.0.1:8767/");
            site.Start();
            int answered = 0;
            new Thread(() =>
            {
                while (site.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = site.GetContext(); } catch (Exception) { return; }
                    string answer = !ctx.Request.Url.Query.Contains("ChallengeResponse") ? "Challenge=12345\r\n"
                        : answered++ == 0 ? "Application started\r\n" : "DeviceList=\r\n";
                    byte[] data = Encoding.ASCII.GetBytes(answer);
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Global.WEBSERVER_START_URL = "http://127.0.0.1:8767/AppStart.aspx?Device=ELSATRA&AppID=";
            Global.bWebCapable = true;
            EvreTorApp.StartELSATRAControlsPinger();
            EvreTorApp.StartLocalPinger();
            try
            {
                EvreTorApp.StartLocalWebServer();
                Assert.True(Global.bLocalWebServerStarted);
                Assert.Equal(2 * 60 * 1000, EvreTorApp.LocalPinger.Minutes);
                Assert.Equal(60 * 60 * 1000, EvreTorApp.ELSATRAPinger.Minutes);

                using (ProtocolClient web = new ProtocolClient())
                using (ProtocolClient phone = new ProtocolClient())
                {
                    Register(web, "ELSATRA Web Server", "Web Controller");
                    byte user = byte.Parse(Register(phone, "Phone", "Web Controller"));
                    Assert.True(user >= 100);
                    // The keep-alive ping drops the web users that the site no longer lists.
                    typeof(EvreTorApp).GetMethod("PingLocalWebServer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    Assert.True(Global.bLocalWebServerStarted);
                    lock (TCPConnection.BigLock)
                    {
                        Assert.DoesNotContain(TCPConnection.alActiveConnectionList.Cast<ConnectionStructure>(), c => c.DeviceID == user);
                        Assert.Contains(TCPConnection.alActiveConnectionList.Cast<ConnectionStructure>(), c => c.DeviceName == "ELSATRA Web Server");
                    }
                    Global.bWebCapable = false;
                }
            }
            finally
            {
                Global.bWebCapable = false;
                EvreTorApp.LocalPinger.Stop();
                EvreTorApp.ELSATRAPinger.Stop();
                site.Stop();
            }
        }

        [Fact]
        public void RequestsAreCheckedInOrderAndFailuresGiveTheirStatus()
        {
            using (ProtocolClient device = new ProtocolClient())
            using (ProtocolClient gone = new ProtocolClient())
            {
                string me = Register(device, "Player", "Media Center");
                string off = Register(gone, "Remote", "Media Center");
                gone.Dispose();
                for (int i = 0; i < 50 && !device.Request(string.Format("/00/02/GET_DEVICE_STATE:{0}:", off), "DEVICE_STATE").Contains("INACTIVE"); i++)
                    Thread.Sleep(100);

                string request = "/00/03/GET_PROTOCOL:";
                string reply = device.Request(request + "/" + Checksum(request), "/03/");
                Assert.StartsWith("/00/03/00:PROTOCOL:", reply);
                Assert.Equal(Checksum(reply.Substring(0, reply.LastIndexOf('/'))).ToString(), reply.Substring(reply.LastIndexOf('/') + 1));
                // The checksum is checked before the device, the device before the command.
                request = "/42/04/NO_SUCH:";
                Assert.StartsWith("/42/04/03:Checksum error:STATUS_CHECKSUM_ERR:0:/", device.Request(request + "/" + (Checksum(request) + 1) % 100, "/04/"));
                Assert.StartsWith("/42/05/04:Unknown device:", device.Request("/42/05/NO_SUCH:", "/05/"));
                Assert.StartsWith(string.Format("/{0}/06/05:Device not active:", off), device.Request(string.Format("/{0}/06/GET_PROTOCOL:", off), "/06/"));
                Assert.StartsWith("/00/123/14:Invalid sequence number:", device.Request("/00/123/NO_SUCH:", "/123/"));
                Assert.StartsWith("/00/07/10:Unknown request:", device.Request("/00/07/NO_SUCH:", "/07/"));
                Assert.StartsWith("/00/08/11:Missing request parameters:", device.Request("/00/08/GET_DEVICE_INFO:", "/08/"));
                Assert.Contains(":STATUS_PARAMETER_ERR:", device.Request("/00/09:", "/06:"));
                // A command that the target device's type does not take is served by the server.
                Assert.StartsWith(string.Format("/{0}/10/00:PROTOCOL:1.0.0.0:00:/", me), device.Request(string.Format("/{0}/10/GET_PROTOCOL:", me), "/10/"));
                Global.Product_Expiration = "0";
                try
                {
                    Assert.StartsWith("/00/11/22:Product expired:", device.Request("/00/11/GET_PROTOCOL:", "/11/"));
                }
                finally
                {
                    Global.Product_Expiration = "30";
                }
            }
        }

        [Fact]
        public void ListsArePagedFromStartToEnd()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                device.ReadUntil("CONNECTED");
                string songA = Path.DirectorySeparatorChar + Path.Combine("Artist A", "Album 1", "Song A.mp3");
                Assert.StartsWith("/00/02/00:MUSIC_LIST:GET_MUSIC_LIST|Song A|" + songA + "|###MEDIA###GET_MUSIC_LIST|more...|ROOT:00:/",
                    device.Request("/00/02/GET_MUSIC_LIST:0:0:", "MUSIC_LIST"));
                // Other tests add songs and artists and rescan, so only the start of a page is fixed
                Assert.Matches(@"^/00/03/00:MUSIC_LIST:GET_MUSIC_LIST\|Song B\|[^|]+\|###MEDIA###", device.Request("/00/03/GET_MUSIC_LIST:1:5:", "MUSIC_LIST"));
                Assert.Matches(@"^/00/04/00:MUSIC_BROWSE_LIST:BROWSE_MUSIC_LIST\|Artist A\|[^#]+###MEDIA###BROWSE_MUSIC_LIST\|more\.\.\.\|ROOT:00:/\d+$",
                    device.Request("/00/04/BROWSE_MUSIC_LIST:ROOT:0:0:", "MUSIC_BROWSE_LIST"));
                Assert.Matches(@"^/00/05/00:MUSIC_BY_ARTIST:BROWSE_MUSIC_LIST\|Artist B\|Artist B\|[^#]*###MEDIA###",
                    device.Request("/00/05/BROWSE_MUSIC_BY_ARTIST:ROOT:1:1:", "MUSIC_BY_ARTIST"));
                // A page runs from its start item to its end item
                Assert.Matches(@"^/00/06/00:MUSIC_BY_ARTIST:BROWSE_MUSIC_LIST\|Artist A\|Artist A\|[^#]*###MEDIA###BROWSE_MUSIC_LIST\|Artist B\|Artist B\|",
                    device.Request("/00/06/BROWSE_MUSIC_BY_ARTIST:ROOT:0:1:", "MUSIC_BY_ARTIST"));
            }
        }

        [Fact]
        public void DeviceAndUserLimitsRefuseTheRequester()
        {
            using (ProtocolClient first = new ProtocolClient())
            using (ProtocolClient second = new ProtocolClient())
            using (ProtocolClient phone = new ProtocolClient())
            using (ProtocolClient attic = new ProtocolClient())
            {
                // Devices are counted from ID 2, so the one with the higher ID asks.
                ProtocolClient device = byte.Parse(Register(first, "Player", "Media Center")) > byte.Parse(Register(second, "Remote", "Media Center")) ? first : second;
                Register(phone, "Tablet", "Web Controller");
                attic.ReadUntil("CONNECTED");
                try
                {
                    Global.Product_Devices = "0";
                    Global.Product_Users = "0";
                    Global.intMaxDevices = 0;
                    Assert.StartsWith("/00/03/23:Device limit exceeded:", device.Request("/00/03/GET_DSET:", "/03/"));
                    Assert.Null(device.ReadUntil("/"));
                    Assert.StartsWith("/00/03/24:User limit exceeded:", phone.Request("/00/03/GET_DSET:", "/03/"));
                    // New IDs go up to the licensed number of devices only.
                    Assert.StartsWith("/00/02/12:Send failure:", attic.Request("/00/02/REGISTER:??:Attic PC:Media Center:Attic:Desc:caps:127.0.0.1:", "/02/"));
                }
                finally
                {
                    Global.Product_Devices = "10";
                    Global.Product_Users = "3";
                    Global.intMaxDevices = 10;
                }
            }
        }

        /// <summary>An ArrayList that notes each enumeration or removal made without TCPConnection.BigLock.</summary>
        private class LockCheckedList : System.Collections.ArrayList
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Unlocked = new System.Collections.Concurrent.ConcurrentQueue<string>();

            public override System.Collections.IEnumerator GetEnumerator()
            {
                if (!Monitor.IsEntered(TCPConnection.BigLock))
                    Unlocked.Enqueue("enumerated in " + new System.Diagnostics.StackFrame(1).GetMethod().Name);
                return base.GetEnumerator();
            }

            public override void Remove(object obj)
            {
                if (!Monitor.IsEntered(TCPConnection.BigLock))
                    Unlocked.Enqueue("changed in " + new System.Diagnostics.StackFrame(1).GetMethod().Name);
                base.Remove(obj);
            }
        }

        [Fact]
        public void PendingRequestsAreMatchedAndRemovedUnderTheLock()
        {
            using (ProtocolClient player = new ProtocolClient())
            using (ProtocolClient remote = new ProtocolClient())
            {
                string p = Register(player, "Player", "Media Center");
                string r = Register(remote, "Remote", "Media Center");
                LockCheckedList list = new LockCheckedList();
                lock (TCPConnection.BigLock)
                {
                    list.AddRange(ELSATRARequestHandlerIn.requestList);
                    ELSATRARequestHandlerIn.requestList = list;
                }
                try
                {
                    // A reply routed to the requester, an error reply, then the server's own replies
                    remote.Send(string.Format("/{0}:{1}/11/STOP:", p, r));
                    player.ReadUntil("/11/");
                    player.Send(string.Format("/{0}/11/00:STOP_PRESSED:00:", p));
                    Assert.Equal(string.Format("/{0}/11/00:STOP_PRESSED:00:", p), remote.ReadUntil("/11/"));
                    remote.Send(string.Format("/{0}:{1}/12/STOP:", p, r));
                    player.ReadUntil("/12/");
                    player.Send(string.Format("/{0}/12/20:Device in standby:STATUS_STANDBY_ERR:0:", p));
                    Assert.Contains(":STATUS_STANDBY_ERR:", remote.ReadUntil("/12/"));
                    // A connection handles its lines in order, so the second answer means the first is done.
                    player.Request("/00/13/GET_PROTOCOL:", "/13/");
                    player.Request("/00/14/GET_PROTOCOL:", "/14/");
                    Assert.Equal("", string.Join("; ", list.Unlocked));
                }
                finally
                {
                    lock (TCPConnection.BigLock)
                    {
                        ELSATRARequestHandlerIn.requestList = new System.Collections.ArrayList(list);
                    }
                }
            }
        }

        [Fact]
        public void ServerRequestsWithoutASequenceGetOneOnTheWayToTheDevice()
        {
            using (ProtocolClient player = new ProtocolClient())
            {
                string p = Register(player, "Player", "Media Center");
                new ELSATRARequestHandlerOut(string.Format("/{0}/??/STOP:", p));
                string request = player.ReadUntil("STOP");
                Assert.Matches(string.Format(@"^/{0}/\d\d/STOP:$", p), request);
                // The device's reply matches the request, which the server then takes off its list.
                string sequence = request.Split('/')[2];
                player.Send(string.Format("/{0}/{1}/00:STOP_PRESSED:00:", p, sequence));
                player.Request("/00/03/GET_PROTOCOL:", "/03/");
                lock (TCPConnection.BigLock)
                    Assert.DoesNotContain(ELSATRARequestHandlerIn.requestList.Cast<TransactionStructure>(), t => t.DeviceToID == p && t.Sequence == sequence);
            }
        }

        [Fact]
        public void UpdateInfoIsReadFromItsNodeBelowTheRoot()
        {
            string file = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<updates>\n  <EvreTor>\n    <version>2.1.0.0</version>\n    <url>http://127.0.0.1/setup.exe</url>\n  </EvreTor>\n</updates>\n");
            Utility.WebPostRequest.WebUpdate update = new Utility.WebPostRequest.WebUpdate { ElementNode = "EvreTor", XMLURL = file };
            Thread reader = new Thread(update.GetWebUpdateInfo) { IsBackground = true };
            reader.Start();
            Assert.True(reader.Join(TimeSpan.FromMinutes(1)), "the update info reader did not finish");
            Assert.Equal(new Version(2, 1, 0, 0), update.NewVersion);
            Assert.Equal("http://127.0.0.1/setup.exe", update.URL);
            File.Delete(file);
        }
    }
}
