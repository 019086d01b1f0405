/*
 * View model for the StorageDevice type, chosen by DeviceViewModel.CreateDeviceViewModel; it
 * extends the base view model with one storage component.
 */
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Statuses;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;
using StorageViewModel = HUDPClient.ViewModels.Clients.Devices.Common.StorageViewModel;

namespace HUDPClient.ViewModels.Clients.Devices.StorageDevice
{
    public class StorageDeviceViewModel : DeviceViewModel
    {
        public StorageDeviceViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            // The storage component is added on the UI thread after the constructor returns.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }), null);
        }
    }
}
