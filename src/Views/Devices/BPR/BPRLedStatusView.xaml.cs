/*
 * The constructor only loads the view's XAML markup through InitializeComponent.
 */
using HUDPClient.Helpers;

namespace HUDPClient.Views.Devices.BPR
{
    public partial class BPRLedStatusView
    {
        public BPRLedStatusView()
        {
            InitializeComponent();
        }
    }
}
