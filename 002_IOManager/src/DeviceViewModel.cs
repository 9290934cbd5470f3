namespace IOManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Syncfusion.Windows.Shared;

    /// <summary>
    /// ViewModel Class for Managing Devices.
    /// </summary>
    public class DeviceViewModel : NotificationObject
    {
        /// <summary>
        /// Backing variable for Instrument COunt.
        /// </summary>
        private int _instrumentCount;
        /// <summary>
        /// Backing Variable for Custom Devices
        /// </summary>
        private bool _allowCustomeDevices;
        /// <summary>
        /// Backing Variable for Solutions
        /// </summary>
        private bool _allowCustomeSolutions;
        /// <summary>
        /// Backing Variable for Devices
        /// </summary>
        private ObservableCollection<DeviceModel> _devices;
        /// <summary>
        /// Backing Variable for Temp Devices
        /// </summary>
        private ObservableCollection<DeviceModel> _temp;

        /// <summary>
        /// Gets or sets InstrumentCount.
        /// Property to Set Instrument Count
        /// </summary>
        public int InstrumentCount
        {
            get { return _instrumentCount; }
            set
            {
                // The event is raised only when the count actually changes, unlike the other
                // setters, which raise it on every assignment.
                if (_instrumentCount != value)
                {
                    _instrumentCount = value;
                    this.RaisePropertyChanged("InstrumentCount");
                }
            }
        }

        public bool AllowCustomDevices
        {
            get { return _allowCustomeDevices; }
            set
            {
                _allowCustomeDevices = value;
                this.RaisePropertyChanged("AllowCustomDevices");
            }
        }

        public bool AllowCustomeSolutions
        {
            get { return _allowCustomeSolutions; }
            set
            {
                _allowCustomeSolutions = value;
                this.RaisePropertyChanged("AllowCustomeSolutions");
            }
        }

        /// <summary>
        /// Gets or sets Devices.
        /// Property to Set Devices
        /// </summary>
        public ObservableCollection<DeviceModel> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                this.RaisePropertyChanged("Devices");
            }
        }

        /// <summary>
        /// Gets or sets Temp.
        /// Property to Set Temp Devices
        /// </summary>
        public ObservableCollection<DeviceModel> Temp
        {
            get { return _temp; }
            set
            {
                _temp = value;
                this.RaisePropertyChanged("Temp");
            }
        }

        bool busy;
        public bool Busy
        {
            get
            {
                return busy;
            }

            set
            {
                busy = value;
                this.RaisePropertyChanged("Busy");
            }
        }

        [AddToLog]
        public void RemoveAutoDetectedDevices(bool usbDevices, bool ethernetDevices, bool serialDevice)
        {
            // Only one connection type is cleared per call, chosen in order USB, then Ethernet,
            // then serial; with all three flags false, auto-detected VISA devices are removed
            // instead. Manually configured devices are never removed.
            var query = this.Devices.Where(x => x.IsAutoDetected && (usbDevices ? x is USBModel : ethernetDevices ? x is EthernetModel : (serialDevice ? x is SerialModel : x is VisaModel))).ToList();
            // The matches are copied into a list first because removing from Devices while
            // enumerating the live query would throw.
            for (int i = 0; i < query.Count; i++)
            {
                this.Devices.Remove(query[i]);
            }
        }

        /// <summary>
        /// Add Detected Model to Model Collection, replacing a matching manually configured model if one exists.
        /// </summary>
        /// <param name="detectedModel">detected Model</param>
        /// <returns>Always returns -1</returns>
        [AddToLog]
        public int AddDetectedModel(DeviceModel detectedModel)
        {
            // Only a manually configured Ethernet entry with the same IP is replaced; every other
            // detected model is appended, so repeated detection of one device adds duplicates.
            var exist = this.Devices.Where(x => !x.IsAutoDetected && x is EthernetModel && x.EthernetSettings.IP == detectedModel.EthernetSettings.IP).FirstOrDefault();
            if (exist != null)
            {
                // Assigning by index keeps the replaced device at its place in the list and raises
                // a single Replace notification instead of Remove plus Add.
                this.Devices[this.Devices.IndexOf(exist)] = detectedModel;
            }
            else
            {
                this.Devices.Add(detectedModel);
            }
            // The return value carries no information; callers should not use it as an index.
            return -1;
        }

        [AddToLog]
        public int AddDetectedModelUsb(DeviceModel detectedModel)
        {
            // VID and PID are compared as hex numbers, so "0x1AB" and "01ab" match; a value that
            // is not valid hex or exceeds 0xFFFF throws here. Port must match exactly.
            var exist = this.Devices.Where(x => !x.IsAutoDetected && x is USBModel &&
                Convert.ToUInt16(x.UsbConfig.VID, 16) == Convert.ToUInt16(detectedModel.UsbConfig.VID, 16) &&
                Convert.ToUInt16(x.UsbConfig.PID, 16) == Convert.ToUInt16(detectedModel.UsbConfig.PID, 16) &&
                x.UsbConfig.Port==detectedModel.UsbConfig.Port).FirstOrDefault();
            if (exist != null)
            {
                this.Devices[this.Devices.IndexOf(exist)] = detectedModel;
            }
            else
            {
                this.Devices.Add(detectedModel);
            }
            return -1;
        }
    }
}
