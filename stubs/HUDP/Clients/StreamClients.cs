// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HUDP.Common.Packets;
using HUDP.Decoding;
using HUDP.Packets.Helper;

namespace HUDP.Common.Clients
{
    /// <summary>
    /// A client whose link is a byte stream, read on a thread of its own.
    /// </summary>
    public abstract class StreamClient : Client
    {
        private readonly int _bufferSize;
        private Stream _stream;
        private IDisposable _link;

        protected StreamClient(bool usePing, int pingInterval, int bufferSize) : base(usePing, pingInterval)
        {
            _bufferSize = bufferSize;
        }

        /// <summary>
        /// Opens the link with open, which returns its stream and what to dispose on closing.
        /// </summary>
        protected void Open(Func<Tuple<Stream, IDisposable>> open)
        {
            if (State != ClientStates.Disconnected)
                return;
            State = ClientStates.Connecting;
            try
            {
                var link = open();
                _stream = link.Item1;
                _link = link.Item2;
            }
            catch (Exception)
            {
                State = ClientStates.Disconnected;
                throw;
            }
            var stream = _stream;
            new Thread(() => ReadLoop(stream)) { IsBackground = true, Name = GetType().Name }.Start();
            OnConnected();
        }

        private void ReadLoop(Stream stream)
        {
            var buffer = new byte[_bufferSize];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    OnBytesReceived(buffer, count);
            }
            catch (Exception)
            {
            }
            if (stream == _stream)
                Disconnect();
        }

        protected override void Write(byte[] frame)
        {
            _stream.Write(frame, 0, frame.Length);
        }

        protected override void Close()
        {
            var link = _link;
            _stream = null;
            _link = null;
            link?.Dispose();
        }
    }

    /// <summary>
    /// The device bus on a serial port, or the same frames over TCP.
    /// </summary>
    public class SerialPortClient : StreamClient
    {
        public const int BaudRate = 115200;

        public SerialPortClient(bool usePing, int pingInterval, int bufferSize) : base(usePing, pingInterval, bufferSize)
        {
        }

        public void Connect(string portName)
        {
            Open(() =>
            {
                var port = new SerialPort(portName, BaudRate);
                port.Open();
                return Tuple.Create(port.BaseStream, (IDisposable)port);
            });
        }

        public void ConnectTcp(string hostname, int port)
        {
            Open(() =>
            {
                var tcp = new TcpClient();
                tcp.Connect(hostname, port);
                return Tuple.Create((Stream)tcp.GetStream(), (IDisposable)tcp);
            });
        }
    }

    /// <summary>
    /// A network device: requests and answers over TCP, data frames arriving on a UDP port.
    /// </summary>
    public class NetworkClient : StreamClient
    {
        public delegate void UdpDataReceivedEventHandler(object sender, Packet packet);

        public event UdpDataReceivedEventHandler UdpDataReceived;

        public string Host { get; private set; }
        public int TcpPort { get; private set; }

        public NetworkClient(bool usePing) : base(usePing, 2000, 65536)
        {
        }

        public void Connect(string host, int tcpPort, int udpPort)
        {
            Host = host;
            TcpPort = tcpPort;
            Open(() =>
            {
                var udp = new UdpClient(new IPEndPoint(IPAddress.Any, udpPort));
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(host, tcpPort);
                }
                catch (Exception)
                {
                    udp.Dispose();
                    throw;
                }
                new Thread(() => ReceiveUdp(udp)) { IsBackground = true, Name = "UDP " + udpPort }.Start();
                return Tuple.Create((Stream)tcp.GetStream(), (IDisposable)new Link(tcp, udp));
            });
        }

        private void ReceiveUdp(UdpClient udp)
        {
            var decoder = new HUDPPacketDecoder<Packet, HUDPHelperV2>();
            decoder.PacketDecoded += (s, packet) =>
            {
                HandlePacket(packet);
                Raise(() => UdpDataReceived?.Invoke(this, packet));
            };
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    var datagram = udp.Receive(ref from);
                    Statistics.AddBytes(datagram.Length);
                    decoder.Decode(datagram, datagram.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        private sealed class Link : IDisposable
        {
            private readonly TcpClient _tcp;
            private readonly UdpClient _udp;

            public Link(TcpClient tcp, UdpClient udp)
            {
                _tcp = tcp;
                _udp = udp;
            }

            public void Dispose()
            {
                _tcp.Dispose();
                _udp.Dispose();
            }
        }
    }
}
