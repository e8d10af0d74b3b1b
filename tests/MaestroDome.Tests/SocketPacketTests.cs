/*
 * Builds a command packet with payload "AB", checks that Read turns its bytes back into the same
 * payload, and then damages one byte at each chosen offset. Every damaged stream must make Read
 * throw SocketComException carrying HRESULT_MSOCKET_ERROR.
 */
using System.IO;
using SocketCom;
using Xunit;

namespace MaestroDome.Tests
{
    public class SocketPacketTests
    {
        [Theory]
        [InlineData(0)]   // passcode
        [InlineData(4)]   // protocol version
        [InlineData(6)]   // length
        [InlineData(18)]  // payload, caught by the checksum
        public void Read_RefusesAWrongByte(int offset)
        {
            SocketPacket packet = new SocketPacket();
            packet.PacketType = PacketTypes.CommandPacket;
            packet.Payload = new byte[] { 65, 66 };
            byte[] bytes = packet.ToBytes();
            // Proving the clean round trip first means any later failure comes from the flipped
            // byte.
            Assert.Equal("AB", System.Text.Encoding.ASCII.GetString(SocketPacket.Read(new MemoryStream(bytes)).Payload));

            // XOR with 0xFF inverts all eight bits, so the byte always differs from its original.
            bytes[offset] ^= 0xFF;
            SocketComException refused = Assert.Throws<SocketComException>(() => SocketPacket.Read(new MemoryStream(bytes)));
            Assert.Equal(SocketConstants.HRESULT_MSOCKET_ERROR, refused.HResult);
        }
    }
}
