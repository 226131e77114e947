extern alias utility;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using DataConnection = utility::SeltaTra.DataConnection;
using ConnectionStructure = utility::SeltaTra.ConnectionStructure;

namespace ELSATRA.Tests
{
    /// <summary>
    /// The configuration utility's jobs through its DataConnection, on a data folder made here.
    /// Every check reloads the data file, so it sees what was written, not what is in memory.
    /// </summary>
    public class SeltaTraTests : IDisposable
    {
        private readonly object savedDataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory");
        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "seltatra-tests-" + Guid.NewGuid().ToString("N"));

        public SeltaTraTests()
        {
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            new utility::Utility.Logging.Log { Path = dataDirectory, Filename = "EvreTorConfiguration" };
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", savedDataDirectory);
            Directory.Delete(dataDirectory, true);
        }

        private static ConnectionStructure Reload(byte deviceID)
        {
            ConnectionStructure cs = new ConnectionStructure();
            new DataConnection().GetDeviceDetails("DeviceID", deviceID.ToString(), ref cs);
            return cs;
        }

        [Fact]
        public void DeviceAddedAndFieldEditedInDataFile()
        {
            DataConnection dc = new DataConnection();
            ConnectionStructure cs = new ConnectionStructure { DeviceName = "Lounge PC", DeviceFriendlyname = "Lounge", DeviceType = "Media Center" };
            byte next = dc.GetNextAvailDeviceID();
            dc.UpdateDeviceList(cs);
            Assert.Equal(next, cs.DeviceID);

            ConnectionStructure saved = Reload(cs.DeviceID);
            Assert.True(saved.DeviceRegistered);
            Assert.Equal("Lounge PC", saved.DeviceName);
            Assert.Equal("Lounge", saved.DeviceFriendlyname);

            saved.DeviceFriendlyname = "Den";
            new DataConnection().UpdateDeviceList(saved);
            Assert.Equal("Den", Reload(cs.DeviceID).DeviceFriendlyname);

            new DataConnection().UpdateDeviceList("DeviceID", cs.DeviceID.ToString(), "DeviceLocation", "Kitchen");
            Assert.Equal("Kitchen", Reload(cs.DeviceID).DeviceLocation);
            Assert.Equal((byte)(next + 1), new DataConnection().GetNextAvailDeviceID());
        }

        [Fact]
        public void ClearTableDeletesEveryRowFromDataFile()
        {
            DataConnection dc = new DataConnection();
            dc.UpdateDeviceList(new ConnectionStructure { DeviceName = "A" });
            dc.UpdateDeviceList(new ConnectionStructure { DeviceName = "B" });
            Assert.True(DataConnection.dsELSATRA.DeviceList.Rows.Count >= 3);

            dc.ClearTableData(DataConnection.TABLE_DEVICELIST);
            new DataConnection();
            Assert.Equal(0, DataConnection.dsELSATRA.DeviceList.Rows.Count);
        }

        /// <summary>A folder set here is what the server's own scan lists.</summary>
        [Fact]
        public void MediaFolderSetIsScannedByServer()
        {
            string folder = Path.Combine(dataDirectory, "Movies");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Big Buck Bunny.mp4"), "");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            new DataConnection().UpdateMediaLibraryList("MediaType", "Movie", "MediaPath", folder);
            new DataConnection().UpdateMediaLibraryList("MediaType", "Movie", "MediaExtensions", ".mp4,.mkv");
            Assert.Equal(folder, new DataConnection().GetFieldData(DataConnection.TABLE_MEDIALIBRARY, "MediaPath", "Movie", "MediaType"));

            EvreTor.DataConnection savedLink = EvreTor.Global.DBlink;
            EvreTor.EvreTorApp.FileListMessage savedList;
            EvreTor.EvreTorApp.MediaInfoList.TryGetValue("Movie", out savedList);
            EvreTor.EvreTorApp.MediaInfoList.Remove("Movie");
            if (String.IsNullOrEmpty(EvreTor.Global.LogEntry.Path))
                EvreTor.Global.LogEntry.Path = dataDirectory;
            try
            {
                EvreTor.Global.DBlink = new EvreTor.DataConnection();
                List<string> paths = EvreTor.Global.DBlink.GetFieldList("MediaLibrary", "MediaPath", "Movie", "MediaType");
                Assert.Equal(new List<string> { folder }, paths);
                Assert.Equal(1, EvreTor.EvreTorApp.UpdateMediaList("Movie", paths));
            }
            finally
            {
                // Give the running test server its own data back.
                EvreTor.EvreTorApp.MediaInfoList.Remove("Movie");
                if (savedList != null)
                    EvreTor.EvreTorApp.MediaInfoList["Movie"] = savedList;
                AppDomain.CurrentDomain.SetData("DataDirectory", savedDataDirectory);
                if (savedLink != null)
                    new EvreTor.DataConnection();
                EvreTor.Global.DBlink = savedLink;
            }
        }
    }
}
