using HUDP;
using HUDP.Applications;
using HUDP.Applications.Common;
using HUDP.Devices;
using HUDP.Common.Loggers;
using HUDP.Common.Packets.Requests;
using HUDPClient.Helpers;
using UpdateManager;

namespace HUDPClient.ViewModels
{
    public class ConverterViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Has no state or behaviour yet beyond change notification.
        /// </summary>
        public ConverterViewModel()
        {
        }
    }
}
