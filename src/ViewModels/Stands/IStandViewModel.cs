/*
 * Declares a stand view model contract that exposes only a read-only Name.
 */
namespace HUDPClient.ViewModels.Stands
{
    public interface IStandViewModel
    {
        string Name { get; }
    }
}
