/*
 * Extends the client view model with the network host and port and a shared timer that refreshes
 * statistics bindings. On each state change from the model, the Render handler is attached to the
 * timer when the state is Connected and detached for every other state. Statistics bindings are
 * therefore repainted on timer ticks only while connected.
 */
using System.Diagnostics;
using System.Timers;
using HUDP.Common.Clients;

namespace HUDPClient.ViewModels.Clients
{
    public class NetworkClientViewModel : ClientViewModel
    {
        private readonly Timer _renderTimer;

        protected NetworkClient NetworkClientModel => (NetworkClient) Model;
        public string Host => NetworkClientModel.Host;
        public int TcpPort => NetworkClientModel.TcpPort;

        public event NetworkClient.UdpDataReceivedEventHandler UdpDataReceived
        {
            add => NetworkClientModel.UdpDataReceived += value;
            remove => NetworkClientModel.UdpDataReceived -= value;
        }

        public NetworkClientViewModel(NetworkClient model, Timer renderTimer) : base(model)
        {
            _renderTimer = renderTimer;
            // Subscribes this class's own private handler alongside the base class's, so one state
            // change both raises State and updates the timer subscription.
            Model.StateChanged += Model_StateChanged;
        }


        private void Render(object sender, ElapsedEventArgs e)
        {
            Statistics.RaiseAllPropertiesChanged();
        }

        private void Model_InvalidPacketDecoded(object sender, byte[] buffer, System.Exception exception)
        {
            Debug.WriteLine(exception);
        }

        private void Statistics_StatisticsUpdated(object sender, System.EventArgs e)
        {
            Debug.WriteLine(
                $"Статистика: {Model.Statistics.ReceivedPacketRate} (п/с), {Model.Statistics.ReceivedByteRate} (Б/с). Невалидные пакеты: {Model.Statistics.InvalidPacketsCount}");
        }

        private void Model_StateChanged(object sender, ClientStates state)
        {
            switch (state)
            {
                case ClientStates.Connected:
                    _renderTimer.Elapsed += Render;
                    break;
                default:
                    // Removing a handler that is not attached has no effect, so repeated
                    // non-connected states do nothing here.
                    _renderTimer.Elapsed -= Render;
                    break;
            }
        }

        public void Connect(string host, int port)
        {
            // Calls made while connected or connecting are ignored, and Host and TcpPort are not
            // announced again.
            if (this.State == ClientStates.Connected || this.State == ClientStates.Connecting)
                return;

            NetworkClientModel.Connect(host, port, 49042);
            RaisePropertyChanged(nameof(Host));
            RaisePropertyChanged(nameof(TcpPort));
        }
    }
}
