/*
 * A dialog that lets the user pick a supported module from a tree, choose how it connects (TCP/IP,
 * USB, Serial or VISA), enter the connection settings and append a new device model to the Devices
 * collection of the DeviceViewModel it was given. The window is its own DataContext, so bound
 * controls read and write the properties below, each of which raises PropertyChanged. Selecting a
 * leaf in the tree copies its identifiers into those properties and rebuilds the connection-type
 * combo, and changing the connection type shows one settings panel. The serial port combo is
 * filled from ConnectionWrapper.Get_all_devices_SRL into a fixed array that the combo's indices
 * point into. ButtonAdd_Click validates the input, builds the model for the chosen connection type
 * and closes the window once the model is added.
 */
using ML;
using MLFrameWork;
using Syncfusion.UI.Xaml.TreeView;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IOManager
{
    /// <summary>
    /// Interaction logic for AddDevice.xaml
    /// </summary>
    
    public partial class AddDevice : MLChromelessWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Caller's view model: its Devices collection is searched for duplicate names, IPs and USB
        /// ports, and it receives the new device.
        /// </summary>
        DeviceViewModel viewModel;
        /// <summary>
        /// Source of the module tree; the constructor removes families from its Families collection
        /// before the tree is bound to it.
        /// </summary>
        ModulesViewModel modulesViewModel = new ModulesViewModel();
        DeviceModel _deviceModel;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so every setter calls this with
        /// no argument; the null-conditional call does nothing while no one listens.
        /// </summary>
        [AddToLog]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _instrumentCount;
        /// <summary>
        /// Only a real change is stored, mirrored into _deviceModel when that is set, and
        /// announced, so the view model repeating the same count raises nothing here.
        /// </summary>
        public int InstrumentCount
        {
            get
            {
                return _instrumentCount;
            }
            set
            {
                if (_instrumentCount != value)
                {
                    _instrumentCount = value;
                    if (_deviceModel != null)
                    {
                        _deviceModel.InstrumentCount = value;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        #region properties
        private string _deviceName;
        /// <summary>
        /// Filled from the selected tree item, checked for an exact, case-sensitive match against
        /// existing device names, and finally assigned as the new device's Name.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;              
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification; the TCP/IP branch of
        /// ButtonAdd_Click reads it for the duplicate check and the EthernetModel.
        /// </summary>
        public string IP { get; set; }

        private string _VID;
        public string VID
        {
            get
            {
                return _VID;
            }
            set
            {
                _VID = value;
                NotifyPropertyChanged();
            }
        }

        private string _PID;
        public string PID
        {
            get
            {
                return _PID;
            }
            set
            {
                _PID = value;
                NotifyPropertyChanged();
            }
        }

        private string _PNB;
        public string PNB
        {
            get
            {
                return _PNB;
            }
            set
            {
                _PNB = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as text: the USB branch compares it with the string form of existing USB ports and
        /// converts it with Convert.ToUInt16 for the new model.
        /// </summary>
        private string _usbPort;
        public string USBPort
        {
            get
            {
                return _usbPort;
            }
            set
            {
                _usbPort = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// PortName, PortDescr and PortType are copied from the chosen detected port or cleared for
        /// "Custom", then joined with commas into the SerialModel constructor argument.
        /// </summary>
        private string _PortName;
        public string PortName
        {
            get
            {
                return _PortName;
            }
            set
            {
                _PortName = value;
                NotifyPropertyChanged();
            }
        }

        private string _PortDescr;
        public string PortDescr
        {
            get
            {
                return _PortDescr;
            }
            set
            {
                _PortDescr = value;
                NotifyPropertyChanged();
            }
        }

        private string _PortType;
        public string PortType
        {
            get
            {
                return _PortType;
            }
            set
            {
                _PortType = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Serial settings are copied into SerialConfig as they are, with no checks here; BaudRate,
        /// ByteSize and StopBit are strings while TimeOut, ParityBit and FlowControl are ints.
        /// </summary>
        private string _BaudRate;
        public string BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;
                NotifyPropertyChanged();
            }
        }

        private int _TimeOut;
        public int TimeOut
        {
            get
            {
                return _TimeOut;
            }
            set
            {
                _TimeOut = value;
                NotifyPropertyChanged();
            }
        }

        private string _ByteSize;
        public string ByteSize
        {
            get
            {
                return _ByteSize;
            }
            set
            {
                _ByteSize = value;
                NotifyPropertyChanged();
            }
        }

        private int _ParityBit;
        public int ParityBit
        {
            get
            {
                return _ParityBit;
            }
            set
            {
                _ParityBit = value;
                NotifyPropertyChanged();
            }
        }

        private string _StopBit;
        public string StopBit
        {
            get
            {
                return _StopBit;
            }
            set
            {
                _StopBit = value;
                NotifyPropertyChanged();
            }
        }

        private int _FlowControl;
        public int FlowControl
        {
            get
            {
                return _FlowControl;
            }
            set
            {
                _FlowControl = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// True while a detected port is selected and false for the "Custom" entry; always set
        /// together with NameVisibility.
        /// </summary>
        private bool _NotCustom;
        public bool NotCustom
        {
            get
            {
                return _NotCustom;
            }
            set
            {
                _NotCustom = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The VISA branch uses this value both as the VisaModel constructor argument and as
        /// VisaConfig.ResourceName.
        /// </summary>
        private string _resourceName;
        public string ResourceName
        {
            get
            {
                return _resourceName;
            }
            set
            {
                _resourceName = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Offered as strings so a chosen entry can be stored straight into the string BaudRate
        /// property.
        /// </summary>
        public ObservableCollection<string> SupportedBaudRates { get; set; } = new ObservableCollection<string> { "110", "300", "600", "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200", "128000", "256000" };

        /// <summary>
        /// Visible only while the "Custom" serial port entry is selected, Collapsed for a detected
        /// port.
        /// </summary>
        private System.Windows.Visibility _NameVisibility;
        public System.Windows.Visibility NameVisibility
        {
            get
            {
                return _NameVisibility;
            }
            set
            {
                _NameVisibility = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Filled by Get_all_devices_SRL; the port combo's first nDevices items are added in array
        /// order, so combo index i maps to mlDevices[i] and the "Custom" item sits at index
        /// nDevices.
        /// </summary>
        private CNX_SerialDevieInfo[] mlDevices;
        /// <summary>
        /// Number of valid entries in mlDevices, as reported back by the wrapper through its ref
        /// argument.
        /// </summary>
        private int nDevices;

        public event PropertyChangedEventHandler PropertyChanged;        

        /// <summary>
        /// The whole setup runs inside one try block; an exception is logged and the window keeps
        /// whatever steps had already finished.
        /// </summary>
        [AddToLog]
        public AddDevice(DeviceViewModel viewModel)
        {
            try
            {
                Logger.Info("Entered " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                InitializeComponent();
                ChangeVisual(ML.MLThemes.Themes.Dark);
                // Setting the window as DataContext makes the XAML bindings resolve to the
                // properties of this class.
                DataContext = this;
                this.viewModel = viewModel;
                if (viewModel != null)
                {
                    //Update "Instrument Count" in this window when the view model reports a change
                    PropertyChangedEventHandler onCountChanged = (s, e) =>
                    {
                        // Other property changes on the view model are ignored; only the count is
                        // copied, through the setter so this window raises its own notification.
                        if (e.PropertyName == "InstrumentCount")
                        {
                            InstrumentCount = viewModel.InstrumentCount;
                        }
                    };
                    viewModel.PropertyChanged += onCountChanged;
                    // The view model outlives the dialog, so the handler is removed when it closes.
                    Closed += (s, e) => viewModel.PropertyChanged -= onCountChanged;
                }
                // Families are removed according to the view model's flags before the tree is
                // bound, so removed families never show up in it.
                if (!viewModel.AllowCustomDevices)
                    modulesViewModel.Families.Remove(modulesViewModel.Families.FirstOrDefault(item => item.Name == "Custom"));

                if (!viewModel.AllowCustomeSolutions)
                    modulesViewModel.Families.Remove(modulesViewModel.Families.FirstOrDefault(item => item.Name == "Custom_Solutions"));

                // The tree gets its own DataContext and source, apart from the window's
                // DataContext.
                this.treeDevices.DataContext = this.modulesViewModel;
                this.treeDevices.ItemsSource = this.modulesViewModel.Families;

                // The 30-entry array is allocated once and reused by
                // cb_serialports_DropDownOpened; nDevices starts at 0 and the wrapper writes the
                // real count through ref.
                mlDevices = new CNX_SerialDevieInfo[30];
                nDevices = 0;
                ConnectionWrapper.Get_all_devices_SRL(mlDevices, ref nDevices);

                // One item per detected port, added in array order so combo indices match array
                // indices.
                for(int i = 0; i < nDevices; i++)
                {
                    ComboBoxItemAdv portItem = new ComboBoxItemAdv()
                    {
                        Content = mlDevices[i].CNX_PortName,
                    };
                    cb_serialports.Items.Add(portItem);
                }
                // "Custom" always comes after the detected ports; with nDevices = 2 the items are
                // port 0, port 1 and Custom at index 2, and with no ports Custom is index 0.
                ComboBoxItemAdv customItem = new ComboBoxItemAdv()
                {
                    Content = "Custom",
                };
                cb_serialports.Items.Add(customItem);
                // Selecting index 0 raises cb_serialports_SelectionChanged, which either loads the
                // first detected port's fields or, when none were found, switches to custom entry.
                cb_serialports.SelectedIndex = 0;

                Logger.Info("Exited " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                Logger.Exception(exp);
            }
        }

        /// <summary>
        /// Checks run in order and the first failing one shows a message and stops, leaving the
        /// dialog open; only when all pass is a model built for the selected connection type.
        /// </summary>
        [AddToLog]
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Info("Entered " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                if (this.treeDevices.SelectedItem == null)
                {
                    MLMsgBox.Show("Add Device", "No device selected!", MessageBoxButton.OK);
                }
                else if (viewModel.Devices.Any(x => (x.Name == DeviceName)))
                {
                    MLMsgBox.Show("Add Device", "Device name already exists!", MessageBoxButton.OK);
                }
                else if (this.cb_conn_type.SelectedItem == null)
                {
                    MLMsgBox.Show("Add Device", "Invalid Connection type!", MessageBoxButton.OK);
                }
                else if (this.tb_name.Text == "")
                {
                    MLMsgBox.Show("Add Device", "Device name is required", MessageBoxButton.OK);
                }
                else
                {
                    // The module key is found by matching the selected tree item's name against
                    // the SupportedDevices values; with no match FirstOrDefault returns the
                    // default pair, whose Key is 0.
                    var keyValue = ModuleDictionary.SupportedDevices.FirstOrDefault(x => (x.Value.Name == (this.treeDevices.SelectedItem as ModuleModel).Name));
                    int moduleKey = keyValue.Key;

                    DeviceModel deviceModel = null;
                    // The combo item's text selects the branch; text matching no case leaves
                    // deviceModel null, so nothing is added and the window stays open.
                    switch (((this.cb_conn_type.SelectedItem as ComboBoxItemAdv).Content.ToString()))
                    {
                        case "TCP/IP":
                            // HasError comes from the IP control's own input validation, so a
                            // malformed address stops before any model is created.
                            if (tb_ip.HasError)
                            {
                                MLMsgBox.Show("Add Device", "Invalid IP format!", MessageBoxButton.OK);
                                return;
                            }
                            // The duplicate-IP check only applies when IP is not empty.
                            if (viewModel.Devices.Any(x=> x.EthernetSettings.IP == IP && !string.IsNullOrEmpty(IP) ))
                            {
                                MLMsgBox.Show("Add Device", "Device IP already exists!", MessageBoxButton.OK);
                                return;
                            }
                            deviceModel = new EthernetModel(IP, moduleKey, DETECTIONTYPE.ONLINE, false);
                            deviceModel.EthernetSettings.IP = IP;
                            deviceModel.PNB = PNB;
                            // The wait cursor covers the Refresh call, and finally restores the
                            // normal cursor even if Refresh throws.
                            Mouse.OverrideCursor = Cursors.Wait;
                            try { deviceModel.Refresh(); }
                            finally { Mouse.OverrideCursor = null; }
                            // After Refresh an invalid Ethernet device returns without a message
                            // box of its own, and the dialog stays open.
                            if (deviceModel.IsInvalid)
                                return;
                            break;
                        case "USB":
                            // USB devices are created OFFLINE and never refreshed here, so only
                            // VID and PID being present is checked.
                            if (String.IsNullOrWhiteSpace(VID) || String.IsNullOrWhiteSpace(PID))
                            {
                                MLMsgBox.Show("Add Device", "Invalid VID or PID format!", MessageBoxButton.OK);
                                return;
                            }
                            // Compares the typed port text with the string form of existing USB
                            // devices' ports, so "3" matches a port of 3 while "03" does not.
                            if (viewModel.Devices.Any(x => (x is USBModel && x.UsbConfig.Port.ToString() == USBPort)))
                            {
                                MLMsgBox.Show("Add Device", "Port already being used by another device!", MessageBoxButton.OK);
                                return;
                            }
                            if((this.cb_conn_type.SelectedItem as ComboBoxItemAdv).Content.ToString() == "USB")
                            {
                                // Constructor argument is port, VID and PID joined by commas, e.g.
                                // USBPort "2", VID "1234", PID "ABCD" gives "2,1234,ABCD".
                                var usbParams = USBPort + "," + VID + "," + PID;
                                // The Interconnect family gets an InterconnectModel and stores the
                                // port number as Instance, matching the "VID, PID, Inst:" label
                                // set on tree selection.
                                if (ModuleDictionary.SupportedDevices[moduleKey].Family == "Interconnect")
                                {
                                    deviceModel = new InterconnectModel(usbParams, moduleKey, DETECTIONTYPE.OFFLINE, false);
                                    // Convert.ToUInt16 throws for non-numeric text or values above
                                    // 65535; the outer catch logs it and no device is added.
                                    deviceModel.InterconnectConfig.Instance = Convert.ToUInt16(USBPort);
                                    deviceModel.InterconnectConfig.PID = PID;
                                    deviceModel.InterconnectConfig.VID = VID;
                                }
                                else
                                {
                                    deviceModel = new USBModel(usbParams, moduleKey, DETECTIONTYPE.OFFLINE, false);
                                    deviceModel.UsbConfig.Port = Convert.ToUInt16(USBPort);
                                    deviceModel.UsbConfig.PID = PID;
                                    deviceModel.UsbConfig.VID = VID;
                                }
                                // ConnectionStatus is set to OFFLINE for both the Interconnect and
                                // plain USB models.
                                deviceModel.ConnectionStatus = DETECTIONTYPE.OFFLINE;
                            }
                            break;
                        case "Serial":
                            // Same comma-joined pattern as USB: name, description and type, e.g.
                            // "P1,Desc,T".
                            string serialParams = this.PortName + "," + this.PortDescr + "," + this.PortType;
                            deviceModel = new SerialModel(serialParams, moduleKey, DETECTIONTYPE.ONLINE, false);
                            deviceModel.SerialConfig.PortName = this.PortName;
                            deviceModel.SerialConfig.PortDescr = this.PortDescr;
                            deviceModel.SerialConfig.PortType = this.PortType;
                            deviceModel.SerialConfig.BaudRate = this.BaudRate;
                            deviceModel.SerialConfig.ByteSize = this.ByteSize;
                            deviceModel.SerialConfig.TimeOut = this.TimeOut;
                            deviceModel.SerialConfig.ParityBit = this.ParityBit;
                            deviceModel.SerialConfig.StopBit = this.StopBit;
                            deviceModel.SerialConfig.FlowControl = this.FlowControl;
                            // Unlike the TCP/IP branch, Refresh runs without the wait cursor, and
                            // an invalid result shows an explanatory message before returning.
                            deviceModel.Refresh();
                            if (deviceModel.IsInvalid)
                            {
                                MLMsgBox.Show("Add Device", "Could not add the specified device. Please make sure the serial configuration is correct and the device is supported.", MessageBoxButton.OK);
                                return;
                            }
                            break;
                        case "VISA":
                            // A VISA device is checked with Refresh before it is added; an invalid
                            // one shows a message and nothing is added.
                            deviceModel = new VisaModel(ResourceName, moduleKey, DETECTIONTYPE.ONLINE, false);
                            deviceModel.VisaConfig.ResourceName = this.ResourceName;
                            deviceModel.Refresh();
                            if (deviceModel.IsInvalid)
                            {
                                MLMsgBox.Show("Add Device", "Could not add the specified device. Please make sure the VISA resource name is correct and the device is supported.", MessageBoxButton.OK);
                                return;
                            }
                            break;
                    };
                    // Reached only after a branch finished without returning; the name is set
                    // before Add so anything watching Devices sees the named device.
                    if (deviceModel != null)
                    {
                        deviceModel.Name = this.DeviceName;
                        viewModel.Devices.Add(deviceModel);
                        Close();
                    }
                    Logger.Info("Exited " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception exp)
            {
                Logger.Exception(exp);
            }
        }

        /// <summary>
        /// Copies the newly selected module's name, VID, PID and PNB into the bound properties and
        /// rebuilds the connection-type choices, either the module's own hardware type or every
        /// type when the label reads "Custom".
        /// </summary>
        [AddToLog]
        private void treeDevices_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            try
            {
                // Casts SelectedItem straight to ModuleModel; any exception here or below is
                // logged by the catch.
                var keyValue = ModuleDictionary.SupportedDevices.FirstOrDefault(x => (x.Value.Name == (this.treeDevices.SelectedItem as ModuleModel).Name));
                int moduleKey = keyValue.Key;

                ComboBoxItemAdv usbItem;
                ComboBoxItemAdv serialItem;
                ComboBoxItemAdv tcpIpItem;
                ComboBoxItemAdv visaItem;

                Logger.Info("Entered " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                UpdateIPStackPanelVisibility();
                // AddedItems[0] is the new selection; treeDevices_SelectionChanging cancels nodes
                // that have Modules, so this is a leaf.
                this.DeviceName = ((ModuleModel)e.AddedItems[0]).Name;
                this.VID = ((ModuleModel)e.AddedItems[0]).VID;
                this.PID = ((ModuleModel)e.AddedItems[0]).PID;
                this.PNB = ((ModuleModel)e.AddedItems[0]).PNB;
                
                // Any label text other than "Custom" is treated as a catalogue module: its
                // identifiers are locked and the combo offers only what its HWConnType allows.
                if (lbl_Device_name.Content.ToString() != "Custom")
                {
                    this.tb_pnb.IsEnabled = false;
                    this.tb_vid.IsEnabled = false;
                    this.tb_pid.IsEnabled = false;

                    var supportedDev = (e.AddedItems[0]) as ModuleModel;
                    if(supportedDev.HWConnType == ModuleDictionary.connType.USB)
                    {
                        usbItem = new ComboBoxItemAdv()
                        {
                            Content = "USB",
                        };

                        if (ModuleDictionary.SupportedDevices[moduleKey].Family == "Interconnect")
                        {
                            this.lbl_vid_pid.Content = "VID, PID, Inst:";
                        }
                        else
                        {
                            this.lbl_vid_pid.Content = "VID, PID, Port :";
                        }
                        // Clearing resets the combo's selection to -1, which collapses every
                        // panel; selecting index 0 afterwards raises cb_conn_type_SelectionChanged
                        // to show the USB panel.
                        this.cb_conn_type.Items.Clear();
                        this.cb_conn_type.Items.Add(usbItem);
                        this.cb_conn_type.SelectedIndex = 0;
                    }
                    else if (supportedDev.HWConnType == ModuleDictionary.connType.ETHERNET)
                    {
                        tcpIpItem = new ComboBoxItemAdv()
                        {
                            Content = "TCP/IP",
                        };
                        this.cb_conn_type.Items.Clear();
                        this.cb_conn_type.Items.Add(tcpIpItem);
                        this.cb_conn_type.SelectedIndex = 0;
                    }
                    else
                    {
                        // A module that is neither USB nor ETHERNET gets both TCP/IP and USB with
                        // nothing preselected, so all panels stay collapsed until the user picks
                        // one.
                        tcpIpItem = new ComboBoxItemAdv()
                        {
                            Content = "TCP/IP",
                        };
                        usbItem = new ComboBoxItemAdv()
                        {
                            Content = "USB",
                        };
                        this.lbl_vid_pid.Content = "VID, PID, Port :";
                        this.cb_conn_type.Items.Clear();
                        this.cb_conn_type.Items.Add(tcpIpItem);
                        this.cb_conn_type.Items.Add(usbItem);
                    }

                    
                }
                else
                {
                    // Custom modules unlock PNB, VID and PID and offer all four connection types,
                    // with no preselection.
                    this.tb_pnb.IsEnabled = true;
                    this.tb_vid.IsEnabled = true;
                    this.tb_pid.IsEnabled = true;

                    tcpIpItem = new ComboBoxItemAdv()
                    {
                        Content = "TCP/IP",
                    };
                    usbItem = new ComboBoxItemAdv()
                    {
                        Content = "USB",
                    };
                    serialItem = new ComboBoxItemAdv()
                    {
                        Content = "Serial",
                    };
                    visaItem = new ComboBoxItemAdv()
                    {
                        Content = "VISA",
                    };

                    this.lbl_vid_pid.Content = "VID, PID, Port :";

                    this.cb_conn_type.Items.Clear();
                    
                    this.cb_conn_type.Items.Add(tcpIpItem);
                    this.cb_conn_type.Items.Add(usbItem);
                    this.cb_conn_type.Items.Add(serialItem);
                    this.cb_conn_type.Items.Add(visaItem);
                }
                Logger.Info("Exited " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                Logger.Exception(exp);
            }
        }

        /// <summary>
        /// Cancels selecting any node whose Modules is not null, so only leaf modules can become
        /// the selection that the other handlers cast and read.
        /// </summary>
        [AddToLog]
        private void treeDevices_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            try
            {
                Logger.Info("Entered " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                if (((ModuleModel)e.AddedItems[0]).Modules != null)
                    e.Cancel = true;
                Logger.Info("Exited " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                Logger.Exception(exp);
            }
        }


        /// <summary>
        /// Shows exactly one settings panel for the chosen type, and collapses all four when the
        /// selection is -1, as happens right after Items.Clear.
        /// </summary>
        [AddToLog]
        private void cb_conn_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Logger.Info("Entered " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
                if (cb_conn_type.SelectedIndex == -1)
                {
                    this.sp_usb.Visibility = Visibility.Collapsed;
                    this.sp_ip.Visibility = Visibility.Collapsed;
                    this.sp_serial.Visibility = Visibility.Collapsed;
                    this.sp_visa.Visibility = Visibility.Collapsed;
                    return;
                }

                if (((cb_conn_type.SelectedItem as ComboBoxItemAdv).Content.ToString()) == "TCP/IP")
                {
                    this.sp_usb.Visibility = Visibility.Collapsed;
                    this.sp_ip.Visibility = Visibility.Visible;
                    this.sp_serial.Visibility = Visibility.Collapsed;
                    this.sp_visa.Visibility = Visibility.Collapsed;
                    if (lbl_Device_name.Content.ToString() != "Custom")
                    {
                        tb_pnb.IsEnabled = false;
                        // Runs after sp_ip was made visible so that for a "Cartridge" device it
                        // can collapse the IP panel again and show connectionType.
                        UpdateIPStackPanelVisibility();
                    }
                    else
                    {
                        tb_pnb.IsEnabled = true;
                    }
                }
                else if (((cb_conn_type.SelectedItem as ComboBoxItemAdv).Content.ToString()) == "USB")
                {
                    this.sp_usb.Visibility = Visibility.Visible;
                    this.sp_ip.Visibility = Visibility.Collapsed;
                    this.sp_serial.Visibility = Visibility.Collapsed;
                    this.sp_visa.Visibility = Visibility.Collapsed;

                    if (lbl_Device_name.Content.ToString() != "Custom")
                    {
                        tb_vid.IsEnabled = false;
                        tb_pid.IsEnabled = false;
                    }
                    else
                    {
                        tb_vid.IsEnabled = true;
                        tb_pid.IsEnabled = true;
                    }
                }
                else if (((cb_conn_type.SelectedItem as ComboBoxItemAdv).Content.ToString()) == "VISA")
                {
                    this.sp_usb.Visibility = Visibility.Collapsed;
                    this.sp_ip.Visibility = Visibility.Collapsed;
                    this.sp_serial.Visibility = Visibility.Collapsed;
                    this.sp_visa.Visibility = Visibility.Visible;
                }
                else
                {
                    this.sp_usb.Visibility = Visibility.Collapsed;
                    this.sp_ip.Visibility = Visibility.Collapsed;
                    this.sp_serial.Visibility = Visibility.Visible;
                    this.sp_visa.Visibility = Visibility.Collapsed;

                    if (lbl_Device_name.Content.ToString() != "Custom")
                    {
                        tb_vid.IsEnabled = false;
                        tb_pid.IsEnabled = false;
                    }
                    else
                    {
                        tb_vid.IsEnabled = true;
                        tb_pid.IsEnabled = true;
                    }
                }
                Logger.Info("Exited " + GetType().Namespace + "::" + GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                Logger.Exception(exp);
            }
        }

        /// <summary>
        /// Acts only for the "Cartridge" label: hides the IP panel and shows connectionType. Other
        /// labels, or null content, leave visibility unchanged.
        /// </summary>
        private void UpdateIPStackPanelVisibility()
        {
            String selItem = lbl_Device_name.Content?.ToString();

            if (selItem == "Cartridge")
            {
                sp_ip.Visibility = Visibility.Collapsed;
                connectionType.Visibility = Visibility.Visible;
            }
        }

        [AddToLog]
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [AddToLog]
        private void cb_serialports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event also fires while DropDownOpened clears the list; with no items there is
            // nothing to read, so it returns.
            if (cb_serialports.Items.Count == 0)
                return;
            if(((cb_serialports.SelectedItem as ComboBoxItemAdv).Content.ToString()) == "Custom")
            {
                this.NotCustom = false;
                this.NameVisibility = Visibility.Visible;
                this.PortName = "";
                this.PortDescr = "";
                this.PortType = "";
            }
            else
            {
                this.NotCustom = true;
                this.NameVisibility = Visibility.Collapsed;
                // Any index other than the trailing "Custom" item is below nDevices, so it indexes
                // the matching mlDevices entry directly.
                this.PortName = mlDevices[cb_serialports.SelectedIndex].CNX_PortName;
                this.PortDescr = mlDevices[cb_serialports.SelectedIndex].CNX_PortDescr;
                this.PortType = mlDevices[cb_serialports.SelectedIndex].CNX_PortType;
            }
        }

        /// <summary>
        /// Enumerates the ports again each time the list opens and rebuilds the items in array
        /// order, so combo indices keep matching mlDevices.
        /// </summary>
        [AddToLog]
        private void cb_serialports_DropDownOpened(object sender, EventArgs e)
        {
            var selected = cb_serialports.SelectedItem as ComboBoxItemAdv;
            cb_serialports.Items.Clear();
            ConnectionWrapper.Get_all_devices_SRL(mlDevices, ref nDevices);
            for(int i = 0; i < nDevices; i++)
            {
                ComboBoxItemAdv portItem = new ComboBoxItemAdv()
                {
                    Content = mlDevices[i].CNX_PortName,
                };
                // object.Equals compares the two contents by value, so when a port with the same
                // name still exists the previously selected item object is reused, keeping the
                // selection by reference.
                cb_serialports.Items.Add(Equals(portItem.Content, selected?.Content) ? selected : portItem);
            }
            ComboBoxItemAdv customItem = new ComboBoxItemAdv()
            {
                Content = "Custom",
            };
            cb_serialports.Items.Add(customItem);
            // If the selected port disappeared, the old item is not in the new list and no item is
            // reselected.
            if(cb_serialports.Items.Contains(selected))
                cb_serialports.SelectedItem = selected;
        }
    }
}
