/*
 * Slave device view model that adds a storage view model for its device model. The add is queued
 * with BeginInvoke, so it runs on the dispatcher after the constructor returns.
 */
using HUDP.Common.Clients.Devices;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets.Statuses;
using HUDPClient.ViewModels.Clients.Devices.Common;
using System.Windows.Threading;

namespace HUDPClient.ViewModels.Clients.Devices.DPS7V
{
    public class DPS7VViewModel : SlaveDeviceViewModel<BPR_DPS_7V_Modes>
    {
        public DPS7VViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }));
        }
    }
}
