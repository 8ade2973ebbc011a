// Stand-in for cbr2delta.exe, the binary delta tool beside the agent: "cbr2delta baseline modified
// delta" hands on to Debian's xdelta3, which writes the delta of modified against baseline.
using System;
using System.Diagnostics;

namespace DorbeVex.Stubs
{
    public static class Cbr2Delta
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: cbr2delta baseline modified delta");
                return 2;
            }
            var start = new ProcessStartInfo("xdelta3", string.Format("-e -f -s \"{0}\" \"{1}\" \"{2}\"", args[0], args[1], args[2])) { UseShellExecute = false };
            using (Process xdelta = Process.Start(start))
            {
                xdelta.WaitForExit();
                return xdelta.ExitCode;
            }
        }
    }
}
