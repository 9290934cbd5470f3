/*
 * Code-behind for a firmware or FPGA update wizard window that binds to itself and shares one
 * WizardInfo object with its process page. The constructor builds that WizardInfo from the given
 * device, taking the IP from its Ethernet settings, and hands it to wizard_process. It then picks
 * what the wizard_info page shows: FPGA info when isFPGA is set, otherwise SIA firmware info for
 * the Special_Instruments family. A page change is cancelled when the current page's Proceed
 * returns false, and the window refuses to close while WizardInfo.IsRunning is true.
 */
using ML;
using System.ComponentModel;
using System.Windows;
using System.Windows.Ink;
using Syncfusion.Windows.Tools.Controls;
using IOManager.FW_FPGAUpdateWizard;

namespace IOManager
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateWizard.xaml
    /// </summary>
    public partial class FirmwareUpdateWizard : MLChromelessWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [AddToLog]
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private WizardInfo _wizardInfo;

        public WizardInfo WizardInfo
        {
            get { return this._wizardInfo; }
            set
            {
                this._wizardInfo = value;
                NotifyPropertyChanged("WizardInfo");
            }
        }

        [AddToLog]
        public FirmwareUpdateWizard(DeviceModel device, bool isFPGA)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.ChangeVisual(ML.MLThemes.Themes.PUSH);
            //setup wizardInfo
            WizardInfo = new WizardInfo()
            {
                MaintenanceParams = new MaintenanceParams()
                {
                    isEthernet = false,
                    IP = device.EthernetSettings.IP
                },
                EnableNext = true,
                UpdateSuccessful = false,
                IsFPGA = isFPGA,
                device = device
            };
            // Must follow the WizardInfo assignment so the process page receives the same instance
            // the window binds to.
            wizard_process.wizardInfo = WizardInfo;
            if (isFPGA)
            {
                wizard_info.SetFPGAInfo();
            }
            else if (this.WizardInfo.device.Family == "Special_Instruments")
            {
                wizard_info.SetSIAFWInfo();
            }
        }

        [AddToLog]
        private void Wizard_SelectedPageChanging(object sender, WizardPageSelectionChangeEventArgs e)
        {
            if (wizard.SelectedWizardPage != null)
            {
                e.Cancel = !((wizard.SelectedWizardPage.Content as IWizardPage).Proceed());
            }

            if (!e.Cancel)
            {
                // Next is enabled only on the info page and Back only on the process page, so on
                // any other page both are turned off.
                this.WizardInfo.EnableNext = (e.NewPage.Content is UC_WizardInfo);
                this.WizardInfo.EnableBack = (e.NewPage.Content is UC_WizardProcess);
            }
        }

        [AddToLog]
        private void MLChromelessWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.WizardInfo.IsRunning)
            {
                MLMsgBox.Show("Please wait while the device finishes downloading firmware.", MessageBoxType.Error);
                e.Cancel = true;
            }
        }
    }

}
