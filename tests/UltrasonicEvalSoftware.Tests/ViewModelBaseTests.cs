/*
 * Checks ViewModelBase with a fake IAssemblyInfoService and a real HelpService. The information
 * commands set and clear the help text and its visibility. The app title, name, version and
 * storage path come from the assembly info service.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Services;
using TelneVia.UltrasonicEvalSoftware.ViewModels;
using Xunit;

namespace TelneVia.UltrasonicEvalSoftware.Tests
{
    public class ViewModelBaseTests
    {
        private readonly ViewModelBase viewModel = new ViewModelBase(new AssemblyInfo(), new HelpService());

        [Fact]
        public void InformationCommandsShowAndHideTheHelp()
        {
            var changed = new List<string>();
            // Records the order of property changes: showing is expected to raise Text before
            // ShowHelp, and hiding to raise only ShowHelp.
            viewModel.HelpInfo.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            viewModel.ShowInformationCommand.Execute("Help text");

            Assert.Equal("Help text", viewModel.HelpInfo.Text);
            Assert.True(viewModel.HelpInfo.ShowHelp);

            viewModel.HideInformationCommand.Execute(null);

            Assert.False(viewModel.HelpInfo.ShowHelp);
            Assert.Equal(new[] { "Text", "ShowHelp", "ShowHelp" }, changed);
        }

        [Fact]
        public void AppInformationComesFromTheAssemblyInfo()
        {
            Assert.Equal("Title", viewModel.AppTitle);
            Assert.Equal("Ultrasonic Evaluation Software", viewModel.AppName);
            // The name and version are expected from the file version info of the assembly that
            // defines ViewModelBase, which the fake returns. Changing that assembly's version
            // metadata breaks these two asserts.
            Assert.Equal("1.2.3.0", viewModel.AppVersion);
            Assert.Equal("Storage", viewModel.LocalStoragePath);
        }

        private class AssemblyInfo : IAssemblyInfoService
        {
            public string GetEntryAssemblyTitle() => "Title";

            public FileVersionInfo GetEntryAssemblyFileVersionInfo() => FileVersionInfo.GetVersionInfo(typeof(ViewModelBase).Assembly.Location);

            public string GetLocalStoragePath() => "Storage";
        }
    }
}
