/*
 * The application's main window. The constructor loads the XAML, applies the LightBlue theme
 * through ChangeVisual and opens maximized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Newtonsoft.Json;
using ML;
using ML.MLThemes;

using Syncfusion.Windows.Shared;

using System.Net.NetworkInformation;
using System.Reflection;
using System.Management;
using System.IO.Compression;
using System.Windows.Threading;

namespace IOManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    ///
    public partial class MainWindow : MLChromelessWindow
    {
        /// <summary>
        /// Reads the executing assembly's version on every access and returns Version.ToString()'s
        /// dotted numeric form.
        /// </summary>
        public static string VersionAndRevision => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        
        [AddToLog]
        public MainWindow()
        {
            InitializeComponent();
            ChangeVisual(Themes.LightBlue);
            WindowState = WindowState.Maximized;

        }
    }
}
