/*
 * View model for the Skg2TU device type, chosen by DeviceViewModel.CreateDeviceViewModel; it adds
 * a storage component to SlaveDeviceViewModel closed over BPR_SKG_Modes.
 */
using System;
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Statuses;
using HUDPClient.Helpers;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDPClient.ViewModels.Clients.Devices.StorageDevice;
using HUDP.Common.Packets.Devices.BPR_2T;
using StorageViewModel = HUDPClient.ViewModels.Clients.Devices.Common.StorageViewModel;

namespace HUDPClient.ViewModels.Clients.Devices.SKG
{
    public class SKGViewModel : SlaveDeviceViewModel<BPR_SKG_Modes>
    {
        public SKGViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            // The add runs later on the UI thread, so Components is empty right after
            // construction.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }), null);
        }
    }
}
