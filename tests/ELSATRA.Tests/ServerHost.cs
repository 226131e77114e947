using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvreTor;

namespace ELSATRA.Tests
{
    /// <summary>
    /// Starts the real ELSATRA server once per test run, as the ControlPanel does, on a data
    /// folder and a media folder that the tests make. The licence values are set here, by the
    /// tests themselves. Each media type's MediaLibrary path is MediaDirectory/&lt;type&gt;;
    /// Movie/Alien holds one movie file and Music two artists with one song each.
    /// </summary>
    public static class ServerHost
    {
        public const int Port = 10000;
        public static string DataDirectory;
        public static string MediaDirectory;
        private static readonly object startLock = new object();
        private static bool started;

        public static void Start()
        {
            lock (startLock)
            {
                if (started)
                    return;
                DataDirectory = Path.Combine(Path.GetTempPath(), "elsatra-tests-" + Guid.NewGuid().ToString("N"));
                MediaDirectory = Path.Combine(DataDirectory, "Media");
                Directory.CreateDirectory(MediaDirectory);
                AppDomain.CurrentDomain.SetData("DataDirectory", DataDirectory);
                Global.LogEntry.Path = Path.Combine(DataDirectory, "Logs");
                Global.LogEntry.Filename = Global.LOGFILENAME;
                Global.LogEntry.Initialize();
                Global.DBlink = new DataConnection();
                Global.DBlink.SetDeviceList();
                Global._selectedMedia = new MediaInfo();
                foreach (string mediaType in EvreTorApp.MediaTypes)
                {
                    Directory.CreateDirectory(Path.Combine(MediaDirectory, mediaType));
                    Global.DBlink.UpdateMediaLibraryList("MediaType", mediaType, "MediaPath", Path.Combine(MediaDirectory, mediaType));
                }
                MediaFile("Movie", "Alien", "Alien.mp4");
                MediaFile("Music", "Artist A", "Album 1", "Song A.mp3");
                MediaFile("Music", "Artist B", "Album 2", "Song B.mp3");

                // The runner shadow-copies WatTmdb.dll, so its movie data file is named here.
                if (Environment.GetEnvironmentVariable("ELSATRA_TMDB_DATA") == null)
                    Environment.SetEnvironmentVariable("ELSATRA_TMDB_DATA", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "movies.xml"));

                Global.Product_Expiration = "30";
                Global.Product_Users = "3";
                Global.Product_Devices = "10";
                Global.intMaxDevices = 10;

                EvreTorApp.PreloadMediaItems();
                foreach (string mediaType in EvreTorApp.MediaTypes)
                    EvreTorApp.UpdateMediaList(mediaType, EvreTorApp.MediaPath[mediaType]);
                new Thread(EvreTorApp.StartServer) { IsBackground = true }.Start();
                for (int i = 0; i < 100; i++)
                {
                    try { using (new TcpClient("127.0.0.1", Port)) { } break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                started = true;
            }
        }

        /// <summary>Writes a file under MediaDirectory (folders made as needed) and returns its path.</summary>
        public static string MediaFile(params string[] parts)
        {
            string path = Path.Combine(MediaDirectory, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "media");
            return path;
        }
    }

    /// <summary>A device or controller talking to the server over TCP.</summary>
    public class ProtocolClient : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly NetworkStream stream;

        public ProtocolClient()
        {
            ServerHost.Start();
            client = new TcpClient("127.0.0.1", ServerHost.Port);
            client.ReceiveTimeout = 5000;
            stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.ASCII);
        }

        public void Send(string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
        }

        /// <summary>Reads lines until one contains the text, or null on time-out or close.</summary>
        public string ReadUntil(string text)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Contains(text))
                        return line;
            }
            catch (IOException) { }
            return null;
        }

        /// <summary>Sends a request and returns the first line holding the reply text.</summary>
        public string Request(string line, string reply)
        {
            Send(line);
            return ReadUntil(reply);
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
