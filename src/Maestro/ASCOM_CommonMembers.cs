using System;
using System.Runtime.ExceptionServices;
using SocketCom;

namespace Maestro.ASCOM_CommonMembers
{
    /// <summary>
    /// What the Maestro ASCOM drivers share: the connection to Maestro on this PC and the device
    /// that the driver serves.
    /// </summary>
    public static class CommonMembers
    {
        private static SocketClient socketClient;
        private static EnumDevices device;

        public static void InitCommon(SocketClient client, EnumDevices dev)
        {
            socketClient = client;
            device = dev;
        }

        public static bool IsConnected
        {
            get { return socketClient != null && socketClient.Connected; }
        }

        public static void CommonConnectedSet(bool value)
        {
            if (!value)
            {
                socketClient.Close();
                return;
            }
            if (IsConnected)
                return;
            try
            {
                socketClient.Connect("localhost", SocketConstants.ASTROMETRIC_HARDWARE_DEVICE_SERVER_PORT);
            }
            catch (Exception e)
            {
                throw new ASCOM.NotConnectedException("Maestro is not running, or does not answer: " + e.Message);
            }
        }

        public static void SendATCL_Command(string command)
        {
            socketClient.SendATCL_Command(device, command);
        }

        public static string CommonCommandString(string command)
        {
            try
            {
                return socketClient.SendATCL_Command(device, command);
            }
            catch (Exception E)
            {
                SocketsExceptionHandler(E, "CommandString");
            }
            return string.Empty;
        }

        /// <summary>
        /// Rethrows an ASCOM exception as it is; any other becomes a DriverException that says
        /// where it happened. A broken connection has already been closed by the socket client,
        /// so IsConnected reads false.
        /// </summary>
        public static void SocketsExceptionHandler(Exception E, string where)
        {
            if (E is ASCOM.DriverException)
                ExceptionDispatchInfo.Capture(E).Throw();
            throw new ASCOM.DriverException(where + ": " + E.Message, SocketConstants.HRESULT_MSOCKET_ERROR, E);
        }
    }
}
