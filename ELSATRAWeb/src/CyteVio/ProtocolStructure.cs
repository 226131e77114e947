/*
 * Holds a command string with its request and response parameter strings as plain get/set
 * properties over backing fields. Each field starts as "??", so a value never assigned reads back
 * as that marker rather than null or empty.
 */
using CyteVio;

namespace CyteVio
{
    /// <summary>
    /// Structure for mapping Protocol stuff...
    /// </summary>
    public class ProtocolStructure
    {
        /// <summary>
        /// Any string may be assigned, including null, because the setter stores the value without
        /// checks.
        /// </summary>
        private string command = "??";
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }

        private string requestParams = "??";
        public string RequestParams
        {
            get
            {
                return requestParams;
            }
            set
            {
                requestParams = value;
            }
        }

        private string responseParams = "??";
        public string ResponseParams
        {
            get
            {
                return responseParams;
            }
            set
            {
                responseParams = value;
            }
        }
    }
}
