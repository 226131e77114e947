/*
 * Starts the server's control panel as a single instance and closes the main connection once the
 * panel is shut. Main first takes a named mutex; if another process holds it, a second launch
 * shows a message and exits, and the mutex is closed on both paths. ELSATRAMessageHandler parses
 * each incoming message and routes it, by its status field, to request, response or error
 * handling.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using System.Reflection;
using System.Windows;

namespace EvreTor
{
	static class Program
	{
		private static string appGuid = "";
		/// <summary>
		/// Configure the working environment
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The Global\ prefix places the mutex name in the namespace shared by all sessions, so
			// a copy started in another session is refused too.
			appGuid				  = typeof(Program).GUID.ToString();

			System.Threading.Mutex mutex = new System.Threading.Mutex(false, @"Global\" + appGuid);
			
			try
			{
				// A zero timeout tests for the mutex and takes it without waiting; false means
				// another process holds it.
				if (!mutex.WaitOne(0, false))
				{
					MessageBox.Show("An instance of the ELSATRA Server is already running");
					return;
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				GC.Collect();
				// Blocks until the ControlPanel form closes; only then does the code after the try
				// run.
				Application.Run(new ControlPanel());
			}
			finally
			{
				if (mutex != null)
				{
					mutex.Close();
				}
			}
			
			if (EvreTorApp.connMain != null && EvreTorApp.connMain.Connected)
			{
				EvreTorApp.connMain.Blocking = false;
				EvreTorApp.connMain.Close();
			}
			
			Application.Exit();
		}

		/// <summary>
		/// Returns the first attribute of type T on the assembly, including inherited ones. It
		/// returns null when the assembly is null or has no such attribute; for example,
		/// AssemblyTitleAttribute gives the title attribute.
		/// </summary>
		public static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
		{
        	if(assembly == null)
		        return null;
				
        	var attributes = assembly.GetCustomAttributes(typeof(T), true);
			
        	if(attributes == null)
		        return null;
				
        	if(attributes.Length == 0)
		        return null;
				
        	return (T)attributes[0];
    	}

		/// <summary>
		/// Grants the Everyone group Modify on the directory, inherited by its subfolders and
		/// files. Any failure, such as a missing path, is shown in a message box and not rethrown.
		/// </summary>
		public static void SetPermissions(string path)
		{
			try
			{
				SecurityIdentifier allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				
				DirectoryInfo dInfo = new DirectoryInfo(@path);
				System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();
				
				dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(allUsers,
                								System.Security.AccessControl.FileSystemRights.Modify,
											    System.Security.AccessControl.InheritanceFlags.ContainerInherit 
											    | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
											    System.Security.AccessControl.PropagationFlags.None,
											    System.Security.AccessControl.AccessControlType.Allow));
				dInfo.SetAccessControl(dSecurity);            
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}
	}

	public class ELSATRAMessageHandler
	{
		private Object MessageLock = new Object();
		public static ArrayList		_alMessageList = new ArrayList();

		/// <summary>
		/// All routing happens in the constructor. A parsed request, or a status that does not
		/// parse as a byte, goes to the request handler. STATUS_SUCCESS goes to the response
		/// handler, and any other status is handled as an error reply.
		/// </summary>
		public ELSATRAMessageHandler(string strMessage, AVBOXTCPServer.TCPConnection connector)
		{
			Global.LogEntry.Write(String.Format("ELSATRAMessageHandler.ELSATRAMessageHandler(): {0}", "Entered"));
			
			bool					bRequestType;
			TransactionStructure	tsMessage = new TransactionStructure();
			
			bRequestType = TransactionStructure.transactionDeConstructor(strMessage, ref tsMessage);
						
			// A body whose first field is neither a known command nor a status number is an
			// unknown request: the request checks answer it (STATUS_REQUEST_UNK).
			if (bRequestType || !Byte.TryParse(tsMessage.Status, out byte bStatus))
			{
				new ELSATRARequestHandlerIn(strMessage, ref tsMessage, connector);
			}
			else
			{
				if (Convert.ToByte(tsMessage.Status) == ELSATRAProtocolStatus.STATUS_SUCCESS)
				{
					new ELSATRAResponseHandlerIn(strMessage, ref tsMessage, connector);
				}
				else
				{
					// A device's error reply goes back to the connection that sent the request.
					lock (AVBOXTCPServer.TCPConnection.BigLock)
					foreach (TransactionStructure tsRequest in ELSATRARequestHandlerIn.requestList)
					{
						// A pending request is matched on target device and sequence number. The
						// break is needed because removing from the list while the foreach goes on
						// would invalidate its enumerator.
						if (tsRequest.DeviceToID == tsMessage.DeviceToID && tsRequest.Sequence == tsMessage.Sequence)
						{
							tsMessage.Connector = tsRequest.Connector;
							ELSATRARequestHandlerIn.requestList.Remove(tsRequest);
							break;
						}
					}
					// Runs even when no pending request matched; tsMessage then keeps whatever
					// Connector it already had.
					ELSATRAProtocolStatus.ProcessError(ref strMessage, ref tsMessage, Convert.ToByte(tsMessage.Status));
				}
			}

			Global.LogEntry.Write("");
		}

		/// <summary>
		/// Reports whether tsMessage.Message names a CommandList command, using GetFieldData's
		/// match on the text before the first colon.
		/// </summary>
		private static bool CheckIfRequest(string strMessage, ref TransactionStructure tsMessage)
		{
			bool bRequest = false;

			if (Global.DBlink.GetFieldData(DataConnection.TABLE_COMMANDLIST, "Command", tsMessage.Message, "Command") != null)
				bRequest = true;

			return bRequest;
		}
	}
}
