/*
 * Holds one command's database entry as Command, RequestParams and ResponseParams, each "??" until
 * filled; checkForValidRequest treats a "??" Command as not found.
 */
namespace EvreTor
{
    /// <summary>
    /// Summary description for ProtocolStructure.
    /// </summary>
    public class ProtocolStructure
    {
        //Command Info
        private string command = "??";
        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        private string requestParams = "??";
        public string RequestParams
        {
            get { return requestParams; }
            set { requestParams = value; }
        }
        
        private string responseParams = "??";
        public string ResponseParams
        {
            get { return responseParams; }
            set { responseParams = value; }
        }
    }  
}
