/*
 * Handles each inbound reply from the server once it has been parsed into a TransactionStructure.
 * A reply with status zero is dispatched by message name. CONNECTED leads to REGISTER, a matching
 * REGISTERED leads to GET_AVAILABLE_DEVICES and GET_DSET, and DSET leads to ENABLE_EVENTS and the
 * media-list requests. Device replies build a table that is published once every listed device has
 * answered, and media replies replace the shared catalogues. Each request sent is recorded in
 * ELSATRARequestHandlerOut._alRequestListOut under ELSATRAMessageHandler.MessageLock. A successful
 * reply removes its request by command, device ID and sequence; an error reply removes it by
 * device ID and sequence only.
 */
namespace CyteVio {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class ELSATRAResponseHandlerIn {
        public static ArrayList responseList = new ArrayList();
        /// <summary>
        /// Holds the IDs from the last AVAILABLE_DEVICES listing whose DEVICE_INFO reply has not
        /// arrived yet. The device table is published only once this is empty.
        /// </summary>
        private static ArrayList deviceInfoTracker = new ArrayList();
        private static List<Global.DeviceStructure> newDeviceList = new List<Global.DeviceStructure>();
        /// <summary>
        /// The device table under construction, keyed by device ID. AVAILABLE_DEVICES fills it with
        /// empty entries, and DEVICE_INFO completes them before the table is copied to
        /// Global._alActiveDeviceList.
        /// </summary>
        private static Dictionary<byte, Global.DeviceStructure> localDeviceList = new Dictionary<byte, Global.DeviceStructure>();
        /// <summary>
        /// Taken from Global when the instance is created; its fields become the REGISTER request's
        /// parameters.
        /// </summary>
        private Global.DeviceStructure _thisDevice = Global._dsApplicationDevice;
        private DataConnection _DBlink = Global.DBlink;

        /// <summary>
        /// The whole reply is handled inside the constructor. Status must convert to a byte, since
        /// Convert.ToByte throws on text that is no number from 0 to 255. A status of 0 goes to
        /// ProcessResponse and any other value to ProcessError.
        /// </summary>
        public ELSATRAResponseHandlerIn(ref string strResponse, ref TransactionStructure tsResponse) {
            Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): {0}", "Entered"));
            if (Convert.ToByte(tsResponse.Status) == ELSATRAProtocolStatus.STATUS_SUCCESS)
                this.ProcessResponse(ref strResponse, ref tsResponse);
            else this.ProcessError(ref strResponse, ref tsResponse);
        }

        /// <summary>
        /// Logs the raw reply, then takes the same path as any other successful reply.
        /// </summary>
        private void ProcessInitialTransactions(ref string strResponse, ref TransactionStructure tsResponse) {
            Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessInitialTransactions(): {0}", "Entered"));
            Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessInitialTransactions(): Processing {0}", strResponse));
            this.ProcessResponse(ref strResponse, ref tsResponse);
        }

        private void ProcessResponse(ref string strResponse, ref TransactionStructure tsResponse) {
            Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): {0}", "Entered"));
            if (Global.logLongMessages)
                Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): Processing {0}/{1}/{2}:{3}:{4}:{5}",
                    tsResponse.DeviceToID.ToString(), tsResponse.Sequence.ToString(), tsResponse.Status.ToString(),
                    tsResponse.Message.ToString(), tsResponse.MsgParams.ToString(), tsResponse.Term.ToString()));
            else Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): Processing {0}/{1}/{2}:{3}:{4}",
                tsResponse.DeviceToID.ToString(), tsResponse.Sequence.ToString(), tsResponse.Status.ToString(),
                tsResponse.Message.ToString(), tsResponse.Term.ToString()));
            // Splits the parameters on ':'. A trailing ':' leaves an empty last element, so "3:7:"
            // gives "3", "7" and "".
            string[] strArg = Regex.Split(tsResponse.MsgParams, ":");
            byte deviceToID = Convert.ToByte(tsResponse.DeviceToID);
            Dictionary<string, Global.MediaInfoType> mediaList = null;
            // The raw reply is queued for display before any case runs, so it is shown even when
            // its case fails.
            Global.ResponseDisplayQueue.Add(strResponse);
            switch (tsResponse.Message) {
                // The server's CONNECTED reply is answered with this application's REGISTER
                // request.
                case "CONNECTED":
                    GenerateRegistrationRequest(ref strResponse, ref tsResponse);
                    break;

                case "DISCONNECTED":
                    ELSATRAMessageHandler.teThreadAlive = false;
                    break;

                case "REGISTERED":
                    // Reads seven fields: ID, name, type, location, description, capabilities and
                    // IP. Too few fields throw IndexOutOfRangeException, and a non-numeric ID
                    // throws FormatException; the catch handles both. Only a registration named
                    // "ELSATRA Web Server" resets the device tracking and asks for the device list
                    // and the dataset.
                    try {
                        Global.DeviceStructure thisDevice = new Global.DeviceStructure();
                        thisDevice.DeviceID = Convert.ToByte(strArg[0]);
                        thisDevice.DeviceName = strArg[1];
                        thisDevice.DeviceType = strArg[2];
                        thisDevice.DeviceLocation = strArg[3];
                        thisDevice.DeviceDescription = strArg[4];
                        thisDevice.DeviceCapabilities = strArg[5];
                        thisDevice.DeviceIP = strArg[6];
                        if (thisDevice.DeviceName == "ELSATRA Web Server") {
                            Global._deviceRegistered = true;
                            ELSATRAResponseHandlerIn.deviceInfoTracker.Clear();
                            ELSATRAResponseHandlerIn.localDeviceList.Clear();
                            GenerateGetAvailableDevicesRequest(ref strResponse, ref tsResponse);
                            GenerateDataSetRequest(ref strResponse, ref tsResponse);
                        }
                    }
                    catch {
                        Global.ResponseDisplayQueue.Add("ERROR during xml extraction");
                        Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): {0} FAILED", tsResponse.Message));
                    }
                    break;

                case "DSET":
                    try {
                        // Get the serialized xml DataSet
                        string s = tsResponse.MsgParams;
                        byte[] arrayByte = new byte[s.Length];
                        ASCIIEncoding enc = new ASCIIEncoding();
                        // The XML text becomes ASCII bytes for ReadXml; any character outside
                        // ASCII becomes '?'.
                        arrayByte = enc.GetBytes(s);
                        MemoryStream ms = new MemoryStream(arrayByte);
                        ms.Seek(0, SeekOrigin.Begin);
                        // The dataset is emptied first, so ReadXml fills it from this reply alone
                        // instead of merging with old rows. If ReadXml throws, _dataSetLoaded is
                        // not set here.
                        DataConnection.dsELSATRA.Clear();
                        DataConnection.dsELSATRA.ReadXml(ms);
                        // The reply was already queued whole at the top. Here it is queued again,
                        // without its XML payload unless long messages are logged.
                        if (Global.logLongMessages)
                            Global.ResponseDisplayQueue.Add(strResponse);
                        else Global.ResponseDisplayQueue.Add(strResponse.Replace(tsResponse.MsgParams, ""));
                        // Enables events and requests only the media catalogues that are still
                        // empty.
                        GenerateEnableEventsRequest(ref strResponse, ref tsResponse);
                        GenerateMediaListRequest();
                        // Set last, so it stays unset if anything above throws. It is already true
                        // when RemoveRequestFromList runs below, so this DSET reply is matched
                        // through the CommandList table, not the built-in "GET_DSET:".
                        Global._dataSetLoaded = true;
                    }
                    catch {
                        Global.ResponseDisplayQueue.Add("ERROR during xml extraction");
                    }
                    break;

                case "AVAILABLE_DEVICES":
                    localDeviceList.Clear();
                    deviceInfoTracker.Clear();
                    ArrayList tmpList = new ArrayList();
                    // Pending GET_DEVICE_INFO requests from an earlier listing are dropped,
                    // because every listed device is requested again below. The list is read and
                    // replaced under one lock, so a request added meanwhile is kept.
                    lock (ELSATRAMessageHandler.MessageLock) {
                        foreach (string tmpStr in ELSATRARequestHandlerOut._alRequestListOut) {
                            if (!tmpStr.ToUpper().Contains("DEVICE_INFO"))
                                tmpList.Add(tmpStr);
                        }
                        ELSATRARequestHandlerOut._alRequestListOut = new ArrayList(tmpList);
                    }
                    // Each non-empty ID gets an empty entry, a tracker slot and a GET_DEVICE_INFO
                    // request. "3:7:" sends requests for 3 and 7 and skips the trailing empty
                    // string. IDs must be numbers from 0 to 255 and must be distinct, since
                    // Dictionary.Add throws on a repeat.
                    foreach (string str in strArg) {
                        if (str != "") {
                            byte elsatraId = Convert.ToByte(str);
                            localDeviceList.Add(elsatraId, new Global.DeviceStructure());
                            deviceInfoTracker.Add(elsatraId);
                            GenerateDeviceInfoRequest(ref strResponse, ref tsResponse, elsatraId);
                        }
                    }
                    break;

                case "DEVICE_INFO":
                    // A reply made of "??" placeholders is ignored. Its device stays in
                    // deviceInfoTracker, so the table is not published yet.
                    if (tsResponse.MsgParams.Contains(@"??:??:??:??:??:??:??"))
                        break;
                    try {
                        byte elsatraDeviceID = Convert.ToByte(strArg[0]);
                        // Eight fields are read here, one more than REGISTERED, because the
                        // friendly name comes third. These assignments go through the indexer, so
                        // DeviceStructure is a reference type and the stored entry changes in
                        // place. An ID missing from the last listing throws KeyNotFoundException,
                        // which the catch logs.
                        localDeviceList[elsatraDeviceID].DeviceID = elsatraDeviceID;
                        localDeviceList[elsatraDeviceID].DeviceName = strArg[1];
                        localDeviceList[elsatraDeviceID].DeviceFriendlyName = strArg[2];
                        localDeviceList[elsatraDeviceID].DeviceType = strArg[3];
                        localDeviceList[elsatraDeviceID].DeviceLocation = strArg[4];
                        localDeviceList[elsatraDeviceID].DeviceDescription = strArg[5];
                        localDeviceList[elsatraDeviceID].DeviceCapabilities = strArg[6];
                        localDeviceList[elsatraDeviceID].DeviceIP = strArg[7];
                        // A friendly name of "??" or an empty one falls back to the device name.
                        if(localDeviceList[elsatraDeviceID].DeviceFriendlyName.Equals(@"??") || string.IsNullOrEmpty(localDeviceList[elsatraDeviceID].DeviceFriendlyName))
                            localDeviceList[elsatraDeviceID].DeviceFriendlyName = localDeviceList[elsatraDeviceID].DeviceName;
                        // When the same ID is already active under the same name, its last update,
                        // session ID and user name carry over into the new entry, so a refreshed
                        // list keeps existing sessions. A changed name starts with none.
                        if(Global._alActiveDeviceList.ContainsKey(elsatraDeviceID))
                            if(Global._alActiveDeviceList[elsatraDeviceID].DeviceName == localDeviceList[elsatraDeviceID].DeviceName) {
                                localDeviceList[elsatraDeviceID].LastUpdate = Global._alActiveDeviceList[elsatraDeviceID].LastUpdate;
                                localDeviceList[elsatraDeviceID].SessionID = Global._alActiveDeviceList[elsatraDeviceID].SessionID;
                                localDeviceList[elsatraDeviceID].UserName = Global._alActiveDeviceList[elsatraDeviceID].UserName;
                            }
                        if (deviceInfoTracker.Contains(elsatraDeviceID))
                            deviceInfoTracker.Remove(elsatraDeviceID);
                        // Publishing waits for the last pending reply. With a tracker of 3 and 7,
                        // the reply for 3 leaves 7 and sets _devicesLoaded false; the reply for 7
                        // empties the tracker and sets it true.
                        Global._devicesLoaded = (deviceInfoTracker.Count == 0) ? true : false;
                        if (Global._devicesLoaded) {
                            if (!Global._App_devicesLoaded)
                                Global._App_devicesLoaded = true;
                            lock (Global._BigLock) {
                                // A new dictionary is published, so the next AVAILABLE_DEVICES
                                // clearing localDeviceList does not empty the active list.
                                Global._alActiveDeviceList = new Dictionary<byte, Global.DeviceStructure>(localDeviceList);
                            }
                        }
                    }
                    catch (Exception ex) {
                        Global.LogEntry.Write(string.Format("ERROR: MessageHandler.ResponseHandlerIn.ProcessResponse(): Case DEVICE_INFO err\r\n{0}", ex.ToString()));
                    }
                    break;

                case "VOLUME_LEVEL":
                case "VOLUME_LEVEL_SET":
                case "MEDIA_STATE":
                case "MEDIA_TYPE":
                case "MEDIA_POSITION":
                case "MEDIA_INFO":
                case "DISC_INFO":
                case "MEDIA_PATH_PLAYING":
                    // Status and playback replies are not handled here. They are added under
                    // _BigLock to Global.ResponseInBucket as pairs of the raw string and its
                    // parsed structure.
                    Global.MessagePair msgPair = new Global.MessagePair();
                    msgPair.MessageStr = strResponse;
                    msgPair.MessageTS = tsResponse;
                    lock (Global._BigLock) {
                        Global.ResponseInBucket.Add(msgPair);
                    }
                    break;

                // DVD and Blu-ray lists fill the same catalogue as MOVIE_LIST, so whichever of
                // these arrives last replaces the others.
                case "MOVIE_LIST":
                case "DVD_LIST":
                case "BLURAY_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global._movieList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                case "VIDEO_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global._videoList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                case "MUSIC_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global._musicList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                case "PICTURE_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global._pictureList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                case "RECORDED_TV_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global._recordedTVList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                // Browse replies go into the MediaInfo entry keyed by the reply's device ID, not
                // into the shared catalogues.
                case "BLURAY_BY_GENRE":
                case "BLURAY_BY_TITLE":
                case "BLURAY_BROWSE_LIST":
                case "DVD_BY_GENRE":
                case "DVD_BY_TITLE":
                case "DVD_BROWSE_LIST":
                case "MOVIE_BY_GENRE":
                case "MOVIE_BY_TITLE":
                case "MOVIE_BROWSE_LIST":
                case "MUSIC_BY_ALBUM":
                case "MUSIC_BY_ARTIST":
                case "MUSIC_BROWSE_LIST":
                case "PICTURE_BROWSE_LIST":
                case "RECORDED_TV_BROWSE_LIST":
                case "VIDEO_BROWSE_LIST":
                    mediaList = DeSerializeMediaList(tsResponse.MsgParams);
                    Global.MediaInfo[deviceToID].MediaList = new Dictionary<string, Global.MediaInfoType>(mediaList);
                    break;

                // No action is taken, but the reply still reaches RemoveRequestFromList below.
                case "EVENTS_DISABLED":
                    break;

                // The server has scanned its media folders again: the catalogues are emptied and
                // GenerateMediaListRequest asks for each of them again.
                case "MEDIA_LIST_UPDATED":
                    Global._movieList = new Dictionary<string, Global.MediaInfoType>();
                    Global._musicList = new Dictionary<string, Global.MediaInfoType>();
                    Global._pictureList = new Dictionary<string, Global.MediaInfoType>();
                    Global._videoList = new Dictionary<string, Global.MediaInfoType>();
                    Global._recordedTVList = new Dictionary<string, Global.MediaInfoType>();
                    GenerateMediaListRequest();
                    break;

                // Unknown replies are only logged, and their request is still looked up for
                // removal below.
                default:
                    Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessResponse(): ***ERROR - Unhandled response *** --> {0}", tsResponse.Message));
                    break;
            }
            // Runs after every case that completes, including those whose try block caught an
            // error.
            RemoveRequestFromList(strResponse, ref tsResponse);
        }

        private Dictionary<string, Global.MediaInfoType> DeSerializeMediaList(string strMediaString) {
            Dictionary<string, Global.MediaInfoType> mediaList = new Dictionary<string, Global.MediaInfoType>();
            Global._mediaList.Clear();
            string[] mediaArray = Regex.Split(strMediaString, @"###MEDIA###");
            List<Global.MediaInfoType> mediaTypeList = new List<Global.MediaInfoType>();
            foreach (string media in mediaArray) {
                if (media != "") {
                    string[] mediaFields = Regex.Split(media, @"\u007c");
                    Global.MediaInfoType mediaEntry = new Global.MediaInfoType();
                    for (int i = mediaFields.Length - 1; i >= 0; i--) {
                        switch (i) {
                            case 0:
                                mediaEntry.Command = mediaFields[0];
                                break;
                            case 1:
                                mediaEntry.DisplayName = mediaFields[1];
                                break;
                            case 2:
                                mediaEntry.Path = mediaFields[2];
                                break;
                            case 3:
                                mediaEntry.CoverArtPath = mediaFields[3];
                                break;
                            case 4:
                                mediaEntry.XmlMetaData = mediaFields[4];
                                break;
                        }
                    }
                    mediaTypeList.Add(mediaEntry);
                }
            }
            // CompareTo orders by the current culture. List.Sort is not stable, so entries with
            // equal display names may come out in either order and swap keys between calls.
            mediaTypeList.Sort(delegate(Global.MediaInfoType t1, Global.MediaInfoType t2) { return t1.DisplayName.CompareTo(t2.DisplayName); });
            // Keys are numbered in sorted order from 3000, so records named "Zeta" and "Alpha" get
            // MEDIA_BROWSE_3001 and MEDIA_BROWSE_3000.
            int varCount = 3000;
            foreach (Global.MediaInfoType media in mediaTypeList) {
                string id = string.Format("{0}_{1}", "MEDIA_BROWSE", varCount);
                mediaList.Add(id, media);
                varCount++;
            }
            return mediaList;
        }

        /// <summary>
        /// Sends REGISTER with "??" as the first parameter, then this device's name, type,
        /// location, description, capabilities and IP. Like the other instance Generate methods, it
        /// records the request for reply matching only when SendMessage succeeds. If sending fails,
        /// ProcessError queues a STATUS_UNKNOWN_ERR line addressed with the reply that triggered
        /// it.
        /// </summary>
        private void GenerateRegistrationRequest(ref string strResponse, ref TransactionStructure tsResponse) {
            string seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string strTransaction = String.Format(@"/00/{0}/REGISTER:{1}:{2}:{3}:{4}:{5}:{6}:{7}:", seqID, "??",
                _thisDevice.DeviceName, _thisDevice.DeviceType, _thisDevice.DeviceLocation, _thisDevice.DeviceDescription, _thisDevice.DeviceCapabilities, _thisDevice.DeviceIP);
            if (TransactionEngine.SendMessage(strTransaction))
                lock (ELSATRAMessageHandler.MessageLock) {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            else ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
        }

        private void GenerateEnableEventsRequest(ref string strResponse, ref TransactionStructure tsResponse) {
            string seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string strTransaction = String.Format(@"/00/{0}/ENABLE_EVENTS:", seqID);
            if (TransactionEngine.SendMessage(strTransaction))
                lock (ELSATRAMessageHandler.MessageLock) {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            else ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
        }

        /// <summary>
        /// Asks for one device's details. Its DEVICE_INFO reply is matched through
        /// deviceInfoTracker and localDeviceList.
        /// </summary>
        private void GenerateDeviceInfoRequest(ref string strResponse, ref TransactionStructure tsResponse, byte deviceID) {
            string seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string strTransaction = String.Format(@"/00/{0}/GET_DEVICE_INFO:{1}:", seqID, deviceID);
            if (TransactionEngine.SendMessage(strTransaction))
                lock (ELSATRAMessageHandler.MessageLock) {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            else ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
        }

        private void GenerateGetAvailableDevicesRequest(ref string strResponse, ref TransactionStructure tsResponse) {
            string seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string strTransaction = String.Format(@"/00/{0}/GET_AVAILABLE_DEVICES:", seqID);
            if (TransactionEngine.SendMessage(strTransaction))
                lock (ELSATRAMessageHandler.MessageLock) {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            else ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
            // Set whether or not the send succeeded.
            Global._loadCommands = true;
        }

        /// <summary>
        /// Requests the serialized dataset that the DSET case loads.
        /// </summary>
        private void GenerateDataSetRequest(ref string strResponse, ref TransactionStructure tsResponse) {
            string seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
            string strTransaction = String.Format(@"/00/{0}/GET_DSET:", seqID);
            if (TransactionEngine.SendMessage(strTransaction))
                lock (ELSATRAMessageHandler.MessageLock) {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            else ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
        }

        /// <summary>
        /// Requests only the catalogues that are empty. After DSET, lists already loaded are not
        /// fetched again; after MEDIA_LIST_UPDATED all five are. Each request is addressed to
        /// device "0" as "/0/seq/GET_..._LIST:" and is passed to ELSATRARequestHandlerOut instead
        /// of TransactionEngine.SendMessage.
        /// </summary>
        public static void GenerateMediaListRequest() {
            string command, seqID, cmdParams, strMsg = "";
            if (Global._movieList.Count == 0) {
                command = "GET_MOVIE_LIST";
                seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                cmdParams = "";
                strMsg = String.Format("/{0}/{1}/{2}:{3}", "0", seqID, command, cmdParams);
                new ELSATRARequestHandlerOut(strMsg);
            }
            if (Global._musicList.Count == 0) {
                command = "GET_MUSIC_LIST";
                seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                cmdParams = "";
                strMsg = String.Format("/{0}/{1}/{2}:{3}", "0", seqID, command, cmdParams);
                new ELSATRARequestHandlerOut(strMsg);
            }
            if (Global._pictureList.Count == 0) {
                command = "GET_PICTURE_LIST";
                seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                cmdParams = "";
                strMsg = String.Format("/{0}/{1}/{2}:{3}", "0", seqID, command, cmdParams);
                new ELSATRARequestHandlerOut(strMsg);
            }
            if (Global._videoList.Count == 0) {
                command = "GET_VIDEO_LIST";
                seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                cmdParams = "";
                strMsg = String.Format("/{0}/{1}/{2}:{3}", "0", seqID, command, cmdParams);
                new ELSATRARequestHandlerOut(strMsg);
            }
            if (Global._recordedTVList.Count == 0) {
                command = "GET_RECORDED_TV_LIST";
                seqID = ELSATRARequestHandlerOut.GetNextRequestSequenceID();
                cmdParams = "";
                strMsg = String.Format("/{0}/{1}/{2}:{3}", "0", seqID, command, cmdParams);
                new ELSATRARequestHandlerOut(strMsg);
            }
        }

        /// <summary>
        /// An error reply carries no command to match, so the first pending request with the same
        /// device ID and sequence is removed. Both are compared as bytes, so "05" matches "5".
        /// Leaving the loop right after Remove keeps the ArrayList enumerator from seeing the
        /// change, which would throw InvalidOperationException.
        /// </summary>
        private void ProcessError(ref string strResponse, ref TransactionStructure tsResponse) {
            Global.LogEntry.Write(String.Format("ELSATRAResponseHandlerIn.ProcessError(): {0}", "Entered"));
            Global.ResponseDisplayQueue.Add(strResponse);
            lock (ELSATRAMessageHandler.MessageLock) {
                foreach (string strRequest in ELSATRARequestHandlerOut._alRequestListOut) {
                    TransactionStructure tsRequest = new TransactionStructure();
                    TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
                    if (Convert.ToByte(tsResponse.DeviceToID) == Convert.ToByte(tsRequest.DeviceToID) && Convert.ToByte(tsResponse.Sequence) == Convert.ToByte(tsRequest.Sequence)) {
                        ELSATRARequestHandlerOut._alRequestListOut.Remove(strRequest);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds which request command a reply answers. Once the dataset is loaded, the CommandList
        /// row for the reply's message gives that command in ResponseParameters. Before that only
        /// CONNECTED, REGISTERED and DSET are known; any other reply leaves the match empty, which
        /// no request command (always ending in ':') can equal. For example, a DSET reply with
        /// device ID 0 and sequence 17 clears the pending "/00/17/GET_DSET:".
        /// </summary>
        private void RemoveRequestFromList(string strResponse, ref TransactionStructure tsResponse) {
            string msg = tsResponse.Message;
            string[] strFields = Regex.Split(tsResponse.MsgParams, ":");
            string strMatchMessage = "";

            if (Global._dataSetLoaded)
                strMatchMessage = _DBlink.GetFieldData("CommandList", "Command", msg, "ResponseParameters");
            else switch (tsResponse.Message) {
                    case "CONNECTED":
                        strMatchMessage = "CONNECT:";
                        break;
                    case "REGISTERED":
                        strMatchMessage = "REGISTER:";
                        break;
                    case "DSET":
                        strMatchMessage = "GET_DSET:";
                        break;
                }
            lock (ELSATRAMessageHandler.MessageLock) {
                foreach (string strRequest in ELSATRARequestHandlerOut._alRequestListOut) {
                    TransactionStructure tsRequest = new TransactionStructure();
                    TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
                    string strCommand = tsRequest.Message + @":";
                    if (strMatchMessage == strCommand && Convert.ToByte(tsResponse.DeviceToID) == Convert.ToByte(tsRequest.DeviceToID) &&
                        Convert.ToByte(tsResponse.Sequence) == Convert.ToByte(tsRequest.Sequence)) {
                        ELSATRARequestHandlerOut._alRequestListOut.Remove(strRequest);
                        break;
                    }
                }
            }
        }

    }
}
