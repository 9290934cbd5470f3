/*
 * Hosts the firmware or FPGA update wizard for an Ethernet device and shares a single WizardInfo
 * object between the window and its process page. The constructor fills WizardInfo from the device
 * and the FPGA flag, hands it to wizard_process, and picks which info text the first page shows.
 * On each page change the current page's Proceed decides whether navigation goes ahead, and the
 * Next and Back flags are then reset for the new page. Closing the window is blocked while the
 * update runs. FWUpdateException turns an update step number into a user-facing message.
 */
using ML;
using ML.MLThemes;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace IOManager
{
    /// <summary>
    /// Interaction logic for FirmwareEthUpdateWizard.xaml
    /// </summary>
    public partial class FirmwareEthUpdateWizard : MLChromelessWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for WizardInfo; the setter raises PropertyChanged so bindings pick up a
        /// replaced object.
        /// </summary>
        private WizardInfo _wizardInfo;
        public event PropertyChangedEventHandler PropertyChanged;

        [AddToLog]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public WizardInfo WizardInfo
        {
            get { return _wizardInfo; }
            set
            {
                _wizardInfo = value;
                NotifyPropertyChanged("WizardInfo");
            }
        }

        [AddToLog]
        public FirmwareEthUpdateWizard(DeviceModel device, bool isFPGA)
        {
            InitializeComponent();
            // The window is its own binding source, so XAML bindings resolve against the
            // WizardInfo property.
            DataContext = this;
            ChangeVisual(Themes.Office365);
            // The update starts with EnableNext on and UpdateSuccessful off; MaintenanceParams
            // takes the device's Ethernet IP and sets isEthernet to false.
            WizardInfo = new WizardInfo
            {
                MaintenanceParams = new MaintenanceParams { isEthernet = false, IP = device.EthernetSettings.IP },
                EnableNext = true,
                UpdateSuccessful = false,
                IsFPGA = isFPGA,
                device = device
            };
            // wizard_process gets the same object, so changes it makes, such as IsRunning, are
            // visible to this window.
            wizard_process.wizardInfo = WizardInfo;

            // FPGA mode always uses the FPGA info text; a firmware update changes the info text
            // only for the "Special_Instruments" family and otherwise keeps the page's default.
            if (isFPGA)
            {
                wizard_info.SetFPGAInfo();
            }
            else
            {
                if (WizardInfo.device.Family == "Special_Instruments")
                    wizard_info.SetSIAFWInfo();
            }
        }


        [AddToLog]
        private void Wizard_SelectedPageChanging(object sender, WizardPageSelectionChangeEventArgs e)
        {
            if (wizard.SelectedWizardPage != null)
            {
                // Leaving a page needs that page's Proceed to return true; a false result cancels
                // the move.
                e.Cancel = !((wizard.SelectedWizardPage.Content as IWizardPage).Proceed());
            }
            if (e.Cancel == false)
            {
                // Next is enabled only when arriving on the Ethernet info page, and Back only on
                // the process page; every other page turns both off.
                WizardInfo.EnableNext = e.NewPage.Content is FW_FPGAUpdateWizard.UC_WizardEthInfo;
                WizardInfo.EnableBack = e.NewPage.Content is FW_FPGAUpdateWizard.UC_WizardProcess;
            }
        }

        [AddToLog]
        private void MLChromelessWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close while IsRunning is true keeps the window open so a firmware
            // download in progress is not cut off.
            if(WizardInfo.IsRunning)
            {
                MLMsgBox.Show("Please wait while the device finishes downloading firmware.", MessageBoxType.Error);
                e.Cancel = true;
            }
        }
    }

    public class FWUpdateException : Exception
    {
        public string ErrorMessage
        {
            get;
            set;
        }

        [AddToLog]
        public FWUpdateException(int stepNumber)
        {
            // Step numbers 0 through 4 each map to a message; any other number leaves ErrorMessage
            // null.
            switch (stepNumber)
            {
                case 0:
                    ErrorMessage = "An error occured while connecting to the device. The update process could not be started.";
                    break;
                case 1:
                    ErrorMessage = "An error occured while loading your Firmware file. Please close the wizard and try again.";
                    break;
                case 2:
                    ErrorMessage = "The Device's flash could not be erased.Please reboot device and try again.";
                    break;
                case 3:
                    ErrorMessage = "Fatal Error: Something went wrong and flash programming could not be completed. Please Contact manufacturer for more information.";
                    break;
                case 4:
                    ErrorMessage = "Fatal Error: Flash content could not be verified. Contact manufacturer for more information.";
                    break;
            }
        }
    }
}
