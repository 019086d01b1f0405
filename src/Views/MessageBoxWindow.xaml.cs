/*
 * Builds a modal dialog with Russian-labelled buttons. The constructor fills in the caption, text
 * and icon, chooses an owner and adds one button per answer. Each button's click stores its answer
 * in Result and closes the window. The static Show methods build the window and run ShowDialog on
 * the application's dispatcher, then return Result once the dialog has closed. They can also close
 * the dialog themselves after a timeout.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using HUDPClient.Extensions;

namespace HUDPClient.Views
{
    /// <summary>
    /// The program's message box: the text, an icon and the buttons, whose choice is the result.
    /// The static Show methods can be called from any thread.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public MessageBoxWindow(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            InitializeComponent();
            Title = caption;
            MessageText.Text = messageBoxText;
            // MessageBoxImage.None gives a null icon, so the image source stays null.
            IconImage.Source = GetIcon(icon)?.ToImageSource();
            // When no main window has been set, Application.MainWindow is the first window
            // created. A box shown before the real main window could therefore be its own
            // MainWindow, and setting a window as its own owner fails. The box is also left
            // unowned while the main window is not yet loaded.
            Owner = Application.Current.MainWindow != this && Application.Current.MainWindow?.IsLoaded == true ? Application.Current.MainWindow : null;

            switch (button)
            {
                case MessageBoxButton.OK:
                    AddButton("ОК", MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton("ОК", MessageBoxResult.OK);
                    AddButton("Отмена", MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton("Да", MessageBoxResult.Yes);
                    AddButton("Нет", MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton("Да", MessageBoxResult.Yes);
                    AddButton("Нет", MessageBoxResult.No);
                    AddButton("Отмена", MessageBoxResult.Cancel);
                    break;
            }
        }

        private void AddButton(string content, MessageBoxResult result)
        {
            // Only the first button added gets IsDefault, so Enter picks OK or Yes.
            var button = new Button { Content = content, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), IsDefault = Buttons.Children.Count == 0 };
            button.Click += (s, e) =>
            {
                Result = result;
                Close();
            };
            Buttons.Children.Add(button);
        }

        /// <summary>
        /// Hand and Stop share Error's value, Exclamation shares Warning's and Asterisk shares
        /// Information's, so these aliases map too; None and any other value return null.
        /// </summary>
        private static Icon GetIcon(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(messageBoxText, caption, button, icon, null);
        }

        /// <summary>
        /// Closes the window after the timeout; the result is then None.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, TimeSpan? timeout)
        {
            // Dispatcher.Invoke runs the lambda on the UI thread and blocks the calling thread
            // until it returns, so a worker thread gets the answer as a plain return value.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new MessageBoxWindow(messageBoxText, caption, button, icon);
                if (timeout.HasValue)
                {
                    // A DispatcherTimer ticks on the dispatcher thread, which keeps window.Close
                    // on the thread that owns the window. Stopping it in Tick makes it fire at
                    // most once, and the Closed handler stops it when the user answers first.
                    var timer = new DispatcherTimer { Interval = timeout.Value };
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();
                        window.Close();
                    };
                    timer.Start();
                    window.Closed += (s, e) => timer.Stop();
                }
                window.ShowDialog();
                return window.Result;
            });
        }

        public static MessageBoxResult ShowError(string messageBoxText)
        {
            return Show(messageBoxText, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
