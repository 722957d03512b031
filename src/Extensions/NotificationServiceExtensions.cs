/*
 * Shows a USB exception as a localized error dialog. The type name and value of the error code
 * form the localization key. The exception message is appended only when it adds text beyond the
 * code itself.
 */
using System;
using System.Linq;
using TelneVia.Common.Localization;
using TelneVia.Common.Services.Interfaces;
using TelneVia.Usb;

namespace TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions
{
    internal static class NotificationServiceExtensions
    {
        public static void UsbException(this INotificationService service, TelneViaUsbException usbEx, string caption = "Error")
        {
            // generate localization key based on the error code type
            string typename = usbEx.Code.GetType().ToString().Replace('+', '.');
            if (typename.Contains("."))
            {
                string[] split = typename.Split('.');
                if (split.Length > 2)
                {
                    // Keeps only the last two name segments. A nested enum type A.B.Outer+Code
                    // becomes A.B.Outer.Code and then Outer.Code, so the key reads
                    // Outer.Code.Value.
                    typename = split[split.Length - 2] + '.' + split.Last();
                }
            }

            string message = LocalizationProvider.Localize(string.Format("{0}.{1}", typename, usbEx.Code));

            if (!string.IsNullOrWhiteSpace(usbEx.Message))
            {
                // A message equal to the code's own text would only repeat it, so it is left out.
                if (usbEx.Message != usbEx.Code.ToString())
                {
                    message = message + Environment.NewLine + Environment.NewLine + usbEx.Message;
                }
            }

            service.Error(message, caption);
        }
    }
}
