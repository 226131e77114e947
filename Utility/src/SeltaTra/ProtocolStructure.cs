/*
 * Two plain holders filled by DataConnection lookups: GetStatusDetails fills ELSATRAProtocolStatus
 * from one StatusCodes row, and GetCommandDetails fills ProtocolStructure from one CommandList
 * row. When no row matches, those lookups put a freshly constructed instance in place of the
 * caller's object, so the defaults stand for "not found". ELSATRAProtocolStatus also carries byte
 * constants for status results and a separate TERM group.
 */
using System.Linq;

namespace SeltaTra
{
    /// <summary>
    /// Represents the BOX connection response from device
    /// </summary>
    public class ELSATRAProtocolStatus
    {
        #region Constants
        /// <summary>
        /// Codes run from 0 to 21 with gaps at 8, 12 and 15; 0xFF stands apart as the unknown-error
        /// value.
        /// </summary>
        public const byte STATUS_SUCCESS            = 0;
        public const byte STATUS_LENGTH_ERR         = 1;
        public const byte STATUS_CHARACTER_ERR      = 2;
        public const byte STATUS_CHECKSUM_ERR       = 3;
        public const byte STATUS_DEVICE_UNK         = 4;
        public const byte STATUS_DEVICE_ERR         = 5;
        public const byte STATUS_PARAMETER_ERR      = 6;
        public const byte STATUS_INVALID_MEDIA_NAME = 7;
        public const byte STATUS_REQUEST_INVALID    = 9;
        public const byte STATUS_REQUEST_UNK        = 10;
        public const byte STATUS_REQUEST_PARAM      = 11;
        public const byte STATUS_DEVICECONFLICT     = 13;
        public const byte STATUS_INVALID_SEQUENCE   = 14;
        public const byte STATUS_PASSCODE           = 16;
        public const byte STATUS_CONTENT_ERR        = 17;
        public const byte STATUS_NETWORK_ERR        = 18;
        public const byte STATUS_CONNECTION_ERR     = 19;
        public const byte STATUS_STANDBY_ERR        = 20;
        public const byte STATUS_MEDIA_CENTER_ERR   = 21;
        public const byte STATUS_UNKNOWN_ERR        = 0xFF;

        /// <summary>
        /// A separate group of byte values. TERM_END shares 0 with STATUS_SUCCESS, so which set a
        /// byte belongs to has to come from context.
        /// </summary>
        public const byte TERM_END                  = 0x00;
        public const byte TERM_MORE                 = 0x01;
        public const byte TERM_CONT                 = 0x02;

        #endregion Constants
        #region Member Variables
        /// <summary>
        /// Starts at 0, the value of STATUS_SUCCESS, and the two strings start empty rather than
        /// null.
        /// </summary>
        private byte statusCode;
        private string statusCodeName = "";
        private string statusDescription = "";
        #endregion Member Variables
        #region Accessors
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
        #endregion Accessors

        public ELSATRAProtocolStatus()
        {

        }
    }
    /// <summary>
    /// Represents the client protocol return value.
    /// </summary>
    public class ProtocolStructure
    {
        #region Constants
        #endregion Constants

        #region Member Variables
        /// <summary>
        /// "??" marks a field never filled from CommandList; GetCommandDetails copies the command
        /// and both parameter strings as text.
        /// </summary>
        private string command = "??";
        private string requestParams = "??";
        private string responseParams = "??";
        #endregion Member Variables

        #region Accessors
        public string Command
        {
            get { return command; }
            set { command = value; }
        }
        public string RequestParams
        {
            get { return requestParams; }
            set { requestParams = value; }
        }
        public string ResponseParams
        {
            get { return responseParams; }
            set { responseParams = value; }
        }
        #endregion Accessors

        public ProtocolStructure()
        {

        }
    }

}
