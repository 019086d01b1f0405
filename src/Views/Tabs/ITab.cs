/*
 * Declares a tab with a Header string and an Unload method for implementers.
 */
namespace HUDPClient.Views.Tabs
{
    public interface ITab
    {
        string Header { get; }

        void Unload();
    }
}
