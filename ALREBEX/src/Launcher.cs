/*
 * Presents a Windows Forms launcher in which the user toggles three install components and then
 * runs their setup programs in order. Clicking Install hides the form and, when the web server is
 * chosen, enables any missing IIS features through one DISM call. It then checks for .NET
 * Framework 4 and, if it is absent, registers a RunOnce restart entry. Next it runs each setup
 * executable or MSI from a folder read from the registry, stopping at the first nonzero exit code.
 * When the web server was chosen, it then posts this machine's IPv4 address, encrypted with the
 * shared Key and IV, to a remote endpoint and reads back an encrypted reply. Long steps show a
 * wait popup on a separate thread that lives while bShowPopup stays true, and further helpers wrap
 * IIS site and application pool administration and the Windows Firewall COM API.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;


using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.Threading;
using Utility.Logging;
using Utility.ModifyRegistry;

#endregion

namespace ALREBEX
{
    /// <summary>
    /// Form driven from the UI thread by btnInstall_Click, while the popup fields are also read and
    /// written from the popup thread that ShowPopup starts.
    /// </summary>
    public class Launcher : Form
    {
        /// <summary>
        /// Selection flags start true to match the checked button images set in
        /// InitializeComponent, and each toggle handler flips its flag and image together so the
        /// two never disagree. Being static, they are shared by every instance for the life of the
        /// process.
        /// </summary>
        private static bool bInstallEvreTor = true;
        /// <summary>
        /// Besides adding the web server setup, this flag makes btnInstall_Click run IIS_Install
        /// first and the address exchange through PingLocalIPInfo after the setups succeed.
        /// </summary>
        private static bool bInstallELSATRAWebServer = true;
        /// <summary>
        /// Adds the MSI package to the setup list, which btnInstall_Click runs through msiexec
        /// rather than directly.
        /// </summary>
        private static bool bInstallAVBOXMCC = true;

        /// <summary>
        /// Endpoint that PingLocalIPInfo posts the encrypted address to; the first line of its
        /// reply is expected to be an encrypted string.
        /// </summary>
        public const string SEND_WEBSERVER_LAN_IP_URL = @"http://ping.installer.example/ping/webserverping.aspx";

        /// <summary>
        /// Text for the wait popup; ShowPopup sets it before starting the popup thread, and
        /// worker_ProgressChanged copies it into the dialog on each progress report.
        /// </summary>
        private string popupMessage = "Please wait...";
        /// <summary>
        /// Shared logger; InitializeLog must run before other writes so the log has its folder and
        /// base file name.
        /// </summary>
        public static Log LogEntry = new Log();

        /// <summary>
        /// Wait dialog created and shown on the popup thread by StartBGWorker and closed by
        /// worker_RunWorkerCompleted.
        /// </summary>
        private Popup fPopup;
        /// <summary>
        /// Worker whose DoWork loop keeps the popup alive; a new one replaces this field on every
        /// ShowPopup call.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Written by the UI thread and polled by worker_DoWork: setting it false ends the loop and
        /// so closes the popup. Callers set it true before ShowPopup and false once their long step
        /// returns.
        /// </summary>
        private bool bShowPopup;
        /// <summary>
        /// Set false when the popup thread starts and true when the worker completes.
        /// </summary>
        private bool bThreadClosed;

        /// <summary>
        /// Used together with IV for both the outgoing encryption and the reply decryption in
        /// PingLocalIPInfo, so both ends of the exchange must hold the same pair.
        /// </summary>
        private static byte[] Key = new byte[] 
        {    
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 
            0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 
            0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 
        };

        // This is the default IV for decoding ELSATRA data strings 
        private static byte[] IV = new byte[] 
        {    
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 
        };

        /// <summary>
        /// Builds the designer controls and keeps the form above other windows; btnInstall_Click
        /// sets TopMost again each time it shows the form after hiding it.
        /// </summary>
        public Launcher()
        {
            InitializeComponent();
            this.TopMost = true;
        }

        /// <summary>
        /// Runs when the form first loads, so logging is ready before any button can be clicked.
        /// </summary>
        private void Launcher_Load(object sender, EventArgs e)
        {
            InitializeLog();
        }

        /// <summary>
        /// Points the AppDomain's DataDirectory and the logger at the installer folder under
        /// CommonApplicationData, with logs going to its Logs subfolder under the given base file
        /// name.
        /// </summary>
        private void InitializeLog()
        {
            string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ELSATRA", @"ELSATRA MDS Installer");
            // DataDirectory is the value a |DataDirectory| placeholder in a connection string
            // resolves to, so data files used in this AppDomain resolve under the same folder.
            System.AppDomain.CurrentDomain.SetData("DataDirectory", strPath);

            LogEntry.EnableLog = true;
            LogEntry.Path = Path.Combine(strPath, @"Logs");
            LogEntry.Filename = "ALREBEX";
            LogEntry.Initialize();
        }
        /// <summary>
        /// Toggles the server component: a false flag becomes true with the checked image, and a
        /// true flag becomes false with the plain image.
        /// </summary>
        private void btnServer_Click(object sender, EventArgs e)
        {
            if (!bInstallEvreTor)
            {
                btnServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_Server_checked;
                bInstallEvreTor = true;
            }
            else
            {
                btnServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_Server;
                bInstallEvreTor = false;
            }
        }

        /// <summary>
        /// Same toggle for the web server component, which also controls the IIS step and the
        /// address exchange.
        /// </summary>
        private void btnWebServer_Click(object sender, EventArgs e)
        {
            if (!bInstallELSATRAWebServer)
            {
                btnWebServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_WS_checked;
                bInstallELSATRAWebServer = true;
            }
            else
            {
                btnWebServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_WS;
                bInstallELSATRAWebServer = false;
            }
        }

        /// <summary>
        /// Same toggle for the MSI component.
        /// </summary>
        private void btnMCC_Click(object sender, EventArgs e)
        {
            if (!bInstallAVBOXMCC)
            {
                btnMCC.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_MCC_checked;
                bInstallAVBOXMCC = true;
            }
            else
            {
                btnMCC.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_MCC;
                bInstallAVBOXMCC = false;
            }
        }

        /// <summary>
        /// Runs the whole install on the UI thread, which blocks on every child process; that is
        /// why the wait popup needs its own thread.
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            LogEntry.Write(string.Format("Entered button4_Click(): "));

            // All choice buttons are disabled first, so the static flags cannot change while the
            // steps below read them.
            btnServer.Enabled = false;
            btnWebServer.Enabled = false;
            btnMCC.Enabled = false;
            btnInstall.Enabled = false;
            this.Hide();

            bShowPopup = true;
            // One return code runs through every step: IIS, each setup and the final messages
            // proceed only while it is 0.
            int intReturnCode = 0;

            // A nonzero DISM exit code here leaves intReturnCode nonzero, so the loop below breaks
            // on its first pass and no setup runs.
            if (bInstallELSATRAWebServer)
            {
                LogEntry.Write(string.Format("Attempting to install: {0}", "IIS"));
                intReturnCode = IIS_Install();
            }

            // .NET 4 is only checked here; when it is missing, the user is warned about a possible
            // reboot and SetRunOnce arranges for this launcher to start again at the next logon.
            if (!bDotNet4Installed())
            {
                this.WindowState = FormWindowState.Normal;
                this.TopMost = true;
                this.Show();
                MessageBox.Show("You may be prompted to restart your computer after the .NET Framework 4 installation completes.\r\n\r\nPlease be sure to restart the ELSATRA MDS Installer after your system reboots to continue your installation.");
                this.Hide();

                SetRunOnce();
            }        

            // The list comes back in the order server, web server, MSI, and the setups run in that
            // order.
            List<string> lstSetupFiles = new List<string>();
            lstSetupFiles = GetSetupFilenames();

            foreach (string strFilePath in lstSetupFiles)
            {
                if (intReturnCode == 0)
                {   
                    // Collapses doubled backslashes, e.g. C:\\Setup\\A.exe becomes C:\Setup\A.exe.
                    string sFilePathFinal = strFilePath.Replace(@"\\", @"\");
                    // With shell execution off, an .msi cannot be started directly, so it goes
                    // through msiexec /i with the path quoted to survive spaces; anything else is
                    // run as the executable itself.
                    if (Path.GetExtension(sFilePathFinal).ToLower() == ".msi")
                    {
                        intReturnCode = this.StartProcess("msiexec", @"/i """ + sFilePathFinal + @"""", true);
                    }
                    else
                    {
                        intReturnCode = this.StartProcess(sFilePathFinal, null, true);
                    }
                }

                // Stops at the first failure; StartProcess has already logged it and shown the
                // error box.
                if (intReturnCode != 0) break;
            }

            // The address exchange runs only after every setup succeeded and only when the web
            // server component was chosen.
            if (intReturnCode == 0 && bInstallELSATRAWebServer)
            {
                // When the server component was not chosen here, the user is asked to make sure
                // the server is running before the exchange.
                if (!bInstallEvreTor)
                {
                    MessageBox.Show("If you are attempting to install the ELSATRA Web Server on a different system than the ELSATRA Server install, please ensure the ELSATRA Server has started before continuing to the next step.\r\n\r\nPress OK to continue.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                }
                
                bShowPopup = true;
                // The popup thread shows this text while PingLocalIPInfo blocks the UI thread.
                ShowPopup(string.Format("Attempting to resolve ELSATRA Server address..."));

                // Returns null or an empty string when no usable address came back.
                string strServerIP = PingLocalIPInfo();
                // Clearing the flag ends worker_DoWork; the 100 ms sleep gives its 10 ms loop time
                // to notice and close the popup before the next dialog appears.
                bShowPopup = false;
                Thread.Sleep(100);

                // An empty result still leaves intReturnCode at 0, so the success message follows
                // either way.
                if (string.IsNullOrEmpty(strServerIP))
                {
                    intReturnCode = 0;
                }
            }

            // The form is restored and shown again so the final message appears over it rather
            // than with no visible window.
            if (intReturnCode == 0)
            {
                this.WindowState = FormWindowState.Normal;
                this.TopMost = true;
                this.Show();
                MessageBox.Show("The installation completed successfully.\r\n\r\nPlease be sure to configure the ELSATRA Server by running the ELSATRA Configuration Utility located on the start menu at:\r\n\r\nStart -> All Programs -> ELSATRA -> ELSATRA Server -> ELSATRA Configuration Utility", "Installation Complete");
            }

            // Closing the form ends the launcher whether the install succeeded or not.
            this.Close();
        }

        /// <summary>
        /// Builds one full setup path per selected component from the base folder stored in the
        /// registry, in a fixed order.
        /// </summary>
        private List<string> GetSetupFilenames()
        {
            LogEntry.Write(string.Format("Entered GetSetupFilenames(): "));
            List<string> lstSetupFiles = new List<string>();

            // ReadRegistryItem also tries the Wow6432Node copy of the key; an empty result makes
            // Path.Combine yield paths relative to the current directory.
            string basePath = ReadRegistryItem(@"SOFTWARE\ELSATRA\Setup", "SetupFilesPath");
            basePath = basePath.Replace(@"\\", @"\");

            if (bInstallEvreTor)
            {
                lstSetupFiles.Add(Path.Combine(basePath, "ELSATRA Server Setup", "Setup.exe"));
            }

            if (bInstallELSATRAWebServer)
            {
                lstSetupFiles.Add(Path.Combine(basePath, "ELSATRA Web Server Setup", "Setup.exe"));
            }

            if (bInstallAVBOXMCC)
            {
                lstSetupFiles.Add(Path.Combine(basePath, "ELSATRA Media Center Client Setup", "CyteVioSetup.msi"));
            }

            
            return lstSetupFiles;
        }

        /// <summary>
        /// Finds this machine's IPv4 address, sends it with a fixed label to the remote endpoint,
        /// and returns the address the reply carries.
        /// </summary>
        public static string PingLocalIPInfo()
        {
            LogEntry.Write(string.Format("PingLocalIPInfo: Entered"));
            
            string lanServerHostName = "";
            string strResult = "";

            // GetHostAddresses can list several addresses; the loop keeps the last IPv4 one and
            // leaves the string empty when there is none.
            string strHostName = System.Net.Dns.GetHostName();
            IPAddress[] addr = System.Net.Dns.GetHostAddresses(strHostName);
            foreach (System.Net.IPAddress ipAddr in addr)
            {
                // Comparing the family name to InterNetwork keeps IPv4 entries and skips IPv6
                // ones.
                if (ipAddr.AddressFamily.ToString() == "InterNetwork")
                {
                    lanServerHostName = ipAddr.ToString();
                }
            }

            string rawData = "";

            rawData += string.Format("{0}\r\n", lanServerHostName);
            rawData += string.Format("{0}", "ELSATRA Web Server");

            string strCipherText = "";
            // Encrypted with the shared Key and IV, the same pair used to decrypt the reply below.
            strCipherText = EncrypDecrypClass.GetEncryptedByteString(rawData, Key, IV);

            try
            {
                // Only the request and reply handling sit inside the try, so a failure in the
                // address lookup or encryption above propagates to the caller instead of returning
                // null.
                WebPostRequest wpr = new WebPostRequest(SEND_WEBSERVER_LAN_IP_URL);

                wpr.Add("encbytedata", strCipherText);

                // POST the data and trigger the request
                string response = wpr.GetResponse();
                // A null reply is treated the same as no address.
                if (response == null) return null;

                // Only the first CRLF-separated line of the reply is decrypted; anything after it
                // is ignored.
                string[] strResponse = Regex.Split(response, "\r\n");
                string strRawResponse = strResponse[0];

                string strStatus = EncrypDecrypClass.DecryptByteString(strRawResponse, Key, IV);
                LogEntry.Write(string.Format("PingLocalIPInfo(): returned: {0}", strStatus.Substring(0)));
                string[] strParsedResponse;
                strParsedResponse = Regex.Split(strStatus, "\r\n");

                if (strParsedResponse.Length == 2)
                {
                    strResult = strParsedResponse[0];
                    string strLastUpdated = strParsedResponse[1];

                    if (strResult == @"0.0.0.0") return null;

                }

                return strResult;
            }
            catch (Exception ex)
            {
                // Any failure while posting or decrypting is logged and returned as null, which
                // callers treat as no address.
                LogEntry.Write(string.Format("PingLocalIPInfo: ERROR: {0}", ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Enables the needed IIS features in one DISM call and returns DISM's exit code, or 0 when
        /// nothing is missing.
        /// </summary>
        private int IIS_Install()
        {
            LogEntry.Write(string.Format("Entered IIS_Install(): "));

            // Keys are DISM feature names; values are the value names checked under the InetStp
            // Components key to see whether a feature is already present. Values may repeat but
            // keys may not, since Add throws on a duplicate key.
            IDictionary<string, string> iisFeatures = new Dictionary<string, string>();
            iisFeatures.Add("IIS-WebServerRole", "W3SVC");
            iisFeatures.Add("IIS-WebServer", "W3SVC");
            iisFeatures.Add("IIS-ApplicationDevelopment", "ASPNET");
            iisFeatures.Add("IIS-ASP", "ASP");
            iisFeatures.Add("IIS-ASPNET", "ASPNET");
            iisFeatures.Add("IIS-NetFxExtensibility", "NetFxExtensibility");
            iisFeatures.Add("IIS-StaticContent", "StaticContent");
            iisFeatures.Add("IIS-DefaultDocument", "DefaultDocument");
            iisFeatures.Add("IIS-HttpErrors", "HttpErrors");
            iisFeatures.Add("IIS-HttpRedirect", "HttpRedirect");
            iisFeatures.Add("IIS-CGI", "CGI");
            iisFeatures.Add("IIS-ISAPIExtensions", "ISAPIExtensions");
            iisFeatures.Add("IIS-ISAPIFilter", "ISAPIFilter");
            iisFeatures.Add("IIS-ServerSideIncludes", "ServerSideInclude");
            iisFeatures.Add("IIS-HttpLogging", "HttpLogging");
            iisFeatures.Add("IIS-RequestMonitor", "RequestMonitor");
            iisFeatures.Add("IIS-URLAuthorization", "Authorization");
            iisFeatures.Add("IIS-RequestFiltering", "RequestFiltering");
            iisFeatures.Add("IIS-IPSecurity", "IPSecurity");
            iisFeatures.Add("IIS-HttpCompressionStatic", "HttpCompressionStatic");
            iisFeatures.Add("IIS-ManagementConsole", "ManagementConsole");
            iisFeatures.Add("IIS-IIS6ManagementCompatibility", "Metabase");
            iisFeatures.Add("IIS-Metabase", "Metabase");

            int iReturnCode = 0;
            string strParams = @"/Online /Enable-Feature";

            int iCountInstall = 0;

            // When IIS is not verified at 5.1 or later, all 23 features are requested regardless
            // of what the registry says.
            bool blnIISInstalledVerified = this.VerifyIISInstall();

            foreach (var featureName in iisFeatures)
            {
                // A feature is requested when its Components value reads empty; e.g. with IIS
                // verified and only ASP missing, strParams becomes /Online /Enable-Feature
                // /FeatureName:IIS-ASP.
                if (string.IsNullOrEmpty(ReadRegistryItem(@"SOFTWARE\Microsoft\InetStp\Components", featureName.Value)) || blnIISInstalledVerified == false)
                {
                    LogEntry.Write(string.Format("ELSATRA_MDS.IIS_Install(): Will install {0}", featureName.Key));
                    strParams += string.Format(" /FeatureName:{0}", featureName.Key);
                    iCountInstall++;
                }
            }

            LogEntry.Write(string.Format("ELSATRA_MDS.IIS_Install(): {0} of {1} Total IIS components require install", iCountInstall.ToString(), iisFeatures.Count().ToString()));

            // DISM runs only when at least one feature is missing, so a complete IIS needs no
            // process launch.
            if (iCountInstall > 0)
            {
                bShowPopup = true;
                ShowPopup(string.Format("Please wait while IIS components are installed..."));

                // Resolves which DISM binary to run; GetBasePath prefers the 64-bit copy when one
                // is reachable.
                string szBasePath = this.GetBasePath("DISM.EXE");

                LogEntry.Write(string.Format("ELSATRA_MDS.IIS_Install(): Starting install process now"));
                // Waits for DISM to exit; a nonzero code has already produced an error box inside
                // StartProcess.
                iReturnCode = this.StartProcess(szBasePath, strParams, true);

                // Ends the popup loop, and the short sleep lets the popup close before returning.
                bShowPopup = false;
                Thread.Sleep(100);
            } 

            return iReturnCode;
        }

        /// <summary>
        /// Reads the W3SVC version values and accepts 5.1 or later: 5.1 and 7.5 pass, 5.0 fails. A
        /// value Convert cannot parse throws, and that is logged and returned as false.
        /// </summary>
        private bool VerifyIISInstall()
        {
            LogEntry.Write(string.Format("ELSATRA_MDS.VerifyIISInstalled(): Entered"));

            try
            {
                short iisMajor = Convert.ToInt16(ReadRegistryItem(@"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters", "MajorVersion"));
                short iisMinor = Convert.ToInt16(ReadRegistryItem(@"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters", "MinorVersion"));

                // The minor-version test applies only to the 5.x case, so 6.0 passes through the
                // second test.
                if ((iisMajor >= 5 && iisMinor >= 1) || iisMajor >= 6)
                {
                    LogEntry.Write(string.Format("ELSATRA_MDS.VerifyIISInstalled(): IIS Version={0}.{1}", iisMajor.ToString(), iisMinor.ToString()));
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEntry.Write(string.Format("ELSATRA_MDS.VerifyIISInstalled(): ERROR: {0}", e.ToString()));
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns the full path of a file in the Windows system folder, trying SysNative, then
        /// System32, and otherwise leaving the bare file name.
        /// </summary>
        private string GetBasePath(string strFileName)
        {
            // Check for presence of valid DISM files
            LogEntry.Write(string.Format("Entered GetBasePath(): "));
            string szPath = strFileName;
            string szBasePath = System.Environment.ExpandEnvironmentVariables("%windir%");
            string szBasePath32 = Path.Combine(szBasePath, "System32");
            string szPath32 = Path.Combine(szBasePath32, strFileName);
            // SysNative is visible only to a 32-bit process on 64-bit Windows and reaches the real
            // 64-bit System32 that file system redirection would otherwise hide; checking it first
            // picks the 64-bit binary there.
            string szBasePath64 = Path.Combine(szBasePath, "SysNative");
            string szPath64 = Path.Combine(szBasePath64, strFileName);

            if (File.Exists(szPath64))
            {
                szPath = szPath64;
            }
            else if (File.Exists(szPath32))
            {
                szPath = szPath32;
            }

            LogEntry.Write(string.Format("GetBasePath() returning path: {0}", szPath));

            return szPath;
        }

        /// <summary>
        /// Scans every IIS site, logs its details and bindings, and returns the last site with a
        /// binding whose text contains *.port, e.g. *.80 for port 80, or null when none matches.
        /// </summary>
        private Site GetSitebyPort(int port)
        {
            LogEntry.Write(string.Format("Entered CheckIIS(): "));

            ServerManager serverManager = new ServerManager();
            Site matchSite = null;

            string strChkResult;
            foreach (Site site in serverManager.Sites)
            {
                strChkResult = string.Format("SiteID: {0}\r\nSiteName: {1}\r\nSiteState: {2}\r\nApplicationDefaults.ApplicationPoolName: {3}",
                    site.Id.ToString(), site.Name, site.State.ToString(), site.ApplicationDefaults.ApplicationPoolName);

                foreach (Microsoft.Web.Administration.Binding binding in site.Bindings)
                {
                    strChkResult += string.Format("\r\nSiteBinding: {0}",
                            binding.ToString());

                    if (binding.ToString().Contains(String.Format("*.{0}", port.ToString())))
                    {
                        strChkResult += "***RETURN***";
                        matchSite = site;
                    }
                }

                LogEntry.Write(string.Format("CheckIIS returned: \r\n {0}", strChkResult));
            }

            return matchSite;
        }

        /// <summary>
        /// Sets the applicationPoolDefaults element in the applicationHost configuration so pools
        /// without their own values autostart, use the v4.0 runtime and the Integrated pipeline.
        /// </summary>
        private void SetAppPoolDefault()
        {
            LogEntry.Write(string.Format("Entered SetAppPoolDefault(): "));
            using (ServerManager serverManager = new ServerManager())
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();

                ConfigurationSection appPoolsSection =
                    config.GetSection("system.applicationHost/applicationPools");
                ConfigurationElement appPoolDefaultsElement =
                    appPoolsSection.GetChildElement("applicationPoolDefaults");
                appPoolDefaultsElement["autoStart"] = true;
                appPoolDefaultsElement["managedRuntimeVersion"] = "v4.0";
                appPoolDefaultsElement["managedPipelineMode"] = "Integrated";

                // Nothing reaches the configuration until CommitChanges is called.
                serverManager.CommitChanges();

            }
        }

        /// <summary>
        /// Logs the name, pipeline mode, runtime version, autostart setting and state of each
        /// application pool, with a blank line after each pool.
        /// </summary>
        private void GetAppPoolList()
        {
            LogEntry.Write(string.Format("Entered GetAppPoolList(): "));

            using (ServerManager serverManager = new ServerManager())
            {
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                        LogEntry.Write(string.Format("GetAppPoolList(): serverManager.ApplicationPool.Name={0}", appPool.Name.ToString()));
                        LogEntry.Write(string.Format("GetAppPoolList(): serverManager.ApplicationPool.ManagedPipelineMode={0}", appPool.ManagedPipelineMode.ToString()));
                        LogEntry.Write(string.Format("GetAppPoolList(): serverManager.ApplicationPool.ManagedRuntimeVersion={0}", appPool.ManagedRuntimeVersion.ToString()));
                        LogEntry.Write(string.Format("GetAppPoolList(): serverManager.ApplicationPool.AutoStart={0}", appPool.AutoStart.ToString()));
                        LogEntry.Write(string.Format("GetAppPoolList(): serverManager.ApplicationPool.State={0}", appPool.State.ToString()));
                        LogEntry.Write(string.Format("\r\n"));
                }
            }
        }

        /// <summary>
        /// Logs the schema names of the applicationPools section's child elements, then each
        /// attribute of applicationPoolDefaults with its current value.
        /// </summary>
        private void GetAppPoolListFAIL()
        {
            LogEntry.Write(string.Format("Entered GetAppPoolList(): "));
            using (ServerManager serverManager = new ServerManager())
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();

                ConfigurationSection applicationPoolsSection = config.GetSection("system.applicationHost/applicationPools");

                foreach (ConfigurationElement childElement in applicationPoolsSection.ChildElements)
                {
                    LogEntry.Write(string.Format("GetAppPoolList(): applicationPoolsSection.ChildElements: {0}", childElement.Schema.Name.ToString()));
                }

                ConfigurationElement applicationPoolDefaultsElement = applicationPoolsSection.GetChildElement("applicationPoolDefaults");

                foreach (ConfigurationAttribute attribute in applicationPoolDefaultsElement.Attributes)
                {
                    LogEntry.Write(string.Format("GetAppPoolList(): applicationPoolDefaultsElement.Attributes: {0}={1}", attribute.Name.ToString(), applicationPoolDefaultsElement[attribute.Name].ToString()));
                }

                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Adds a site under a fixed name on port 80 whose physical root is the wwwroot folder
        /// under CommonApplicationData, then commits it; Sites.Add takes the name, physical path
        /// and port in that order.
        /// </summary>
        public void CreateELSATRAWebServerSite(string strSiteName)
        {
            ServerManager serverManager = new ServerManager();
            string basePath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ELSATRA", @"ELSATRA Web Server", @"wwwroot");
            serverManager.Sites.Add("ELSATRAWebServer", basePath, 80);
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Looks the site up by name in a new ServerManager, removes it and commits the change.
        /// </summary>
        public void RemoveWebSite(string strSiteName)
        {
            ServerManager serverManager = new ServerManager();
            serverManager.Sites.Remove(serverManager.Sites[strSiteName]);
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Stops the site first unless a fresh read of the configuration reports it already
        /// stopped, then removes the passed Site and commits.
        /// </summary>
        public void RemoveWebSite(Site site)
        {
            ServerManager serverManager = new ServerManager();
            ObjectState webSiteState = serverManager.Sites[site.Name].State;

            if (webSiteState != ObjectState.Stopped)
            {
                StopWebSite(site);
            }

            serverManager.Sites.Remove(site);
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Starts the passed site only when its state, read through a fresh ServerManager, is not
        /// already Started.
        /// </summary>
        public void StartWebSite(Site site)
        {
            ServerManager serverManager = new ServerManager();
            ObjectState webSiteState = serverManager.Sites[site.Name].State;

            if (webSiteState != ObjectState.Started)
            {
                site.Start();
            }

            serverManager.CommitChanges();
        }

        /// <summary>
        /// Same as the Site overload, but looks the site up by name for both the state check and
        /// the start.
        /// </summary>
        public void StartWebSite(string strSiteName)
        {
            ServerManager serverManager = new ServerManager();
            ObjectState webSiteState = serverManager.Sites[strSiteName].State;

            if (webSiteState != ObjectState.Started)
            {
                serverManager.Sites[strSiteName].Start();
            }

            serverManager.CommitChanges();
        }

        /// <summary>
        /// Stops the passed site only when its state, read through a fresh ServerManager, is not
        /// already Stopped.
        /// </summary>
        public void StopWebSite(Site site)
        {
            ServerManager serverManager = new ServerManager();
            ObjectState webSiteState = serverManager.Sites[site.Name].State;

            if (webSiteState != ObjectState.Stopped)
            {
                site.Stop();
            }

            serverManager.CommitChanges();
        }

        /// <summary>
        /// Adds a /blogs application with a fixed physical path to the site named Default Web Site
        /// and commits it.
        /// </summary>
        public void CreateApplication()
        {
            ServerManager serverManager = new ServerManager();
            Site selectedSite = serverManager.Sites["Default Web Site"];
            selectedSite.Applications.Add("/blogs", @"C:\inetpub\wwwroot\blogs");
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Runs a program, optionally waiting for it, and returns its exit code, with 0 meaning
        /// success and 99 marking a failure to start or wait. Any nonzero result is logged and
        /// shown in an error box saying the install will exit, so callers only need to stop.
        /// </summary>
        private int StartProcess(string strFilePath, string strParams, bool bWaitForExit)
        {
            LogEntry.Write(string.Format("Entered StartProcess(): "));
            int iReturnValue = 999;
            
            try
            {
                LogEntry.Write(string.Format("Attempting to start: {0} with parameters \"{1}\"", strFilePath, strParams));

                var process = new ProcessStartInfo();
                process.FileName = strFilePath;
                // Arguments stays unset when strParams is null or empty, as for plain setup
                // executables.
                if (!string.IsNullOrEmpty(strParams)) process.Arguments = strParams;
                // Shell execution must be off for standard output to be redirected and logged.
                process.UseShellExecute = false;
                process.RedirectStandardOutput = true;
                process.Verb = "runas";

                try
                {
                    if (bWaitForExit)
                    {
                        var proc = Process.Start(process);
                        // Output is read to the end before WaitForExit, so a child that fills the
                        // pipe buffer cannot stall while this side waits for it to exit.
                        string output = proc.StandardOutput.ReadToEnd();
                        proc.WaitForExit();
                        iReturnValue = proc.ExitCode;
                        LogEntry.Write(string.Format("Process output: \r\n{0}", output));
                        iReturnValue = proc.ExitCode;
                    }
                    else
                    {
                        // Without waiting, success is assumed as soon as the process starts.
                        Process.Start(process);
                        iReturnValue = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Wrapping the error in an IOException that names the file lets the outer
                    // catch log one message identifying the program.
                    throw new IOException(string.Format("A error occurred while launching {0}: {1}", process.FileName, ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Any failure to start or wait becomes 99, which then triggers the error box
                // below.
                iReturnValue = 99;
                LogEntry.Write(string.Format("Installation FAILED with exception: {0}", ex.ToString()));
            }

            LogEntry.Write(string.Format("Installation completed with Error Code: {0}", iReturnValue.ToString()));

            // Shows only the file name, e.g. DISM.EXE returned error 5, and tells the user the
            // install will exit.
            if (iReturnValue != 0)
            {
                string strFile = Path.GetFileName(strFilePath);
                string strMsg = string.Format("{0} returned error {1}.", strFile, iReturnValue.ToString());
                LogEntry.Write(strMsg);
                MessageBox.Show(string.Format("{0}\r\nThe installation will now exit.", strMsg), "Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return iReturnValue;
        }

        /// <summary>
        /// Treats .NET Framework 4 as present when TargetVersion is non-empty under the Full key
        /// or, failing that, under the Client key.
        /// </summary>
        private bool bDotNet4Installed()
        {
            string rawValue = string.Empty;
            string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

            string szKeyPath = @"HKEY_LOCAL_MACHINE\" + subkey;

            // Registry.GetValue returns null when the key is absent and the given empty default
            // when only the value is absent; both count as empty below.
            rawValue = (string)Registry.GetValue(szKeyPath, "TargetVersion", string.Empty);
           
            if (string.IsNullOrEmpty(rawValue))
            {
                subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
                szKeyPath = @"HKEY_LOCAL_MACHINE\" + subkey;
                rawValue = (string)Registry.GetValue(szKeyPath, "TargetVersion", string.Empty);
            }

            if (!string.IsNullOrEmpty(rawValue))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Registers this launcher under the machine RunOnce key, so Windows starts it once at the
        /// next logon, e.g. after a reboot the .NET install may request.
        /// </summary>
        private void SetRunOnce()
        {
            string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            string bPath = ReadRegistryItem(@"SOFTWARE\ELSATRA\Setup", "SetupFilesPath");
            bPath = bPath.Replace(@"\\", @"\");
            // The launcher is expected to sit in the same setup folder that GetSetupFilenames
            // reads from the registry.
            bPath = Path.Combine(bPath, "ALREBEX.exe");

            string szKeyPath = @"HKEY_LOCAL_MACHINE\" + subkey;

            // The path is wrapped in quotes so a folder containing spaces is run as one command.
            Registry.SetValue(szKeyPath, "ALREBEX", @"""" + bPath + @"""");
        }

        /// <summary>
        /// Reads a value through ModifyRegistry and, if it is empty, retries under the Wow6432Node
        /// copy, e.g. SOFTWARE\Vendor\Setup becomes SOFTWARE\Wow6432Node\Vendor\Setup. Subkeys not
        /// starting with SOFTWARE\ are simply read twice unchanged.
        /// </summary>
        private string ReadRegistryItem(string subkey, string strKey)
        {
            string strValue = "";
            ModifyRegistry myReg = new ModifyRegistry();
            myReg.SubKey = subkey;
            strValue = myReg.Read(strKey);

            if (string.IsNullOrEmpty(strValue))
            {
                myReg.SubKey = subkey.Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\");
                strValue = myReg.Read(strKey);
            }

            return strValue;
        }

        /// <summary>
        /// Writes a value under the setup key and confirms it by reading it back, returning true
        /// only when the read value equals the one written. The read goes through ReadRegistryItem,
        /// so a matching value under Wow6432Node also counts.
        /// </summary>
        private bool WriteRegistryItem(string strKey, string strValue)
        {
            ModifyRegistry myReg = new ModifyRegistry();
            myReg.SubKey = @"SOFTWARE\ELSATRA\Setup";
            myReg.Write(strKey, strValue);
            string strItemValue = ReadRegistryItem(myReg.SubKey, strKey);

            if (strValue == strItemValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same write-and-confirm as the two-argument overload, but under the given subkey.
        /// </summary>
        private bool WriteRegistryItem(string strKey, string strValue, string subKey)
        {
            ModifyRegistry myReg = new ModifyRegistry();
            myReg.SubKey = subKey;
            myReg.Write(strKey, strValue);
            string strItemValue = ReadRegistryItem(myReg.SubKey, strKey);

            if (strValue == strItemValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts a new thread for the popup so it keeps painting while the calling thread blocks
        /// on a child process; popupMessage is set first because StartBGWorker reads it when it
        /// builds the dialog.
        /// </summary>
        private void ShowPopup(string strMessage)
        {
            popupMessage = strMessage;
            System.Threading.Thread backgroundThread = new Thread(new ThreadStart(StartBGWorker));
            backgroundThread.Start();
        }
        /// <summary>
        /// Behaves like the one-argument form; the dialog title is the literal set in
        /// StartBGWorker.
        /// </summary>
        private void ShowPopup(string strTitle, string strMessage)
        {
            popupMessage = strMessage;
            System.Threading.Thread backgroundThread = new Thread(new ThreadStart(StartBGWorker));
            backgroundThread.Start();
        }

        /// <summary>
        /// Runs on the popup thread: builds the dialog, starts the worker and then blocks in
        /// ShowDialog, whose message loop lasts until worker_RunWorkerCompleted closes the dialog.
        /// </summary>
        private void StartBGWorker()
        {
            bThreadClosed = false;
            fPopup = new Popup("Installation in Progress", popupMessage);
            worker = new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true.
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            // The worker starts before ShowDialog because ShowDialog does not return until the
            // dialog closes.
            worker.RunWorkerAsync();
            
            fPopup.TopMost = true;
            fPopup.ShowDialog();
        }
        /// <summary>
        /// Refreshes the dialog text from popupMessage on each report, so a new message set by
        /// ShowPopup shows up here.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            fPopup.MessageValue = popupMessage;
        }
        /// <summary>
        /// Closing the dialog lets ShowDialog return and ends the popup thread.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bThreadClosed = true;
            fPopup.Close();
        }        
        /// <summary>
        /// Polls bShowPopup every 10 ms and reports progress on each pass; the reported value rises
        /// by one per pass, since numOfSeconds grows by 100 and is divided by 100 (100 gives 1, 200
        /// gives 2).
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int numOfSeconds = 0; // Max cycle count
            int multiplier = 100;
            while (bShowPopup)
            {
                numOfSeconds += multiplier;
                Thread.Sleep(10);
                worker.ReportProgress((numOfSeconds / 100));
            }
        }
        /// <summary>
        /// Reports progress every second with the values 0, 2, 4 up to 98, which is 50 reports over
        /// about 50 seconds; it uses the worker field, so StartBGWorker must have created a worker
        /// first.
        /// </summary>
        private void CountTheTime()
        {
            int numOfSeconds = 100; // Max cycle count
            for (int i = 0; i < numOfSeconds; i = i + 2)
            {
                Thread.Sleep(1000);
                worker.ReportProgress(i);
            }
        }

        /// <summary>
        /// Reads whether the firewall is on for the current profile through the HNetCfg.FwMgr COM
        /// object. With throwOnError false, an unregistered ProgID gives null, and CreateInstance
        /// then throws.
        /// </summary>
        private bool IsFireWallEnabled()
        {
            LogEntry.Write(string.Format("Entered IsFireWallEnabled(): "));

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            bool bIsEnabled = mgr.LocalPolicy.CurrentProfile.FirewallEnabled;

            LogEntry.Write(string.Format("IsFireWallEnabled() returned: {0}", bIsEnabled.ToString()));

            return bIsEnabled;
        }

        /// <summary>
        /// Turns the firewall on for the current profile if it is off, then returns a fresh read of
        /// the setting rather than assuming the write took effect.
        /// </summary>
        private bool EnableFirewall()
        {
            LogEntry.Write(string.Format("Entered EnableFirewall(): "));

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            bool bIsEnabled = mgr.LocalPolicy.CurrentProfile.FirewallEnabled;

            if (!bIsEnabled)
            {
                mgr.LocalPolicy.CurrentProfile.FirewallEnabled = true;
            }

            // re-check enabled status
            bIsEnabled = mgr.LocalPolicy.CurrentProfile.FirewallEnabled;

            LogEntry.Write(string.Format("EnableFirewall() returned: {0}", bIsEnabled.ToString()));
            return bIsEnabled;
        }

        /// <summary>
        /// Collects every globally open port of the current profile and logs each one's name and
        /// port number.
        /// </summary>
        private List<NetFwTypeLib.INetFwOpenPort> GetFWOpenPortList()
        {
            LogEntry.Write(string.Format("Entered GetFWOpenPortList(): "));

            List<NetFwTypeLib.INetFwOpenPort> lstFWPortList = new List<NetFwTypeLib.INetFwOpenPort>();

            NetFwTypeLib.INetFwOpenPorts openports;
            NetFwTypeLib.INetFwOpenPort openport;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            openports = mgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

            System.Collections.IEnumerator enumerator = openports.GetEnumerator();
            while (enumerator.MoveNext())
            {
                openport = (NetFwTypeLib.INetFwOpenPort)enumerator.Current;
                lstFWPortList.Add(openport);
                LogEntry.Write(string.Format("GetFWOpenPortList() PortName: {0}", openport.Name.ToString()));
                LogEntry.Write(string.Format("GetFWOpenPortList() Port: {0}", openport.Port.ToString()));
            }

            return lstFWPortList;
        }

        /// <summary>
        /// Collects and logs the globally open ports of the current profile in the same way as
        /// GetFWOpenPortList.
        /// </summary>
        private List<NetFwTypeLib.INetFwOpenPort> GetFWOpenPortList2()
        {
            LogEntry.Write(string.Format("Entered GetFWOpenPortList(): "));

            List<NetFwTypeLib.INetFwOpenPort> lstFWPortList = new List<NetFwTypeLib.INetFwOpenPort>();

            NetFwTypeLib.INetFwOpenPorts openports;
            NetFwTypeLib.INetFwOpenPort openport;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            openports = mgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

            System.Collections.IEnumerator enumerator = openports.GetEnumerator();
            while (enumerator.MoveNext())
            {
                openport = (NetFwTypeLib.INetFwOpenPort)enumerator.Current;
                lstFWPortList.Add(openport);
                LogEntry.Write(string.Format("GetFWOpenPortList() PortName: {0}", openport.Name.ToString()));
                LogEntry.Write(string.Format("GetFWOpenPortList() Port: {0}", openport.Port.ToString()));
            }

            return lstFWPortList;
        }

        /// <summary>
        /// Matches by port number alone, regardless of protocol or name, and stops at the first
        /// match.
        /// </summary>
        private bool IsFWPortOpen(int portNum)
        {
            LogEntry.Write(string.Format("Entered IsFWPortOpen(): "));
            bool bPortOpenFound = false;

            NetFwTypeLib.INetFwOpenPorts openports;
            NetFwTypeLib.INetFwOpenPort openport;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            openports = mgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

            System.Collections.IEnumerator enumerator = openports.GetEnumerator();
            while (enumerator.MoveNext())
            {
                openport = (NetFwTypeLib.INetFwOpenPort)enumerator.Current;
                if (openport.Port == portNum)
                {
                    bPortOpenFound = true;
                    break;
                }
            }

            LogEntry.Write(string.Format("IsFWPortOpen() returned: {0}", bPortOpenFound.ToString()));

            return bPortOpenFound;
        }

        /// <summary>
        /// Adds a globally open port for any protocol and IP version under the given name, then
        /// confirms it through IsFWPortOpen; a port already open under another entry also confirms
        /// true.
        /// </summary>
        private bool OpenFWPort(int portToOpen, String appName)
        {
            LogEntry.Write(string.Format("Entered OpenFWPort(): "));

            NetFwTypeLib.INetFwOpenPorts openports;
            NetFwTypeLib.INetFwOpenPort openport;

            Type objOpenPortType = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
            openport = Activator.CreateInstance(objOpenPortType) as NetFwTypeLib.INetFwOpenPort;
            openport.Port = portToOpen;
            openport.Name = appName;
            openport.Enabled = true;
            openport.IpVersion = NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
            openport.Protocol = NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);
            openports = mgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
            openports.Add(openport);

            // re-check enabled status
            bool bIsPortEnabled = IsFWPortOpen(portToOpen);
            LogEntry.Write(string.Format("OpenFWPort() returned: {0}", bIsPortEnabled.ToString()));
            return bIsPortEnabled;
        }

        /// <summary>
        /// Collects the current profile's authorized applications and logs each one's name,
        /// executable path and enabled state.
        /// </summary>
        private List<NetFwTypeLib.INetFwAuthorizedApplication> GetFWAuthApps()
        {
            LogEntry.Write(string.Format("Entered GetFWAuthApps(): "));

            List<NetFwTypeLib.INetFwAuthorizedApplication> lstFWAppList = new List<NetFwTypeLib.INetFwAuthorizedApplication>();

            NetFwTypeLib.INetFwAuthorizedApplications openApps;
            NetFwTypeLib.INetFwAuthorizedApplication openApp;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            openApps = mgr.LocalPolicy.CurrentProfile.AuthorizedApplications;

            System.Collections.IEnumerator enumerator = openApps.GetEnumerator();
            while (enumerator.MoveNext())
            {
                openApp = (NetFwTypeLib.INetFwAuthorizedApplication)enumerator.Current;
                lstFWAppList.Add(openApp);
                LogEntry.Write(string.Format("GetFWAuthApps() App.Name: {0}", openApp.Name.ToString()));
                LogEntry.Write(string.Format("GetFWAuthApps() App:Path {0}", openApp.ProcessImageFileName.ToString()));
                LogEntry.Write(string.Format("GetFWAuthApps() App:Enabled {0}", openApp.Enabled.ToString()));
            }

            return lstFWAppList;
        }

        /// <summary>
        /// Matches when an authorized application's name contains appName as a case-sensitive
        /// substring, e.g. Web matches My Web Server; the entry's Enabled state is not checked.
        /// </summary>
        private bool IsFWAppAuthorized(string appName)
        {
            LogEntry.Write(string.Format("Entered IsFWAppAuthorized(): "));
            bool bIsAppAuthorized = false;

            NetFwTypeLib.INetFwAuthorizedApplications openApps;
            NetFwTypeLib.INetFwAuthorizedApplication openApp;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

            openApps = mgr.LocalPolicy.CurrentProfile.AuthorizedApplications;

            System.Collections.IEnumerator enumerator = openApps.GetEnumerator();
            while (enumerator.MoveNext())
            {
                openApp = (NetFwTypeLib.INetFwAuthorizedApplication)enumerator.Current;
                if (openApp.Name.Contains(appName))
                {
                    bIsAppAuthorized = true;
                    break;
                }
            }
            LogEntry.Write(string.Format("IsFWAppAuthorized() returned: {0}", bIsAppAuthorized.ToString()));
            return bIsAppAuthorized;
        }

        /// <summary>
        /// Returns the result of the initial IsFWAppAuthorized check; the enabling pass runs only
        /// when that check found no name containing appName.
        /// </summary>
        private bool AuthExistingFWApp(string appName)
        {
            LogEntry.Write(string.Format("Entered AuthExistingFWApp(): "));
            bool bIsAppAuthorized = IsFWAppAuthorized(appName);

            if (!bIsAppAuthorized)
            {
                NetFwTypeLib.INetFwAuthorizedApplications openApps;
                NetFwTypeLib.INetFwAuthorizedApplication openApp;

                Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);

                openApps = mgr.LocalPolicy.CurrentProfile.AuthorizedApplications;
                System.Collections.IEnumerator enumerator = openApps.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    openApp = (NetFwTypeLib.INetFwAuthorizedApplication)enumerator.Current;
                    if (openApp.Name.Contains(appName))
                    {
                        openApp.Enabled = true;
                        break;
                    }
                }
            }

            LogEntry.Write(string.Format("AuthExistingFWApp() returned: {0}", bIsAppAuthorized.ToString()));

            return bIsAppAuthorized;
        }

        /// <summary>
        /// Adds a new enabled authorized application with the given name and executable path, then
        /// confirms it by name through IsFWAppAuthorized; an existing entry whose name contains
        /// appName also confirms true.
        /// </summary>
        private bool AuthNewFWApp(string appName, string appPath)
        {
            LogEntry.Write(string.Format("Entered AuthNewFWApp(): "));

            NetFwTypeLib.INetFwAuthorizedApplications openApps;
            NetFwTypeLib.INetFwAuthorizedApplication openApp;

            Type objOpenPortType = Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication");
            openApp = Activator.CreateInstance(objOpenPortType) as NetFwTypeLib.INetFwAuthorizedApplication;
            openApp.Name = appName;
            openApp.ProcessImageFileName = appPath;
            openApp.Enabled = true;

            Type objNetFirewallMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr mgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(objNetFirewallMgrType);
            openApps = mgr.LocalPolicy.CurrentProfile.AuthorizedApplications;
            openApps.Add(openApp);

            // re-check enabled status
            bool bIsAppAuthorized = IsFWAppAuthorized(appName);
            LogEntry.Write(string.Format("AuthNewFWApp() returned: {0}", bIsAppAuthorized.ToString()));
            return IsFWAppAuthorized(appName);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the three component buttons start with their checked images, matching
        /// the initial true values of the static flags, and each button is wired to its toggle
        /// handler while Install is wired to btnInstall_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Launcher));
            this.btnServer = new System.Windows.Forms.Button();
            this.btnWebServer = new System.Windows.Forms.Button();
            this.btnMCC = new System.Windows.Forms.Button();
            this.btnInstall = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnServer
            // 
            this.btnServer.BackColor = System.Drawing.Color.Transparent;
            this.btnServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_Server_checked;
            this.btnServer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnServer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnServer.FlatAppearance.BorderSize = 0;
            this.btnServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnServer.Location = new System.Drawing.Point(134, 293);
            this.btnServer.Name = "btnServer";
            this.btnServer.Size = new System.Drawing.Size(296, 32);
            this.btnServer.TabIndex = 0;
            this.btnServer.UseVisualStyleBackColor = false;
            this.btnServer.Click += new System.EventHandler(this.btnServer_Click);
            // 
            // btnWebServer
            // 
            this.btnWebServer.BackColor = System.Drawing.Color.Transparent;
            this.btnWebServer.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_WS_checked;
            this.btnWebServer.FlatAppearance.BorderSize = 0;
            this.btnWebServer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWebServer.Location = new System.Drawing.Point(134, 333);
            this.btnWebServer.Name = "btnWebServer";
            this.btnWebServer.Size = new System.Drawing.Size(296, 32);
            this.btnWebServer.TabIndex = 1;
            this.btnWebServer.UseVisualStyleBackColor = false;
            this.btnWebServer.Click += new System.EventHandler(this.btnWebServer_Click);
            // 
            // btnMCC
            // 
            this.btnMCC.BackColor = System.Drawing.Color.Transparent;
            this.btnMCC.BackgroundImage = global::ALREBEX.Properties.Resources.btn_ELSATRA_MCC_checked;
            this.btnMCC.FlatAppearance.BorderSize = 0;
            this.btnMCC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMCC.Location = new System.Drawing.Point(134, 373);
            this.btnMCC.Name = "btnMCC";
            this.btnMCC.Size = new System.Drawing.Size(296, 32);
            this.btnMCC.TabIndex = 2;
            this.btnMCC.UseVisualStyleBackColor = false;
            this.btnMCC.Click += new System.EventHandler(this.btnMCC_Click);
            // 
            // btnInstall
            // 
            this.btnInstall.BackColor = System.Drawing.Color.Transparent;
            this.btnInstall.BackgroundImage = global::ALREBEX.Properties.Resources.btn_Install;
            this.btnInstall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnInstall.FlatAppearance.BorderSize = 0;
            this.btnInstall.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnInstall.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInstall.Location = new System.Drawing.Point(416, 435);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(130, 44);
            this.btnInstall.TabIndex = 3;
            this.btnInstall.UseVisualStyleBackColor = false;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.label1.Location = new System.Drawing.Point(133, 259);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(272, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "Please select which components to install:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label2.Location = new System.Drawing.Point(237, 155);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(266, 39);
            this.label2.TabIndex = 5;
            this.label2.Text = "© 2013 ELSATRA Corporation.  All rights reserved.  \r\nThis program is protected by the U.S. and international \r\ncopyright laws as described in the license agreement.";
            // 
            // Launcher
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::ALREBEX.Properties.Resources.ELSATRA_Setup_Panel;
            this.ClientSize = new System.Drawing.Size(558, 491);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.btnMCC);
            this.Controls.Add(this.btnWebServer);
            this.Controls.Add(this.btnServer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Launcher";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ELSATRA MDS Installer";
            this.Load += new System.EventHandler(this.Launcher_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnServer;
        private System.Windows.Forms.Button btnWebServer;
        private System.Windows.Forms.Button btnMCC;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        #endregion
    }


}
