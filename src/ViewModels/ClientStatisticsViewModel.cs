/*
 * Exposes the model's ReceivedBitRate string to bindings; the owner calls
 * RaiseAllPropertiesChanged so bindings re-read it after the model changes.
 */
using HUDP.Common.Clients;
using HUDPClient.Helpers;

namespace HUDPClient.ViewModels
{
    public class ClientStatisticsViewModel : NotifyPropertyChanged
    {
        private readonly ClientStatistics _model;

        public string ReceivedBitRate => _model.ReceivedBitRate;

        public ClientStatisticsViewModel(ClientStatistics model)
        {
            _model = model;
        }

        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged("ReceivedBitRate");
        }
    }
}
