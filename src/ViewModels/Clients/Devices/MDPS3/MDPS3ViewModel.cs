/*
 * View model for the Mdps3 device type, chosen by DeviceViewModel.CreateDeviceViewModel; it adds a
 * storage component to SlaveDeviceViewModel closed over BPR_MDPS_3_Modes.
 */
using System;
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Statuses;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDPClient.ViewModels.Clients.Devices.StorageDevice;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDPClient.Properties;
using StorageViewModel = HUDPClient.ViewModels.Clients.Devices.Common.StorageViewModel;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace HUDPClient.ViewModels.Clients.Devices.MDPS3
{
    public class MDPS3ViewModel : SlaveDeviceViewModel<BPR_MDPS_3_Modes>
    {
        public MDPS3ViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            // Queued on the dispatcher, so the component appears only after the constructor has
            // returned.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }), null);
        }
    }
}
