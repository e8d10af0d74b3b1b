using System;

namespace SocketCom
{
    public static class SocketUtil
    {
        /// <summary>
        /// The ATCL hex form of a number: "0x" and eight upper-case hex digits, e.g. 250 gives
        /// "0x000000FA".
        /// </summary>
        public static string ConvertNumToATCL_Hex(int num)
        {
            return "0x" + num.ToString("X8");
        }
    }

    /// <summary>
    /// A socket failure: a timeout, a refused or broken connection, a malformed packet or a NACK.
    /// </summary>
    public class SocketComException : Exception
    {
        public SocketComException(string message, Exception inner = null) : base(message, inner)
        {
            HResult = SocketConstants.HRESULT_MSOCKET_ERROR;
        }
    }
}
