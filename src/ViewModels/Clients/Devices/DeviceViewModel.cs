/*
 * Wraps a Device model for WPF binding: identity fields are read straight from the model, packet
 * events and send calls are passed on to it, and IsEnabled follows whether the model's client is
 * Ready. The static factory picks a subclass for each known DeviceType and uses this base class
 * for any other type. Three lazily built commands drive firmware upload, reboot and the device
 * time window. Firmware is sent from a worker task in 64-byte blocks, each acknowledged by an
 * Update reply carrying the same block number. The Dispatcher captured at construction lets
 * subclasses and the worker task reach the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDPClient.Helpers;
using HUDPClient.Views.Devices;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDPClient.ViewModels.Clients.Devices.StorageDevice;
using HUDPClient.ViewModels.Clients.Devices.SKG;
using HUDPClient.ViewModels.Clients.Devices.Sensor_CurrentLoop_Debug;
using HUDPClient.ViewModels.Clients.Devices.MDPS3;
using HUDPClient.ViewModels.Clients.Devices.Dps9A;
using HUDPClient.ViewModels.Clients.Devices.DPS7V;
using HUDPClient.ViewModels.Clients.Devices.DistanceMeter;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDPClient.ViewModels.Clients.Devices.BPRDebug;

namespace HUDPClient.ViewModels.Clients.Devices
{
    public class DeviceViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Taken from the running WPF application in the constructor, so an instance must be built
        /// while Application.Current exists; subclasses queue Components changes through it and the
        /// upload task shows its errors through it.
        /// </summary>
        protected Dispatcher Dispatcher { get; }
        protected Device DeviceModel { get; }
        public ClientViewModel UnderlyingClient { get; }

        /// <summary>
        /// Subclasses add to this with Dispatcher.BeginInvoke, so it is still empty when their
        /// constructors return and fills once the UI thread runs the queued action.
        /// </summary>
        public ObservableCollection<ComponentViewModel> Components { get; } = new ObservableCollection<ComponentViewModel>();

        /// <summary>
        /// Starts true and changes only through UnderlyingClient_StateChanged; the setter raises a
        /// change only when the value actually differs.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }

            private set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// These pass-through properties read the model on every get and raise no change
        /// notification of their own.
        /// </summary>
        public byte Address
        {
            get { return DeviceModel.Address; }
        }

        public uint SerialNumber
        {
            get { return DeviceModel.SerialNumber; }
        }

        public DeviceTypes DeviceType
        {
            get { return DeviceModel.DeviceType; }
        }

        public ushort DeviceRevision
        {
            get { return DeviceModel.DeviceRevision; }
        }

        public string DeviceRevisionString
        {
            get { return DeviceModel.DeviceRevisionString; }
        }

        public DateTime BuildDateTime
        {
            get { return DeviceModel.BuildDateTime; }
        }

        public Info Info
        {
            get { return DeviceModel.Info; }
        }

        /// <summary>
        /// Adding or removing a handler acts on the model's event, so the handler is held by the
        /// model, not by this view model.
        /// </summary>
        public event Client.PacketReceivedEventHandler PacketReceived
        {
            add { DeviceModel.PacketReceived += value; }

            remove { DeviceModel.PacketReceived -= value; }
        }

        public event Client.PacketReceivedEventHandler AsyncPacketReceived
        {
            add { DeviceModel.AsyncPacketReceived += value; }

            remove { DeviceModel.AsyncPacketReceived -= value; }
        }

        public event Client.PacketReceivedEventHandler UnhandledPacketReceived
        {
            add { DeviceModel.UnhandledPacketReceived += value; }

            remove { DeviceModel.UnhandledPacketReceived -= value; }
        }

        public event Client.PacketSendedEventHandler PacketSended
        {
            add { DeviceModel.PacketSended += value; }

            remove { DeviceModel.PacketSended -= value; }
        }

        /// <summary>
        /// Picks the view model type from model.DeviceType; for example, a model with
        /// DeviceTypes.Dps9A yields a DPS9AViewModel.
        /// </summary>
        public static DeviceViewModel CreateDeviceViewModel(ClientViewModel underlyingClient, Device model)
        {
            switch (model.DeviceType)
            {
                case DeviceTypes.Bpr2T:
                    return new BPRViewModel(underlyingClient, model);

                case DeviceTypes.Skg2TU:
                    return new SKGViewModel(underlyingClient, model);

                case DeviceTypes.StorageDevice:
                    return new StorageDeviceViewModel(underlyingClient, model);

                case DeviceTypes.Dps9A:
                    return new DPS9AViewModel(underlyingClient, model);

                case DeviceTypes.Dps7V:
                    return new DPS7VViewModel(underlyingClient, model);

                case DeviceTypes.Mdps3:
                    return new MDPS3ViewModel(underlyingClient, model);

                case DeviceTypes.BprDebug:
                    return new BPRDebugViewModel(underlyingClient, model);

                case DeviceTypes.Sensor_CurrentLoop_Debug:
                    return new SensorDebugViewModel(underlyingClient, model);

                case DeviceTypes.DistanceMeter:
                    return new DistanceMeterViewModel(underlyingClient, model);
            }

            // Reached for any DeviceType without a case above, giving the plain base view model.
            return new DeviceViewModel(underlyingClient, model);
        }

        private bool _isEnabled = true;
        private double _updateProgress;

        public DeviceViewModel(ClientViewModel underlyingClient, Device model)
        {
            Dispatcher = System.Windows.Application.Current.Dispatcher;
            UnderlyingClient = underlyingClient;
            DeviceModel = model;

            // Listens to the model's own client, not to the ClientViewModel passed in; every state
            // other than Ready disables the device.
            DeviceModel.UnderlyingClient.StateChanged += UnderlyingClient_StateChanged;
        }

        private void UnderlyingClient_StateChanged(object sender, ClientStates state)
        {
            IsEnabled = (state == ClientStates.Ready);
        }

        public void SendOneWay(Packet packet)
        {
            DeviceModel.SendOneWay(packet);
        }

        public void SendOneWay<T>() where T : Packet, new()
        {
            DeviceModel.SendOneWay<T>();
        }

        public TResponse Send<TRequest, TResponse>(int numberOfAttempts, int delay, int? timeout = null)
            where TRequest : Packet, new()
            where TResponse : Packet
        {
            // The attempt count, delay and timeout go to the model unchanged.
            return DeviceModel.Send<TRequest, TResponse>(numberOfAttempts, delay, timeout);
        }

        public TResponse Send<TRequest, TResponse>(int? timeout = null)
            where TRequest : Packet, new()
            where TResponse : Packet
        {
            // Same request, with a single attempt and zero delay.
            return DeviceModel.Send<TRequest, TResponse>(1, 0, timeout);
        }

        public Packet Send<T>(int? timeout = null) where T : Packet, new()
        {
            // Sends a default-constructed T and returns the reply untyped; callers cast it, as
            // Update does with `as Update`.
            return DeviceModel.Send(new T(), timeout);
        }
        public Packet Send(Packet packet, int? timeout = null)
        {
            return DeviceModel.Send(packet, timeout);
        }

        public IEnumerable<Packet> Send(Packet packet, Func<Packet, bool> continueHandlingPredicate, int? timeout = null)
        {
            // Predicate and timeout are handed to the model, which decides how the reply sequence
            // is collected.
            return DeviceModel.Send(packet, continueHandlingPredicate, timeout);
        }

        private void HandleSendingError(Exception ex)
        {
            MessageBoxHelper.ShowError(ex.Message, "Ошибка выполнения запроса");
        }

        public double UpdateProgress
        {
            get { return _updateProgress; }

            // Raises the change on every set, even when the value is unchanged.
            set
            {
                _updateProgress = value;
                RaisePropertyChanged("UpdateProgress");
            }
        }

        #region Action commands

        private RelayCommand _updateCommand;

        public System.Windows.Input.ICommand UpdateCommand
        {
            // The command is created on first access and the same instance is returned afterwards;
            // the other commands follow the same pattern.
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(Update)); }
        }

        private void Update(object parameter)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            var result = dlg.ShowDialog();

            // A cancelled or closed dialog ends the command before any packet is sent.
            if (result != true)
                return;
            
            // The block loop runs on a worker task so the UI thread is not held while each block
            // waits up to 5000 ms for its reply.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    const int attempts = 10;
                    
                    UpdateProgress = 0;

                    using (var file = System.IO.File.OpenRead(dlg.FileName))
                    {
                        ushort blockNumber = 0;
                        // A single buffer is reused for every block.
                        byte[] block = new byte[64];

                        // A trailing part block is sent too; for a 1000-byte file count is 16 and
                        // the last block holds 40 bytes of the file padded with zeros.
                        int count = (int)((file.Length + block.Length - 1) / block.Length);

                        for (int i = 0; i < count; i++)
                        {
                            int read = file.Read(block, 0, block.Length);
                            // Zeroes everything past the bytes just read, so a short read does not
                            // resend leftovers from the previous block.
                            System.Array.Clear(block, read, block.Length - read);

                            int j = 0;
                            // Each block gets up to `attempts` tries. A try succeeds only when the
                            // reply is an Update echoing the same block number.
                            while (j < attempts)
                            {
                                try
                                {
                                    // Each try waits 5000 ms; `as Update` turns any other reply
                                    // type into null.
                                    var update = Send(new SetUpdate(blockNumber, block), 5000) as Update;

                                    // A wrong reply type or block number is turned into an
                                    // exception, so it goes through the same retry path as a
                                    // timeout or send failure.
                                    if (update == null || update.BlockNumber != blockNumber)
                                        throw new System.Exception();

                                    break;
                                }
                                catch {
                                    // Only the last failed try asks the user whether to go on.
                                    if (j == attempts - 1)
                                    {
                                        var dialogResult = System.Windows.MessageBox.Show($"Не получен нужный ответ (число попыток: {attempts}). Продолжить обновление с последнего блока?", "Ошибка", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                                        if (dialogResult == System.Windows.MessageBoxResult.Yes)
                                        {
                                            // Yes resets the counter and keeps retrying the same
                                            // block; No returns from the task, leaving
                                            // UpdateProgress below 100 while the using block
                                            // closes the file.
                                            j = 0;
                                        }
                                        else
                                            return;
                                    }
                                }
                                j++;
                            }
                            

                            // Progress is set before blockNumber++, from the index of the block just sent.
                            // With count = 4 the values are 0, 25, 50 and 75, and only the line
                            // after the loop reports 100.
                            UpdateProgress = (double)i / count * 100;
                            blockNumber++;
                        }
                    }

                    // Reached only after every block has been acknowledged.
                    UpdateProgress = 100;
                }
                catch (System.Exception e)
                {
                    // Catches failures outside the per-block retry, such as opening or reading the
                    // file, and shows them through the Dispatcher because this code runs on the
                    // worker task.
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        System.Windows.MessageBox.Show(e.Message, "Ошибка обновления", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }), null);
                }
            });
        }

        private RelayCommand _rebootCommand;

        public System.Windows.Input.ICommand RebootCommand
        {
            get { return _rebootCommand ?? (_rebootCommand = new RelayCommand(Reboot)); }
        }

        private void Reboot(object parameter)
        {
            var result = System.Windows.MessageBox.Show("Вы уверены, что хотите перезагрузить устройство?", "Перезагрузка устройства", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            // Only an explicit Yes sends the reboot.
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                // One-way: no reply is awaited, so nothing confirms that the device has restarted.
                SendOneWay<Reboot>();
            }
        }

        private RelayCommand _showTimeCommand;

        public System.Windows.Input.ICommand ShowTimeCommand
        {
            get { return _showTimeCommand ?? (_showTimeCommand = new RelayCommand(ShowTime)); }
        }

        private void ShowTime(object parameter)
        {
            // Opens a modal window owned by the main window and passes this view model to it.
            var window = new DeviceTimeWindow(this) {Owner = System.Windows.Application.Current.MainWindow};
            window.ShowDialog();
        }

        #endregion
    }
}
