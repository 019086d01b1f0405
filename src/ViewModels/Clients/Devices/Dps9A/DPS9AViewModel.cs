/*
 * View model for the Dps9A device type, built by DeviceViewModel.CreateDeviceViewModel; it adds
 * one storage component on top of SlaveDeviceViewModel closed over BPR_DPS_9A_Modes.
 */
using System;
using OxyPlot;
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
using HUDPClient.ViewModels.Plots;
using OxyPlot.Axes;
using OxyPlot.Series;
using HUDP.Common.Packets.Devices.BPR_2T;
using StorageViewModel = HUDPClient.ViewModels.Clients.Devices.Common.StorageViewModel;
using System.Collections.Concurrent;
using System.Timers;
using Timer = System.Timers.Timer;

namespace HUDPClient.ViewModels.Clients.Devices.Dps9A
{
    public class DPS9AViewModel : SlaveDeviceViewModel<BPR_DPS_9A_Modes>
    {

        public DPS9AViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            // The add is queued on the dispatcher, so Components stays empty until the UI thread
            // runs it after the constructor returns.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }), null);
        }


    }
}
