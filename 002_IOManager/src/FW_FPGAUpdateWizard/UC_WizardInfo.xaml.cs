/*
 * A wizard page that gives connection guidance before an update and asks the user to tick a
 * confirmation box. SetFPGAInfo rewrites the title, connection text and checkbox caption for an
 * FPGA update. SetSIAFWInfo changes only the connection text. Proceed reports whether the box is
 * ticked. CheckBlockers scans WMI antivirus and firewall entries for a set status bit.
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
    /// Interaction logic for UC_WizardInfo.xaml
    /// </summary>
    public partial class UC_WizardInfo : UserControl, IWizardPage
    {
        [AddToLog]
        public UC_WizardInfo()
        {
            InitializeComponent();
        }
        [AddToLog]
        public void SetFPGAInfo()
        {
            tb_Title.Text = "You are about to update your device's FPGA revision.";
            tb_ConnectionInfo.Text = "  FPGA Update is done using an Ethernet connection. Make sure the device is connected before you continue.";
            chk_confirmation.Content = "I have read and ensured FPGA update conditions are met";
        }
        [AddToLog]
        public void SetSIAFWInfo()
        {
            // The title and caption are left untouched, so calling this after SetFPGAInfo keeps
            // the FPGA title alongside the firmware connection text.
            tb_ConnectionInfo.Text = "   FW Update is done using a USB and Ethernet connection. Make sure the device is connected before you continue.";
        }
        [AddToLog]
        public bool Proceed()
        {
            // Comparing with true turns a null (indeterminate) IsChecked into false.
            return chk_confirmation.IsChecked == true;
        }
        [AddToLog]
        bool CheckBlockers()
        {
            string wmipathstr = @"\\" + Environment.MachineName + @"\root\SecurityCenter2";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM AntiVirusProduct");
            foreach (ManagementObject managementObject in searcher.Get())
            {
                UInt32 state = (UInt32)managementObject["productState"];
                // Checks bit 12 (mask 4096) of each antivirus entry and returns false on the first
                // match. Entries are read in WMI enumeration order, and firewall entries are only
                // queried if none matches.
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
