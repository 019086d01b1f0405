/*
 * Code-behind for the DPS9A device view that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HUDPClient.Views.Devices.DPS9A
{
    public partial class DPS9AView
    {
        public DPS9AView()
        {
            InitializeComponent();
        }
    }
}
