/*
 * Holds one line of text and its brush, black by default.
 */
using System.Windows.Media;

namespace HUDPClient.Helpers.TextViewing
{
    public class TextEntry : NotifyPropertyChanged
    {
        public string Message { get; set; }

        public Brush TextBrush { get; set; } = Brushes.Black;
    }
}
