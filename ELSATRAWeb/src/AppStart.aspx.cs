using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class ELSATRAAppStart : System.Web.UI.Page
{
	protected HtmlGenericControl HGCleftFrame;
	protected HtmlGenericControl HGCdeviceFrame;
	protected HtmlGenericControl HGCmainFrame;

	/// <summary>
	/// Filled from the query string on each Page_Load; StartNewApplicationInstance later overwrites
	/// deviceName.
	/// </summary>
	private string deviceName = "";
	private string appID = "";
	private string encstrChallengeResponse = "";

	// Shared 3DES key and IV; set to the values configured on the device
	private static byte[] Key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
	private static byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

	protected new System.Web.Profile.DefaultProfile Profile
	{
		get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
	}

	protected new ASP.global_asax ApplicationInstance
	{
		get { return (ASP.global_asax)Context.ApplicationInstance; }
	}

protected void Page_Load(object sender, EventArgs e)
{
	deviceName = Request["Device"]; 
	appID = Request["AppID"];
	encstrChallengeResponse = Request["ChallengeResponse"];
    string strExpiration = Request["Expiration"];
    string strUsers = Request["Users"];
	
	// The challenge is created once and shared by every caller until a correct response replaces
	// it.
	if (Global.challengeID == null) Global.challengeID = Global.GetRandomAlphanumeric();

	if( !IsPostBack )
	{
		if( deviceName == "ELSATRA" && appID != null )
		{
			// Set up device challenge code
			if( Request.UserHostAddress != "127.0.0.1" )
			{
					// With no ChallengeResponse this is the first step of the handshake, and the
					// reply holds only the challenge.
					if( encstrChallengeResponse == null )
					{
						Response.Write( string.Format( "Challenge={0}\r\n", Global.challengeID ) );
					}
					else
					{
						// Decrypt the challenge message
						string strDecrypted = ELSATRA.Security.EncrypDecrypClass.DecryptByteString(encstrChallengeResponse, Key, IV);
						// A response that decrypts to anything other than the current challenge
						// gets an empty reply and changes no state.
						if (strDecrypted == Global.challengeID)
						{
							// A new challenge is set before processing, so the same encrypted
							// response is not accepted a second time.
							Global.challengeID = Global.GetRandomAlphanumeric();
                            Global.Product_Expiration = strExpiration;
                            Global.Product_Users = strUsers;
							ProcessPage(); 
							Global.bChallengeOK = true;
						}
					}
			}
			else
			{
				// The server sends the licence values to a local caller without the challenge
				if (strExpiration != null)
				{
					Global.Product_Expiration = strExpiration;
					Global.Product_Users = strUsers;
				}
				// Local callers always reach ProcessPage, and the licence values are replaced only
				// when Expiration is present.
				ProcessPage();
			}
		}
		else
		{
			Response.Redirect("Default.aspx");
		}
	}
}

protected void ProcessPage()
{
	if( Global.bLogInitialized )
	{
		if( !Global.teThread.IsAlive || !Global.mhThread.IsAlive )
		{
			Global.LogEntry.Write( string.Format("AppStart.ProcessPage(): Transaction Engine thread teThread.isAlive={0}", Global.teThread.IsAlive.ToString()) );
			Global.LogEntry.Write( string.Format("AppStart.ProcessPage(): Message Handler thread mhThread.isAlive={0}", Global.mhThread.IsAlive.ToString()) );
		}
	}
	// Connected means both threads are alive; a TCP client that exists but is not connected then
	// clears the flag.
	Global._connectedToServer = Global.teThread.IsAlive && Global.mhThread.IsAlive;
	if( CyteVio.TransactionEngine._tcpClient != null )
	{
		if( !CyteVio.TransactionEngine._tcpClient.Connected )
		{
			Global._connectedToServer = false;
			Global.LogEntry.Write( string.Format("AppStart.ProcessPage(): The tcpClient is not {0}", "connected to the server" ) );
		}
	}

	// If any one of the four flags is false, a new application instance is started.
	if( !Global._connectedToServer || !Global._deviceRegistered || !Global._dataSetLoaded || !Global._devicesLoaded	)
	{
		if( Request["Device"] == "ELSATRA" )
		{
			if( StartNewApplicationInstance() == true )
			{
				Response.Write("Application started\r\n");
			}
			else
			{
				Response.Write("Application failed to start\r\n");
			}
			
		}
	}
	else
	{
		if( Request["Device"] == "ELSATRA" )
		{
			// A changed AppID is stored and answered with "Application started" alone, so only a
			// later ping with the same AppID gets the device list.
			if( Request["AppID"] != Global.APP_ID )
			{
				Global.APP_ID = Request["AppID"];
				Response.Write("Application started\r\n");
				return;
			}

			string strDeviceIDList = Global.GetUpdatedDeviceIDList();
			Response.Write( string.Format("DeviceList={0}\r\n", strDeviceIDList) );
			Global.LogEntry.Write( string.Format("AppStart.ProcessPage(): PING event received from {0}.  Responded with DeviceList={0}", strDeviceIDList) );
		}
	}
}

protected bool StartNewApplicationInstance()
{
	Global.Initialize();
	if( Global.bLogInitialized )
	{
		Global.LogEntry.Write("********************************************************************************" );
		Global.LogEntry.Write("                  The Web Server APPLICATION is starting" );
		Global.LogEntry.Write("********************************************************************************" );
	}
	bool bRetVar = false;

	deviceName = string.Format("ELSATRA Web Server");
	Global.APP_ID = Request["AppID"];

	Global.GetEnvSettings();

	// StartClient's result becomes the return value, but _loadCommands is set to true whether it
	// succeeds or fails.
	bRetVar = Global.StartClient();

	Global._loadCommands = true;
	return bRetVar;
}

protected void Page_Unload(object sender, EventArgs e)
{
	// If the application is ending and the connection to the server was not successful, 
	// then stop anything left running
	if( IsPostBack && sender == this )
	{
		// Runs only on a postback raised by this page while no server connection exists: it sends
		// DISCONNECT, waits one second, then stops the client.
		if( !Global._connectedToServer )
		{
			Global.LogEntry.Write("Application End Event");

			Global._connectedToServer = false;
			CyteVio.TransactionEngine.SendMessage("/00/19/DISCONNECT:");
			System.Threading.Thread.Sleep(1000);
			Global.StopClient();
		}
	}
}
	
}
