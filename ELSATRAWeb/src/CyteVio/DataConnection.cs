/*
 * Reads lookup data from one static DataSet shared by every DataConnection instance; the name
 * constants index its tables. Nothing in this class fills the DataSet, so each method reads
 * whatever tables and rows it holds at call time. GetFieldData and GetColumnData read a single
 * value or a whole column from any named table. GetStatusDetails and GetCommandDetails copy one
 * matching row into a structure the caller passes by ref. DisplayList writes a table's contents to
 * the response display queue. GetFieldData and GetCommandDetails compare keys only on the text
 * before the first colon.
 */
using System;
using System.Data;
using System.Collections;
using System.Text.RegularExpressions;
using System.Data.SqlClient;

using CyteVio;

namespace CyteVio
{
    public class DataConnection
    {
        //Define the tables in our Dataset...
        public const string TABLE_DEVICELIST = "DeviceList";
        public const string TABLE_STATUSCODES = "StatusCodes";
        public const string TABLE_COMMANDLIST = "CommandList";
        public const string TABLE_MOBILEDEVICECOMMANDS = "iPhoneCommands";
        /// <summary>
        /// Static, so all DataConnection instances read the same tables.
        /// </summary>
        public static DataSet dsELSATRA = new DataSet();
        
        //Member functions: -------------------------------------------------------------------------------------------
        
        public DataConnection()
        {
        }

        /// <summary>
        /// Returns strColumn of the first row in strTable whose strKeyField matches strKeyData, as
        /// a string. It returns null when no row matches or when a lookup inside the loop throws.
        /// Only the text before the first colon on each side is compared, and case matters: key
        /// "42:abc" matches a field holding "42:xyz", and "42" matches "42:anything".
        /// </summary>
        public string GetFieldData(string strTable, string strColumn, string strKeyData, string strKeyField)
        {
            DataTable		dt = dsELSATRA.Tables[strTable];
            DataColumnCollection columns = dt.Columns;
            DataRowCollection rows = dt.Rows;
            ArrayList arrayRow = new ArrayList();
            string[] _strarrayData = Regex.Split(strKeyData, ":");
            object objReturnValue;

            try
            {
                // Search this datatable for the row holding our key...
                foreach(DataRow row in rows)
                {
                    // Splitting a value that has no colon gives a one-element array, so element 0
                    // always exists. An empty or DBNull cell gives [""].
                    String[] strarrayFieldData = Regex.Split(row[strKeyField].ToString(), ":");

                    if(strarrayFieldData[0].ToString() == _strarrayData[0].ToString())
                    {
                        // We found the row we are looking for within our table...
                        objReturnValue = row[strColumn];
                        return objReturnValue.ToString();
                    }               
                }
            }
            catch (Exception Excp)
            {
                // A missing column name, or any other failure in the loop, is logged and ends in
                // the null return rather than propagating.
                Global.LogEntry.Write(@"Exception: " + Excp);
            }

            // Return failed...
            return null;
        }
    
        /// <summary>
        /// Fills ps from the StatusCodes row whose StatusCode equals status. Every column of a row
        /// is copied into ps before that row is tested, and the search stops only after the inner
        /// loop ends, so ps ends up holding all fields of the matching row. Rows visited earlier
        /// also overwrite ps, which is why a miss replaces it with a fresh structure that carries
        /// only the requested code.
        /// </summary>
        public void GetStatusDetails(byte status, ref ELSATRAProtocolStatus ps)
        {
            // Get the list of Status codes from the Status codes table...
            DataColumnCollection columns = dsELSATRA.Tables[TABLE_STATUSCODES].Columns;
            DataRowCollection rows = dsELSATRA.Tables[TABLE_STATUSCODES].Rows;
            Boolean	bRowFound = false;
            int	rowPosition = 0;
            int columnPosition;

            foreach(DataRow dr in rows)
            {
                columnPosition = 0;
                foreach(DataColumn dc in columns)
                {
                    switch(columns[columnPosition].ColumnName)
                    {
                        //Get the status code part...
                        case "StatusCode":
                            // Convert.ToByte throws for a value outside 0 to 255 or for a DBNull
                            // cell, and nothing in this method catches it.
                            ps.StatusCode = System.Convert.ToByte(rows[rowPosition][columnPosition]);
                            break;
                        
                        //Get the status code name part...
                        case "StatusCodeName":
                            ps.StatusCodeName = rows[rowPosition][columnPosition].ToString();
                            break;

                        //Get the status description part...
                        case "StatusDescription":
                            ps.StatusDescription = rows[rowPosition][columnPosition].ToString();
                            break;

                        default:
                            break;
                    }

                    // Did we just find the row we were looking for?...
                    if(columns[columnPosition].ColumnName == "StatusCode" && System.Convert.ToByte(rows[rowPosition][columnPosition]) == status)
                    {
                        bRowFound = true;
                    }

                    columnPosition++;
                 }
                
                // Should we keep searching or not...?
                if(bRowFound == true)
                    break;

                rowPosition++;
            }

            // Did we find a status row...?
            if(bRowFound == false)
            {
                // Assign an empty status...
                ps = new ELSATRAProtocolStatus();
    
                // Return the status code...
                ps.StatusCode = status;
            }
        }

        /// <summary>
        /// Fills rs from the first CommandList row whose strFieldName column matches strFieldData,
        /// ignoring case and comparing only the text before the first colon: field data "get:1"
        /// matches a cell "GET:xyz". As in GetStatusDetails, each row's Command, RequestParameters
        /// and ResponseParameters are copied before the row is tested. A miss therefore resets rs
        /// to a new ProtocolStructure instead of leaving the last row's values.
        /// </summary>
        public void GetCommandDetails(string strFieldName, string strFieldData, ref ProtocolStructure rs)
        {            
            // Get the list of command params from the command list table...
            DataColumnCollection columns = dsELSATRA.Tables[TABLE_COMMANDLIST].Columns;
            DataRowCollection rows = dsELSATRA.Tables[TABLE_COMMANDLIST].Rows;
            Boolean	bRowFound = false;
            int rowPosition, columnPosition;
            String[] _strSubPartsARG = Regex.Split(strFieldData, ":");
            
            rowPosition = 0;
            foreach(DataRow dr in rows)
            {
                columnPosition = 0;
                foreach(DataColumn dc in columns)
                {
                    switch(columns[columnPosition].ColumnName)
                    {
                        //Get the command part...
                        case "Command":
                            rs.Command = rows[rowPosition][columnPosition].ToString();
                            break;
                        
                        //Get the request params part...
                        case "RequestParameters":
                            rs.RequestParams = rows[rowPosition][columnPosition].ToString();
                            break;

                        //Get the response params part...
                        case "ResponseParameters":
                            rs.ResponseParams = rows[rowPosition][columnPosition].ToString();
                            break;

                        default:
                            break;
                    }

                    // Every cell is split, not only the key column, because the test below runs
                    // for each column and checks the column name itself.
                    String[] strSubPartsDS = Regex.Split(rows[rowPosition][columnPosition].ToString(), ":");

                    // Did we just find the row we were looking for?...
                    if(columns[columnPosition].ColumnName == strFieldName & (strSubPartsDS[0].ToUpper() == _strSubPartsARG[0].ToUpper()))
                    {
                        bRowFound = true;
                    }

                    columnPosition++;
                 }
                
                // Should we keep searching or not...?
                if(bRowFound == true)
                    break;

                rowPosition++;
            }

            // Did we find a command row...?
            if(bRowFound == false)
            {
                // Assign an empty command...
                rs = new ProtocolStructure();
            }
        }

        /// <summary>
        /// Returns every value of one column of strTable in row order, as the cell objects
        /// themselves. The column is found by a name match that ignores case. A name that matches
        /// no column leaves startingPosition equal to the column count, one past the last index, so
        /// reading a row then throws. An empty table returns an empty list.
        /// </summary>
        public  ArrayList GetColumnData(string strTable, string strColumnName)
        {
            // Get the columns and rows of the requested table...
            DataColumnCollection columns = dsELSATRA.Tables[strTable].Columns;
            DataRowCollection rows = dsELSATRA.Tables[strTable].Rows;
            ArrayList tmpReturnList = new ArrayList();
            int startingPosition = 0;

            int rowCount = 0;
            foreach(DataColumn col in columns)
            {
                if(col.ColumnName.ToUpper() == strColumnName.ToUpper())
                    break;

                ++startingPosition;
            }

            for(rowCount=0; rowCount<rows.Count; rowCount++)
            {
                tmpReturnList.Add(rows[rowCount][startingPosition]);
            }

            return tmpReturnList;
        }

        /// <summary>
        /// Writes all table names, the table count, and the row and column counts of strTable to
        /// the response display queue. It then writes one "Row[r]:" line per row, each followed by
        /// indented "Column[c] (name) = value" lines. If strTable is not in the DataSet, the Tables
        /// lookup returns null and the count lines throw.
        /// </summary>
        public void DisplayList(string strTable)
        {
            DataTableCollection tables = dsELSATRA.Tables;

            foreach(DataTable table in tables)
            {
                Global.ResponseDisplayQueue.Add((@"Found data table " + table.TableName));
            }
            
            Global.ResponseDisplayQueue.Add((@"" + dsELSATRA.Tables.Count + " tables in data set"));
            Global.ResponseDisplayQueue.Add((@"" + tables.Count + " tables in data set"));
            Global.ResponseDisplayQueue.Add((@"" + dsELSATRA.Tables[strTable].Rows.Count + " rows in " + strTable + " table"));
            Global.ResponseDisplayQueue.Add((@"" + dsELSATRA.Tables[strTable].Columns.Count + " columns in " + strTable + " table"));
            Global.ResponseDisplayQueue.Add(("\r\n"));
        
            DataColumnCollection columns = dsELSATRA.Tables[strTable].Columns;
            DataRowCollection rows = dsELSATRA.Tables[strTable].Rows;
            int rowPosition = 0;
            int columnPosition;

            foreach(DataRow row in rows)
            {
                // Each row also writes an empty entry to the log, separate from the display queue.
                Global.LogEntry.Write(@"");
                Global.ResponseDisplayQueue.Add((@"Row[" + rowPosition + "]: "));

                columnPosition = 0;
                foreach(DataColumn column in columns)
                {
                    Global.ResponseDisplayQueue.Add((@"    Column[" + columnPosition + "] (" + columns[columnPosition].ColumnName + ") = " + rows[rowPosition][columnPosition].ToString()));
                    columnPosition++;
                 }
                 rowPosition++;
             }
             
             Global.ResponseDisplayQueue.Add(("\r\n"));
        }



    }
}
