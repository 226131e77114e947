using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvreTor
{
    /// <summary>
    /// Start-up window. The static methods are called from the server thread, so each one
    /// runs on the window's own thread, and does nothing when no splash screen is shown.
    /// </summary>
    public class SplashScreen : Form
    {
        private static SplashScreen splash = null;
        private Label lblStatus = new Label();

        public SplashScreen()
        {
            Text = "ELSATRA Server";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 60);
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblStatus);
        }

        public static void ShowForm()
        {
            splash = new SplashScreen();
            splash.Show();
        }

        public static void SetStatus(string strStatus)
        {
            RunOnForm(form => { form.lblStatus.Text = strStatus; form.lblStatus.Refresh(); });
        }

        public static void HideForm()
        {
            RunOnForm(form => form.Hide());
        }

        public static void CloseForm()
        {
            RunOnForm(form => form.Close());
            splash = null;
        }

        private static void RunOnForm(Action<SplashScreen> action)
        {
            SplashScreen form = splash;
            if (form == null || form.IsDisposed)
                return;
            if (form.InvokeRequired)
                form.BeginInvoke(action, form);
            else
                action(form);
        }
    }
}
