/*
 * Base view model holding application metadata and the help panel state. The constructor reads the
 * title, product name, file version and local storage path from IAssemblyInfoService and the
 * HelpInfo object from IHelpService. The show and hide commands then edit that HelpInfo in place.
 */
using At2Tools.Data;
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class ViewModelBase : BindableBase
    {
        DelegateCommand<string> showInformationCommand;
        DelegateCommand hideInformationCommand;

        public string AppTitle { get; }
        public string AppName { get; }
        public string AppVersion { get; }
        public string LocalStoragePath { get; }

        public HelpInfo HelpInfo { get; }

        /// <summary>
        /// Both commands are created on first read and cached in their fields.
        /// </summary>
        public DelegateCommand<string> ShowInformationCommand => showInformationCommand ?? (showInformationCommand = new DelegateCommand<string>(ExecuteShowInformationCommand));
        public DelegateCommand HideInformationCommand => hideInformationCommand ?? (hideInformationCommand = new DelegateCommand(ExecuteHideInformationCommand));

        protected IAssemblyInfoService AssemblyInfoService { get; private set; }

        protected IHelpService HelpService { get; private set; }

        public ViewModelBase(
            IAssemblyInfoService assemblyInfoService,
            IHelpService helpService)
        {
            this.AssemblyInfoService = assemblyInfoService;

            this.HelpService = helpService;
            // HelpService is assigned before this call, which reads it; the assembly service is
            // likewise assigned before the metadata reads.
            HelpInfo = HelpService.GetHelpInfo();

            AppTitle = AssemblyInfoService.GetEntryAssemblyTitle();
            AppName = AssemblyInfoService.GetEntryAssemblyFileVersionInfo().ProductName;
            AppVersion = AssemblyInfoService.GetEntryAssemblyFileVersionInfo().FileVersion;
            LocalStoragePath = AssemblyInfoService.GetLocalStoragePath();
        }

        /// <summary>
        /// Puts the given text into HelpInfo and shows it; a null param is stored as it is.
        /// </summary>
        public void ExecuteShowInformationCommand(string param)
        {
            HelpInfo.Text = param;
            HelpInfo.ShowHelp = true;
        }
        /// <summary>
        /// Hides the help panel but keeps its last text.
        /// </summary>
        public void ExecuteHideInformationCommand()
        {
            HelpInfo.ShowHelp = false;
        }
    }
}
