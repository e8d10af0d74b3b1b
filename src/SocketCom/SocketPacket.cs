/*
 * Turns a packet into the ATCP byte layout given in the class summary and back. ToBytes fills the
 * fixed offsets 0 to 17, then appends the payload and a checksum byte. Read first takes 8 bytes to
 * learn the whole length, then reads the rest, checks it and unpacks the same offsets.
 * SocketClient and the dome server both build and parse packets with these two methods, so an
 * offset changed in one method must be changed in the other.
 */
using System;
using System.IO;

namespace SocketCom
{
    /// <summary>
    /// One ATCP packet, as both sides write and read it. Numbers are little-endian:
    /// passcode (4), protocol version (1), packet type (1), whole length (2), sequence (4),
    /// device (1), status type (1), status ID (4), payload, and the low byte of the sum of all
    /// bytes before it.
    /// </summary>
    public class SocketPacket
    {
        /// <summary>
        /// 4+1+1+2+4+1+1+4 bytes, so the payload starts at offset 18.
        /// </summary>
        private const int headerSize = 18;

        public PacketTypes PacketType;
        public uint Sequence;
        public EnumDevices Device;
        public StatusType StatusType;
        public int StatusID;
        /// <summary>
        /// An empty array rather than null lets ToBytes handle a query, which has no payload.
        /// </summary>
        public byte[] Payload = new byte[0];

        public byte[] ToBytes()
        {
            // Header, payload and one checksum byte. A query gives 18+0+1 = 19 bytes, and the
            // command "DSso" gives 18+4+1 = 23.
            int length = headerSize + Payload.Length + 1;
            if (length > SocketConstants.MAX_TCP_PACKET_SIZE)
                throw new SocketComException("Packet longer than " + SocketConstants.MAX_TCP_PACKET_SIZE + " bytes");

            byte[] packet = new byte[length];
            BitConverter.GetBytes(SocketConstants.SOCKET_COM_PASSCODE).CopyTo(packet, 0);
            packet[4] = SocketConstants.ATCP_PROTOCOL_VERSION;
            packet[5] = (byte)PacketType;
            BitConverter.GetBytes((ushort)length).CopyTo(packet, 6);
            BitConverter.GetBytes(Sequence).CopyTo(packet, 8);
            packet[12] = (byte)Device;
            packet[13] = (byte)StatusType;
            BitConverter.GetBytes(StatusID).CopyTo(packet, 14);
            Payload.CopyTo(packet, headerSize);
            // The checksum covers every byte from 0 to length-2.
            packet[length - 1] = Checksum(packet, length - 1);
            return packet;
        }

        /// <summary>
        /// Reads one packet; a packet whose passcode, version, length or checksum is wrong, or a
        /// stream that ends, throws SocketComException.
        /// </summary>
        public static SocketPacket Read(Stream stream)
        {
            // Sized to the largest allowed packet, so once the check below passes, the whole
            // packet fits.
            byte[] packet = new byte[SocketConstants.MAX_TCP_PACKET_SIZE];
            // These 8 bytes hold the passcode, version, type and whole length, which is enough to
            // know how much more to read.
            ReadExactly(stream, packet, 0, 8);
            if (BitConverter.ToUInt32(packet, 0) != SocketConstants.SOCKET_COM_PASSCODE || packet[4] != SocketConstants.ATCP_PROTOCOL_VERSION)
                throw new SocketComException("Packet with a wrong passcode or protocol version");
            int length = BitConverter.ToUInt16(packet, 6);
            // The payload size below is length minus 19, so unpacking needs at least 19 bytes.
            if (length < SocketConstants.SHORTEST_VALID_PACKET || length > SocketConstants.MAX_TCP_PACKET_SIZE)
                throw new SocketComException("Packet with a wrong length: " + length);
            // The rest of the packet goes into the same buffer after the first 8 bytes, so the
            // offsets match those used by ToBytes.
            ReadExactly(stream, packet, 8, length - 8);
            if (packet[length - 1] != Checksum(packet, length - 1))
                throw new SocketComException("Packet with a wrong checksum");

            SocketPacket result = new SocketPacket();
            // The casts do not check the values, so an unknown byte gives an enum value with no
            // name.
            result.PacketType = (PacketTypes)packet[5];
            result.Sequence = BitConverter.ToUInt32(packet, 8);
            result.Device = (EnumDevices)packet[12];
            result.StatusType = (StatusType)packet[13];
            result.StatusID = BitConverter.ToInt32(packet, 14);
            // For a 23-byte packet this is 23-18-1 = 4 bytes.
            result.Payload = new byte[length - headerSize - 1];
            Array.Copy(packet, headerSize, result.Payload, 0, result.Payload.Length);
            return result;
        }

        private static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // Stream.Read may return fewer bytes than asked for, so the loop continues until
                // count reaches 0. A return of 0 means the stream has ended.
                int read = stream.Read(buffer, offset, count);
                if (read == 0)
                    throw new SocketComException("Connection closed by the other side");
                offset += read;
                count -= read;
            }
        }

        private static byte Checksum(byte[] packet, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
                sum += packet[i];
            // The cast keeps only the low byte, so a sum of 0x1FA gives 0xFA.
            return (byte)sum;
        }
    }
}
