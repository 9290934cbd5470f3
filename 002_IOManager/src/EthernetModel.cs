/*
 * Describes a device reached over Ethernet, identified by its IP and board ID. The constructor
 * records the detection data and, for a board ID found in ModuleDictionary.SupportedDevices,
 * creates the communication wrapper and marks the revisions the hardware type lacks. Refresh then
 * pings the IP. For a reachable ML device it opens a session through that wrapper and reads
 * network settings, DHCP mode and board identity from the device itself. For any other reachable
 * device it derives gateway, MAC and mask from the host's own routing and ARP data through
 * Connection.
 */
using System;
using System.Net;
using System.Windows;
using System.Net.NetworkInformation;
using ML;

namespace IOManager
{
    public class EthernetModel : DeviceModel
    {
        public EthernetModel(string ip, int boardID, DETECTIONTYPE type, bool isAutoDetected = false)
        {
            EthernetVisibility = Visibility.Visible;

            CommunicationType = CONNECTIONTYPE.ETHERNET_CONNECTION;

            ConnectionStatus = type;

            IsAutoDetected = isAutoDetected;

            BoardID = boardID;

            EthernetSettings.IP = ip;

            // An unknown board ID stops construction here, before api is created and before any
            // revision is set to "N/A".
            if (!ModuleDictionary.SupportedDevices.ContainsKey(boardID))
                return;

            api = new CommunicationWrapper(ModuleDictionary.SupportedDevices[BoardID].commType, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);

            // Revisions the hardware type does not have are shown as "N/A": MICRO boards have no
            // FPGA revision and FPGA boards have no firmware revision.
            if(!IsConnected)
            {
                if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.MICRO)
                    FPGARev = "N/A";
                if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.FPGA)
                    FWRev = "N/A";
                return;
            }
        }

        public override void Refresh()
        {
            IsConnected = Connection.PingDeviceConnection(EthernetSettings.IP);
            if (IsConnected)
            {
                if (IsMLDevice)
                {
                    try
                    {
                        // The IP is the connection parameter. A non-success status means the
                        // device answered the ping but not the expected protocol, so the model is
                        // marked invalid and the session is closed here, since this early return
                        // skips the close at the end.
                        CNXNAPI_STATUS connectionStatus = api.OpenConnection(ConnectionParam);
                        if (connectionStatus != CNXNAPI_STATUS.CNXNAPI_SUCCESS && IsConnected)
                        {
                            MLMsgBox.Show("Instrument Manager", "The instrument you are trying to connect to is from a different Family or is not responding as expected.", MessageBoxButton.OK, ML.MessageBoxImage.Warning);
                            IsInvalid = true;
                            api.CloseConnection();
                            return;
                        }
                        EthernetInfo eInfo = new EthernetInfo();
                        if (api.GetEthernetInfo(ref eInfo) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        {
                            // The values the device reports replace the IP that the model was
                            // built with.
                            EthernetSettings.IP = eInfo.IPAddress;
                            EthernetSettings.NetMask = eInfo.mask;
                            EthernetSettings.Gateway = eInfo.gateway;
                            EthernetSettings.MacAddress = eInfo.MAC;
                        }
                        else
                        {
                            // A failed read is turned into an exception so that the catch below
                            // can apply one set of placeholder values.
                            throw new Exception();
                        }
                        bool enableDHCP = false;
                        // A failed DHCP query is not treated as an error; the setting simply falls
                        // back to false.
                        if (api.GetDHCPMode(ref enableDHCP) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        {
                            EthernetSettings.EnableDHCPMode = enableDHCP;
                        }
                        else
                            EthernetSettings.EnableDHCPMode = false;

                        BoardInfo boardInfo = new BoardInfo();
                        if (api.GetBoardInfo(ref boardInfo) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        {
                            if (boardInfo.boardID != BoardID)
                            {
                                // Looking up the reported ID throws if it is not a supported
                                // device, which lands in the catch below. A different board of the
                                // same family is accepted with a notice, while a different family
                                // invalidates the model.
                                if (ModuleDictionary.SupportedDevices[boardInfo.boardID].Family == ModuleDictionary.SupportedDevices[BoardID].Family)
                                    MLMsgBox.Show("Instrument Manager", "The instrument you are trying to connect to is different from the chosen one!", MessageBoxButton.OK, ML.MessageBoxImage.Information);
                                else
                                {
                                    MLMsgBox.Show("Instrument Manager", "The instrument you are trying to connect to is different Family from the chosen one!", MessageBoxButton.OK, ML.MessageBoxImage.Warning);
                                    IsInvalid = true;
                                    api.CloseConnection();
                                    return;
                                }
                            }
                            // Adopting the reported ID makes the revision handling below follow
                            // the actual board, not the chosen one.
                            BoardID = boardInfo.boardID;
                            // Only boards of type BOTH report a separate FPGA revision. For the
                            // others FWRev is copied into both fields, overwriting any "N/A" set
                            // by the constructor.
                            if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.BOTH)
                            {
                                FPGARev = boardInfo.FPGARev;
                                FWRev = boardInfo.FWRev;
                            }
                            else
                            {
                                FPGARev = boardInfo.FWRev;
                                FWRev = boardInfo.FWRev;
                            }
                            HWRev = boardInfo.HWRev;
                            SerialNumber = boardInfo.SN;
                        }
                        else
                        {
                            // As with the network info, a failed board read is routed to the catch
                            // so the placeholders apply.
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Every network and identity field gets a fixed zero-style value and
                        // IsInvalid is set, which marks the device as one whose info could not be
                        // read.
                        MLMsgBox.Show("Unexpected Fail", "Something went wrong while reading this device's info.", MessageBoxButton.OK, ML.MessageBoxImage.Warning);
                        EthernetSettings.NetMask = "0.0.0.0";
                        EthernetSettings.Gateway = "0.0.0.0";
                        EthernetSettings.MacAddress = "00:00:00:00:00";
                        FPGARev = "0.0.0";
                        FWRev = "0.0.0";
                        HWRev = "0.0.0";
                        SerialNumber = "0000000000000";
                        IsInvalid = true;
                    }
                    // Reached after both the success path and the catch, so the session is closed
                    // either way. The two early returns close it themselves.
                    api.CloseConnection();
                }
                else
                {
                    // IPAddress.Parse throws for text that is not an IP address, and nothing here
                    // catches it. The three helpers also pass their own errors on.
                    IPAddress ipAddress = IPAddress.Parse(EthernetSettings.IP);
                    EthernetSettings.Gateway = Connection.GetGatewayFromIP(ipAddress);
                    EthernetSettings.MacAddress = Connection.GetMacFromIP(EthernetSettings.IP);
                    EthernetSettings.NetMask = Connection.GetMaskFromIP(ipAddress);
                }
            }
        }
        
        public override string ConnectionParam => EthernetSettings.IP;

        /// <summary>
        /// Picks the online icon only when detection reported ONLINE, independent of the ping
        /// result.
        /// </summary>
        public override string ConnType => ConnectionStatus == DETECTIONTYPE.ONLINE ? 
            "pack://application:,,,/Images/ethernet-connector-online.png" : 
            "pack://application:,,,/Images/ethernet-connector.png";

        public override bool CanAccessRegisters => IsMLDevice;
    }
}
