using System.Windows.Controls;

namespace HUDPClient.Views.Devices.Common
{
    /// <summary>
    /// Interaction logic for LedPanelView.xaml
    /// </summary>
    public partial class LedPanelView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout.
        /// </summary>
        public LedPanelView()
        {
            InitializeComponent();
        }
    }
}
