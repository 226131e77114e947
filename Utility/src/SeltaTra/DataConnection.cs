/*
 * Keeps one in-memory copy of five database tables in a static typed dataset and offers lookups
 * and updates on it. The constructor fills every table through its table adapter. The lookup
 * methods then scan rows in memory and copy a matching row into a caller-supplied structure. The
 * update methods change rows in the dataset and push the DeviceList or MediaLibrary table back
 * through its adapter. Because the dataset and adapters are static, every instance shares the same
 * data, and changes made through one instance are seen by all. Each method catches its own
 * exceptions and writes them to Global.LogEntry instead of passing them to the caller.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SeltaTra
{
    public class DataConnection
    {
        #region Constants

        /// <summary>
        /// These names index dsELSATRA.Tables, so each must match a table name in the dataset
        /// exactly.
        /// </summary>
        public const string TABLE_DEVICELIST = "DeviceList";
        public const string TABLE_STATUSCODES = "StatusCodes";
        public const string TABLE_COMMANDLIST = "CommandList";
        public const string TABLE_MEDIALIBRARY = "MediaLibrary";
        public const string TABLE_iPHONECOMMANDS = "iPhoneCommands";
        #endregion Constants

        #region Member Variables
        /// <summary>
        /// Checked by the constructor: while this is false, each new instance reloads the tables.
        /// </summary>
        static bool DB_UPDATE = false;

        /// <summary>
        /// Static, so all DataConnection objects read and write the same dataset; the adapters
        /// below carry data between it and the database.
        /// </summary>
        public static AVBOXSQLDataSet dsELSATRA = new AVBOXSQLDataSet();
        static AVBOXSQLDataSetTableAdapters.DeviceListTableAdapter daDeviceList = new AVBOXSQLDataSetTableAdapters.DeviceListTableAdapter();
        static AVBOXSQLDataSetTableAdapters.StatusCodesTableAdapter daStatusCodes = new AVBOXSQLDataSetTableAdapters.StatusCodesTableAdapter();
        static AVBOXSQLDataSetTableAdapters.CommandListTableAdapter daCommandList = new AVBOXSQLDataSetTableAdapters.CommandListTableAdapter();
        static AVBOXSQLDataSetTableAdapters.MediaLibraryTableAdapter daMediaLibrary = new AVBOXSQLDataSetTableAdapters.MediaLibraryTableAdapter();
        static AVBOXSQLDataSetTableAdapters.iPhoneCommandsTableAdapter daiPhoneCommands = new AVBOXSQLDataSetTableAdapters.iPhoneCommandsTableAdapter();
        #endregion Member Variables

        /// <summary>
        /// Filling runs on every construction, against the same shared dataset. If a fill throws,
        /// the tables filled before it keep their new data and the rest stay as they were. The
        /// exception is logged and the object is still created.
        /// </summary>
        public DataConnection()
        {
            try
            {
                if (DB_UPDATE == false)
                {
                    // Turned off before the fills so that loaded rows which break keys or
                    // relations in the dataset schema don't abort loading. It is never turned back
                    // on in this class.
                    dsELSATRA.EnforceConstraints = false;

                    //Fill sql DataSet tables - SQL Table Names
                    daDeviceList.Fill(dsELSATRA.DeviceList);
                    daStatusCodes.Fill(dsELSATRA.StatusCodes);
                    daCommandList.Fill(dsELSATRA.CommandList);
                    daMediaLibrary.Fill(dsELSATRA.MediaLibrary);
                    daiPhoneCommands.Fill(dsELSATRA.iPhoneCommands);

                    Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "DataConnection", "Database loaded successfully"));
                }
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "DataConnection", "FAILED to load DB (DB may not be blank)"));
                Global.LogEntry.Write(e.ToString());
            }

        }
        /// <summary>
        /// Marks every row of the named table deleted. Only deletions in DeviceList and StatusCodes
        /// are written to the database, row by row. For any other table the rows are only marked
        /// deleted in memory; for example, ClearTableData(TABLE_COMMANDLIST) leaves the database's
        /// CommandList untouched. An unknown table name makes Tables[strTable] null, so the Rows
        /// access before the try throws to the caller instead of being logged.
        /// </summary>
        public void ClearTableData(string strTable)
        {
            DataRowCollection drc = dsELSATRA.Tables[strTable].Rows;
            try
            {
                // The rows are copied first: each written deletion leaves drc.
                DataRow[] rowsCopy = new DataRow[drc.Count];
                drc.CopyTo(rowsCopy, 0);
                foreach (DataRow dr in rowsCopy)
                {
                    dr.Delete();
                    // Each row is written right after its deletion, so a failure partway stops the
                    // loop with earlier rows already gone from the database and later ones
                    // untouched.
                    if (strTable == TABLE_DEVICELIST)
                        daDeviceList.Update(dr);
                    else if (strTable == TABLE_STATUSCODES)
                        daStatusCodes.Update(dr);
                }
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetDeviceDetails", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Scans DeviceList in table order. For each row it first copies the columns into cs, then
        /// checks whether the strFieldName column matches strFieldData. The loop stops after the
        /// first matching row, so cs ends up holding that row. DeviceID is compared as a number,
        /// other fields as text ignoring case. Example: ("DeviceName", "kitchen") matches a row
        /// named "Kitchen" and fills cs from it, but leaves DeviceRegistered false.
        /// </summary>
        public void GetDeviceDetails(string strFieldName, string strFieldData, ref ConnectionStructure cs)
        {
            DataColumnCollection dcc = dsELSATRA.Tables[TABLE_DEVICELIST].Columns;
            DataRowCollection drc = dsELSATRA.Tables[TABLE_DEVICELIST].Rows;
            bool bFoundData = false;
            int rows = 0;
            int cols;

            try
            {
                foreach (DataRow dr in drc)
                {
                    cols = 0;
                    foreach (DataColumn dc in dcc)
                    {
                        // rows and cols are advanced in step with the two foreach loops, so
                        // drc[rows][cols] reads the current row's current cell.
                        switch (dcc[cols].ColumnName)
                        {
                            case "DeviceID":
                                cs.DeviceID = Convert.ToByte(drc[rows][cols]);
                                break;
                            case "DeviceName":
                                cs.DeviceName = drc[rows][cols].ToString();
                                break;
                            case "DeviceLocation":
                                cs.DeviceLocation = drc[rows][cols].ToString();
                                break;
                            case "DeviceDescription":
                                cs.DeviceDescription = drc[rows][cols].ToString();
                                break;
                            case "DeviceIP":
                                cs.DeviceIP = drc[rows][cols].ToString();
                                break;
                            case "DeviceCapabilities":
                                cs.DeviceCapabilities = drc[rows][cols].ToString();
                                break;
                            case "DeviceType":
                                cs.DeviceType = drc[rows][cols].ToString();
                                break;
                            case "DeviceFriendlyname":
                                cs.DeviceFriendlyname = drc[rows][cols].ToString();
                                break;
                        }
                        if (dcc[cols].ColumnName == strFieldName)
                        {
                            if (strFieldName == "DeviceID")
                            {
                                // strFieldData must parse as a byte (0 to 255). Anything else
                                // throws, and the catch leaves cs holding the columns copied from
                                // the row being scanned at that moment.
                                if (Convert.ToByte(drc[rows][cols]) == Convert.ToByte(strFieldData))
                                {
                                    bFoundData = true;
                                    cs.DeviceRegistered = true;
                                }
                            }
                            else if (drc[rows][cols].ToString().ToUpper() == strFieldData.ToUpper())
                            {
                                bFoundData = true;
                            }
                        }
                        cols++;
                    }
                    // rows advances only when the row didn't match, so it stays equal to the index
                    // of the current row.
                    if (bFoundData == true)
                        break;
                    else
                        rows++;
                }
                // Also reached for an empty table. The caller's structure is replaced by defaults
                // (DeviceID 255, most text "??"), so its earlier values are lost.
                if (bFoundData == false)
                    cs = new ConnectionStructure();
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetDeviceDetails", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Finds the first DeviceList row whose strKeyField value, cut at its first ':', equals
        /// strKeyData exactly and with case mattering. It sets one column in that row and writes
        /// the whole DeviceList table back. Example: a key cell "12:A" matches strKeyData "12" but
        /// not "12:A", since strKeyData itself is not cut. No match changes nothing and logs
        /// nothing. A bad column name or a value the column can't hold is caught and logged. Since
        /// the whole table is written, other pending DeviceList changes are saved at the same time.
        /// </summary>
        public void UpdateDeviceList(string strKeyField, string strKeyData, string strUpdateColumn, string strUpdateData)
        {
            try
            {
                DataTable dt = dsELSATRA.Tables[TABLE_DEVICELIST];
                DataRowCollection drc = dt.Rows;
                DataRow dr = null;
                string[] subs;
                foreach (DataRow drow in drc)
                {
                    subs = Regex.Split(drow[strKeyField].ToString(), ":");
                    if (subs[0].ToString() == strKeyData.ToString())
                    {//"Row found!";
                        dr = drow;
                        break;
                    }
                }

                if (dr != null)
                {//"Row updated!";
                    dr[strUpdateColumn] = strUpdateData;
                    daDeviceList.Update(dsELSATRA.DeviceList);
                }
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "UpdateDeviceList", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Same search and single-column update as the string overload of UpdateDeviceList, but on
        /// MediaLibrary. It writes that table back and logs the column and value on success.
        /// </summary>
        public void UpdateMediaLibraryList(string strKeyField, string strKeyData, string strUpdateColumn, string strUpdateData)
        {
            try
            {
                DataTable dt = dsELSATRA.Tables[TABLE_MEDIALIBRARY];
                DataRowCollection drc = dt.Rows;
                DataRow dr = null;
                string[] subs;
                foreach (DataRow drow in drc)
                {
                    subs = Regex.Split(drow[strKeyField].ToString(), ":");
                    if (subs[0].ToString() == strKeyData.ToString())
                    {//"Row found!";
                        dr = drow;
                        break;
                    }
                }

                if (dr != null)
                {
                    dr[strUpdateColumn] = strUpdateData;
                    daMediaLibrary.Update(dsELSATRA.MediaLibrary);
                    Global.LogEntry.Write(string.Format("{0}.{1}(): Col {2}, Field {3}, {4}", "ELSATRADataConnection", "UpdateMediaLibraryList", strUpdateColumn, strUpdateData, "Success"));
                }
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "UpdateMediaLibraryList", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Returns strReturnColumn from the first row of strTable whose strKeyField value matches
        /// strKeyData, with both cut at their first ':'. For example, "Play:5" matches a row keyed
        /// "Play" or "Play:1". The comparison is exact and case-sensitive. Returns null when
        /// nothing matches, when the table name is unknown or when a column name is wrong, so
        /// callers need to check for null. A DBNull cell in the return column comes back as an
        /// empty string, not null.
        /// </summary>
        public string GetFieldData(string strTable, string strReturnColumn, string strKeyData, string strKeyField)
        {
            try
            {
                DataTable dt = dsELSATRA.Tables[strTable];
                DataRowCollection drc = dt.Rows;
                string[] snKey, snSearch;

                snKey = Regex.Split(strKeyData, ":");
                // The inner catch handles failures while scanning rows, such as a missing column,
                // and the outer one handles failures reaching the table. Both log the exception
                // and fall through to return null.
                try
                {
                    foreach (DataRow drow in drc)
                    {
                        snSearch = Regex.Split(drow[strKeyField].ToString(), ":");
                        if (snSearch[0] == snKey[0])
                        {//"Key found!";
                            return drow[strReturnColumn].ToString();
                        }
                    }
                }
                catch (Exception err)
                {
                    Global.LogEntry.Write("Exception: " + err);
                }

            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetFieldData", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Inserts or updates the DeviceList row for newCS and writes the table back only when
        /// something changed. A device counts as new when no row has its DeviceID or when it still
        /// carries 255. It then gets the lowest free ID, which is written into newCS itself, so the
        /// caller sees the number assigned. Text fields are compared ignoring case, so a change of
        /// letter case alone, such as "kitchen" to "Kitchen", is not saved. Rows.Find looks up by
        /// the table's primary key, which this code takes to be DeviceID.
        /// </summary>
        public void UpdateDeviceList(ConnectionStructure newCS)
        {
            try
            {
                DataTable dt = dsELSATRA.Tables[TABLE_DEVICELIST];
                DataColumnCollection dcc = dt.Columns;
                DataRow dr;
                bool bChangeFound = false, bNewDevice = false;

                //Get DeviceID of this device, if any
                dr = dt.Rows.Find(newCS.DeviceID);
                //if Device DOESN'T exist or DeviceID is the BAD Value create a new one using the next available ID
                if (dr == null || newCS.DeviceID == 255)
                {
                    newCS.DeviceID = GetNextAvailDeviceID();
                    dr = dsELSATRA.Tables[TABLE_DEVICELIST].NewRow();
                    dr["DeviceID"] = newCS.DeviceID;
                    dsELSATRA.Tables[TABLE_DEVICELIST].Rows.Add(dr);
                    bNewDevice = true;
                    bChangeFound = true;
                }
                // On a new row the other columns start as DBNull, which ToString turns into "". So
                // every non-empty field of newCS counts as a change and is copied in, while an
                // empty DeviceFriendlyname leaves its cell DBNull.
                foreach (DataColumn dcCol in dcc)
                {
                    switch (dcCol.ColumnName)
                    {
                        case "DeviceID":
                            if (Convert.ToByte(dr[dcCol.ColumnName]) != newCS.DeviceID)
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceID;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceName":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceName.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceName;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceLocation":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceLocation.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceLocation;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceDescription":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceDescription.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceDescription;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceIP":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceIP.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceIP;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceCapabilities":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceCapabilities.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceCapabilities;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceType":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceType.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceType;
                                bChangeFound = true;
                            }
                            break;

                        case "DeviceFriendlyname":
                            if (dr[dcCol.ColumnName].ToString().ToUpper() != newCS.DeviceFriendlyname.ToUpper())
                            {
                                dr[dcCol.ColumnName] = newCS.DeviceFriendlyname;
                                bChangeFound = true;
                            }
                            break;

                    }
                }
                // Skipping the write when nothing differs avoids a database round trip for an
                // unchanged device.
                if (bChangeFound == true)
                {
                    daDeviceList.Update(dsELSATRA.DeviceList);
                }
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "UpdateDeviceList", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Returns the lowest DeviceID from 0 to 24 that has no row; with IDs 0, 1 and 3 in the
        /// table it returns 2. If all 25 are taken, the loop ends at 25 and returns that. On an
        /// exception, such as DeviceList having no primary key, it returns 255, the same value
        /// UpdateDeviceList treats as "no ID".
        /// </summary>
        public byte GetNextAvailDeviceID()
        {
            try
            {
                DataTable dt = dsELSATRA.Tables[TABLE_DEVICELIST];
                DataRow dr;
                byte bDeviceID = 0;

                for (bDeviceID = 0; bDeviceID < SeltaTra.Global.MAX_DEVICES; bDeviceID++)
                {
                    dr = dt.Rows.Find(bDeviceID);
                    if (dr == null)
                        break;
                }
                return bDeviceID;
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetNextAvailDeviceID", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
            return 255;
        }

        /// <summary>
        /// Works like GetDeviceDetails on StatusCodes. Each row is copied into ps before its
        /// StatusCode is compared with status, and the scan stops at the first match, so ps holds
        /// that row. Example: status 7 with rows for 0, 3 and 7 leaves ps filled from the third
        /// row. No match, or an empty table, replaces ps with a new ELSATRAProtocolStatus whose
        /// StatusCode is 0 and whose name and description are empty.
        /// </summary>
        public void GetStatusDetails(byte status, ref ELSATRAProtocolStatus ps)
        {
            try
            {
                DataColumnCollection dcc = dsELSATRA.Tables[TABLE_STATUSCODES].Columns;
                DataRowCollection drc = dsELSATRA.Tables[TABLE_STATUSCODES].Rows;
                bool bFoundStatus = false;
                int rows = 0;
                int cols;

                foreach (DataRow dr in drc)
                {
                    cols = 0;
                    foreach (DataColumn dc in dcc)
                    {
                        switch (dcc[cols].ColumnName)
                        {
                            case "StatusCode":
                                ps.StatusCode = Convert.ToByte(drc[rows][cols]);
                                break;
                            case "StatusCodeName":
                                ps.StatusCodeName = drc[rows][cols].ToString();
                                break;
                            case "StatusDescription":
                                ps.StatusDescription = drc[rows][cols].ToString();
                                break;
                        }
                        // A StatusCode cell that can't convert to a byte throws, and the catch
                        // leaves ps holding the columns copied so far.
                        if (dcc[cols].ColumnName == "StatusCode" && Convert.ToByte(drc[rows][cols]) == status)
                        {
                            bFoundStatus = true;
                        }
                        cols++;
                    }
                    if (bFoundStatus == true)
                        break;
                    else
                        rows++;
                }
                if (bFoundStatus == false)
                    ps = new ELSATRAProtocolStatus();
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetStatusDetails", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Finds the first CommandList row whose strFieldName column matches strFieldData and
        /// copies its Command and parameter columns into rs. Only the text before the first ':' is
        /// compared on both sides, ignoring case. Example: ("Command", "volume:20") matches a row
        /// whose Command is "VOLUME" or "Volume:x". No match resets rs to a new ProtocolStructure
        /// with "??" fields.
        /// </summary>
        public void GetCommandDetails(string strFieldName, string strFieldData, ref ProtocolStructure rs)
        {
            try
            {
                DataColumnCollection dcc = dsELSATRA.Tables[TABLE_COMMANDLIST].Columns;
                DataRowCollection drc = dsELSATRA.Tables[TABLE_COMMANDLIST].Rows;
                bool bFoundData = false;
                string[] strSubs = Regex.Split(strFieldData, ":");

                int rows = 0;
                int cols;
                string[] subs;

                foreach (DataRow dr in drc)
                {
                    cols = 0;
                    foreach (DataColumn dc in dcc)
                    {
                        switch (dcc[cols].ColumnName)
                        {
                            case "Command":
                                rs.Command = drc[rows][cols].ToString();
                                break;
                            case "RequestParameters":
                                rs.RequestParams = drc[rows][cols].ToString();
                                break;
                            case "ResponseParameters":
                                rs.ResponseParams = drc[rows][cols].ToString();
                                break;
                        }
                        // Every cell is split, not only the searched one. The single & evaluates
                        // both sides, but a match counts only in the column named strFieldName.
                        subs = Regex.Split(drc[rows][cols].ToString(), ":");
                        if (dcc[cols].ColumnName == strFieldName & subs[0].ToUpper() == strSubs[0].ToUpper())
                        {
                            bFoundData = true;
                        }
                        cols++;
                    }
                    if (bFoundData == true)
                        break;
                    else
                        rows++;
                }
                if (bFoundData == false)
                    rs = new ProtocolStructure();
            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "GetCommandDetails", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }

        /// <summary>
        /// Console diagnostic that prints the dataset's table names and counts, then every row and
        /// column of strTable twice. During the first pass it rewrites any DeviceID cell whose text
        /// is "WORKSTATION-PC", and the second pass shows the result. Whatever strTable is, it ends
        /// by writing DeviceList back to the database, so pending DeviceList edits made anywhere
        /// are saved by this call.
        /// </summary>
        public void DisplayList(string strTable)
        {
            try
            {
                DataTableCollection tcol = dsELSATRA.Tables;
                foreach (DataTable t in tcol)
                {
                    Console.WriteLine("Found data table {0}", t.TableName);
                }
                Console.WriteLine("{0} tables in data set", dsELSATRA.Tables.Count);
                Console.WriteLine("{0} tables in data set", tcol.Count);
                Console.WriteLine("{0} rows in " + strTable + " table", dsELSATRA.Tables[strTable].Rows.Count);
                Console.WriteLine("{0} columns in " + strTable + " table", dsELSATRA.Tables[strTable].Columns.Count);
                Console.WriteLine();

                DataColumnCollection dcc = dsELSATRA.Tables[strTable].Columns;
                DataRowCollection drc = dsELSATRA.Tables[strTable].Rows;

                int i = 0;
                int j;
                foreach (DataRow dr in drc)
                {

                    Console.WriteLine();
                    Console.WriteLine("Row[{0}]: ", i);
                    j = 0;
                    foreach (DataColumn dc in dcc)
                    {
                        Console.WriteLine("    Column[{0}] ({1}) = {2}", j, dcc[j].ColumnName, drc[i][j].ToString());
                        if (dcc[j].ColumnName == "DeviceID" & drc[i][j].ToString() == "WORKSTATION-PC")
                        {
                            drc[i][j] = "OU812";
                        }
                        j++;
                    }
                    i++;
                }

                Console.WriteLine();
                i = 0;
                foreach (DataRow dr in drc)
                {

                    Console.WriteLine();
                    Console.WriteLine("Row[{0}]: ", i);
                    j = 0;
                    foreach (DataColumn dc in dcc)
                    {
                        Console.WriteLine("    Column[{0}] ({1}) = {2}", j, dcc[j].ColumnName, drc[i][j].ToString());
                        j++;
                    }
                    i++;
                }
                daDeviceList.Update(dsELSATRA.DeviceList);

            }
            catch (Exception e)
            {
                Global.LogEntry.Write(string.Format("{0}.{1}(): {2}", "ELSATRADataConnection", "DisplayList", "FAILED"));
                Global.LogEntry.Write(e.ToString());
            }
        }
    }
}
