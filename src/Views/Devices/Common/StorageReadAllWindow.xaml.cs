/*
 * A dialog whose two buttons close it and then run one storage command each, with a null
 * parameter. One command reads storage to a file and the other syncs a file with storage.
 */
using System.Windows;
using HUDPClient.ViewModels.Clients.Devices.Common;

namespace HUDPClient.Views.Devices.Common
{
    /// <summary>
    ///     Interaction logic for StorageReadAllWindow.xaml
    /// </summary>
    public partial class StorageReadAllWindow : Window
    {
        public StorageViewModel Storage { get; }

        public StorageReadAllWindow(StorageViewModel storage)
        {
            // Set before InitializeComponent, so it is already in place when the markup is loaded.
            Storage = storage;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Storage.ReadToFileCommand.Execute(null);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
            Storage.SyncFileWithStorageCommand.Execute(null);
        }
    }
}
