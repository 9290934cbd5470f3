/*
 * Holds the VID, PID and instance used to address an interconnect device, raising PropertyChanged
 * on every set so that bound views update.
 */
using Syncfusion.Windows.Shared;

namespace IOManager
{
    public class InterconnectConfig : NotificationObject
    {
        public string VID { get => _vid; set { _vid = value; RaisePropertyChanged("VID"); } }
        public string PID { get => _pid; set { _pid = value; RaisePropertyChanged("PID"); } }
        public ushort Instance { get => _instance; set { _instance = value; RaisePropertyChanged("Instance"); } }
        private string _vid = "";
        private string _pid = "";
        private ushort _instance;
    }
}
