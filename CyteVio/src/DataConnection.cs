using System;
using System.Data;
using System.Text.RegularExpressions;

namespace CyteVio
{
    /// <summary>
    /// Lookups in the server's data set, received with GET_DSET. Keys are compared only up to their
    /// first ':', so "PLAY_MEDIA_PATH:" finds the row whose key is "PLAY_MEDIA_PATH:".
    /// </summary>
    public class DataConnection
    {
        public const string TABLE_STATUSCODES = "StatusCodes";
        public const string TABLE_COMMANDLIST = "CommandList";
        public static DataSet dsELSATRA = new DataSet();

        public DataConnection()
        {
        }

        /// <summary>
        /// Returns strColumn of the first row of strTable whose strKeyField matches strKeyData, or
        /// null when there is none.
        /// </summary>
        public string GetFieldData(string strTable, string strColumn, string strKeyData, string strKeyField)
        {
            string[] strarrayKeyData = Regex.Split(strKeyData, ":");

            try
            {
                foreach (DataRow row in dsELSATRA.Tables[strTable].Rows)
                {
                    string[] strarrayFieldData = Regex.Split(row[strKeyField].ToString(), ":");

                    if (strarrayFieldData[0] == strarrayKeyData[0])
                    {
                        return row[strColumn].ToString();
                    }
                }
            }
            catch (Exception Excp)
            {
                Application.LogEntry.Write(@"DataConnection.GetFieldData(): Exception: " + Excp);
            }

            return null;
        }

        /// <summary>
        /// Fills ps from the StatusCodes row of this status; without one, ps holds only the code.
        /// </summary>
        public void GetStatusDetails(byte status, ref ELSATRAProtocolStatus ps)
        {
            foreach (DataRow row in dsELSATRA.Tables[TABLE_STATUSCODES].Rows)
            {
                if (Convert.ToByte(row["StatusCode"]) == status)
                {
                    ps.StatusCode = status;
                    ps.StatusCodeName = row["StatusCodeName"].ToString();
                    ps.StatusDescription = row["StatusDescription"].ToString();
                    return;
                }
            }

            ps = new ELSATRAProtocolStatus();
            ps.StatusCode = status;
        }

        /// <summary>
        /// Fills rs from the CommandList row whose strFieldName column matches strFieldData (case
        /// ignored); without one, rs is reset to "??" values.
        /// </summary>
        public void GetCommandDetails(string strFieldName, string strFieldData, ref ProtocolStructure rs)
        {
            string strKey = Regex.Split(strFieldData, ":")[0].ToUpper();

            foreach (DataRow row in dsELSATRA.Tables[TABLE_COMMANDLIST].Rows)
            {
                if (Regex.Split(row[strFieldName].ToString(), ":")[0].ToUpper() == strKey)
                {
                    rs.Command = row["Command"].ToString();
                    rs.RequestParams = row["RequestParameters"].ToString();
                    rs.ResponseParams = row["ResponseParameters"].ToString();
                    return;
                }
            }

            rs = new ProtocolStructure();
        }
    }
}
