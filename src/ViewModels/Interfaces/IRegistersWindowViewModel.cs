/*
 * Contract for the registers window. It has two collections of configuration register words, one
 * named for RAM and one for the UI. Its commands read and transfer, reload from RAM, and write all
 * words or a single word back to RAM.
 */
using TelneVia.Common.Commands;
using static TelneVia.Usb.AS6031;
using System.Collections.Generic;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IRegistersWindowViewModel
    {
        ICollection<DWord> ConfigRegistersRam { get; }
        ICollection<DWord> ConfigRegistersUi { get; }
        DelegateCommand ReadAndTransferCommand { get; }
        DelegateCommand ReloadRamRegistersCommand { get; }
        DelegateCommand WriteAllToRamCommand { get; }
        /// <summary>
        /// Takes the single DWord to write as its argument.
        /// </summary>
        DelegateCommand<DWord> WriteToRamCommand { get; }
    }
}
