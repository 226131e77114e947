/*
 * Holds three text values for one protocol command: its name, its request parameters and its
 * response parameters. Each starts as "??" until a caller sets it through the matching property.
 */
using System.Xml.XPath;
using System.Xml.Xsl;

namespace CyteVio
{
    public class ProtocolStructure
    {
        private string command = "??";
        private string requestParams = "??";
        private string responseParams = "??";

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
    }
}
