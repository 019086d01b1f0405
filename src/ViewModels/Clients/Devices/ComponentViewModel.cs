/*
 * Base for view models that represent one part of a device; it holds the owning DeviceViewModel
 * and captures the application dispatcher when each instance is created.
 */
#region

using System.Windows;
using System.Windows.Threading;
using HUDPClient.Helpers;

#endregion

namespace HUDPClient.ViewModels.Clients.Devices
{
    public abstract class ComponentViewModel : NotifyPropertyChanged
    {
        public DeviceViewModel UnderlyingDevice { get; }
        protected readonly Dispatcher Dispatcher = Application.Current.Dispatcher;

        protected ComponentViewModel(DeviceViewModel underlyingDevice)
        {
            UnderlyingDevice = underlyingDevice;
        }
    }
}
