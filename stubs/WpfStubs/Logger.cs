// Plain stand-in for the maker's WPFHelpers library, which no registry serves.
using System;
using System.IO;
using System.Windows.Media;

namespace WPFHelpers
{
    /// <summary>
    /// Appends timestamped lines to Logs/log.txt. The brush is accepted for compatibility and ignored.
    /// </summary>
    public class Logger
    {
        // Shared by all instances, since they all write the same file.
        private static readonly object Sync = new object();

        public void Write(string text, Brush brush = null)
        {
            lock (Sync)
            {
                Directory.CreateDirectory("Logs");
                File.AppendAllText(Path.Combine("Logs", "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
            }
        }
    }
}
