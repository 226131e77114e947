using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using EvreTor;
using static EvreTor.Global;
using System.IO;

using System.Data.SqlClient;
using System.Data;
using System.Timers;

namespace AVBOXTCPServer
{
    public class TCPConnection
    {

        //-------------------------------------------------------
        // Member variables and methods
        //-------------------------------------------------------

        public static object BigLock = new Object();

        private const int MaxConnections = 25;

        private Socket socket;
        private static int numConnections = 0;

        public StreamReader Reader;
        public StreamWriter Writer;
        public NetworkStream _clientSockStream;

        

        public string _responseBuffer;
        public static bool bGlobalShutdown = false;

        private System.Timers.Timer connectionTimer = new System.Timers.Timer();

        private static ArrayList connections = new ArrayList();
        public static ArrayList alActiveConnectionList = new ArrayList();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const byte TYPE_CONNECT = 0x00;
        private const byte TYPE_REQUEST = 0x01;
        private const byte TYPE_RESPONSE = 0x02;
        private const byte TYPE_AUTHENTICATE = 0x03;
        private const byte TYPE_REGISTER = 0x04;
        private const byte TYPE_DISCONNECT = 0xff;		

        public TCPConnection(Socket socket)
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.TCPConnection(): {0}", "Entered"));

            //If we are not attempting to kill this server, 
            //then this is the default code path.
            
            this.socket = socket;
            _clientSockStream = new NetworkStream(socket);
            Reader = new StreamReader(new NetworkStream(socket, false));
            Writer = new StreamWriter(new NetworkStream(socket, true));
            Writer.NewLine = "\r\n";

            if (numConnections <= Global.intMaxDevices)
            {
                // A New connection has been made so send the connection up to the UI thread
                new Thread(new ThreadStart(ClientConnection)).Start();
            }
            else
            {
                string strMsg = String.Format("/{0}/{1}/{2}", "00", "10", "REFUSE:");
                new ELSATRAMessageHandler(strMsg, this);
                LogEntry.Write(String.Format("AVBOXTCPConnection.TCPConnection(): {0}", "Connection REFUSED"));

                Reader.Close();
                Writer.Close();
            }
        }

        private void ClientConnection()
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.ClientConnection(): {0}", "Entered"));

            if(!connectionTimer.Enabled)
            {
                connectionTimer.Close();
                connectionTimer.Elapsed += new ElapsedEventHandler(OnConnectionTimerEvent);
                connectionTimer.Interval = 60000;
                connectionTimer.Enabled = true;
            }

            byte[] bteBuffer = new byte[4096];	// buffer to store incoming data.  4096 is more than enough!!!

            try
            {
                try
                {
                    OnConnect();

                    LogEntry.Write(String.Format("AVBOXTCPConnection.ClientConnection(): {0}", "Monitoring stream for incoming data"));

                    //***************************************
                    //*     MAIN CLIENT CONNECTION LOOP     *
                    //***************************************
                    while (socket.Connected)
                    {
                        int nRecv = 0;

                        // Check the stream for pending data
                        try
                        {
                            nRecv = _clientSockStream.Read(bteBuffer, 0, 4096);
                            LogEntry.Write(String.Format("AVBOXTCPConnection.ClientConnection(): {0}", "New Message received"));
                        }
                        catch
                        {
                            break; //exit on error, most likely closure
                        }

                        // The socket has been closed by the remote host
                        if (nRecv == 0)
                        {
                            break;
                        }

                        string strRecv;
                        ASCIIEncoding enc = new System.Text.ASCIIEncoding();
                        strRecv = enc.GetString(bteBuffer, 0, nRecv);

                        string[] strLines = Regex.Split(strRecv, "\r\n");

                        foreach (string line in strLines)
                        {
                            if (line != "")
                            {
                                LogEntry.Write(String.Format("{0}", line));

                                //reset timeout for device
                                ResetDeviceTicks(this);

                                new ELSATRAMessageHandler(line, this);

                            }

                        }

                        // Give the CPU a MAX-Sleepin'
                        System.Threading.Thread.Sleep(5);
                        // Shouldn't do Thread.Sleep(1), busy loop when making a heavy loaded server
                        // but Sleep(0) should be avoided too, else busy loop when server is idle

                    }
                }
                catch (Exception ex)
                {
                    LogEntry.Write("TCPConnection.ClientConnection(): FAILED\r\n" + ex);
                    Console.WriteLine("Client Disconnected abnormally");
                }
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    TCPConnection.Disconnect(this);
                }
            }
        }

        /******************************************************************************/
        // Called when a new connection is made

        private void OnConnect()
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.OnConnect(): {0}", "Entered"));

            // Get the connected remote IP and ip address
            string ipAndPort = socket.RemoteEndPoint.ToString();
            //split into ip and port strings
            string[] connInfo = ipAndPort.Split(new char[] { ':' });
            string strConnHost = Dns.GetHostEntry(connInfo[0]).HostName;
            string strConnAddr = connInfo[0];

            //store the connection...
            ConnectionStructure cs = new ConnectionStructure();
            cs.Connector = this;
            cs.DeviceIP = strConnAddr;

            lock (BigLock)
            {
                // Insert the connection into the list of clients together with its entry, so that
                // CleanUpActiveConnectionList on another connection's thread does not close it.
                connections.Add(this);
                alActiveConnectionList.Add(cs);
            }

            //Request the Device ID
            string seqID = GetNextRequestSequenceID("00");
            string strMsg = String.Format("/{0}/{1}/{2}", "00", seqID, "CONNECT:");
            new ELSATRAMessageHandler(strMsg, this);

            LogEntry.Write(String.Format("AVBOXTCPConnection.OnConnect(): Connection established from: {0}:{1}", strConnAddr, strConnHost));
            LogEntry.Write(String.Format("AVBOXTCPConnection.OnConnect(): Total number of active connections: {0}", alActiveConnectionList.Count));


            CleanUpActiveConnectionList();
        }

        public static void Disconnect(TCPConnection connector)
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): {0}", "Entered"));

            if (connector != null)
            {
                //close the underlying connection
                lock (BigLock)
                {
                    if (connector.socket.Connected)
                    {
                        connector.socket.Close();
                        connector.Reader.Close();
                        connector.Writer.Close();
                    }
                }

                foreach (ConnectionStructure temp in alActiveConnectionList)
                {
                    if (temp.Connector == connector)
                    { 
                        LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): Connection dropped from: {0}", temp.DeviceName));
                        Console.WriteLine(String.Format("Connection dropped from: {0}", temp.DeviceName));

                        //am removing the device from the connection list here, in making sure that if its the web controller we dont terminate the server
                        lock (BigLock)
                        {
                            alActiveConnectionList.Remove(temp);
                        }

                        if (temp.DeviceName == "ELSATRA Web Server" && !bGlobalShutdown)
                        {
                            //the web controller has crashed so restart it
                            EvreTorApp.StartLocalWebServer();
                        }

                        LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): Total number of active connections: {0}", alActiveConnectionList.Count));
                        break;
                    }
                }
                
                CleanUpActiveConnectionList();

                // Broadcast list of available devices except to that just disconnected
                LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): {0}", "Broadcasting list of available devices"));
                string strMsg = String.Format("/{0}/{1}/{2}", "00", "00", "GET_AVAILABLE_DEVICES:");
                new ELSATRAMessageHandler(strMsg, connector);

                //Remove any open requests from the requestList
                LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): {0}", "Removing open requests from requestList"));
                ArrayList tempRQList;
                lock (BigLock)
                {
                    tempRQList = new ArrayList(ELSATRARequestHandlerIn.requestList);
                }
                foreach (TransactionStructure transTemp in tempRQList)
                {
                    if(transTemp.Connector == connector)
                    {
                        lock (BigLock)
                        {
                            ELSATRARequestHandlerIn.requestList.Remove(transTemp);
                        }
                        LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): {0} removed from requestList", transTemp.Message));
                    }
                }
            }
        }

        public static void DisconnectAll()
        {
            bGlobalShutdown = true;

            lock(BigLock)
            {
                foreach (ConnectionStructure connObj in alActiveConnectionList)
                {
                    if (connObj.Connector != null && connObj.Connector.socket.Connected)
                    {
                        connObj.Connector._clientSockStream.Close();
                        connObj.Connector.socket.Close();
                        connObj.Connector.Reader.Close();
                        connObj.Connector.Writer.Close();
                    }
                }

                foreach (TCPConnection temp in connections)
                {
                    if (temp.socket.Connected)
                    {
                        temp._clientSockStream.Close();
                        temp.socket.Close();
                        temp.Reader.Close();
                        temp.Writer.Close();
                    }
                }
            }
        }

        public static void CleanUpActiveConnectionList()
        {
            ArrayList cleanUpConnList = new ArrayList(alActiveConnectionList);

            foreach (ConnectionStructure cs in cleanUpConnList)
            {
                if (cs.DeviceID != 0x00)
                {
                    if (cs.Connector == null)
                    {
                        //remove device from list
                        lock (BigLock)
                        {
                            alActiveConnectionList.Remove(cs);
                        }

                        if (cs.DeviceName == "ELSATRA Web Server")
                        {
                            EvreTorApp.StartLocalWebServer();
                        }
                    }
                    else if (!cs.Connector.socket.Connected)
                    {
                        //remove device from list
                        lock (BigLock)
                        {
                            alActiveConnectionList.Remove(cs);
                        }

                        if (cs.DeviceName == "ELSATRA Web Server")
                        {
                            EvreTorApp.StartLocalWebServer();
                        }
                    }
                }
            }

            //also run through connections list
            ArrayList tempConnList = new ArrayList(connections);

            foreach (TCPConnection conn in tempConnList)
            {
                bool connFound = false;

                foreach (ConnectionStructure cs in alActiveConnectionList)
                {
                    if (cs.Connector == conn)
                    {
                        connFound = true;
                        break;
                    }
                }

                if (!connFound)
                {
                    conn._clientSockStream.Close();
                    lock (BigLock)
                    {
                        connections.Remove(conn);
                    }
                }
            }
        }
        public static void ResetDeviceTicks(TCPConnection conn)
        {
            foreach (ConnectionStructure temp in alActiveConnectionList)
            {
                if (temp.Connector == conn)
                {
                    temp.TimerTicks = 0;
                }
            }
        }

        private static void OnConnectionTimerEvent(Object source, ElapsedEventArgs e)
        {
            ArrayList devToRemove = new ArrayList();
            //Check the timeouts and drop devices if no comms
            int iTimeout = 20;//in 60 second intervals

            lock (BigLock)
            {

                foreach (ConnectionStructure connStruc in alActiveConnectionList)
                {
                    if (connStruc.DeviceType == "Web Controller" && connStruc.DeviceName != "ELSATRA Web Server")
                    {
                        connStruc.TimerTicks++;
                        if (connStruc.TimerTicks >= iTimeout)
                        {
                            //reset timeout for device
                            connStruc.TimerTicks = 0;
                        }
                    }
                }
            } //end lock

            //remove devices that didnt respond after remove each from the device list
            foreach (byte devIDRemove in devToRemove)
            {
                foreach (ConnectionStructure connStruc in alActiveConnectionList)
                {
                    if (connStruc.DeviceID == devIDRemove)
                    {
                        alActiveConnectionList.Remove(connStruc);
                        if (connStruc.DeviceName == "ELSATRA Web Server")
                        {
                            EvreTorApp.StartLocalWebServer();
                        }
                            
                        break;
                    }
                }
            }

            //send new list of devices if devices removed
            if (devToRemove.Count > 0)
            {
                //Send back list of available devices
                LogEntry.Write(String.Format("AVBOXTCPConnection.Disconnect(): {0}", "Broadcasting list of available devices"));
                string strMsg = String.Format("/{0}/{1}/{2}", "00", "00", "GET_AVAILABLE_DEVICES:");
                new ELSATRAMessageHandler(strMsg, null);
            }
        }

        public static bool SendResponse(string response, TCPConnection conn)
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.SendResponse(): {0}", "Entered"));

            try
            {
                lock (BigLock)
                {
                    conn.Writer.WriteLine(response);
                    conn.Writer.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogEntry.Write(String.Format("AVBOXTCPConnection.SendResponse(): {0}", "FAILED"));
                LogEntry.Write(String.Format("Exception: {0}", ex));

                //if unable to send, clean up the connection and assume it is defunct!
                CleanUpActiveConnectionList();

                return false;
            }
        }

        public static bool SendMessage(string strMessage, TCPConnection conn)
        {
            try
            {
                conn.Writer.WriteLine(strMessage);
                conn.Writer.Flush();
                LogEntry.Write(String.Format("TransactionEngine.SendMessage(): Sent: {0}\r\n", strMessage));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool BroadcastEventMessage(string strMessage)
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.BroadcastEventMessage(): {0}", "Entered"));

            List<ConnectionStructure> deadConnections = new List<ConnectionStructure>();

            lock (BigLock)
            {
                foreach (ConnectionStructure connStruc in alActiveConnectionList)
                {
                    //don't send broadcast event messages to the SIP server or the programme manager (filter) or 
                    //to devices that cannot handle events
                    if (connStruc.DeviceID != 0 && connStruc.DeviceEventsEnabled)
                    {
                        
                        //Also don't send to web devices(since they are caching their data), but only to the web server itself
                        if (connStruc.DeviceType != "Web Controller" || connStruc.DeviceName == "ELSATRA Web Server")
                        {
                            try
                            {
                                LogEntry.Write(String.Format("Broadcasting to: {0} ({1})", connStruc.DeviceName, connStruc.DeviceType));

                                connStruc.Connector.Writer.WriteLine(strMessage);
                                connStruc.Connector.Writer.Flush();
                            }
                            catch(Exception ex)
                            {
                                LogEntry.Write(String.Format("AVBOXTCPConnection.BroadcastEventMessage(): FAILED Broadcast to Device: {0} ({1})", connStruc.DeviceID, connStruc.DeviceName));

                                LogEntry.Write(String.Format("Exception: {0}", ex));

                                deadConnections.Add(connStruc);
                            }

                        }
                    }
                }
            }

            foreach (ConnectionStructure connStruc in deadConnections)
            {
                LogEntry.Write(String.Format("AVBOXTCPConnection.BroadcastEventMessage(): Disconnecting Device: {0} ({1})", connStruc.DeviceID, connStruc.DeviceName));
                Disconnect(connStruc.Connector);
            }

            return true;
        }
 
        public static bool SendXMLDataSet(DataSet ds, TCPConnection conn)
        {
            LogEntry.Write(String.Format("AVBOXTCPConnection.SendXMLDataSet(): {0}", "Entered"));

            try
            {
                lock (BigLock)
                {
                    ds.WriteXml(conn.Writer);
                    conn.Writer.Flush();
                }
                SendResponse("\r\n", conn);
                return true;
            }
            catch (Exception ex)
            {
                LogEntry.Write(String.Format("AVBOXTCPConnection.SendXMLDataSet(): {0}", "FAILED"));
                LogEntry.Write(String.Format("Exception: {0}", ex));
                return false;
            }
        }

        private static string GetNextRequestSequenceID(string strDeviceID)
        {
            string response = "??";
            LogEntry.Write(String.Format("AVBOXTCPConnection.GetNextRequestSequenceID(): {0}", "Entered"));

            try
            {
                //check each and every one where the DeviceToID == strDeviceID
                for (int i = 1; i < 10; i++)
                {
                    bool sequenceIDAvailable = true;
                    lock (BigLock)
                    foreach (TransactionStructure trans in ELSATRARequestHandlerIn.requestList)
                    {
                        if (trans != null && trans.DeviceToID == strDeviceID && trans.Sequence.ToString() == String.Format("{0:00}", i))
                        {
                            //the sequence number is unavailable to use as a sequence ID
                            sequenceIDAvailable = false;
                            break;
                        }
                    }
                    if (sequenceIDAvailable == true)
                    {
                        response = String.Format("{0:00}", i);
                        break;
                    }
                    response = "??";
                }//end for
            }
            catch (Exception ex)
            {
                LogEntry.Write(String.Format("AVBOXTCPConnection.GetNextRequestSequenceID(): {0}", "FAILED"));
                LogEntry.Write(String.Format("Exception: {0}", ex));
                response = "??";
            }
            return response;
        }
    }
}
