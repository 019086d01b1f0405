/*
 * Lets the user choose a local-time window between the storage's earliest and latest metadata
 * times and reads every non-empty section stamped inside it to a file. Each change to MinDateTime
 * or MaxDateTime recomputes the list of section indices. Setting that list re-queries ReadCommand,
 * which is enabled only while the list is non-empty. Two buttons reset either end to its absolute
 * limit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDP.Common.Packets.StorageData;

namespace HUDPClient.Views.Devices.Common
{
    public partial class ReadTimeRangeWindow : INotifyPropertyChanged
    {
        public StorageViewModel Storage { get; }

        public DateTime AbsoluteMinDateTime
        {
            get
            {
                // Converted to local time so the bounds match the section times, which
                // UpdateSectionsToRead converts the same way.
                return Storage.BeginMetaDateTime.ToLocalTime();
            }
        }

        

        public DateTime AbsoluteMaxDateTime
        {
            get
            {
                return Storage.EndMetaDateTime.ToLocalTime();
            }
        }

        private DateTime _minDateTime;
        public DateTime MinDateTime
        {
            get
            {
                return _minDateTime;
            }
            set
            {
                _minDateTime = value;
                // The list is recomputed before the change notices, so SectionsToRead already
                // matches the new bound when bindings react.
                UpdateSectionsToRead();
                RaisePropertyChanged("MinDateTime");
                RaisePropertyChanged("DateTimeRange");
            }
        }
        
        private DateTime _maxDateTime;
        public DateTime MaxDateTime
        {
            get
            {
                return _maxDateTime;
            }
            set
            {
                _maxDateTime = value;
                UpdateSectionsToRead();
                RaisePropertyChanged("MaxDateTime");
                RaisePropertyChanged("DateTimeRange");
            }
        }

        public TimeSpan DateTimeRange
        {
            get
            {
                // This is negative when MinDateTime is after MaxDateTime. No section then passes
                // the filter, and reading is disabled.
                return MaxDateTime - MinDateTime;
            }
        }

        private List<int> _sectionsToRead;
        public List<int> SectionsToRead {
            get
            {
                return _sectionsToRead;



            }
            set
            {
                _sectionsToRead = value;
                RaisePropertyChanged("SectionsToRead");
                // Makes WPF re-run CanRead right away, so the read button reflects the new list
                // without waiting for further input.
                CommandManager.InvalidateRequerySuggested();
            }
        }


        public ReadTimeRangeWindow(StorageViewModel storage)
        {
            Storage = storage;

            // Storage must be set first because these setters read it. Setting MinDateTime while
            // MaxDateTime still holds DateTime.MinValue gives an empty list. Setting MaxDateTime
            // next then selects every non-empty section.
            MinDateTime = AbsoluteMinDateTime;
            MaxDateTime = AbsoluteMaxDateTime;

            InitializeComponent();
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
            if (Storage.ReadToFile(SectionsToRead, owner: this))
            {
                Close();
            }
        }

        private bool CanRead(object parameter)
        {
            return SectionsToRead.Count > 0;
        }

        private void UpdateSectionsToRead()
        {
            SectionsToRead = Storage.NotEmptyMetadata.Where(m =>
            {
                var dt = m.ShortDateTime.DateTime.ToLocalTime();
                // Both ends are included, and section times are converted to local time to match
                // the bounds. Example: bounds of 10:00 and 11:00 keep sections at 10:00 and 11:00
                // but not one at 11:01.
                return MinDateTime <= dt && dt <= MaxDateTime;
            }).Select(m => m.Index).ToList();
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
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            MaxDateTime = AbsoluteMaxDateTime;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            MinDateTime = AbsoluteMinDateTime;
        }
    }
}
