/*
 * Exposes a ListCollectionView of detailed information for views to bind to.
 */
using System.Windows.Data;

namespace HUDPClient.ViewModels.IO
{
    public interface IDetailedInfoViewModel
    {
        ListCollectionView DetailedInfo { get; }
    }
}
