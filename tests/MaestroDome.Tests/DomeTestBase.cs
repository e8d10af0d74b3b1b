using System;
using System.Threading;
using ASCOM.MaestroDome;
using MaestroStandIn;
using Xunit;

// CommonMembers is static and the Maestro port is one, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaestroDome.Tests
{
    /// <summary>
    /// Creates the driver as a client program does, and starts the Maestro stand-in on demand.
    /// </summary>
    public abstract class DomeTestBase : IDisposable
    {
        protected readonly Dome dome = new Dome();
        protected DomeServer maestro;

        protected void StartMaestro(bool shutterOnly = false, bool noShutter = false, int firmware = 43, int interfaceVersion = 1)
        {
            maestro = new DomeServer(new SimulatedDome(shutterOnly, noShutter, firmware, interfaceVersion));
            maestro.Start();
        }

        protected void Connect(bool shutterOnly = false, bool noShutter = false)
        {
            StartMaestro(shutterOnly, noShutter);
            dome.Connected = true;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            dome.Dispose();
            if (maestro != null)
                maestro.Stop();
        }
    }
}
