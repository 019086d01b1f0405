/*
 * Lets the user pick an inclusive range of storage section indices and reads those sections to a
 * file through the StorageViewModel passed in. MinIndex and MaxIndex are checked against the
 * storage's section count and announce their changes for binding. ReadCommand and the button
 * handler both turn the range into a list of indices, and the window closes only when ReadToFile
 * returns true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;

namespace HUDPClient.Views.Devices.Common
{
    public partial class ReadSectionsRangeWindow : INotifyPropertyChanged
    {

        public StorageViewModel Storage { get; }

        int _minIndex;
        public int MinIndex
        {
            get
            {
                return _minIndex;
            }
            set
            {
                // Valid indices run from 0 to SectionsCount - 1: with 10 sections, 0 to 9 pass,
                // while 10 or -1 throws ArgumentException and leaves the field unchanged.
                if (0 > value || value >= Storage.StorageInfo.SectionsCount)
                    throw new System.ArgumentException();

                _minIndex = value;
                RaisePropertyChanged("MinIndex");

            }
        }

        int _maxIndex;
        public int MaxIndex
        {
            get
            {
                return _maxIndex;
            }
            set
            {
                if (0 > value || value >= Storage.StorageInfo.SectionsCount)
                    throw new System.ArgumentException();

                _maxIndex = value;
                RaisePropertyChanged("MaxIndex");

            }
        }

        public ReadSectionsRangeWindow(StorageViewModel storage)
        {
            // Storage must be assigned before InitializeComponent, because the index setters read
            // StorageInfo.SectionsCount through it.
            Storage = storage;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                var newPropertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
                handler(this, newPropertyChangedEventArgs);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var list = new List<int>();
            // Both ends are included: MinIndex 2 and MaxIndex 4 give 2, 3 and 4. If MaxIndex is
            // below MinIndex, the list stays empty.
            for (var i = MinIndex; i <= MaxIndex; ++i)
                list.Add(i);

            if (Storage.ReadToFile(list, owner: this))
            {
                Close();
            }
            
        }

        private RelayCommand _readCommand;
        public ICommand ReadCommand
        {
            get
            {
                return _readCommand ??
                       (_readCommand = new RelayCommand(Read, CanRead));
            }
        }

        private void Read(object parameter)
        {
            var list = new List<int>();
            for (var i = MinIndex; i <= MaxIndex; ++i)
                list.Add(i);

            if (Storage.ReadToFile(list, owner: this))
            {
                Close();
            }
        }

        private bool CanRead(object parameter)
        {
            // Keeps the command disabled while the range is reversed; equal indices still allow
            // reading one section.
            return (MaxIndex >= MinIndex);
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
