/*
 * Represents a device reached over a serial port. The constructor marks the model as serial,
 * records its board ID and builds a communication wrapper from the board's catalog entry. Refresh
 * sets IsConnected by looking for the configured port among the detected serial devices.
 * ConnectionParam formats the SerialConfig fields into one comma-separated string.
 */
using static IOManager.ModuleDictionary;

namespace IOManager
{
    public class SerialModel : DeviceModel
    {
        public SerialModel(string serialParams, int boardID, DETECTIONTYPE type,bool isAutoDetected = false)
        {
            SerialVisibility = System.Windows.Visibility.Visible;
            CommunicationType = CONNECTIONTYPE.SERIAL_CONNECTION;
            ConnectionStatus = type; 
            IsAutoDetected = isAutoDetected;
            BoardID = boardID;

            // Indexing throws KeyNotFoundException for an ID missing from SupportedDevices, and
            // this constructor has no try, so the exception reaches its caller.
            api = new CommunicationWrapper(ModuleDictionary.SupportedDevices[BoardID].commType, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);
            // When not connected, the catalog's hwComType decides which revision reads "N/A":
            // MICRO blanks FPGARev, FPGA blanks FWRev, and BOTH changes neither.
            if (!IsConnected)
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
            CNX_SerialDevieInfo[] serialDevices = new CNX_SerialDevieInfo[30];
            int nbDevices = 0;
            ConnectionWrapper.Get_all_devices_SRL(serialDevices, ref nbDevices);
            // Reset first, so IsConnected ends true only when one detected device matches port
            // name, description and type together; the first match ends the scan.
            IsConnected = false;
            foreach (CNX_SerialDevieInfo device in serialDevices)
            {
                if (this.SerialConfig.PortName == device.CNX_PortName && this.SerialConfig.PortDescr == device.CNX_PortDescr && this.SerialConfig.PortType == device.CNX_PortType)
                {

                    IsConnected = true;
                    return;
                }

            }
            return;
        }

        public override string ConnectionParam
        {
            get
            {
                // Seven fields in fixed order: port, baud, timeout, byte size, parity, stop bit
                // and flow control. The defaults give "COM4,9600,5000,8,0,1,0". A null string
                // field makes its ToString call throw.
                return this.SerialConfig.PortName + "," + this.SerialConfig.BaudRate.ToString() + "," + this.SerialConfig.TimeOut.ToString() + "," + this.SerialConfig.ByteSize.ToString() + "," + this.SerialConfig.ParityBit.ToString() + "," + this.SerialConfig.StopBit.ToString() + "," + this.SerialConfig.FlowControl.ToString();
            }
        }

        public override string ConnType
        {
            get
            {
                // OFFLINE shows the plain connector icon. Any other detection type shows the online
                // variant.
                if (ConnectionStatus == DETECTIONTYPE.OFFLINE)
                    return "pack://application:,,,/Images/serial-connector.png";
                else
                    return "pack://application:,,,/Images/serial-connector-online.png";

            }
        }
    }
}
