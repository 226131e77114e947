extern alias alrebex;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Launcher = alrebex::ALREBEX.Launcher;
using ServerCrypto = ELSATRA.Security.EncrypDecrypClass;
using Crypto = alrebex::ALREBEX.EncrypDecrypClass;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The installer launcher's jobs, called on a Launcher as its buttons call them. DISM, msiexec and
    /// the setups are shell scripts the tests write into a temp folder (put first on PATH).
    /// </summary>
    public class ALREBEXTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "alrebex-" + Guid.NewGuid().ToString("N"));
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");
        private readonly Launcher launcher;

        public ALREBEXTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + oldPath);
            Launcher.LogEntry.Path = dir;
            Launcher.LogEntry.Filename = "ALREBEX";
            launcher = new Launcher();
            foreach (string flag in new[] { "bInstallEvreTor", "bInstallELSATRAWebServer", "bInstallAVBOXMCC" })
                Field(flag).SetValue(null, true);
        }

        public void Dispose()
        {
            launcher.Dispose();
            Environment.SetEnvironmentVariable("PATH", oldPath);
            foreach (string key in new[] { @"SOFTWARE\ELSATRA\Setup", @"SOFTWARE\Microsoft\InetStp", @"SOFTWARE\Microsoft\NET Framework Setup",
                                           @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", @"SYSTEM\CurrentControlSet\Services\W3SVC" })
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Directory.Delete(dir, true);
        }

        private static FieldInfo Field(string name)
        {
            return typeof(Launcher).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
        }

        private object Call(string method, params object[] args)
        {
            return typeof(Launcher).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(launcher, args);
        }

        /// <summary>Writes an executable shell script that records its arguments and exits with the given code.</summary>
        private string Script(string path, int exitCode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Format("#!/bin/sh\necho \"$0 $*\" >> '{0}/ran.txt'\necho out-of-$(basename \"$0\")\nexit {1}\n", dir, exitCode));
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private string Ran()
        {
            string f = Path.Combine(dir, "ran.txt");
            return File.Exists(f) ? File.ReadAllText(f) : "";
        }

        [Fact]
        public void ToggleButtonsSwitchComponentAndImage()
        {
            Button btnWebServer = (Button)Field("btnWebServer").GetValue(launcher);
            Color chosen = ((Bitmap)btnWebServer.BackgroundImage).GetPixel(0, 0);

            Call("btnWebServer_Click", null, EventArgs.Empty);
            Assert.False((bool)Field("bInstallELSATRAWebServer").GetValue(null));
            Assert.NotEqual(chosen, ((Bitmap)btnWebServer.BackgroundImage).GetPixel(0, 0));

            Call("btnWebServer_Click", null, EventArgs.Empty);
            Assert.True((bool)Field("bInstallELSATRAWebServer").GetValue(null));
            Assert.Equal(chosen, ((Bitmap)btnWebServer.BackgroundImage).GetPixel(0, 0));
        }

        [Fact]
        public void SetupListComesFromSetupFilesPathInOrderOfChosenComponents()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ELSATRA\Setup").SetValue("SetupFilesPath", dir);
            Call("btnServer_Click", null, EventArgs.Empty);

            List<string> files = (List<string>)Call("GetSetupFilenames");

            Assert.Equal(new[] { Path.Combine(dir, "ELSATRA Web Server Setup", "Setup.exe"),
                                 Path.Combine(dir, "ELSATRA Media Center Client Setup", "CyteVioSetup.msi") }, files);
        }

        [Fact]
        public void IisInstallAsksDismOnlyForMissingComponentsAndClosesItsPopup()
        {
            Script(Path.Combine(dir, "DISM.EXE"), 0);
            using (RegistryKey p = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters"))
            {
                p.SetValue("MajorVersion", 7, RegistryValueKind.DWord);
                p.SetValue("MinorVersion", 5, RegistryValueKind.DWord);
            }
            using (RegistryKey c = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
                foreach (string name in "W3SVC ASPNET ASP NetFxExtensibility StaticContent DefaultDocument HttpErrors HttpRedirect ISAPIExtensions ISAPIFilter ServerSideInclude HttpLogging RequestMonitor Authorization RequestFiltering IPSecurity HttpCompressionStatic ManagementConsole".Split(' '))
                    c.SetValue(name, 1, RegistryValueKind.DWord);

            Assert.Equal(0, Call("IIS_Install"));
            Assert.EndsWith("DISM.EXE /Online /Enable-Feature /FeatureName:IIS-CGI /FeatureName:IIS-IIS6ManagementCompatibility /FeatureName:IIS-Metabase\n", Ran());

            Form popup = null;
            for (int i = 0; i < 100 && (popup == null || popup.Visible); i++, Thread.Sleep(100))
                popup = (Form)Field("fPopup").GetValue(launcher);
            Assert.False(popup.Visible);
        }

        [Fact]
        public void DotNet4CheckReadsFullThenClientAndRunOnceStartsLauncherFromSetupFiles()
        {
            Assert.False((bool)Call("bDotNet4Installed"));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client").SetValue("TargetVersion", "4.0.0");
            Assert.True((bool)Call("bDotNet4Installed"));

            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ELSATRA\Setup").SetValue("SetupFilesPath", dir);
            Call("SetRunOnce");
            Assert.Equal("\"" + Path.Combine(dir, "ALREBEX.exe") + "\"",
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce").GetValue("ALREBEX"));
        }

        [Fact]
        public void StartProcessReturnsExitCodeAndReportsFailures()
        {
            List<string> boxes = new List<string>();
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += delegate
            {
                foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>()))
                    if (f.Modal) { boxes.Add(f.Text); f.Close(); }
            };
            closer.Start();

            Assert.Equal(0, Call("StartProcess", Script(Path.Combine(dir, "ok", "Setup.exe"), 0), null, true));
            Assert.Contains("out-of-Setup.exe", File.ReadAllText(Path.Combine(dir, "ALREBEX.txt")));
            Assert.Empty(boxes);

            Script(Path.Combine(dir, "msiexec"), 5);
            Assert.Equal(5, Call("StartProcess", "msiexec", "/i \"x.msi\"", true));
            Assert.Equal(99, Call("StartProcess", Path.Combine(dir, "missing", "Setup.exe"), null, true));
            closer.Dispose();
            Assert.Equal(new[] { "Installation Error", "Installation Error" }, boxes);
        }

        [Fact]
        public void PingPostsEncryptedAddressAndReadsServerAddressFromReply()
        {
            TcpListener service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            IWebProxy oldProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)service.LocalEndpoint).Port);
            List<string> received = new List<string>();
            Thread serve = new Thread(delegate ()
            {
                try
                {
                    foreach (string reply in new[] { "127.0.0.1\r\n2013-05-01 10:00", "0.0.0.0\r\n2013-05-01 10:00" })
                        using (TcpClient client = service.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            string request = "";
                            byte[] buffer = new byte[8192];
                            while (!request.Contains("\r\n\r\n") || request.Length < request.IndexOf("\r\n\r\n") + 4 + int.Parse(Regex.Match(request, @"Content-Length: (\d+)").Groups[1].Value))
                                request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                            received.Add(ServerCrypto.DecryptByteString(WebUtility.UrlDecode(request.Substring(request.IndexOf("encbytedata=") + 12))));
                            byte[] body = Encoding.ASCII.GetBytes(ServerCrypto.GetEncryptedByteString(reply) + "\r\n");
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception) { }
            });
            serve.Start();
            try
            {
                Assert.Equal("127.0.0.1", Launcher.PingLocalIPInfo());
                Assert.Null(Launcher.PingLocalIPInfo());
                Assert.EndsWith("\r\nELSATRA Web Server", received[0]);
            }
            finally
            {
                WebRequest.DefaultWebProxy = oldProxy;
                service.Stop();
            }
        }

        [Fact]
        public void DecryptGivesNullWhenKeyIsWrongOrOfWrongLength()
        {
            byte[] key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), iv = new byte[8];
            byte[] cipher = Crypto.EncryptText("192.168.1.20\r\n2013-05-01 10:00", key, iv);
            Assert.Equal("192.168.1.20\r\n2013-05-01 10:00", Crypto.Decrypt(cipher, key, iv));

            Assert.Null(Crypto.Decrypt(cipher, Enumerable.Range(2, 24).Select(i => (byte)i).ToArray(), iv));
            Assert.Null(Crypto.Decrypt(cipher, new byte[] { 1, 2, 3, 4, 5 }, iv));
        }

        [Fact]
        public void EncryptTextToFileTellsWhetherTheFileWasWritten()
        {
            byte[] key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray(), iv = new byte[8];
            Crypto crypto = new Crypto();
            Assert.True(crypto.EncryptTextToFile("text", Path.Combine(dir, "enc.bin"), key, iv));
            Assert.Equal("text" + Environment.NewLine, crypto.DecryptTextFromFile(Path.Combine(dir, "enc.bin"), key, iv));

            Assert.False(crypto.EncryptTextToFile("text", Path.Combine(dir, "missing", "enc.bin"), key, iv));
            Assert.False(crypto.EncryptTextToFile("text", Path.Combine(dir, "enc.bin"), new byte[] { 1, 2, 3, 4, 5 }, iv));
        }
    }
}
