// Stand-in for the dome controller behind Maestro: one simulated dome whose motions each take
// two seconds. The state is brought up to date on each request, so no timer is needed.
using System;
using SocketCom;

namespace MaestroStandIn
{
    public class SimulatedDome
    {
        private const int azimuthCPR = 1000;
        private const int homeCount = 0;
        private static readonly TimeSpan motionTime = TimeSpan.FromSeconds(2);

        private readonly object stateLock = new object();
        private readonly EnumHardwareConfig hwConfig;
        private readonly int firmwareVersion;
        private readonly int interfaceVersion;

        private EnumShutterStatus shutter;
        private DateTime shutterStart;
        private EnumAzimuthMoveMode moveMode = EnumAzimuthMoveMode.NoAzMotion;
        private DateTime moveStart;
        private int moveFrom;
        private int moveTo;
        private int count = homeCount;
        private int parkCount = 0;
        private bool slaved = false;

        public SimulatedDome(bool shutterOnly, bool noShutter, int firmwareVersion, int interfaceVersion)
        {
            hwConfig = shutterOnly ? EnumHardwareConfig.ShutterOnly : EnumHardwareConfig.OpenClosedDome;
            shutter = noShutter ? EnumShutterStatus.NotConnected : EnumShutterStatus.Closed;
            this.firmwareVersion = firmwareVersion;
            this.interfaceVersion = interfaceVersion;
        }

        /// <summary>
        /// The value of a status as the reply's payload; a status the dome does not hold throws
        /// InvalidOperationException with the reason.
        /// </summary>
        public byte[] QueryStatus(StatusType statusType, int statusID)
        {
            lock (stateLock)
            {
                Update();
                bool stopped = moveMode == EnumAzimuthMoveMode.NoAzMotion;
                if (statusType == StatusType.ST_int)
                {
                    switch ((EnumDomeStatusID_int)statusID)
                    {
                        case EnumDomeStatusID_int.SocketServerInterfaceVersion: return BitConverter.GetBytes(interfaceVersion);
                        case EnumDomeStatusID_int.FirmwareVersion: return BitConverter.GetBytes(firmwareVersion);
                        case EnumDomeStatusID_int.HW_Config: return BitConverter.GetBytes((int)hwConfig);
                        case EnumDomeStatusID_int.ShutterStatus: return BitConverter.GetBytes((int)shutter);
                        case EnumDomeStatusID_int.AzMoveMode: return BitConverter.GetBytes((int)moveMode);
                        case EnumDomeStatusID_int.AzimuthPosition: return BitConverter.GetBytes(count);
                        case EnumDomeStatusID_int.AzimuthCPR: return BitConverter.GetBytes(azimuthCPR);
                    }
                }
                else if (statusType == StatusType.ST_bool)
                {
                    switch ((EnumDomeStatusID_bool)statusID)
                    {
                        case EnumDomeStatusID_bool.AtHome: return BitConverter.GetBytes(stopped && count == homeCount);
                        case EnumDomeStatusID_bool.AtPark: return BitConverter.GetBytes(stopped && count == parkCount);
                        case EnumDomeStatusID_bool.Slaved: return BitConverter.GetBytes(slaved);
                    }
                }
                else if (statusType == StatusType.ST_double && statusID == (int)EnumDomeStatusID_double.Azimuth)
                    return BitConverter.GetBytes(count * 360.0 / azimuthCPR);
                throw new InvalidOperationException("Unknown status " + statusType + " " + statusID);
            }
        }

        /// <summary>
        /// Carries out an ATCL command; one the dome refuses throws InvalidOperationException with
        /// the reason.
        /// </summary>
        public void Command(string command)
        {
            lock (stateLock)
            {
                Update();
                string code = command.Length >= 4 ? command.Substring(0, 4) : command;
                string arg = command.Substring(code.Length);
                switch (code)
                {
                    case "DSso":
                        RequireShutter(command);
                        shutter = EnumShutterStatus.Opening;
                        shutterStart = DateTime.Now;
                        break;
                    case "DSsc":
                        RequireShutter(command);
                        shutter = EnumShutterStatus.Closing;
                        shutterStart = DateTime.Now;
                        break;
                    case "DXxs":
                        RequireShutter(command);
                        // a shutter stopped part-way reports open
                        if (shutter == EnumShutterStatus.Opening || shutter == EnumShutterStatus.Closing)
                            shutter = EnumShutterStatus.Opened;
                        break;
                    case "DSgo":
                        RequireAzimuth(command);
                        StartMove(EnumAzimuthMoveMode.GoTo, ParseHex(arg));
                        break;
                    case "DSah":
                        RequireAzimuth(command);
                        StartMove(EnumAzimuthMoveMode.FindingHome, homeCount);
                        break;
                    case "DSgp":
                        RequireAzimuth(command);
                        StartMove(EnumAzimuthMoveMode.ParkingAz, parkCount);
                        break;
                    case "DXxa":
                        RequireAzimuth(command);
                        moveMode = EnumAzimuthMoveMode.NoAzMotion;
                        break;
                    case "DSpa":
                        RequireAzimuth(command);
                        parkCount = ParseHex(arg);
                        break;
                    case "DSca":
                        RequireAzimuth(command);
                        count = ParseHex(arg);
                        break;
                    case "BSsv":
                        RequireAzimuth(command);
                        if (arg != "On" && arg != "Off")
                            throw new InvalidOperationException("Unknown command: " + command);
                        slaved = arg == "On";
                        break;
                    default:
                        throw new InvalidOperationException("Unknown command: " + command);
                }
            }
        }

        private void RequireShutter(string command)
        {
            if (shutter == EnumShutterStatus.NotConnected)
                throw new InvalidOperationException("No shutter controller: " + command);
        }

        private void RequireAzimuth(string command)
        {
            if (hwConfig != EnumHardwareConfig.OpenClosedDome)
                throw new InvalidOperationException("Shutter-only controller: " + command);
        }

        private static int ParseHex(string arg)
        {
            try
            {
                return Convert.ToInt32(arg, 16);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Not an ATCL hex number: " + arg, e);
            }
        }

        private void StartMove(EnumAzimuthMoveMode mode, int target)
        {
            moveMode = mode;
            moveStart = DateTime.Now;
            moveFrom = count;
            moveTo = target;
        }

        // Completes the motions whose time is over, and moves the azimuth count of one under way.
        private void Update()
        {
            DateTime now = DateTime.Now;
            if ((shutter == EnumShutterStatus.Opening || shutter == EnumShutterStatus.Closing) && now - shutterStart >= motionTime)
                shutter = shutter == EnumShutterStatus.Opening ? EnumShutterStatus.Opened : EnumShutterStatus.Closed;
            if (moveMode != EnumAzimuthMoveMode.NoAzMotion)
            {
                double done = (now - moveStart).TotalMilliseconds / motionTime.TotalMilliseconds;
                if (done >= 1)
                {
                    count = moveTo;
                    moveMode = EnumAzimuthMoveMode.NoAzMotion;
                }
                else
                    count = moveFrom + (int)((moveTo - moveFrom) * done);
            }
        }
    }
}
