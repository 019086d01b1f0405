/*
 * Code-behind for a stand view that only loads its XAML content and adds no behaviour of its own.
 */
using HUDP.Common.Packets;
using HUDP.Common.Packets.DateTime;
using HUDP.Common.Packets.Devices;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDP.Common.Packets.Statuses;

namespace HUDPClient.Views.Stands {
    /// <summary>
    /// Interaction logic for SKG_1_Stand_View.xaml
    /// </summary>
    public partial class SKG_1_Stand_View {
        public SKG_1_Stand_View() {
            InitializeComponent();
        }
    }
}
