/*
 * The constructor only loads the view's XAML markup through InitializeComponent.
 */
namespace HUDPClient.Views.Devices.BPR
{
    public partial class BPRStatusView
    {
        public BPRStatusView()
        {
            InitializeComponent();
        }
    }
}
