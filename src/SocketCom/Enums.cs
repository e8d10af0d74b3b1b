/*
 * Defines the numeric codes used by the socket layer: a tag for the four value types, ID enums
 * that number telescope and dome status values of each type, enums for dome hardware, shutter and
 * azimuth states, and packet-type codes.
 */
namespace SocketCom
{
    /// <summary>
    /// The four members match the _int, _bool, _string and _double suffixes of the status ID enums
    /// below.
    /// </summary>
    public enum StatusType
    {
        ST_int = 0,
        ST_bool = 1,
        ST_string = 2,
        ST_double = 3
    }

    public enum EnumTelescopeStatusID_double
    {
        RightAscension = 0,
        Declination = 1,
        Azimuth = 2,
        Altitude = 3,
        SiderealTime = 4,
        JulianDate = 5,
        AutoGuiderVel = 6,

        /// <summary>
        /// The implicit value here is 7, which is the number of IDs above it, so adding an ID above
        /// it keeps that count right.
        /// </summary>
        LastStatusID_double
    }

    public enum EnumTelescopeStatusID_int
    {
        SocketServerInterfaceVersion = 0,
        FirmwareVersion = 1,
        MoveMode = 2,
        UsingSiteNumber = 3,

        /// <summary>
        /// The same rule gives 4 here.
        /// </summary>
        LastStatusID_int
    }

    public enum EnumTelescopeStatusID_string
    {
        AlignmentType = 0,
        MeridianAvoidMethod = 1,
        AlignmentState = 2,
        EpochOfEntry = 3,
        Site1_Latitude = 4,
        Site2_Latitude = 5,
        Site3_Latitude = 6,
        Site4_Latitude = 7,
        Site1_Longitude = 8,
        Site2_Longitude = 9,
        Site3_Longitude = 10,
        Site4_Longitude = 11,
        TrackRate = 12,
        CustomTRateOffsetRA = 13,
        CustomTRateOffsetDec = 14,
        GPS_Latitude = 15,
        GPS_Longitude = 16,
        /// <summary>
        /// This member is 17, one past GPS_Longitude.
        /// </summary>
        LastStatusID_string
    }

    /// <summary>
    /// Unlike the telescope ID enums, the dome ID enums end without a count member.
    /// </summary>
    public enum EnumDomeStatusID_int
    {
        SocketServerInterfaceVersion = 0,
        FirmwareVersion = 1,
        HW_Config = 2,
        ShutterStatus = 3,
        AzMoveMode = 4,
        AzimuthPosition = 5,
        AzimuthCPR = 6
    }

    public enum EnumDomeStatusID_bool
    {
        AtHome = 0,
        AtPark = 1,
        Slaved = 2
    }

    public enum EnumDomeStatusID_double
    {
        Azimuth = 0
    }

    public enum EnumDevices
    {
        Dome = 0
    }

    public enum EnumHardwareConfig
    {
        ShutterOnly = 0,
        OpenClosedDome = 1     // all hardware, including azimuth
    }

    public enum EnumShutterStatus
    {
        Opened = 0,
        Closed = 1,
        Opening = 2,
        Closing = 3,
        NotConnected = 4
    }

    public enum EnumAzimuthMoveMode
    {
        NoAzMotion = 0,
        GoTo = 1,
        Aborting = 2,
        FindingHome = 3,
        ParkingAz = 4
    }

    /// <summary>
    /// The codes are set explicitly and do not run in sequence: 66 and 99 break the run 61 to 65.
    /// Reordering the members leaves the codes unchanged.
    /// </summary>
    public enum PacketTypes
    {
        QueryPacket         = 61,
        QueryReplyPacket    = 62,
        CommandPacket       = 63,
        CommandReplyPacket  = 64,
        AsyncMessagePacket  = 65,
        SSCN_Packet         = 66,
        NACK_Packet         = 99
    }
}
