/*
 * Supplies only a fixed display name; it has no client, devices or tests.
 */
using HUDP.Common.Clients;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Clients.Devices.BPR;

namespace HUDPClient.ViewModels.Stands
{
    public class SKG_1_Stand_ViewModel : IStandViewModel
    {
        // SKG-1 testing
        public string Name => "Тестирование СКГ-1";
    }
}
