// Stand-in for TelneVia.Common's notification service: message boxes with the matching icon.
using System;
using System.Windows;
using TelneVia.Common.Services.Interfaces;

namespace TelneVia.Common.Services
{
    public class NotificationService : INotificationService
    {
        public void Error(string message, string caption) => Show(message, caption, MessageBoxImage.Error);

        public void Warning(string message, string caption) => Show(message, caption, MessageBoxImage.Warning);

        public void Success(string message, string caption) => Show(message, caption, MessageBoxImage.Information);

        public void Exception(Exception ex, string message = "", string details = "", string caption = "Error")
        {
            string text = string.IsNullOrWhiteSpace(message) ? ex.Message : message;
            if (!string.IsNullOrWhiteSpace(details))
            {
                text += Environment.NewLine + Environment.NewLine + details;
            }
            Show(text, caption, MessageBoxImage.Error);
        }

        private static void Show(string message, string caption, MessageBoxImage icon)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, icon);
        }
    }
}
