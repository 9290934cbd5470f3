/*
 * Shared state for the update wizard. EnableNext, EnableBack and EnableFinish raise a change
 * notification on every set so bound controls refresh. Next and Back start enabled, and Finish
 * starts off.
 */
using Syncfusion.Windows.Shared;

namespace IOManager
{
    public class WizardInfo : NotificationObject
    {
        private bool _enableNext = true;
        public bool EnableNext
        {
            get { return this._enableNext; }
            set
            {
                this._enableNext = value;
                RaisePropertyChanged("EnableNext");
            }
        }

        private bool _enableBack = true;
        public bool EnableBack
        {
            get { return this._enableBack; }
            set
            {
                this._enableBack = value;
                RaisePropertyChanged("EnableBack");
            }
        }

        private bool _enableFinish;
        public bool EnableFinish
        {
            get { return this._enableFinish; }
            set
            {
                this._enableFinish = value;
                RaisePropertyChanged("EnableFinish");
            }
        }

        /// <summary>
        /// These plain fields raise no change notification when written.
        /// </summary>
        public MaintenanceParams MaintenanceParams;
        public DeviceModel device;
        public bool UpdateSuccessful;
        public bool IsRunning;
        public bool IsFPGA;
    }
}
