/*
 * Lets the user pick a file and upload it as the update numbered Info.Number through the shared
 * storage view model. The upload runs on a background task. Storage reads are disabled for the
 * whole upload.
 */
using HUDP.Common.Packets.Storage;
using HUDPClient.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace HUDPClient.ViewModels.Clients.Devices.Common
{
    public class UpdateCellViewModel : NotifyPropertyChanged
    {
        private const int NumberOfAttempts = 3;

        private StorageViewModel _storage;
        private RelayCommand _uploadUpdateCommand;


        public UpdateInfo Info { get; }

        public UpdateCellViewModel(StorageViewModel storage, UpdateInfo info)
        {
            _storage = storage;
            Info = info;
        }

        public ICommand UploadUpdateCommand => _uploadUpdateCommand ?? (_uploadUpdateCommand = new RelayCommand(UploadUpdate));

        /// <summary>
        /// If the user cancels the dialog, nothing is changed. Otherwise CanRead is set back to
        /// true after both success and a caught exception.
        /// </summary>
        private void UploadUpdate(object parameter)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (dlg.ShowDialog() != true)
                return;
            _storage.CanRead = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The callback runs when the attempts are used up and returns true only if the
                    // user answers Yes to resuming from the last block.
                    _storage.UploadUpdate(dlg.FileName, Info.Number, NumberOfAttempts,
                        () => MessageBoxHelper.Show($"Не получен нужный ответ (число попыток: {NumberOfAttempts}). Продолжить обновление с последнего блока?", "Ошибка", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                        MessageBoxResult.Yes);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowErrorAsync(ex, "Ошибка обновления");
                }
                _storage.CanRead = true;
            });
        }
    }
}
