/*
 * Checks that the UsbException notification extension turns a TelneViaUsbException into an error
 * notification. The text is the localized string for the error code, followed by a blank line and
 * the exception's message when one is given, and the caption is passed through unchanged. A
 * recording INotificationService captures what Error receives.
 */
using System;
using TelneVia.Common.Localization;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.Usb;
using Xunit;

namespace TelneVia.UltrasonicEvalSoftware.Tests
{
    public class NotificationServiceExtensionsTests
    {
        [Theory]
        [InlineData(TelneViaUsbException.ErrorCode.INVALID_CONFIGURATION_FILE, null)]
        [InlineData(TelneViaUsbException.ErrorCode.ExternalError, "line 3: JMP")]
        public void UsbExceptionShowsTheLocalizedCode(TelneViaUsbException.ErrorCode code, string message)
        {
            // Points LocalizationProvider at the same Strings resources that the expected text is
            // read from below, so both sides resolve the same code text.
            LocalizationProvider.ResourceManager = Strings.ResourceManager;
            var notifications = new Notifications();

            notifications.UsbException(new TelneViaUsbException(code, message), "Caption");

            string text = Strings.ResourceManager.GetString("TelneViaUsbException.ErrorCode." + code);
            Assert.NotNull(text);
            Assert.Equal((message == null) ? text : text + Environment.NewLine + Environment.NewLine + message, notifications.Message);
            Assert.Equal("Caption", notifications.Caption);
        }

        /// <summary>
        /// Only Error records its arguments and the other methods do nothing, so the asserts fail
        /// if the extension reports through any other method.
        /// </summary>
        private class Notifications : INotificationService
        {
            public string Message { get; private set; }
            public string Caption { get; private set; }

            public void Error(string message, string caption)
            {
                Message = message;
                Caption = caption;
            }

            public void Warning(string message, string caption) { }

            public void Success(string message, string caption) { }

            public void Exception(Exception ex, string message = "", string details = "", string caption = "Error") { }
        }
    }
}
