/*
 * Shows message boxes through MessageBoxWindow, either blocking and returning the result or
 * fire-and-forget on a task. The error variants fix the OK button, the error icon and a default
 * caption.
 */
using HUDPClient.Views;
using System;
using System.Windows;
using System.Windows.Threading;

namespace HUDPClient.Helpers
{
    public static class MessageBoxHelper
    {
        static MessageBoxHelper()
        {
            // Captures the application dispatcher when the class is first touched, so
            // Application.Current must exist by then.
            Dispatcher = Application.Current.Dispatcher;
        }

        private static readonly Dispatcher Dispatcher;

        public const string DefaultErrorCaption = "Ошибка";

        /// <summary>
        /// Only the exception's message text is shown, not its type or stack.
        /// </summary>
        public static void ShowErrorAsync(Exception ex, string caption = DefaultErrorCaption)
        {
            ShowErrorAsync(ex.Message, caption);
        }

        private static void ShowErrorAsync(string text, string caption = DefaultErrorCaption)
        {
            ShowAsync(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowError(string text, string caption = DefaultErrorCaption)
        {
            Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowAsync(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Runs the window on a background task; the caller does not wait, and the result is
            // discarded.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                MessageBoxWindow.Show(messageBoxText, caption, button, icon);
            });
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBoxWindow.Show(messageBoxText, caption, button, icon);
        }
    }
}
