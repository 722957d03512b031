/*
 * Contract that moves the wizard between pages by URI and through back and forward history, using
 * a WPF NavigationService passed in through SetNavigationProvider.
 */
using System;
using System.Windows.Navigation;

namespace TelneVia.UltrasonicEvalSoftware.Services.Interfaces
{
    public interface IWizardNavigationService
    {
        void SetNavigationProvider(NavigationService provider);
        void Navigate(Uri page);
        void GoBack();
        void GoForward();
    }
}
