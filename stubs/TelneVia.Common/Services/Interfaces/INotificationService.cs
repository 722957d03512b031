// Stand-in for TelneVia.Common's user notification service interface.
using System;

namespace TelneVia.Common.Services.Interfaces
{
    public interface INotificationService
    {
        void Error(string message, string caption);

        void Warning(string message, string caption);

        void Success(string message, string caption);

        /// <summary>
        /// Shows an exception: the message (or the exception's own when empty) and the details.
        /// </summary>
        void Exception(Exception ex, string message = "", string details = "", string caption = "Error");
    }
}
