/*
 * Runs each dome job through the driver's public ASCOM members against a DomeServer wrapping a
 * SimulatedDome, with DomeTestBase supplying a fresh Dome per test. A test first starts the
 * server, through StartMaestro or Connect, and only then sets Connected, because connecting needs
 * a listening server. Base Dispose then disposes the driver and stops the server. Shutter and slew
 * jobs finish in the background, so tests poll with WaitFor (100 ms steps, 15 s limit) rather than
 * expecting a result on return. Tests run one at a time because of the assembly attribute in
 * DomeTestBase.
 */
using System;
using System.Threading;
using ASCOM;
using ASCOM.DeviceInterface;
using Xunit;

namespace MaestroDome.Tests
{
    /// <summary>
    /// Every dome job through the driver, against the Maestro stand-in.
    /// </summary>
    public class DomeJobTests : DomeTestBase
    {
        /// <summary>
        /// The initial latency depends on the firmware number given to SimulatedDome: firmware 43
        /// must read back "1250" and 42 must read "1750".
        /// </summary>
        [Theory]
        [InlineData(43, "1250")]
        [InlineData(42, "1750")]
        public void Connect_ReadsVersionsAndDisconnects(int firmware, string latency)
        {
            StartMaestro(firmware: firmware);
            dome.Connected = true;
            Assert.True(dome.Connected);
            // BGdl is answered with the current latency as text, so reading it right after
            // connecting shows the value connecting chose from the firmware.
            Assert.Equal(latency, dome.CommandString("BGdl", false));

            dome.Connected = false;
            Assert.False(dome.Connected);
            // Reconnecting before Dispose checks that Dispose alone takes an open connection down.
            dome.Connected = true;
            dome.Dispose();
            Assert.False(dome.Connected);
        }

        [Fact]
        public void Connect_RefusesOldMaestro()
        {
            // The base default for interfaceVersion is 1; with 0 the connect attempt throws
            // DriverException and the driver stays disconnected.
            StartMaestro(interfaceVersion: 0);
            Assert.Throws<DriverException>(() => dome.Connected = true);
            Assert.False(dome.Connected);
        }

        [Fact]
        public void CommandString_LatencyAndMaestroCommands()
        {
            Connect();
            // A successful BSdl set answers with an empty string.
            Assert.Equal("", dome.CommandString("BSdl2000", false));
            Assert.Equal("2000", dome.CommandString("BGdl", false));
            // 400, 5000 and a non-numeric value are each dropped without an exception, and the
            // later BGdl read shows 2000 still in force.
            dome.CommandString("BSdl400", false);
            dome.CommandString("BSdl5000", false);
            dome.CommandString("BSdlabc", false);
            Assert.Equal("2000", dome.CommandString("BGdl", false));

            // Commands other than BSdl/BGdl go through to the Maestro, and their effect shows up
            // in later member reads such as Azimuth.
            Assert.Equal("", dome.CommandString("DSca0x000000FA", false));
            Assert.Equal(90, dome.Azimuth);

            // a NACK leaves the connection open
            Assert.Throws<DriverException>(() => dome.CommandString("XXyy", false));
            // Only the failed command throws, and the session stays usable.
            Assert.True(dome.Connected);
        }

        [Fact]
        public void Capabilities_FullDome()
        {
            Connect();
            Assert.True(dome.CanFindHome && dome.CanPark && dome.CanSetAzimuth && dome.CanSetPark);
            Assert.True(dome.CanSlave && dome.CanSyncAzimuth && dome.CanSetShutter);
            // A full dome offers every capability except altitude.
            Assert.False(dome.CanSetAltitude);
        }

        [Fact]
        public void Capabilities_ShutterOnlyDome()
        {
            Connect(shutterOnly: true);
            // Shutter-only turns off every azimuth capability, and each matching member then
            // throws a NotImplemented exception instead of returning a value.
            Assert.False(dome.CanFindHome || dome.CanPark || dome.CanSetAzimuth || dome.CanSetPark || dome.CanSlave || dome.CanSyncAzimuth);
            Assert.Throws<PropertyNotImplementedException>(() => dome.AtHome);
            Assert.Throws<PropertyNotImplementedException>(() => dome.AtPark);
            Assert.Throws<PropertyNotImplementedException>(() => dome.Azimuth);
            Assert.Throws<MethodNotImplementedException>(() => dome.FindHome());
            Assert.Throws<MethodNotImplementedException>(() => dome.Park());
            Assert.Throws<MethodNotImplementedException>(() => dome.SetPark());
            Assert.Throws<MethodNotImplementedException>(() => dome.SlewToAzimuth(90));
            Assert.Throws<MethodNotImplementedException>(() => dome.SyncToAzimuth(90));
            // Reading Slaved still answers false, but setting it throws.
            Assert.False(dome.Slaved);
            Assert.Throws<PropertyNotImplementedException>(() => dome.Slaved = true);
        }

        [Fact]
        public void Capabilities_NoShutter()
        {
            Connect(noShutter: true);
            Assert.False(dome.CanSetShutter);
            // Fully qualified because `using System` also brings in
            // System.InvalidOperationException. A missing shutter gives an invalid-operation
            // error, not a not-implemented one.
            Assert.Throws<ASCOM.InvalidOperationException>(() => dome.OpenShutter());
            Assert.Throws<ASCOM.InvalidOperationException>(() => dome.CloseShutter());
        }

        [Fact]
        public void Shutter_OpensAndCloses()
        {
            Connect();
            dome.OpenShutter();
            // Slewing also covers shutter motion, and ShutterStatus reports the moving state as
            // soon as OpenShutter returns.
            Assert.True(dome.Slewing);
            Assert.Equal(ShutterState.shutterOpening, dome.ShutterStatus);
            WaitFor(() => dome.ShutterStatus == ShutterState.shutterOpen);
            // Waited for apart from the open state, because Slewing may drop only after the status
            // has changed.
            WaitFor(() => !dome.Slewing);

            dome.CloseShutter();
            Assert.True(dome.Slewing);
            Assert.Equal(ShutterState.shutterClosing, dome.ShutterStatus);
            WaitFor(() => dome.ShutterStatus == ShutterState.shutterClosed);
            WaitFor(() => !dome.Slewing);
        }

        [Fact]
        public void Slew_ReachesTargetAndAbortStopsShort()
        {
            Connect();
            dome.SlewToAzimuth(90);
            Assert.True(dome.Slewing);
            WaitFor(() => !dome.Slewing);
            // A finished slew reports the exact target azimuth.
            Assert.Equal(90, dome.Azimuth);

            // 361 and -1 each fall outside the accepted range and throw InvalidValueException.
            Assert.Throws<InvalidValueException>(() => dome.SlewToAzimuth(361));
            Assert.Throws<InvalidValueException>(() => dome.SlewToAzimuth(-1));

            dome.SlewToAzimuth(270);
            // The pause lets the dome move off 90 before the abort. The range 91–269 proves it
            // stopped strictly between start and target.
            Thread.Sleep(500);
            dome.AbortSlew();
            WaitFor(() => !dome.Slewing);
            Assert.InRange(dome.Azimuth, 91, 269);
        }

        [Fact]
        public void Sync_SetsAzimuthAtOnceAndAfterTheLatch()
        {
            Connect();
            dome.SyncToAzimuth(120);
            // Sync shows at once, with no wait.
            Assert.Equal(120, dome.Azimuth);
            Thread.Sleep(1500);
            // Precision 0 compares values rounded to whole degrees, so the reading taken 1.5 s
            // later may carry a fractional difference.
            Assert.Equal(120, dome.Azimuth, 0);
        }

        [Fact]
        public void HomeAndPark()
        {
            Connect();
            dome.SyncToAzimuth(90);
            // Syncing to 90 first makes 90 the stored park position, which the final assert
            // checks.
            dome.SetPark();
            // Slewing holds, past the latch, until the dome stands at home or park
            void WaitForStop(Func<bool> atTarget) => WaitFor(() => { bool slewing = dome.Slewing; Assert.True(slewing || atTarget()); return !slewing; });
            dome.FindHome();
            // WaitForStop asserts on every poll that the dome is either still slewing or already
            // at its target, so Slewing may not drop early.
            WaitForStop(() => dome.AtHome);
            // Home and the park position at 90 differ, so finding home must not report AtPark.
            Assert.False(dome.AtPark);

            dome.Park();
            WaitForStop(() => dome.AtPark);
            Assert.Equal(90, dome.Azimuth);
        }

        [Fact]
        public void Slaved_RefusesMotion()
        {
            Connect();
            dome.Slaved = true;
            Assert.True(dome.Slaved);
            // While slaved, each of the four motion calls throws SlavedException.
            Assert.Throws<SlavedException>(() => dome.SlewToAzimuth(90));
            Assert.Throws<SlavedException>(() => dome.SyncToAzimuth(90));
            Assert.Throws<SlavedException>(() => dome.FindHome());
            Assert.Throws<SlavedException>(() => dome.Park());

            dome.Slaved = false;
            Assert.False(dome.Slaved);
        }

        [Fact]
        public void LostConnection_ThrowsAndDisconnects()
        {
            Connect();
            // Stopping the server cuts the link. The next member read throws DriverException and
            // also leaves the driver disconnected.
            maestro.Stop();
            Assert.Throws<DriverException>(() => dome.ShutterStatus);
            Assert.False(dome.Connected);
        }
    }
}
