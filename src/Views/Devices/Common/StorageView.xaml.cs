/*
 * Code-behind for the storage view; its constructor only loads the XAML markup through
 * InitializeComponent and adds no other logic.
 */
using System.Collections.Concurrent;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;
using UnitsNet;

namespace HUDPClient.Views.Devices.Common
{
    /// <summary>
    ///     Interaction logic for StorageView.xaml
    /// </summary>
    public partial class StorageView
    {
        public StorageView()
        {
            InitializeComponent();
        }
    }
}
