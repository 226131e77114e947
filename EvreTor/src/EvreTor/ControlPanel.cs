using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ELSATRA.Security;

namespace EvreTor
{
    /// <summary>
    /// Main window. Loading it starts the server; closing it, or StopServer setting bStopServer,
    /// stops it. It shows the active connections and the known devices.
    /// </summary>
    public class ControlPanel : Form
    {
        public static bool bStopServer = false;

        private ListBox lbActiveDevices = new ListBox();
        private ListBox lbKnownDevices = new ListBox();
        private System.Windows.Forms.Timer timerRefresh = new System.Windows.Forms.Timer();

        public ControlPanel()
        {
            Text = "ELSATRA Server";
            ClientSize = new Size(520, 300);
            Label lblActive = new Label { Text = "Active connections", Location = new Point(10, 10), AutoSize = true };
            Label lblKnown = new Label { Text = "Known devices", Location = new Point(265, 10), AutoSize = true };
            lbActiveDevices.SetBounds(10, 30, 245, 260);
            lbKnownDevices.SetBounds(265, 30, 245, 260);
            Controls.AddRange(new Control[] { lblActive, lblKnown, lbActiveDevices, lbKnownDevices });

            timerRefresh.Interval = 1000;
            timerRefresh.Tick += timerRefresh_Tick;
            Load += ControlPanel_Load;
            FormClosing += ControlPanel_FormClosing;
        }

        private void ControlPanel_Load(object sender, EventArgs e)
        {
            SplashScreen.ShowForm();
            SplashScreen.SetStatus("Loading the data set...");
            Global.Initialize();
            Global.LogEntry.Write(String.Format("ControlPanel: data set loaded: {0} devices, {1} commands, {2} media folders",
                DataConnection.dsELSATRA.DeviceList.Rows.Count, DataConnection.dsELSATRA.CommandList.Rows.Count, DataConnection.dsELSATRA.MediaLibrary.Rows.Count));
            Global.AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Global.bWebCapable = !String.IsNullOrEmpty(Global.WEBSERVER_LAN_IP);

            SplashScreen.SetStatus("Checking the product license...");
            try
            {
                Utility.ModifyRegistry.ModifyRegistry myRegistry = new Utility.ModifyRegistry.ModifyRegistry();
                Global.ProductKey = myRegistry.Read("ProductKey");
                Global.LastUpdate = EncrypDecrypClass.DecryptByteString(myRegistry.Read("LastUpdate"));
                Global.StatusCode = EncrypDecrypClass.DecryptByteString(myRegistry.Read("StatusCode"));
                EvreTorApp.PingELSATRAControls();
            }
            catch (Exception exc)
            {
                Global.LogEntry.Write(String.Format("ControlPanel: license check FAILED: {0}", exc.Message));
            }
            Global.intMaxDevices = Convert.ToInt32(Global.Product_Devices);

            SplashScreen.SetStatus("Loading the media library...");
            EvreTorApp.PreloadMediaItems();
            foreach (String mediaType in EvreTorApp.MediaTypes)
            {
                EvreTorApp.UpdateMediaList(mediaType, EvreTorApp.MediaPath[mediaType]);
            }

            SplashScreen.SetStatus("Starting the server...");
            EvreTorApp.StartELSATRAControlsPinger();
            EvreTorApp.StartLocalPinger();
            new Thread(EvreTorApp.StartServer) { IsBackground = true }.Start();
            timerRefresh.Start();
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            if (bStopServer)
            {
                Close();
                return;
            }
            lbActiveDevices.Items.Clear();
            lock (AVBOXTCPServer.TCPConnection.BigLock)
            {
                foreach (ConnectionStructure conn in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                    lbActiveDevices.Items.Add(String.Format("{0}  {1}  {2}", conn.DeviceID, conn.DeviceName, conn.DeviceIP));
            }
            lbKnownDevices.Items.Clear();
            if (Global.alDBDeviceList != null)
            {
                foreach (ConnectionStructure conn in Global.alDBDeviceList)
                    lbKnownDevices.Items.Add(String.Format("{0}  {1}  {2}", conn.DeviceID, conn.DeviceName, conn.DeviceType));
            }
        }

        private void ControlPanel_FormClosing(object sender, FormClosingEventArgs e)
        {
            timerRefresh.Stop();
            if (!bStopServer)
            {
                bStopServer = true;
                EvreTorApp.StopServer(null);
            }
        }
    }
}
