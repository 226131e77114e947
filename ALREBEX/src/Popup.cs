using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ALREBEX
{
    // "Please wait" window that Launcher.StartBGWorker shows on its own thread while a step runs.
    public class Popup : Form
    {
        public Popup(string strTitle, string strMessage)
        {
            InitializeComponent();
            this.Text = strTitle;
            this.lblMessage.Text = strMessage;

            // The BackgroundWorker made next on this thread reports to this window, so its callbacks
            // (MessageValue, Close) are posted to this window's thread. Mono's WinForms context would
            // post them to the main window's thread, which is busy with the install.
            this.CreateHandle();
            SynchronizationContext.SetSynchronizationContext(new PopupSynchronizationContext(this));
        }

        public string MessageValue
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        private class PopupSynchronizationContext : SynchronizationContext
        {
            private Control owner;

            public PopupSynchronizationContext(Control owner)
            {
                this.owner = owner;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                owner.BeginInvoke(d, state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                owner.Invoke(d, state);
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Popup
            // 
            this.ClientSize = new System.Drawing.Size(360, 90);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Popup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblMessage;

        #endregion
    }
}
