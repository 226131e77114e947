/*
 * Keeps one TCP session to the server on port 10000 and feeds what it receives into a shared
 * message queue. TransactionClient connects, queues a connect request for sending, builds the
 * reader and writer, then blocks on reads and appends each decoded chunk to the handler's list
 * under Global._BigLock. A socket error, a zero-byte read or any other exception ends the loop,
 * and the finally block tears everything down through CloseAllConnections. SendMessage writes
 * through the static writer that TransactionClient creates, so it can only succeed while that
 * session is open. Global._connectedToServer is the shared flag the other code reads.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using CyteVio;
using System.Data;


namespace CyteVio
{
    public class TransactionEngine
    {
        public const int TCP_PORT = 10000;
        
        /// <summary>
        /// These static connection objects are created in TransactionClient, used by SendMessage
        /// and closed by CloseAllConnections, so the class holds one session at a time.
        /// </summary>
        public static StreamReader _clientStreamReader;
        public static StreamWriter _clientStreamWriter;
        public static NetworkStream _clientSockStream;
        public static TcpClient _tcpClient;

        private static string _SERVER_LAN_IP = Global.SERVER_LAN_IP;
        private static Global.DeviceStructure _thisDevice = Global._dsApplicationDevice;

        public static Utility.Logging.Log LogEntry = new Utility.Logging.Log();
        private static string LOGFILENAME = "TransactionEngine";

        /// <summary>
        /// Runs until the connection ends, so it holds the calling thread for the whole session.
        /// </summary>
        public static void TransactionClient()
        {
            LogEntry.EnableLog = true;
            LogEntry.Path = Global.LogEntry.Path;
            LogEntry.Filename = LOGFILENAME;
            // The log is set up before the first Write so every entry goes to the
            // TransactionEngine file.
            LogEntry.Initialize();
            LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Started"));
            int iBytesRead;
            byte[] bytes = new byte[4096];
    
            // Connect to IP address
            try
            {     
                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: Attempting to establish connection to '{0}:{1}'", Global.SERVER_LAN_IP, TransactionEngine.TCP_PORT));
                // The constructor connects right away and throws on failure; the catch then clears
                // the flag and the method returns without reading.
                _tcpClient = new TcpClient(Global.SERVER_LAN_IP, TCP_PORT);
                Global._connectedToServer = true;

                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Connected to server"));
            }
            catch (Exception ex)
            {
                LogEntry.Write("TransactionEngineTransactionClient(): Exception: Connection to server failed: " + ex);
                Global._connectedToServer = false;
            }

            if (Global._connectedToServer)
            {
                try
                {
                    // Need to add a this device connected message to the queue first upon startup.
                    lock (ELSATRAMessageHandler.MessageLock)
                    {
                        // Send Connected Message
                        ELSATRARequestHandlerOut._alRequestListOut.Add("/00/01/CONNECT:");
                    }

                    // Client Connection Established
                    LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Setting up network stream for read/write"));
                    _clientSockStream = _tcpClient.GetStream();

                    _clientStreamReader = new StreamReader(_clientSockStream);
                    _clientStreamWriter = new StreamWriter(_clientSockStream);
                    // The server splits lines on CRLF, on every platform.
                    _clientStreamWriter.NewLine = "\r\n";
                    LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Socket streams created"));

                    // The flag is only checked after a Read returns, because Read blocks until
                    // data arrives or the socket fails.
                    while (Global._connectedToServer)
                    {
                        iBytesRead = 0;
                        try
                        {
                            if (Global.logLongMessages)
                            {
                                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Attempting to read from stream"));
                            }

                            // Blocks until the server sends a message
                            iBytesRead = _clientSockStream.Read(bytes, 0, 4096);
                        }
                        catch
                        {
                            //a socket error has occured
                            break;
                        }

                        // Read returns 0 when the server closes the connection normally.
                        if (iBytesRead == 0)
                        {
                            //the client has disconnected from the server
                            break;
                        }

                        //message has successfully been received
                        ASCIIEncoding encoder = new ASCIIEncoding();
                        // Each entry is one Read's chunk, not one message, since TCP keeps no
                        // message boundaries; for example, a 6000-byte burst may arrive as a
                        // 4096-byte entry and then a 1904-byte entry.
                        string strRXMessage = encoder.GetString(bytes, 0, iBytesRead);

                        // Add the received message to the recevied message queue, instead of processing it out from within the transaction engine
                        lock (Global._BigLock)
                        {
                            ELSATRAMessageHandler._alMessageList.Add(strRXMessage);
                        }

                        // A 5 ms pause comes after each chunk is queued and before the next read.
                        System.Threading.Thread.Sleep(5);
                    }
                    LogEntry.Write(string.Format("TransactionEngine.TransactionClient: TCP read While loop exited, _connectedToServer={0}", Global._connectedToServer.ToString()));
                    
                }
                catch (Exception ex)
                {
                    LogEntry.Write(string.Format("TransactionEngine.TransactionClient: Exception: \r\n{0}", ex));
                    Global._connectedToServer = false;
                }
                finally
                {
                    LogEntry.Write(string.Format("TransactionEngine.TransactionClient: {0}", "Finally block entered"));
                    // The finally block covers the break paths and the exception path, so the
                    // streams are closed however the loop ends.
                    CloseAllConnections();
                }
            }
        }

        /// <summary>
        /// Closes the writer, reader, stream and client, skipping any that are null, and clears the
        /// connected flag while holding _BigLock. The fields are not set back to null afterwards.
        /// </summary>
        public static void CloseAllConnections()
        {
            LogEntry.Write(string.Format("*********************Dropped Connection: TransactionEngine.CloseAllConnections(): "));

            lock (Global._BigLock)
            {
                if (_clientStreamWriter != null)
                    _clientStreamWriter.Close();

                if (_clientStreamReader != null)
                    _clientStreamReader.Close();

                if (_clientSockStream != null)
                    _clientSockStream.Close();

                if (_tcpClient != null)
                    _tcpClient.Close();

                Global._connectedToServer = false;
            }
        }




        /// <summary>
        /// Returns false instead of throwing. This happens when the writer is still null before a
        /// session exists, and when it has already been closed by CloseAllConnections.
        /// </summary>
        public static bool SendMessage(string strMessage)
        {
            try
            {
                _clientStreamWriter.WriteLine(strMessage);
                // Flush sends the CRLF-terminated line at once instead of leaving it in the
                // writer's buffer.
                _clientStreamWriter.Flush();
                LogEntry.Write(string.Format("TransactionEngine.SendMessage(): Sent: {0}\r\n", strMessage));

                // The match ignores case through ToUpper, and any message containing DISCONNECT is
                // written to the log a second time.
                if (strMessage.ToUpper().Contains("DISCONNECT"))
                {
                    LogEntry.Write(string.Format("TransactionEngine.SendMessage(): Sent: {0}\r\n", strMessage));
                }

                return true;
                
            }
            catch
            {
                return false;
            }
        }

    }

}
