/*
 * Describes a device reached through a CMIS interconnect. Its CMIS device type is fixed at
 * construction from the PID of its board entry. Refresh probes the device by connecting through
 * the CMIS wrapper with that type and the configured instance, then disconnects at once.
 */
using System.Collections.Generic;
using System.Windows;
using ML;
namespace IOManager
{
    public class InterconnectModel : DeviceModel
    {
        /// <summary>
        /// Maps a board PID, as text, to its CMIS device type. A PID missing here makes the
        /// constructor throw KeyNotFoundException, as does a board ID missing from
        /// SupportedDevices.
        /// </summary>
        private static Dictionary<string, DEVICETYPE> DeviceTypeDictionary
            = new Dictionary<string, DEVICETYPE>() { { "4062", DEVICETYPE.QDD },
                                                     { "4064", DEVICETYPE.OSFP },
                                                     { "4164", DEVICETYPE.ML4064_TR },
                                                     { "4022", DEVICETYPE.SFP_DD },
                                                     { "00B1", DEVICETYPE.QSFP },
                                                     { "4162", DEVICETYPE.ML4062_TR },
                                                   };
        public DEVICETYPE CMIS_DeviceType { get; set; }

        private CMISAPIWrapper cmis = new CMISAPIWrapper();
        public InterconnectModel(string usbParams, int boardID, DETECTIONTYPE type, bool isAutoDetected = false)
        {

            InterconnectVisibility = Visibility.Visible;

            CommunicationType = CONNECTIONTYPE.INTERCONNECT_CONNECTION;

            ConnectionStatus = type;

            IsAutoDetected = isAutoDetected;

            BoardID = boardID;

            CMIS_DeviceType = DeviceTypeDictionary[ModuleDictionary.SupportedDevices[BoardID].PID];
        }

        public override string ConnType => ConnectionStatus == DETECTIONTYPE.ONLINE ?
            "pack://application:,,,/Images/usb-connector-online.png" :
            "pack://application:,,,/Images/usb-connector.png";

        public override void Refresh()
        {
            // Only the result of the connect is kept. The link is dropped right after, so
            // IsConnected is a snapshot.
            IsConnected = cmis.Connect(CMIS_DeviceType, InterconnectConfig.Instance);
            cmis.Disconnect(false);
        }

    }
}
