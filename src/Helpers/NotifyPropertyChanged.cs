/*
 * Base class for bindable objects: subclasses call RaisePropertyChanged with a property name, and
 * it fires PropertyChanged only when there are subscribers.
 */
using System.ComponentModel;

namespace HUDPClient.Helpers
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Происходит при изменении некоторого свойства объекта.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
