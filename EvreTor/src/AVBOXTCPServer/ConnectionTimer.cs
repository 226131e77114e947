using System.Net.Sockets;
using System.Timers;

namespace AVBOXTCPServer
{
    public class ConnectionTimer
    {
        private System.Timers.Timer connTimer = new System.Timers.Timer();
        private TCPConnection connID;

        public System.Timers.Timer ConnTimer
        {
            get
            {
                return connTimer;
            }
            set
            {
                connTimer = value;
            }
        }

        public TCPConnection ConnID
        {
            get
            {
                return connID;
            }
            set
            {
                connID = value;
            }
        }
    }
}
