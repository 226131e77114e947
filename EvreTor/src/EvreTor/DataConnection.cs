/*
 * Loads the DeviceList, StatusCodes, CommandList, MediaLibrary and iPhoneCommands tables into one
 * static typed DataSet, then answers lookups and edits against that in-memory copy. All instances
 * share the same DataSet and table adapters, so each new DataConnection runs Fill on the shared
 * tables again, and any instance sees the same rows. Lookups scan rows in order and match on a
 * typed column or on the text before the first colon. The device-list writers save through the
 * adapter and then call SetDeviceList to rebuild Global.alDBDeviceList. Most methods log their
 * exceptions rather than pass them to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace EvreTor
{
	public class DataConnection
	{
		/// <summary>
		/// Table names used as keys into dsELSATRA.Tables; callers pass them to ClearTableData,
		/// GetFieldData, GetFieldList and DisplayList.
		/// </summary>
		public const string TABLE_DEVICELIST = "DeviceList";
		public const string TABLE_STATUSCODES = "StatusCodes";
		public const string TABLE_COMMANDLIST = "CommandList";
		public const string TABLE_MEDIALIBRARY = "MediaLibrary";
		public const string TABLE_iPHONECOMMANDS = "iPhoneCommands";
		/// <summary>
		/// The constructor checks this gate and fills the tables only while it is false.
		/// </summary>
		private static bool DB_UPDATE = false;
		
		// create dataset and adapter static so only one shared instance is instantiated
		public static AVBOXSQLDataSet dsELSATRA = new AVBOXSQLDataSet();
		/// <summary>
		/// There is one adapter per table. Fill copies database rows into the matching DataSet
		/// table, and Update writes that table's added, changed and deleted rows back.
		/// </summary>
		private static AVBOXSQLDataSetTableAdapters.DeviceListTableAdapter daDeviceList = new AVBOXSQLDataSetTableAdapters.DeviceListTableAdapter();
		private static AVBOXSQLDataSetTableAdapters.StatusCodesTableAdapter daStatusCodes = new AVBOXSQLDataSetTableAdapters.StatusCodesTableAdapter();
		private static AVBOXSQLDataSetTableAdapters.CommandListTableAdapter daCommandList = new AVBOXSQLDataSetTableAdapters.CommandListTableAdapter();
		private static AVBOXSQLDataSetTableAdapters.MediaLibraryTableAdapter daMediaLibrary = new AVBOXSQLDataSetTableAdapters.MediaLibraryTableAdapter();
		private static AVBOXSQLDataSetTableAdapters.iPhoneCommandsTableAdapter daiPhoneCommands = new AVBOXSQLDataSetTableAdapters.iPhoneCommandsTableAdapter();
		
		public DataConnection()
		{
			try
			{
				if (!DB_UPDATE){
					// With constraint checking off, Fill loads rows that break the typed DataSet's
					// keys or relations instead of throwing.
					dsELSATRA.EnforceConstraints = false;
					
					// The tables are filled one after another, so if one Fill throws, the tables
					// after it are not filled, and the failure is only logged.
					daDeviceList.Fill(dsELSATRA.DeviceList);
					daStatusCodes.Fill(dsELSATRA.StatusCodes);
					daCommandList.Fill(dsELSATRA.CommandList);
					daMediaLibrary.Fill(dsELSATRA.MediaLibrary);
					daiPhoneCommands.Fill(dsELSATRA.iPhoneCommands);
				}				
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.DataConnection(): {0}", "FAILED to convert DB (DB may not be blank)"));
				Global.LogEntry.Write(e.ToString());
			}
		}
		
		/// <summary>
		/// Deletes every row of the named table. Only DeviceList and StatusCodes deletions are
		/// written to the database, one row at a time. Rows of other tables are only deleted in
		/// memory.
		/// </summary>
		public void ClearTableData(string strTable)
		{
			// These lookups sit outside the try, so an unknown table name gives a null table and
			// the exception reaches the caller instead of being logged.
			DataColumnCollection columns = dsELSATRA.Tables[strTable].Columns;
			DataRowCollection rows = dsELSATRA.Tables[strTable].Rows;
			
			
			Int32 i = 0;
			try
			{
				// Delete removes rows that were added but never saved, which would break an
				// enumerator over the live collection. A snapshot array keeps the loop stable.
				DataRow[] rowsCopy = new DataRow[rows.Count];
				rows.CopyTo(rowsCopy, 0);

				foreach (DataRow row in rowsCopy){
					row.Delete();
					
					if (strTable == DataConnection.TABLE_DEVICELIST)
					{
						// Each row is saved right after its Delete, so a failure stops the loop
						// with the earlier rows already gone from the database.
						daDeviceList.Update(row);
					}
					else if (strTable == DataConnection.TABLE_STATUSCODES)
					{
						daStatusCodes.Update(row);
					}
					i++;
				}
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetDeviceDetails(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}
		
		/// <summary>
		/// Rebuilds Global.alDBDeviceList from the in-memory DeviceList, one ConnectionStructure
		/// per row. It holds BigLock so other code that locks it never sees a half-built list.
		/// </summary>
		public void SetDeviceList()
		{
			lock(AVBOXTCPServer.TCPConnection.BigLock)
			{
				String strTable = DataConnection.TABLE_DEVICELIST;
				// The old list is replaced before any row is read, so a failure part way leaves a
				// list holding only the rows converted before it.
				Global.alDBDeviceList = new System.Collections.ArrayList();

				try
				{
					DataColumnCollection	columns = dsELSATRA.Tables[strTable].Columns;
					DataRowCollection		rows = dsELSATRA.Tables[strTable].Rows;

					// i follows the foreach position, so rows[i] is the current row; j does the
					// same for columns.
					int i = 0;

					foreach (DataRow row in rows)
					{
						ConnectionStructure cs = new ConnectionStructure();
						int j = 0;

						foreach (DataColumn column in columns)
						{
							// Columns are matched by name, so their order does not matter and
							// unlisted columns are ignored. A DeviceID that is null or above 255
							// makes Convert.ToByte throw, which ends the rebuild.
							switch (columns[j].ColumnName.ToString()) {
								case "DeviceID":
									cs.DeviceID = System.Convert.ToByte(rows[i][j]);
									break;
								case "DeviceName":
									cs.DeviceName = rows[i][j].ToString();
									break;
								case "DeviceLocation":
									cs.DeviceLocation = rows[i][j].ToString();
									break;
								case "DeviceDescription":
									cs.DeviceDescription = rows[i][j].ToString();
									break;
								case "DeviceIP":
									cs.DeviceIP = rows[i][j].ToString();
									break;
								case "DeviceCapabilities":
									cs.DeviceCapabilities = rows[i][j].ToString();
									break;
								case "DeviceType":
									cs.DeviceType = rows[i][j].ToString();
									break;
								case "DeviceFriendlyname":
									cs.DeviceFriendlyname = rows[i][j].ToString();
									break;
							}

							j++;
						}

						// A missing friendly name falls back to DeviceName. For example, name Amp
						// with friendly name empty gives Amp for both, and a null column reads as
						// an empty string.
						if (cs.DeviceFriendlyname == "" || cs.DeviceFriendlyname == null)
							cs.DeviceFriendlyname = cs.DeviceName;

						Global.alDBDeviceList.Add(cs);
						i++;
					}
				}
				catch (Exception e)
				{
					Global.LogEntry.Write(String.Format("ELSATRADataConnection.SetDeviceList(): {0}", "FAILED"));
					Global.LogEntry.Write(e.ToString());
				}
			}
		}
		
		/// <summary>
		/// Fills cs from the first DeviceList row whose strFieldName column equals strFieldData.
		/// DeviceID is compared as a number and also marks the device registered; any other column
		/// is compared as text, ignoring case. Each scanned row is copied into cs before its test,
		/// so after the break cs holds the matching row. With no match, the caller's cs is replaced
		/// by a new ConnectionStructure.
		/// </summary>
		public void GetDeviceDetails(string strFieldName, string strFieldData, ref ConnectionStructure cs)
		{
			DataColumnCollection columns = dsELSATRA.Tables[TABLE_DEVICELIST].Columns;
			DataRowCollection rows = dsELSATRA.Tables[TABLE_DEVICELIST].Rows;
			
			bool bFOUND = false;
			int i = 0;

			try
			{
				foreach (DataRow row in rows){
					int j = 0;

					foreach (DataColumn column in columns){
						
                    	switch (columns[j].ColumnName.ToString()) {
							case "DeviceID":
								cs.DeviceID = System.Convert.ToByte(rows[i][j]);
								break;
							case "DeviceName":
								cs.DeviceName = rows[i][j].ToString();
								break;
							case "DeviceLocation":
								cs.DeviceLocation = rows[i][j].ToString();
								break;
							case "DeviceDescription":
								cs.DeviceDescription = rows[i][j].ToString();
								break;
							case "DeviceIP":
								cs.DeviceIP = rows[i][j].ToString();
								break;
							case "DeviceCapabilities":
								cs.DeviceCapabilities = rows[i][j].ToString();
								break;
							case "DeviceType":
								cs.DeviceType = rows[i][j].ToString();
								break;
							case "DeviceFriendlyname":
								cs.DeviceFriendlyname = rows[i][j].ToString();
								break;
						}
						
                    	if (columns[j].ColumnName == strFieldName)
						{

							if (strFieldName == "DeviceID")
							{
							
								// Both sides become bytes, so 007 matches ID 7. Data outside 0 to
								// 255 throws on the first row and is logged, leaving cs partly
								// filled from that row.
								if (System.Convert.ToByte(rows[i][j]) == System.Convert.ToByte(strFieldData))
								{
									bFOUND = true;
									cs.DeviceRegistered = true;
								}
							}
							else
                        	if (rows[i][j].ToString().ToUpper() == strFieldData.ToUpper())
								bFOUND = true;
						}
						j++;
                    }
					// The break comes after the column loop, so every column of the matching row
					// has already been copied.
					if (bFOUND) break;
					i++;
                }
				if (!bFOUND) cs = new ConnectionStructure();
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetDeviceDetails(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}
		
		/// <summary>
		/// Sets one column of the first DeviceList row whose key matches, saves the table and
		/// rebuilds Global.alDBDeviceList. Without a match nothing is written.
		/// </summary>
		public void UpdateDeviceList(string strKeyField, string strKeyData, string strUpdateColumn, string strUpdateData)
		{
			try
			{
				DataTable table			= dsELSATRA.Tables[TABLE_DEVICELIST];
				DataRowCollection rows	= table.Rows;

				DataRow row = null;

				foreach (DataRow r in rows)
				{
					// Only the stored value's text before the first colon is compared, while
					// strKeyData is used whole. Stored Lounge:2 matches the key Lounge but not the
					// key Lounge:2.
					string[] bits = System.Text.RegularExpressions.Regex.Split(r[strKeyField].ToString(), ":");

					if (strKeyField != "DeviceID")
					{
						if (bits[0].ToString() == strKeyData.ToString())
						{
							row = r;
							break;
						}
					}
					else
					{
						// DeviceID keys are compared as numbers, so 05 finds ID 5. A key outside 0
						// to 255 throws, and the failure is logged with no update.
						if (System.Convert.ToByte(bits[0]) == System.Convert.ToByte(strKeyData))
						{
							row = r;
							break;
						}
					}
				}
			
				if (row != null)
				{
					row[strUpdateColumn] = strUpdateData;

					// Update saves every pending change in DeviceList, not just this row.
					daDeviceList.Update(dsELSATRA.DeviceList);
					SetDeviceList();
				}
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.UpdateDeviceList(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}

		/// <summary>
		/// Uses the same lookup as the string UpdateDeviceList, but on MediaLibrary and always as
		/// case-sensitive text. It saves the table without rebuilding any list.
		/// </summary>
		public void UpdateMediaLibraryList(string strKeyField, string strKeyData, string strUpdateColumn, string strUpdateData)
		{
			try
			{
				DataTable table = dsELSATRA.Tables[TABLE_MEDIALIBRARY];
				DataRowCollection rows = table.Rows;

				DataRow row = null;

				foreach (DataRow r in rows)
				{
					string[] bits = System.Text.RegularExpressions.Regex.Split(r[strKeyField].ToString(), ":");

					if (bits[0].ToString() == strKeyData.ToString())
					{
						row = r;
						break;
					}
				}

				if (row != null)
				{
					row[strUpdateColumn] = strUpdateData;

					daMediaLibrary.Update(dsELSATRA.MediaLibrary);
				}
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.UpdateMediaLibraryList(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}

		/// <summary>
		/// Returns strReturnColumn from the first row of strTable whose strKeyField matches
		/// strKeyData on the text before the first colon of each, case-sensitive. For example, key
		/// PLAY:1 matches stored PLAY:0:2 on PLAY. It returns null when nothing matches or on
		/// error. A match whose return column is null gives an empty string, not null.
		/// </summary>
		public string GetFieldData(string strTable, string strReturnColumn, string strKeyData, string strKeyField)
		{
			try
			{
				// An unknown table name gives a null table here; the exception that follows is
				// logged and the method returns null.
				DataTable table				= dsELSATRA.Tables[strTable];
				DataColumnCollection columns	= table.Columns;
				DataRowCollection rows			= table.Rows;

				string[] strSplitKeyData = System.Text.RegularExpressions.Regex.Split(strKeyData, ":");

				try
				{
					foreach (DataRow r in rows)
					{
						string[] bits = System.Text.RegularExpressions.Regex.Split(r[strKeyField].ToString(), ":");

						if (bits[0].ToString() == strSplitKeyData[0].ToString())
						{
							return r[strReturnColumn].ToString();
						}
					}
				}
				catch (Exception ex)
				{
					Global.LogEntry.Write("Exception: " + ex);
				}
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetFieldData(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}

			return null;
		}

		/// <summary>
		/// Uses the same match as GetFieldData but collects the return column of every matching
		/// row, in table order.
		/// </summary>
		public List<string> GetFieldList(string strTable, string strReturnColumn, string strKeyData, string strKeyField)
		{
			List<string> strRows = new List<string>();

			try
			{
				DataTable table				= dsELSATRA.Tables[strTable];
				DataColumnCollection columns	= table.Columns;
				DataRowCollection rows			= table.Rows;

				string[] strSplitKeyData = System.Text.RegularExpressions.Regex.Split(strKeyData, ":");

				try
				{
					foreach (DataRow r in rows)
					{
						string[] bits = System.Text.RegularExpressions.Regex.Split(r[strKeyField].ToString(), ":");

						if (bits[0].ToString() == strSplitKeyData[0].ToString())
						{
							strRows.Add(r[strReturnColumn].ToString());
						}
					}

					// The list is returned from inside the inner try. An empty list means no row
					// matched, while an error during the scan discards the rows found so far and
					// the method returns null.
					return strRows;
				}
				catch (Exception ex)
				{
					Global.LogEntry.Write("Exception: " + ex);
				}
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetFieldData(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}

			return null;
		}

		/// <summary>
		/// Writes a ConnectionStructure into DeviceList. It adds a row when the DeviceID has none,
		/// and otherwise changes only the columns that differ. It saves and rebuilds
		/// Global.alDBDeviceList only if something changed. DeviceID 255, the value
		/// GetNextAvailDeviceID returns when no ID is free, is ignored.
		/// </summary>
		public void UpdateDeviceList(ConnectionStructure newCS)
		{
			if (newCS.DeviceID != 255)
			{
				try
				{
					DataTable dt = dsELSATRA.Tables[TABLE_DEVICELIST];
					DataColumnCollection columns = dt.Columns;

					DataRow dr;
					bool bDBUpdate = false;

					// Rows.Find searches by primary key, so DeviceID must be the table's key;
					// otherwise Find throws and the failure is logged.
					dr = dt.Rows.Find(newCS.DeviceID);

					if (dr == null)
					{
						// A new row gets only DeviceID here; the loop below copies in the other
						// columns, and adding the row already forces a save.
						dr = dsELSATRA.Tables[TABLE_DEVICELIST].NewRow();
						dr["DeviceID"] = newCS.DeviceID;
						dsELSATRA.Tables[TABLE_DEVICELIST].Rows.Add(dr);

						bDBUpdate = true;
					}

					foreach (DataColumn column in columns)
					{
						switch (column.ColumnName)
						{
						case "DeviceID":
							if (System.Convert.ToByte(dr[column.ColumnName]) != newCS.DeviceID)
							{
								dr[column.ColumnName] = newCS.DeviceID;
								bDBUpdate = true;
							}

							break;
						case "DeviceName":
							// Text columns are compared ignoring case, so a change in letter case
							// alone is not written. A null field in newCS throws here, and the
							// save is skipped.
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceName.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceName;
								bDBUpdate = true;
							}

							break;
						case "DeviceLocation":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceLocation.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceLocation;
								bDBUpdate = true;
							}

							break;
						case "DeviceDescription":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceDescription.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceDescription;
								bDBUpdate = true;
							}

							break;
						case "DeviceIP":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceIP.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceIP;
								bDBUpdate = true;
							}
							break;
						case "DeviceCapabilities":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceCapabilities.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceCapabilities;
								bDBUpdate = true;
							}

							break;
						case "DeviceType":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceType.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceType;
								bDBUpdate = true;
							}

							break;
						case "DeviceFriendlyname":
							if (dr[column.ColumnName].ToString().ToUpper() != newCS.DeviceFriendlyname.ToString().ToUpper())
							{
								dr[column.ColumnName] = newCS.DeviceFriendlyname;
								bDBUpdate = true;
							}

							break;
						}
					}

					if (bDBUpdate)
					{
						daDeviceList.Update(dsELSATRA.DeviceList);
						SetDeviceList();
					}
				}
				catch (Exception e)
				{
					Global.LogEntry.Write(String.Format("ELSATRADataConnection.UpdateDeviceList(): {0}", "FAILED"));
					Global.LogEntry.Write(e.ToString());
				}
			}
		}
		
		/// <summary>
		/// Returns the lowest DeviceID from 0 to Global.intMaxDevices that has no DeviceList row,
		/// or 255 when all are used or the lookup fails. With intMaxDevices 3 and IDs 0, 1 and 3
		/// present, Find(2) is null, so 2 is returned. With 0 to 3 all present, the loop ends at 4
		/// and 255 is returned.
		/// </summary>
		public byte GetNextAvailDeviceID()
		{
			try
			{
				DataTable dt = dsELSATRA.Tables[TABLE_DEVICELIST];
			
				DataRow dr;
				byte currID = 255;
	
				for (currID = 0; currID <= Global.intMaxDevices; currID++)
				{
					dr = dt.Rows.Find(currID);

					if (dr == null)
					{
						break;
					}
				}
			
				// 255 when every ID up to the licensed number of devices is taken
				return (currID <= Global.intMaxDevices) ? currID : (byte)255;
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetNextAvailDeviceID(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
			
			return 255;

		}
		
		/// <summary>
		/// Fills ps from the StatusCodes row whose StatusCode equals status, using the same
		/// copy-then-test scan as GetDeviceDetails. With no match, ps becomes a new
		/// ELSATRAProtocolStatus.
		/// </summary>
		public void GetStatusDetails(byte status, ref ELSATRAProtocolStatus ps)
		{
			try
			{
				DataColumnCollection columns = dsELSATRA.Tables[TABLE_STATUSCODES].Columns;
				DataRowCollection rows = dsELSATRA.Tables[TABLE_STATUSCODES].Rows;
				
				bool bFOUND = false;
				int i = 0;

				foreach (DataRow row in rows){
					int j = 0;
					
					foreach (DataColumn column in columns){
						
                    	switch (columns[j].ColumnName.ToString()) {
							case "StatusCode":
								ps.StatusCode = System.Convert.ToByte(rows[i][j]);
								break;
							case "StatusCodeName":
								ps.StatusCodeName = rows[i][j].ToString();
								break;
							case "StatusDescription":
								ps.StatusDescription = rows[i][j].ToString();
								break;
						}
						
						
                    	if ((columns[j].ColumnName == "StatusCode") && (System.Convert.ToByte(rows[i][j]) == status))
							bFOUND = true;
						j++;
                    }
					if (bFOUND) break;
					i++;
                }
				if (!bFOUND) ps = new ELSATRAProtocolStatus();
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetStatusDetails(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}
		
		/// <summary>
		/// Fills rs with the command and its request and response parameters from the first
		/// CommandList row whose strFieldName column matches strFieldData. The match uses the text
		/// before the first colon and ignores case, so play:3 matches a stored PLAY. With no match,
		/// rs becomes a new ProtocolStructure.
		/// </summary>
		public void GetCommandDetails(string strFieldName, string strFieldData, ref ProtocolStructure rs)
		{
			try
			{
				DataColumnCollection columns = dsELSATRA.Tables[TABLE_COMMANDLIST].Columns;
				DataRowCollection rows = dsELSATRA.Tables[TABLE_COMMANDLIST].Rows;
				
				bool bFOUND = false;
				string[] strSplitFieldData = System.Text.RegularExpressions.Regex.Split(strFieldData, ":");
				
				int i = 0;

				foreach (DataRow row in rows){
					int j = 0;

					foreach (DataColumn column in columns){
						
                    	switch (columns[j].ColumnName.ToString()) {
							case "Command":
								rs.Command = rows[i][j].ToString();
								break;
							case "RequestParameters":
								rs.RequestParams = rows[i][j].ToString();
								break;
							case "ResponseParameters":
								rs.ResponseParams = rows[i][j].ToString();
								break;
						}
						
                    	string[] strSplitRowData = System.Text.RegularExpressions.Regex.Split(rows[i][j].ToString(), ":");
						
                    	if ((columns[j].ColumnName == strFieldName) & (strSplitRowData[0].ToUpper() == strSplitFieldData[0].ToUpper()))
							bFOUND = true;
						j++;
                    }
					
					if (bFOUND) break;
					i++;
                }
				if (!bFOUND) rs = new ProtocolStructure();
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.GetCommandDetails(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}

		/// <summary>
		/// Prints the DataSet's table names and counts, then every row of strTable, to the console.
		/// Afterwards it saves DeviceList's pending changes through its adapter, whatever strTable
		/// was.
		/// </summary>
		public void DisplayList(string strTable)
		{
			try
			{
				DataTableCollection tables = dsELSATRA.Tables;
	
				foreach (DataTable table in tables)
				{
					Console.WriteLine("Found data table {0}", table.TableName);
				}
	
				Console.WriteLine("{0} tables in data set", dsELSATRA.Tables.Count);
				Console.WriteLine("{0} tables in data set", tables.Count);
				Console.WriteLine("{0} rows in " + strTable + " table", dsELSATRA.Tables[strTable].Rows.Count);
				Console.WriteLine("{0} columns in " + strTable + " table", dsELSATRA.Tables[strTable].Columns.Count);
				Console.WriteLine();
	
				DataColumnCollection columns = dsELSATRA.Tables[strTable].Columns;
				DataRowCollection rows = dsELSATRA.Tables[strTable].Rows;
				
				Int32 i = 0;
				
				foreach (DataRow row in rows){
					Console.WriteLine();
					Console.WriteLine("Row[{0}]: ", i);
					
					Int32 j = 0;
					
					foreach (DataColumn column in columns)
					{
						
						Console.WriteLine("    Column[{0}] ({1}) = {2}", j, columns[j].ColumnName.ToString(), rows[i][j].ToString());
						
						if (columns[j].ColumnName == "DeviceID" & rows[i][j].ToString() == "DEVHOST-PC")
						{
		                	rows[i][j] = "OU812";
						}
						
						j++;
					}
					
					i++;
				}

				Console.WriteLine();

				i = 0;

				// The second pass prints the rows again, so any cell changed in the first pass
				// shows its new value.
				foreach (DataRow row in rows){
					Console.WriteLine();
					Console.WriteLine("Row[{0}]: ", i);

					Int32 j = 0;

					foreach (DataColumn column in columns)
					{
						Console.WriteLine("    Column[{0}] ({1}) = {2}", j, columns[j].ColumnName.ToString(), rows[i][j].ToString());
						j++;
					}

					i++;
                }

				daDeviceList.Update(dsELSATRA.DeviceList);
			}
			catch (Exception e)
			{
				Global.LogEntry.Write(String.Format("ELSATRADataConnection.DisplayList(): {0}", "FAILED"));
				Global.LogEntry.Write(e.ToString());
			}
		}
	}
}
