// Part of the device stand-in: a plain stand-in for the hardware, serving the HUDP replacement's frames on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HUDP.Common.Packets;
using HUDP.Decoding;
using HUDP.Packets;
using HUDP.Packets.Helper;

namespace DeviceStandIn
{
    /// <summary>
    /// One bus on a loopback TCP port: each request goes to the device at its address and the
    /// answers back on its connection; what the devices send unasked goes to every connection.
    /// </summary>
    public class BusServer
    {
        private readonly string _name;
        private readonly Dictionary<byte, StandInDevice> _devices;
        private readonly List<Stream> _clients = new List<Stream>();
        private readonly TcpListener _listener;

        public BusServer(string name, int port, IEnumerable<StandInDevice> devices)
        {
            _name = name;
            _devices = devices.ToDictionary(device => device.Address);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public bool HasClients
        {
            get
            {
                lock (_clients)
                    return _clients.Count > 0;
            }
        }

        public static byte[] Encode(Packet packet) => ((HUDPHelper)Helper.Instance).Encode(packet);

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = _name }.Start();
        }

        public void Broadcast(Packet packet)
        {
            var frame = Encode(packet);
            lock (_clients)
                foreach (var stream in _clients.ToList())
                    Write(stream, frame);
        }

        private void Write(Stream stream, byte[] frame)
        {
            lock (_clients)
            {
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    _clients.Remove(stream);
                    stream.Dispose();
                }
            }
        }

        private void Accept()
        {
            while (true)
            {
                var tcp = _listener.AcceptTcpClient();
                tcp.SendTimeout = 2000;
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient tcp)
        {
            var endPoint = tcp.Client.RemoteEndPoint;
            var stream = tcp.GetStream();
            var decoder = new HUDPPacketDecoder<Packet, HUDPHelperV2>();
            decoder.PacketDecoded += (sender, request) =>
            {
                if (!_devices.TryGetValue(request.Address, out var device))
                    return;
                try
                {
                    device.Receive(request, answer => Write(stream, Encode(answer)));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[{request.Address}] {request.GetType().Name}: {ex.Message}");
                }
            };
            Console.WriteLine($"{_name}: client {endPoint} connected");
            lock (_clients)
                _clients.Add(stream);
            try
            {
                var buffer = new byte[8192];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    decoder.Decode(buffer, count);
            }
            catch (Exception)
            {
            }
            lock (_clients)
                _clients.Remove(stream);
            tcp.Dispose();
            Console.WriteLine($"{_name}: client {endPoint} disconnected");
        }
    }
}
