/*
 * Debug view model for the current-loop sensor type, with commands that send loop current, LED
 * status, line code and a communication-enable packet one-way. It also polls digital inputs into a
 * LED panel. The current and line-code commands send the bound properties, not the command
 * parameter. Only SetStatus reads the parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDP.Common.Packets.Statuses;
using SetCurrentLoopAmperage = HUDP.Common.Packets.Devices.Sensor_CurrentLoop_Debug.SetCurrentLoopAmperage;

namespace HUDPClient.ViewModels.Clients.Devices.Sensor_CurrentLoop_Debug
{
    public class SensorDebugViewModel : DeviceViewModel
    {
        /// <summary>
        /// Filled in the constructor with 4, 6, … 40, which is 19 values; the selected value starts
        /// at 4, the first entry.
        /// </summary>
        public List<int> CurrentLoopAmperages { get; } = new List<int>();

        private int _currentLoopAmperage = 4;

        public int CurrentLoopAmperage
        {
            get { return _currentLoopAmperage; }
            set
            {
                _currentLoopAmperage = value;
                RaisePropertyChanged("CurrentLoopAmperage");
            }
        }

        public Array AllLineCodes
        {
            // Lists every LineCodes value for a selector bound to LineCode.
            get { return Enum.GetValues(typeof(LineCodes)); }
        }

        private LineCodes _lineCode;

        public LineCodes LineCode
        {
            get { return _lineCode; }
            set
            {
                _lineCode = value;
                RaisePropertyChanged("LineCode");
            }
        }

        public LedPanelViewModel LedPanel { get; }

        public SensorDebugViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
            for (var i = 4; i <= 40; i += 2)
                CurrentLoopAmperages.Add(i);

            // Two rows of two LEDs for relay 2 and relay 1, each pairing an error LED with a
            // feedback-error LED and using gray as the second brush.
            LedPanel = new LedPanelViewModel(new[]
            {
                new [] { new LedViewModel(Bpr2TLeds.Relay2Error, LedViewModel.DefaultOrangeBrush, LedViewModel.DefaultGrayBrush), new LedViewModel(Bpr2TLeds.Relay2FeedbackError, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush) },
                new [] { new LedViewModel(Bpr2TLeds.Relay1Error, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush), new LedViewModel(Bpr2TLeds.Relay1FeedbackError, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush) }
            });
        }

        #region Action commands

        private RelayCommand _setCurrentLoopAmperageCommand;

        public ICommand SetCurrentLoopAmperageCommand
        {
            get { return _setCurrentLoopAmperageCommand ?? (_setCurrentLoopAmperageCommand = new RelayCommand(SetCurrentLoopAmperage)); }
        }

        private void SetCurrentLoopAmperage(object parameter)
        {
            // Sends ten times the selected value as a ushort; for example, 4 is sent as 40 and 40
            // as 400.
            SendOneWay(new SetCurrentLoopAmperage((ushort)(CurrentLoopAmperage * 10)));
        }

        private RelayCommand _setStatusCommand;

        public ICommand SetStatusCommand
        {
            get { return _setStatusCommand ?? (_setStatusCommand = new RelayCommand(SetStatus)); }
        }

        private void SetStatus(object parameter)
        {
            // A null parameter sends a status with an empty LED array; any other parameter is cast
            // to Bpr2TLeds, so a value that is not one throws.
            SendOneWay(parameter == null ? new SetStatus(new SlaveDeviceStatus(0, new Bpr2TLeds[] { })) : new SetStatus(new SlaveDeviceStatus(0, new[] { (Bpr2TLeds)parameter })));
        }

        private RelayCommand _enableCommunicationCommand;

        public ICommand EnableCommunicationCommand
        {
            get { return _enableCommunicationCommand ?? (_enableCommunicationCommand = new RelayCommand(EnableCommunication)); }
        }

        private void EnableCommunication(object parameter)
        {
            SendOneWay<EnableCommunication>();
        }

        private RelayCommand _setLineCodeCommand;

        public ICommand SetLineCodeCommand
        {
            get { return _setLineCodeCommand ?? (_setLineCodeCommand = new RelayCommand(SetLineCode)); }
        }

        private void SetLineCode(object parameter)
        {
            // Sends the current LineCode property; the command parameter is ignored.
            SendOneWay(new LineCode(LineCode));
        }

        private RelayCommand _updateDigitalInputsCommand;

        public ICommand UpdateDigitalInputsCommand
        {
            get { return _updateDigitalInputsCommand ?? (_updateDigitalInputsCommand = new RelayCommand(UpdateDigitalInputs)); }
        }

        private void UpdateDigitalInputs(object parameter)
        {
            try
            {
                // A blocking request with the default timeout; any reply that is not
                // DigitalInputs, and any send failure, ends in the error box below.
                var inputs = Send(new GetDigitalInputs()) as DigitalInputs;

                if (inputs == null)
                    throw new Exception("Получен неверный ответ.");

                LedPanel.UpdateStatuses(inputs.Leds);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex.Message, "Ошибка");
            }

        }

        #endregion
    }
}
