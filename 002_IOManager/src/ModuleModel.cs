/*
 * Bindable description of a module: its name, PID, part number, VID, two connection types and
 * child modules. Modules holds further ModuleModel objects, so instances can form a tree. Each
 * setter raises PropertyChanged with a literal name that must stay equal to the property name for
 * bindings to see the change.
 */
using Syncfusion.Windows.Shared;
using System.Collections.ObjectModel;

namespace IOManager
{
    public class ModuleModel : NotificationObject
    {
        public string Name { get => _name; set { _name = value; RaisePropertyChanged("Name"); } }
        public string PID { get => _PID; set { _PID = value; RaisePropertyChanged("PID"); } }
        public string PNB { get => _PNB; set { _PNB = value; RaisePropertyChanged("PNB"); } }
        public string VID { get => _VID; set { _VID = value; RaisePropertyChanged("VID"); } }

        public ModuleDictionary.connType connType { get => _connType; set { _connType = value; RaisePropertyChanged("connType"); } }

        public ModuleDictionary.connType HWConnType { get => _hwConnType; set { _hwConnType = value; RaisePropertyChanged("HWConnType"); } }

        public ObservableCollection<ModuleModel> Modules { get => _modules; set { _modules = value; RaisePropertyChanged("Modules"); } }

        private string _name;
        private string _PID;
        private string _PNB;
        private string _VID;
        private ModuleDictionary.connType _connType;
        private ModuleDictionary.connType _hwConnType;
        private ObservableCollection<ModuleModel> _modules;
    }
}
