using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AVBOXTCPServer;
using EvreTor;
using Xunit;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The Media Center add-in (CyteVio) run as its users run it: loaded by the host stand-in, a
    /// separate process, against the real server.
    /// </summary>
    public class MediaCenterTests
    {
        private static readonly string ClientFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ELSATRA", "ELSATRA Media Center Client");
        private static readonly string DeviceName = string.Format("{0} ({1})", Environment.MachineName, Environment.UserName);

        /// <summary>Starts the host with the add-in, its config pointing at this machine; its output is collected.</summary>
        private static Process LaunchHost(List<string> output)
        {
            ServerHost.Start();
            Directory.CreateDirectory(ClientFolder);
            File.WriteAllText(Path.Combine(ClientFolder, "CyteVio.ini"), "SERVER=localhost\r\nDEBUG=FALSE\r\n");
            foreach (string log in Directory.GetFiles(ClientFolder, "*CyteVio.txt", SearchOption.AllDirectories))
                File.Delete(log);

                        ProcessStartInfo psi = new ProcessStartInfo("mono", "MediaCenterHost.exe CyteVio.dll CyteVio.MyAddIn");
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            Process host = Process.Start(psi);
            host.OutputDataReceived += delegate (object s, DataReceivedEventArgs e) { lock (output) output.Add(e.Data); };
            host.BeginOutputReadLine();
            return host;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        private static ConnectionStructure AddInConnection()
        {
            lock (TCPConnection.BigLock)
                foreach (ConnectionStructure conn in TCPConnection.alActiveConnectionList)
                    if (conn.DeviceName == DeviceName && conn.DeviceRegistered)
                        return conn;
            return null;
        }

        private static string AddInLog()
        {
            string text = "";
            foreach (string log in Directory.GetFiles(ClientFolder, "*CyteVio.txt", SearchOption.AllDirectories))
                using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    text += reader.ReadToEnd();
            return text;
        }

        [Fact]
        public void AddInRegistersAsMediaCenterAndLoadsDataSet()
        {
            Process host = LaunchHost(new List<string>());
            try
            {
                // ENABLE_EVENTS is sent only once the DSET data set has been read.
                Assert.True(WaitFor(() => AddInConnection() != null && AddInConnection().DeviceEventsEnabled), "add-in not registered with events enabled");
                Assert.Equal("Media Center", AddInConnection().DeviceType);
                // timer1_Tick reports the add-in's own flags.
                Assert.True(WaitFor(() => AddInLog().Contains("Registered") && AddInLog().Contains("Dataset Loaded")), AddInLog());
            }
            finally
            {
                if (!host.HasExited)
                    host.Kill();
            }
        }

        [Fact]
        public void RoutedRequestsArePlayedAnsweredAndDisconnect()
        {
            List<string> output = new List<string>();
            Process host = LaunchHost(output);
            try
            {
                // Requests are sent once the last media list of the handshake has arrived.
                Assert.True(WaitFor(() => AddInLog().Contains("RECORDED_TV_LIST:00")), "add-in not ready");
                byte addInId = AddInConnection().DeviceID;
                using (ProtocolClient remote = new ProtocolClient())
                {
                    remote.ReadUntil("CONNECTED");
                    string registered = remote.Request("/00/02/REGISTER:??:Test Remote:Media Center:Hall:Desc:caps:127.0.0.1:", "REGISTERED");
                    string remoteId = registered.Split(':')[2];

                    string media = "/srv/media/Movies/Big Film.mp4";
                    string reply = remote.Request(string.Format("/{0}:{1}/03/PLAY_MEDIA_PATH:{2}:", addInId, remoteId, media), string.Format("/{0}/03/", addInId));
                    Assert.Matches(@"^/\d+/03/00:MEDIA_PATH_PLAYING:00:/\d+$", reply);
                    Assert.True(WaitFor(() => { lock (output) return output.Contains("PlayMedia: Video " + media + " (addToQueue=False)"); }), string.Join("\n", output));

                    // A title picked by name: the server sends the add-in its full path
                    reply = remote.Request(string.Format("/{0}:{1}/05/PLAY_MEDIA:Alien:", addInId, remoteId), string.Format("/{0}/05/", addInId));
                    Assert.Matches(@"^/\d+/05/00:MEDIA_PLAYING:00:/\d+$", reply);
                    media = Path.Combine(ServerHost.MediaDirectory, "Movie", "Alien", "Alien.mp4");
                    Assert.True(WaitFor(() => { lock (output) return output.Contains("PlayMedia: Video " + media + " (addToQueue=False)"); }), string.Join("\n", output));

                    reply = remote.Request(string.Format("/{0}:{1}/04/DISCONNECT:", addInId, remoteId), string.Format("/{0}/04/", addInId));
                    Assert.Matches(@"^/\d+/04/00:DISCONNECTED:00:/\d+$", reply);
                    Assert.True(WaitFor(() => AddInConnection() == null), "add-in still connected");
                }
            }
            finally
            {
                if (!host.HasExited)
                    host.Kill();
            }
        }

        [Fact]
        public void MessagesRoundTrip()
        {
            CyteVio.RequestMessage request = new CyteVio.RequestMessage();
            request.RequestAction = CyteVio.RequestMessage.Action.PlayMediaFile;
            request.Data = @"D:\Movies\a.mp4";
            CyteVio.RequestMessage request2 = new CyteVio.RequestMessage();
            request2.DeSerialize(request.Serialize());
            Assert.Equal(CyteVio.RequestMessage.Action.PlayMediaFile, request2.RequestAction);
            Assert.Equal(request.Data, request2.Data);

            CyteVio.ResponseMessage response = new CyteVio.ResponseMessage(new CyteVio.ResponseMessage(CyteVio.ResponseMessage.ResponseCode.Failure, "busy").Serialize());
            Assert.Equal(CyteVio.ResponseMessage.ResponseCode.Failure, response.ResponseIndicator);
            Assert.Equal("busy", response.Data);

            CyteVio.MediaStateMessage state = new CyteVio.MediaStateMessage(new CyteVio.MediaStateMessage(CyteVio.MediaStateMessage.ResponseCode.Success, 3, 12345678901).Serialize());
            Assert.Equal(3, state.State);
            Assert.Equal(12345678901, state.Progress);

            List<CyteVio.MediaMetadataMessage.MediaMetadataItem> items = new List<CyteVio.MediaMetadataMessage.MediaMetadataItem>();
            items.Add(new CyteVio.MediaMetadataMessage.MediaMetadataItem("Title", "Foo"));
            items.Add(new CyteVio.MediaMetadataMessage.MediaMetadataItem("Duration", ""));
            CyteVio.MediaMetadataMessage metadata = new CyteVio.MediaMetadataMessage(new CyteVio.MediaMetadataMessage(CyteVio.MediaMetadataMessage.ResponseCode.Success, items).Serialize());
            Assert.Equal(2, metadata.Data.Count);
            Assert.Equal("Foo", metadata.Data[0].Value);
            Assert.Equal("Duration", metadata.Data[1].Key);

            // Only display names travel in a file list.
            List<CyteVio.FileListMessage.FileItem> files = new List<CyteVio.FileListMessage.FileItem>();
            files.Add(new CyteVio.FileListMessage.FileItem(@"D:\a.mp4", "a"));
            files.Add(new CyteVio.FileListMessage.FileItem(@"D:\b.mp4", "b"));
            CyteVio.FileListMessage fileList = new CyteVio.FileListMessage(new CyteVio.FileListMessage(CyteVio.FileListMessage.ResponseCode.Success, files).Serialize());
            Assert.Equal(new[] { "a", "b" }, fileList.Data.ConvertAll(f => f.DisplayName));

            CyteVio.FileListMessage emptyList = new CyteVio.FileListMessage(new CyteVio.FileListMessage(CyteVio.FileListMessage.ResponseCode.Failure, new List<CyteVio.FileListMessage.FileItem>()).Serialize());
            Assert.Equal(CyteVio.FileListMessage.ResponseCode.Failure, emptyList.ResponseIndicator);
            Assert.Empty(emptyList.Data);
        }

        [Fact]
        public void CommandWithChecksumKeepsItsParameters()
        {
            // The parser logs its fields; the add-in's log is not set up in this process.
            CyteVio.Application.LogEntry.EnableLog = false;
            CyteVio.TransactionStructure request = new CyteVio.TransactionStructure();
            Assert.True(CyteVio.TransactionStructure.xtransactionDeConstructor("/00/02/REGISTER:??:Test Remote:Media Center:/1234", ref request));
            Assert.Equal("REGISTER", request.Message);
            Assert.Equal("??:Test Remote:Media Center:", request.MsgParams);
            Assert.Equal("1234", request.Checksum);
        }
    }
}
