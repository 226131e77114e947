/*
 * Checks incoming transaction strings and builds error lines for a slash-delimited protocol.
 * GetProtocolStatusCode runs a length test, a field-count test and a checksum test in that order,
 * and returns the first status that fails. verifyChecksum and GenerateChecksum use the same
 * running sum. ProcessError turns a status into a line addressed with the failed request's device
 * ID and sequence.
 */
namespace CyteVio {
    using System;
    using System.Text.RegularExpressions;

    public class ELSATRAProtocolStatus {
        /// <summary>
        /// ProcessError writes a status with two digits, so 6 appears as "06". The values are not
        /// contiguous.
        /// </summary>
        public const byte STATUS_SUCCESS            = 0;
        public const byte STATUS_LENGTH_ERR         = 1;
        public const byte STATUS_CHARACTER_ERR      = 2;
        public const byte STATUS_CHECKSUM_ERR       = 3;
        public const byte STATUS_DEVICE_UNK         = 4;
        public const byte STATUS_DEVICE_ERR         = 5;
        public const byte STATUS_PARAMETER_ERR      = 6;
        public const byte STATUS_REQUEST_UNK        = 10;
        public const byte STATUS_REQUEST_PARAM      = 11;
        public const byte STATUS_DEVICECONFLICT     = 13;
        public const byte STATUS_INVALID_SEQUENCE   = 14;
        public const byte STATUS_PASSCODE           = 16;
        public const byte STATUS_CONTENT_ERR        = 17;
        public const byte STATUS_NETWORK_ERR        = 18;
        public const byte STATUS_CONNECTION_ERR     = 19;
        public const byte STATUS_STANDBY_ERR        = 20;
        public const byte STATUS_UNKNOWN_ERR        = 255;

        /// <summary>
        /// These values end a response's field list. ProcessError always ends its error line with
        /// TERM_END.
        /// </summary>
        public const byte TERM_END                  = 0;
        public const byte TERM_MORE                 = 1;
        public const byte TERM_CONT                 = 2;

        private string statusCodeName = "";
        private string statusDescription = "";
        private byte statusCode;

        public byte StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        public string StatusCodeName {
            get { return statusCodeName; }
            set { statusCodeName = value; }
        }

        public string StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }


        public ELSATRAProtocolStatus() {

        }

        /// <summary>
        /// transStruct must already be parsed, because verifyChecksum reads its Checksum. The first
        /// failure wins, so a 1100-character string gives STATUS_LENGTH_ERR whatever its checksum.
        /// "/05/12/PING:" splits on '/' into four fields ("", "05", "12", "PING:"), which is just
        /// enough.
        /// </summary>
        public static byte GetProtocolStatusCode(ref string strTransaction, ref TransactionStructure transStruct) {
            byte statusCode = ELSATRAProtocolStatus.STATUS_SUCCESS;
            string[] aryTransaction = Regex.Split(strTransaction, "/");

            if (strTransaction.Length > 1024)
                statusCode = ELSATRAProtocolStatus.STATUS_LENGTH_ERR;
            else if (aryTransaction.Length < 4)
                statusCode = ELSATRAProtocolStatus.STATUS_PARAMETER_ERR;
            else if (!verifyChecksum(strTransaction, ref transStruct))
                statusCode = ELSATRAProtocolStatus.STATUS_CHECKSUM_ERR;

            return (statusCode);
        }

        /// <summary>
        /// Adds each character's code and reduces the sum below 100 after every step, so the result
        /// is 0 to 99. For "AB" the sum is 65, then 65 + 66 = 131, which becomes 31. Convert.ToByte
        /// throws OverflowException for a character above 255.
        /// </summary>
        public static int GenerateChecksum(string strTransaction) {
            int charSum = 0;
            for (int i = 0; i < strTransaction.Length; i++) {
                charSum += Convert.ToByte(strTransaction[i]);
                charSum = charSum % 100;
            }
            return charSum;
        }

        /// <summary>
        /// The status record starts empty and is filled from the database only once the dataset is
        /// loaded. The line has the form "/to/seq/NN:name:0", followed by '/' and that line's
        /// two-digit checksum. It is added to Global.ResponseDisplayQueue.
        /// </summary>
        public static void ProcessError(ref string request, ref TransactionStructure tsRequest, byte status) {
            ELSATRAProtocolStatus avps = new ELSATRAProtocolStatus();
            if (Global._dataSetLoaded)
                Global.DBlink.GetStatusDetails(status, ref avps);
            string strMessage = string.Format(@"/{0}/{1}/{2}:{3}:{4}", tsRequest.DeviceToID, tsRequest.Sequence, string.Format("{0:00}", avps.StatusCode),
                avps.StatusCodeName, ELSATRAProtocolStatus.TERM_END);
            strMessage += string.Format("/{0:00}", ELSATRAProtocolStatus.GenerateChecksum(strMessage));
            Global.ResponseDisplayQueue.Add(strMessage);
        }

        private static bool verifyChecksum(string strMessage, ref TransactionStructure tsMessage) {
            bool validChecksum = true;
            string[] aryMessage = Regex.Split(strMessage, "/");
            // A message with no checksum passes. Otherwise the sum of everything before the last
            // '/' must equal the fifth '/' field; a missing fifth field or one that is no number
            // from 0 to 255 fails.
            if (tsMessage.Checksum != "") {
                // The sum covers everything before the last '/'. For "/05/12/PING:/31" that is
                // "/05/12/PING:", whose sum must come to 31.
                string strCheckPartial = strMessage.Substring(0, strMessage.LastIndexOf("/"));
                byte sentChecksum;
                if (aryMessage.Length < 5 || !byte.TryParse(aryMessage[4], out sentChecksum) || Convert.ToByte(GenerateChecksum(strCheckPartial)) != sentChecksum)
                    validChecksum = false;
            }
            return validChecksum;
        }

        
    }
}
