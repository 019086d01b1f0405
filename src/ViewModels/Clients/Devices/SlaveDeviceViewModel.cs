/*
 * Adds an enum-typed operating mode to a device view model. Setting Mode sends a mode request
 * through the client's main device and stores the value only after a successful acknowledgement.
 * Status packets from the client's asynchronous stream update the stored mode directly, without
 * sending anything.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDPClient.Helpers;

namespace HUDPClient.ViewModels.Clients.Devices
{
    public abstract class SlaveDeviceViewModel<TMode> : DeviceViewModel where TMode : struct, IConvertible
    {
        private TMode _mode;

        public DeviceViewModel MainDevice => UnderlyingClient.MainDevice;
        public TMode[] AllModes => (TMode[]) Enum.GetValues(typeof(TMode));

        public TMode Mode
        {
            get => _mode;
            set
            {
                if (_mode.Equals(value))
                    return;

                try
                {
                    // The enum's numeric value is sent as a byte, and a value above 255 throws an
                    // OverflowException that the catch below reports. MainDevice is read at this
                    // moment, so with no device at address 1 the Send call fails and is reported
                    // the same way.
                    var request = new BPRSetMode
                    {
                        Mode = value.ToByte(CultureInfo.InvariantCulture)
                    };

                    var response = MainDevice.Send(request);

                    if (!(response is Acknowledge ack) || ack.Result != AcknowledgeResults.Success)
                        throw new Exception("Получен неверный ответ:\n" + response);

                    Debug.WriteLine(response);
                }
                catch (Exception ex)
                {
                    // On any failure the stored mode stays as it was and no change notification is
                    // raised.
                    MessageBoxHelper.ShowErrorAsync(ex, "Ошибка");
                    return;
                }

                _mode = value;
                RaisePropertyChanged(nameof(Mode));
            }
        }

        protected SlaveDeviceViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            // The generic constraint alone admits non-enum structs such as int, so this check
            // rejects them at construction.
            if (!typeof(TMode).IsEnum)
            {
                throw new ArgumentException();
            }
            UnderlyingClient.AsyncPacketReceived += UnderlyingClient_AsyncPacketReceived;
        }

        private void UnderlyingClient_AsyncPacketReceived(object sender, Packet packet)
        {
            if (packet is Status status)
            {
                // Enum.ToObject also accepts numbers with no named member, and such a value is
                // stored as is.
                var mode = (TMode) Enum.ToObject(typeof(TMode), status.LineAndSensor.Mode);

                if (mode.Equals(_mode)) return;

                _mode = mode;
                RaisePropertyChanged(nameof(Mode));
            }
        }
    }
}
