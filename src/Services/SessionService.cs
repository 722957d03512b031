/*
 * Wraps loading and saving of chip sessions to files, turning the Session class's results and
 * exceptions into a simple status for callers. Load and Save do the work, and every other public
 * method forwards to them with either null settings or a preset SessionSettings that switches on
 * one group of flags. Load reports a missing file through the notification service and logs other
 * failures. When the chip type does not match, it asks the user through the dialog service whether
 * to retry. Load results are tri-state: true or false from the session, false on error, and null
 * when there is no device or the user declines.
 */
using TelneVia.Common.Services.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.Session;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using System.IO;
using At2Tools.Shepherd.Logging;
using TelneVia.UltrasonicEvalSoftware.Localization;
using System;
using System.Windows;

namespace TelneVia.UltrasonicEvalSoftware.Services
{
    public class SessionService : ISessionService
    {
        #region Focused services

        /// <summary>
        /// Used only to report a missing file in Load.
        /// </summary>
        private INotificationService NotificationService { get; }
        /// <summary>
        /// Used only for the chip-type mismatch question in Load.
        /// </summary>
        private IDialogService DialogService { get; }


        #endregion Focused services

        public SessionService(
            INotificationService notificationService,
            IDialogService dialogService)
        {
            this.NotificationService = notificationService;
            this.DialogService = dialogService;
        }

        /// <summary>
        /// Returns null for a null device without touching the file. The file's existence is
        /// checked before a Session is built, so a missing path gives an error notification and
        /// false rather than an exception.
        /// </summary>
        public bool? Load(Chip deviceInterface, string filePath, SessionSettings settings = null)
        {
            if (deviceInterface is object)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        var session = new Session(deviceInterface, filePath, settings);

                        // This inner handler only deals with the chip-type mismatch from the first
                        // load attempt. The retry with the override runs inside the catch block,
                        // so its exceptions go to the outer handlers.
                        try
                        {
                            return session.Load();
                        }
                        catch (TelneViaUsbException e)
                        {
                            // Any other error code is rethrown at the end of this block, caught by
                            // the outer TelneViaUsbException handler, logged, and returned as
                            // false.
                            if (e.Code == TelneViaUsbException.ErrorCode.AS6031_SESSION_LOAD_CHIP_TYPE_MISMATCH)
                            { 
                                bool result = DialogService.Confirm(Strings.DialogLoadSessionChipTypeMismatchMessage, 
                                    Strings.DialogLoadSessionChipTypeMismatchTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No);

                                // A yes answer repeats the load with chipMismatchOverride set. A
                                // no answer returns null, which separates a user cancel from a
                                // failed load.
                                if(result)
                                { 
                                    return session.Load(chipMismatchOverride: true);
                                }
                                else
                                {
                                    return null;
                                }
                            }

                            throw e;
                        }
                    }
                    else
                    {
                        NotificationService.Error(string.Format(Strings.ErrorFileNotFoundMessage, filePath), Strings.ErrorFileNotFoundTitle);
                        return false;
                    }
                }
                catch (TelneViaUsbException ex)
                {
                    // Both handlers log and return false, so the result alone does not tell a
                    // device error from any other exception.
                    Log.Exception(ex);
                    return false;
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike Load, Save neither checks the path first nor asks the user anything. It returns
        /// true only when Session.Save returns without throwing, and false for a null device or for
        /// any exception, which is logged.
        /// </summary>
        public bool Save(Chip deviceInterface, string filePath, SessionSettings settings = null)
        { 
            if (deviceInterface is object)
            {
                try
                {
                    var session = new Session(deviceInterface, filePath, settings);
                    
                    session.Save();
                    return true;
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }

            return false;
        }

        /// <summary>
        /// Passes null settings, leaving it to Session to decide what a missing settings object
        /// means.
        /// </summary>
        public bool? LoadAll(Chip deviceInterface, string filePath)
        {
            return Load(deviceInterface, filePath, settings: null);
        }

        public bool SaveAll(Chip deviceInterface, string filePath)
        {
            return Save(deviceInterface, filePath, settings: null);
        }

        /// <summary>
        /// Sets CR and SHR and clears the other four flags; SaveConfig uses the same set.
        /// </summary>
        public bool? LoadConfig(Chip deviceInterface, string filePath)
        {
            return Load(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = true,
                SHR = true,
                FWC = false,
                FWD = false,
                CMM = false,
                CFMM = false
            });
        }

        public bool SaveConfig(Chip deviceInterface, string filePath)
        {
            return Save(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = true,
                SHR = true,
                FWC = false,
                FWD = false,
                CMM = false,
                CFMM = false
            });
        }

        /// <summary>
        /// Only FWD is set, matching SaveFirmwareData. FWC is false in every preset in this class.
        /// </summary>
        public bool? LoadFirmwareData(Chip deviceInterface, string filePath)
        {
            return Load(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = true,
                CMM = false,
                CFMM = false
            });
        }

        public bool SaveFirmwareData(Chip deviceInterface, string filePath)
        {
            return Save(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = true,
                CMM = false,
                CFMM = false
            });
        }

        /// <summary>
        /// Only CMM is set, matching SaveCustomMemory.
        /// </summary>
        public bool? LoadCustomMemory(Chip deviceInterface, string filePath)
        {
            return Load(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = false,
                CMM = true,
                CFMM = false
            });
        }

        public bool SaveCustomMemory(Chip deviceInterface, string filePath)
        {
            return Save(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = false,
                CMM = true,
                CFMM = false
            });
        }

        /// <summary>
        /// Only CFMM is set, matching SaveCustomFlags.
        /// </summary>
        public bool? LoadCustomFlags(Chip deviceInterface, string filePath)
        {
            return Load(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = false,
                CMM = false,
                CFMM = true
            });
        }

        public bool SaveCustomFlags(Chip deviceInterface, string filePath)
        {
            return Save(deviceInterface, filePath, settings: new SessionSettings()
            {
                CR = false,
                SHR = false,
                FWC = false,
                FWD = false,
                CMM = false,
                CFMM = true
            });
        }


    }
}
