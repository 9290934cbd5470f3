/*
 * Bindable configuration and device objects for the UI. Each property setter stores its value and
 * then raises PropertyChanged, so bound views refresh. Read-only values that are derived from a
 * field are announced from the setter of the property they depend on. DeviceModel bundles one
 * settings object per connection kind. Its BoardID setter looks the board up in
 * ModuleDictionary.SupportedDevices to fill in the name, image, family and update-button
 * visibility. FPGARev and FWRev read BoardID, and BoardID reads IsConnected and CommunicationType,
 * so the order in which these are assigned changes the results.
 */
using System;
using System.Management;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Syncfusion.Windows.Shared;
using System.Windows;

namespace IOManager
{
    /// <summary>
    /// Ethernet settings shown in the UI. All strings start empty and DHCP starts disabled.
    /// </summary>
    public class EthernetConfig : NotificationObject
    {
        public string IP
        {
            get { return _ip; }
            set { _ip = value; RaisePropertyChanged("IP"); }
        }
        public string NetMask
        {
            get { return _netMask; }
            set { _netMask = value; RaisePropertyChanged("NetMask"); }
        }
        public string Gateway
        {
            get { return _gateway; }
            set { _gateway = value; RaisePropertyChanged("Gateway"); }
        }
        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; RaisePropertyChanged("MacAddress"); }
        }
        public bool EnableDHCPMode
        {
            get { return _enableDHCPMode; }
            // DHCPMode has no field of its own and is computed from this flag, so its change is
            // announced here as well.
            set { _enableDHCPMode = value; RaisePropertyChanged("EnableDHCPMode"); RaisePropertyChanged("DHCPMode"); }
        }
        public string DHCPMode
        {
            get
            {
                if (!this.EnableDHCPMode)
                    return "Disabled";
                return "Enabled";
            }
        }
        string _ip = "";
        string _netMask = "";
        string _gateway = "";
        string _macAddress = "";
        bool _enableDHCPMode = false;
    }

    public class AccessRegisterConfig : NotificationObject
    {
        public ushort Index { get; set; }

        /// <summary>
        /// The register address as hex text typed in the UI. RegAddress parses it on every read.
        /// </summary>
        public string RegAddressBinding { get; set; }

        [JsonIgnore]
        public ushort RegAddress
        {
            get
            {
                // Empty text yields address 0. Otherwise the text is parsed as base 16, which also
                // accepts a leading "0x": "1A" and "0x1A" both give 26. Text that is not hex, or
                // is above FFFF, makes the conversion throw.
                if (RegAddressBinding == "")
                    return 0;
                return Convert.ToUInt16(RegAddressBinding, 16);
            }
        }
        public string RegDataBinding
        {
            get { return _regDataBinding; }
            set { _regDataBinding = value; RaisePropertyChanged("RegDataBinding"); }
        }

        /// <summary>
        /// Starts as "0x0" so that RegData reads 0 before anything is entered.
        /// </summary>
        [JsonIgnore]
        string _regDataBinding = "0x0";


        [JsonIgnore]
        public ushort RegData
        {
            get
            {
                // There is no empty-text branch here, so RegDataBinding must hold hex of at most
                // 0xFFFF whenever RegData is read. For example, "0x10" gives 16.
                return Convert.ToUInt16(RegDataBinding, 16);
            }
        }
    }
    /// <summary>
    /// Text buffers and a status string for one send/receive exchange. All three start empty.
    /// </summary>
    public class SendReceiveConfig : NotificationObject
    {

        public string SendBuffer
        {
            get { return _sendBuffer; }
            set { _sendBuffer = value; RaisePropertyChanged("SendBuffer"); }
        }

        public string ReceiveBuffer
        {
            get { return _receiveBuffer; }
            set { _receiveBuffer = value; RaisePropertyChanged("ReceiveBuffer"); }
        }

        public string ReplyStatus
        {
            get { return _replyStatus; }
            set { _replyStatus = value; RaisePropertyChanged("ReplyStatus"); }
        }

        string _sendBuffer = "";
        string _receiveBuffer = "";
        string _replyStatus = "";
    }

    /// <summary>
    /// A device as shown in the UI. It holds identity and revision strings, connection state,
    /// per-connection settings objects, and values derived from the board entry in
    /// ModuleDictionary.
    /// </summary>
    public class DeviceModel : NotificationObject
    {
        [AddToLog]
        public DeviceModel()
        {
            
        }

        [AddToLog]
        public DeviceModel(string ip, int boardID, DETECTIONTYPE type, bool isAutoDetected = false)
        {
        }

        /// <summary>
        /// Family is only assigned inside the BoardID setter, so until BoardID is set both of these
        /// are false.
        /// </summary>
        public bool IsMWTP => Family == "MWTP";
        public bool ISPECINST => Family == "Special_Instruments";


        public CommunicationWrapper api;
        string _pnb;
        public string PNB
        {
            get { return _pnb; }
            set { _pnb = value; RaisePropertyChanged("PNB"); }
        }

        int _instrumentCount;
        public int InstrumentCount
        {
            get { return _instrumentCount; }
            set { _instrumentCount = value; RaisePropertyChanged("InstrumentCount"); }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        int _boardID;
        public int BoardID
        {
            get { return _boardID; }
            set
            {
                // The raw id is stored before the substitution. For an unknown id such as 42,
                // BoardID still returns 42 while the name, image and family come from entry 9999,
                // so SupportedDevices must contain 9999.
                _boardID = value;
                if (!ModuleDictionary.SupportedDevices.ContainsKey(value))
                    value = 9999;
                _moduleName = ModuleDictionary.SupportedDevices[value].Name;
                _imagePath = ModuleDictionary.SupportedDevices[value].ImagePath;
                _family = ModuleDictionary.SupportedDevices[value].Family;
                // This is visible only when all of these hold: the device is online, the raw
                // BoardID is a known board, that board is not MICRO, and the link is Ethernet. An
                // unknown id therefore stays collapsed even though entry 9999 supplied its
                // details.
                FPGAUpdateVisibility = IsConnected ? (ModuleDictionary.SupportedDevices.ContainsKey(BoardID) && ModuleDictionary.SupportedDevices[BoardID].hwComType != ModuleDictionary.hwComType.MICRO && CommunicationType == CONNECTIONTYPE.ETHERNET_CONNECTION) ? Visibility.Visible : Visibility.Collapsed : Visibility.Collapsed;
                // Firmware update needs the device online, a known board that is not FPGA, and an
                // Ethernet or USB link. Both visibilities are computed only here, so IsConnected
                // and CommunicationType must already be set when BoardID is assigned.
                FWUpdateVisibility = IsConnected ? (ModuleDictionary.SupportedDevices.ContainsKey(BoardID) && ModuleDictionary.SupportedDevices[BoardID].hwComType != ModuleDictionary.hwComType.FPGA && ((CommunicationType == CONNECTIONTYPE.ETHERNET_CONNECTION) || (CommunicationType == CONNECTIONTYPE.USB_CONNECTION))) ? Visibility.Visible : Visibility.Collapsed : Visibility.Collapsed;

                // ModuleName, ImagePath and Family are backed by fields written above, so they are
                // announced here.
                RaisePropertyChanged("ModuleName");
                RaisePropertyChanged("BoardID");
                RaisePropertyChanged("ImagePath");
                RaisePropertyChanged("Family");
            }
        }

        string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; RaisePropertyChanged("SerialNumber"); }
        }

        string _fpgaRev;
        public string FPGARev
        {
            get { return _fpgaRev; }
            set
            {
                _fpgaRev = value;
                // For a MICRO board any incoming revision is stored as "N/A". This test uses the
                // current BoardID, so BoardID has to be set before FPGARev for the rule to apply.
                if (ModuleDictionary.SupportedDevices.ContainsKey(BoardID) && ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.MICRO)
                    _fpgaRev = "N/A";
                RaisePropertyChanged("FPGARev");
            }
        }

        string _fwRev;
        public string FWRev
        {
            get { return _fwRev; }
            set
            {
                _fwRev = value;
                // An FPGA-only board has no firmware revision, so any value becomes "N/A". As with
                // FPGARev, BoardID must be set first.
                if (ModuleDictionary.SupportedDevices.ContainsKey(BoardID) && ModuleDictionary.SupportedDevices[BoardID].hwComType == ModuleDictionary.hwComType.FPGA)
                    _fwRev = "N/A";
                RaisePropertyChanged("FWRev");
            }
        }

        string _hwRev;
        public string HWRev
        {
            get { return _hwRev; }
            // Stored upper-cased; a device that never connected has none.
            set { _hwRev = value?.ToUpper(); RaisePropertyChanged("HWRev"); }
        }

        string _websiteLink;
        public string WebsiteLink
        {
            get { return _websiteLink; }
            set { _websiteLink = value; RaisePropertyChanged("WebsiteLink"); }
        }

        DETECTIONTYPE _connectionStatus;
        public DETECTIONTYPE ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                // IsConnected and ConnType are read from ConnectionStatus, so they are notified too.
                RaisePropertyChanged("ConnectionStatus");
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("ConnType");
            }
        }
        /// <summary>
        /// A plain auto property with no change notification. The BoardID setter reads it when it
        /// computes update visibility.
        /// </summary>
        public CONNECTIONTYPE CommunicationType { get; set; }
        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RaisePropertyChanged("IsActive");
                // HeaderColor's getter depends on IsActive, so bound headers are told to refresh.
                RaisePropertyChanged("HeaderColor");
            }
        }

        string _moduleName;
        public string ModuleName => _moduleName;

        string _family;
        public string Family => _family;

        string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        /// <summary>
        /// Both are false for "Interconnect". A "Custom" device shows full info only if it was
        /// auto-detected. A null Family (BoardID never set) counts as an ML device and shows all
        /// info.
        /// </summary>
        public bool IsMLDevice => Family != "Custom" && Family != "Interconnect";
        public bool ShowAllInfo => (Family != "Custom" || IsAutoDetected) && Family != "Interconnect";

        System.Windows.Media.Brush _headerColor;
        [JsonIgnore]
        public System.Windows.Media.Brush HeaderColor
        {
            get
            {
                // An inactive device always shows gray. The stored brush is kept, so it comes back
                // when IsActive turns true.
                if (!IsActive)
                    return Brushes.Gray;
                return _headerColor;
            }
            set { _headerColor = value; RaisePropertyChanged("HeaderColor"); }
        }

        /// <summary>
        /// The base returns an empty string and can be overridden. ConnectionStatus raises this
        /// name when it changes.
        /// </summary>
        public virtual string ConnType
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// All connection panels start collapsed and can only be changed from this class or
        /// subclasses.
        /// </summary>
        public System.Windows.Visibility EthernetVisibility { get; protected set; } = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility UsbVisibility { get; protected set; } = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility SerialVisibility { get; protected set; } = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility VisaVisibility { get; protected set; } = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility InterconnectVisibility { get; protected set; } = System.Windows.Visibility.Collapsed;

        [JsonIgnore]
        public System.Windows.Visibility FPGAUpdateVisibility { get; private set; }
        [JsonIgnore]
        public System.Windows.Visibility FWUpdateVisibility { get; private set; }
        


        [JsonIgnore]
        public System.Windows.Media.ImageSource ImageSource => new BitmapImage(new Uri(_imagePath));

        /// <summary>
        /// The base model reports no register access and no connection parameter. Both are virtual.
        /// </summary>
        public virtual bool CanAccessRegisters => false;
        public virtual string ConnectionParam => "";

        Grid _deviceInfo;
        public Grid DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; RaisePropertyChanged("DeviceInfo"); }
        }

        public bool IsAutoDetected { get; set; }
        
        public bool IsConnected
        {
            // Only ONLINE reads as connected. Assigning false writes OFFLINE, so any other
            // detection state also reads false. Writing goes through ConnectionStatus, which
            // raises the notifications.
            get { return ConnectionStatus == DETECTIONTYPE.ONLINE; }
            set { ConnectionStatus = value ? DETECTIONTYPE.ONLINE : DETECTIONTYPE.OFFLINE; }
        }

        /// <summary>
        /// EthernetSettings and EthernetSettingsEdit start as two separate instances. Edits to one
        /// do not reach the other unless a caller assigns the same object to both.
        /// </summary>
        EthernetConfig _ethernetSettings = new EthernetConfig();
        public EthernetConfig EthernetSettings
        {
            get { return _ethernetSettings; }
            set { _ethernetSettings = value; RaisePropertyChanged("EthernetSettings"); }
        }

        EthernetConfig _ethernetSettingsEdit = new EthernetConfig();
        public EthernetConfig EthernetSettingsEdit
        {
            get { return _ethernetSettingsEdit; }
            set { _ethernetSettingsEdit = value; RaisePropertyChanged("EthernetSettingsEdit"); }
        }

        UsbConfig _usbConfig = new UsbConfig();
        public UsbConfig UsbConfig
        {
            get { return _usbConfig; }
            set { _usbConfig = value; RaisePropertyChanged("UsbConfig"); }
        }
        SerialConfig _serialConfig = new SerialConfig();
        public SerialConfig SerialConfig
        {
            get { return _serialConfig; }
            set { _serialConfig = value; RaisePropertyChanged("SerialConfig"); }
        }
        InterconnectConfig _interconnectConfig = new InterconnectConfig();
        public InterconnectConfig InterconnectConfig
        {
            get { return _interconnectConfig; }
            set { _interconnectConfig = value; RaisePropertyChanged("InterconnectConfig"); }
        }
        VisaConfig _visaConfig = new VisaConfig();
        public VisaConfig VisaConfig
        {
            get { return _visaConfig; }
            set { _visaConfig = value; RaisePropertyChanged("VisaConfig"); }
        }
        AccessRegisterConfig _accessRegisterConfig = new AccessRegisterConfig();
        public AccessRegisterConfig AccessRegisterConfig
        {
            get { return _accessRegisterConfig; }
            set { _accessRegisterConfig = value; RaisePropertyChanged("AccessRegisterConfig"); }
        }
        SendReceiveConfig _sendReceiveConfig = new SendReceiveConfig();
        public SendReceiveConfig SendReceiveConfig
        {
            get { return _sendReceiveConfig; }
            set { _sendReceiveConfig = value; RaisePropertyChanged("SendReceiveConfig"); }
        }

        /// <summary>
        /// Empty in the base class. Subclasses can override it to reload device data.
        /// </summary>
        [AddToLog]
        public virtual void Refresh()
        {

        }

        /// <summary>
        /// The four IP address strings are independent notifying properties. Nothing here combines
        /// or validates them.
        /// </summary>
        string _ipAddress1;
        public string IPAddress1
        {
            get { return _ipAddress1; }
            set { _ipAddress1 = value; RaisePropertyChanged("IPAddress1"); }
        }

        string _ipAddress2;
        public string IPAddress2
        {
            get { return _ipAddress2; }
            set { _ipAddress2 = value; RaisePropertyChanged("IPAddress2"); }
        }

        string _ipAddress3;
        public string IPAddress3
        {
            get { return _ipAddress3; }
            set { _ipAddress3 = value; RaisePropertyChanged("IPAddress3"); }
        }

        string _ipAddress4;
        public string IPAddress4
        {
            get { return _ipAddress4; }
            set { _ipAddress4 = value; RaisePropertyChanged("IPAddress4"); }
        }

        string hwFpgaRevCombined;
        public string HWFPGARevCombined
        {
            get { return hwFpgaRevCombined; }
            set { hwFpgaRevCombined = value; RaisePropertyChanged("HWFPGARevCombined"); }
        }

        /// <summary>
        /// A plain auto property with no change notification, unlike most members of this class.
        /// </summary>
        public bool IsInvalid { get; set; }


    }
}
