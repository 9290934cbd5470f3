// Stand-in for the Syncfusion.Windows.Controls input and notification controls: plain WPF text boxes
// and a busy indicator with the members the program uses.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls
{
    public enum MaskType
    {
        None,
        RegEx
    }

    /// <summary>
    /// A text box whose Value follows its text; with MaskType RegEx, HasError tells whether the
    /// whole Value fails to match Mask.
    /// </summary>
    public class SfMaskedEdit : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(SfMaskedEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfMaskedEdit)d).ShowValue()));

        bool syncing;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Mask { get; set; }

        public MaskType MaskType { get; set; }

        public bool HasError => MaskType == MaskType.RegEx && !Regex.IsMatch(Value?.ToString() ?? "", "^(?:" + Mask + ")$");

        void ShowValue()
        {
            if (syncing)
                return;
            syncing = true;
            Text = Value?.ToString() ?? "";
            syncing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing)
                return;
            syncing = true;
            Value = Text;
            syncing = false;
        }
    }

    public class SfTextBoxExt : TextBox
    {
    }

    /// <summary>
    /// Shows an indeterminate progress bar while IsBusy is true.
    /// </summary>
    public class SfBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator),
            new PropertyMetadata(false, (d, e) => ((SfBusyIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public SfBusyIndicator()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Content = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
