/*
 * Drives a device's storage component from the UI: reading a byte range into a hex-dump log,
 * reading section metadata, downloading sections to a file and listing update records. Each
 * operation is a command created on first use. Long operations clear CanRead, run the model call
 * in a Task, report failures in an error box and set CanRead back when done. Model events update
 * Progress and re-announce State, StorageInfo and Id, and a client falling back to NotInitialized
 * sets the cancel flag. Reading all metadata fills the empty and non-empty section lists and the
 * time bounds that the file and time-range commands rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using HUDP.Common.Clients.Devices.Common;
using HUDPClient.Views;
using HUDPClient.Helpers;
using HUDP.Common.Packets.Storage;
using HUDP.Common.Packets.StorageData;
using System.Collections.ObjectModel;
using HUDP.Common.Clients;
using HUDPClient.Views.Devices.Common;
using Microsoft.Win32;
using HUDPClient.Properties;


namespace HUDPClient.ViewModels.Clients.Devices.Common
{
    /// <summary>
    /// Модель представления компонента хранилища
    /// </summary>
    public class StorageViewModel : ComponentViewModel
    {
        /// <summary>
        /// The attempt count for downloads to a file; Read and ReadAllMetadata use NumberOfAttempts
        /// instead.
        /// </summary>
        private const int DefaultReadToFileNumberOfAttempts = 5;
        /// <summary>
        /// Also quoted in the prompt that asks whether to keep going after this many failures.
        /// </summary>
        private const int NumberOfAttempts = 3;
        /// <summary>
        /// Bytes per hex-dump row; LogStorageData starts each row at a multiple of this offset.
        /// </summary>
        private const int RowSize = 16;
        private const int BlockSize = 2 * RowSize;
        private uint _byteOffset;
        private Info _storageInfo;
        /// <summary>
        /// Starts at 1 because the Length setter rejects 0.
        /// </summary>
        private uint _length = 1;
        private uint _sectionNumber;
        /// <summary>
        /// Starts at 1, the lower bound that the SectionsCount setter enforces.
        /// </summary>
        private uint _sectionsCount = 1;
        private bool _canRead = true;
        private double _progress;
        private Task _readToFileTask;
        /// <summary>
        /// Volatile because it is written from the client's state-change handler and from
        /// ReadToFile, and may be read on other threads without a lock.
        /// </summary>
        private volatile bool _isCancelled;
        private bool _canReadToFile;
        private bool _isFastReadMode = true;
        private DateTime _beginMetaDateTime;
        private DateTime _endMetaDateTime;
        private List<SectionMetadata> _notEmptyMetadata = new List<SectionMetadata>();
        private List<SectionMetadata> _emptyMetadata = new List<SectionMetadata>();
        public ObservableCollection<StorageRowViewModel> StorageRows { get; }

        public ObservableCollection<UpdateCellViewModel> AllUpdateInfos { get; }

        /// <summary>
        /// Shared by Read, ReadAllMetadata and ReadToFile as the model's continue callback. The
        /// dialog closes itself after 15 seconds, and only an explicit Yes returns true, so any
        /// other outcome stops the read.
        /// </summary>
        private readonly Func<bool> _defaultContinuePredicate =
            () =>
            {
                var res = MessageBoxWindow.Show(
                    string.Format("Не удалось прочитать очередную часть данных за {0} попыток. Продолжить чтение?", NumberOfAttempts),
                    "Ошибка", MessageBoxButton.YesNo, MessageBoxImage.Question, TimeSpan.FromSeconds(15));
                return (res == MessageBoxResult.Yes);
            };

        private StorageComponent Model { get; }

        /// <summary>
        /// Смещение чтения (ВНИМАНИЕ! Геттер и сеттер работают со значением смещения, выраженным в секторах)
        /// </summary>
        public uint Offset
        {
            // Converts bytes to whole sections by integer division: with SectionSize 512, a
            // ByteOffset of 1300 reads as 2. Before StorageInfo is loaded, this gives 0.
            get { return StorageInfo == null ? 0 : ByteOffset / StorageInfo.SectionSize; }
            set
            {
                // Setting 3 with SectionSize 512 sets ByteOffset to 1536. This setter needs
                // StorageInfo to be loaded.
                ByteOffset = value * StorageInfo.SectionSize;
                RaisePropertyChanged("Offset");
            }
        }

        /// <summary>
        /// Смещение чтения от начала хранилища (в байтах)
        /// </summary>
        public uint ByteOffset
        {
            get { return _byteOffset; }
            set
            {
                _byteOffset = value;
                RaisePropertyChanged("ByteOffset");
            }
        }

        /// <summary>
        /// Длина чтения (количество байт)
        /// </summary>
        public uint Length
        {
            get { return _length; }
            set
            {
                // A uint cannot be negative, so this rejects only 0.
                if (value < 1) throw new ArgumentException();
                _length = value;
                RaisePropertyChanged("Length");
            }
        }

        /// <summary>
        /// Номер сектора для считывания метаданных секции
        /// </summary>
        public uint SectionNumber
        {
            get { return _sectionNumber; }
            set
            {
                _sectionNumber = value;
                RaisePropertyChanged("SectionNumber");
            }
        }

        /// <summary>
        /// Кол-во секций для считывания метаданных секций хранилищв
        /// </summary>
        public uint SectionsCount
        {
            get { return _sectionsCount; }
            set
            {
                // The upper bound comes from StorageInfo, so StorageInfo must be loaded before
                // this is set.
                if (value < 1 || value > StorageInfo.SectionsCount) throw new ArgumentException();
                _sectionsCount = value;
                RaisePropertyChanged("SectionsCount");
            }
        }

        /// <summary>
        /// Информация о хранилище
        /// </summary>
        public Info StorageInfo
        {
            get { return Model.StorageInfo; }
        }

        /// <summary>
        /// Уникальный идентификатор компонента
        /// </summary>
        public string Id
        {
            get { return Model.Id; }
        }

        /// <summary>
        /// Можно ли попытаться открыть хранилище
        /// </summary>
        public bool CanRead
        {
            get { return _canRead; }
            set
            {
                _canRead = value;
                RaisePropertyChanged("CanRead");
            }
        }

        /// <summary>
        /// Можно ли скачать данные в файл
        /// </summary>
        public bool CanReadToFile
        {
            // True only after ReadAllMetadata has stored a non-empty array. With no setter, the
            // change is announced by hand at the end of ReadAllMetadata.
            get { return Metadata != null && Metadata.Length != 0; }
        }

        /// <summary>
        /// Состояние прогресса
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                // Skipping equal values keeps repeated progress reports from flooding the view
                // with notifications.
                if (_progress == value) return;
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Состояние компонента хранилища
        /// </summary>
        public ComponentStates State { get { return Model.State; } }
        /// <summary>
        /// The raw result of the last ReadAllMetadata, in the model's order; it is null until the
        /// first successful call.
        /// </summary>
        private SectionMetadata[] Metadata { get; set; }

        public List<SectionMetadata> NotEmptyMetadata
        {
            get { return _notEmptyMetadata; }
            set
            {
                _notEmptyMetadata = value;
                RaisePropertyChanged("NotEmptyMetadata");
            }
        }

        public List<SectionMetadata> EmptyMetadata
        {
            get { return _emptyMetadata; }
            set
            {
                _emptyMetadata = value;
                RaisePropertyChanged("EmptyMetadata");
            }
        }

        public DateTime BeginMetaDateTime
        {
            get { return _beginMetaDateTime; }
            private set
            {
                _beginMetaDateTime = value;
                RaisePropertyChanged("BeginMetaDateTime");
            }
        }

        public DateTime EndMetaDateTime
        {
            get { return _endMetaDateTime; }
            set
            {
                _endMetaDateTime = value;
                RaisePropertyChanged("EndMetaDateTime");
            }
        }

        public StorageViewModel(DeviceViewModel underlyingDevice, StorageComponent model) : base(underlyingDevice)
        {
            Model = model;

            StorageRows = new ObservableCollection<StorageRowViewModel>();
            AllUpdateInfos = new ObservableCollection<UpdateCellViewModel>();

            // Watching the client is what lets a disconnect set the cancel flag.
            UnderlyingDevice.UnderlyingClient.StateChanged += ClientModel_StateChanged;
            Model.StateChanged += Model_StateChanged;
            Model.ProgressChanged += Model_ProgressChanged;
        }

        private void Model_ProgressChanged(object sender, double progress)
        {
            Progress = progress;
        }

        private void Model_StateChanged(object sender, ComponentStates state)
        {
            // A state change can bring new storage info and a new Id, so all three are
            // re-announced together.
            RaisePropertyChanged("State");
            RaisePropertyChanged("StorageInfo");
            RaisePropertyChanged("Id");
        }

        private void ClientModel_StateChanged(object sender, ClientStates state)
        {
            // Only NotInitialized sets the flag; other client states leave it as it is.
            if (state == ClientStates.NotInitialized) _isCancelled = true;
        }

        /// <summary>
        /// Splits a chunk into 16-byte rows aligned to storage offsets. Example: startOffset 37
        /// with 40 bytes gives firstOffset 5. The first row is shown at 32 with 11 bytes and 5
        /// padded slots, then rows at 48 with 16 bytes and at 64 with the last 13. Chunks shorter
        /// than the first row's free space are clipped by LogStorageRow.
        /// </summary>
        private void LogStorageData(uint startOffset, byte[] data)
        {
            // Queued on the Dispatcher because Read calls this from a worker task.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (StorageRows)
                {
                    uint firstOffset = startOffset % RowSize;
                    int ptr = 0;
                    if (firstOffset != 0)
                    {
                        LogStorageRow(startOffset - firstOffset, data, 0,RowSize - (int) firstOffset, (int) firstOffset);
                        ptr = RowSize - (int) firstOffset;
                    }
                    for (; ptr < data.Length; ptr += RowSize)
                    {
                        var len = RowSize;
                        if (data.Length - ptr < len) len = data.Length - ptr;
                        LogStorageRow((uint)(startOffset + ptr), data, ptr, len);
                    }
                }
            }));
        }

        private void LogStorageRow(uint displayOffset, byte[] buffer, int offset, int length, int buffOffset = 0)
        {
            // Keeps the copy inside the buffer when the last row is short; buffOffset affects only
            // the padding text.
            if (offset + length > buffer.Length) length = buffer.Length - offset;
            var buff = new byte[length];
            Buffer.BlockCopy(buffer, offset, buff, 0, buff.Length);
            var svm = new StorageRowViewModel(displayOffset, buffOffset, buff);
            StorageRows.Add(svm);
        }

        /// <summary>
        /// Passes straight through to the model; the caller supplies the attempt count and the
        /// continue callback.
        /// </summary>
        public void UploadUpdate(string srcFile, byte updateNumber, int numberOfAttempts, Func<bool> continuePredicate)
        {
            Model.UploadUpdate(srcFile, updateNumber, numberOfAttempts, continuePredicate);
        }

        #region Commands and command invokers

        private RelayCommand _initializeCommand;
        public ICommand InitializeCommand
        {
            get { return _initializeCommand ?? (_initializeCommand = new RelayCommand(Initialize)); }
        }
        private void Initialize(object parameter)
        {
            Model.InitializeAsync();
        }

        private RelayCommand _getAllUpdateInfosCommand;

        public ICommand GetAllUpdateInfosCommand
        {
            get
            {
                return _getAllUpdateInfosCommand ?? (_getAllUpdateInfosCommand = new RelayCommand(GetAllUpdateInfos));
            }
        }

        private void GetAllUpdateInfos(object parameter)
        {
            CanRead = false;
            // The list is cleared on the calling thread. Each found record is then queued to the
            // Dispatcher from the worker, in the order the model yields it.
            AllUpdateInfos.Clear();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    foreach (var info in Model.GetAllUpdateInfos())
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AllUpdateInfos.Add(new UpdateCellViewModel(this, info));
                        }));
                    }
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowErrorAsync(e, "Ошибка");
                }
                // Runs after success or a caught failure. It can run before the queued additions
                // have reached the list.
                CanRead = true;
            });
        }

        private RelayCommand _readCommand;

        public ICommand ReadCommand
        {
            get
            {
                return _readCommand ?? (_readCommand = new RelayCommand(Read));
            }
        }

        private void Read(object parameter)
        {
            CanRead = false;
            StorageRows.Clear();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // ByteOffset and Length are read when the task starts, not when the command is
                    // invoked.
                    var dataStream = Model.Read(ByteOffset, Length, NumberOfAttempts, _defaultContinuePredicate);
                    var offset = ByteOffset;
                    foreach (var data in dataStream)
                    {
                        LogStorageData(offset, data);
                        // Advancing by each chunk's length keeps the rows at the right addresses.
                        // A chunk that ends mid-row makes the next chunk start a new padded row
                        // with the same base offset, so one offset can appear on two rows.
                        offset += (uint) data.Length;
                    }
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowErrorAsync(e, "Ошибка");
                }
                CanRead = true;
            });
        }

        private RelayCommand _updateStorageInfoCommand;

        public ICommand UpdateStorageInfoCommand
        {
            get
            {
                return _updateStorageInfoCommand ?? (_updateStorageInfoCommand = new RelayCommand(UpdateStorageInfo));
            }
        }

        private void UpdateStorageInfo(object parameter)
        {
            CanRead = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    try
                    {
                        // A false result and a thrown exception are reported separately; both
                        // leave the old info in place.
                        if (!Model.UpdateStorageInfo()) MessageBoxHelper.ShowError("Не удалось обновить информацию о хранилище.", "Ошибка");
                    }
                    catch (Exception e)
                    {
                        MessageBoxHelper.ShowErrorAsync(e, "Ошибка");
                    }
                }
                finally
                {
                    // The finally block re-announces the info and re-enables reading whether the
                    // update succeeded, failed or threw.
                    RaisePropertyChanged("StorageInfo");
                    RaisePropertyChanged("Id");
                    CanRead = true;
                }
            });
        }

        private RelayCommand _readToFileCommand;

        public ICommand ReadToFileCommand
        {
            get
            {
                return _readToFileCommand ?? (_readToFileCommand = new RelayCommand(ReadAllToFile));
            }
        }

        private void ReadAllToFile(object parameter)
        {
            var indices = new List<int>();
            // Lists every section index in ascending order: 4 sections give 0, 1, 2, 3.
            for (var i = 0; i < StorageInfo.SectionsCount; i++)
            {
                indices.Add(i);
            }

            ReadToFile(indices);
        }
        
        private RelayCommand _readFromCurrentPosCommand;
        public ICommand ReadFromCurrentPosCommand
        {
            get
            {
                return _readFromCurrentPosCommand ?? (_readFromCurrentPosCommand = new RelayCommand(ReadFromCurrentPos));
            }
        }

        private void ReadFromCurrentPos(object parameter)
        {
            // Without this check, the backward walk would wrap past the start and repeat indices.
            if (SectionsCount > StorageInfo.SectionsCount)
            {
                MessageBoxHelper.ShowError("Превышено максимальное количество секций.", "Ошибка");
            }
            else
            {
                var indices = new List<int>();
                // Walks backwards from the current section and wraps to the last one. With 8
                // sections, current index 1 and SectionsCount 4, the result is 1, 0, 7, 6.
                var i = (int) StorageInfo.CurrentSectionIndex;
                while (indices.Count < SectionsCount)
                {
                    if (i < 0) i = (int) StorageInfo.SectionsCount - 1;
                    indices.Add(i);
                    i--;
                }
                ReadToFile(indices);
            }
        }
        
        private RelayCommand _readNotEmptyToFileCommand;

        public ICommand ReadNotEmptyToFileCommand
        {
            get
            {
                return _readNotEmptyToFileCommand ?? (_readNotEmptyToFileCommand = new RelayCommand(ReadNotEmptyToFile));
            }
        }

        private void ReadNotEmptyToFile(object parameter)
        {
            // NotEmptyMetadata stays empty until ReadAllMetadata has filled it.
            if (NotEmptyMetadata.Count == 0)
            {
                MessageBoxHelper.ShowError("Хранилище не содержит непустых секций.", "Ошибка");
                return;
            }
            ReadToFile(NotEmptyMetadata);
        }

        /// <summary>
        /// Скачать в файл содержимое секций по заданным метаданным
        /// </summary>
        public bool ReadToFile(List<SectionMetadata> metadata, Window owner = null)
        {
            // Indices are passed in the order of the metadata list.
            var indices = metadata.Select(meta => meta.Index).ToList();
            
            return ReadToFile(indices, owner);
        }
        
        /// <summary>
        /// Скачать в файл содержимое секций по заданным индексам
        /// </summary>
        public bool ReadToFile(List<int> indices, Window owner = null)
        {
            // The suggested file name is the current time in the configured format. Cancelling the
            // dialog returns false without starting anything.
            var dlg = new SaveFileDialog
            {
                FileName = DateTime.Now.ToString(Settings.Default.DefaultDateTimeFormat),
                DefaultExt = Settings.Default.StorageFileExtension,
                Filter = "Файл хранилища|*" + Settings.Default.StorageFileExtension
            };
            // Without an owner, the dialog is attached to the application's main window.
            if (owner == null) owner = Application.Current.MainWindow;
            var dlgRes = dlg.ShowDialog(owner);
            if (dlgRes != true) return false;
            
            CanRead = false;
            _isCancelled = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Model.ReadToFile(indices, DefaultReadToFileNumberOfAttempts, _defaultContinuePredicate, dlg.FileName);
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowErrorAsync(e, "Ошибка");
                }
                finally
                {
                    CanRead = true;
                }
            });
            // True means the download task was started, not that it succeeded; failures appear
            // later in an error box.
            return true;
        }

        private RelayCommand _readLastDataCommand;
        public ICommand ReadLastDataCommand
        {
            get
            {
                return _readLastDataCommand ?? (_readLastDataCommand = new RelayCommand(ReadLastData));
            }
        }

        private void ReadLastData(object parameter)
        {
            // Like ReadTimeRange, this needs metadata loaded first; ReadSectionsRange opens its
            // dialog without this check.
            if (NotEmptyMetadata.Count == 0)
            {
                MessageBoxHelper.ShowError("Хранилище не содержит непустых секций.", "Ошибка");
                return;
            }
            var dialog = new ReadTimeIntervalWindow(this) {Owner = Application.Current.MainWindow};
            dialog.ShowDialog();
        }

        private RelayCommand _readSectionsRangeCommand;

        public ICommand ReadSectionsRangeCommand
        {
            get
            {
                return _readSectionsRangeCommand ?? (_readSectionsRangeCommand = new RelayCommand(ReadSectionsRange));
            }
        }

        private void ReadSectionsRange(object parameter)
        {
            var dialog = new ReadSectionsRangeWindow(this) {Owner = Application.Current.MainWindow};
            dialog.ShowDialog();
        }
        
        private RelayCommand _readTimeRangeCommand;
        public ICommand ReadTimeRangeCommand
        {
            get
            {
                return _readTimeRangeCommand ?? (_readTimeRangeCommand = new RelayCommand(ReadTimeRange));
            }
        }

        private void ReadTimeRange(object parameter)
        {
            if (NotEmptyMetadata.Count == 0)
            {
                MessageBoxHelper.ShowError("Хранилище не содержит непустых секций.", "Ошибка");
                return;
            }
            var dialog = new ReadTimeRangeWindow(this) { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();
        }



                private RelayCommand _syncFileWithStorageCommand;
                public ICommand SyncFileWithStorageCommand
                {
                    get
                    {
                        return _syncFileWithStorageCommand ?? (_syncFileWithStorageCommand = new RelayCommand(SyncFileWithStorage));
                    }
                }
                void SyncFileWithStorage(object parameter)
                {
                

                }

                private RelayCommand _getSectionHashCommand;
                public ICommand GetSectionHashCommand
                {
                    get
                    {
                        return _getSectionHashCommand ??
                               (_getSectionHashCommand = new RelayCommand(GetSectionHash));
                    }
                }

                void GetSectionHash(object parameter)
                {
                    CanRead = false;
                    Task.Factory.StartNew(() =>
                    {
                        CanRead = true;
                    });
                }
        
        private RelayCommand _clearLogCommand;

        public ICommand ClearLogCommand
        {
            get { return _clearLogCommand ?? (_clearLogCommand = new RelayCommand(ClearLog)); }
        }

        private void ClearLog(object parameter)
        {
            // Queued on the Dispatcher, so it runs after any rows that LogStorageData has already
            // queued.
            Dispatcher.BeginInvoke(new Action(() => { StorageRows.Clear(); }));
        }

        private RelayCommand _cancelCommand;
        /// <summary>
        /// Команда отмены текущей операции
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel)); }
        }

        private void Cancel(object parameter)
        {
            // Cancellation is left to the model; the local cancel flag is not touched here.
            Model.Cancel();
        }

        private RelayCommand _readSectionsCommand;
        /// <summary>
        /// Команда считывания метаданных секций
        /// </summary>
        public ICommand ReadSectionsCommand
        {
            get
            {
                return _readSectionsCommand ??
                       (_readSectionsCommand = new RelayCommand(ReadSections));
            }
        }

        private void ReadSections(object parameter)
        {
            CanRead = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                }
                catch { }
                CanRead = true;
            });
        }

        private RelayCommand _readAllMetadataCommand;
        /// <summary>
        /// Команда считывания метаданных всех секций
        /// </summary>
        public ICommand ReadAllMetadataCommand
        {
            get
            {
                return _readAllMetadataCommand ?? (_readAllMetadataCommand = new RelayCommand(ReadAllMetadata));
            }
        }

        private void ReadAllMetadata(object parameter)
        {
            CanRead = false;
            StorageRows.Clear();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The result replaces Metadata even when its length does not match, so
                    // CanReadToFile follows the newest array.
                    Metadata = Model.ReadAllMetadata(NumberOfAttempts, _defaultContinuePredicate).ToArray();
                    // The empty and non-empty lists and the time bounds are updated only when one
                    // entry came back for every section; otherwise they keep their previous
                    // values.
                    if (Metadata.Length == StorageInfo.SectionsCount)
                    {
                        EmptyMetadata = Metadata.Where(meta => meta.IsEmpty).ToList();
                        NotEmptyMetadata = Metadata.Where(meta => !meta.IsEmpty).ToList();

                        if (NotEmptyMetadata.Count > 0)
                        {
                            // The bounds span the earliest and latest timestamps of the non-empty
                            // sections. With no non-empty sections, the old bounds stay.
                            BeginMetaDateTime = NotEmptyMetadata.Min(meta => meta.ShortDateTime.DateTime);
                            EndMetaDateTime = NotEmptyMetadata.Max(meta => meta.ShortDateTime.DateTime);
                        }
                    }
                    RaisePropertyChanged("CanReadToFile");
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowErrorAsync(e, "Ошибка");
                }
                CanRead = true;
            });
        }

        #endregion

    }
}
