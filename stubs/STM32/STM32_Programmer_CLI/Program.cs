// Stand-in for ST's STM32CubeProgrammer command line tool, as the PicoProg Lite firmware update calls it:
// "-l usb" lists one DFU device, "-c port=usb1 ... -d <file> <address> -v" downloads and verifies the file.
using System;
using System.IO;

int fileIndex = Array.IndexOf(args, "-d") + 1;
if (args.Length > 1 && args[0] == "-l" && args[1] == "usb")
{
    Console.WriteLine("===== DFU Interface   =====");
    Console.WriteLine("Total number of available STM32 device in DFU mode: 1");
    Console.WriteLine("  Device Index           : USB1");
    Console.WriteLine("  USB Bus Number         : 001");
    Console.WriteLine("  Product ID             : DFU in FS Mode");
    Console.WriteLine("  Serial number          : 000000000000");
    return 0;
}
if (fileIndex == 0 || fileIndex >= args.Length)
{
    Console.WriteLine("Error: unsupported command line");
    return 1;
}

string file = args[fileIndex];
if (!File.Exists(file))
{
    Console.WriteLine($"Error: file does not exist: {file}");
    return 1;
}
Console.WriteLine("Device name : STM32F07x");
Console.WriteLine($"Opening and parsing file: {Path.GetFileName(file)}");
const int FlashStart = 0x08000000, PageSize = 2048;
for (int page = 0; page * PageSize < new FileInfo(file).Length; page++)
{
    Console.WriteLine($"erasing sector {page:D4} @: 0x{FlashStart + page * PageSize:X8} done");
}
Console.WriteLine("Download in Progress:");
for (int percent = 0; percent <= 100; percent += 25)
{
    Console.WriteLine($"{percent}%");
}
Console.WriteLine("File download complete");
Console.WriteLine("Verifying ...");
Console.WriteLine("Download verified successfully");
return 0;
