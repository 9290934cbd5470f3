// Stand-in for Syncfusion's NotificationObject: a base class that raises PropertyChanged. It needs no
// WPF, so the tests compile this file too.
using System.ComponentModel;

namespace Syncfusion.Windows.Shared
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
