/*
 * Shows one LED as a bindable brush that follows the LED's glow status. One static timer, started
 * the first time the class is used, flips a shared phase every 600 ms and passes it to every
 * registered instance. Instances in a blinking, in-sync or anti-sync status then swap between
 * their active and inactive brush on each tick. Constant-on, disabled and undefined statuses set
 * the brush once, at the moment the status changes. Each constructed instance joins the static
 * list, and that list is locked both when adding and when ticking.
 */
using HUDPClient.Helpers;
using HUDP.Common.Packets.Statuses;
using System.Timers;
using System.Collections.Generic;

using System.Windows.Media;

using System.Windows;

namespace HUDPClient.ViewModels.Clients.Devices.BPR
{
    public class LedViewModel : NotifyPropertyChanged
    {
        public static Brush DefaultGrayBrush { get { return Brushes.LightGray; } }
        public static Brush DefaultRedBrush { get { return Brushes.DarkRed; } }
        public static Brush DefaultGreenBrush { get { return Brushes.DarkGreen; } }
        public static Brush DefaultOrangeBrush { get { return Brushes.Orange; } }

        /// <summary>
        /// Every LedViewModel ever constructed, so one timer can drive all of them; guarded by
        /// locking the list itself.
        /// </summary>
        private static readonly List<LedViewModel> AllLedViews;

        /// <summary>
        /// The shared blink phase, so all blinking LEDs switch on and off together.
        /// </summary>
        private static bool _isActive = false;
        
        static LedViewModel()
        {
            AllLedViews = new List<LedViewModel>();

            // Elapsed runs on a thread-pool thread, so Blink and the Brush notification happen off
            // the UI thread.
            var timer = new Timer(600);
            timer.Elapsed += (sender, args) =>
                {
                    // The lock stops the constructor from adding to the list during this foreach,
                    // which would otherwise throw because the collection changed while it was
                    // being enumerated.
                    lock (AllLedViews)
                    {
                        _isActive = !_isActive;
                        foreach (var ledView in AllLedViews)
                        {
                            ledView.Blink(_isActive);
                        }
                    }
                };
            timer.Start();
        }

        public Bpr2TLeds Led { get; private set; }

        private BPR_2T_LedGlowStatuses _status = BPR_2T_LedGlowStatuses.Disabled;
        public BPR_2T_LedGlowStatuses Status
        {
            get { return _status; }
            set
            {
                // An equal value returns at once, with no notifications and no brush reset.
                if (_status == value) return;
                _status = value;
                // The blinking statuses are not listed, so the brush keeps its current value until
                // the next timer tick sets it.
                switch (Status)
                {
                    case BPR_2T_LedGlowStatuses.ActiveConstantly:
                        Brush = _activeBrush;
                        break;
                    case BPR_2T_LedGlowStatuses.Disabled:
                    case BPR_2T_LedGlowStatuses.Undefined:
                        Brush = _inactiveBrush;
                        break;
                }
                RaisePropertyChanged("Status");
                RaisePropertyChanged("Description");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                RaisePropertyChanged("Description");
                RaisePropertyChanged("HaveDescription");
            }
        }

        public bool HaveDescription
        {
            get { return Description != null; }
        }

        private Brush _brush;
        public Brush Brush
        {
            get { return _brush; }
            set
            {
                _brush = value;
                RaisePropertyChanged("Brush");
            }
        }

        private readonly Brush _activeBrush, _inactiveBrush;
        public LedViewModel(Bpr2TLeds led, Brush activeBrush, Brush inactiveBrush)
        {
            Led = led;
            _activeBrush = activeBrush;
            _inactiveBrush = inactiveBrush;
            // Starting inactive matches the default Disabled status.
            Brush = _inactiveBrush;

            lock (AllLedViews)
            {
                AllLedViews.Add(this);
            }
        }

        private void Blink(bool isActive)
        {
            // All three blinking statuses get the same shared phase: a true phase gives the active
            // brush and the next tick the inactive one, so one full blink takes 1200 ms.
            if (Status == BPR_2T_LedGlowStatuses.ActiveBlinking || 
                Status == BPR_2T_LedGlowStatuses.ActiveInSynch || 
                Status == BPR_2T_LedGlowStatuses.ActiveAntiSynch)
            {
                Brush = isActive ? _activeBrush : _inactiveBrush;
            }
        }
    }
}
