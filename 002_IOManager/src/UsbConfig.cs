/*
 * Holds a device's USB identity as bindable properties, each raising a change notification when
 * set, and builds from them the connection string that USBModel passes to OpenConnection.
 */
using Syncfusion.Windows.Shared;
using System;

namespace IOManager
{
    public class UsbConfig : NotificationObject
    {
        private string _vid = "";
        private string _pid = "";
        private ushort _port;
        private string _descriptor = "";
        public string VID
        {
            get
            {
                return _vid;
            }
            set
            {
                _vid = value;
                RaisePropertyChanged("VID");
            }
        }

        public string PID
        {
            get
            {
                return _pid;
            }
            set
            {
                _pid = value;
                RaisePropertyChanged("PID");
            }
        }

        public UInt16 Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                RaisePropertyChanged("Port");
            }
        }

        public string Descriptor
        {
            get
            {
                return _descriptor;
            }
            set
            {
                _descriptor = value;
                RaisePropertyChanged("Descriptor");
            }
        }

        public string usbConnection
        {
            get
            {
                string ret = "";
                // Builds "port,vid,pid" with VID and PID parsed from hex to decimal; for example
                // Port 3, VID "1a" and PID "2b" give "3,26,43". ret is assigned only after the
                // whole expression succeeds, so a parse failure or a value above FFFF yields ""
                // rather than a partial string.
                try { ret = this.Port.ToString() + "," + Convert.ToUInt16(this.VID, 16).ToString() + "," + Convert.ToUInt16(this.PID, 16).ToString(); }
                catch { }
                return ret;
            }
        }
    }
    
}
