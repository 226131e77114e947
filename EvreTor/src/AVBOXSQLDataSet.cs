// AVBOXSQLDataSet: stands in for the typed DataSet and TableAdapters that Visual Studio generated
// from the ELSATRA database (AVBOXSQLDataSet.xsd + AVBOXSQLDataSet.Designer.cs, not in the
// repository). SQL Server Compact is not available, so the TableAdapters keep the five tables in a
// plain XML data file, AVBOXSQLDataSet.xml in DataDirectory (written with its schema). While that
// file does not exist they read the seed AVBOXSQLDataSet.xml shipped next to the program.
// Only the members the callers use are here: EvreTor and SeltaTra DataConnection.cs, and
// TCPConnection.SendXMLDataSet (DataSet.WriteXml). It is in the global namespace because both
// programs compile this one file and name the types unqualified.

using System;
using System.Data;
using System.IO;

public class AVBOXSQLDataSet : DataSet
{
    public AVBOXSQLDataSet()
    {
        DataSetName = "AVBOXSQLDataSet";
        Tables.Add(DeviceList = new DeviceListDataTable());
        Tables.Add(StatusCodes = new StatusCodesDataTable());
        Tables.Add(CommandList = new CommandListDataTable());
        Tables.Add(MediaLibrary = new MediaLibraryDataTable());
        Tables.Add(iPhoneCommands = new iPhoneCommandsDataTable());
    }

    public DeviceListDataTable DeviceList { get; private set; }
    public StatusCodesDataTable StatusCodes { get; private set; }
    public CommandListDataTable CommandList { get; private set; }
    public MediaLibraryDataTable MediaLibrary { get; private set; }
    public iPhoneCommandsDataTable iPhoneCommands { get; private set; }

    private static void AddStringColumns(DataTable table, params string[] names)
    {
        foreach (string name in names)
            table.Columns.Add(name, typeof(string));
    }

    public class DeviceListDataTable : DataTable
    {
        public DeviceListDataTable() : base("DeviceList")
        {
            DataColumn deviceID = Columns.Add("DeviceID", typeof(byte));
            AddStringColumns(this, "DeviceName", "DeviceLocation", "DeviceDescription", "DeviceIP",
                "DeviceCapabilities", "DeviceType", "DeviceFriendlyname");
            PrimaryKey = new DataColumn[] { deviceID };
        }
    }

    public class StatusCodesDataTable : DataTable
    {
        public StatusCodesDataTable() : base("StatusCodes")
        {
            Columns.Add("StatusCode", typeof(byte));
            AddStringColumns(this, "StatusCodeName", "StatusDescription");
        }
    }

    public class CommandListDataTable : DataTable
    {
        public CommandListDataTable() : base("CommandList")
        {
            AddStringColumns(this, "Command", "RequestParameters", "ResponseParameters", "CommandType", "Device", "Status");
        }
    }

    public class MediaLibraryDataTable : DataTable
    {
        public MediaLibraryDataTable() : base("MediaLibrary")
        {
            AddStringColumns(this, "MediaType", "MediaPath", "MediaExtensions");
        }
    }

    public class iPhoneCommandsDataTable : DataTable
    {
        public iPhoneCommandsDataTable() : base("iPhoneCommands")
        {
            AddStringColumns(this, "Command", "Menu");
        }
    }
}

namespace AVBOXSQLDataSetTableAdapters
{
    public class DeviceListTableAdapter
    {
        public int Fill(AVBOXSQLDataSet.DeviceListDataTable dataTable) { return DataFile.Fill(dataTable); }
        public int Update(AVBOXSQLDataSet.DeviceListDataTable dataTable) { return DataFile.Update(dataTable, null); }
        public int Update(DataRow dataRow) { return DataFile.Update(dataRow.Table, dataRow); }
    }

    public class StatusCodesTableAdapter
    {
        public int Fill(AVBOXSQLDataSet.StatusCodesDataTable dataTable) { return DataFile.Fill(dataTable); }
        public int Update(DataRow dataRow) { return DataFile.Update(dataRow.Table, dataRow); }
    }

    public class CommandListTableAdapter
    {
        public int Fill(AVBOXSQLDataSet.CommandListDataTable dataTable) { return DataFile.Fill(dataTable); }
    }

    public class MediaLibraryTableAdapter
    {
        public int Fill(AVBOXSQLDataSet.MediaLibraryDataTable dataTable) { return DataFile.Fill(dataTable); }
        public int Update(AVBOXSQLDataSet.MediaLibraryDataTable dataTable) { return DataFile.Update(dataTable, null); }
    }

    public class iPhoneCommandsTableAdapter
    {
        public int Fill(AVBOXSQLDataSet.iPhoneCommandsDataTable dataTable) { return DataFile.Fill(dataTable); }
    }

    /// <summary>
    /// The data file shared by all adapters (and by EvreTor and SeltaTra, which use the same
    /// DataDirectory). Every call reads the whole file; an Update writes the whole file back.
    /// </summary>
    internal static class DataFile
    {
        private const string FileName = "AVBOXSQLDataSet.xml";
        private static readonly object fileLock = new object();

        /// <summary>Clears the table and loads its rows from the data file (or the seed).</summary>
        internal static int Fill(DataTable table)
        {
            lock (fileLock)
            {
                DataTable stored = Load().Tables[table.TableName];
                table.Clear();
                foreach (DataRow row in stored.Rows)
                    table.ImportRow(row);
                table.AcceptChanges();
                return stored.Rows.Count;
            }
        }

        /// <summary>
        /// Stores the table's current rows (deleted ones left out) in place of that table's rows in
        /// the data file, then accepts the changes: of the one row when a row is given, as the
        /// generated Update(DataRow) does, otherwise of the whole table. Returns the number of
        /// changed rows.
        /// </summary>
        internal static int Update(DataTable table, DataRow changedRow)
        {
            lock (fileLock)
            {
                AVBOXSQLDataSet ds = Load();
                DataTable stored = ds.Tables[table.TableName];
                stored.Clear();
                int changes = 0;
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Unchanged)
                        changes++;
                    if (row.RowState != DataRowState.Deleted)
                        stored.Rows.Add(row.ItemArray);
                }

                string path = DataPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string tempPath = path + ".tmp";
                ds.WriteXml(tempPath, XmlWriteMode.WriteSchema);
                if (File.Exists(path))
                    File.Replace(tempPath, path, null);
                else
                    File.Move(tempPath, path);

                if (changedRow == null)
                {
                    table.AcceptChanges();
                    return changes;
                }
                int rowChanges = changedRow.RowState == DataRowState.Unchanged ? 0 : 1;
                changedRow.AcceptChanges();
                return rowChanges;
            }
        }

        private static string DataPath()
        {
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
            return Path.Combine(String.IsNullOrEmpty(dataDirectory) ? AppDomain.CurrentDomain.BaseDirectory : dataDirectory, FileName);
        }

        /// <summary>The data file, or the seed next to the program while there is none.</summary>
        private static AVBOXSQLDataSet Load()
        {
            AVBOXSQLDataSet ds = new AVBOXSQLDataSet();
            string path = DataPath();
            if (!File.Exists(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            if (File.Exists(path))
                ds.ReadXml(path, XmlReadMode.IgnoreSchema);
            return ds;
        }
    }
}
