/*
 * Exposes debug actions for a device as bindable commands. Each command is created on the first
 * read of its property and reused after that. Three of them send a request packet with SendOneWay
 * and wait for no reply. The fourth sends a request with Send and a limit of 5000, then stores the
 * value from the reply in a bindable property and reports any exception in an error box.
 */
using System;
using System.Windows;
using HUDP.Common.Clients.Devices;
using HUDPClient.Helpers;
using HUDP.Common.Packets.Devices.BPR_2T_Debug;

namespace HUDPClient.ViewModels.Clients.Devices.BPRDebug
{
    public class BPRDebugViewModel : DeviceViewModel
    {
        public BPRDebugViewModel(ClientViewModel underlyingClient, Device model) : base(underlyingClient, model)
        {
        }
        
        private RelayCommand _openTestCommand;
        public System.Windows.Input.ICommand OpenTestCommand
        {
            // The command is created on the first read and cached, so the view always binds to the
            // same instance.
            get { return _openTestCommand ?? (_openTestCommand = new RelayCommand(OpenTest)); }
        }     

        private void OpenTest(object parameter)
        {
            this.SendOneWay<OpenTest>();
        }

        private RelayCommand _shortCircuitTestCommand;
        public System.Windows.Input.ICommand ShortCircuitTestCommand
        {
            get { return _shortCircuitTestCommand ?? (_shortCircuitTestCommand = new RelayCommand(ShortCircuitTest)); }
        }

        private void ShortCircuitTest(object parameter)
        {
            this.SendOneWay<ShortCircuitTest>();
        }
        
        private RelayCommand _controlTestCommand;
        public System.Windows.Input.ICommand ControlTestCommand
        {
            get { return _controlTestCommand ?? (_controlTestCommand = new RelayCommand(ControlTest)); }
        }

        private void ControlTest(object parameter)
        {
            this.SendOneWay<ControlTest>();
        }
        
        /// <summary>
        /// The last value received from the device; it changes only when a valid reply arrives.
        /// </summary>
        private double _currentLoopAmperage;
        public double CurrentLoopAmperage
        {
            get { return _currentLoopAmperage; }
            set
            {
                _currentLoopAmperage = value;
                RaisePropertyChanged("CurrentLoopAmperage");
            }
        }

        
        private RelayCommand _updateCurrentLoopAmperageCommand;
        public System.Windows.Input.ICommand UpdateCurrentLoopAmperageCommand
        {
            get { return _updateCurrentLoopAmperageCommand ?? (_updateCurrentLoopAmperageCommand = new RelayCommand(UpdateCurrentLoopAmperage)); }
        }

        private void UpdateCurrentLoopAmperage(object parameter)
        {
            try
            {
                var response = this.Send<GetCurrentLoopAmperage>(5000) as CurrentLoopAmperage;
                // A reply of any other type, or null, is ignored, and the property keeps its old
                // value.
                if (response != null)
                {
                    CurrentLoopAmperage = response.Value;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is shown, and the previous amperage stays in place.
                MessageBoxHelper.ShowError(e.Message, "Ошибка");
            }

        }
    }
}
