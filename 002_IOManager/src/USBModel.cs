/*
 * Represents a device on USB. It checks presence by matching VID, PID and port against the
 * attached USB devices, and when the device is present it opens a connection to read the board's
 * Ethernet settings and board info into the model. The constructor and Refresh share one sequence:
 * open, read Ethernet, read board info, close. The two private readers throw on failure, so the
 * surrounding catch closes the connection and logs; in Refresh it also replaces the shown values
 * with zero placeholders.
 */
using System;
using System.Linq;
using static IOManager.ModuleDictionary;

namespace IOManager
{
    public class USBModel : DeviceModel
    {
      
        public USBModel(string usbParams, int boardID, DETECTIONTYPE type, bool isAutoDetected = false)
        {
            UsbVisibility = System.Windows.Visibility.Visible;
            CommunicationType = CONNECTIONTYPE.USB_CONNECTION;
            ConnectionStatus = type;
            IsAutoDetected = isAutoDetected;
            try
            {
                BoardID = boardID;
                api = new CommunicationWrapper(ModuleDictionary.SupportedDevices[BoardID].commType, CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION);
                // Not connected: only the revision the catalog says the board lacks is set to
                // "N/A", and nothing is read.
                if (!IsConnected)
                {
                    SetDefaultValuesForUnsupportedHardware();
                    return;
                }

                // An empty connection string leaves nothing to open, so the Ethernet and board
                // fields keep their current values.
                if (string.IsNullOrEmpty(usbParams))
                    return; 

                // The connection is opened only for the two reads and closed at once, by the catch
                // when UpdateEthernetSettings or UpdateBoardInfo throws.
                if (api.OpenConnection(usbParams) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    return;

                // Ethernet is read before board info, so if the Ethernet read throws, board info
                // is never read.
                UpdateEthernetSettings();
                UpdateBoardInfo();

                api.CloseConnection();
            }
            catch (Exception ex)
            {
                api?.CloseConnection();
                HandleException(ex, "An error occurred during USB model initialization.");
            }
        }

        public override void Refresh()
        {
            try
            {
                UsbDevieInfo[] usbDevices = new UsbDevieInfo[30];
                int nbDevices = 0;
                CommunicationWrapper.GetAllUsbDevices(usbDevices, ref nbDevices);
                // Example: VID "1a" parses to 26 and must equal device.v_id. A VID or PID that is
                // not valid hex makes Convert.ToUInt16 throw inside the lambda, and control goes
                // to the catch below.
                IsConnected = usbDevices.Any(device =>
                    Convert.ToUInt16(this.UsbConfig.VID, 16) == device.v_id &&
                    Convert.ToUInt16(this.UsbConfig.PID, 16) == device.p_id &&
                    this.UsbConfig.Port == device.port);
                // Perform additional actions if the device is connected and is an ML device
                if (IsConnected && IsMLDevice)
                {
                    // ConnectionParam is the "port,vid,pid" string from UsbConfig; it is "" when
                    // those values fail to parse.
                    if (api.OpenConnection(ConnectionParam) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        return;

                    UpdateEthernetSettings();
                    UpdateBoardInfo();

                    api.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                api?.CloseConnection();
                HandleException(ex, "An error occurred during USB device refresh.");
                // Runs after logging, so the view shows zero placeholders instead of values left
                // from an earlier successful read.
                SetDefaultValuesForEthernetAndBoardInfo();
            }

        }


        public override string ConnectionParam
        {
            get
            {
                return UsbConfig.usbConnection;
            }
        }

        public override string ConnType
        {
            get
            {
                if (ConnectionStatus == DETECTIONTYPE.OFFLINE)
                    return "pack://application:,,,/Images/usb-connector.png";
                else
                    return "pack://application:,,,/Images/usb-connector-online.png";

            }
        }

        private void UpdateEthernetSettings()
        {
            EthernetInfo eth_info = new EthernetInfo();
            CNXNAPI_STATUS res = api.GetEthernetInfo(ref eth_info);
            if (res == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                EthernetSettings.IP = eth_info.IPAddress;
                EthernetSettings.NetMask = eth_info.mask;
                EthernetSettings.Gateway = eth_info.gateway;
                EthernetSettings.MacAddress = eth_info.MAC;

            }
            else
            {
                throw new Exception("Failed to retrieve Ethernet info.");
            }
            bool dhcpmode = false;
            res = api.GetDHCPMode(ref dhcpmode);
            // DHCP reads as true only when the query succeeds and reports true. A failed DHCP
            // query is not treated as an error; it just yields false.
            if (res == CNXNAPI_STATUS.CNXNAPI_SUCCESS && dhcpmode)
                EthernetSettings.EnableDHCPMode = true;
            else
                EthernetSettings.EnableDHCPMode = false;

        }

        private void UpdateBoardInfo()
        {
            BoardInfo board_info = new BoardInfo();
            CNXNAPI_STATUS res = api.GetBoardInfo(ref board_info);
            if (res == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                // A reported ID is adopted only if it is a catalog key. Otherwise BoardID keeps
                // the constructor's value, which was already used as a key, so the lookup below
                // finds an entry.
                if (ModuleDictionary.SupportedDevices.ContainsKey(board_info.boardID))
                    BoardID = board_info.boardID;
                // Uses the possibly updated BoardID. Example: a board reporting an ID whose
                // hwComType is MICRO gets both FPGARev and FWRev set to board_info.FWRev.
                if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.BOTH)
                {
                    FPGARev = board_info.FPGARev;
                    FWRev = board_info.FWRev;
                }
                else
                {
                    FPGARev = board_info.FWRev;
                    FWRev = board_info.FWRev;
                }
                HWRev = board_info.HWRev;
                SerialNumber = board_info.SN;

            }
            else
                throw new Exception("Failed to retrieve board info.");

        }

        private void SetDefaultValuesForUnsupportedHardware()
        {
            if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.MICRO)
                FPGARev = "N/A";
            if (ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.FPGA)
                FWRev = "N/A";
        }
        /// <summary>
        /// Placeholder values written after a failed refresh so no earlier readings remain on
        /// display.
        /// </summary>
        private void SetDefaultValuesForEthernetAndBoardInfo()
        {
            EthernetSettings.NetMask = "0.0.0.0";
            EthernetSettings.Gateway = "0.0.0.0";
            EthernetSettings.MacAddress = "00:00:00:00:00";

            FPGARev = "0.0.0";
            FWRev = "0.0.0";
            HWRev = "0.0.0";
            SerialNumber = "0000000000000";
        }
        /// <summary>
        /// Logs and returns without rethrowing, so the callers carry on after their catch blocks.
        /// </summary>
        private void HandleException(Exception ex, string message)
        {
            MLFrameWork.Logger.Exception(ex, message);
        }

    }
}
