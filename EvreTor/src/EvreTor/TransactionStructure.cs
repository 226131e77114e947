/*
 * Holds the fields of one slash-delimited protocol message and converts between message text and
 * those fields. transactionDeConstructor splits an incoming request or reply, deciding which it is
 * by whether the first colon field of the body is a command known to the CommandList table.
 * transactionConstructor builds outgoing request text, and ResponseDeConstructor parses a reply
 * whose body is status, message and termination. Text fields start as "??" or "", so an unfilled
 * field shows up as such in the logs. Connector ties the message to the connection that
 * ProcessError answers on.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace EvreTor
{
    /// <summary>
    /// Summary description for TransactionStructure.
    /// </summary>
    public class TransactionStructure
    {
        private AVBOXTCPServer.TCPConnection connector;
        public AVBOXTCPServer.TCPConnection Connector
        {
            get { return connector; }
            set { connector = value; }
        }

        /// <summary>
        /// Only filled when the first slash field has the form to:from.
        /// </summary>
        private string deviceFromID = "??";
        public string DeviceFromID
        {
            get { return deviceFromID; }
            set { deviceFromID = value; }
        }

        private string deviceToID = "??";
        public string DeviceToID
        {
            get { return deviceToID; }
            set { deviceToID = value; }
        }

        private string sequence = "??";
        public string Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }

        private string status = "";
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        private string message = "??";
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Parameters kept as colon-terminated fields, such as "4:" or "1:2:";
        /// transactionDeConstructor drops empty fields when building it.
        /// </summary>
        private string msgParams = "??";
        public string MsgParams
        {
            get { return msgParams; }
            set { msgParams = value; }
        }

        private string term = "";
        public string Term
        {
            get { return term; }
            set { term = value; }
        }   
     
        /// <summary>
        /// Empty when the message carried no checksum, which makes verifyChecksum skip its
        /// comparison.
        /// </summary>
        private string checksum = "";
        public string Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        public TransactionStructure()
        { 
        }

        /// <summary>
        /// Expects "/to[:from]/sequence/body[/checksum]". Returns true only when the body's first
        /// colon field plus a colon is found in CommandList, which marks the text as a request. A
        /// reply is parsed into Status, Message, Term and MsgParams but still returns false. Text
        /// that splits into fewer than four slash parts also returns false and is left unparsed.
        /// The finally block logs every field on each path through the try, including the exception
        /// path.
        /// </summary>
        public static bool transactionDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {

            Global.LogEntry.Write(string.Format("TransactionStructure.transactionDeConstructor(): {0}\r\n{1}", "Entered", strTransaction));
            DataConnection DB = Global.DBlink;
            string RetValue = "";
            string[] strSubmsg = Regex.Split(strTransaction, "/");
            bool bReturn = false;

            if (strSubmsg.Length > 3)
            {
    
                try
                {
                    if (strSubmsg[1].Contains(":"))
                    {
                        string[] arDevices = Regex.Split(strSubmsg[1], ":");

                        tsTransStruct.DeviceToID = arDevices[0];
                        tsTransStruct.DeviceFromID = arDevices[1];
                    }
                    else
                    {
                        tsTransStruct.DeviceToID = strSubmsg[1];
                    }
                    tsTransStruct.Sequence = strSubmsg[2];

                    // A last field that does not end with a colon is taken as the checksum, so a
                    // body must end with ':' when no checksum follows. For "/12:3/05/VOL:4:/57"
                    // the checksum is "57".
                    string strChecksum = strSubmsg[strSubmsg.Length - 1];

                    int chkSumIndex = 0;

                    if (strChecksum.EndsWith(":"))
                    {
                        tsTransStruct.Checksum = "";
                        chkSumIndex = strSubmsg.Length;
                    }
                    else
                    {
                        tsTransStruct.Checksum = strChecksum;
                        chkSumIndex = strSubmsg.Length - 1;
                    }

                    // Rejoins every field between the sequence and the checksum with slashes, so a
                    // body containing '/' survives: "/12/05/PLAY:a/b:/57" gives "PLAY:a/b:".
                    for (int i = 3; i < chkSumIndex - 1; i++)
                    {
                        RetValue = RetValue + strSubmsg[i] + "/";
                    }
                    RetValue = RetValue + strSubmsg[chkSumIndex - 1];

                    Global.LogEntry.Write(string.Format("TransactionStructure.transactionDeConstructor(): {0}\r\n{1}", "strTransRemainer=", RetValue));
                    string[] strSubmsgParts = Regex.Split(RetValue, ":");

                    // In the "/12:3/05/VOL:4:/57" example, the body "VOL:4:" splits into "VOL",
                    // "4" and "", and the lookup key is "VOL:".
                    bReturn = (DB.GetFieldData("CommandList", "Command", strSubmsgParts[0] + ":", "Command") != null);

                    if (bReturn)
                    {
                        // Message keeps the command without its colon, and MsgParams becomes "4:",
                        // with a colon after each non-empty field.
                        tsTransStruct.Message = strSubmsgParts[0];
                        RetValue = "";
                        for (int i = 1; i < strSubmsgParts.Length; i++)
                        {
                            //Hack for C:ID commands as no response parameters required by A7 and MCX7, so ignoring the ending ":" now
                            if (strSubmsgParts[i] != "")
                            {
                                RetValue = RetValue + strSubmsgParts[i] + ":";
                            }
                        }
                    }
                    else
                    {
                        //Get the status
	                    tsTransStruct.Status = strSubmsgParts[0];

                        //Get the message
                        tsTransStruct.Message = strSubmsgParts[1];

                        //Get the termination character
                        tsTransStruct.Term = strSubmsgParts[strSubmsgParts.Length - 2];

                        // A reply body such as "06:Bad param:NAME:0:" splits into five fields with
                        // an empty last one. Term is therefore the next-to-last field, "0", and
                        // the fields between message and term, here "NAME:", become MsgParams.
                        RetValue = "";
                        for (int i = 2; i < strSubmsgParts.Length - 2; i++)
                        {
                            //Hack for C:ID commands as no response parameters required by A7, so ignoring the ending ":" now
                            if (strSubmsgParts[i] != "")
                            {
                                RetValue = RetValue + strSubmsgParts[i] + ":";
                            }
                            
                        }
                    }
                    
                    tsTransStruct.MsgParams = RetValue;

                }
	            catch (Exception ex)
	            {
		            Console.WriteLine("Exception: " + ex);
                    // A reply body that cannot be parsed is no reply, so no status is kept for it.
                    tsTransStruct.Status = "";
                    return bReturn;
	            }
                finally
                {
                    Global.LogEntry.Write(string.Format("tsTransStruct.DeviceToID: {0}", tsTransStruct.DeviceToID.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.Sequence: {0}", tsTransStruct.Sequence.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.Status: {0}", tsTransStruct.Status.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.Message: {0}", tsTransStruct.Message.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.MsgParams: {0}", tsTransStruct.MsgParams.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.Term: {0}", tsTransStruct.Term.ToString()));
                    Global.LogEntry.Write(string.Format("tsTransStruct.Checksum: {0}", tsTransStruct.Checksum.ToString()));
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Parses with the same return rule as transactionDeConstructor but in a different order.
        /// The to-field is not split on ':', and the checksum is separated only after the body has
        /// been split on colons and rejoined. For "/12/05/VOL:4:" with VOL: known, MsgParams
        /// becomes "4:".
        /// </summary>
        public static bool xtransactionDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {
            DataConnection DB = Global.DBlink;
            string RetValue = "";
            string[] strSubmsg = Regex.Split(strTransaction, "/");
            bool bReturn = false;

            if (strSubmsg.Length > 3)
            {
                try
                {
                    tsTransStruct.DeviceToID = strSubmsg[1];
                    tsTransStruct.Sequence = strSubmsg[2];

                    for (int i = 3; i < strSubmsg.Length - 1; i++)
                    {
                        RetValue = RetValue + strSubmsg[i] + "/";
                    }
                    RetValue = RetValue + strSubmsg[strSubmsg.Length - 1];

                    string[] strSubmsgParts = Regex.Split(RetValue, ":");

                    bReturn = (DB.GetFieldData("CommandList", "Command", strSubmsgParts[0] + ":", "Command") != null);

                    int i1 = 0;

                    if (bReturn)
                    {
                        tsTransStruct.Message = strSubmsgParts[0];
                        i1 = 1;
                    }
                    else
                    {
                        tsTransStruct.Status = strSubmsgParts[0];
                        tsTransStruct.Message = strSubmsgParts[1];
                        i1 = 2;
                    }

                    RetValue = "";
                    for (int i = i1; i < strSubmsgParts.Length - 1; i++)
                    {
                        RetValue = RetValue + strSubmsgParts[i] + ":";
                    }

                    RetValue = RetValue + strSubmsgParts[strSubmsgParts.Length - 1];

                    // A result ending in ':' means no checksum was sent. Otherwise the text after
                    // the last slash is the checksum and is cut off.
                    if (RetValue.LastIndexOf(":") == RetValue.Length - 1)
                    {
                        tsTransStruct.MsgParams = RetValue;
                    }
                    else
                    {
                        tsTransStruct.Checksum = RetValue.Substring(RetValue.LastIndexOf("/") + 1);
                        RetValue = RetValue.Substring(0, RetValue.LastIndexOf("/"));
                    }

                    // For replies the remaining text is split again: the next-to-last colon field
                    // is Term, and everything before it becomes MsgParams.
                    if (!bReturn)
                    {
                        strSubmsgParts = Regex.Split(RetValue, ":");
                        tsTransStruct.Term = strSubmsgParts[strSubmsgParts.Length - 2];
                        tsTransStruct.MsgParams = "";

                        for (int i = 0; i < strSubmsgParts.Length - 2; i++)
                        {
                            tsTransStruct.MsgParams += strSubmsgParts[i] + ":";
                        }    
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception: " + ex);
                    return bReturn;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Builds "/to/sequence/message:params" without a from-ID or checksum. Message "VOL" and
        /// MsgParams "4:", with To "12" and Sequence "05", give "/12/05/VOL:4:", which
        /// transactionDeConstructor parses back into the same fields.
        /// </summary>
        public static void transactionConstructor(ref string strTrans, ref TransactionStructure msTransaction)
        {
            strTrans = string.Format("/{0}/{1}/{2}:{3}", msTransaction.DeviceToID, msTransaction.Sequence, msTransaction.Message, msTransaction.MsgParams);
        }
        /// <summary>
        /// Reads a reply of the form "/to/sequence/status:message:term/checksum", using only the
        /// fourth slash field as the body. The first colon field is Status, the last is Term, and
        /// those between are rejoined into Message with a colon after each. "/12/05/00:OK:0/57"
        /// gives Status "00", Message "OK:", Term "0" and Checksum "57". A body ending in ':'
        /// leaves Term empty. An exception from too few fields is printed to the console, and
        /// fields set before the failure stay in place.
        /// </summary>
        public static void ResponseDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct)
        {
            string[] strSubmsg = Regex.Split(strTransaction, "/");

            try
            {
                //Ignore deviceFromID as not required by Response

                tsTransStruct.DeviceToID = strSubmsg[1];
                tsTransStruct.Sequence = strSubmsg[2];
                tsTransStruct.Message = strSubmsg[3];

                string[] strSubmsgParts = Regex.Split(tsTransStruct.Message, ":");
                
                //reset the response string
                tsTransStruct.Message = "";

                for (int i = 0; i < strSubmsgParts.Length; i++)
                {
                    if (i == 0)
                    {
                        tsTransStruct.Status = strSubmsgParts[i];
                    }
                    else if (i == strSubmsgParts.Length - 1)
                    {
                        tsTransStruct.Term = strSubmsgParts[i];
                    }
                    else
                    {
                        tsTransStruct.Message += strSubmsgParts[i] + ":";
                    }
                }

                if (strSubmsg.Length > 4)
                {
                    tsTransStruct.Checksum = strSubmsg[4];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception: " + ex));
            }
        }
    }
}
