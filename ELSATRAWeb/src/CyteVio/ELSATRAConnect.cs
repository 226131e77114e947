using System;
using System.Collections;
using System.Net.Sockets;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyteVio
{
    /// <summary>
    /// Drains the shared message queue on one thread, splitting each entry into CRLF-separated
    /// messages and routing each to the request or response handler; a VBR response switches into a
    /// mode that gathers later lines as binary payload.
    /// </summary>
    public class ELSATRAMessageHandler
    {
        public static ArrayList _alMessageList = new ArrayList();
        public static object MessageLock = new object();
        public static DataConnection _DBlink = Global.DBlink;

        public static bool teThreadAlive = true;

        public static void MessageEngine()
        {
            Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): {0}", "Entered"));
            String currMsg = "";
            // Placeholder end marker; it is replaced with the real marker before Big is ever set,
            // so it only matters while Big is false.
            String endVBinaryData = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            Boolean Big = false;
            Boolean bIsRequest = false;
            TransactionStructure tsMessage = new TransactionStructure();
            // Keeps running while connected or while the transaction thread lives, so messages
            // queued before a disconnect are still drained.
            while (Global._connectedToServer || Global.teThread.IsAlive)
            {
                if (_alMessageList.Count > 0)
                {
                    if (Global.logLongMessages)
                        Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): {0}", "New message detected in queue"));
                    // One queued entry may hold several messages, or part of a binary payload,
                    // separated by CRLF.
                    // The network thread adds to the queue under Global._BigLock, so the head is
                    // read and removed under it too.
                    String[] strSplit;
                    lock (Global._BigLock)
                    {
                        strSplit = Regex.Split(_alMessageList[0].ToString(), "\r\n");
                    }
                    foreach (String msg in strSplit) //process all response, request, et al in middle of ProcessCommand so we spend minimal time inside Lock
                    {//this means that we need to watch out for others trying to grab lock while we process
                        if (msg != "")
                        {
                            // Outside a binary transfer every non-empty line is a complete message
                            // to be parsed.
                            if (!Big)
                            {
                                Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): Complete message received: \r\n{0}", msg));
                                tsMessage = new TransactionStructure();
                                currMsg = msg;
                                // The return value marks the message as a request; false means it
                                // is handled as a response.
                                bIsRequest = TransactionStructure.transactionDeConstructor(currMsg, ref tsMessage);
                                if (bIsRequest) //if request
                                {
                                    Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): {0}", "Message is Request"));
                                    new ELSATRARequestHandlerIn(ref currMsg, ref tsMessage);
                                }
                                else
                                {
                                    Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): {0}", "Message is Response"));
                                    try
                                    {
                                        // Convert.ToByte throws on a Term it cannot convert, which
                                        // lands in the catch below and drops the message after
                                        // logging it.
                                        if (Convert.ToByte(tsMessage.Term) == (byte)Global.TermType.ASC)
                                        {//dont send to server as this is delievery of binary data, not a command
                                            lock (Global._BigLock)
                                            {
                                                new ELSATRAResponseHandlerIn(ref currMsg, ref tsMessage);
                                            }
                                        }
                                        else if (Convert.ToByte(tsMessage.Term) == (byte)Global.TermType.VBR)
                                        {
                                            // From here on, lines are appended to currMsg as raw
                                            // payload until one contains endVBinaryData.
                                            Big = true;
                                            currMsg = "";
                                            // The end marker is the response header with "00" in
                                            // place of the parameters, e.g. device 05, sequence
                                            // 12, status 00, message GETIMAGE: gives
                                            // "/05/12/00:GETIMAGE:00:".
                                            endVBinaryData = String.Format("/{0}/{1}/{2}:{3}:{4}:", tsMessage.DeviceToID, tsMessage.Sequence, tsMessage.Status, tsMessage.Message, "00");
                                        }
                                    }
                                    catch (Exception tcex)
                                    {
                                        Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): Failed to convert tsMessage.Term toByte{0}", tsMessage.Term));
                                        Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.MessageEngine(): Message: {0}\r\n{1}", currMsg, tcex.ToString()));
                                    }
                                }
                            }
                            else
                            {
                                string temp = msg;
                                // Text before the marker on the closing line is payload; anything
                                // after it on that line is dropped.
                                if (temp.Contains(endVBinaryData))
                                {
                                    int index = temp.IndexOf(endVBinaryData);
                                    temp = temp.Substring(0, index);
                                    currMsg += temp;
                                    // Parsing the marker refills tsMessage with the header fields
                                    // before the gathered payload is added to MsgParams.
                                    TransactionStructure.transactionDeConstructor(endVBinaryData, ref tsMessage);
                                    tsMessage.MsgParams += currMsg;
                                    // Rebuilds one complete message so the response handler sees
                                    // the same shape as a single-line reply.
                                    currMsg = String.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsMessage.DeviceToID, tsMessage.Sequence, tsMessage.Status, tsMessage.Message, tsMessage.MsgParams, tsMessage.Term);
                                    Big = false;
                                    new ELSATRAResponseHandlerIn(ref currMsg, ref tsMessage);
                                }
                                else
                                    currMsg += temp;
                            }
                        }
                    }
                    // Only the head entry is removed, after all its lines are handled; entries
                    // added meanwhile stay queued.
                    lock (Global._BigLock)
                    {
                        if (_alMessageList.Count > 0)
                            _alMessageList.RemoveAt(0);
                    }
                }
                System.Threading.Thread.Sleep(100);
                // The server has dropped us but the transaction thread still runs, so a DISCONNECT
                // is sent and all connections are closed.
                if (!Global._connectedToServer && Global.teThread.IsAlive)
                {//force disconnect transaction if server calls a disconnect
                    //note that this cannot tell the difference between a service disconnect (ie, power down) and sloppy client
                    GenerateDisconnectRequest();
                    TransactionEngine.CloseAllConnections();
                }
                teThreadAlive = Global.teThread.IsAlive;
            }
        }
        /// <summary>
        /// Sends DISCONNECT to device 00 with a fresh sequence ID; it is logged in the outgoing
        /// list only if the send works, otherwise it is reported as NONETWORK.
        /// </summary>
        private static void GenerateDisconnectRequest()
        {
            String rID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            String msgStr = String.Format("/00/{0}/DISCONNECT:", rID);
            TransactionStructure tsReq = new TransactionStructure();
            TransactionStructure.transactionDeConstructor(msgStr, ref tsReq);
            if (TransactionEngine.SendMessage(msgStr))
            {
                lock (MessageLock)
                {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(msgStr);
                }
            }
            else
            {
                ELSATRAProtocolStatus.ProcessError(ref msgStr, ref tsReq, (byte)Global.StatusType.NONETWORK);
            }
        }
        /// <summary>
        /// True only when the data set is loaded and the command part before the first ':' is found
        /// in CommandList; false in every other case.
        /// </summary>
        private static bool CheckIfRequest(ref TransactionStructure tsMessage)
        {
            Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.CheckIfRequest(): {0}", "Entered"));
            Boolean rtn = false;
            if (Global._dataSetLoaded)
            {
                String[] strCmdSplit = Regex.Split(tsMessage.Message, ":");
                String NetCmdToSearch = strCmdSplit[0] + ":";
                String test = _DBlink.GetFieldData("CommandList", "Command", NetCmdToSearch, "Command");
                if (test != null)
                    rtn = true;
            }
            return rtn;
        }
    }

    public class ELSATRARequestHandlerIn
    {
        public static ArrayList _alRequestListIn = new ArrayList();
        public static byte status = (byte)Global.StatusType.OK;
        /// <summary>
        /// Requests with a bad protocol status go to error handling and are never queued or passed
        /// to the UI.
        /// </summary>
        public ELSATRARequestHandlerIn(ref String strRequest, ref TransactionStructure tsRequest)
        {
            Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): {0}", "Entered"));
            status = ELSATRAProtocolStatus.GetProtocolStatusCode(ref strRequest, ref tsRequest);
            if (status == (byte)Global.StatusType.OK)
                ProcessRequest(ref strRequest, ref tsRequest);
            else
                ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, status); //we should never have to see this, just incase
        }
        private void ProcessRequest(ref String strRequest, ref TransactionStructure tsRequest)
        {
            Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ProcessRequest(): {0}", "Entered"));
            _alRequestListIn.Add(tsRequest);
            Global.ResponseDisplayQueue.Add(strRequest);
            // make container for string message and meta-data
            Global.MessagePair inMessage = new Global.MessagePair();
            inMessage.MessageStr = strRequest;
            inMessage.MessageTS = tsRequest;
            // RequestInBucket is also read under _BigLock, so adds take the same lock.
            lock (Global._BigLock)
            {
                Global.RequestInBucket.Add(inMessage);
            }
            // Commands go to the media interface only once the data set is loaded; before that
            // they are only queued and displayed.
            if (Global._dataSetLoaded)
                WMC_UI.ProcessCommand(ref strRequest, ref tsRequest);
        }
    }

    public class ELSATRARequestHandlerOut
    {
        public static ArrayList _alRequestListOut = new ArrayList();
        public static byte status = (byte)Global.StatusType.OK;

        public ELSATRARequestHandlerOut(String strRequest)
        {
            Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ELSATRARequestHandlerOut(): {0}", "Entered"));
            TransactionStructure tsRequest = new TransactionStructure();
            TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
            // "??" means the caller left the sequence to be assigned here.
            if (tsRequest.Sequence == "??")
            {
                tsRequest.Sequence = GetNextRequestSequenceID();
                // The ID goes into the string that is sent and listed too, so the reply matches it.
                strRequest = Regex.Replace(strRequest, @"^(/[^/]*/)\?\?/", "${1}" + tsRequest.Sequence + "/");
            }
            status = ELSATRAProtocolStatus.GetProtocolStatusCode(ref strRequest, ref tsRequest);
            if (status == (byte)Global.StatusType.OK)
                ProcessRequest(ref strRequest, ref tsRequest);
            else
                ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, status); //we should never have to see this, just incase
        }
        private void ProcessRequest(ref String strRequest, ref TransactionStructure tsRequest)
        {
            Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ProcessRequest(): {0}", "Entered"));
            Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ProcessRequest(): Sending: {0}", strRequest));
            // Only a successfully sent request is kept in the outgoing list, so a failed send
            // never holds a sequence ID.
            if (TransactionEngine.SendMessage(strRequest))
            {
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    _alRequestListOut.Add(strRequest);
                }
            }
        }

        // The last ID looked at; each call goes on from it, so an ID just handed out, whose request
        // is not yet in the outgoing list, is not handed out again until the other 49 are passed.
        private static int lastRequestSequenceID = 0;

        /// <summary>
        /// Returns the next two-digit ID after the last one handed out, cycling 01 to 50, that no
        /// request in the outgoing list uses, e.g. after "02" with 03 in use it returns "04".
        /// </summary>
        public static String GetNextRequestSequenceID()
        {
            // need to cycle 01->50->01
            TransactionStructure tsRequest = new TransactionStructure();
            for (int iRIDType = Global.REQ_SEQ_START; iRIDType <= Global.MAX_SEQUENCE; iRIDType++)
            {
                Boolean bInUse = false;
                String candidateID;
                // Each candidate is taken and checked under the lock, so two threads never get
                // the same one.
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    lastRequestSequenceID = lastRequestSequenceID % Global.MAX_SEQUENCE + Global.REQ_SEQ_START;
                    candidateID = string.Format("{0:00}", lastRequestSequenceID);
                    foreach (String strRequest in _alRequestListOut)
                    {
                        TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
                        if (tsRequest.Sequence.ToString() == candidateID)
                        {
                            bInUse = true;
                            break;
                        }
                    }
                }
                if (!bInUse)
                    return candidateID;
            }
            {//if we get here, it means our loop is all used up
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    _alRequestListOut.Clear();
                }
                return GetNextRequestSequenceID();

            }
        }
    }
}
