using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SeltaTra
{
    /// <summary>
    /// The ELSATRA Configuration Utility window. It edits the server's database through
    /// DataConnection: the device list (add or save a device, set one field, clear a table) and
    /// the media library folder and extensions of each media type.
    /// </summary>
    public class ConfigurationWindow : Form
    {
        #region Member Variables
        DataConnection dc;
        ConnectionStructure cs = new ConnectionStructure();

        DataGridView gridDevices = new DataGridView();
        TextBox txtDeviceID = new TextBox();
        TextBox txtDeviceName = new TextBox();
        TextBox txtDeviceFriendlyname = new TextBox();
        TextBox txtDeviceLocation = new TextBox();
        TextBox txtDeviceDescription = new TextBox();
        TextBox txtDeviceIP = new TextBox();
        TextBox txtDeviceType = new TextBox();
        TextBox txtDeviceCapabilities = new TextBox();
        Button btnNewDevice = new Button();
        Button btnSaveDevice = new Button();
        ComboBox cmbField = new ComboBox();
        TextBox txtFieldValue = new TextBox();
        Button btnSetField = new Button();
        ComboBox cmbTable = new ComboBox();
        Button btnClearTable = new Button();

        DataGridView gridMedia = new DataGridView();
        ComboBox cmbMediaType = new ComboBox();
        TextBox txtMediaPath = new TextBox();
        TextBox txtMediaExtensions = new TextBox();
        Button btnSaveMedia = new Button();

        Label lblStatus = new Label();
        #endregion Member Variables

        public ConfigurationWindow()
        {
            dc = new DataConnection();

            Text = "ELSATRA Configuration Utility";
            ClientSize = new Size(780, 600);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);

            Controls.Add(Caption("Devices", 12, 8));
            SetupGrid(gridDevices, DataConnection.dsELSATRA.DeviceList, 12, 28, 170);
            gridDevices.CellClick += new DataGridViewCellEventHandler(gridDevices_CellClick);

            AddField("Device ID", txtDeviceID, 12, 208);
            txtDeviceID.ReadOnly = true;
            AddField("Name", txtDeviceName, 12, 236);
            AddField("Friendly name", txtDeviceFriendlyname, 12, 264);
            AddField("Location", txtDeviceLocation, 12, 292);
            AddField("Description", txtDeviceDescription, 396, 208);
            AddField("IP address", txtDeviceIP, 396, 236);
            AddField("Type", txtDeviceType, 396, 264);
            AddField("Capabilities", txtDeviceCapabilities, 396, 292);
            AddButton(btnNewDevice, "New device", 12, 322, new EventHandler(btnNewDevice_Click));
            AddButton(btnSaveDevice, "Save device", 120, 322, new EventHandler(btnSaveDevice_Click));

            Controls.Add(Caption("Field", 12, 362));
            cmbField.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (DataColumn column in DataConnection.dsELSATRA.DeviceList.Columns)
                if (column.ColumnName != "DeviceID")
                    cmbField.Items.Add(column.ColumnName);
            cmbField.SelectedIndex = 0;
            cmbField.SetBounds(120, 358, 150, 24);
            txtFieldValue.SetBounds(278, 358, 220, 24);
            Controls.Add(cmbField);
            Controls.Add(txtFieldValue);
            AddButton(btnSetField, "Set field", 506, 356, new EventHandler(btnSetField_Click));

            Controls.Add(Caption("Table", 12, 394));
            cmbTable.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbTable.Items.AddRange(new object[] { DataConnection.TABLE_DEVICELIST, DataConnection.TABLE_STATUSCODES });
            cmbTable.SelectedIndex = 0;
            cmbTable.SetBounds(120, 390, 150, 24);
            Controls.Add(cmbTable);
            AddButton(btnClearTable, "Clear table", 278, 388, new EventHandler(btnClearTable_Click));

            Controls.Add(Caption("Media library", 12, 428));
            SetupGrid(gridMedia, DataConnection.dsELSATRA.MediaLibrary, 12, 448, 90);
            cmbMediaType.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (DataRow row in DataConnection.dsELSATRA.MediaLibrary.Rows)
                if (!cmbMediaType.Items.Contains(row["MediaType"].ToString()))
                    cmbMediaType.Items.Add(row["MediaType"].ToString());
            cmbMediaType.SelectedIndexChanged += new EventHandler(cmbMediaType_SelectedIndexChanged);
            cmbMediaType.SetBounds(12, 546, 100, 24);
            txtMediaPath.SetBounds(120, 546, 330, 24);
            txtMediaExtensions.SetBounds(458, 546, 200, 24);
            Controls.Add(cmbMediaType);
            Controls.Add(txtMediaPath);
            Controls.Add(txtMediaExtensions);
            AddButton(btnSaveMedia, "Save media", 666, 544, new EventHandler(btnSaveMedia_Click));
            if (cmbMediaType.Items.Count > 0)
                cmbMediaType.SelectedIndex = 0;

            lblStatus.SetBounds(12, 576, 756, 20);
            Controls.Add(lblStatus);
            ShowDevice();
        }

        #region Methods
        Label Caption(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y + 3, 104, 18);
            return label;
        }

        void AddField(string caption, TextBox box, int x, int y)
        {
            Controls.Add(Caption(caption, x, y));
            box.SetBounds(x + 108, y, 250, 24);
            Controls.Add(box);
        }

        void AddButton(Button button, string text, int x, int y, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(x, y, 100, 28);
            button.Click += click;
            Controls.Add(button);
        }

        void SetupGrid(DataGridView grid, DataTable table, int x, int y, int height)
        {
            grid.SetBounds(x, y, 756, height);
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.DataSource = table;
            Controls.Add(grid);
        }

        /// <summary>Shows cs in the device fields; a device without an ID yet shows "(new)".</summary>
        void ShowDevice()
        {
            txtDeviceID.Text = cs.DeviceID == 255 ? "(new)" : cs.DeviceID.ToString();
            txtDeviceName.Text = cs.DeviceName;
            txtDeviceFriendlyname.Text = cs.DeviceFriendlyname;
            txtDeviceLocation.Text = cs.DeviceLocation;
            txtDeviceDescription.Text = cs.DeviceDescription;
            txtDeviceIP.Text = cs.DeviceIP;
            txtDeviceType.Text = cs.DeviceType;
            txtDeviceCapabilities.Text = cs.DeviceCapabilities;
        }
        #endregion Methods

        #region Event Handlers
        /// <summary>Only a click selects a device: rows the grid selects while data changes do not.</summary>
        void gridDevices_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            cs = new ConnectionStructure();
            dc.GetDeviceDetails("DeviceID", gridDevices.Rows[e.RowIndex].Cells["DeviceID"].Value.ToString(), ref cs);
            ShowDevice();
        }

        void btnNewDevice_Click(object sender, EventArgs e)
        {
            cs = new ConnectionStructure();
            ShowDevice();
            lblStatus.Text = "Next free device ID: " + dc.GetNextAvailDeviceID();
        }

        void btnSaveDevice_Click(object sender, EventArgs e)
        {
            cs.DeviceName = txtDeviceName.Text;
            cs.DeviceFriendlyname = txtDeviceFriendlyname.Text;
            cs.DeviceLocation = txtDeviceLocation.Text;
            cs.DeviceDescription = txtDeviceDescription.Text;
            cs.DeviceIP = txtDeviceIP.Text;
            cs.DeviceType = txtDeviceType.Text;
            cs.DeviceCapabilities = txtDeviceCapabilities.Text;
            dc.UpdateDeviceList(cs);
            ShowDevice();
            lblStatus.Text = "Device " + cs.DeviceID + " saved";
        }

        void btnSetField_Click(object sender, EventArgs e)
        {
            if (cs.DeviceID == 255)
                return;
            dc.UpdateDeviceList("DeviceID", cs.DeviceID.ToString(), cmbField.Text, txtFieldValue.Text);
            dc.GetDeviceDetails("DeviceID", cs.DeviceID.ToString(), ref cs);
            ShowDevice();
            lblStatus.Text = cmbField.Text + " of device " + cs.DeviceID + " set";
        }

        void btnClearTable_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Delete every row of " + cmbTable.Text + "?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            dc.ClearTableData(cmbTable.Text);
            cs = new ConnectionStructure();
            ShowDevice();
            lblStatus.Text = cmbTable.Text + " cleared";
        }

        void cmbMediaType_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtMediaPath.Text = dc.GetFieldData(DataConnection.TABLE_MEDIALIBRARY, "MediaPath", cmbMediaType.Text, "MediaType");
            txtMediaExtensions.Text = dc.GetFieldData(DataConnection.TABLE_MEDIALIBRARY, "MediaExtensions", cmbMediaType.Text, "MediaType");
        }

        void btnSaveMedia_Click(object sender, EventArgs e)
        {
            dc.UpdateMediaLibraryList("MediaType", cmbMediaType.Text, "MediaPath", txtMediaPath.Text);
            dc.UpdateMediaLibraryList("MediaType", cmbMediaType.Text, "MediaExtensions", txtMediaExtensions.Text);
            lblStatus.Text = cmbMediaType.Text + " media saved";
        }
        #endregion Event Handlers
    }
}
