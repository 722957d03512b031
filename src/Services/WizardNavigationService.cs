/*
 * Forwards wizard page navigation to a WPF NavigationService supplied through
 * SetNavigationProvider. Until one is set, Navigate, GoBack and GoForward do nothing because of
 * the null-conditional calls. All members are virtual, so subclasses can replace them.
 */
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using System;
using System.Windows.Navigation;

namespace TelneVia.UltrasonicEvalSoftware.Services
{
    public class WizardNavigationService : IWizardNavigationService
    {
        protected NavigationService NavigationService { get; set; }

        public virtual void SetNavigationProvider(NavigationService provider)
        {
            this.NavigationService = provider; 
        }
        
        public virtual void Navigate(Uri page)
        {
            this.NavigationService?.Navigate(page);
        }

        public virtual void GoBack()
        {
            this.NavigationService?.GoBack();
        }

        public virtual void GoForward()
        {
            this.NavigationService?.GoForward();
        }
    }
}
