using System.Windows.Controls;

namespace HUDPClient.Views.Devices.Common
{
    /// <summary>
    /// Interaction logic for DeviceInfoView.xaml
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout.
        /// </summary>
        public DeviceInfoView()
        {
            InitializeComponent();
        }
    }
}
