/*
 * Holds the serial port settings that SerialModel joins into its connection string. Each setting
 * is a property that stores the value and raises a change notification under its own name, so
 * bound WPF views refresh. Setters do no checking: any string, null included, is accepted for port
 * name, baud rate, byte size and stop bit, and the integer fields take any int.
 */
using Syncfusion.Windows.Shared;


namespace IOManager
{
    public class SerialConfig : NotificationObject
    {
        
        /// <summary>
        /// These defaults give SerialModel the connection string "COM4,9600,5000,8,0,1,0".
        /// </summary>
        private string _PortName = "COM4";
        private string _PortDescr = "";
        private string _PortType = "";
        private string _BaudRate = "9600";
        private int _TimeOut = 5000;
        private string _ByteSize = "8"; 
        /// <summary>
        /// Parity and flow control are integer codes, while baud rate, byte size and stop bit are
        /// kept as strings and passed on as text.
        /// </summary>
        private int _ParityBit = 0;
        private string _StopBit = "1";
        private int _FlowControl = 0;
        public string PortName
        {

            get
            {
                return _PortName;
            }
            set
            {
                _PortName = value;
                // The literal must match the property name or bindings will not update. It is
                // raised on every set, even when the value does not change.
                RaisePropertyChanged("PortName");
            }
        }

        public string PortDescr
        {
            get
            {
                return _PortDescr;
            }
            set
            {
                _PortDescr = value;
                RaisePropertyChanged("PortDescr");
            }
        }

        public string PortType
        {
            get
            {
                return _PortType;
            }
            set
            {
                _PortType = value;
                RaisePropertyChanged("PortType");
            }
        }

        public string BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;
                RaisePropertyChanged("BaudRate");
            }
        }

        public int TimeOut
        {
            get
            {
                return _TimeOut;
            }
            set
            {
                _TimeOut = value;
                RaisePropertyChanged("TimeOut");
            }
        }

        public string ByteSize
        {
            get
            {
                return _ByteSize;
            }
            set
            {
                _ByteSize = value;
                RaisePropertyChanged("ByteSize");
            }
        }

        public int ParityBit
        {
            get
            {
                return _ParityBit;
            }
            set
            {
                _ParityBit = value;
                RaisePropertyChanged("ParityBit");
            }
        }

        public string StopBit
        {
            get
            {
                return _StopBit;
            }
            set
            {
                _StopBit = value;
                RaisePropertyChanged("StopBit");
            }
        }

        public int FlowControl
        {
            get
            {
                return _FlowControl;
            }
            set
            {
                _FlowControl = value;
                RaisePropertyChanged("FlowControl");
            }
        }
    }
}
