/*
 * Manages a WPF device workspace. A view model keeps the full device list (Devices), which is
 * filled from USB enumeration, a UDP broadcast scan or an imported JSON workspace file, and a
 * filtered list (Temp) holding the devices that pass the status, connection-type and family
 * checkboxes. Scans run their blocking native or socket work inside Task.Run, and only after the
 * await do they touch the view model and call UpdateFilter, with ChangeBusyState dimming and
 * disabling the main grid meanwhile. Changes to Devices are followed by UpdateFilter or
 * UpdateDeviceCount so the tiles and the count label follow them. A static instance, license flags
 * passed through an event, and a board-ID-to-port map kept in BoardIdManager are shared with the
 * rest of the program.
 */
using Microsoft.Win32;
using MLFrameWork;
using Newtonsoft.Json;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text;
using ML;
using System.IO;
using System.Windows.Media.TextFormatting;


namespace IOManager
{
    /// <summary>
    /// Interaction logic for MainLayout.xaml
    /// </summary>
    public partial class MainLayout : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Signature of OnTileViewItemClose, which passes the device that was just removed.
        /// </summary>
        public delegate void TileViewItemCloseHandler(DeviceModel model);

        /// <summary>
        /// Raised by Delete_Click after the device has left Devices and the filter has been
        /// rebuilt.
        /// </summary>
        public event TileViewItemCloseHandler OnTileViewItemClose;
        /// <summary>
        /// Family filter checkboxes, collected once by CacheManualFamilyCheckboxes; UpdateFilter,
        /// SetAllFilters and UpdateSelectAllState read this list instead of the FamilyGroup items.
        /// </summary>
        List<System.Windows.Controls.CheckBox> _familyCheckBoxes = new List<System.Windows.Controls.CheckBox>();
        /// <summary>
        /// License flags handed to EnableContols; customControl goes to AllowCustomDevices and
        /// customSolution to AllowCustomeSolutions of the view model.
        /// </summary>
        public struct licenseControl
        {
            public Boolean customControl;
            public Boolean customSolution;
        }
        /// <summary>
        /// The control subscribes itself in its constructor, so raising this event reaches
        /// MainLayout_OnIEnableContols as well as any outside subscriber.
        /// </summary>
        public event EventHandler<licenseControl> OnIEnableContols;
        /// <summary>
        /// Set at the end of the constructor; holds the most recently constructed instance.
        /// </summary>
        static MainLayout inst;
        // The DeviceViewModel that MainLayout.xaml declares under the key "viewModel".
        DeviceViewModel viewModel => (DeviceViewModel)Resources["viewModel"];
        /// <summary>
        /// Returns null until a constructor has run through to its last step.
        /// </summary>
        public static MainLayout GetInstance()
        {
            return inst;
        }


        [AddToLog]
        public MainLayout()
        {
            // The order matters: InitializeComponent creates the named controls that the checkbox
            // cache, the icon update and the label use, and the view model lists must exist before
            // anything filters.
            try
            {
                InitializeComponent();
                CacheManualFamilyCheckboxes();

                UpdateFilterButtonIcon();

                viewModel.Devices = new ObservableCollection<DeviceModel>();


                // Temp starts as a copy of the empty Devices list, so the label shows 0 here.
                viewModel.Temp = new ObservableCollection<DeviceModel>(viewModel.Devices.ToList());


                lbl_nb_device.Content = "Number of Devices: " + viewModel.Temp.Count;
                OnIEnableContols += MainLayout_OnIEnableContols;
                // If any earlier step throws, the exception is only logged and inst keeps its
                // previous value.
                inst = this;
            }
            catch (Exception ex) { Logger.Exception(ex); }
        }

        /// <summary>
        /// Entry point for license changes from outside; it raises OnIEnableContols with the given
        /// flags.
        /// </summary>
        public void EnableContols(licenseControl status)
        {
            OnIEnableContols?.Invoke(this, status);
        }
        private void MainLayout_OnIEnableContols(object sender, licenseControl e)
        {
            // ImportWorkspace reads AllowCustomeSolutions to decide whether Cartridge modules are
            // skipped.
            viewModel.AllowCustomDevices = e.customControl;
            viewModel.AllowCustomeSolutions = e.customSolution;
        }





        [AddToLog]
        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Info($"Entered {GetType().Namespace}::{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod().Name}");

                // The dialog is given the shared view model; the filter and count are refreshed
                // after it closes, since ShowDialog blocks until then.
                AddDevice AddDeviceWindow = new AddDevice(viewModel);
                AddDeviceWindow.Owner = Application.Current.MainWindow;
                AddDeviceWindow.ShowDialog();
                UpdateFilter();
                UpdateDeviceCount();
            }
            catch (Exception ex) { Logger.Exception(ex); }
        }


        [AddToLog]
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The device comes from the DataContext of the sender; any exception here is
                // logged and the remaining steps are skipped.
                var button = sender as ButtonAdv;
                var model = button.DataContext as DeviceModel;

                // Removing from Devices alone is enough for the tiles because UpdateFilter
                // rebuilds Temp from Devices.
                viewModel.Devices.Remove(model);
                UpdateFilter();
                UpdateDeviceCount();


                OnTileViewItemClose?.Invoke(model);
            }
            catch (Exception ex) { Logger.Exception(ex); }
        }


        /// <summary>
        /// Joins the Delete event of the DeviceView in a tile to Delete_Click; XAML joins no event
        /// of this program's own controls inside a template.
        /// </summary>
        private void TileBody_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when a tile is reloaded; removing the handler before adding it
            // keeps one subscription per view, so one delete removes the device once.
            foreach (var view in ((Panel)sender).Children.OfType<DeviceView>())
            {
                view.Delete -= Delete_Click;
                view.Delete += Delete_Click;
            }
        }

        [AddToLog]
        private void btn_filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Brings the select-all box to checked, unchecked or indeterminate to match the
                // individual boxes before the list is refiltered.
                UpdateSelectAllState();
             
                
                UpdateFilter();
                UpdateFilterButtonIcon();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }



        [AddToLog]
        private void UpdateFilter()
        {
            try
            {
               
                // The thrown exception is caught below and only logged, leaving Temp as it was.
                if (viewModel == null || viewModel.Devices == null || viewModel.Temp == null)
                {
                    throw new InvalidOperationException("ViewModel or its properties are not properly initialized.");
                }

                var selectedFamilies = _familyCheckBoxes
                    .Where(cb => cb.IsChecked == true)
                    .Select(cb => cb.Content.ToString())
                    .ToList();

                // True when at least one status box is checked; when none is, status does not
                // restrict the list.
                bool showOnline = btn_online?.IsChecked == true || btn_offline?.IsChecked == true;



                // Same rule for the connection-type boxes.
                bool showType = btn_usb?.IsChecked == true || btn_ethernet?.IsChecked == true ||
                               btn_serial?.IsChecked == true || btn_visa?.IsChecked == true;
               
                bool filterByFamilies = selectedFamilies.Any();

                // Temp is rebuilt from scratch each time; it is the collection the tiles show.
                viewModel.Temp.Clear();
                // With no box checked in any group, Temp stays empty rather than showing
                // everything.
                if (!showOnline && !showType && !filterByFamilies)
                {
                    UpdateDeviceCount();
                    UpdateFilterButtonIcon();
                    return;
                }

                foreach (var device in viewModel.Devices)
                {
                    // A device whose status is neither ONLINE nor OFFLINE fails the status test
                    // whenever any status box is checked.
                    bool isOnline = device.ConnectionStatus == DETECTIONTYPE.ONLINE;
                    bool isOffline = device.ConnectionStatus == DETECTIONTYPE.OFFLINE;
                    // Example: online checked, offline unchecked, only the USB type box checked,
                    // no family checked. An online USBModel passes; an offline USBModel fails the
                    // status test; an online EthernetModel fails the type test.
                    Boolean status = (!showOnline || (btn_online?.IsChecked == true && isOnline) ||
                                     (btn_offline?.IsChecked == true && isOffline));
                    // The USB box covers InterconnectModel devices as well as USBModel ones.
                    bool typeMatch = !showType || (btn_usb?.IsChecked == true && (device is USBModel || device is InterconnectModel)) ||
                                     (btn_ethernet?.IsChecked == true && device is EthernetModel) ||
                                     (btn_serial?.IsChecked == true && device is SerialModel) ||
                                     (btn_visa?.IsChecked == true && device is VisaModel);

                    // Family names are compared against the checkbox Content text exactly; the
                    // boxes carry the family names of ModuleDictionary, such as "DSO".
                    bool familyMatch = !filterByFamilies || selectedFamilies.Contains(device.Family);

                    // A device must pass all three groups; within one group any checked box is
                    // enough.
                    if (status && typeMatch && familyMatch)
                    {
                        viewModel.Temp.Add(device);
                    }
                }

                UpdateDeviceCount();
                UpdateFilterButtonIcon();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Chooses the plain filter icon only when every status and type box is checked, ignoring
        /// the serial and VISA boxes while they are hidden; family boxes play no part. Any other
        /// state gives the active icon.
        /// </summary>
        private void UpdateFilterButtonIcon()
        {
            string newIconUri;

            // Get the current state of the filters
            bool filtersReset = (btn_online.IsChecked == true) &&
                                (btn_offline.IsChecked == true) &&
                                (btn_usb.IsChecked == true) &&
                                (btn_ethernet.IsChecked == true) &&
                                ((btn_serial.Visibility != Visibility.Visible) || (btn_serial.IsChecked == true)) &&
                                ((btn_visa.Visibility != Visibility.Visible) || (btn_visa.IsChecked == true));

            newIconUri = filtersReset ? "pack://application:,,,/Images/filter_devices.png" : "pack://application:,,,/Images/filtericonactive.png";

            // Reads filterButton and the filter boxes directly, so it can only run after
            // InitializeComponent.
            filterButton.SmallIcon = new BitmapImage(new Uri(newIconUri));
        }

 

        [AddToLog]
        private async void ScanUSBDevices_Click(object sender, RoutedEventArgs e)
        {
            await UpdateUsbDevices();
        }


        [AddToLog]
        private async void ScanEthernetDevices_Click(object sender, RoutedEventArgs e)
        {
            await UpdateEthernetDevices();
        }

        [AddToLog]
        private async void ScanSerialDevices_Click(object sender, RoutedEventArgs e)
        {
            await UpdateSerialDevices();
        }
        [AddToLog]
        private async void btn_AutoDetect_Click(object sender, RoutedEventArgs e)
        {
            // Runs the two scans one after another, USB first; serial devices are not scanned
            // here.
            await UpdateUsbDevices();
            await UpdateEthernetDevices();
        }

        /// <summary>
        /// Removes earlier auto-detected USB devices, enumerates USB devices off the UI thread,
        /// then adds the new models to the view model and refilters.
        /// </summary>
        [AddToLog]
        public async Task UpdateUsbDevices()
        {
            
            // Filled inside Task.Run and read only after the await, so the view model is not
            // touched from the worker thread.
            var autoDetectedModels = new List<DeviceModel>();
            ChangeBusyState(true);
            // Called with only its first flag set; the Ethernet scan sets only the second.
            viewModel.RemoveAutoDetectedDevices(true, false, false);


            await Task.Run(() =>
            {
                // The native call fills this fixed array of 30 entries and reports how many it
                // wrote in nbUsbDevices; only that many entries are read.
                UsbDevieInfo[] USBDevices = new UsbDevieInfo[30];
                int nbUsbDevices = 0;
                CommunicationWrapper.GetAllUsbDevices(USBDevices, ref nbUsbDevices);
                for (int i = 0; i < nbUsbDevices; i++)
                {
                    // Connection string in "port,VID,PID" form with decimal numbers, for example
                    // port 3, VID 1027 and PID 24577 give "3,1027,24577".
                    string connParam = $"{USBDevices[i].port},{USBDevices[i].v_id},{USBDevices[i].p_id}";
                    // Each device is opened twice in turn, once for its board ID and once for its
                    // Ethernet info; both calls close their own handle.
                    int boardID = GetBoardIDFromDevice(connParam);
                    var ethernetInfo = GetEthernetInfoFromDevice(connParam);

                    USBModel usbModel = new USBModel(connParam, boardID, DETECTIONTYPE.ONLINE, true);
                    // Stored as four hex digits, so VID 1027 becomes "0403" while the connection
                    // string keeps "1027".
                    usbModel.UsbConfig.VID = string.Format("{0:X4}", USBDevices[i].v_id);
                    usbModel.UsbConfig.PID = string.Format("{0:X4}", USBDevices[i].p_id);
                    usbModel.UsbConfig.Descriptor = USBDevices[i].deviceName;
                    usbModel.UsbConfig.Port = USBDevices[i].port;
                    // The name uses the decimal values, giving for example "3_1027_24577".
                    usbModel.Name = $"{USBDevices[i].port}_{USBDevices[i].v_id}_{USBDevices[i].p_id}";

                    // The first port seen for a board ID is kept; unsupported or unreadable boards
                    // all share board ID 9999 and so get only one port entry.
                    if (!BoardIdManager.BoardIdToPortMap.ContainsKey((ushort)boardID))
                    {
                        BoardIdManager.BoardIdToPortMap[(ushort)boardID] = USBDevices[i].port.ToString();
                    }

                    autoDetectedModels.Add(usbModel);
                }
            });


            for (int i = 0; i < autoDetectedModels.Count; i++)
            {
                viewModel.AddDetectedModelUsb(autoDetectedModels[i]);
            }

            // Refiltering adds the new devices to Temp if they pass the current filters.
            UpdateFilter();
            ChangeBusyState(false);

        }

        [AddToLog]
        public async Task UpdateEthernetDevices()
        {
            // Busy state is set before the old auto-detected Ethernet devices are removed and the
            // scan starts.
            ChangeBusyState(true);
            List<DeviceModel> autoDetectedModels = new List<DeviceModel>();
            viewModel.RemoveAutoDetectedDevices(false, true, false);
            await Task.Run(() =>
            {
                DateTime scanStart = DateTime.Now;
                // A fixed ASCII request that is sent once, as a UDP broadcast to port 11000;
                // devices answer with the reply format parsed below.
                var messageBytes = Encoding.ASCII.GetBytes("fenlato2023");
                var endPoint = new System.Net.IPEndPoint(IPAddress.Broadcast, 11000);

                using (var client = new UdpClient())
                {
                    client.EnableBroadcast = true;

                    // send the brodcast message requesting response //////////////////////////////////
                    client.Send(messageBytes, messageBytes.Length, endPoint);

                    // Each Receive blocks for at most 1 second, so the loop can check the 3-second
                    // limit between replies; a scan lasts about 3 to 4 seconds.
                    client.Client.ReceiveTimeout = 1000;

                    // Receive overwrites this with the sender of each reply; its address becomes
                    // the device IP and name.
                    var RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 11000);

                    while ((DateTime.Now - scanStart).TotalSeconds < 3)
                    {
                        try
                        {
                            var receivedResults = client.Receive(ref  RemoteIpEndPoint);

                            string messageReceived = Encoding.ASCII.GetString(receivedResults);
                            Console.WriteLine("Received message from {0}: {1}", RemoteIpEndPoint, messageReceived);

                            string sMac;

                            // Replies must start and end with '|'; anything else is ignored.
                            if (!messageReceived.StartsWith("|") || !messageReceived.EndsWith("|"))
                                continue;
                            // Because of the outer bars the first and last tokens are empty.
                            // Example: "|12|A|B|mac|SN|1|mask|gw|" splits into 10 tokens: "",
                            // "12", "A", "B", "mac", "SN", "1", "mask", "gw", "". With an FPGA
                            // revision added before the last bar there are 11, and token 9 holds
                            // it.
                            string[] strTokens = messageReceived.Split('|');

                            // Replies with fewer than 10 tokens or a non-numeric board ID are
                            // skipped.
                            if (strTokens.Length < 10 || !int.TryParse(strTokens[1], out int BoardID))
                                continue;
                            var HWRev = strTokens[2];
                            var FWRev = strTokens[3];
                            sMac = strTokens[4].ToUpper();
                            var SerialNumber = strTokens[5];
                            // DHCP is on only for the exact text "1".
                            var DHCP = strTokens[6] == "1";
                            var NetMask = strTokens[7];
                            var Gateway = strTokens[8];
                            var FPGARev = string.Empty;
                            if (strTokens.Length == 11)
                            {
                                FPGARev = strTokens[9];
                            }

                            var ethernetModel = new EthernetModel(RemoteIpEndPoint.Address.ToString(), BoardID, DETECTIONTYPE.ONLINE, true);
                            ethernetModel.FWRev = FWRev;
                            ethernetModel.FPGARev = FPGARev;
                            ethernetModel.HWRev = HWRev;
                            ethernetModel.SerialNumber = SerialNumber;
                            ethernetModel.EthernetSettings.MacAddress = sMac;
                            ethernetModel.EthernetSettings.EnableDHCPMode = DHCP;
                            ethernetModel.EthernetSettings.NetMask = NetMask;
                            ethernetModel.EthernetSettings.Gateway = Gateway;
                            ethernetModel.Name = RemoteIpEndPoint.Address.ToString();
                            // PNB is the port number text from ModuleDictionary for supported
                            // boards, otherwise empty.
                            ethernetModel.PNB = ModuleDictionary.SupportedDevices.ContainsKey(ethernetModel.BoardID) ?
                            ModuleDictionary.SupportedDevices[ethernetModel.BoardID].PortNB : "";

                            // Each accepted reply adds one model, so a device that answers twice
                            // is listed twice here.
                            autoDetectedModels.Add(ethernetModel);

                        }
                        catch (SocketException e)
                        {
                            // A timeout only means no reply within a second; the loop checks the
                            // time and waits again.
                            if (e.SocketErrorCode == SocketError.TimedOut)
                            {
                                Console.WriteLine("Receive timed out");
                                continue;
                            }
                            else
                            {
                                // Other socket errors are written to the console and the loop
                                // keeps going until 3 seconds have passed; exceptions of other
                                // types leave Task.Run and surface at the await.
                                Console.WriteLine($"Socket exception: {e.SocketErrorCode}");
                            }
                        }
                    }
                }

            });

            // Added after the await, outside the worker thread, then filtered into Temp.
            for (int i = 0; i < autoDetectedModels.Count; i++)
            {
                viewModel.AddDetectedModel(autoDetectedModels[i]);
            }

            UpdateFilter();
            ChangeBusyState(false);
        }
        /// <summary>
        /// Port, IDs and network settings of one USB device, as GetBoardIdForEachDevice collects
        /// them.
        /// </summary>
        public class DeviceNetworkInfo
        {
            public int PortNumber { get; set; }
            public ushort Pid { get; set; }
            public ushort  vid { get; set; }
            public string IpAddress { get; set; }
            public string SubnetMask { get; set; }
            public string Gateway { get; set; }
            public string MacAddress { get; set; }
        }
        /// <summary>
        /// Opens a temporary USB connection to read the board ID. Returns 9999 when the instance
        /// cannot be created, the connection does not open, the info read fails, the ID is not in
        /// ModuleDictionary.SupportedDevices or any exception occurs.
        /// </summary>
        [AddToLog]
        private int GetBoardIDFromDevice(string connParam)
        {
            int boardID = 9999; 
            IntPtr handle = IntPtr.Zero;

            try
            {
                handle = CommunicationWrapper.mlcommunication_createInstance(
                    CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_FPGA,
                    CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION);

                if (handle == IntPtr.Zero)
                    return boardID;

                if (CommunicationWrapper.mlcommunication_openConnection(
                        handle, connParam) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    return boardID;

                BoardInfo boardInfo = new BoardInfo();

                // When the read fails, boardID keeps its starting 9999.
                if (CommunicationWrapper.mlcommunication_getBoardInfo(handle, ref boardInfo) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    if (ModuleDictionary.SupportedDevices.ContainsKey(boardInfo.boardID))
                    {
                        boardID = boardInfo.boardID;  // Set to the read BoardID
                    }
                    else
                    {
                        boardID = 9999;  // Not a supported device
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Whenever an instance was created it is closed and destroyed here, on every
                // return path.
                if (handle != IntPtr.Zero)
                {
                    CommunicationWrapper.mlcommunication_closeConnection(handle);
                    CommunicationWrapper.mlcommunication_destroyInstance(handle);
                }
            }

            return boardID;
        }

        /// <summary>
        /// Same connection steps as GetBoardIDFromDevice, but for the Ethernet settings. Each
        /// failure throws inside the try, is swallowed, and the method returns the EthernetInfo as
        /// it stands, default when nothing was read.
        /// </summary>
        [AddToLog]
        public EthernetInfo GetEthernetInfoFromDevice(string connParam)
        {
            EthernetInfo ethernetInfo = new EthernetInfo();
            IntPtr handle = IntPtr.Zero;

            try
            {
                handle = CommunicationWrapper.mlcommunication_createInstance(
                    CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_FPGA,
                    CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION);

                if (handle == IntPtr.Zero)
                    throw new Exception("Communication instance creation failed.");

                if (CommunicationWrapper.mlcommunication_openConnection(
                        handle, connParam) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    throw new Exception("Failed to open connection.");

                if (CommunicationWrapper.mlcommunication_getEthernetInfo(handle, ref ethernetInfo) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    throw new Exception("Failed to retrieve Ethernet Info.");
            }
            catch (Exception) { }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    CommunicationWrapper.mlcommunication_closeConnection(handle);
                    CommunicationWrapper.mlcommunication_destroyInstance(handle);
                }
            }

            return ethernetInfo;
        }


        /// <summary>
        /// Enumerates USB devices off the UI thread and groups their network info by board ID;
        /// devices whose board ID could not be read or is unsupported all land in the list under
        /// 9999.
        /// </summary>
        public async Task<Dictionary<int, List<DeviceNetworkInfo>>> GetBoardIdForEachDevice()
        {
            var boardIdToDeviceInfoMap = new Dictionary<int, List<DeviceNetworkInfo>>();

            await Task.Run(() =>
            {
                UsbDevieInfo[] USBDevices = new UsbDevieInfo[30];
                int nbUsbDevices = 0;
                CommunicationWrapper.GetAllUsbDevices(USBDevices, ref nbUsbDevices);

                for (int i = 0; i < nbUsbDevices; i++)
                {
                    string connParam = $"{USBDevices[i].port},{USBDevices[i].v_id},{USBDevices[i].p_id}";
                    int boardID = GetBoardIDFromDevice(connParam);
                    var ethernetInfo = GetEthernetInfoFromDevice(connParam);

                    var deviceInfo = new DeviceNetworkInfo
                    {
                        PortNumber = USBDevices[i].port,
                        Pid = USBDevices[i].p_id,
                        vid = USBDevices[i].v_id,
                        IpAddress = ethernetInfo.IPAddress,
                        SubnetMask = ethernetInfo.mask,
                        Gateway = ethernetInfo.gateway,
                        MacAddress = ethernetInfo.MAC,
                    };

                    if (!boardIdToDeviceInfoMap.ContainsKey(boardID))
                    {
                        boardIdToDeviceInfoMap[boardID] = new List<DeviceNetworkInfo>();
                    }

                    boardIdToDeviceInfoMap[boardID].Add(deviceInfo);

                    // Unlike the USB scan, this overwrites the entry, so the last device with a
                    // given board ID decides its port.
                    BoardIdManager.BoardIdToPortMap[(ushort)boardID] = USBDevices[i].port.ToString();
                }
            });

            return boardIdToDeviceInfoMap;
        }


        /// <summary>
        /// Only shows the busy state for 2 seconds and refilters; no serial enumeration happens
        /// here.
        /// </summary>
        [AddToLog]
        public async Task UpdateSerialDevices()
        {
            ChangeBusyState(true);
            await Task.Delay(2000);
            ChangeBusyState(false);

            UpdateFilter();
            ChangeBusyState(false);
        }

        /// <summary>
        /// true dims the main grid to half opacity and disables it; false restores full opacity and
        /// enables it. The view model's Busy flag takes the same value.
        /// </summary>
        [AddToLog]
        public void ChangeBusyState(bool state)
        {
            if (state)
            {
                viewModel.Busy = state;
                maingrid.Opacity = 0.5;
            }
            else
            {
                viewModel.Busy = state;
                maingrid.Opacity = 1;
            }
            maingrid.IsEnabled = !state;
        }

        [AddToLog]
        private void btn_delete_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var button = sender as ButtonAdv;
                // Open-lid icon while the pointer is over the delete button; the leave handler
                // restores the closed one.
                button.SmallIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OpenedTrash.png", UriKind.Absolute));
            }
            catch (Exception ex) { Logger.Exception(ex); }
        }

        [AddToLog]
        private void btn_delete_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var button = sender as ButtonAdv;
                button.SmallIcon = new BitmapImage(new Uri("pack://application:,,,/Images/ClosedTrash.png", UriKind.Absolute));
            }
            catch (Exception ex) { Logger.Exception(ex); }
        }

        private void btn_notes_Click(object sender, RoutedEventArgs e)
        {
            // The release notes are looked up in a folder next to the executable.
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReleaseNotes", "LaneControlReleaseNotes.html");

            try
            {

                if (File.Exists(filePath))
                {
                    // UseShellExecute lets the system open the HTML file with its associated
                    // program.
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                }
                else
                {
                    MessageBox.Show("File not found: " + filePath, "Error", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening file: " + ex.Message, "Error", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Shows the About content in a fixed-size, centred modal window without minimise or
        /// maximise buttons.
        /// </summary>
        private void OpenAboutWindow(object sender, RoutedEventArgs e)
        {
            MLChromelessWindow popup = new MLChromelessWindow();
            popup.Title = "About LaneControl";
            popup.ResizeMode = ResizeMode.NoResize;
            popup.Height = 375;
            popup.Width = 525;
            popup.Content = new About();
            popup.ShowInTaskbar = true;
            popup.ShowMinimiseButton = false;
            popup.ShowMaximiseButton = false;
            popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            popup.ShowDialog();
        }




        private async void btn_Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The busy indicator stays on until the import ends, also on failure.
                BusyBee.IsBusy = true;
                var result = await ImportWorkspace();
                // UpdateFilter resets the label to Devices.Count, so the total is set after it.
                UpdateFilter(); 
                lbl_nb_device.Content = $"Number of Devices: {result.TotalDevices}";
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // Failures include an unreadable file, invalid JSON and a malformed Ethernet IP;
                // the previous workspace then stays.
                ML.MLMsgBox.Show("Error", $"Failed to import workspace: {ex.Message}", MessageBoxButton.OK, ML.MessageBoxImage.Error);
            }
            finally
            {
                BusyBee.IsBusy = false;
            }
        }


        /// <summary>
        /// Summary of an import. TotalDevices counts a device whose name starts with "Cartridge" as
        /// its InstrumentCount and every other device as 1.
        /// </summary>
        public struct WorkspaceImportResult
        {
            public int TotalDevices { get; set; }
            public List<int> BoardIDs { get; set; }
            public List<string> DeviceNames { get; set; }
        }

        /// <summary>
        /// Reads a workspace file, rebuilds each stored device as a new model of its connection
        /// type, and replaces Devices and Temp with the result. With no path a file dialog is
        /// shown; cancelling returns an empty result and leaves the current devices.
        /// </summary>
        public async Task<WorkspaceImportResult> ImportWorkspace(string filePath = "")
        {
            if (string.IsNullOrEmpty(filePath))
            {
                // Open dialog only when needed (e.g., when triggered by UI)
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Import Workspace",
                    AddExtension = true,
                    DefaultExt = "workspace",
                    Filter = "Workspace |*.wks"
                };

                if (dialog.ShowDialog() != true)
                    return new WorkspaceImportResult { TotalDevices = 0, BoardIDs = new List<int>(), DeviceNames = new List<string>() };

                filePath = dialog.FileName;
            }

            // Deserialize and process the devices
            var devices = JsonConvert.DeserializeObject<ObservableCollection<DeviceModel>>(File.ReadAllText(filePath));

            // The file is the JSON that ExportWorkspace writes; a missing file or bad JSON has
            // already thrown to the caller. index numbers generated names and is shared by all
            // unnamed devices in the file.
            int index = 0;
            int totalCount = 0;
            List<int> boardIDs = new List<int>();
            List<string> deviceNames = new List<string>();

            // The existing list is replaced only once every item is processed, so a failure
            // partway keeps the previous workspace.
            List<DeviceModel> imported = new List<DeviceModel>();

            foreach (var item in devices)
            {
                // When custom solutions are not allowed, each Cartridge module is skipped with its
                // own warning box.
                if (!viewModel.AllowCustomeSolutions)
                {
                    if (item.ModuleName?.Equals("Cartridge", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        MLMsgBox.Show("Warning", "Custom Solution devices are not allowed and have been skipped.", MessageBoxButton.OK, ML.MessageBoxImage.Warning);
                        continue;
                    }
                }

                // Every model is rebuilt from the stored fields and starts offline; only Ethernet
                // devices are checked for reachability here.
                DeviceModel model = new DeviceModel();
                int boardID = item.BoardID;

                if (item.CommunicationType == CONNECTIONTYPE.ETHERNET_CONNECTION)
                {
                    string ip = item.EthernetSettings.IP;
                    model = new EthernetModel(ip, boardID, DETECTIONTYPE.OFFLINE, false);
                    // A ping decides the starting status of an Ethernet device.
                    model.ConnectionStatus = Connection.PingDeviceConnection(ip) ? DETECTIONTYPE.ONLINE : DETECTIONTYPE.OFFLINE;
                    model.EthernetSettings.IP = ip;
                    model.PNB = item.PNB;
                    if (item.ModuleName != "Cartridge")
                    {
                        // IPAddress.Parse throws on a malformed IP. That aborts the whole import,
                        // and the previous workspace stays.
                        IPAddress devIP = IPAddress.Parse(ip);
                        model.EthernetSettings.Gateway = Connection.GetGatewayFromIP(devIP);
                        model.EthernetSettings.MacAddress = Connection.GetMacFromIP(ip);
                        model.EthernetSettings.NetMask = Connection.GetMaskFromIP(devIP);
                    }
                    // InstrumentCount is copied from the file only in this branch.
                    model.InstrumentCount = item.InstrumentCount;

                    // Refresh runs only for reachable devices and runs off the UI thread. The wait
                    // cursor is cleared afterwards, also when Refresh throws.
                    if (model.ConnectionStatus == DETECTIONTYPE.ONLINE && model.IsMLDevice)
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        try { await Task.Run(() => { model.Refresh(); }); }
                        finally { Mouse.OverrideCursor = null; }
                    }
                }
                else if (item.CommunicationType == CONNECTIONTYPE.USB_CONNECTION)
                {
                    // The connection string takes VID and PID in decimal, as the USB scan builds it.
                    string usbConnection = item.UsbConfig.usbConnection;
                    model = new USBModel(usbConnection, boardID, DETECTIONTYPE.OFFLINE, false);
                    model.UsbConfig.Port = item.UsbConfig.Port;
                    model.UsbConfig.PID = item.UsbConfig.PID;
                    model.UsbConfig.VID = item.UsbConfig.VID;
                    model.ConnectionStatus = DETECTIONTYPE.OFFLINE;
                }
                else if (item.CommunicationType == CONNECTIONTYPE.INTERCONNECT_CONNECTION)
                {
                    // Interconnect parameters are "instance,VID,PID" built from the stored config.
                    string interconnectParams = $"{item.InterconnectConfig.Instance},{item.InterconnectConfig.VID},{item.InterconnectConfig.PID}";
                    model = new InterconnectModel(interconnectParams, boardID, DETECTIONTYPE.OFFLINE, false);
                    model.InterconnectConfig.Instance = item.InterconnectConfig.Instance;
                    model.InterconnectConfig.PID = item.InterconnectConfig.PID;
                    model.InterconnectConfig.VID = item.InterconnectConfig.VID;
                }
                else if (item.CommunicationType == CONNECTIONTYPE.VISA_CONNECTION)
                {
                    string resourceName = item.VisaConfig.ResourceName;
                    model = new VisaModel(resourceName, boardID, DETECTIONTYPE.OFFLINE, false);
                    model.ConnectionStatus = DETECTIONTYPE.OFFLINE;
                    model.VisaConfig.ResourceName = item.VisaConfig.ResourceName;

                }
                else
                {
                    // Any connection type not matched above is rebuilt as a serial device, with
                    // the connection string "name,description,type".
                    string serialParams = $"{item.SerialConfig.PortName},{item.SerialConfig.PortDescr},{item.SerialConfig.PortType}";
                    model = new SerialModel(serialParams, boardID, DETECTIONTYPE.OFFLINE, false);
                    model.SerialConfig.PortName = item.SerialConfig.PortName;
                    model.SerialConfig.PortDescr = item.SerialConfig.PortDescr;
                    model.SerialConfig.PortType = item.SerialConfig.PortType;
                    model.SerialConfig.BaudRate = item.SerialConfig.BaudRate;
                    model.SerialConfig.ByteSize = item.SerialConfig.ByteSize;
                    model.SerialConfig.TimeOut = item.SerialConfig.TimeOut;
                    model.SerialConfig.ParityBit = item.SerialConfig.ParityBit;
                    model.SerialConfig.StopBit = item.SerialConfig.StopBit;
                    model.SerialConfig.FlowControl = item.SerialConfig.FlowControl;
                    model.ConnectionStatus = DETECTIONTYPE.OFFLINE;
                }

                // The new model has no name yet, so the stored one is tested. This renaming is
                // overwritten on the next line, but index is still incremented when the condition
                // holds. That changes the suffix given to later unnamed devices.
                if (item.Name?.StartsWith("Cartridge", StringComparison.OrdinalIgnoreCase) == true)
                {
                    model.Name = string.Format("{0}_{1}", item.ModuleName, index++);
                }
                // Example: stored names "Bench", "" and "" with module name "Module" give "Bench",
                // "Module_0" and "Module_1".
                model.Name = !string.IsNullOrEmpty(item.Name) ? item.Name : string.Format("{0}_{1}", item.ModuleName, index++);

                boardIDs.Add(model.BoardID);
                deviceNames.Add(model.Name);
                imported.Add(model);

                // Example: "Cartridge_0" with InstrumentCount 4 plus two other devices gives a
                // total of 6.
                if (model.Name.StartsWith("Cartridge", StringComparison.OrdinalIgnoreCase))
                    totalCount += model.InstrumentCount;
                else
                    totalCount += 1;
            }

            // Both lists are cleared and refilled together, so Temp shows every imported device
            // until the caller's UpdateFilter applies the filters.
            viewModel.Devices.Clear();
            viewModel.Temp.Clear();
            foreach (var model in imported)
            {
                viewModel.Devices.Add(model);
                viewModel.Temp.Add(model);
            }

            UpdateDeviceCount();

            return new WorkspaceImportResult
            {
                TotalDevices = totalCount,
                BoardIDs = boardIDs,
                DeviceNames = deviceNames
            };
        }


        /// <summary>
        /// Shows the size of the full Devices list, not of the filtered Temp list.
        /// </summary>
        private void UpdateDeviceCount()
        {
            lbl_nb_device.Content = "Number of Devices: " + viewModel.Devices.Count.ToString();
        }

        private void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            ExportWorkspace();
        }


        /// <summary>
        /// Writes the whole Devices list, filtered or not, as JSON to the chosen file; cancelling
        /// writes nothing and errors are only logged.
        /// </summary>
        public void ExportWorkspace()
        {
            try
            {
                var fd = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Export Workspace",
                    AddExtension = true,
                    DefaultExt = "workspace",
                    Filter = "Workspace |*.wks"
                };

                if (fd.ShowDialog() == true)
                {
                    string workspaceJson = JsonConvert.SerializeObject(viewModel.Devices);
                    File.WriteAllText(fd.FileName, workspaceJson);
                }


            }
            catch (Exception ex) { Logger.Exception(ex); }
        }
        /// <summary>
        /// Collects only CheckBox items that sit directly in FamilyGroup.Items; other items are
        /// skipped. It runs in the constructor, so later changes to the group are not picked up.
        /// </summary>
        private void CacheManualFamilyCheckboxes()
        {
            _familyCheckBoxes.Clear();

            foreach (var item in FamilyGroup.Items)
            {
                if (item is System.Windows.Controls.CheckBox cb)
                {
                    _familyCheckBoxes.Add(cb);
                }
            }
        }


        
        /// <summary>
        /// Empties both lists and sets the label to 0; the board-ID port map is left as it is.
        /// </summary>
        public void ClearDevices()
        {
            viewModel.Devices.Clear();
            viewModel.Temp.Clear();
            UpdateDeviceCount();
        }
        
        /// <summary>
        /// Runs the USB, Ethernet and serial scans one after another and pairs each found device
        /// with its family. The results are only returned; the view model is not changed.
        /// </summary>
        public async Task<List<(DeviceModel device, string type)>> GetAllDevicesAsync()
        {
            var allDevices = new List<(DeviceModel, string)>();

            // Fetch USB devices asynchronously
            var usbDevices = await GetUsbDevicesAsync();
            allDevices.AddRange(usbDevices.Select(d => (device: d, type: d.Family)));

            // Fetch Ethernet devices asynchronously
            var ethernetDevices = await GetEthernetDevicesAsync();
            allDevices.AddRange(ethernetDevices.Select(d => (device: d, type: d.Family)));

            // Fetch Serial devices asynchronously
            var serialDevices = await GetSerialDevicesAsync();
            allDevices.AddRange(serialDevices.Select(d => (device: d, type: d.Family)));

            return allDevices;
        }

        // Fetches USB devices asynchronously
        private async Task<List<DeviceModel>> GetUsbDevicesAsync()
        {
            // Like the USB scan but without Ethernet info, the port map or naming; the models are
            // built with the last constructor argument false.
            var usbModels = new List<DeviceModel>();

            await Task.Run(() =>
            {
                UsbDevieInfo[] USBDevices = new UsbDevieInfo[30];
                int nbUsbDevices = 0;
                CommunicationWrapper.GetAllUsbDevices(USBDevices, ref nbUsbDevices);

                for (int i = 0; i < nbUsbDevices; i++)
                {
                    // Here VID/PID are stored in decimal. The USB scan above stores them as 4-digit
                    // hex, for example 1027 becomes "0403".
                    string connParam = $"{USBDevices[i].port},{USBDevices[i].v_id},{USBDevices[i].p_id}";
                    int boardID = GetBoardIDFromDevice(connParam);

                    USBModel usbModel = new USBModel(connParam, boardID, DETECTIONTYPE.ONLINE, false);
                    usbModel.UsbConfig.Port = USBDevices[i].port;
                    usbModel.UsbConfig.VID = USBDevices[i].v_id.ToString();
                    usbModel.UsbConfig.PID = USBDevices[i].p_id.ToString();

                    usbModels.Add(usbModel);
                }
            });

            return usbModels;
        }


        /// <summary>
        /// Same broadcast request and reply parsing as UpdateEthernetDevices, but the models are
        /// returned instead of added to the view model.
        /// </summary>
        private async Task<List<DeviceModel>> GetEthernetDevicesAsync()
        {
            List<DeviceModel> ethernetModels = new List<DeviceModel>();

            await Task.Run(() =>
            {
                DateTime scanStart = DateTime.Now;
                var messageBytes = Encoding.ASCII.GetBytes("fenlato2023");
                var endPoint = new System.Net.IPEndPoint(IPAddress.Broadcast, 11000);

                using (var client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Send(messageBytes, messageBytes.Length, endPoint);
                    client.Client.ReceiveTimeout = 1000;

                    var RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 11000);

                    while ((DateTime.Now - scanStart).TotalSeconds < 3)
                    {
                        // Only timeouts are caught below; any other socket error ends the scan and
                        // surfaces at the caller's await.
                        try
                        {
                            var receivedResults = client.Receive(ref RemoteIpEndPoint);
                            string messageReceived = Encoding.ASCII.GetString(receivedResults);

                            if (!messageReceived.StartsWith("|") || !messageReceived.EndsWith("|"))
                                continue;

                            string[] strTokens = messageReceived.Split('|');

                            if (strTokens.Length < 10 || !int.TryParse(strTokens[1], out int BoardID))
                                continue;
                            var HWRev = strTokens[2];
                            var FWRev = strTokens[3];
                            var sMac = strTokens[4].ToUpper();
                            var SerialNumber = strTokens[5];
                            var DHCP = strTokens[6] == "1";
                            var NetMask = strTokens[7];
                            var Gateway = strTokens[8];
                            // The FPGA revision is taken only when the reply has 11 tokens,
                            // otherwise it is empty.
                            var FPGARev = strTokens.Length == 11 ? strTokens[9] : "";

                            var ethernetModel = new EthernetModel(RemoteIpEndPoint.Address.ToString(), BoardID, DETECTIONTYPE.ONLINE, true)
                            {
                                FWRev = FWRev,
                                FPGARev = FPGARev,
                                HWRev = HWRev,
                                SerialNumber = SerialNumber,
                                EthernetSettings = { MacAddress = sMac, EnableDHCPMode = DHCP, NetMask = NetMask, Gateway = Gateway },
                                Name = $"{RemoteIpEndPoint.Address}",
                                PNB = ModuleDictionary.SupportedDevices.ContainsKey(BoardID) ? ModuleDictionary.SupportedDevices[BoardID].PortNB : ""
                            };

                            ethernetModels.Add(ethernetModel);
                        }
                        catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut) { continue; }
                    }
                }
            });
            return ethernetModels;
        }

        /// <summary>
        /// Enumerates serial ports off the UI thread through the native call, which fills a fixed
        /// array of 30 entries and reports the count.
        /// </summary>
        private async Task<List<DeviceModel>> GetSerialDevicesAsync()
        {
            List<DeviceModel> serialModels = new List<DeviceModel>();

            await Task.Run(() =>
            {
                CNX_SerialDevieInfo[] serialDevices = new CNX_SerialDevieInfo[30];

                int nbSerialDevices = 0;

                ConnectionWrapper.Get_all_devices_SRL(serialDevices, ref nbSerialDevices);



                for (int i = 0; i < nbSerialDevices; i++)
                {
                    string connParam = $"{serialDevices[i].CNX_PortName},{serialDevices[i].CNX_PortDescr},{serialDevices[i].CNX_PortType}";

                    // Find the corresponding board ID from ModuleDictionary
                    var matchingDevice = ModuleDictionary.SupportedDevices.FirstOrDefault(x => x.Value.Name == serialDevices[i].CNX_PortName);
                    // The board ID is the key of the first ModuleDictionary entry whose Name
                    // equals the port name; with no match FirstOrDefault returns the default pair
                    // and the board ID is 0.
                    int boardID = matchingDevice.Equals(default(KeyValuePair<int, ModuleDictionary.ModuleInfo>)) ? 0 : matchingDevice.Key;

                    SerialModel serialModel = new SerialModel(connParam, boardID, DETECTIONTYPE.ONLINE, false)
                    {
                        SerialConfig =
                        {
                            PortName = serialDevices[i].CNX_PortName,
                            PortDescr = serialDevices[i].CNX_PortDescr,
                            PortType = serialDevices[i].CNX_PortType
                        }
                    };

                    serialModels.Add(serialModel);
                }
            });

            return serialModels;
        }


        /// <summary>
        /// Walks the visual tree depth-first and lazily, yielding each descendant of type T,
        /// parents before their children; depObj itself is not yielded and null yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// An indeterminate select-all state changes no box and only refilters.
        /// </summary>
        private void SelectAllFilters_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAllFilters.IsChecked == true)
            {
                SetAllFilters(true);
            }
            else if (chkSelectAllFilters.IsChecked == false)
            {
                SetAllFilters(false);
            }
            UpdateFilter();
        }

        /// <summary>
        /// Sets every filter box, including the serial and VISA boxes while hidden, to the same
        /// state; callers refilter afterwards.
        /// </summary>
        private void SetAllFilters(bool isChecked)
        {
            // Set all checkboxes inside FamilyGroup to the requested state; the cached boxes are
            // there even before the dropdown is first opened.
            foreach (var chk in _familyCheckBoxes)
            {
                chk.IsChecked = isChecked;
            }

            // Set all other filter checkboxes to the same state
            btn_online.IsChecked = isChecked;
            btn_offline.IsChecked = isChecked;
            btn_usb.IsChecked = isChecked;
            btn_ethernet.IsChecked = isChecked;
            btn_serial.IsChecked = isChecked;
            btn_visa.IsChecked = isChecked;
        }

        private void UpdateSelectAllState()
        {

            var allCheckBoxes = new List<System.Windows.Controls.CheckBox>();
            allCheckBoxes.AddRange(_familyCheckBoxes);
            // Example: six family boxes and six status and type boxes with the VISA box hidden
            // give 11 visible boxes; 11 checked sets the box to checked, none to unchecked, and 5
            // to indeterminate.
            allCheckBoxes.AddRange(new[] { btn_online, btn_offline, btn_usb, btn_ethernet, btn_serial, btn_visa });

            var visibleCheckBoxes = allCheckBoxes.Where(cb => cb.Visibility == Visibility.Visible);

            int totalCheckboxes = visibleCheckBoxes.Count();
            // Only visible boxes count toward the all, none or some state.
            int checkedCheckboxes = visibleCheckBoxes.Count(cb => cb.IsChecked == true);

            if (checkedCheckboxes == 0)
            {
                chkSelectAllFilters.IsChecked = false; // ☑ None checked
            }
            else if (checkedCheckboxes == totalCheckboxes)
            {
                chkSelectAllFilters.IsChecked = true;  // ☑ All checked
            }
            else
            {
                chkSelectAllFilters.IsChecked = null;  // ☑ Some checked (INDETERMINATE)
            }
        }

        /// <summary>
        /// Clears the devices and the board-ID port map, checks every filter box, then refilters,
        /// which leaves Temp empty. Errors are logged and shown.
        /// </summary>
        [AddToLog]
        private void btn_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearDevices();
                BoardIdManager.BoardIdToPortMap.Clear();
                SetAllFilters(true);
                UpdateFilter();
                Logger.Info("All devices cleared and filters reset successfully.");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Error occurred while clearing all devices.");
                MLMsgBox.Show("Error", $"Failed to clear devices: {ex.Message}", MessageBoxButton.OK, ML.MessageBoxImage.Error);
            }
        }
    }
}
