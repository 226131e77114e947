using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CyteVio
{
    /// <summary>
    /// Handles one reply from the server. The handshake runs through here: CONNECTED → REGISTER,
    /// REGISTERED (this device) → GET_AVAILABLE_DEVICES and GET_DSET, DSET → ENABLE_EVENTS and the
    /// media lists.
    /// </summary>
    public class ELSATRAResponseHandlerIn
    {
        public static ArrayList responseList = new ArrayList();
        private static ArrayList deviceInfoTracker = new ArrayList();
        private static Dictionary<byte, DeviceStructure> localDeviceList = new Dictionary<byte, DeviceStructure>();
        private DeviceStructure _thisDevice = Application.ThisDevice;
        private DataConnection _DBlink = Application.DBlink;

        public ELSATRAResponseHandlerIn(ref string strResponse, ref TransactionStructure tsResponse)
        {
            Application.LogEntry.Write("ELSATRAResponseHandlerIn.ELSATRAResponseHandlerIn(): Entered");
            if (Convert.ToByte(tsResponse.Status) == ELSATRAProtocolStatus.STATUS_SUCCESS)
                ProcessResponse(ref strResponse, ref tsResponse);
            else
                ProcessError(ref strResponse, ref tsResponse);
        }

        private void ProcessResponse(ref string strResponse, ref TransactionStructure tsResponse)
        {
            Application.LogEntry.Write(string.Format("ELSATRAResponseHandlerIn.ProcessResponse(): Processing {0}/{1}/{2}:{3}:{4}",
                tsResponse.DeviceToID, tsResponse.Sequence, tsResponse.Status, tsResponse.Message, tsResponse.Term));
            string[] strArg = Regex.Split(tsResponse.MsgParams, ":");
            Application.ResponseDisplayQueue.Add(tsResponse.Message == "DSET" && !Application.logLongMessages ? strResponse.Replace(tsResponse.MsgParams, "") : strResponse);

            switch (tsResponse.Message)
            {
                case "CONNECTED":
                    SendRequest(string.Format("REGISTER:{0}:{1}:{2}:{3}:{4}:{5}:{6}:", "??", _thisDevice.DeviceName, _thisDevice.DeviceType,
                        _thisDevice.DeviceLocation, _thisDevice.DeviceDescription, _thisDevice.DeviceCapabilities, _thisDevice.DeviceIP), ref strResponse, ref tsResponse);
                    break;

                case "REGISTERED":
                    // Only the registration of this device goes on to load the devices and the data set.
                    if (strArg.Length > 1 && strArg[1] == _thisDevice.DeviceName)
                    {
                        Application._deviceRegistered = true;
                        deviceInfoTracker.Clear();
                        localDeviceList.Clear();
                        SendRequest("GET_AVAILABLE_DEVICES:", ref strResponse, ref tsResponse);
                        Application._loadCommands = true;
                        SendRequest("GET_DSET:", ref strResponse, ref tsResponse);
                    }
                    break;

                case "DSET":
                    try
                    {
                        MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(tsResponse.MsgParams));
                        DataConnection.dsELSATRA.Clear();
                        DataConnection.dsELSATRA.ReadXml(ms);
                        SendRequest("ENABLE_EVENTS:", ref strResponse, ref tsResponse);
                        GenerateMediaListRequest();
                        Application._dataSetLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        Application.ResponseDisplayQueue.Add("ERROR during xml extraction: " + ex.Message);
                    }
                    break;

                case "AVAILABLE_DEVICES":
                    localDeviceList.Clear();
                    deviceInfoTracker.Clear();
                    foreach (string str in strArg)
                    {
                        byte elsatraId;
                        if (byte.TryParse(str, out elsatraId) && !localDeviceList.ContainsKey(elsatraId))
                        {
                            localDeviceList.Add(elsatraId, new DeviceStructure());
                            deviceInfoTracker.Add(elsatraId);
                            SendRequest(string.Format("GET_DEVICE_INFO:{0}:", elsatraId), ref strResponse, ref tsResponse);
                        }
                    }
                    break;

                case "DEVICE_INFO":
                    if (tsResponse.MsgParams.Contains("??:??:??:??:??:??:??"))
                        break;
                    try
                    {
                        DeviceStructure device = localDeviceList[Convert.ToByte(strArg[0])];
                        device.DeviceID = Convert.ToByte(strArg[0]);
                        device.DeviceName = strArg[1];
                        device.DeviceFriendlyName = strArg[2];
                        device.DeviceType = strArg[3];
                        device.DeviceLocation = strArg[4];
                        device.DeviceDescription = strArg[5];
                        device.DeviceCapabilities = strArg[6];
                        device.DeviceIP = strArg[7];
                        if (device.DeviceFriendlyName == "??" || device.DeviceFriendlyName == "")
                            device.DeviceFriendlyName = device.DeviceName;
                        deviceInfoTracker.Remove(device.DeviceID);
                        // The list is published whole, once every listed device has answered.
                        Application._devicesLoaded = deviceInfoTracker.Count == 0;
                        if (Application._devicesLoaded)
                        {
                            lock (Application._BigLock)
                            {
                                Application._alActiveDeviceList = new ArrayList(localDeviceList.Values);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.LogEntry.Write(string.Format("ERROR: ELSATRAResponseHandlerIn.ProcessResponse(): Case DEVICE_INFO err\r\n{0}", ex));
                    }
                    break;

                // DVD and Blu-ray lists also go to _movieList.
                case "MOVIE_LIST":
                case "DVD_LIST":
                case "BLURAY_LIST":
                    Application._movieList = DeSerializeMediaList(tsResponse.MsgParams);
                    break;

                case "VIDEO_LIST":
                    Application._videoList = DeSerializeMediaList(tsResponse.MsgParams);
                    break;

                case "MUSIC_LIST":
                    Application._musicList = DeSerializeMediaList(tsResponse.MsgParams);
                    break;

                case "PICTURE_LIST":
                    Application._pictureList = DeSerializeMediaList(tsResponse.MsgParams);
                    break;

                case "RECORDED_TV_LIST":
                    Application._recordedTVList = DeSerializeMediaList(tsResponse.MsgParams);
                    break;

                case "DISCONNECTED":
                case "EVENTS_ENABLED":
                case "EVENTS_DISABLED":
                    break;

                default:
                    Application.LogEntry.Write(string.Format("ELSATRAResponseHandlerIn.ProcessResponse(): Unhandled response --> {0}", tsResponse.Message));
                    break;
            }
            RemoveRequestFromList(ref tsResponse);
        }

        /// <summary>
        /// Entries "Command|DisplayName|Path" separated by "###MEDIA###", keyed MEDIA_BROWSE_3000,
        /// MEDIA_BROWSE_3001, ... in display-name order.
        /// </summary>
        private Dictionary<string, Application.MediaInfoType> DeSerializeMediaList(string strMediaString)
        {
            List<Application.MediaInfoType> mediaTypeList = new List<Application.MediaInfoType>();
            foreach (string media in Regex.Split(strMediaString, "###MEDIA###"))
            {
                if (media == "")
                    continue;
                string[] mediaFields = media.Split('|');
                Application.MediaInfoType mediaEntry = new Application.MediaInfoType();
                mediaEntry.Command = mediaFields[0];
                mediaEntry.DisplayName = mediaFields.Length > 1 ? mediaFields[1] : "";
                mediaEntry.Path = mediaFields.Length > 2 ? mediaFields[2] : "";
                mediaTypeList.Add(mediaEntry);
            }
            mediaTypeList.Sort(delegate (Application.MediaInfoType t1, Application.MediaInfoType t2) { return string.Compare(t1.DisplayName, t2.DisplayName); });

            Dictionary<string, Application.MediaInfoType> mediaList = new Dictionary<string, Application.MediaInfoType>();
            foreach (Application.MediaInfoType media in mediaTypeList)
                mediaList.Add(string.Format("MEDIA_BROWSE_{0}", 3000 + mediaList.Count), media);
            return mediaList;
        }

        /// <summary>
        /// Sends a request to the server with a free sequence id and keeps it until its reply comes.
        /// </summary>
        private void SendRequest(string strBody, ref string strResponse, ref TransactionStructure tsResponse)
        {
            string strTransaction = string.Format("/00/{0}/{1}", ELSATRARequestHandlerOut.GetNextRequestSequenceID(), strBody);
            if (TransactionEngine.SendMessage(strTransaction))
            {
                lock (ELSATRAMessageHandler.MessageLock)
                {
                    ELSATRARequestHandlerOut._alRequestListOut.Add(strTransaction);
                }
            }
            else
            {
                ELSATRAProtocolStatus.ProcessError(ref strResponse, ref tsResponse, ELSATRAProtocolStatus.STATUS_UNKNOWN_ERR);
            }
        }

        /// <summary>
        /// Asks for each media list that is still empty.
        /// </summary>
        public static void GenerateMediaListRequest()
        {
            if (Application._movieList.Count == 0)
                new ELSATRARequestHandlerOut(string.Format("/0/{0}/GET_MOVIE_LIST:", ELSATRARequestHandlerOut.GetNextRequestSequenceID()));
            if (Application._musicList.Count == 0)
                new ELSATRARequestHandlerOut(string.Format("/0/{0}/GET_MUSIC_LIST:", ELSATRARequestHandlerOut.GetNextRequestSequenceID()));
            if (Application._pictureList.Count == 0)
                new ELSATRARequestHandlerOut(string.Format("/0/{0}/GET_PICTURE_LIST:", ELSATRARequestHandlerOut.GetNextRequestSequenceID()));
            if (Application._videoList.Count == 0)
                new ELSATRARequestHandlerOut(string.Format("/0/{0}/GET_VIDEO_LIST:", ELSATRARequestHandlerOut.GetNextRequestSequenceID()));
            if (Application._recordedTVList.Count == 0)
                new ELSATRARequestHandlerOut(string.Format("/0/{0}/GET_RECORDED_TV_LIST:", ELSATRARequestHandlerOut.GetNextRequestSequenceID()));
        }

        /// <summary>
        /// An error reply ends the request with the same address and sequence.
        /// </summary>
        private void ProcessError(ref string strResponse, ref TransactionStructure tsResponse)
        {
            Application.LogEntry.Write(string.Format("ELSATRAResponseHandlerIn.ProcessError(): {0}", strResponse));
            Application.ResponseDisplayQueue.Add(strResponse);
            RemoveRequest(null, tsResponse);
        }

        /// <summary>
        /// A reply ends the pending request that it answers: same address and sequence, and the
        /// command that CommandList names for the reply (before the data set, the handshake's own).
        /// </summary>
        private void RemoveRequestFromList(ref TransactionStructure tsResponse)
        {
            string strMatchMessage = "";
            if (Application._dataSetLoaded)
                strMatchMessage = _DBlink.GetFieldData("CommandList", "Command", tsResponse.Message, "ResponseParameters");
            else if (tsResponse.Message == "CONNECTED")
                strMatchMessage = "CONNECT:";
            else if (tsResponse.Message == "REGISTERED")
                strMatchMessage = "REGISTER:";
            else if (tsResponse.Message == "DSET")
                strMatchMessage = "GET_DSET:";
            RemoveRequest(strMatchMessage, tsResponse);
        }

        private static void RemoveRequest(string strCommand, TransactionStructure tsResponse)
        {
            lock (ELSATRAMessageHandler.MessageLock)
            {
                foreach (string strRequest in ELSATRARequestHandlerOut._alRequestListOut)
                {
                    TransactionStructure tsRequest = new TransactionStructure();
                    TransactionStructure.transactionDeConstructor(strRequest, ref tsRequest);
                    if ((strCommand == null || strCommand == tsRequest.Message + ":") &&
                        Convert.ToByte(tsResponse.DeviceToID) == Convert.ToByte(tsRequest.DeviceToID) &&
                        Convert.ToByte(tsResponse.Sequence) == Convert.ToByte(tsRequest.Sequence))
                    {
                        ELSATRARequestHandlerOut._alRequestListOut.Remove(strRequest);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends this device's reply to a pending inbound request with the same address and sequence.
    /// </summary>
    public class ELSATRAResponseHandlerOut
    {
        public ELSATRAResponseHandlerOut(string strResponse)
        {
            TransactionStructure tsResponse = new TransactionStructure();
            TransactionStructure.transactionDeConstructor(strResponse, ref tsResponse);
            foreach (TransactionStructure tsT in ELSATRARequestHandlerIn._alRequestListIn)
            {
                if (tsResponse.DeviceToID == tsT.DeviceToID && tsResponse.Sequence == tsT.Sequence && TransactionEngine.SendMessage(strResponse))
                {
                    ELSATRARequestHandlerIn._alRequestListIn.Remove(tsT);
                    break;
                }
            }
        }
    }
}
