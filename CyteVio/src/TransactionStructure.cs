/*
 * Parses "/"-delimited transaction strings into a TransactionStructure, and builds the outgoing
 * form. A transaction splits on "/" into an empty lead, the device IDs, the sequence, a
 * colon-separated body and an optional checksum. The body's first field decides whether it is a
 * bare command message or a status reply that carries a message and a term. Once
 * Application._dataSetLoaded is set, a first field counts as a command when a lookup through
 * Application.DBlink returns non-null; otherwise it must match a fixed list. The parsers write
 * into the caller's object through ref and do not reset fields they never reach, so reusing one
 * object across calls can carry old values forward.
 */
using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace CyteVio
{
    public class TransactionStructure
    {
        /// <summary>
        /// "??" marks fields not yet filled in; Status, Term and Checksum start empty instead.
        /// </summary>
        private string deviceFromID = "??";
        private string deviceToID = "??";
        private string sequence = "??";
        private string status = "";
        private string message = "??";
        private string msgParams = "??";
        private string term = "";
        private string checksum = "";

        public string DeviceFromID
        {
            get { return deviceFromID; }
            set { deviceFromID = value; }
        }

        public string DeviceToID
        {
            get { return deviceToID; }
            set { deviceToID = value; }
        }

        public string Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string MsgParams
        {
            get { return msgParams; }
            set { msgParams = value; }
        }

        public string Term
        {
            get { return term; }
            set { term = value; }
        }

        public string Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        /// <summary>
        /// Returns true when the body's first field names a command. It returns false for a status
        /// reply, and also for a string with fewer than four "/" segments, in which case the object
        /// is left untouched. Example: "/HOST:CLIENT/12/CONNECT:a:b:/CHK" gives DeviceToID HOST,
        /// DeviceFromID CLIENT, Sequence 12, Checksum CHK, Message CONNECT and MsgParams "a:b:",
        /// and returns true.
        /// </summary>
        public static bool transactionDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {
            if (Application.logLongMessages)
            {
                Application.LogEntry.Write(String.Format("TransactionStructure.transactionDeConstructor(): {0}\r\n{1}", "Entered", strTransaction));
            }
            // Fallback command names, consulted only while the data set is not loaded.
            string[] strMessages = { "CONNECT", "DISCONNECT", "REFUSE", "REGISTER", "GET_DSET", "PING" };
            DataConnection dataBase = Application.DBlink;
            string strTransRemainer = "";
            // The leading "/" makes element 0 empty, so the device IDs sit at 1, the sequence at 2
            // and the body starts at 3.
            string[] strTransarray = System.Text.RegularExpressions.Regex.Split(strTransaction, @"/");
            bool boolIsMessage = false;

            if (strTransarray.Length > 3)
            {
                try
                {
                    // Element 1 may be "to:from". Without a colon, only DeviceToID is set and
                    // DeviceFromID keeps whatever the object already held.
                    if (strTransarray[1].Contains(":"))
                    {
                        string[] strhostclient = System.Text.RegularExpressions.Regex.Split(strTransarray[1], @":");
                        tsTransStruct.DeviceToID = strhostclient[0];
                        tsTransStruct.DeviceFromID = strhostclient[1];
                    }
                    else
                    {
                        tsTransStruct.DeviceToID = strTransarray[1];
                    }

                    tsTransStruct.Sequence = strTransarray[2];

                    string strlasttransitem = strTransarray[strTransarray.Length - 1];
                    int intstartrem = 0;
                    // A last segment ending in ":" belongs to the body, so there is no checksum.
                    // Any other last segment is taken as the checksum and excluded from the body,
                    // which leaves intstartrem one past the last body segment.
                    if (strlasttransitem.EndsWith(":"))
                    {
                        tsTransStruct.Checksum = "";
                        intstartrem = strTransarray.Length;
                    }
                    else
                    {
                        tsTransStruct.Checksum = strlasttransitem;
                        intstartrem = strTransarray.Length - 1;
                    }

                    // Every body segment except the last is rejoined with "/", so a "/" inside the
                    // parameters survives: segments "CONNECT:a" and "b:" become "CONNECT:a/b:".
                    for (int intTrans = 3; intTrans < intstartrem - 1; ++intTrans)
                    {
                        strTransRemainer += strTransarray[intTrans] + @"/";
                    }
                    strTransRemainer += strTransarray[intstartrem - 1];
                    if (Application.logLongMessages)
                    {
                        Application.LogEntry.Write(String.Format("TransactionStructure.transactionDeConstructor(): {0}\r\n{1}", "strTransRemainer=", strTransRemainer));
                    }

                    // Splitting on ":" puts the command name or status in element 0, and a
                    // trailing colon leaves an empty last element.
                    string[] strtransintermediate = System.Text.RegularExpressions.Regex.Split(strTransRemainer, @":");

                    if (Application._dataSetLoaded)
                    {
                        // The lookup key is the first field with a colon appended, such as
                        // "CONNECT:", and any non-null result counts as a command.
                        boolIsMessage = (dataBase.GetFieldData("CommandList", "Command", String.Format("{0}{1}", strtransintermediate[0], ":"), "Command") != null);
                    }
                    else
                    {
                        foreach (string strCommand in strMessages)
                        {
                            if (strtransintermediate[0] == strCommand)
                            {
                                boolIsMessage = true;
                                break;
                            }
                        }
                    }
                    
                    // For a command, each non-empty field after the name is rejoined with a ":"
                    // after it, so "CONNECT:a::b:" gives MsgParams "a:b:". Status and Term are not
                    // assigned on this path.
                    if (boolIsMessage)
                    {
                        tsTransStruct.Message = strtransintermediate[0];

                        strTransRemainer = "";
                        for (int intTrans = 1; intTrans < strtransintermediate.Length; ++intTrans)
                        {
                            if (strtransintermediate[intTrans] != "")
                            {
                                strTransRemainer += strtransintermediate[intTrans] + ":";
                            }
                        }
                    }
                    else
                    {
                        // A status reply reads as status, message, parameters, term and a final
                        // field: "OK:GET_X:a:b:T:" gives Status OK, Message GET_X, Term T and
                        // MsgParams "a:b:". A body with only one field throws
                        // IndexOutOfRangeException, which is handled by the catch below.
                        tsTransStruct.Status = strtransintermediate[0];
                        tsTransStruct.Message = strtransintermediate[1];
                        tsTransStruct.Term = strtransintermediate[strtransintermediate.Length - 2];

                        strTransRemainer = "";
                        for (int intTrans = 2; intTrans < strtransintermediate.Length - 2; ++intTrans)
                        {
                            if (strtransintermediate[intTrans] != "")
                            {
                                strTransRemainer += strtransintermediate[intTrans] + ":";
                            }
                        }
                    }

                    tsTransStruct.MsgParams = strTransRemainer;
                }
                catch (Exception eXception)
                {
                    // Fields assigned before the failure stay in the object. The return value is
                    // the command check if it had already run, and false if it had not.
                    Application.LogEntry.Write(String.Format("TransactionStructure.transactionDeConstructor(): ************ ERROR\r\n{0}", eXception));
                    Application.LogEntry.Write(String.Format("tsTransStruct.DeviceToID: {0}", tsTransStruct.DeviceToID));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Sequence: {0}", tsTransStruct.Sequence));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Status: {0}", tsTransStruct.Status));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Message: {0}", tsTransStruct.Message));
                    Application.LogEntry.Write(String.Format("tsTransStruct.MsgParams: {0}", tsTransStruct.MsgParams));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Term: {0}", tsTransStruct.Term));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Checksum: {0}", tsTransStruct.Checksum));

                    return boolIsMessage;
                }
                finally
                {
                    // Runs after both success and the caught error, but writes only when
                    // long-message logging is on.
                    if (Application.logLongMessages)
                    {
                        Application.LogEntry.Write(String.Format("tsTransStruct.DeviceToID: {0}", tsTransStruct.DeviceToID));
                        Application.LogEntry.Write(String.Format("tsTransStruct.Sequence: {0}", tsTransStruct.Sequence));
                        Application.LogEntry.Write(String.Format("tsTransStruct.Status: {0}", tsTransStruct.Status));
                        Application.LogEntry.Write(String.Format("tsTransStruct.Message: {0}", tsTransStruct.Message));
                        Application.LogEntry.Write(String.Format("tsTransStruct.MsgParams: {0}", tsTransStruct.MsgParams));
                        Application.LogEntry.Write(String.Format("tsTransStruct.Term: {0}", tsTransStruct.Term));
                        Application.LogEntry.Write(String.Format("tsTransStruct.Checksum: {0}", tsTransStruct.Checksum));
                    }
                }
            }

            return boolIsMessage;
        }

        /// <summary>
        /// Produces the same fields as transactionDeConstructor but locates the checksum after
        /// splitting on ":". It never sets DeviceFromID, and its fixed list has five names, without
        /// PING. Example: "/H/1/OK:GET_X:a:T:/CHK" returns false with Status OK, Message GET_X,
        /// Checksum CHK, Term T and MsgParams "a:".
        /// </summary>
        public static bool xtransactionDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {
            if (Application.logLongMessages)
            {
                Application.LogEntry.Write(String.Format("TransactionStructure.transactionDeConstructor(): {0}\r\n{1}", "Entered", strTransaction));
            }
            string[] strMessages = { "CONNECT", "DISCONNECT", "REFUSE", "REGISTER", "GET_DSET" };
            DataConnection dataBase = Application.DBlink;
            string strTransRemainer = "";
            string[] strTransarray = System.Text.RegularExpressions.Regex.Split(strTransaction, @"/");
            bool boolIsMessage = false;

            if (strTransarray.Length > 3)
            {
                try
                {
                    tsTransStruct.DeviceToID = strTransarray[1];
                    tsTransStruct.Sequence = strTransarray[2];

                    // Every segment from 3 on is rejoined with "/", so the checksum stays
                    // attached: "OK:GET_X:a:T:/CHK".
                    for (int intTrans = 3; intTrans < strTransarray.Length-1; ++intTrans)
                    {
                        strTransRemainer += strTransarray[intTrans] + @"/";
                    }
                    strTransRemainer += strTransarray[strTransarray.Length - 1];

                    // Splitting that text on ":" leaves the checksum inside the last element, for
                    // example "/CHK".
                    string[] strtransintermediate = System.Text.RegularExpressions.Regex.Split(strTransRemainer, @":");

                    if (Application._dataSetLoaded)
                    {
                        boolIsMessage = (dataBase.GetFieldData("CommandList", "Command", String.Format("{0}{1}", strtransintermediate[0], ":"), "Command") != null);
                    }
                    else
                    {
                        foreach (string strCommand in strMessages)
                        {
                            if (strtransintermediate[0] == strCommand)
                            {
                                boolIsMessage = true;
                                break;
                            }
                        }
                    }
                    // Index of the first parameter field: 1 after a command name, 2 after the
                    // status and message.
                    int intMsgparams = 0;
                    if(boolIsMessage)
                    {
                        tsTransStruct.Message = strtransintermediate[0];
                        intMsgparams = 1;
                    }
                    else
                    {
                        tsTransStruct.Status = strtransintermediate[0];
                        tsTransStruct.Message = strtransintermediate[1];
                        intMsgparams = 2;
                    }

                    strTransRemainer = "";
                    // Rejoining from intMsgparams restores the colons between fields and keeps the
                    // last element as it is, giving "a:T:/CHK" in the example.
                    for (int intTrans = intMsgparams; intTrans < strtransintermediate.Length - 1; ++intTrans)
                    {
                        strTransRemainer += strtransintermediate[intTrans] + ":";
                    }
                    strTransRemainer += strtransintermediate[strtransintermediate.Length - 1];
                    // If the rejoined body ends in ":", there is no checksum and it is stored
                    // whole as MsgParams. Otherwise the text after the last "/" is the checksum
                    // and the text before it is MsgParams.
                    if (strTransRemainer.LastIndexOf(":") == strTransRemainer.Length - 1)
                    {
                        tsTransStruct.MsgParams = strTransRemainer;
                    }
                    else
                    {
                        // If the rejoined text has no "/", LastIndexOf returns -1. The checksum
                        // then becomes the whole text, and Substring(0, -1) throws, so the catch
                        // returns the command flag.
                        tsTransStruct.Checksum = strTransRemainer.Substring(strTransRemainer.LastIndexOf("/") + 1);
                        strTransRemainer = strTransRemainer.Substring(0, strTransRemainer.LastIndexOf("/"));
                        tsTransStruct.MsgParams = strTransRemainer;
                    }
                    if (!boolIsMessage)
                    {
                        // For a status reply the second-to-last field is the term. "a:T:" splits
                        // into "a", "T" and "", which gives Term T and MsgParams "a:", with each
                        // earlier field followed by ":".
                        strtransintermediate = System.Text.RegularExpressions.Regex.Split(strTransRemainer, @":");
                        tsTransStruct.Term = strtransintermediate[strtransintermediate.Length - 2];

                        tsTransStruct.MsgParams = "";
                        for (int intTrans = 0; intTrans < strtransintermediate.Length - 2; ++intTrans)
                        {
                            tsTransStruct.MsgParams += strtransintermediate[intTrans] + ":";
                        }
                    }
                }
                catch (Exception eXception)
                {
                    // Errors go to the console rather than the log, and the command flag decided
                    // so far is returned.
                    System.Console.WriteLine("Exception: " + eXception);
                    return boolIsMessage;
                }
                finally
                {
                    // These field logs are written on every call that reaches the body, whatever
                    // the logLongMessages setting.
                    Application.LogEntry.Write(String.Format("tsTransStruct.DeviceToID: {0}", tsTransStruct.DeviceToID));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Sequence: {0}", tsTransStruct.Sequence));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Status: {0}", tsTransStruct.Status));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Message: {0}", tsTransStruct.Message));
                    Application.LogEntry.Write(String.Format("tsTransStruct.MsgParams: {0}", tsTransStruct.MsgParams));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Term: {0}", tsTransStruct.Term));
                    Application.LogEntry.Write(String.Format("tsTransStruct.Checksum: {0}", tsTransStruct.Checksum));
                }
            }

            return boolIsMessage;
        }

        /// <summary>
        /// Parses a reply whose body is a single "/" segment: "/H/1/OK:GET_X:a:T/CHK" gives
        /// DeviceToID H, Sequence 1, Status OK, Message "GET_X:a:", Term T and Checksum CHK. A
        /// string with fewer than four segments throws, and the exception text is queued to
        /// Application.ResponseDisplayQueue.
        /// </summary>
        public static void ResponseDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {
            string[] strTransarray = System.Text.RegularExpressions.Regex.Split(strTransaction, @"/");

            try
            {
                tsTransStruct.DeviceToID = strTransarray[1];
                tsTransStruct.Sequence = strTransarray[2];
                tsTransStruct.Message = strTransarray[3];

                string[] strMsgarray2 = System.Text.RegularExpressions.Regex.Split(tsTransStruct.Message, ":");

                // Message is emptied here and reused to collect the middle fields after its raw
                // text has been split.
                tsTransStruct.Message = "";

                // The first field is the status and the last is the term; each field between them
                // is appended with a trailing ":". A body ending in ":" therefore gives an empty
                // Term, and a body with one field sets only Status and leaves Term as it was.
                for (int intTrans = 0; intTrans < strMsgarray2.Length; ++intTrans)
                {
                    if (intTrans == 0)
                    {
                        tsTransStruct.Status = strMsgarray2[intTrans];
                    }
                    else if (intTrans == strMsgarray2.Length - 1)
                    {
                        tsTransStruct.Term = strMsgarray2[intTrans];
                    }
                    else
                    {
                        tsTransStruct.Message += strMsgarray2[intTrans] + ":";
                    }
                }

                // The fifth segment is optional. Without it, Checksum keeps its earlier value, and
                // any segments after it are ignored.
                if (strTransarray.Length > 4)
                {
                    tsTransStruct.Checksum = strTransarray[4];
                }
            }
            catch (Exception eXception)
            {
                Application.ResponseDisplayQueue.Add(String.Format("Exception: " + eXception, new object[] { }));
            }
        }

        /// <summary>
        /// Builds only the "/to/sequence/message" prefix: DeviceToID H, Sequence 1 and Message
        /// CONNECT give "/H/1/CONNECT". DeviceFromID, Status, MsgParams, Term and Checksum are not
        /// written, and strTrans is replaced, not appended to.
        /// </summary>
        public static void transactionConstructor(ref string strTrans, ref TransactionStructure msTransaction)
        {
            strTrans = String.Format("/{0}/{1}/{2}", msTransaction.DeviceToID, msTransaction.Sequence, msTransaction.Message);
        }

    }
}
