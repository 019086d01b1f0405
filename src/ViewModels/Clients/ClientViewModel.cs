/*
 * Wraps a protocol client model for WPF binding. It forwards the model's events and turns its
 * state and scanning changes into property-change notifications. It also keeps an address-ordered
 * collection of device view models in step with the model's connect and disconnect events. The
 * constructor subscribes to the model and captures the application dispatcher, so collection edits
 * made from model callbacks run on the UI thread. Send and Scan calls pass straight through to the
 * model, and the async scans only move that work onto a task.
 */
#region

using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Packets;
using HUDP.Decoding;
using HUDP.Packets.Helper;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

#endregion

namespace HUDPClient.ViewModels.Clients
{
    public class ClientViewModel : NotifyPropertyChanged
    {
        public delegate void DeviceViewModelConnectedEventHandler(object sender, DeviceViewModel device);


        /// <summary>
        /// Shared with subclasses, which cast it to their concrete client type to reach
        /// transport-specific members.
        /// </summary>
        protected Client Model;
        protected Dispatcher Dispatcher;
        private DeviceViewModel _mainDevice;

        public ClientStates State => Model.State;

        public DeviceViewModel MainDevice
        {
            get => _mainDevice;
            protected set
            {
                _mainDevice = value;
                RaisePropertyChanged(nameof(MainDevice));
            }
        }

        public ObservableCollection<DeviceViewModel> Devices { get; } = new ObservableCollection<DeviceViewModel>();
        public ClientStatisticsViewModel Statistics { get; }

        public bool IsScanning => Model.IsScanning;

        /// <summary>
        /// These events have no storage of their own. Add and remove go straight to the model, so
        /// the model holds and raises the handlers, and removing a handler here detaches it from
        /// the model.
        /// </summary>
        public event Client.StateChangedEventHandler StateChanged
        {
            add => Model.StateChanged += value;
            remove => Model.StateChanged -= value;
        }

        public event Client.PacketReceivedEventHandler PacketReceived
        {
            add => Model.PacketReceived += value;
            remove => Model.PacketReceived -= value;
        }

        public event Client.PacketReceivedEventHandler AsyncPacketReceived
        {
            add => Model.AsyncPacketReceived += value;
            remove => Model.AsyncPacketReceived -= value;
        }

        public event Client.PacketReceivedEventHandler UnhandledPacketReceived
        {
            add => Model.UnhandledPacketReceived += value;
            remove => Model.UnhandledPacketReceived -= value;
        }

        public event Client.BytesReceivedEventHandler BytesReceived
        {
            add => Model.BytesReceived += value;
            remove => Model.BytesReceived -= value;
        }

        public event Client.PacketSendedEventHandler PacketSended
        {
            add => Model.PacketSended += value;
            remove => Model.PacketSended -= value;
        }

        public event HUDPPacketDecoder<Packet, HUDPHelperV2>.InvalidPacketDecodedEventHandler InvalidPacketDecoded
        {
            add => Model.InvalidPacketDecoded += value;
            remove => Model.InvalidPacketDecoded -= value;
        }

        public event DeviceViewModelConnectedEventHandler DeviceViewModelConnected;

        private void OnDeviceViewModelConnected(DeviceViewModel device)
        {
            DeviceViewModelConnected?.Invoke(this, device);
        }

        public ClientViewModel(Client model)
        {
            // Application.Current is null without a running WPF application, so construction then
            // fails with a NullReferenceException.
            Dispatcher = Application.Current.Dispatcher;

            Model = model;
            Model.StateChanged += Model_StateChanged;
            Model.DeviceConnected += Model_DeviceConnected;
            Model.DeviceDisconnected += Model_DeviceDisconnected;

            // IsScanning has no setter, so both scan events only tell bindings to read the model's
            // flag again.
            Model.ScanningStarted += (s, a) => RaisePropertyChanged(nameof(IsScanning));
            Model.ScanningCompleted += (s, a) => RaisePropertyChanged(nameof(IsScanning));
            Statistics = new ClientStatisticsViewModel(Model.Statistics);
        }

        private void Model_StateChanged(object sender, ClientStates state)
        {
            RaisePropertyChanged(nameof(State));
        }

        private void Model_DeviceConnected(object sender, Device device)
        {
            Debug.WriteLine($"Подкл {device}");

            var deviceViewModel = DeviceViewModel.CreateDeviceViewModel(this, device);

            // The device at address 1 becomes the main device; this assignment runs on the calling
            // thread, outside the dispatcher call below.
            if (deviceViewModel.Address == 1)
                MainDevice = deviceViewModel;

            // Invoke blocks until the insertion has run on the UI thread, so
            // DeviceViewModelConnected subscribers find the device already in Devices.
            Dispatcher.Invoke(() =>
            {
                for (var i = 0; i < Devices.Count; i++)
                {
                    // Keeps Devices sorted by address: the new item goes before the first one with
                    // a larger address and after any with an equal one. Example: with addresses 1,
                    // 3, 7, a new 5 is inserted at index 2, and a new 9 finds no larger address
                    // and is appended.
                    if (Devices[i].Address <= device.Address) continue;

                    Devices.Insert(i, deviceViewModel);
                    return;
                }

                Devices.Add(deviceViewModel);
            });

            OnDeviceViewModelConnected(deviceViewModel);
        }

        private void Model_DeviceDisconnected(object sender, Device device)
        {
            Debug.WriteLine($"Откл {device}");
            // BeginInvoke queues the removal without waiting, unlike the connect path. Only the
            // first item with the matching address is removed, and nothing happens if none
            // matches.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var toRemove = Devices.FirstOrDefault(d => d.Address == device.Address);

                if (toRemove != null)
                    Devices.Remove(toRemove);
            }));
        }


        /// <summary>
        /// Builds a view model for a new Device on this client without adding it to Devices or
        /// raising DeviceViewModelConnected.
        /// </summary>
        public DeviceViewModel CreateDevice(byte address, DeviceTypes deviceType)
        {
            return DeviceViewModel.CreateDeviceViewModel(this, new Device(Model, address, deviceType));
        }

        public void Disconnect()
        {
            Model.Disconnect();
        }

        public TResponse Send<TRequest, TResponse>(byte destDeviceAddress, int numberOfAttempts, int delay,
            int? timeout = null)
            where TRequest : Packet, new()
            where TResponse : Packet
        {
            return Model.Send<TRequest, TResponse>(destDeviceAddress, numberOfAttempts, delay, timeout);
        }

        /// <summary>
        /// The destination defaults to address 1, the same address that makes a device the
        /// MainDevice.
        /// </summary>
        public Packet Send<T>(byte destDeviceAddress = 1, int? timeout = null) where T : Packet, new()
        {
            var packet = new T();
            return Model.Send(packet, destDeviceAddress, timeout);
        }

        public Packet Send(Packet packet, byte destDeviceAddress = 1, int? timeout = null)
        {
            return Model.Send(packet, destDeviceAddress, timeout);
        }

        /// <summary>
        /// Being an iterator, this does not call the model until the caller starts enumerating, and
        /// it yields each response as the model's sequence produces it.
        /// </summary>
        public IEnumerable<Packet> Send(Packet packet, Func<Packet, bool> continueHandlingPredicate,
            byte destDeviceAddress = 1, int? timeout = null)
        {
            foreach (var responsePacket in Model.Send(packet, continueHandlingPredicate, destDeviceAddress, timeout))
                yield return responsePacket;
        }

        public void Scan(byte address, int numberOfAttempts, int? timeout = null)
        {
            Model.Scan(address, numberOfAttempts, timeout);
        }

        public void Scan(byte minAddress, byte maxAddress, int numberOfAttempts, int? timeout = null)
        {
            Model.Scan(minAddress, maxAddress, numberOfAttempts, timeout);
        }

        /// <summary>
        /// StartNew runs the blocking Scan on a thread-pool thread. The returned task completes
        /// when the scan returns, and exceptions from the scan surface through the task.
        /// </summary>
        public Task ScanAsync(byte minAddress, byte maxAddress, int numberOfAttempts, int? timeout = null)
        {
            return Task.Factory.StartNew(() => Scan(minAddress, maxAddress, numberOfAttempts, timeout));
        }

        public Task ScanAsync(byte address, int numberOfAttempts, int? timeout = null)
        {
            return Task.Factory.StartNew(() => Scan(address, numberOfAttempts, timeout));
        }
    }
}
