/*
 * Event data telling listeners whether the X axis, the Y axis, or both changed.
 */
using System;

namespace HUDPClient.ViewModels.Plots
{
    public class ViewportChangedEventArgs : EventArgs
    {
        public bool XAxisChanged { get; set; }
        public bool YAxisChanged { get; set; }
    }
}
