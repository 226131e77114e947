/*
 * Routes ELSATRA protocol traffic between connected devices and the server. An inbound request is
 * validated and recorded in the shared requestList. The server handles it itself when the
 * destination is device 0; otherwise any media name is turned into a file path and the request is
 * forwarded to the connection whose DeviceID matches. An inbound response is paired with its
 * pending request through the CommandList table plus destination and sequence. It is then either
 * sent back to the requester's connector or, when that connector is null, applied to
 * Global._selectedMedia. Server-originated requests get a free two-digit sequence and enter the
 * inbound path with a null connector; outbound responses are unicast or broadcast, and the shared
 * lists in this file are touched under TCPConnection.BigLock.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using AVBOXTCPServer;
using System.Text.RegularExpressions;

namespace EvreTor
{
	/// <summary>
	/// Does all of its work for one inbound request inside the constructor; the only field is
	/// static, so an instance holds no state of its own.
	/// </summary>
	public class ELSATRARequestHandlerIn
	{
		/// <summary>
		/// Pending requests waiting for a response. Entries are added by ProcessRequest and removed
		/// when a matching response is routed or processed; every access in this file takes
		/// TCPConnection.BigLock.
		/// </summary>
		public static ArrayList requestList = new ArrayList();

		/// <summary>
		/// tsRequest is passed by ref, so the connector and whatever GetProtocolStatusCode fills in
		/// stay visible to the caller. connector is null when the request comes from
		/// ELSATRARequestHandlerOut.
		/// </summary>
		public ELSATRARequestHandlerIn(String strRequest, ref TransactionStructure tsRequest, TCPConnection connector)
		{
			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): {0}", "Entered"));

			// Strip carriage return line feed set
			strRequest = strRequest.Replace("\r\n", "");
		    
			// Set Connector to calling link
			tsRequest.Connector = connector;

			// Validate newMessage and set Module to Handle Request
			byte bStatus = ELSATRAProtocolStatus.GetProtocolStatusCode(ref strRequest, ref tsRequest);

			// There are three outcomes. Success goes to ProcessRequest. An invalid request may
			// still be handed to the server if it is supported. Any other status is answered
			// through ProcessError.
			if (bStatus == ELSATRAProtocolStatus.STATUS_SUCCESS)
			{
				Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): {0}", "Status 0x00, EvreTor to process"));
				ProcessRequest(ref strRequest, ref tsRequest);
			}
			else
			{
				if (bStatus == ELSATRAProtocolStatus.STATUS_REQUEST_INVALID)
				{
					//Reset DeviceToID to 00 for INVALID_COMM for check
					string deviceTo = tsRequest.DeviceToID;
					// The support check runs with destination "0", so it tests support at the
					// system level rather than for the addressed device. Both branches restore the
					// original destination before passing the request on, so later handling sees
					// the address the sender used.
					tsRequest.DeviceToID = "0"; //Message displayed to the whole system
					if (ELSATRAProtocolStatus.checkForRequestSupportByDevice(ref tsRequest))
					{
						Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): Status INVALID {0} Send to server for processing", bStatus));
						tsRequest.DeviceToID = deviceTo; //Return original deviceToID
						EvreTorApp.ProcessCommand(ref strRequest, ref tsRequest);
					}	
					else
					{
						Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): Status INVALID {0} Send to ProcessError", bStatus));
						tsRequest.DeviceToID = deviceTo; //Return original deviceToID
						ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, bStatus);
					}
						
				}
				else
				{
					Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ELSATRARequestHandlerIn(): Status ERROR {0} Send to ProcessError", bStatus));
					ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, bStatus);

					// In every error case ProcessError runs first; only these three messages,
					// compared case-insensitively, also close the connection afterwards.
					if ((tsRequest.Message.ToUpper() == "CONNECT") || 
						(tsRequest.Message.ToUpper() == "REGISTER") ||
						(tsRequest.Message.ToUpper() == "GET_DSET"))
					{
						TCPConnection.Disconnect(connector);
					}
				}				
			}
		}

		/// <summary>
		/// The request is recorded before routing so that a response from the target can later be
		/// matched by GetRequestFromList. Destinations "0" and "00" both convert to 0 and go to the
		/// server. Convert.ToByte throws for a non-numeric destination or one above 255.
		/// </summary>
		private void ProcessRequest(ref string strRequest, ref TransactionStructure tsRequest)
		{
			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ProcessRequest(): {0}", "Entered"));

			lock(TCPConnection.BigLock)
			{
				requestList.Add(tsRequest);
			}

			if(Convert.ToByte(tsRequest.DeviceToID) == Convert.ToByte("00"))
			{
				EvreTorApp.ProcessCommand(ref strRequest, ref tsRequest);
			}
			else
			{
				if (ModifyRequestOK(ref strRequest, tsRequest))
				{
					// Only the first connection with that DeviceID receives the request. If none
					// matches, nothing is sent and no error is raised, while the entry stays in
					// requestList.
					foreach (ConnectionStructure conn in TCPConnection.alActiveConnectionList)
					{
						if (conn.DeviceID == Convert.ToByte(tsRequest.DeviceToID))
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ProcessRequest(): {0} {1}", "Processing:", strRequest));
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ProcessRequest(): {0} {1}", "Routing request to", conn.DeviceName));
							
							AVBOXTCPServer.TCPConnection.SendResponse(strRequest, conn.Connector);
							break;
						}
					}
				}
				else
				{
					// A false result means a PLAY_* name was not found in the list searched for
					// it.
					ELSATRAProtocolStatus.ProcessError(ref strRequest, ref tsRequest, ELSATRAProtocolStatus.STATUS_INVALID_MEDIA_NAME);
				}
			}
		}

		/// <summary>
		/// Rewrites strRequest so the target device receives a file path instead of a display name.
		/// The name is the first ':'-separated parameter: MsgParams "Holiday:" splits into
		/// "Holiday" and "", so strArgs[0] is "Holiday". Returns true for messages it does not
		/// rewrite, and for PLAY_* only when the name was found.
		/// </summary>
		private Boolean ModifyRequestOK(ref string strRequest, TransactionStructure tsRequest)
		{
			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): {0}", "Entered"));
			Boolean bReturn = false;

			string[] strArgs = System.Text.RegularExpressions.Regex.Split(tsRequest.MsgParams, ":");
			string mediaPath = "";

			switch (tsRequest.Message)
			{
				// PLAY_MEDIA searches several lists and also matches on full path or item name.
				// mediaPath already ends with the ':' added by SearchMedia, so none is appended
				// here.
				case "PLAY_MEDIA":
					
					//Get file path based on file name
					mediaPath = GetMediaPath(strArgs[0]);

					if (mediaPath != "")
					{
						tsRequest.MsgParams = String.Format("{0}", mediaPath);

						// Rebuild string Request
						TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
						bReturn = true;
					}

					break;



				// Each remaining PLAY_* case searches exactly one list, matches by DisplayName
				// only, stops at the first hit and appends ':' to FullPath itself.
				case "PLAY_DVD":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.DVDList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;

				case "PLAY_BLURAY":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.BluRayList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;
					
				case "PLAY_VIDEO":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.VideoList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;

				case "PLAY_MUSIC":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.MusicList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;
					
				case "PLAY_PICTURE":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.PictureList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;

				case "PLAY_RECORDED_TV":
					foreach (EvreTorApp.FileListMessage.FileItem file in EvreTorApp.RecordedTVList.Data)
					{
						if (file.DisplayName == strArgs[0])
						{
							Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Modifying parameters for request: {0}", tsRequest.Message));
							tsRequest.MsgParams = String.Format("{0}:", file.FullPath);

							// Rebuild string Request
							TransactionStructure.transactionConstructor(ref strRequest, ref tsRequest);
							bReturn = true;
							break;
						}
					}

					break;

				// Any other message passes through unchanged and counts as valid.
				default:
					bReturn = true;
					break;
			}
			return bReturn;
		}

		/// <summary>
		/// Lists are searched in the fixed order Movie, Music, Picture, Video, Recorded TV, and the
		/// first list with a match wins. A name present in both the Movie and Music lists therefore
		/// resolves to the Movie entry. The DVD and Blu-ray lists are not searched here. Returns ""
		/// when no list matches.
		/// </summary>
		private string GetMediaPath(string strMediaName)
		{
			//Get list that contains file name
			List<EvreTorApp.FileListMessage.FileItem> lMediaList = null;

			string[] mediaTypes = new string[] { "Movie", "Music", "Picture", "Video", "Recorded TV" };
			string mediaPath = "";

			// First determine type of media and store return message
			foreach (string mediaType in mediaTypes)
			{
				switch (mediaType)
				{
					case "Movie":
						lMediaList = EvreTorApp.MovieList.Data;
						break;

					case "Music":
						lMediaList = EvreTorApp.MusicList.Data;
						break;

					case "Picture":
						lMediaList = EvreTorApp.PictureList.Data;
						break;

					case "Video":
						lMediaList = EvreTorApp.VideoList.Data;
						break;

					case "Recorded TV":
						lMediaList = EvreTorApp.RecordedTVList.Data;
						break;

					default:
						break;
				}

				// A list whose Data is null is skipped. lMediaList is reassigned on every pass, so
				// it never carries over the previous type's list.
				if (lMediaList != null)
				{
					mediaPath = SearchMedia(ref lMediaList, strMediaName);

					if (mediaPath != "")
					{
						return mediaPath; 
					}
				}
			}
			
			//Return empty string if there is no file found
			return "";
		}

		/// <summary>
		/// Scans in list order and returns at the first item whose display name, full path or item
		/// name equals the argument exactly, with case-sensitive string equality. Returns "" when
		/// nothing matches, which GetMediaPath treats as not found.
		/// </summary>
		private string SearchMedia(ref List<EvreTorApp.FileListMessage.FileItem> lMediaList, string strMediaName)
		{
			foreach (EvreTorApp.FileListMessage.FileItem file in lMediaList)
			{
				if ((file.DisplayName == strMediaName) || (file.FullPath == strMediaName) || (file.ItemName == strMediaName))
				{
					Global.LogEntry.Write(String.Format("ELSATRARequestHandlerIn.ModifyRequest(): Media type found for: {0}", strMediaName));
					// The path comes back with a trailing ':', e.g. "D:\a.mp4" becomes
					// "D:\a.mp4:", so the forwarded body ends with ':' as a body without a checksum must.
					return String.Format("{0}:", file.FullPath);
				}
			}
			return "";
		}
	}

	/// <summary>
	/// Handles requests the server sends itself. A "??" sequence is replaced by a free id, then the
	/// request goes through the inbound handler with a null connector. Because of that,
	/// ELSATRAResponseHandlerIn processes the reply locally instead of routing it.
	/// </summary>
	public class ELSATRARequestHandlerOut
	{
		/// <summary>
		/// Holds raw request strings rather than parsed structures; GetNextRequestSequenceID
		/// re-parses each one every time it looks for a used id.
		/// </summary>
		public static ArrayList _alRequestListOut = new ArrayList();
		public static byte status = 0;

		public ELSATRARequestHandlerOut(string strRequest)
		{
			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ELSATRARequestHandlerOut(): {0}", "Entered"));
			TransactionStructure tsRequest = new TransactionStructure();

			TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);

			// "??" marks a request that still needs a sequence id.
			if (tsRequest.Sequence == "??")
			{
				tsRequest.Sequence = GetNextRequestSequenceID();
				// The pattern replaces "??" only when it is the second '/'-delimited field at the
				// very start of the string, and ${1} keeps the leading part. For example,
				// "/x/??/rest" with id "03" becomes "/x/03/rest". Otherwise tsRequest gets the new
				// id but the string keeps "??".
				strRequest = Regex.Replace(strRequest, "^(/[^/]*/)[?][?]/", "${1}" + tsRequest.Sequence + "/");
			}
			// The rewritten string and the parsed structure go on together; the inbound handler
			// then strips CRLF and validates the request like any device request.
			new ELSATRARequestHandlerIn(strRequest, ref tsRequest, null);
		}

		/// <summary>
		/// Sends over tsRequest.Connector and records the string only when SendMessage reports
		/// success, so a failed send reserves no sequence id.
		/// </summary>
		private void ProcessRequest(ref string strRequest, ref TransactionStructure tsRequest)
		{
			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ProcessRequest(): {0}", "Entered"));

			Global.LogEntry.Write(String.Format("ELSATRARequestHandlerOut.ProcessRequest(): Sending: {0}", strRequest));
			if (AVBOXTCPServer.TCPConnection.SendMessage(strRequest, tsRequest.Connector))
			{
				lock(TCPConnection.BigLock)
				{
					_alRequestListOut.Add(strRequest);
				}
			}
		}

		/// <summary>
		/// Returns the lowest id from "01" to "25" not used by any string in _alRequestListOut,
		/// formatted with two digits (3 becomes "03"). Ids are compared as strings, so an entry
		/// with sequence "3" does not block "03". The lock is taken once per candidate, not for the
		/// whole search.
		/// </summary>
		public static string GetNextRequestSequenceID()
		{
			TransactionStructure tsRequest = new TransactionStructure();
			Boolean bFoundSequence = false;

			for (int iSequence = 1; iSequence < 26; iSequence++)
			{
				bFoundSequence = false;

				lock(TCPConnection.BigLock) 
				{
					foreach (string strRequest in _alRequestListOut)
					{
						TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);

						if (tsRequest.Sequence.ToString() == String.Format("{0:00}", iSequence))
						{
							bFoundSequence = true;
							break;
						}
					}
				}

				if (bFoundSequence == false)
				{
					return String.Format("{0:00}", iSequence);
				}
			}

			// When all 25 ids are in use, the list is cleared and the search restarts, forgetting
			// every outstanding id. The call then yields "01" unless another thread records a
			// request in between.
			lock(TCPConnection.BigLock)		
			{
				_alRequestListOut.Clear();
			}
			return (GetNextRequestSequenceID());
		}
	}


	/// <summary>
	/// Handles one inbound response inside its constructor: the response is either applied by the
	/// server or forwarded to the device that made the request.
	/// </summary>
	public class ELSATRAResponseHandlerIn
	{
		public static ArrayList responseList = new ArrayList();
	    /// <summary>
	    /// Taken from Global.DBlink when the handler is created; GetRequestFromList uses it to map
	    /// a response command to the request it answers.
	    /// </summary>
	    DataConnection _DBlink = Global.DBlink;

		public ELSATRAResponseHandlerIn(string strMessage, ref TransactionStructure tsMessage, TCPConnection connector)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): {0}", "Entered"));

			// Destination 0 means the response is for the server itself. Only a response whose
			// Term equals TERM_END is applied; any other part is logged and dropped.
			if (Convert.ToByte(tsMessage.DeviceToID) == Convert.ToByte("00"))
			{
				if (Convert.ToByte(tsMessage.Term) == ELSATRAProtocolStatus.TERM_END)
				{
					ProcessResponse(strMessage, ref tsMessage);
				}
				else
				{
					Global.LogEntry.Write("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): Multipart messages not supported by Server");
				}
			}
			else
			{
				// When no pending request matches, GetRequestFromList returns a fresh
				// TransactionStructure, and the branch below then depends on that object's
				// Connector.
				TransactionStructure tsRequest = GetRequestFromList(strMessage, ref tsMessage);
				Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): {0} {1}", "Routing response to", tsRequest.DeviceToID.ToString()));

				// A null connector marks a request the server issued itself, so the response is
				// consumed here instead of being forwarded.
				if (tsRequest.Connector == null)
				{
					ProcessResponse(strMessage, ref tsMessage);
				} 
				else
				{
					if (AVBOXTCPServer.TCPConnection.SendResponse(strMessage, tsRequest.Connector))
					{
						Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): Successfully routed Response: {0} to Device {1}", strMessage, tsRequest.DeviceToID));

						// The pending entry is removed only after a successful send; if the send
						// fails, it stays in requestList.
						lock(TCPConnection.BigLock)
						{
							ELSATRARequestHandlerIn.requestList.Remove(tsRequest);
						}
					}
					else 
					{
						Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn():FAILED routing Response: {0} to Device {1}", strMessage, tsRequest.DeviceToID));
					}
				}
			}
		}

		/// <summary>
		/// Copies values from a response into the shared Global._selectedMedia, sets the matching
		/// Loaded flag and then drops the pending request. Parameters end with ':', so the state,
		/// type and position cases cut off the last character.
		/// </summary>
		private void ProcessResponse(string strResponse, ref TransactionStructure tsResponse)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): {0}", "Entered"));

			string[] args = System.Text.RegularExpressions.Regex.Split(tsResponse.MsgParams, ":");
		    String params_state;
		    String params_type;
		    String params_position;
            
			switch (tsResponse.Message) //NOTES: response which includes "_SET" indicates responding to device that requested the action
			{
				case "EVENTS_ENABLED": //event enabled
				case "EVENTS_DISABLED": //event disabled
					break;
				case "VOLUME_LEVEL": //event returning broadcasting volume level from server
					// args[0] always exists when MsgParams is not null, because Regex.Split
					// returns at least one element; "40:" gives args[0] = "40".
					Global._selectedMedia.Volume = args[0];
					Global._selectedMedia.VolumeLoaded = true;
					break;
				case "VOLUME_LEVEL_SET": //event returning requestor volume level from server
				    // This message carries the level in its second field: "a:40:" gives args[1] =
				    // "40". With fewer than two fields, the stored volume is left unchanged.
				    if (args.Length > 1)
				    {
				        Global._selectedMedia.Volume = args[1];
				        Global._selectedMedia.VolumeLoaded = true;
				    }
				    else
				    {
				        Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): Missing volume parameter in {0}", strResponse));
				    }
					break;
				// The trailing ':' is removed, so "Playing:" becomes "Playing". An empty parameter
				// or a lone ":" leaves params_state empty and the state becomes "Idle". MEDIA_TYPE
				// and MEDIA_POSITION follow the same rule with "Not Available" instead.
				case "MEDIA_STATE":
				    params_state = "";
					if (tsResponse.MsgParams.Length > 0)
					{
				        params_state = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
					}

				    if (params_state == "")
				    {
				        Global._selectedMedia.State = "Idle";
				    }
				    else
				    {
				        Global._selectedMedia.State = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
				    }
				    Global._selectedMedia.StateLoaded = true;
				    break;
				case "MEDIA_TYPE":
				    params_type = "";
				    if (tsResponse.MsgParams.Length > 0)
				    {
                        params_type = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
				    }

				    if (params_type == "")
				    {
				         Global._selectedMedia.Type = "Not Available";
				    }
				    else
				    {
				        Global._selectedMedia.Type = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
				    }
				    Global._selectedMedia.TypeLoaded = true;
				    break;
				case "MEDIA_POSITION":
				    params_position = "";
				    if (tsResponse.MsgParams.Length > 0)
				    {
				        params_position = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
				    }

				    if (params_position == "")
				    {
				        Global._selectedMedia.Position = "Not Available";
				    }
				    else
				    {
				        Global._selectedMedia.Position = tsResponse.MsgParams.Substring(0, tsResponse.MsgParams.Length - 1);
				    }
				     Global._selectedMedia.PositionLoaded = true;
				    break;
				case "MEDIA_INFO":
				case "DISC_INFO":
				     // Info keeps the parameters whole, trailing ':' included.
				     Global._selectedMedia.Info = tsResponse.MsgParams;
				    Global._selectedMedia.InfoLoaded = true;
				    break;
				default:
				    break;
			}
			// Monitor locks are re-entrant, so GetRequestFromList can take BigLock again inside
			// this block without deadlocking.
			lock(TCPConnection.BigLock)
			{
				ELSATRARequestHandlerIn.requestList.Remove(GetRequestFromList(strResponse, ref tsResponse));
			}
		}


		/// <summary>
		/// Looks up the text before the first ':' of the response command, plus ':', in
		/// CommandList. Its ResponseParameters field names the request command being answered: if
		/// that field reads "Y:", a pending request with Message "Y" qualifies. DeviceToID and
		/// Sequence are compared numerically, so "05" and "5" match. Returns the first match in
		/// list order, or a new TransactionStructure if none matches or anything throws.
		/// </summary>
		private TransactionStructure GetRequestFromList(string strResponse, ref TransactionStructure tsResponse)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.GetRequestFromList(): {0}", "Entered"));
			string[] args = System.Text.RegularExpressions.Regex.Split(tsResponse.Message, ":");
			string message = args[0] + ":";
			string sRequestParam = "";

			//Get list of possible request params
		    try
			{
				sRequestParam = _DBlink.GetFieldData("CommandList", "Command", message, "ResponseParameters");

				// The lock covers only the scan, and returning from inside it releases the lock.
				// An exception from the lookup or from Convert.ToByte ends the whole scan and is
				// logged by the catch below.
				lock(TCPConnection.BigLock)
				foreach (TransactionStructure tsRequest in ELSATRARequestHandlerIn.requestList)
				{
					string requestCommand = tsRequest.Message + ":";

					if ((sRequestParam == requestCommand) &&
						(Convert.ToByte(tsResponse.DeviceToID) == Convert.ToByte(tsRequest.DeviceToID)) && 
						(Convert.ToByte(tsResponse.Sequence) == Convert.ToByte(tsRequest.Sequence)))
					{
						Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.GetRequestFromList(): {0}", "Request found"));
						return (tsRequest);
					}
				}
			}
			catch(Exception ex)
			{
				Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.GetRequestFromList(): {0}", "FAILED"));
				Global.LogEntry.Write(ex.ToString());
			}
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.GetRequestFromList(): {0}", "Request NOT found"));

			return (new TransactionStructure());
		}
	}

	/// <summary>
	/// Sends a server-built response to its requester, or to every client, and then clears the
	/// matching pending request.
	/// </summary>
	public class ELSATRAResponseHandlerOut
	{

		public ELSATRAResponseHandlerOut(string strResponse, TCPConnection conn)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerOut.ELSATRAResponseHandlerOut(): {0}", "Entered"));

			TransactionStructure tsResponse = new TransactionStructure();

			TransactionStructure.transactionDeConstructor(strResponse, ref tsResponse);
			tsResponse.Connector = conn;

			ProcessResponse(ref strResponse, ref tsResponse);
		}


		private void ProcessResponse(ref string strResponse, ref TransactionStructure tsResponse)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerOut.ProcessResponse(): {0}", "Entered"));

			Boolean bRetVal = false;

			try 
			{
				// A broadcast needs both Sequence and DeviceToID to be 0. A sequence-0 response
				// addressed to a device goes only to conn.
				if (Convert.ToByte(tsResponse.Sequence) == 0 && (Convert.ToByte(tsResponse.DeviceToID) == 0)) 
				{
					//broadcast event to all clients
					bRetVal = AVBOXTCPServer.TCPConnection.BroadcastEventMessage(strResponse);
				}
				else
				{
					bRetVal = AVBOXTCPServer.TCPConnection.SendResponse(strResponse, tsResponse.Connector);
				}
				
				if (!bRetVal)
				{
					Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerOut.ProcessResponse(): {0}", "FAILED to send response"));
				}

				// The pending request is removed even when the send failed, unlike the routed path
				// in ELSATRAResponseHandlerIn.
				RemoveRequestFromList(strResponse, ref tsResponse);
			}
			catch 
			{
				// A non-numeric Sequence or DeviceToID, or a failing table lookup in
				// RemoveRequestFromList, ends up here; both fields are logged so the offending
				// message can be identified.
				Global.LogEntry.Write("ERROR encountered while processing ELSATRAResponseHandler.ProcessResponse()");
				Global.LogEntry.Write(String.Format("tsResponse.Sequence={0}, tsResponse.DeviceToID={1}", 
					tsResponse.Sequence, 
					tsResponse.DeviceToID));
			}
		}

		/// <summary>
		/// Uses the same matching rule as GetRequestFromList. The table lookup sits outside the
		/// per-item try, so a lookup failure propagates to the catch in ProcessResponse.
		/// </summary>
		private void RemoveRequestFromList(string strResponse, ref TransactionStructure tsResponse)
		{
			Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerOut.RemoveRequestFromList(): {0}", "Entered"));
			string[] args = System.Text.RegularExpressions.Regex.Split(tsResponse.Message, ":");
			string message = args[0] + ":";
			string strRequestParam = "";

			strRequestParam = Global.DBlink.GetFieldData("CommandList", "Command", message, "ResponseParameters");

			lock(TCPConnection.BigLock)
			foreach (TransactionStructure tsRequest in ELSATRARequestHandlerIn.requestList)
			{
				// A request with a non-numeric id is logged and skipped, and the scan continues
				// with the next entry.
				try
				{
					string requestCommand = tsRequest.Message + ":";

					if ((strRequestParam == requestCommand) &&
						(Convert.ToByte(tsResponse.DeviceToID) == Convert.ToByte(tsRequest.DeviceToID)) && 
						(Convert.ToByte(tsResponse.Sequence) == Convert.ToByte(tsRequest.Sequence)))
					{
						// The break is required: removing from the ArrayList invalidates the
						// foreach enumerator, and moving to the next item would throw
						// InvalidOperationException.
						ELSATRARequestHandlerIn.requestList.Remove(tsRequest);
						break;
					}
				}
				catch(Exception ex)
				{
					Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerOut.RemoveRequestFromList(): {0}", "FAILED"));
					Global.LogEntry.Write(ex.ToString());
				}
			}
		}
	}
}
