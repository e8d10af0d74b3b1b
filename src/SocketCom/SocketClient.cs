/*
 * Carries requests to Maestro over one TCP connection. SendATCL_Command and the three QueryStatus
 * methods each build a SocketPacket. Exchange writes that packet, reads the reply with
 * SocketPacket.Read and checks that the reply belongs to the request. Exchange and Close share
 * exchangeLock, so a request and its reply finish before another request is sent or the connection
 * is closed. Connect must run before any request. Until then, and after any failure other than a
 * NACK, stream is null and Exchange throws SocketComException.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace SocketCom
{
    /// <summary>
    /// The client side of the connection to Maestro: status queries and ATCL commands, one
    /// request and its reply at a time.
    /// </summary>
    public class SocketClient
    {
        private TcpClient tcpClient;
        private NetworkStream stream;
        /// <summary>
        /// Raised under exchangeLock before each send, so the first request carries 1. In C#'s
        /// default unchecked context it wraps to 0 after uint.MaxValue.
        /// </summary>
        private uint sequence = 0;
        private readonly object exchangeLock = new object();

        public bool Connected
        {
            // Only reports whether stream is set; it does not probe the socket. A peer that has
            // hung up is noticed only when the next Exchange fails and calls Close.
            get { return stream != null; }
        }

        public void Connect(string host, int port)
        {
            // Drops any earlier connection first, so calling Connect while connected reconnects
            // rather than leaking the old TcpClient.
            Close();
            try
            {
                tcpClient = new TcpClient();
                // A read or write that outlasts these timeouts throws IOException inside Exchange,
                // which then closes the connection.
                tcpClient.SendTimeout = SocketConstants.SOCKETS_TIME_OUT_SENDER;
                tcpClient.ReceiveTimeout = SocketConstants.SOCKETS_TIME_OUT_RECEIVER_CLIENT;
                tcpClient.Connect(host, port);
                stream = tcpClient.GetStream();
            }
            catch (Exception e)
            {
                // Clears the half-built TcpClient so Connected stays false after a failed attempt.
                Close();
                throw new SocketComException("Cannot connect to " + host + ":" + port + ": " + e.Message, e);
            }
        }

        public void Close()
        {
            lock (exchangeLock)
            {
                if (tcpClient != null)
                    tcpClient.Close();
                tcpClient = null;
                stream = null;
            }
        }

        public int QueryStatus_int(EnumDomeStatusID_int statusID)
        {
            // Query has already checked that the payload is exactly 4 bytes. BitConverter uses the
            // machine's byte order, the same order SocketPacket writes.
            return BitConverter.ToInt32(Query(StatusType.ST_int, (int)statusID, 4), 0);
        }

        public bool QueryStatus_bool(EnumDomeStatusID_bool statusID)
        {
            // Any nonzero byte reads as true.
            return Query(StatusType.ST_bool, (int)statusID, 1)[0] != 0;
        }

        public double QueryStatus_double(EnumDomeStatusID_double statusID)
        {
            return BitConverter.ToDouble(Query(StatusType.ST_double, (int)statusID, 8), 0);
        }

        /// <summary>
        /// Sends an ATCL command to the device and returns the reply text.
        /// </summary>
        public string SendATCL_Command(EnumDevices device, string command)
        {
            // Unlike Query, which always addresses the dome, the caller chooses the device here.
            SocketPacket request = new SocketPacket();
            request.PacketType = PacketTypes.CommandPacket;
            request.Device = device;
            // Encoding.ASCII turns any non-ASCII character into '?'. A reply with an empty payload
            // gives an empty string.
            request.Payload = Encoding.ASCII.GetBytes(command);
            SocketPacket reply = Exchange(request, PacketTypes.CommandReplyPacket);
            return Encoding.ASCII.GetString(reply.Payload);
        }

        // The dome status IDs are queried from the dome.
        private byte[] Query(StatusType statusType, int statusID, int valueSize)
        {
            SocketPacket request = new SocketPacket();
            request.PacketType = PacketTypes.QueryPacket;
            request.Device = EnumDevices.Dome;
            request.StatusType = statusType;
            request.StatusID = statusID;
            SocketPacket reply = Exchange(request, PacketTypes.QueryReplyPacket);
            // This check runs after Exchange has returned, outside its catch, so a mismatched
            // reply throws but leaves the connection open.
            if (reply.StatusType != statusType || reply.StatusID != statusID || reply.Payload.Length != valueSize)
                throw new SocketComException("Reply does not answer status " + statusType + " " + statusID);
            return reply.Payload;
        }

        /// <summary>
        /// Sends the request and reads its reply. A NACK throws and leaves the connection open;
        /// any other failure closes it, since the stream is then out of step.
        /// </summary>
        private SocketPacket Exchange(SocketPacket request, PacketTypes replyType)
        {
            // Close takes the same lock again inside the catch below. A C# lock is reentrant on
            // the same thread, so this does not deadlock.
            lock (exchangeLock)
            {
                if (stream == null)
                    throw new SocketComException("Not connected");

                // The number is used up even if the send fails, and the reply must carry the same
                // number.
                request.Sequence = ++sequence;
                byte[] bytes = request.ToBytes();
                SocketPacket reply;
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    reply = SocketPacket.Read(stream);
                    // A reply with another sequence or type means the stream no longer lines up
                    // request by request, so the catch below treats it as fatal.
                    if (reply.Sequence != request.Sequence || (reply.PacketType != replyType && reply.PacketType != PacketTypes.NACK_Packet))
                        throw new SocketComException("Reply out of step with the request");
                }
                catch (Exception e)
                {
                    // Closes on every failure in the exchange, whether a timeout, an IO error or a
                    // bad packet. After this, Connected reads false.
                    Close();
                    // A bare throw passes on SocketComException from Read or from the check above
                    // without wrapping it and keeps its stack trace.
                    if (e is SocketComException)
                        throw;
                    throw new SocketComException("Connection to Maestro lost: " + e.Message, e);
                }
                // A NACK is tested after the catch, so it throws with the connection still open.
                // Its text is decoded as UTF-8, while commands are sent as ASCII.
                if (reply.PacketType == PacketTypes.NACK_Packet)
                    throw new SocketComException("Maestro refused the request: " + Encoding.UTF8.GetString(reply.Payload));
                return reply;
            }
        }
    }
}
