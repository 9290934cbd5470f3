// Stand-in for the vendor's window and message-box framework: a plain WPF window with a theme
// background, and message boxes shown through System.Windows.MessageBox.
using System.Windows;
using System.Windows.Media;

namespace ML.MLThemes
{
    public enum Themes
    {
        LightBlue,
        PUSH,
        Office365,
        Dark
    }
}

namespace ML
{
    public enum MessageBoxImage
    {
        Error,
        Warning,
        Information
    }

    public enum MessageBoxType
    {
        Error
    }

    /// <summary>
    /// Only named by 'using static'; it holds nothing the program calls.
    /// </summary>
    public static class Win32
    {
    }

    public class MLChromelessWindow : Window
    {
        bool showMinimiseButton = true;
        bool showMaximiseButton = true;

        public bool ShowMinimiseButton
        {
            get { return showMinimiseButton; }
            set { showMinimiseButton = value; UpdateResizeMode(); }
        }

        public bool ShowMaximiseButton
        {
            get { return showMaximiseButton; }
            set { showMaximiseButton = value; UpdateResizeMode(); }
        }

        /// <summary>
        /// Applies the theme as the window's background and text colours.
        /// </summary>
        public void ChangeVisual(MLThemes.Themes theme)
        {
            switch (theme)
            {
                case MLThemes.Themes.Dark:
                    Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30));
                    Foreground = Brushes.White;
                    break;
                case MLThemes.Themes.LightBlue:
                    Background = new SolidColorBrush(Color.FromRgb(0xE3, 0xEF, 0xFA));
                    Foreground = Brushes.Black;
                    break;
                default:
                    Background = Brushes.White;
                    Foreground = Brushes.Black;
                    break;
            }
        }

        void UpdateResizeMode()
        {
            if (!showMaximiseButton)
                ResizeMode = showMinimiseButton ? ResizeMode.CanMinimize : ResizeMode.NoResize;
        }
    }

    public static class MLMsgBox
    {
        public static MessageBoxResult Show(string title, string text, MessageBoxButton button)
        {
            return MessageBox.Show(text, title, button);
        }

        public static MessageBoxResult Show(string title, string text, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(text, title, button, ToWpf(image));
        }

        public static MessageBoxResult Show(string text, MessageBoxType type)
        {
            return MessageBox.Show(text, type.ToString(), MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        static System.Windows.MessageBoxImage ToWpf(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return System.Windows.MessageBoxImage.Error;
                case MessageBoxImage.Warning:
                    return System.Windows.MessageBoxImage.Warning;
                default:
                    return System.Windows.MessageBoxImage.Information;
            }
        }
    }
}
