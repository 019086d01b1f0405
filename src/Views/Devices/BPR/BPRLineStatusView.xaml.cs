/*
 * The constructor only loads the view's XAML markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace HUDPClient.Views.Devices.BPR
{
    public partial class BPRLineStatusView
    {
        public BPRLineStatusView()
        {
            InitializeComponent();
        }
    }
}
