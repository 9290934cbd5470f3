using System.Windows;
using System.Windows.Controls;

namespace IOManager
{
    /// <summary>
    /// Interaction logic for elxview.xaml
    /// </summary>
    public partial class ElxView : UserControl
    {
        /// <summary>
        /// Builds the elements declared in elxview.xaml, which holds no content.
        /// </summary>
        public ElxView()
        {
            InitializeComponent();
        }
    }   
}
