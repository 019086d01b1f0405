/*
 * Base control for device views that follow the asynchronous packets of one DeviceViewModel. When
 * a device view model becomes the DataContext, the control moves its packet subscription to it and
 * routes each packet to the overridable Device_AsyncPacketReceived, which does nothing here. It
 * also holds a plot view model and builds string keys for plot data sources.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Clients;
using HUDP.Common.Packets;
using HUDP.Packets;
using HUDPClient.ViewModels.Clients.Devices;
using HUDPClient.ViewModels.Plots;

namespace HUDPClient.Views.Devices.SKG
{
    public class PlotView : UserControl, INotifyPropertyChanged
    {
        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();

        protected DeviceViewModel Device;

        public PlotView()
        {
            DataContextChanged += PlotView_DataContextChanged;
        }

        void PlotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var deviceModel = DataContext as DeviceViewModel;
            // A DataContext that is not a DeviceViewModel, including null, leaves the current
            // device and subscription unchanged.
            if (deviceModel != null)
            {
                if (Device != null)
                    Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
                Device = deviceModel;
                OnDeviceAttached();
            }
        }

        void OnDeviceAttached()
        {
            // Если возникает экземпляр представления, то открывается окно,
            // а это окно может открыть только одно представление.
            Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            // Removing first means that attaching the same device again still leaves exactly one
            // handler.
            Device.AsyncPacketReceived += Device_AsyncPacketReceived;
        }

        protected virtual void Device_AsyncPacketReceived(object sender, Packet packet)
        {
        }

        protected string GetDataSourceId(Type packetType, byte channel = 0, byte dataSet = 0)
        {
            // Unit and command come from the packet type through the helper, so all sources for
            // one packet type differ only by channel and data set.
            return GetDataSourceId(((HUDPHelper) Helper.Instance).GetPacketUnit(packetType), ((HUDPHelper) Helper.Instance).GetPacketCommand(packetType),
                channel, dataSet);
        }

        protected string GetDataSourceId(byte unit, byte command, byte channel, byte dataSet)
        {
            // Example: unit 3, command 7, channel 1 and data set 0 give "3_7_1_0".
            return $"{unit}_{command}_{channel}_{dataSet}";
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
