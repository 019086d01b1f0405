/*
 * Wraps a named test action with its outcome, run time, exception and note, and raises change
 * notifications for binding. Execute times the action and passes it the Test itself, so the action
 * can write Note. The test is marked Passed unless the action throws; on a throw the exception is
 * kept and the test is Failed. Reset returns State, time and exception to their starting values.
 */
using System;
using System.Windows.Media;
using HUDPClient.Helpers;

namespace HUDPClient.ViewModels.Tests
{
    public class Test : NotifyPropertyChanged
    {
        public string Description { get; }
        private TestStates _state = TestStates.None;

        public TestStates State
        {
            get => _state;
            private set
            {
                _state = value;
                RaisePropertyChanged("State");
                // StateBrush is derived from State, so it is announced with every state change.
                RaisePropertyChanged("StateBrush");
            }
        }

        public Brush StateBrush
        {
            get
            {
                switch (State)
                {
                    case TestStates.Passed:
                        return Brushes.Green;
                    case TestStates.Failed:
                        return Brushes.Red;
                    default:
                        return Brushes.Black;
                }
            }
        }

        public TimeSpan ElapsedTime
        {
            get => _elapsedTime;
            set
            {
                _elapsedTime = value;
                RaisePropertyChanged("ElapsedTime");
            }
        }

        public Exception Exception
        {
            get => _exception;
            private set
            {
                _exception = value;
                RaisePropertyChanged("Exception");
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                RaisePropertyChanged("Note");
            }
        }


        private readonly System.Action<Test> _action;
        private System.Exception _exception;
        private System.TimeSpan _elapsedTime;
        private string _note;
        private readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        public Test(string description, System.Action<Test> action)
        {
            Description = description;
            _action = action;
        }

        /// <summary>
        /// State is set only here and in Reset, so after the try it is either InProgress or Failed.
        /// A new run does not clear an earlier Exception or Note.
        /// </summary>
        public TestStates Execute()
        {
            _stopwatch.Restart();
            State = TestStates.InProgress;
            try
            {
                _action.Invoke(this);
            }
            catch (Exception ex)
            {
                Exception = ex;
                State = TestStates.Failed;
            }
            if (State != TestStates.Failed)
                State = TestStates.Passed;
            _stopwatch.Stop();
            // Written after the state change, so the measured time also covers the Passed or
            // Failed notifications.
            ElapsedTime = _stopwatch.Elapsed;
            return State;
        }

        public void Reset()
        {
            State = TestStates.None;
            ElapsedTime = TimeSpan.Zero;
            Exception = null;
        }
    }
}
