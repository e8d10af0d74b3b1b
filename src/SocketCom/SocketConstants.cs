/*
 * Holds the protocol-wide settings as compile-time constants on a struct that has no instance
 * fields.
 */
using System;

namespace SocketCom
{
    public struct SocketConstants
    {
        public const Byte ATCP_PROTOCOL_VERSION = 3;

        public const int MAX_TCP_PACKET_SIZE = 512;
        public const int SHORTEST_VALID_PACKET = 19;

        public const int SOCKETS_TIME_OUT_RECEIVER_CLIENT = 1000;
        public const int SOCKETS_DEFAULT_TIME_OUT_RECEIVER_SERVER = 1000;
        public const int SOCKETS_TIME_OUT_MAX = 10000;
        public const int SOCKETS_TIME_OUT_SENDER = 1000;

        /// <summary>
        /// 0x9000AA00 is larger than int.MaxValue, so unchecked keeps its bit pattern as a negative
        /// int.
        /// </summary>
        public const int HRESULT_MSOCKET_ERROR = unchecked((int)0x9000AA00);
        public const int ASTROMETRIC_HARDWARE_DEVICE_SERVER_PORT = 399;
        /// <summary>
        /// This value is above int range, so it is a uint.
        /// </summary>
        public const uint SOCKET_COM_PASSCODE = 4047096865;
    }
}
