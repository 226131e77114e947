using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.MediaCenter;

using Utility.Logging;

namespace CyteVio
{
    /// <summary>
    /// The TCP link to the ELSATRA server: TransactionClient connects to Application.SERVER on
    /// TCP_PORT and queues everything it reads for ELSATRAMessageHandler until the link drops.
    /// </summary>
    public class TransactionEngine
    {
        public const int TCP_PORT = 10000;
        private const string LOGFILENAME = "TransactionEngine";

        public static StreamWriter _clientStreamWriter;
        public static NetworkStream _clientSockStream;
        public static TcpClient _tcpClient;

        public static Log LogEntry = new Log();

        public static void TransactionClient()
        {
            LogEntry.EnableLog = true;
            LogEntry.Path = Application.LogEntry.Path;
            LogEntry.Filename = LOGFILENAME;
            LogEntry.Initialize();
            byte[] bytes = new byte[4096];

            try
            {
                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: Attempting to establish connection to '{0}:{1}'", Application.SERVER, TCP_PORT));
                _tcpClient = new TcpClient(Application.SERVER, TCP_PORT);
                _clientSockStream = _tcpClient.GetStream();
                // The protocol's lines end with CRLF on every platform.
                _clientStreamWriter = new StreamWriter(_clientSockStream);
                _clientStreamWriter.NewLine = "\r\n";
                Application._connectedToServer = true;
                LogEntry.Write("TransactionEngine.TransactionClient: Connected to server");
            }
            catch (Exception ex)
            {
                LogEntry.Write("TransactionEngine.TransactionClient(): Exception: Connection to server failed: " + ex);
                Application._connectedToServer = false;
                return;
            }

            try
            {
                // The server opens with CONNECTED, the reply to the CONNECT it makes for this link.
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    ELSATRARequestHandlerOut._alRequestListOut.Add("/00/01/CONNECT:");
                }

                while (Application._connectedToServer)
                {
                    int iBytesRead;
                    try
                    {
                        iBytesRead = _clientSockStream.Read(bytes, 0, bytes.Length);
                    }
                    catch
                    {
                        break;
                    }

                    // Zero bytes: the server closed the link.
                    if (iBytesRead == 0)
                        break;

                    lock (Application._BigLock)
                    {
                        ELSATRAMessageHandler._alMessageList.Add(Encoding.ASCII.GetString(bytes, 0, iBytesRead));
                    }
                    Thread.Sleep(5);
                }
                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: TCP read loop exited, _connectedToServer={0}", Application._connectedToServer));
            }
            catch (Exception ex)
            {
                LogEntry.Write(string.Format("TransactionEngine.TransactionClient: Exception: \r\n{0}", ex));
            }
            finally
            {
                CloseAllConnections();
            }
        }

        public static void CloseAllConnections()
        {
            LogEntry.Write("TransactionEngine.CloseAllConnections(): Dropped connection");

            lock (Application._BigLock)
            {
                if (_clientStreamWriter != null)
                    _clientStreamWriter.Close();

                if (_clientSockStream != null)
                    _clientSockStream.Close();

                if (_tcpClient != null)
                    _tcpClient.Close();

                Application._connectedToServer = false;
            }
        }

        /// <summary>
        /// Writes one line to the server; false when it could not be sent.
        /// </summary>
        public static bool SendMessage(string strMessage)
        {
            try
            {
                _clientStreamWriter.WriteLine(strMessage);
                _clientStreamWriter.Flush();
                LogEntry.Write(string.Format("TransactionEngine.SendMessage(): Sent: {0}", strMessage));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Carries out, on this Media Center, the requests that the server routes to this device, and
    /// answers each with the reply named in CommandList.
    /// </summary>
    public class WMC_UI
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void ProcessCommand(ref string strRequest, ref TransactionStructure tsRequest)
        {
            // Media Center is brought to the front on the PC itself; there is no such window on an
            // extender, nor outside Windows.
            if (Application.ThisDevice.IsExtender != true && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetForegroundWindow(Application._wmcAppPtr);
                Thread.Sleep(100);
            }

            ProtocolStructure psCurrent = new ProtocolStructure();
            Application.DBlink.GetCommandDetails("Command", tsRequest.Message, ref psCurrent);

            string[] arrResponses = Regex.Split(psCurrent.ResponseParams, ":");
            string[] arrRequestParams = Regex.Split(tsRequest.MsgParams, ":");
            string responseMessage = string.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, "00", arrResponses[0], "00");
            responseMessage += string.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(responseMessage));

            switch (tsRequest.Message)
            {
                case "DISCONNECT":
                    // The reply goes out before the link is closed.
                    new ELSATRAResponseHandlerOut(responseMessage);
                    Thread.Sleep(500);
                    TransactionEngine.CloseAllConnections();
                    return;

                case "PLAY_MEDIA_PATH":
                case "PLAY_MEDIA":
                    // PLAY_MEDIA arrives with the full path the server resolved.
                    // A path may hold ':' (a drive letter), so the parameters are joined again.
                    string tmpParams = "";
                    for (int i = 0; i < arrRequestParams.Length - 1; i++)
                        if (arrRequestParams[i] != "")
                            tmpParams += arrRequestParams[i] + ":";
                    tmpParams += arrRequestParams[arrRequestParams.Length - 1];
                    tmpParams = tmpParams.TrimEnd(':');
                    Application.LogEntry.Write(string.Format("WMC_UI.ProcessCommand().{0}: Entered, Params={1}", tsRequest.Message, tmpParams));
                    ELSATRAMessageHandler._application.MediaCenterEnvironment.PlayMedia(MediaType.Video, tmpParams, false);
                    break;
            }

            new ELSATRAResponseHandlerOut(responseMessage);
        }
    }
}
