using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyteVio
{
    /// <summary>
    /// Runs the message thread for one server connection: it drains the queue that
    /// TransactionEngine fills, splits it into CRLF lines and hands each to the request or response
    /// handler. A response with Term 01 starts a multi-part transfer, gathered until its end line.
    /// </summary>
    public class ELSATRAMessageHandler
    {
        public static ArrayList _alMessageList = new ArrayList();
        public static object MessageLock = new object();
        public static Application _application;

        private Thread mhThread;

        public ELSATRAMessageHandler(Application application)
        {
            _application = application;
            mhThread = new Thread(new ThreadStart(MessageEngine));
            mhThread.IsBackground = true;
            mhThread.Start();
        }

        private static void MessageEngine()
        {
            Application.LogEntry.Write("ELSATRAMessageHandler.MessageEngine(): Entered");
            string currMsg = "";
            string endVBinaryData = "";
            bool Big = false;
            TransactionStructure tsMessage = new TransactionStructure();

            // Runs while connected, or while the reader thread still lives, so that what was queued
            // before a disconnect is handled.
            while (Application._connectedToServer || Application.teThread.IsAlive)
            {
                string strQueued = null;
                lock (Application._BigLock)
                {
                    if (_alMessageList.Count > 0)
                        strQueued = _alMessageList[0].ToString();
                }

                if (strQueued != null)
                {
                    foreach (string msg in Regex.Split(strQueued, "\r\n"))
                    {
                        if (msg == "")
                            continue;

                        if (!Big)
                        {
                            Application.LogEntry.Write(string.Format("ELSATRAMessageHandler.MessageEngine(): Complete message received: \r\n{0}", msg));
                            tsMessage = new TransactionStructure();
                            currMsg = msg;
                            if (TransactionStructure.transactionDeConstructor(currMsg, ref tsMessage))
                            {
                                new ELSATRARequestHandlerIn(ref currMsg, ref tsMessage);
                            }
                            else
                            {
                                try
                                {
                                    if (Convert.ToByte(tsMessage.Term) == ELSATRAProtocolStatus.TERM_END)
                                    {
                                        lock (Application._BigLock)
                                        {
                                            new ELSATRAResponseHandlerIn(ref currMsg, ref tsMessage);
                                        }
                                    }
                                    else if (Convert.ToByte(tsMessage.Term) == ELSATRAProtocolStatus.TERM_MORE)
                                    {
                                        // The transfer ends with the same header carrying Term 00.
                                        Big = true;
                                        currMsg = "";
                                        endVBinaryData = string.Format("/{0}/{1}/{2}:{3}:{4}:", tsMessage.DeviceToID, tsMessage.Sequence, tsMessage.Status, tsMessage.Message, "00");
                                    }
                                }
                                catch (Exception tcex)
                                {
                                    Application.LogEntry.Write(string.Format("ELSATRAMessageHandler.MessageEngine(): Dropped message: {0}\r\n{1}", currMsg, tcex));
                                }
                            }
                        }
                        else if (msg.Contains(endVBinaryData))
                        {
                            currMsg += msg.Substring(0, msg.IndexOf(endVBinaryData));
                            TransactionStructure.transactionDeConstructor(endVBinaryData, ref tsMessage);
                            tsMessage.MsgParams += currMsg;
                            currMsg = string.Format("/{0}/{1}/{2}:{3}:{4}:{5}:", tsMessage.DeviceToID, tsMessage.Sequence, tsMessage.Status, tsMessage.Message, tsMessage.MsgParams, tsMessage.Term);
                            Big = false;
                            try
                            {
                                new ELSATRAResponseHandlerIn(ref currMsg, ref tsMessage);
                            }
                            catch (Exception ex)
                            {
                                Application.LogEntry.Write(string.Format("ELSATRAMessageHandler.MessageEngine(): Transfer not handled: {0}", ex));
                            }
                        }
                        else
                        {
                            currMsg += msg;
                        }
                    }

                    lock (Application._BigLock)
                    {
                        if (_alMessageList.Count > 0)
                            _alMessageList.RemoveAt(0);
                    }
                }

                Thread.Sleep(100);
                // The link is gone but the reader still waits: say goodbye and close.
                if (!Application._connectedToServer && Application.teThread.IsAlive)
                {
                    GenerateDisconnectRequest();
                    TransactionEngine.CloseAllConnections();
                }
            }
            Application.LogEntry.Write("ELSATRAMessageHandler.MessageEngine(): Exited");
        }

        private static void GenerateDisconnectRequest()
        {
            string msgStr = string.Format("/00/{0}/DISCONNECT:", ELSATRARequestHandlerOut.GetNextRequestSequenceID());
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
                ELSATRAProtocolStatus.ProcessError(ref msgStr, ref tsReq, ELSATRAProtocolStatus.STATUS_NETWORK_ERR);
            }
        }
    }

    /// <summary>
    /// A request from the server or routed through it. It is kept until answered, and carried out
    /// once the data set is loaded.
    /// </summary>
    public class ELSATRARequestHandlerIn
    {
        public static ArrayList _alRequestListIn = new ArrayList();

        public ELSATRARequestHandlerIn(ref string strRequest, ref TransactionStructure tsRequest)
        {
            Application.LogEntry.Write("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): Entered");
            byte status = ELSATRAProtocolStatus.GetProtocolStatusCode(ref strRequest, ref tsRequest);
            if (status == ELSATRAProtocolStatus.STATUS_SUCCESS)
                ProcessRequest(ref strRequest, ref tsRequest);
            else
                ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, status);
        }

        private void ProcessRequest(ref string strRequest, ref TransactionStructure tsRequest)
        {
            _alRequestListIn.Add(tsRequest);
            Application.ResponseDisplayQueue.Add(strRequest);
            if (Application._dataSetLoaded)
                WMC_UI.ProcessCommand(ref strRequest, ref tsRequest);
        }
    }

    /// <summary>
    /// A request from this device. It is kept in _alRequestListOut, which holds the sequence ids in
    /// use, until its response arrives.
    /// </summary>
    public class ELSATRARequestHandlerOut
    {
        public static ArrayList _alRequestListOut = new ArrayList();

        public ELSATRARequestHandlerOut(string strRequest)
        {
            TransactionStructure tsRequest = new TransactionStructure();
            TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
            byte status = ELSATRAProtocolStatus.GetProtocolStatusCode(ref strRequest, ref tsRequest);
            if (status != ELSATRAProtocolStatus.STATUS_SUCCESS)
                ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, status);
            else if (TransactionEngine.SendMessage(strRequest))
            {
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    _alRequestListOut.Add(strRequest);
                }
            }
        }

        /// <summary>
        /// The lowest id from REQ_SEQ_START to MAX_SEQUENCE that no pending request holds, as two
        /// digits. When all are held, the list is emptied and counting starts again.
        /// </summary>
        public static string GetNextRequestSequenceID()
        {
            TransactionStructure tsRequest = new TransactionStructure();
            lock (ELSATRAMessageHandler.MessageLock)
            {
                for (int iRID = Application.REQ_SEQ_START; iRID <= Application.MAX_SEQUENCE; iRID++)
                {
                    string rID = string.Format("{0:00}", iRID);
                    bool bInUse = false;
                    foreach (string strRequest in _alRequestListOut)
                    {
                        TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
                        if (tsRequest.Sequence == rID)
                        {
                            bInUse = true;
                            break;
                        }
                    }
                    if (!bInUse)
                        return rID;
                }
                _alRequestListOut.Clear();
            }
            return GetNextRequestSequenceID();
        }
    }
}
