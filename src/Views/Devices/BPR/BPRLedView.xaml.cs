using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using HUDP.Common.Packets.Statuses;

namespace HUDPClient.Views.Devices.BPR
{
    public partial class BPRLedView : INotifyPropertyChanged
    {
        #region Constructors

        public BPRLedView()
        {
            InitializeComponent();
            lock (_allLedViews) _allLedViews.Add(this);
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// Runs from the LedStatus property callback. The active brush is read here on the UI
        /// thread, outside the lock, before any status can make Blink need it. The status is
        /// copied under the lock so that Blink, which runs on the timer thread, sees a consistent
        /// value. GreenIsOn and Off get a fixed brush here. Every other state keeps its brush until
        /// Blink changes it.
        /// </summary>
        public void OnLedStatusChanged()
        {
            var activeBrush = _ActiveBrush;
            lock (_syncRoot)
            {
                _ledStatus = LedStatus;
                switch (LedStatus)
                {
                    case BPR_2T_LedGlowStatuses.GreenIsOn:
                        LedBrush = activeBrush;
                        break;
                    case BPR_2T_LedGlowStatuses.Off:
                        LedBrush = DefaultBrush;
                        break;
                    
                }
            }
            RaisePropertyChanged("LedStatus");
        }

        #endregion Event handlers

        #region Instance methods

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Instance methods

        public static readonly DependencyProperty LedStatusProperty;
        private BPR_2T_LedGlowStatuses _ledStatus;

        public BPR_2T_LedGlowStatuses LedStatus
        {
            get => (BPR_2T_LedGlowStatuses) GetValue(LedStatusProperty);
            set => SetValue(LedStatusProperty, value);
        }

        /// <summary>
        /// WPF calls this on every change of LedStatus. It forwards to the instance handler.
        /// </summary>
        private static void LedStatusPropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BPRLedView) obj).OnLedStatusChanged();
        }

        public static readonly DependencyProperty ActiveBrushProperty;
        private Brush _activeBrush;

        public Brush ActiveBrush
        {
            get => (Brush) GetValue(ActiveBrushProperty);
            set => SetValue(ActiveBrushProperty, value);
        }

        /// <summary>
        /// Reads ActiveBrush through the Dispatcher, since a dependency property can only be read on
        /// its owner thread. The first non-null value is cached, so later changes to ActiveBrush
        /// are not picked up; OnLedStatusChanged fills the cache before Blink reads it.
        /// </summary>
        private Brush _ActiveBrush
        {
            get
            {
                if (_activeBrush == null)
                {
                    try
                    { 
                        Dispatcher.Invoke(new Action(() => _activeBrush = ActiveBrush));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        throw;
                    }
                }
                return _activeBrush;
            }
        }

        private Brush _ledBrush;

        public Brush LedBrush
        {
            // An unset brush shows as the light gray default.
            get => _ledBrush ?? DefaultBrush;
            set
            {
                _ledBrush = value;
                RaisePropertyChanged("LedBrush");
            }
        }
 
        private readonly object _syncRoot = new object();

        private static readonly List<BPRLedView> _allLedViews = new List<BPRLedView>();

        private static bool _isActive;

        private readonly Brush DefaultBrush = Brushes.LightGray;

        #region Instance methods

        /// <summary>
        /// Only the blinking-type states toggle. The shared phase picks the active brush on one
        /// tick and the default on the next.
        /// </summary>
        private void Blink(bool isActive)
        {
            lock (this._syncRoot)
            {
                if (this._ledStatus == BPR_2T_LedGlowStatuses.GreenIsBlinking
                    || this._ledStatus == BPR_2T_LedGlowStatuses.RedIsOn
                    || this._ledStatus == BPR_2T_LedGlowStatuses.AllLedsGlowBlinkingSequence)
                {
                    this.LedBrush = isActive ? this._ActiveBrush : this.DefaultBrush;
                }
            }
        }

        #endregion Instance methods

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        static BPRLedView()
        {
            // A new view starts in the Off state.
            LedStatusProperty = DependencyProperty.Register("LedStatus", typeof(BPR_2T_LedGlowStatuses), typeof(BPRLedView),
                new UIPropertyMetadata(BPR_2T_LedGlowStatuses.Off, LedStatusPropertyChangedCallback));

            // Blue is used when no ActiveBrush is set.
            ActiveBrushProperty = DependencyProperty.Register("ActiveBrush", typeof(Brush), typeof(BPRLedView),
                new UIPropertyMetadata(Brushes.Blue));

            // The timer fires every 600 ms on a thread-pool thread. Each tick flips one shared
            // phase for all views, so they blink in step with a 1.2 s full cycle.
            var timer = new Timer(600);
            timer.Elapsed += (sender, args) =>
            {
                lock (_allLedViews)
                {
                    _isActive = !_isActive;

                    foreach (var ledview in _allLedViews)
                    {
                        ledview.Blink(_isActive);
                    }
                }
            };
            timer.Start();
        }

    }

}
