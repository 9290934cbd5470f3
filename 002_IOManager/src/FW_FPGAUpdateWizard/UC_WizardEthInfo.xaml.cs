/*
 * A wizard page that shows pre-update guidance and a confirmation checkbox. The wizard calls
 * SetFPGAInfo or SetSIAFWInfo to fill in the text, then uses Proceed to decide whether it may move
 * on. CheckBlockers separately asks WMI about antivirus and firewall products on this machine.
 */
using ML;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using static ML.Win32;

namespace IOManager.FW_FPGAUpdateWizard
{
    /// <summary>
    /// Interaction logic for UC_WizardEthInfo.xaml
    /// </summary>
    public partial class UC_WizardEthInfo : UserControl, IWizardPage
    {
        [AddToLog]
        public UC_WizardEthInfo()
        {
            InitializeComponent();
        }
        [AddToLog]
        public void SetFPGAInfo()
        {
            tb_Title.Text = "Firmware Update Advisory";
            tb_ConnectionInfo.Text = "   The device is securely connected using an Ethernet cable.";
            chk_confirmation.Content = "I have read and ensured FW update conditions are met";
        }
        [AddToLog]
        public void SetSIAFWInfo()
        {
            // Only the connection text is replaced here, so the title and checkbox caption keep
            // whatever they held before, including text left by an earlier SetFPGAInfo call.
            tb_ConnectionInfo.Text = "   FW Update is done using a USB and Ethernet connection. Make sure the device is connected before you continue.";
        }
        [AddToLog]
        public bool Proceed()
        {
            // IsChecked is a nullable bool, so an unset or indeterminate checkbox counts as not
            // confirmed.
            return chk_confirmation.IsChecked == true;
        }
        [AddToLog]
        bool CheckBlockers()
        {
            // The query goes to the SecurityCenter2 namespace on the local machine, addressed by
            // its own name.
            string wmipathstr = @"\\" + Environment.MachineName + @"\root\SecurityCenter2";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM AntiVirusProduct");
            foreach (ManagementObject managementObject in searcher.Get())
            {
                UInt32 state = (UInt32)managementObject["productState"];
                // Returns false as soon as any product has bit 12 (value 4096) set in
                // productState: 0x1010 stops the check, 0x0010 lets it continue. The unboxing cast
                // expects productState to hold a UInt32.
                if ((state & (1 << 12)) != (0))
                {
                    return false;
                }
            }

            searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM FireWallProduct");
            foreach (ManagementObject managementObject in searcher.Get())
            {
                UInt32 state = (UInt32)managementObject["productState"];
                if ((state & (1 << 12)) != (0))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
