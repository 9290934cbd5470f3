/*
 * Drives a device panel: it shows and edits a device's Ethernet and DHCP settings, reads and
 * writes single registers, sends raw byte buffers and opens firmware update wizards, all against
 * the DeviceModel found in DataContext. For devices in the "Special_Instruments" family it also
 * gathers up to four linked modules at module indices 0 to 3. It reads their presence, IPs, board
 * IDs and revisions through direct and indirect register access, and passes the IPs and board IDs
 * to BoardIdManager, which WriteI2C and GetBoardIdForIP read back. Most handlers open the device
 * connection, do one exchange, close it, and log exceptions instead of letting them reach WPF.
 * Edit, Cancel and Change switch one set of panels between a read-only layout and an edit layout,
 * and ResetIP copies the saved settings into the edit copy.
 */
using ML;
using MLFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace IOManager
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        /// <summary>
        /// Result of ReadIPAddressesFromRegisters: two maps keyed by module index 0 to 3. A module
        /// index appears in both maps or in neither, depending on whether its presence register
        /// read back nonzero.
        /// </summary>
        public class ModuleData
        {
            /// <summary>
            /// Four address parts per present module, in the order read from indirect registers
            /// 0x0C to 0x0F; formatted later as a dotted quad.
            /// </summary>
            public Dictionary<int, ushort[]> ModuleIPAddresses { get; set; }
            /// <summary>
            /// The raw value read from register 0x45 for each present module;
            /// OnReadIPAddressButtonClick shows a module's IP only when this value is exactly 1.
            /// </summary>
            public Dictionary<int, ushort> ModuleRegisterData { get; set; }
        }

        /// <summary>
        /// Only builds the XAML tree and hooks Loaded; nothing here reads DataContext, so all
        /// device work waits until the control is loaded.
        /// </summary>
        [AddToLog]
        public DeviceView()
        {
            InitializeComponent();


            // DeviceView_Loaded runs on every Loaded event, and WPF can raise Loaded again when
            // the control is re-added to the visual tree, so the register reads can repeat.
            Loaded += DeviceView_Loaded;
        }

        /// <summary>
        /// Fills the four module IP fields and the main edit IP of a USB device from the per-board
        /// port list, then publishes the gathered IPs to BoardIdManager. It is async void, so the
        /// caller gets control back at the first await and any exception after that is not seen by
        /// the caller.
        /// </summary>
        private async void InitializeDeviceMap()
        {
            // Outer keys are board IDs; each value lists the ports reported for that board with
            // their IP, MAC, vid and Pid.
            Dictionary<int, List<MainLayout.DeviceNetworkInfo>> deviceNetworkInfo = await MainLayout.GetInstance().GetBoardIdForEachDevice();
            // Keyed by mapped port number (1 to 5, or an unmapped port's own number), not by
            // module index 0 to 3 as in OnReadIPAddressButtonClick.
            Dictionary<int, string> IPWithIndex = new Dictionary<int, string>();
            // Translates the reported port number into the slot used by the view: port 3 goes to
            // IP 1, port 4 to IP 2, port 2 to IP 3, port 1 to IP 4, and port 5 to the main IP.
            // Ports not listed keep their own number and fall through to the default case.
            // EditEthernetSettingsUsingUsb reads each port's address back from the same field, so
            // both must change together.
            Dictionary<int, int> portMap = new Dictionary<int, int>
            {
                { 3, 1 },
                { 4, 2 },
                { 2, 3 },
                { 1, 4 },
                { 5, 5 }
            };

            foreach (var kvp in deviceNetworkInfo)
            {
                List<MainLayout.DeviceNetworkInfo> networkInfoList = kvp.Value;

                foreach (var networkInfo in networkInfoList)
                {
                    // DataContext is checked for each entry; if it is not a DeviceModel the whole
                    // method returns and nothing is published to BoardIdManager, including entries
                    // already gathered.
                    DeviceModel deviceModel = DataContext as DeviceModel;
                    if (deviceModel == null)
                    {

                        return;
                    }

                    // Example: a reported port 3 maps to 1 and fills IPAddress1; a reported port 7
                    // is not in the table, stays 7, and reaches the default case.
                    int mappedPort = portMap.ContainsKey(networkInfo.PortNumber) ? portMap[networkInfo.PortNumber] : networkInfo.PortNumber;

                    switch (mappedPort)
                    {
                        case 1: deviceModel.IPAddress1 = networkInfo.IpAddress; break;
                        case 2: deviceModel.IPAddress2 = networkInfo.IpAddress; break;
                        case 3: deviceModel.IPAddress3 = networkInfo.IpAddress; break;
                        case 4: deviceModel.IPAddress4 = networkInfo.IpAddress; break;
                        case 5: deviceModel.EthernetSettingsEdit.IP = networkInfo.IpAddress; break;
                        default: Console.WriteLine("No assignment for this port number."); break;
                    }

                    // Recorded even when the switch assigned nothing, so an unmapped port still
                    // lands in the published map under its own number.
                    IPWithIndex[mappedPort] = networkInfo.IpAddress;
                }

                // Called once per board with the same growing dictionary, so the last call carries
                // every port from every board.
                BoardIdManager.Instance.SetIPAddressesWithIndices(IPWithIndex);
            }
        }

        /// <summary>
        /// Applies the edited Ethernet settings to each linked module over USB, one connection per
        /// reported port. On a given port, a DHCP change takes priority: if the DHCP flag differs,
        /// only DHCP is written and the IP settings are skipped. A port that fails to connect is
        /// skipped, and an exception stops the remaining ports and is logged and reported.
        /// </summary>
        public async void EditEthernetSettingsUsingUsb()
        {
            try
            {
                // Awaited, so when ChangeBtn_Click calls this method that caller resumes at once
                // and closes its own connection without waiting for these USB writes.
                var deviceNetworkInfo = await MainLayout.GetInstance().GetBoardIdForEachDevice();
                var deviceModel = DataContext as DeviceModel;
                if (deviceModel == null)
                {
                    MessageBox.Show("Device model not found.");
                    return;
                }
                foreach (var kvp in deviceNetworkInfo)
                {
                    int boardId = kvp.Key;
                    var networkInfoList = kvp.Value;

                    foreach (var networkInfo in networkInfoList)
                    {
                        // Port number, vid and Pid joined by commas, in that order; this is the
                        // USB connection parameter for one port.
                        string connectionParam = $"{networkInfo.PortNumber},{networkInfo.vid},{networkInfo.Pid}";

                        // A new wrapper per port, with the communication type looked up from the
                        // board ID that owns this port list.
                        CommunicationWrapper registerWrapper = new CommunicationWrapper(ModuleDictionary.SupportedDevices[boardId].commType, CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION);

                        if (registerWrapper.OpenConnection(connectionParam) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        {
                            // The same edit-versus-saved comparison for every port, so when DHCP
                            // changed, no port of any board gets an IP write in this call.
                            if (deviceModel.EthernetSettingsEdit.EnableDHCPMode != deviceModel.EthernetSettings.EnableDHCPMode)
                            {
                                var dhcpStatus = registerWrapper.SetDHCPMode(deviceModel.EthernetSettingsEdit.EnableDHCPMode);
                                if (dhcpStatus == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                                {
                                    Console.WriteLine($"DHCP mode changed successfully on port {networkInfo.PortNumber}");
                                }
                                else
                                {
                                    Console.WriteLine($"Failed to change DHCP mode on port {networkInfo.PortNumber}");
                                }
                                // Closed and destroyed before continue, because the continue skips
                                // the cleanup at the end of the loop body.
                                registerWrapper.CloseConnection();
                                registerWrapper.DestroyInstance();
                                continue;
                            }

                            // Netmask and gateway come from the single edit copy and are written
                            // unchanged to every port; only the IP differs per port.
                            string ipAddress = string.Empty;
                            string netmask = deviceModel.EthernetSettingsEdit.NetMask;
                            string gateway = deviceModel.EthernetSettingsEdit.Gateway;

                            // Each port writes the field that InitializeDeviceMap fills from it:
                            // port 1 writes the IP 4 field, port 2 IP 3, port 3 IP 1, port 4 IP 2,
                            // and port 5 the main IP. Both tables have to agree.
                            switch (networkInfo.PortNumber)
                            {
                                case 1:
                                    ipAddress = deviceModel.IPAddress4;
                                    break;
                                case 2:
                                    ipAddress = deviceModel.IPAddress3;
                                    break;
                                case 3:
                                    ipAddress = deviceModel.IPAddress1;
                                    break;
                                case 4:
                                    ipAddress = deviceModel.IPAddress2;
                                    break;
                                case 5:
                                    ipAddress = deviceModel.EthernetSettingsEdit.IP;
                                    break;
                                default:
                                    Console.WriteLine($"No assignment for port {networkInfo.PortNumber}.");
                                    registerWrapper.CloseConnection();
                                    registerWrapper.DestroyInstance();
                                    continue;
                            }

                            // A blank field skips the write, but the connection is still closed
                            // and destroyed below.
                            if (!string.IsNullOrWhiteSpace(ipAddress))
                            {
                                EthernetInfo ethInfo = new EthernetInfo
                                {
                                    IPAddress = ipAddress,
                                    mask = netmask,
                                    gateway = gateway,
                                    MAC = networkInfo.MacAddress
                                };

                                var status = registerWrapper.SetEthernetInfo(ethInfo);

                                if (status == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                                {
                                    Console.WriteLine($"Successfully updated IP on port {networkInfo.PortNumber} to {ipAddress}");
                                }
                                else
                                {
                                    Console.WriteLine($"Failed to update IP on port {networkInfo.PortNumber}");
                                }
                            }

                            // Every port that opened successfully is closed and destroyed here or
                            // in one of the two continue paths above.
                            registerWrapper.CloseConnection();
                            registerWrapper.DestroyInstance();
                        }
                        else
                        {
                            // A failed open only destroys the wrapper; the port is skipped without
                            // a message.
                            registerWrapper.DestroyInstance();
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining ports and boards; writes already done are not
                // undone.
                MLFrameWork.Logger.Exception(ex);
                MLMsgBox.Show("Error", "Failed to apply changes", MessageBoxButton.OK, ML.MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Reloads the device values through DeviceModel.Refresh; ChangeBtn_Click also calls it
        /// directly after a successful change to show the saved values. A null DataContext throws
        /// and is logged.
        /// </summary>
        [AddToLog]
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set before the refresh, and the finally block clears it even
                // when Refresh throws.
                Mouse.OverrideCursor = Cursors.Wait;
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                (this.DataContext as DeviceModel).Refresh();

                MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null; // Reset cursor
            }
        }


        /// <summary>
        /// Switches to the edit layout. Edit starts from the saved values because ResetIP runs
        /// first, so edits left over from a previous session are dropped.
        /// </summary>
        [AddToLog]
        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {



            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var dm = (this.DataContext as DeviceModel);

                // A failure inside ResetIP is logged there and does not stop the layout switch.
                ResetIP();

                // The address, netmask and gateway editors appear only when DHCP is off in the
                // saved settings; with DHCP on only the DHCP toggle is editable. ChangeBtn_Click
                // uses this panel's visibility to decide whether to write the Ethernet info.
                if (!dm.EthernetSettings.EnableDHCPMode)
                {
                    sp_ethControl.Visibility = Visibility.Visible;
                    sp_ethInfo.Visibility = Visibility.Collapsed;
                }

                btn_edit.IsEnabled = false;
                // The DHCP controls and Save/Cancel always appear, and Edit is disabled until
                // Cancel or Change restores the read-only layout.
                sp_dhcpControl.Visibility = Visibility.Visible;
                sp_dhcpInfo.Visibility = Visibility.Collapsed;
                btn_save_cancel.Visibility = Visibility.Visible;

                MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Discards edits by copying the saved settings back, then restores the same read-only
        /// layout that ChangeBtn_Click sets in its finally block.
        /// </summary>
        [AddToLog]
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                ResetIP();

                btn_edit.IsEnabled = true;
                sp_ethControl.Visibility = Visibility.Collapsed;
                sp_dhcpControl.Visibility = Visibility.Collapsed;
                sp_ethInfo.Visibility = Visibility.Visible;
                sp_dhcpInfo.Visibility = Visibility.Visible;
                btn_save_cancel.Visibility = Visibility.Collapsed;

                MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }


        /// <summary>
        /// Applies the edit copy to the device. The order is: open device.api, write Ethernet info
        /// if its editor is showing, then apply DHCP or the family-specific path, wait, close,
        /// report, and always return to the read-only layout.
        /// </summary>
        [AddToLog]
        private void ChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var device = (this.DataContext as DeviceModel);
                // The connection is opened before the model type is checked; the status also seeds
                // the chain of results below.
                var status = device.api.OpenConnection(device.ConnectionParam);
                var cType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION;

                // Only EthernetModel and USBModel are handled; any other DeviceModel logs and
                // returns, and the finally block still resets the panels.
                if (device is EthernetModel)
                {
                    cType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION;
                }
                else if (device is USBModel)
                {
                    cType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION;
                }
                else
                {
                    MLFrameWork.Logger.Exception("Unknown connection type detected.");
                    return;
                }


                if (status == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {

                    // True only when Edit found DHCP off in the saved settings.
                    if (sp_ethControl.Visibility == Visibility.Visible)
                    {
                        EthernetInfo ethernetInfo = new EthernetInfo
                        {
                            IPAddress = device.EthernetSettingsEdit.IP,
                            gateway = device.EthernetSettingsEdit.Gateway,
                            mask = device.EthernetSettingsEdit.NetMask
                        };
                        // Overwrites status, so a failed Ethernet write prevents the DHCP write
                        // below, which only runs on success.
                        status = device.api.SetEthernetInfo(ethernetInfo);
                    }

                    // Exact, case-sensitive family match; DeviceView_Loaded uses a
                    // case-insensitive match in one of its checks.
                    if (device.Family != "Special_Instruments")
                    {
                        if (device.EthernetSettingsEdit.EnableDHCPMode != device.EthernetSettings.EnableDHCPMode)
                        {
                             // Keeps an earlier failure: SetDHCPMode is only called when status is
                             // still success.
                             status = status == CNXNAPI_STATUS.CNXNAPI_SUCCESS ? device.api.SetDHCPMode(device.EthernetSettingsEdit.EnableDHCPMode) : status;
                        }
                        else
                        {
                            MLFrameWork.Logger.Info("DHCP mode unchanged. Skipping Ethernet settings update.");
                        }
                    }
                    else
                    {
                        // "Special_Instruments" devices over Ethernet either change DHCP on the
                        // main unit and the linked modules, or push module IPs, netmask and
                        // gateway through WriteI2C.
                        if (cType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION)
                        {
                            if (device.EthernetSettingsEdit.EnableDHCPMode != device.EthernetSettings.EnableDHCPMode)
                            {
                                status = status == CNXNAPI_STATUS.CNXNAPI_SUCCESS ? device.api.SetDHCPMode(device.EthernetSettingsEdit.EnableDHCPMode) : status;
                                // Runs whatever the main unit's SetDHCPMode returned; its own
                                // results do not change status.
                                ChangeDHCPForAllLinkedDevices(device.EthernetSettingsEdit.EnableDHCPMode);
                            }
                            else
                            {                               
                                // The array order sets which module index gets each address:
                                // IPAddress1 to index 0 through IPAddress4 to index 3.
                                string[] moduleIPs = new string[] { device.IPAddress1, device.IPAddress2, device.IPAddress3, device.IPAddress4 };
                                // Each call opens its own wrapper to the saved IP, not the edited
                                // one, while device.api is still open. Each number pair names the
                                // target registers for the first and second halves of the value. A
                                // failed write throws into the catch block below.
                                WriteI2C(device.EthernetSettings.IP, moduleIPs, 81, 83);
                                WriteI2C(device.EthernetSettings.IP, device.EthernetSettingsEdit.NetMask, 85, 87);
                                WriteI2C(device.EthernetSettings.IP, device.EthernetSettingsEdit.Gateway, 89, 91);
                            }
                        }
                        else if (cType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION)
                        {
                            // Not awaited; the USB writes report their own results, and status
                            // here still reflects only the device.api calls.
                            EditEthernetSettingsUsingUsb();
                        }
                    }
                      // Blocks the UI thread for two seconds before the connection is closed.
                      System.Threading.Thread.Sleep(2000);
                    device.api.CloseConnection();
                }
                else
                {
                    MLFrameWork.Logger.Exception("Failed to open connection.");
                }

                // Reflects only the open, Ethernet info and DHCP calls on device.api; the WriteI2C
                // and USB paths do not change it.
                if (status == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {

                    // A DHCP change on an Ethernet device asks for a power cycle and skips the
                    // refresh; every other success path refreshes.
                    if (device is EthernetModel && device.EthernetSettings.EnableDHCPMode != device.EthernetSettingsEdit.EnableDHCPMode)
                    {
                        string dhcpMode = device.EthernetSettingsEdit.EnableDHCPMode ? "Enabled" : "Disabled";
                        MLMsgBox.Show("Warning", $"DHCP {dhcpMode}. Please power cycle your device", MessageBoxButton.OK, ML.MessageBoxImage.Warning);
                    }
                    else
                    {
                        // Connect_Click's finally block clears the cursor, which this method did
                        // not change.
                        Connect_Click(sender, e); // just to update the saved values
                    }



                }
                else
                {
                    MLMsgBox.Show("Error", "Failed to apply changes", MessageBoxButton.OK, ML.MessageBoxImage.Error);
                    // After a failure the edit copy goes back to the saved values, so a later Edit
                    // starts clean.
                    ResetIP();
                }

                MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
                // A write that throws skips the close above.
                (this.DataContext as DeviceModel)?.api?.CloseConnection();
            }
            finally
            {
                // Runs on success, failure, early return and exception alike, leaving the same
                // layout as CancelBtn_Click.
                btn_edit.IsEnabled = true;
                sp_ethControl.Visibility = Visibility.Collapsed;
                sp_dhcpControl.Visibility = Visibility.Collapsed;
                sp_ethInfo.Visibility = Visibility.Visible;
                sp_dhcpInfo.Visibility = Visibility.Visible;
                btn_save_cancel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads one register at the configured index and address and shows the result in hex. If
        /// the read fails the shown value is kept; if the open fails nothing happens and the exit
        /// log line is skipped.
        /// </summary>
        [AddToLog]
        private void ReadBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var device = (this.DataContext as DeviceModel);

                RegisterInfo registerInfo = new RegisterInfo
                {
                    index = device.AccessRegisterConfig.Index,
                    address = device.AccessRegisterConfig.RegAddress
                };

                ushort data = 0;

                if (device.api.OpenConnection(device.ConnectionParam) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    var status = device.api.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_READ, registerInfo, ref data);
                    if (status == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    {
                        // Uppercase hex without padding: a read of 26 shows "0x1A", and 0 shows
                        // "0x0".
                        device.AccessRegisterConfig.RegDataBinding = "0x" + data.ToString("X");
                    }
                    // Closed whether or not the read succeeded.
                    device.api.CloseConnection();

                    MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }

        }

        /// <summary>
        /// Writes RegData to the configured index and address over a connection opened and closed
        /// just for this write.
        /// </summary>
        [AddToLog]
        private void WriteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);


                var device = (this.DataContext as DeviceModel);

                RegisterInfo registerInfo = new RegisterInfo
                {
                    index = device.AccessRegisterConfig.Index,
                    address = device.AccessRegisterConfig.RegAddress
                };

                ushort data = device.AccessRegisterConfig.RegData;

                if (device.api.OpenConnection(device.ConnectionParam) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    // The returned status is not checked, so a failed write gives no feedback
                    // here.
                    device.api.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_WRITE, registerInfo, ref data);
                    device.api.CloseConnection();

                    MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Copies IP, netmask, MAC, gateway and the DHCP flag from the saved settings into the edit
        /// copy. Edit, Cancel and a failed Change call it to discard pending edits.
        /// </summary>
        [AddToLog]
        private void ResetIP()
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var dm = (this.DataContext as DeviceModel);
                dm.EthernetSettingsEdit.IP = dm.EthernetSettings.IP;
                dm.EthernetSettingsEdit.NetMask = dm.EthernetSettings.NetMask;
                dm.EthernetSettingsEdit.MacAddress = dm.EthernetSettings.MacAddress;
                dm.EthernetSettingsEdit.Gateway = dm.EthernetSettings.Gateway;
                dm.EthernetSettingsEdit.EnableDHCPMode = dm.EthernetSettings.EnableDHCPMode;
                dm.PNB = dm.PNB;

                MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Raised by Delete_Click with the button's sender and arguments; the view does not remove
        /// anything itself, so the subscriber does the deletion.
        /// </summary>
        public delegate void PropertycbChangedEventHandler(object sender, RoutedEventArgs e);
        public event PropertycbChangedEventHandler Delete;

        [AddToLog]
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no subscriber the click does nothing.
                Delete?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Sends the typed bytes and shows the reply. The format is checked first, so no connection
        /// is opened for bad input, and every outcome is written to ReplyStatus.
        /// </summary>
        [AddToLog]
        private void SendReceiveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MLFrameWork.Logger.Info("Entered " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                var device = (this.DataContext as DeviceModel);


                // A comma-separated list of decimal values 0 to 255, with no spaces around the
                // commas. "1,20,255" matches; "256", "1, 2", "1,,2" and an empty string do not.
                string validPattern = "^(?:[01]?[0-9]{1,2}|2[0-4][0-9]|25[0-5])(?:,(?:[01]?[0-9]{1,2}|2[0-4][0-9]|25[0-5]))*$";

                string sendBufferText = device.SendReceiveConfig.SendBuffer.Trim();

                if (Regex.IsMatch(sendBufferText, validPattern))
                {
                    // A failed open reports and returns before parsing, so nothing needs closing.
                    if (device.api.OpenConnection(device.ConnectionParam) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    {
                        device.SendReceiveConfig.ReplyStatus = "Connection Failure!";
                        return;
                    }

                    // Splits the untrimmed text; the pattern has already limited each value to a
                    // byte, so byte.Parse cannot overflow.
                    byte[] buffer = device.SendReceiveConfig.SendBuffer.Split(',').Select(s => byte.Parse(s)).ToArray();

                    if (device.api.Send(buffer, buffer.Length, 5) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                    {
                        // The receive buffer holds up to 8192 bytes, and actualRead gives how many
                        // were filled.
                        byte[] readBuffer = new byte[8192];

                        int actualRead = 0;

                        if (device.api.Receive(readBuffer, readBuffer.Length, 5, ref actualRead) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                        {
                            // Shows only the filled part as decimals, for example three bytes 1, 2
                            // and 3 as "1,2,3".
                            device.SendReceiveConfig.ReceiveBuffer = string.Join(",", readBuffer.Take(actualRead));
                            device.SendReceiveConfig.ReplyStatus = "Received " + actualRead.ToString() + " bytes";
                        }
                        else
                        {
                            device.SendReceiveConfig.ReplyStatus = "Read Failure!";
                        }
                    }
                    else
                    {
                        device.SendReceiveConfig.ReplyStatus = "Send Failure!";
                    }
                    // Closed after send or receive success or failure, but not when an exception
                    // skips this line.
                    device.api.CloseConnection();

                    MLFrameWork.Logger.Info("Exited " + this.GetType().Namespace + "::" + this.GetType().Name + "::" + System.Reflection.MethodInfo.GetCurrentMethod().Name);

                }
                else
                {
                    device.SendReceiveConfig.ReplyStatus = "Wrong format!";
                }


            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Shows the opened bin icon while the pointer is over the delete button; MouseLeave
        /// restores the closed one.
        /// </summary>
        [AddToLog]
        private void btn_delete_MouseEnter(object sender, MouseEventArgs e)
        {
            btn_delete.SmallIcon = new BitmapImage(new Uri("pack://application:,,,/Images/OpenedTrash.png", UriKind.Absolute));
        }

        [AddToLog]
        private void btn_delete_MouseLeave(object sender, MouseEventArgs e)
        {
            btn_delete.SmallIcon = new BitmapImage(new Uri("pack://application:,,,/Images/ClosedTrash.png", UriKind.Absolute));
        }


        /// <summary>
        /// Opens the update wizard with its second argument true and shows it modally; the
        /// DataContext is passed without a null check.
        /// </summary>
        [AddToLog]
        private void Bt_UpdateFPGA_Click(object sender, MouseButtonEventArgs e)
        {
            FirmwareUpdateWizard updatewizard = new FirmwareUpdateWizard(this.DataContext as DeviceModel, true);
            updatewizard.ShowDialog();
        }

        /// <summary>
        /// Chooses the wizard by connection model: USBModel gets FirmwareUpdateWizard and
        /// EthernetModel gets FirmwareEthUpdateWizard, both with their flag false. Any other or
        /// missing model shows an error and opens nothing.
        /// </summary>
        [AddToLog]
        private void Bt_UpdateFW_Click(object sender, MouseButtonEventArgs e)
        {
            var device = (this.DataContext as DeviceModel);
            if (device == null)
            {
                MLMsgBox.Show("Device not found or invalid.", MessageBoxType.Error);
                return;
            }

            var connectionType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION;

            if (device is USBModel)
            {
                connectionType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION;
            }
            else if (device is EthernetModel)
            {
                connectionType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION;
            }
            else
            {
                MLMsgBox.Show("Unsupported device type.", MessageBoxType.Error);
                return;
            }

            if (connectionType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION)
            {
                FirmwareUpdateWizard updatewizard = new FirmwareUpdateWizard(device, false);
                updatewizard.ShowDialog();
            }
            else
            {
                FirmwareEthUpdateWizard updatewizard = new FirmwareEthUpdateWizard(device, false);
                updatewizard.ShowDialog();
            }


        }

        /// <summary>
        /// Opens registerWrapper at the given address and, for module indices 0 to 3, records the
        /// presence value and the four address parts of every module whose presence register is
        /// nonzero. Any failed open or read throws, and after a failed read the connection is still
        /// open; OnReadIPAddressButtonClick closes it in its catch block.
        /// </summary>
        public ModuleData ReadIPAddressesFromRegisters(CommunicationWrapper registerWrapper, string ipAddress)
        {
            var status = registerWrapper.OpenConnection(ipAddress);

            if (status != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                throw new Exception($"Failed to open connection to {ipAddress}. Status: {status}");
            }

            Dictionary<int, ushort[]> moduleIPAddresses = new Dictionary<int, ushort[]>();
            Dictionary<int, ushort> moduleRegisterData = new Dictionary<int, ushort>();

            // Four module indices, 0 to 3; the loop variable also serves as the register index for
            // every access.
            for (ushort moduleIndex = 0; moduleIndex <= 3; moduleIndex++)
            {
                ushort data = 0;
                // Read register at address 0x45
                RegisterInfo addressInfo = new RegisterInfo
                {
                    index = moduleIndex,
                    address = 0x45
                };

                // Direct read of register 0x45 at this module index, unlike the address parts,
                // which go through ReadRegisterValue's select-and-read pair.
                CNXNAPI_STATUS statusRead = registerWrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_READ, addressInfo, ref data);

                if (statusRead != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    throw new Exception($"Failed to read module register data for module {moduleIndex} at 0x45. Status: {statusRead}");
                }

                // A zero value leaves the module out of both maps.
                if (data != 0)
                {
                    ushort[] ipParts = new ushort[4];

                    // Indirect registers 0x0C to 0x0F fill ipParts[0] to ipParts[3] in order.
                    for (ushort ipIndex = 0xC; ipIndex <= 0xF; ipIndex++)
                    {
                        ushort value = ReadRegisterValue(registerWrapper, moduleIndex, ipIndex);
                        ipParts[ipIndex - 0xC] = value;
                    }


                    moduleRegisterData[moduleIndex] = data; // Store the value in the dictionary under the moduleIndex key
                    moduleIPAddresses[moduleIndex] = ipParts;
                }
            }

            // Reached only when every read succeeded.
            registerWrapper.CloseConnection();

            // Return both dictionaries wrapped in the ModuleData class
            return new ModuleData
            {
                ModuleIPAddresses = moduleIPAddresses,
                ModuleRegisterData = moduleRegisterData
            };
        }

        /// <summary>
        /// Reads the linked modules' IPs and board IDs from the saved main IP, fills IPAddress1 to
        /// IPAddress4 and publishes the IPs by module index. DeviceView_Loaded calls it for
        /// "Special_Instruments" Ethernet devices, and every error is logged and not rethrown.
        /// </summary>
        private void OnReadIPAddressButtonClick(object sender, RoutedEventArgs e)
        {
            CommunicationWrapper registerWrapper = null;
            try
            {

                string FormatIPAddress(ushort[] ipParts)
                {
                    if (ipParts == null || ipParts.Length != 4)
                        return null;

                    return $"{ipParts[0]}.{ipParts[1]}.{ipParts[2]}.{ipParts[3]}";
                }

                DeviceModel deviceModel = this.DataContext as DeviceModel;

                // Verify DataContext setup
                if (deviceModel == null)
                {
                    MessageBox.Show("DataContext is not set or is not of type DeviceModel.", "Error", MessageBoxButton.OK);
                    return;
                }

                if (deviceModel.EthernetSettings == null || deviceModel.EthernetSettingsEdit == null)
                {
                    MessageBox.Show("EthernetSettings or EthernetSettingsEdit is not initialized.", "Error", MessageBoxButton.OK);
                    return;
                }

                // The edit IP is reset to the saved IP first, and that address is the one read
                // from.
                deviceModel.EthernetSettingsEdit.IP = deviceModel.EthernetSettings.IP;
                // One wrapper serves both readers; each opens and closes its own connection on it
                // in turn.
                registerWrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);
                var moduleData = ReadIPAddressesFromRegisters(registerWrapper, deviceModel.EthernetSettingsEdit.IP.ToString());
                // Runs after the IP read and replaces the board IDs in BoardIdManager, which
                // GetBoardIdForIP joins with the IPs published below.
                ReadBoardIdFromRegisters(registerWrapper, deviceModel.EthernetSettingsEdit.IP.ToString()); // Read all Board IDs

                var moduleIPAddresses = moduleData.ModuleIPAddresses;
                var moduleRegisterData = moduleData.ModuleRegisterData;
                // Keyed by module index 0 to 3, the same key used for board IDs.
                Dictionary<int, string> IPWithIndices = new Dictionary<int, string>();



                // Check and set IP Address 1
                deviceModel.IPAddress1 = moduleRegisterData.ContainsKey(0) && moduleRegisterData[0] == 1 ? FormatIPAddress(moduleIPAddresses[0]) : null;
                // A module gets an address only when its presence value is exactly 1; a missing
                // module or any other value clears the field to null.
                if (deviceModel.IPAddress1 != null)
                {
                    IPWithIndices[0] = deviceModel.IPAddress1;
                    // Published after each address with the growing map. If no module qualifies
                    // nothing is published, and the map from an earlier call stays in
                    // BoardIdManager.
                    BoardIdManager.Instance.SetIPAddressesWithIndices(IPWithIndices);
                }


                // Check and set IP Address 2
                deviceModel.IPAddress2 = moduleRegisterData.ContainsKey(1) && moduleRegisterData[1] == 1 ? FormatIPAddress(moduleIPAddresses[1]) : null;
                if (deviceModel.IPAddress2 != null)
                {
                    IPWithIndices[1] = deviceModel.IPAddress2;
                    BoardIdManager.Instance.SetIPAddressesWithIndices(IPWithIndices);
                }

                // Check and set IP Address 3
                deviceModel.IPAddress3 = moduleRegisterData.ContainsKey(2) && moduleRegisterData[2] == 1 ? FormatIPAddress(moduleIPAddresses[2]) : null;
                if (deviceModel.IPAddress3 != null)
                {
                    IPWithIndices[2] = deviceModel.IPAddress3;
                    BoardIdManager.Instance.SetIPAddressesWithIndices(IPWithIndices);
                }

                // Check and set IP Address 4
                deviceModel.IPAddress4 = moduleRegisterData.ContainsKey(3) && moduleRegisterData[3] == 1 ? FormatIPAddress(moduleIPAddresses[3]) : null;
                if (deviceModel.IPAddress4 != null)
                {
                    IPWithIndices[3] = deviceModel.IPAddress4;
                    BoardIdManager.Instance.SetIPAddressesWithIndices(IPWithIndices);
                }

                // No close is needed here because both readers close the connection on their
                // success paths.
                registerWrapper.DestroyInstance();
            }
            catch (Exception ex)
            {
                // A failed read leaves the connection open; it is closed and released here.
                MLFrameWork.Logger.Exception(ex);
                registerWrapper?.CloseConnection();
                registerWrapper?.DestroyInstance();
            }
        }


        /// <summary>
        /// Writes one value to one register at a module index and throws when the status is not
        /// success, which stops any write sequence that uses it. The message shows the address in
        /// hex and the data as it stands after the ref call.
        /// </summary>
        private static void WriteRegister(CommunicationWrapper registerWrapper, ushort index, ushort address, ushort data)
        {
            var writeStatus = registerWrapper.AccessRegister(
            CNXNAPI_REGISTERACCESS.CNXNAPI_WRITE,
            new RegisterInfo { index = index, address = address },
            ref data);

            if (writeStatus != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                throw new Exception($"Failed to write to address {address:X} at index {index} with data {data}. Status: {writeStatus}");
            }
        }



        /// <summary>
        /// Reads a 16-bit board ID for every module whose register 0x45 is nonzero and passes both
        /// the index map and the plain list to BoardIdManager. A failed read throws before anything
        /// is passed and leaves the connection open.
        /// </summary>
        public void ReadBoardIdFromRegisters(CommunicationWrapper registerWrapper, string ipAddress)
        {
            // The open status is not checked; a failed open shows up as a failed read in the loop.
            registerWrapper.OpenConnection(ipAddress);

            Dictionary<int, ushort> boardIdsWithIndices = new Dictionary<int, ushort>();
            List<ushort> boardIds = new List<ushort>();

            for (ushort moduleIdx = 0; moduleIdx <= 3; moduleIdx++)
            {
                ushort data = 0;
                // Read register at address 0x45
                RegisterInfo addressInfo = new RegisterInfo
                {
                    index = moduleIdx,
                    address = 0x45
                };

                CNXNAPI_STATUS statusRead = registerWrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_READ, addressInfo, ref data);

                if (statusRead != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    throw new Exception($"Failed to read module register data for module {moduleIdx} at 0x45. Status: {statusRead}");
                }

                if (data != 0)
                {

                    ushort[] boardIdParts = new ushort[2];

                    for (ushort boardIdIndex = 0x1; boardIdIndex <= 0x2; boardIdIndex++)
                    {
                        ushort BoardIdPart = ReadRegisterValue(registerWrapper, moduleIdx, boardIdIndex);
                        boardIdParts[boardIdIndex - 0x1] = BoardIdPart;

                    }

                    // Indirect register 1 gives the high byte and register 2 the low byte: parts
                    // 0x12 and 0x34 give 0x1234.
                    ushort boardId = (ushort)((boardIdParts[0] << 8) | boardIdParts[1]);

                    boardIdsWithIndices[moduleIdx] = boardId;
                    boardIds.Add(boardId);
                }

            }

            // Runs even when no module is present, in which case empty collections are passed.
            BoardIdManager.Instance.SetBoardIdsWithIndices(boardIdsWithIndices);
            BoardIdManager.Instance.SetBoardIds(boardIds);
            registerWrapper.CloseConnection();
        }

        /// <summary>
        /// Picks the layout for the device family, then for "Special_Instruments" devices gathers
        /// module IPs, board IDs and revisions. Any exception is logged, and the wrapper is closed
        /// and released.
        /// </summary>
        private void DeviceView_Loaded(object sender, RoutedEventArgs e)
        {
            CommunicationWrapper registerWrapper = null;
            try
            {
                DeviceModel deviceModel = this.DataContext as DeviceModel;

                if (deviceModel == null)
                {
                    MessageBox.Show("DataContext is not set or is not of type DeviceModel.", "Error", MessageBoxButton.OK);
                    return;
                }

                // Custom solutions get only elxView; the separator spans one column in place of
                // the default.
                if (deviceModel.Family == "Custom_Solutions")
                {
                    intialView.Visibility = Visibility.Collapsed;
                    ImageView.Visibility = Visibility.Collapsed;
                    InfoPart.Visibility = Visibility.Collapsed;
                    EthPart.Visibility = Visibility.Collapsed;
                    debugview.Visibility = Visibility.Collapsed;
                    Grid.SetColumnSpan(horizontalSeparate, 1);
                    elxView.Visibility = Visibility.Visible;
                }
                else
                {
                    intialView.Visibility = Visibility.Visible;
                    ImageView.Visibility = Visibility.Visible;
                    InfoPart.Visibility = Visibility.Visible;
                    EthPart.Visibility = Visibility.Visible;
                    debugview.Visibility = Visibility.Visible;
                    elxView.Visibility = Visibility.Collapsed;
                }

                // The guard covers only EthernetModel; a USB model without Ethernet settings
                // continues and fails at the board ID read below, which the catch block logs.
                if (deviceModel is EthernetModel && deviceModel.EthernetSettings == null)
                {
                    MessageBox.Show("EthernetSettings is not initialized.", "Error", MessageBoxButton.OK);
                    return;
                }

                // Case-insensitive match here, unlike the exact match used before the board ID
                // read.
                if (string.Equals(deviceModel.Family, "Special_Instruments", StringComparison.OrdinalIgnoreCase))
                {
                    if (deviceModel is EthernetModel)
                    {
                        // Handles and logs its own errors, so a failure there does not stop the
                        // reads below.
                        OnReadIPAddressButtonClick(sender, e);
                    }
                    else if (deviceModel is USBModel)
                    {
                        // Not awaited; the port map is filled in the background while this method
                        // continues.
                        InitializeDeviceMap();
                    }
                }

                registerWrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);
                // Board IDs and module revisions are read over Ethernet at the stored IP for every
                // "Special_Instruments" device, and the exact, case-sensitive family match is used
                // here. A failure is logged, the connection released, and the view stays as it is.
                if (deviceModel.Family == "Special_Instruments")
                {
                    // Board IDs are read before revisions; a throw from either skips the rest and
                    // goes to the catch block.
                    ReadBoardIdFromRegisters(registerWrapper, deviceModel.EthernetSettings.IP.ToString()); // Read all Board IDs
                    ReadRevisionsFromRegisters(registerWrapper, deviceModel.EthernetSettings.IP.ToString());

                }
                // Reached for every family, so a wrapper is created and released even when no
                // register is read.
                registerWrapper.DestroyInstance();
            }
            catch (Exception ex)
            {
                MLFrameWork.Logger.Exception(ex);
                registerWrapper?.CloseConnection();
                registerWrapper?.DestroyInstance();
            }
        }

        /// <summary>
        /// Sends the same dotted value to all four module indices, for example one netmask or
        /// gateway for every linked module; modules without a board ID are skipped by the array
        /// overload.
        /// </summary>
        public static void WriteI2C(string ipAddress, string value, ushort reg1, ushort reg2)
        {
                 string[] values = new string[] {value,value,value,value};
                 WriteI2C(ipAddress, values, reg1, reg2);
        }


        /// <summary>
        /// Writes one dotted-quad value per module index through the 0x5B/0x5C/0x5D register
        /// window, split across two target registers, reg1 for the first half and reg2 for the
        /// second. values[i] goes to module index i, so the array order must match the module
        /// indices used by BoardIdManager. Any failed register write or a value without exactly
        /// four dot-separated parts throws; the connection is closed and the wrapper released.
        /// </summary>
        public static void WriteI2C(string ipAddress, string[] values, ushort reg1, ushort reg2)
        {
            // Always Ethernet with the RTOS_FPGA type; the per-module type only chooses the
            // transmit register below.
            CommunicationWrapper registerWrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);

            var status = registerWrapper.OpenConnection(ipAddress);

            if(status != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                // A failed open releases the wrapper and throws before the try, so the finally
                // block does not run on an unopened connection.
                registerWrapper.DestroyInstance();
                throw new Exception("Failed to open connection.");
            }

            // Keyed by module index, as filled by ReadBoardIdFromRegisters.
            var boardIdsWithIndices = BoardIdManager.Instance.GetBoardIds();


            try
            {
                // The array position is the module index, so a longer array uses indices beyond 3
                // only if board IDs exist for them.
                for (int i =0;i<values.Length;i++)
                {
                    // An index without a board ID is only reported to the console; values for the
                    // other indices are still written.
                    if (!boardIdsWithIndices.TryGetValue(i, out ushort boardId))
                    {
                        Console.WriteLine($"No Board ID found for module index {i}");
                        continue;  // Skip this entry if the boardId is not found
                    }

                    // A value must split into exactly four parts, or the whole call throws and the
                    // remaining indices are not written.
                    var parts = values[i].Split('.');
                    if (parts.Length != 4)
                    {
                        throw new ArgumentException("Invalid subnet mask format.");
                    }

                    ushort part1 = (ushort)((ushort.Parse(parts[0]) << 8) | ushort.Parse(parts[1]));
                    ushort part2 = (ushort)((ushort.Parse(parts[2]) << 8) | ushort.Parse(parts[3]));

                    ushort moduleIndex = (ushort)i;
                    // Modules whose type is LEG_FPGA or RTOS_FPGA use transmit register 0x36;
                    // every other type uses 0x38.
                    ushort register = ModuleDictionary.SupportedDevices[boardId].commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_FPGA 
                        || ModuleDictionary.SupportedDevices[boardId].commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA 
                        ? (ushort)0x36 : (ushort)0x38;

                    // Each half takes the same sequence: select 0x32 and write 0, select 0x33 and
                    // write the target register, select 0x35 and write 0, then select the transmit
                    // register and put the half in 0x5D. The order follows the code and is
                    // repeated for both halves.
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x32);  // Set the address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, 0x00);
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x33);  // Set the address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, reg1);

                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x35);  // Set the address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, 0x00);

                    // Transmit first part
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, register);
                    WriteRegister(registerWrapper, moduleIndex, 0x5D, part1);
                    // A 100 ms pause after each half; each module therefore costs at least 200 ms.
                    System.Threading.Thread.Sleep(100);

                    // Second half: the same sequence with reg2 as target and part2 as data.
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x32);        // address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, 0x00);
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x33);        // address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, reg2);

                    WriteRegister(registerWrapper, moduleIndex, 0x5B, 0x35);  // Set the address
                    WriteRegister(registerWrapper, moduleIndex, 0x5C, 0x00);

                    // Transmit second part
                    WriteRegister(registerWrapper, moduleIndex, 0x5B, register);
                    WriteRegister(registerWrapper, moduleIndex, 0x5D, part2);
                    System.Threading.Thread.Sleep(100);
                }
            }
            finally
            {
                // Closes and releases even when a write throws, so the exception leaves no open
                // connection behind.
                registerWrapper.CloseConnection();
                registerWrapper.DestroyInstance();
            }
        }

        /// <summary>
        /// Applies the DHCP flag to each linked module at its own IP, with the communication type
        /// of its board ID. The main unit is handled by the caller, and results are not reported.
        /// </summary>
        private void ChangeDHCPForAllLinkedDevices(bool enableDHCP)
        {

            DeviceModel deviceModel = this.DataContext as DeviceModel;
            if (deviceModel == null)
            {
                return;
            }

            // Non-blank module IPs that differ from the edited main IP; the same IP in two fields
            // is kept twice and set twice.
            List<string> ipAddresses = new List<string>();

            // Add IP addresses to the list if they are not empty
            if (!string.IsNullOrWhiteSpace(deviceModel.IPAddress1) && deviceModel.IPAddress1 != deviceModel.EthernetSettingsEdit.IP)
                ipAddresses.Add(deviceModel.IPAddress1);
            if (!string.IsNullOrWhiteSpace(deviceModel.IPAddress2) && deviceModel.IPAddress2 != deviceModel.EthernetSettingsEdit.IP)
                ipAddresses.Add(deviceModel.IPAddress2);
            if (!string.IsNullOrWhiteSpace(deviceModel.IPAddress3) && deviceModel.IPAddress3 != deviceModel.EthernetSettingsEdit.IP)
                ipAddresses.Add(deviceModel.IPAddress3);
            if (!string.IsNullOrWhiteSpace(deviceModel.IPAddress4) && deviceModel.IPAddress4 != deviceModel.EthernetSettingsEdit.IP)
                ipAddresses.Add(deviceModel.IPAddress4);

            foreach (var ip in ipAddresses)
            {
                ushort boardId;
                try
                {
                    // An IP that matches no published module is skipped.
                    boardId = GetBoardIdForIP(ip);
                }
                catch (Exception)
                {
                    continue;
                }
                

                // GetBoardIdForIP throws for an IP with no module in the maps, such as an edited
                // one, and the loop skips that IP.
                var communicationType = ModuleDictionary.SupportedDevices[boardId].commType;
                var connectionType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION;
                CommunicationWrapper communicationWrapper = new CommunicationWrapper(communicationType, connectionType);

                if (communicationWrapper.OpenConnection(ip) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
                {
                    // The SetDHCPMode result is ignored; a module that refuses is not reported.
                    communicationWrapper.SetDHCPMode(enableDHCP);
                    communicationWrapper.CloseConnection();
                }
                // Released whether or not the open succeeded.
                communicationWrapper.DestroyInstance();
            }
        }

        /// <summary>
        /// Finds the board ID for a linked module by its IP, joining the IP map and the board ID
        /// map on module index. Throws KeyNotFoundException when no module matches.
        /// </summary>
        public static ushort GetBoardIdForIP(string ip)
        {
            // Both maps come from BoardIdManager, so results depend on the last
            // OnReadIPAddressButtonClick, InitializeDeviceMap and ReadBoardIdFromRegisters calls.
            var ipAddressesWithIndices = BoardIdManager.Instance.GetIPAddressesWithIndices();
            var boardIdsWithIndices = BoardIdManager.Instance.GetBoardIds(); // Get all Board IDs

            foreach (var kvp in ipAddressesWithIndices)
            {
                // Case-insensitive text match; the first match in the map's enumeration order that
                // also has a board ID wins.
                if (string.Equals(kvp.Value, ip, StringComparison.OrdinalIgnoreCase) && boardIdsWithIndices.ContainsKey(kvp.Key))
                {
                    return boardIdsWithIndices[kvp.Key]; // Return the corresponding Board ID
                }
            }

            throw new KeyNotFoundException($"No module with board ID found at {ip}.");
        }

        /// <summary>
        /// Reads firmware and FPGA revisions for module indices 0 to 3 and stores one "|"-joined
        /// string in HWFPGARevCombined, with the main device first. A failed open or read throws,
        /// and nothing is stored.
        /// </summary>
        public void ReadRevisionsFromRegisters(CommunicationWrapper registerWrapper, string ipAddress)
        {
            // Used only after the connection is closed, so a missing DeviceModel throws there,
            // after all the reads.
            var deviceModel = this.DataContext as DeviceModel;

            var status = registerWrapper.OpenConnection(ipAddress);

            if (status != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                throw new Exception($"Failed to open connection to {ipAddress}. Status: {status}");
            }

            string[] fpgaRevisions = new string[4];
            string[] fwRevisions = new string[4];

            // Read all fw and fpga rev
            for (ushort moduleIndex = 0; moduleIndex <= 3; moduleIndex++)
            {
                // Read Firmware Revision
                ushort fwMajor = ReadRegisterValue(registerWrapper, moduleIndex, 0x03);
                // Each value goes through ReadRegisterValue, so any failed select or read throws
                // and leaves the connection open.
                ushort fwMinor = ReadRegisterValue(registerWrapper, moduleIndex, 0x04);
                ushort fwPatch = ReadRegisterValue(registerWrapper, moduleIndex, 0x2B);
                // Blank only when major and minor both read 0xFF, whatever the patch; otherwise
                // decimal parts, so 2, 1, 5 gives "2.1.5".
                string fwRevision = (fwMajor == 0xFF && fwMinor == 0xFF) ? "" : $"{fwMajor}.{fwMinor}.{fwPatch}";

                // Read FPGA Revision
                ushort fpgaMajor = ReadRegisterValue(registerWrapper, moduleIndex, 0x07);
                ushort fpgaMinor = ReadRegisterValue(registerWrapper, moduleIndex, 0x08);
                ushort fpgaPatch = ReadRegisterValue(registerWrapper, moduleIndex, 0x09);
                // Blank only when all three parts read 0xFF.
                string fpgaRevision =(fpgaMajor == 0xFF && fpgaMinor == 0xFF && fpgaPatch == 0xFF) ? "" : $"{fpgaMajor}.{fpgaMinor}.{fpgaPatch}";

                fwRevisions [moduleIndex] = fwRevision;
                fpgaRevisions [moduleIndex] = fpgaRevision;
            }


            // Closed before the string is built, so the model code below runs with no connection
            // held.
            registerWrapper.CloseConnection();
            // Consolidate all revisions into a single string with only non-empty revisions

            var deviceinformations = new List<string>();

            // "0.0", "N/A" and blank count as no firmware revision, and "0.0.0", "N/A" and blank
            // as no FPGA revision.
            string deviceFwRevision = string.IsNullOrWhiteSpace(deviceModel.FWRev) || deviceModel.FWRev == "0.0" || deviceModel.FWRev == "N/A" ? "" : deviceModel.FWRev;
            string deviceFpgaRevision = string.IsNullOrWhiteSpace(deviceModel.FPGARev) || deviceModel.FPGARev == "0.0.0" || deviceModel.FPGARev == "N/A" ? "" : deviceModel.FPGARev;
            if (!string.IsNullOrEmpty(deviceFwRevision) || !string.IsNullOrEmpty(deviceFpgaRevision))
            {
                // Firmware first, then FPGA after a space; Trim drops the leading space when only
                // the FPGA revision exists.
                string baseDeviceInfo = (string.IsNullOrEmpty(deviceFwRevision) ? "" : deviceFwRevision) +
                                        (string.IsNullOrEmpty(deviceFpgaRevision) ? "" : " " + deviceFpgaRevision);
                deviceinformations.Add(baseDeviceInfo.Trim());
            }

            // A module with neither revision adds no entry, so entry positions in the result do
            // not follow module indices.
            for (int i = 0; i < 4; i++)
            {
                string fwRev = fwRevisions[i];
                string fpgaRev = fpgaRevisions[i];

                bool fwValid = !string.IsNullOrWhiteSpace(fwRev) && fwRev != "0.0" && fwRev != "N/A";
                bool fpgaValid = !string.IsNullOrWhiteSpace(fpgaRev) && fpgaRev != "0.0.0" && fpgaRev != "N/A";

                if (fwValid || fpgaValid)
                {
                    // Same layout as the main device entry: firmware, then a space and the FPGA
                    // revision.
                    string finalRevision = (fwValid ? fwRev : "") + (fpgaValid ? " " + fpgaRev : "");
                    deviceinformations.Add(finalRevision.Trim());
                }
            }


            // Example: main device "1.2" and "3.4.5", module 0 with firmware "2.1.5" and FPGA
            // blank, module 1 all 0xFF, gives "1.2 3.4.5|2.1.5".
            deviceModel.HWFPGARevCombined = string.Join("|", deviceinformations);

        }

        /// <summary>
        /// Indirect read: writes the register number to 0x5B at the module index, then reads the
        /// value from 0x5C at the same index. The select must come first, and either failure throws
        /// and leaves the connection for the caller to close.
        /// </summary>
        private ushort ReadRegisterValue(CommunicationWrapper registerWrapper, ushort moduleIndex, ushort register)
        {
            // register is passed by ref only because AccessRegister takes a ref; it carries the
            // register number being selected, not data to store.
            var status = registerWrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_WRITE, new RegisterInfo { index = moduleIndex, address = 0x5B }, ref register);
            if (status != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                throw new Exception($"Failed to write register {register} for module {moduleIndex}. Status: {status}");
            }

            // Read from 0x5C right after the select, at the same module index.
            RegisterInfo readInfo = new RegisterInfo { index = moduleIndex, address = 0x5C };
            ushort readResult = 0;
            status = registerWrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_READ, readInfo, ref readResult);

            if (status != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
            {
                throw new Exception($"Failed to read register {register} for module {moduleIndex}. Status: {status}");
            }

            return readResult;
        }

        
    }
}
