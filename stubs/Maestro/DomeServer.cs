// Stand-in for the Maestro program: serves the simulated dome over the ATCP socket protocol,
// each connection on its own thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SocketCom;

namespace MaestroStandIn
{
    public class DomeServer
    {
        private readonly SimulatedDome dome;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, SocketConstants.ASTROMETRIC_HARDWARE_DEVICE_SERVER_PORT);
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public DomeServer(SimulatedDome dome)
        {
            this.dome = dome;
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptConnections) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        private void AcceptConnections()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;  // stopped
                }
                lock (clients)
                    clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] reply = Answer(SocketPacket.Read(stream)).ToBytes();
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
                // the client left, the server stopped, or a packet was refused
            }
            lock (clients)
                clients.Remove(client);
            client.Close();
        }

        private SocketPacket Answer(SocketPacket request)
        {
            SocketPacket reply = new SocketPacket();
            reply.Sequence = request.Sequence;
            reply.Device = request.Device;
            try
            {
                if (request.PacketType == PacketTypes.QueryPacket)
                {
                    reply.Payload = dome.QueryStatus(request.StatusType, request.StatusID);
                    reply.PacketType = PacketTypes.QueryReplyPacket;
                    reply.StatusType = request.StatusType;
                    reply.StatusID = request.StatusID;
                }
                else if (request.PacketType == PacketTypes.CommandPacket)
                {
                    dome.Command(Encoding.ASCII.GetString(request.Payload));
                    reply.PacketType = PacketTypes.CommandReplyPacket;
                }
                else
                    throw new InvalidOperationException("Unexpected packet type " + request.PacketType);
            }
            catch (InvalidOperationException e)
            {
                reply.PacketType = PacketTypes.NACK_Packet;
                reply.Payload = Encoding.UTF8.GetBytes(e.Message);
            }
            return reply;
        }
    }
}
