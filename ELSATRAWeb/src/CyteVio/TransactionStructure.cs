/*
 * Holds the fields of one transaction and converts them to and from the wire form
 * "/to[:from]/sequence/body[/checksum]". transactionDeConstructor parses both requests and
 * responses, telling them apart by whether the first ':' token of the body is a known command.
 * ResponseDeConstructor parses responses only, and transactionConstructor writes the address,
 * sequence and message back out. Fields that parsing does not reach keep their defaults: "??" for
 * the IDs, sequence, message and parameters, and empty for status, term and checksum.
 */
namespace CyteVio {
    using System;
    using System.Text.RegularExpressions;

    public class TransactionStructure {
        private string deviceFromID = "??";
        private string deviceToID = "??";
        private string sequence = "??";
        private string status = "";
        private string message = "??";
        private string msgParams = "??";
        private string term = "";
        private string checksum = "";

        public string DeviceFromID {
            get { return deviceFromID; }
            set { deviceFromID = value; }
        }
        public string DeviceToID {
            get { return deviceToID; }
            set { deviceToID = value; }
        }
        public string Sequence {
            get { return sequence; }
            set { sequence = value; }
        }
        public string Status {
            get { return status; }
            set { status = value; }
        }
        public string Message {
            get { return message; }
            set { message = value; }
        }
        public string MsgParams {
            get { return msgParams; }
            set { msgParams = value; }
        }
        public string Term {
            get { return term; }
            set { term = value; }
        }
        public string Checksum {
            get { return checksum; }
            set { checksum = value; }
        }

        /// <summary>
        /// Returns true only for a request whose first body token is a known command: one in the
        /// CommandList table once the dataset is loaded, otherwise one of the six built-in
        /// commands. Anything else is read as a response and returns false. Fewer than four '/'
        /// fields also return false with nothing set, and any exception returns false with the
        /// fields set so far kept.
        /// </summary>
        public static bool transactionDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct) {
            string[] aryCommands = { "CONNECT", "DISCONNECT", "REFUSE", "REGISTER", "GET_DSET", "PING" };
            DataConnection dc = Global.DBlink;
            string str = "";
            string[] strArg = Regex.Split(strTransaction, "/");
            bool blnParseSuccess = false;
            if (strArg.Length > 3) {
                try {
                    if (strArg[1].Contains(":")) {
                        string[] strAddress = Regex.Split(strArg[1], ":");
                        tsTransStruct.DeviceToID = strAddress[0];
                        tsTransStruct.DeviceFromID = strAddress[1];
                    }
                    else tsTransStruct.DeviceToID = strArg[1];

                    tsTransStruct.Sequence = strArg[2];
                    // Fields from the body onward are rejoined with '/', so a trailing checksum
                    // stays attached. "/05/12/00:X:a:b:0:/31" gives "00:X:a:b:0:/31" here.
                    for (int i = 3; i < strArg.Length - 1; i++)
                        str = str + strArg[i] + "/";
                    str = str + strArg[strArg.Length - 1];

                    string[] strCommands = Regex.Split(str, ":");
                    if (Global._dataSetLoaded)
                        blnParseSuccess = (dc.GetFieldData("CommandList", "Command", strCommands[0] + @":", "Command") == null) ? false : true;
                    else {
                        foreach (string strCmd in aryCommands) {
                            if (strCommands[0] == strCmd) {
                                blnParseSuccess = true;
                                break;
                            }
                        }
                    }
                    int arrayStarter = 0;
                    if (blnParseSuccess) {
                        tsTransStruct.Message = strCommands[0];
                        arrayStarter = 1;
                    }
                    else {
                        tsTransStruct.Status = strCommands[0];
                        tsTransStruct.Message = strCommands[1];
                        arrayStarter = 2;
                    }
                    str = "";
                    for (int i = arrayStarter; i < strCommands.Length - 1; i++)
                        str = str + strCommands[i] + ":";

                    str = str + strCommands[strCommands.Length - 1];
                    // A body ending in ':' carries no checksum; otherwise the text after the last
                    // '/' is the checksum. "/00/17/GET_DEVICE_INFO:3:" gives MsgParams "3:". The
                    // response above leaves checksum "31" and the rest "a:b:0:".
                    if (str.LastIndexOf(@":") == str.Length - 1)
                        tsTransStruct.MsgParams = str;
                    else {
                        tsTransStruct.Checksum = str.Substring(str.LastIndexOf(@"/") + 1);
                        str = str.Substring(0, str.LastIndexOf(@"/"));
                        tsTransStruct.MsgParams = str;
                    }

                    // For a response, the field before the trailing empty one is the term, and the
                    // fields before that are the parameters. "a:b:0:" gives Term "0" and MsgParams
                    // "a:b:".
                    if (!blnParseSuccess) {
                        strCommands = Regex.Split(str, ":");
                        tsTransStruct.Term = strCommands[strCommands.Length - 2];
                        tsTransStruct.MsgParams = "";
                        for (int i = 0; i < strCommands.Length - 2; i++)
                            tsTransStruct.MsgParams += strCommands[i] + ":";
                    }
                }
                catch(Exception ex) {
                    Console.WriteLine(@"Exception: " + ex);
                    return false;
                }
            }
            return blnParseSuccess;
        }

        /// <summary>
        /// The first ':' token is Status, the last is Term, and the middle tokens form Message,
        /// each keeping its ':'. "/05/12/00:PONG:0/31" gives Status "00", Message "PONG:", Term "0"
        /// and Checksum "31". MsgParams is not set. Fewer than four '/' fields end in the catch,
        /// which queues the exception text for display.
        /// </summary>
        public static void ResponseDeConstructor(string strTransaction, ref TransactionStructure tsTransStruct) {
            string[] strArg = Regex.Split(strTransaction, "/");
            try {
                tsTransStruct.DeviceToID = strArg[1];
                tsTransStruct.Sequence = strArg[2];
                tsTransStruct.Message = strArg[3];
                string[] strCommands = Regex.Split(tsTransStruct.Message, @":");
                tsTransStruct.Message = "";
                for(int i = 0; i < strCommands.Length; i++) {
                    if(i == 0)
                        tsTransStruct.Status = strCommands[i];
                    else if(i == strCommands.Length - 1)
                        tsTransStruct.Term = strCommands[i];
                    else tsTransStruct.Message += strCommands[i] + @":";
                }
                if (strArg.Length > 4)
                    tsTransStruct.Checksum = strArg[4];
                    
            }
            catch(Exception ex) {
                Global.ResponseDisplayQueue.Add(String.Format(@"Exception: " + ex));
            }
        }

        /// <summary>
        /// Writes only the address, sequence and message. The sender ID, status, parameters, term
        /// and checksum are left out.
        /// </summary>
        public static void transactionConstructor(ref string strTrans, ref TransactionStructure msTransaction) {
            strTrans = String.Format(@"/{0}/{1}/{2}", msTransaction.DeviceToID, msTransaction.Sequence, msTransaction.Message);
        }
    }
}
