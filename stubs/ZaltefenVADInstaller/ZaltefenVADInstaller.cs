// Stand-in for the audio driver's installer, which ZaltefenVADInstallCheck runs from the program's
// Drivers folder as `install "<cab>"`, `update "<cab>"` or `remove`. A driver is a device and is not
// rebuilt: this installs and removes nothing, says so, and exits with a failure code (not the
// incompatible-Windows code, -5), so the program shows its own failure prompt.
using System;

namespace ZaltefenVADInstaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("No audio driver can be installed, updated or removed by this stand-in (" + string.Join(" ", args) + ").");
            return 1;
        }
    }
}
