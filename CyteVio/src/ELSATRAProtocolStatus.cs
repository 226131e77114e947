using System;
using System.Text.RegularExpressions;

namespace CyteVio
{
    /// <summary>
    /// Protocol status codes and the checks on a message before it is handled or sent.
    /// </summary>
    public class ELSATRAProtocolStatus
    {
        public const byte STATUS_SUCCESS = 0;
        public const byte STATUS_LENGTH_ERR = 1;
        public const byte STATUS_CHECKSUM_ERR = 3;
        public const byte STATUS_PARAMETER_ERR = 6;
        public const byte STATUS_NETWORK_ERR = 18;
        public const byte STATUS_UNKNOWN_ERR = 255;

        // Term field: a single message, or a multi-part transfer that follows.
        public const byte TERM_END = 0;
        public const byte TERM_MORE = 1;

        private string statusCodeName = "";
        private string statusDescription = "";
        private byte statusCode;

        public byte StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        public string StatusCodeName
        {
            get { return statusCodeName; }
            set { statusCodeName = value; }
        }

        public string StatusDescription
        {
            get { return statusDescription; }
            set { statusDescription = value; }
        }

        /// <summary>
        /// The first failing check wins: longer than 1024 characters, fewer than four '/' fields,
        /// then a wrong checksum.
        /// </summary>
        public static byte GetProtocolStatusCode(ref string strTransaction, ref TransactionStructure transStruct)
        {
            byte statusCode = STATUS_SUCCESS;

            if (strTransaction.Length > 1024)
                statusCode = STATUS_LENGTH_ERR;
            else if (Regex.Split(strTransaction, "/").Length < 4)
                statusCode = STATUS_PARAMETER_ERR;
            else if (!verifyChecksum(strTransaction, ref transStruct))
                statusCode = STATUS_CHECKSUM_ERR;

            return statusCode;
        }

        /// <summary>
        /// Sum of the character codes, kept modulo 100 at each step.
        /// </summary>
        public static int GenerateChecksum(string strTransaction)
        {
            int charSum = 0;
            for (int i = 0; i < strTransaction.Length; i++)
            {
                charSum += Convert.ToByte(strTransaction[i]);
                charSum = charSum % 100;
            }
            return charSum;
        }

        /// <summary>
        /// Shows the error reply for this message in the response display.
        /// </summary>
        public static void ProcessError(ref string request, ref TransactionStructure tsRequest, byte status)
        {
            ELSATRAProtocolStatus avps = new ELSATRAProtocolStatus();
            avps.StatusCode = status;
            if (Application._dataSetLoaded)
                Application.DBlink.GetStatusDetails(status, ref avps);
            string strMessage = string.Format(@"/{0}/{1}/{2:00}:{3}:{4}", tsRequest.DeviceToID, tsRequest.Sequence, avps.StatusCode, avps.StatusCodeName, TERM_END);
            strMessage += string.Format("/{0}", GenerateChecksum(strMessage));
            Application.ResponseDisplayQueue.Add(strMessage);
        }

        /// <summary>
        /// A message without a checksum passes; otherwise the text after the last '/' must equal the
        /// checksum of everything before it.
        /// </summary>
        private static bool verifyChecksum(string strMessage, ref TransactionStructure tsMessage)
        {
            if (tsMessage.Checksum == "")
                return true;

            int iLastSlash = strMessage.LastIndexOf("/");
            int iChecksum;
            return int.TryParse(strMessage.Substring(iLastSlash + 1), out iChecksum) &&
                GenerateChecksum(strMessage.Substring(0, iLastSlash)) == iChecksum;
        }
    }
}
