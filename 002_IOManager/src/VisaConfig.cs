/*
 * Holds the VISA resource name and raises PropertyChanged on each change.
 */
using Syncfusion.Windows.Shared;

namespace IOManager
{
    public class VisaConfig : NotificationObject
    {
        public string ResourceName { get => _ResourceName; set { _ResourceName = value; RaisePropertyChanged("ResourceName"); } }

        private string _ResourceName = "";
    }
}
