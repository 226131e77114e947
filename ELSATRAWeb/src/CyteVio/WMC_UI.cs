using System;
using System.Web;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace CyteVio
{
    /// <summary>
    /// <i>public class WMC_UI</i> --- class implementation to handle WMC inter-process communications. 
    /// </summary>
    public class WMC_UI
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

		public static void ProcessCommand(ref string strRequest, ref TransactionStructure tsRequest)
		{
		  // The media window is brought forward only when the device is not an extender, on Windows
		  // (user32 only exists there). The 100 ms pause follows the focus change.
		  if (Global._dsApplicationDevice.IsExtender != true && Environment.OSVersion.Platform == PlatformID.Win32NT)
		  {
            SetForegroundWindow(Global._wmcAppPtr);
            System.Threading.Thread.Sleep(100);
		  }

		  ProtocolStructure psCurrent = new ProtocolStructure();
		  Global.DBlink.GetCommandDetails("Command", tsRequest.Message, ref psCurrent);

		  string[] arrResponses = System.Text.RegularExpressions.Regex.Split(psCurrent.ResponseParams, ":");
		  string[] arrRequestParams = System.Text.RegularExpressions.Regex.Split(tsRequest.MsgParams, ":");
		  bool bLogCommand = true;

		  string responseMessage = "";
		  switch (tsRequest.Message)
		  {
			case "DISCONNECT":
			  // The DISCONNECT reply is sent before the connections are closed, with a 500 ms
			  // pause between the send and the close. Clearing bLogCommand stops a second reply
			  // from being sent below.
			  responseMessage = string.Format("/{0}/{1}/{2}:{3}:{4}:", tsRequest.DeviceToID, tsRequest.Sequence, "00", arrResponses[0], "00");
			  responseMessage += string.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(responseMessage).ToString());

			  new ELSATRAResponseHandlerOut(responseMessage);
			  System.Threading.Thread.Sleep(500);
			  TransactionEngine.CloseAllConnections();
			  bLogCommand = false;
			  break;


		  case "PLAY_MEDIA_PATH":
			string tmpParams = "";
			// This drops empty segments except the last one and then trims trailing colons. For
			// example, "a::b" becomes "a:b", and "a:b:" also becomes "a:b".
			for (int i = 0; i < arrRequestParams.Length - 1; i++)
			  if (arrRequestParams[i] != "")
				tmpParams += arrRequestParams[i] + ":";
			tmpParams += arrRequestParams[arrRequestParams.Length - 1];
			tmpParams = tmpParams.TrimEnd(':');
			Global.LogEntry.Write(string.Format("WMC_UI.ProcessCommand().{0}: Entered, Params={1}", tsRequest.Message, tmpParams));
			break;
		  }


		  string tmp = arrResponses[0] + ":";
		  // With DeviceToID 5, Sequence 7 and a first response "OK", this gives "/5/7/00:OK:00:".
		  // The checksum of that text is then appended after a "/".
		  responseMessage = string.Format("/{0}/{1}/{2}:{3}{4}:", tsRequest.DeviceToID, tsRequest.Sequence, "00", tmp, "00");
		  responseMessage += string.Format("/{0}", ELSATRAProtocolStatus.GenerateChecksum(responseMessage).ToString());

		  if (bLogCommand == true)
		  {
			new ELSATRAResponseHandlerOut(responseMessage);
		  }
		}

    }
};
