/*
 * Code-behind for the SKG device view that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HUDPClient.Views.Devices.SKG
{
    public partial class SKGView
    {
        public SKGView()
        {
            InitializeComponent();
        }
    }
}
