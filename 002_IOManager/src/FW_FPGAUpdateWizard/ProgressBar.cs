/*
 * Holds a progress value and status text for a wizard's progress display, raising property-change
 * notifications so bound views refresh; callers add increments with UpdateProgress and clear both
 * with ResetProgress.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace IOManager.FW_FPGAUpdateWizard
{
    public class ProgressBar : NotificationObject, IProgressDialog
    {
        private string _progressStatus = "";
        private int _progressValue;

        public string ProgressStatus
        {
            get
            { return _progressStatus; }
            set
            {
                _progressStatus = value;
                RaisePropertyChanged("ProgressStatus");
            }
        }

        public int ProgressValue { get { return _progressValue; } set { _progressValue = value; RaisePropertyChanged("ProgressValue"); } }



        [AddToLog]
        public void UpdateProgress(int value, string status = "")
        {
            // Increments accumulate rather than replace, so two calls with 25 give 50.
            ProgressValue += value;
            // An empty status keeps the previous text, advancing only the value.
            if (status != "")
            {
                ProgressStatus = status;
            }
        }//#UpdateProgress

        [AddToLog]
        public void ResetProgress()
        {
            // Assigning through the properties raises notifications for both fields.
            ProgressValue = 0;
            ProgressStatus = "";
        }
    }//class
}
