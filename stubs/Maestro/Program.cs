// Stand-in for the Maestro program: starts the simulated dome's server and runs until stopped.
// Options: --shutter-only, --no-shutter, --firmware N (default 43),
// --interface-version N (default 1).
using System;
using System.Threading;

namespace MaestroStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int firmware = 43;
            int interfaceVersion = 1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--firmware")
                    firmware = int.Parse(args[++i]);
                else if (args[i] == "--interface-version")
                    interfaceVersion = int.Parse(args[++i]);
            }
            bool shutterOnly = Array.IndexOf(args, "--shutter-only") >= 0;
            bool noShutter = Array.IndexOf(args, "--no-shutter") >= 0;

            new DomeServer(new SimulatedDome(shutterOnly, noShutter, firmware, interfaceVersion)).Start();
            Console.WriteLine("Maestro stand-in listening on 127.0.0.1:" + SocketCom.SocketConstants.ASTROMETRIC_HARDWARE_DEVICE_SERVER_PORT + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
