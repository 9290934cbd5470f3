using System.Windows.Controls;

namespace IOManager
{
    /// <summary>
    /// The About view: the program's name and version.
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
