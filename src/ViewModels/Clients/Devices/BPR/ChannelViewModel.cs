using HUDPClient.Helpers;

namespace HUDPClient.ViewModels.Clients.Devices.BPR
{
    public class ChannelViewModel : NotifyPropertyChanged
    {
        private int _q;
        private int _i;
        private double _amplitude;
        private double _phase;
        private double _relativePhase;

        public int Index { get; private set; }

        public ChannelViewModel(int index) { Index = index; }

        /// <summary>
        /// Returns the index, so any control that falls back to ToString shows the channel by its
        /// number.
        /// </summary>
        public override string ToString()
        {
            return Index.ToString();
        }

        public int I
        {
            get { return _i; }
            set
            {
                _i = value;
                RaisePropertyChanged("I");
            }
        }

        public int Q
        {
            get { return _q; }
            set
            {
                _q = value;
                RaisePropertyChanged("Q");
            }
        }

        public double Amplitude
        {
            get { return _amplitude; }
            set
            {
                _amplitude = value;
                RaisePropertyChanged("Amplitude");
            }
        }

        public double Phase
        {
            get { return _phase; }
            set
            {
                _phase = value;
                RaisePropertyChanged("Phase");
            }
        }

        public double RelativePhase
        {
            get { return _relativePhase; }
            set
            {
                _relativePhase = value;
                RaisePropertyChanged("RelativePhase");
            }
        }
    }
}
