/*
 * An empty view model that adds nothing to NotifyPropertyChanged.
 */
using HUDPClient.Helpers;

namespace HUDPClient.ViewModels
{
    public class ConverterViewModel : NotifyPropertyChanged
    {
        public ConverterViewModel()
        {
        }
    }
}
