/*
 * Decides whether one incoming slash-delimited transaction is acceptable, builds error replies,
 * and computes the checksum both sides use. GetProtocolStatusCode runs a fixed chain of checks and
 * returns the status byte of the first check that fails, so the order of the chain decides which
 * error a malformed message reports. The chain reads fields of a TransactionStructure that must
 * already be filled in, for example by TransactionStructure.transactionDeConstructor. It also
 * reads the shared active connection list of AVBOXTCPServer.TCPConnection, the Global.DBlink
 * database and the Global product limits. ProcessError turns a status byte into a reply with an
 * appended checksum and sends it on the request's connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Text.RegularExpressions;

namespace EvreTor
{
    public class ELSATRAProtocolStatus
    {
        /// <summary>
        /// Status bytes returned by GetProtocolStatusCode. ProcessError writes them as two-digit
        /// numbers, so 6 goes out as "06", and asks the database for each one's name and
        /// description.
        /// </summary>
        public const byte STATUS_SUCCESS = 0;
        public const byte STATUS_LENGTH_ERR = 1;
        public const byte STATUS_CHARACTER_ERR = 2;
        public const byte STATUS_CHECKSUM_ERR = 3;
        public const byte STATUS_DEVICE_UNK = 4;
        public const byte STATUS_DEVICE_ERR = 5;
        public const byte STATUS_PARAMETER_ERR = 6;
        public const byte STATUS_INVALID_MEDIA_NAME = 7;
        public const byte STATUS_DEVICE_MAXED = 8;
        public const byte STATUS_REQUEST_INVALID = 9;
        public const byte STATUS_REQUEST_UNK = 10;
        public const byte STATUS_REQUEST_PARAM = 11;
        public const byte PROTOCOL_SEND_FAILURE = 12;
        public const byte STATUS_DEVICECONFLICT = 13;
        public const byte STATUS_INVALID_SEQUENCE = 14;
        public const byte STATUS_PASSCODE = 16;
        public const byte STATUS_CONTENT_ERR = 17;
        public const byte STATUS_NETWORK_ERR = 18;
        public const byte STATUS_CONNECTION_ERR = 19;
        public const byte STATUS_STANDBY_ERR = 20;
        public const byte STATUS_MEDIA_CENTER_ERR = 21;
        public const byte STATUS_PRODUCT_EXPIRATION_ERR = 22;
        public const byte STATUS_PRODUCT_DEVICE_LIMIT_ERR = 23;
        public const byte STATUS_PRODUCT_USER_LIMIT_ERR = 24;
        /// <summary>
        /// Returned by GetProtocolStatusCode when a check throws past its own handling.
        /// ProcessError also uses this name as the fallback when the database has no entry for a
        /// status.
        /// </summary>
        public const byte STATUS_UNKNOWN_ERR = 255;

        /// <summary>
        /// Termination flag written as the last colon field of a reply; ProcessError always sends
        /// TERM_END.
        /// </summary>
        public const byte TERM_END = 0;
        public const byte TERM_MORE = 1;
        public const byte TERM_CONT = 2;

        /// <summary>
        /// Filled by Global.DBlink.GetStatusDetails. ProcessError compares it with the requested
        /// status to tell whether the lookup found an entry.
        /// </summary>
        private byte statusCode;
        public byte StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        private string statusCodeName = "";
        public string StatusCodeName
        {
            get { return statusCodeName; }
            set { statusCodeName = value; }
        }

        private string statusDescription = "";
        public string StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }

		public ELSATRAProtocolStatus()
        {
            
        }

        /// <summary>
        /// Returns STATUS_SUCCESS only when every check passes. Otherwise the first failing check
        /// in the else-if chain sets the result and no later check runs. The device and limit
        /// checks read transStruct.DeviceToID, Message and MsgParams, so those fields must be
        /// parsed before this is called. Any exception inside the chain is logged and reported as
        /// STATUS_UNKNOWN_ERR.
        /// </summary>
        public static byte GetProtocolStatusCode(ref string strTransaction, ref TransactionStructure transStruct)
        {
            Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.GetProtocolStatusCode(): {0}", "Entered"));
            byte byResponseStatus = STATUS_SUCCESS;
            // The leading slash yields an empty first element, so "/12/05/VOL:4:" splits into four
            // parts ("", "12", "05", "VOL:4:"). Four is the fewest parts the parameter check below
            // accepts.
            string[] strIndividualMessageParts = Regex.Split(strTransaction, "/");

            try
            {
                if (strTransaction.Length > 1024)
                {
                    byResponseStatus = STATUS_LENGTH_ERR;
                }
                else if (strIndividualMessageParts.Length < 4)
                {
                    byResponseStatus = STATUS_PARAMETER_ERR;
                }
                else if (!verifyChecksum(strTransaction, ref transStruct))
                {
                    byResponseStatus = STATUS_CHECKSUM_ERR;
                }
                else if (!checkForValidDeviceID(transStruct.DeviceToID))
                {
                    byResponseStatus = STATUS_DEVICE_UNK;
                }
                else if (!checkForActiveDevice(transStruct.DeviceToID))
                {
                    byResponseStatus = STATUS_DEVICE_ERR;
                }
                else if (!verifySequence(strTransaction))
                {
                    byResponseStatus = STATUS_INVALID_SEQUENCE;
                }
                else if (!checkForValidRequest(transStruct.Message))
                {
                    byResponseStatus = STATUS_REQUEST_UNK;
                }
                else if (!checkForValidRequestParameters(ref transStruct))
                {
                    byResponseStatus = STATUS_REQUEST_PARAM;
                }
                else if (!checkForRequestSupportByDevice(ref transStruct))
                {
                    byResponseStatus = STATUS_REQUEST_INVALID;
                }
                else if (!checkForMCControl(transStruct.Message))
                {
                    byResponseStatus = STATUS_MEDIA_CENTER_ERR;
                }
                else if (!checkForDeviceConflict(transStruct.DeviceToID))
                {
                    byResponseStatus = STATUS_DEVICECONFLICT;
                }
                else if (!checkForProductExpiration(transStruct.DeviceToID))
                {
                    byResponseStatus = STATUS_PRODUCT_EXPIRATION_ERR;
                }
                else if (transStruct.Message.ToUpper() == "CONNECT" || transStruct.Message.ToUpper() == "REGISTER" || transStruct.Message.ToUpper() == "GET_DSET")
                {
                    // Only CONNECT, REGISTER and GET_DSET, compared case-insensitively, are
                    // counted against the licensed device and user limits. The device limit is
                    // checked first and may remove the requester's connection from the active
                    // list.
                    if (!checkForDeviceLimit(transStruct))
                    {
                        byResponseStatus = STATUS_PRODUCT_DEVICE_LIMIT_ERR;   
                    }
                    else if (!checkForUserLimit(transStruct))
                    {
                        byResponseStatus = STATUS_PRODUCT_USER_LIMIT_ERR;   
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.GetProtocolStatusCode(): {0}", "FAILED"));
                Global.LogEntry.Write(ex.ToString());
                return STATUS_UNKNOWN_ERR;
            }

            return byResponseStatus;
        }

        /// <summary>
        /// Adds each character code and keeps the running sum modulo 100, so the result is always 0
        /// to 99. For "/1/" the sum goes 47, 96, 143 and ends as 43. An empty string gives 0.
        /// </summary>
        public static int GenerateChecksum(string strTransaction)
        {
            Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.GenerateChecksum(): {0}", "Entered"));
            int afterModulo = 0;
            try
            {
                for (int i = 0; i < strTransaction.Length; i++)
                {
                    afterModulo += Convert.ToByte(strTransaction[i]);
                    afterModulo = afterModulo % 100;   
                }
            }
            catch (Exception Ex)
            {
                // A character above code 255 makes Convert.ToByte throw. The exception is logged
                // and the partial sum reached so far is returned.
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.GenerateChecksum(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
            }

            return afterModulo;
        }

        /// <summary>
        /// Sends an error reply for a rejected request on the connection stored in
        /// tsRequest.Connector, then blocks the calling thread for 500 milliseconds. Failures in
        /// the lookup, formatting or sending are logged and not rethrown.
        /// </summary>
        public static void ProcessError(ref string request, ref TransactionStructure tsRequest, byte status)
        {
            Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.ProcessError(): {0}", "Entered"));
            try
            {
                ELSATRAProtocolStatus transactionStatus = new ELSATRAProtocolStatus();
                Global.DBlink.GetStatusDetails(status, ref transactionStatus);

                // When the database lookup did not set a matching code, the reply falls back to
                // the request's message text as the description and STATUS_UNKNOWN_ERR as the
                // name. It still keeps the real status number.
                if (!status.Equals(transactionStatus.StatusCode))
                {
                    transactionStatus.StatusDescription = tsRequest.Message;
                    transactionStatus.StatusCode = status;
                    transactionStatus.StatusCodeName = "STATUS_UNKNOWN_ERR";
                }
                // For DeviceToID "12", Sequence "05" and status 6 this gives
                // "/12/05/06:description:name:0:". The checksum is computed over exactly this text
                // and appended after one more slash, matching the way verifyChecksum drops
                // everything from the last slash before recomputing.
                string strResponse = string.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsRequest.DeviceToID, tsRequest.Sequence, string.Format("{0:00}", status), transactionStatus.StatusDescription, transactionStatus.StatusCodeName, TERM_END);

                strResponse += string.Format("/{0}", GenerateChecksum(strResponse).ToString());

                AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsRequest.Connector);

                Thread.Sleep(500);
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.ProcessError(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
            }
            
        }

        /// <summary>
        /// Returns true without comparing when the parser found no checksum. Otherwise it
        /// recomputes the checksum of everything before the last slash and compares it with the
        /// fifth slash-delimited field. For "/12/05/VOL:4:/57" that is
        /// GenerateChecksum("/12/05/VOL:4:") against 57. A checksum field that is missing,
        /// non-numeric or above 255 throws and yields false.
        /// </summary>
        private static bool verifyChecksum(string strMessage, ref TransactionStructure tsMessage)
        {
            bool reply = true;
            string[] strIndividualMessageParts = Regex.Split(strMessage, "/");

            try
            {
                if (tsMessage.Checksum != "")
                {
                    String modifiedMessage = strMessage.Substring(0, strMessage.LastIndexOf("/"));
                    if (Convert.ToByte(GenerateChecksum(modifiedMessage)) != Convert.ToByte(strIndividualMessageParts[4]))
                    {
                        reply = false;
                    }
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.verifyChecksum(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }

            return reply;
        }



        /// <summary>
        /// The ID must parse as a byte, so text such as "??" or a number above 255 throws and makes
        /// the device unknown. The database branch fills connectionInfo through GetDeviceDetails,
        /// keyed by DeviceID.
        /// </summary>
        private static bool checkForValidDeviceID(string strDeviceID)
        {
            bool blnStatus = true;
            ConnectionStructure
                connectionInfo = new ConnectionStructure();
            try
            {
                // IDs below 100 are looked up in the database. Any higher ID is accepted if a
                // connection named "ELSATRA Web Server" is active, whatever the ID itself is.
                if (Convert.ToByte(strDeviceID) < EvreTorApp.WEB_ID_START)
                {
                    Global.DBlink.GetDeviceDetails("DeviceID", strDeviceID, ref connectionInfo);
                }
                else
                {
                    foreach (ConnectionStructure info in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                    {
                        if (info.DeviceName == "ELSATRA Web Server")
                        {
                            connectionInfo = info;
                            break;
                        }
                    }
                }
                // A DeviceID of 255 in connectionInfo marks the ID as unknown.
                if (connectionInfo.DeviceID == 255)
                {
                    blnStatus = false;
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForValidDeviceID(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Returns true as soon as any active connection carries this numeric device ID. An empty
        /// list, or an ID that does not parse as a byte, gives false.
        /// </summary>
        private static bool checkForActiveDevice(string strDeviceID)
        {
            bool blnStatus = false;

            try
            {
                foreach (ConnectionStructure info in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                {
                    if (info.DeviceID == Convert.ToByte(strDeviceID))
                    {
                        blnStatus = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForActiveDevice(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Reads the sequence from the third slash field of the raw text rather than from the
        /// parsed structure, and accepts 0 to 99. Text that is not a number, or a number above 255,
        /// throws and is reported as an invalid sequence.
        /// </summary>
        private static bool verifySequence(string strTransaction)
        {
            bool blnStatus = true;
            string[] strIndividualMessageParts = Regex.Split(strTransaction, "/");
            try
            {
                if (Convert.ToByte(strIndividualMessageParts[2]) < 0 || Convert.ToByte(strIndividualMessageParts[2]) > 99)
                {
                    blnStatus = false;
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.verifySequence(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Looks up only the text before the first colon of the message. If the lookup leaves
        /// Command at the ProtocolStructure default of "??", the request is unknown.
        /// </summary>
        private static bool checkForValidRequest(string strRequest)
        {
            bool blnStatus = true;

            ProtocolStructure
                ps = new ProtocolStructure();

            char[] seperator = { ':' };
            string[] strSubMessage = strRequest.Split(seperator);

            try
            {
                Global.DBlink.GetCommandDetails("Command", strSubMessage[0], ref ps);

                if (ps.Command == "??")
                {
                    blnStatus = false;
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForValidRequest(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Appends a colon to the command, matching the colon-suffixed key that
        /// transactionDeConstructor also queries in CommandList. The Device field lists, separated
        /// by colons, the device types that may receive the command. The result is true when one
        /// entry equals the DeviceType of the active connection whose ID is DeviceToID. For a
        /// Device field of "TypeA:TypeB" and a connection of type "TypeB", the check passes.
        /// </summary>
        public static bool checkForRequestSupportByDevice(ref TransactionStructure tsRequest)
        {
            bool blnStatus = false;
            char[] seperator = { ':' };
            string[] strMessageParts = Regex.Split(tsRequest.Message, ":");

            string strCommand = strMessageParts[0] + ":";
            String strCommandType = "";

            try
            {                
                String strDeviceAccessType = Global.DBlink.GetFieldData("CommandList", "Device", strCommand, "Command");
                String[] strDevices = strDeviceAccessType.Split(seperator);

                foreach (ConnectionStructure info in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                {
                    if (info.DeviceID == Convert.ToByte(tsRequest.DeviceToID))
                    {
                        strCommandType = info.DeviceType;
                        break;
                    }
                }
                foreach (string strDevice in strDevices)
                {
                    if (strDevice == strCommandType)
                    {
                        blnStatus = true;
                    }
                }                
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForRequestSupportByDevice(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Compares field counts only: the supplied MsgParams must split into at least as many
        /// colon fields as the command's RequestParams from the database. With RequestParams
        /// "a:b:", which splits into three fields, input "1:2:" passes and "1:" fails; extra fields
        /// are allowed. If the lookup leaves RequestParams at "??", only one field is required, so
        /// any input passes.
        /// </summary>
        private static bool checkForValidRequestParameters(ref TransactionStructure tsRequest)
        {
            bool blnStatus = true;
            char[] seperator = { ':' };
            string[] strInputMsgParameters = tsRequest.MsgParams.Split(seperator);

            try
            {
                ProtocolStructure
                    ps = new ProtocolStructure();

                Global.DBlink.GetCommandDetails("Command", tsRequest.Message, ref ps);

                string[] strSubMsg = ps.RequestParams.Split(seperator);

                if (strInputMsgParameters.Length < strSubMsg.Length)
                {
                    blnStatus = false;   
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForValidRequestParameters(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        private static bool checkForMCControl (string strRequest)
        {
            bool blnStatus = true;

            char[] seperator = { ':' };
            string strCommandType;
            string[] strSubMessage = strRequest.Split(seperator);

            try
            {
                strCommandType = Global.DBlink.GetFieldData("CommandList", "CommandType", strSubMessage[0], "Command"); 

                if (strCommandType == null)
                {
                    Console.WriteLine("ERROR parsing DB");
                }
                else if (strCommandType == "RemoteControl" || strCommandType == "PlaybackControl" || strCommandType == "UIControl")
                {
                    blnStatus = true;
                }
            }
            catch (Exception Ex)
            {
                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForMCControl(): {0}", "FAILED"));
                Global.LogEntry.Write(Ex.ToString());
                return false;
            }
            return blnStatus;
        }

        private static bool checkForDeviceConflict(string strDeviceID)
        {
            bool blnStatus = true;
            return blnStatus;
        }

        private static bool checkForProductExpiration(string strTransaction)
        {
            bool blnStatus = true;
            if (Convert.ToDouble(Global.Product_Expiration) <= 0)
            {
                blnStatus = false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Holds BigLock while it counts connections with DeviceIDs 2 to 99 in list order. If the
        /// count already exceeds Global.Product_Devices when it reaches the requester's own
        /// connection, that connection is removed from the active list and the check fails. This
        /// way the earliest connections in the list keep their places. With a limit of 2 and
        /// devices ordered 5, 7, then the requester, the count is 3 at the requester, so it is
        /// rejected.
        /// </summary>
        private static bool checkForDeviceLimit(TransactionStructure tsRequest)
        {
            bool blnStatus = true;
            int devices = 0;
            lock (AVBOXTCPServer.TCPConnection.BigLock)
            {
                foreach (ConnectionStructure info in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
                {
                    if (info.DeviceID > 1 && info.DeviceID < 100)
                    {
                        devices++;

                        if (info.Connector.Equals(tsRequest.Connector))
                        {
                            if (devices > Convert.ToInt16(Global.Product_Devices))
                            {
                                Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForDeviceLimit(): FAIL: Device Limit of {0} exceeded", Global.Product_Devices));
                                blnStatus = false;
                                // The loop breaks right after Remove so that enumeration does not
                                // continue over the changed list.
                                AVBOXTCPServer.TCPConnection.alActiveConnectionList.Remove(info);
                                break;
                            }
                        }
                    }
                }
            }
            return blnStatus;
        }

        /// <summary>
        /// Counts connections with DeviceIDs 100 to 254 and notes once the requester's connection
        /// has been passed. The check fails as soon as the running count exceeds
        /// Global.Product_Users at or after that point. With a limit of 1 and users ordered
        /// requester then another, the count reaches 2 on the second entry; since the requester was
        /// already seen, the check fails. Unlike checkForDeviceLimit, nothing is removed from the
        /// list.
        /// </summary>
        private static bool checkForUserLimit(TransactionStructure tsRequest)
        {
            bool blnStatus = true;
            int users = 0;
            bool flag = false;
            foreach (ConnectionStructure info in AVBOXTCPServer.TCPConnection.alActiveConnectionList)
            {
                if (info.DeviceID >= 100 && info.DeviceID < 255)
                {
                    users++;
                    if (info.Connector.Equals(tsRequest.Connector))
                    {
                        flag = true;
                    }
                }
                if (users > Convert.ToInt16(Global.Product_Users))
                {
                    if (flag)
                    {
                        Global.LogEntry.Write(string.Format("ELSATRAProtocolStatus.checkForUserLimit(): FAIL: User Limit of {0} exceeded", Global.Product_Users));
                        blnStatus = false;
                        break;
                    }
                }
            }
            return blnStatus;
        }
    }
}
