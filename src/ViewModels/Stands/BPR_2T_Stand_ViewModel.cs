/*
 * Builds the BPR-2T test stand around one client. It takes the client's main device as the BPR and
 * creates a sensor debug device and a BPR debug device at fixed addresses 2 and 3. It then hands
 * itself to a tester, which reaches all of these through the stand. When the client later reports
 * a new MainDevice, BPR is replaced only if that device is a BPRViewModel.
 */
using System.ComponentModel;
using Helpers.Enums;
using HUDP.Common.Clients;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDP.Common.Packets;
using HUDPClient.ViewModels.Clients.Devices.Sensor_CurrentLoop_Debug;
using HUDPClient.ViewModels.Clients.Devices.BPRDebug;
using HUDPClient.ViewModels.Tests;

namespace HUDPClient.ViewModels.Stands
{
    public class BPR_2T_Stand_ViewModel : NotifyPropertyChanged, IStandViewModel
    {
        BPRViewModel _bpr;

        public string Name => $"Тестирование {DeviceTypes.BPR_2T.GetDescription()}";

        public ClientViewModel Client { get; }

        public BPRViewModel BPR
        {
            get => _bpr;
            private set
            {
                _bpr = value;
                RaisePropertyChanged(nameof(BPR));
            }
        }

        const byte SensorDebugAddress = 2;
        public SensorDebugViewModel SensorDebug { get; }

        const byte BPRDebugAddress = 3;
        public BPRDebugViewModel BPRDebug { get; }

        public TesterViewModel Tester { get; }

        public BPR_2T_Stand_ViewModel(ClientViewModel client)
        {
            Client = client;
            Client.PropertyChanged += Client_PropertyChanged;
            // The as cast leaves BPR null when the main device is not a BPRViewModel; the handler
            // below can fill it in later.
            BPR = Client.MainDevice as BPRViewModel;
            
            SensorDebug = (SensorDebugViewModel)Client.CreateDevice(SensorDebugAddress, DeviceTypes.Sensor_CurrentLoop_Debug);
            BPRDebug = (BPRDebugViewModel)Client.CreateDevice(BPRDebugAddress, DeviceTypes.BPR_2T_Debug);

            // The tester keeps this stand and reads BPR, SensorDebug, BPRDebug and Client through
            // it each time a test runs, so a later BPR swap is seen by the tests.
            Tester = new TesterViewModel(this); 
        }

        void Client_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainDevice")
            {
                // A main device of any other type leaves the previous BPR in place.
                if (Client.MainDevice is BPRViewModel bpr)
                {
                    BPR = bpr;
                }
            }
        }
    }
}
