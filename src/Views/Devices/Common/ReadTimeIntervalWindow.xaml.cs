/*
 * Lets the user choose how far back from the newest stored metadata time to read, as days, hours
 * and minutes, and reads every non-empty section stamped at or after that start to a file. The
 * length is kept in Settings.Default, so every instance of the window shares it. Changing Days,
 * Hours or Minutes rebuilds Interval, which moves BeginDateTime back from EndDateTime and raises
 * the notices that refresh the fields and the section list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Clients.Devices.Common;
using HUDP.Common.Packets.StorageData;

namespace HUDPClient.Views.Devices.Common
{
    /// <summary>
    /// Interaction logic for ReadTimeIntervalWindow.xaml
    /// </summary>
    public partial class ReadTimeIntervalWindow : INotifyPropertyChanged
    {
        public TimeSpan Interval
        {
            get
            {
                return Settings.Default.StorageComponent_ReadTimeInterval;
            }
            set
            {
                Settings.Default.StorageComponent_ReadTimeInterval = value;
                // Example: an EndDateTime of noon and an interval of 1 day 2 hours put
                // BeginDateTime at 10:00 the day before. BeginDateTime's setter raises Days, Hours
                // and Minutes, so all three fields refresh from the new Interval.
                BeginDateTime = new DateTime(EndDateTime.Ticks - Interval.Ticks);
                RaisePropertyChanged("SectionsToRead");
            }
        }

        DateTime _beginDateTime;
        public DateTime BeginDateTime {
            get
            {
                return _beginDateTime;
            }
            set
            {
                _beginDateTime = value;
                RaisePropertyChanged("BeginDateTime");
                RaisePropertyChanged("Days");
                RaisePropertyChanged("Hours");
                RaisePropertyChanged("Minutes");
            }
        }
        public DateTime EndDateTime
        {
            get
            {
                return Storage.EndMetaDateTime;
            }
        }

        public int Days
        {
            get
            {
                return Interval.Days;
            }
            set
            {
                // Rebuilding the TimeSpan with zero seconds drops any seconds held in the stored
                // interval. Days gets no range check here; only Hours and Minutes are checked.
                Interval = new TimeSpan(value, Interval.Hours, Interval.Minutes, 0);
                
            }
        }
        public int Hours
        {
            get
            {
                return Interval.Hours;
            }
            set
            {
                // TimeSpan would silently roll 24 hours into a day, so out-of-range values throw
                // instead of changing Days.
                if (0 > value || value > 23)
                    throw new ArgumentException();
                Interval = new TimeSpan(Interval.Days, value, Interval.Minutes, 0);

            }
        }
        public int Minutes
        {
            get
            {
                return Interval.Minutes;
            }
            set
            {
                if (0 > value || value > 59)
                    throw new ArgumentException();
                Interval = new TimeSpan(Interval.Days, Interval.Hours, value, 0);
            }
        }

        public List<SectionMetadata> SectionsToRead
        {
            get
            {
                // Only a lower bound is applied, so every non-empty section from BeginDateTime up
                // to the newest one is included.
                return
                    Storage.NotEmptyMetadata.Where(meta => meta.ShortDateTime.DateTime >= BeginDateTime).ToList();
            }
        }

        public StorageViewModel Storage { get; }

        public ReadTimeIntervalWindow(StorageViewModel storage)
        {
            Storage = storage;
            // Storage must be assigned first because EndDateTime reads it. BeginDateTime is set
            // before InitializeComponent so the bindings start from the saved interval.
            BeginDateTime = new DateTime(EndDateTime.Ticks - Interval.Ticks);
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
            if (Storage.ReadToFile(SectionsToRead, owner: this))
            {
                Close();
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up adds a day with no upper limit; wheel down stops at zero days.
            if (e.Delta > 0)
                Days++;
            else
                if (Days > 0)
                Days--;
        }

        private void TextBox_MouseWheel_1(object sender, MouseWheelEventArgs e)
        {
            // Both bounds are checked here so the Hours setter never throws on a wheel turn; a
            // zero delta changes nothing.
            if (e.Delta > 0 && Hours<23)
                Hours++;
            else if (e.Delta < 0 && Hours > 0)
                Hours--;
        }

        private void TextBox_MouseWheel_2(object sender, MouseWheelEventArgs e)
        {
            // Same clamping as for hours, with 59 as the upper bound so the Minutes setter never
            // throws.
            if (e.Delta > 0 && Minutes < 59)
                Minutes++;
            else if (e.Delta < 0 && Minutes > 0)
                Minutes--;
        }
    }
}
