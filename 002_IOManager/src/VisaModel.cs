/*
 * Describes an instrument reached through VISA by its resource name. Refresh decides connectivity
 * by briefly opening and closing a VISA connection with VisaConfig.ResourceName. The api wrapper
 * made in the constructor is not used by Refresh.
 */
using ML;
using System.Windows;
using System.Net.NetworkInformation;

namespace IOManager
{
    public class VisaModel : DeviceModel
    {
        public VisaModel(string resourceName, int boardID, DETECTIONTYPE type, bool isAutoDetected = false)
        {
            VisaVisibility = Visibility.Visible;

            CommunicationType = CONNECTIONTYPE.VISA_CONNECTION;

            ConnectionStatus = type;

            IsAutoDetected = isAutoDetected;

            BoardID = boardID;

            // There is no ContainsKey check before this lookup, so an unknown board ID throws
            // here.
            api = new CommunicationWrapper(ModuleDictionary.SupportedDevices[BoardID].commType, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);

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
            // A new connector is opened for each check and closed straight away, so no session
            // stays open between refreshes.
            var connector = new ConnectionWrapper(CONNECTIONTYPE.VISA_CONNECTION);
            CONNECTIONSTATUS status = connector.OpenConnection(ConnectionParam, 0);
            IsConnected = status == CONNECTIONSTATUS.CONNECTION_SUCCESS;
            connector.CloseConnection();
        }


        public override string ConnectionParam => VisaConfig.ResourceName;

        public override string ConnType => ConnectionStatus == DETECTIONTYPE.ONLINE ?
            "pack://application:,,,/Images/visa-connector-online.png" :
            "pack://application:,,,/Images/visa-connector.png";
    }
}
