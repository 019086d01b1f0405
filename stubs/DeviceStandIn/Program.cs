// Part of the device stand-in: a plain stand-in for the hardware, serving the HUDP replacement's frames on loopback.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HUDP.Common.Packets;

namespace DeviceStandIn
{
    /// <summary>
    /// Serves a bus of stand-in devices on 127.0.0.1 and the data recording peer beside it.
    /// </summary>
    public static class Program
    {
        public const int DefaultPort = 49050;
        public const int NetworkTcpPort = 49040;
        public const int NetworkUdpPort = 49042;

        private const string DefaultRoster = "1:BPR_2T 2:Sensor_CurrentLoop_Debug 3:BPR_2T_Debug 4:Skg2TU";
        private const string Usage = "Usage: DeviceStandIn [--port N] [address:type ...]\n" +
                                     "  --port N      TCP port of the bus on 127.0.0.1 (default 49050)\n" +
                                     "  address:type  a device, type a DeviceTypes name (default " + DefaultRoster + ")\n" +
                                     "The data recording peer listens on 127.0.0.1:49040 and sends data to UDP 127.0.0.1:49042.";

        public static int Main(string[] args)
        {
            var port = DefaultPort;
            var line = new StandLine();
            List<StandInDevice> devices;
            try
            {
                var specs = new List<string>();
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--port" && i + 1 < args.Length)
                        port = ushort.Parse(args[++i]);
                    else if (args[i].StartsWith("-"))
                        throw new FormatException($"unknown option {args[i]}");
                    else
                        specs.Add(args[i]);
                }
                devices = (specs.Count > 0 ? specs : DefaultRoster.Split(' ').ToList()).Select(spec => Create(spec, line)).ToList();
                if (devices.Select(device => device.Address).Distinct().Count() != devices.Count)
                    throw new FormatException("two devices at one address");
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var slaveTypes = new[] { DeviceTypes.Skg2TU, DeviceTypes.Dps9A, DeviceTypes.Mdps3, DeviceTypes.Dps7V };
            line.Slave = devices.Select(device => device.Info).FirstOrDefault(info => slaveTypes.Contains(info.DeviceType));

            var bus = new BusServer("bus", port, devices);
            foreach (var device in devices)
                device.Output = bus.Broadcast;
            var peer = new NetworkPeerDevice();
            var network = new BusServer("data recording", NetworkTcpPort, new[] { peer });
            var udp = new UdpClient();
            var udpTarget = new IPEndPoint(IPAddress.Loopback, NetworkUdpPort);
            peer.Output = packet =>
            {
                if (!network.HasClients)
                    return;
                var frame = BusServer.Encode(packet);
                try
                {
                    udp.Send(frame, frame.Length, udpTarget);
                }
                catch (SocketException)
                {
                }
            };
            try
            {
                bus.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine($"Port {port}: {ex.Message}");
                return 1;
            }

            foreach (var device in devices)
                Console.WriteLine($"[{device.Address}] {device.Info.DeviceType} №{device.Info.SerialNumber}: {device.Info.DeviceType.GetFullName()}");
            Console.WriteLine($"Bus on 127.0.0.1:{port}. Ctrl+C stops.");
            var bprs = devices.OfType<BprDevice>().ToList();
            if (bprs.Count > 0)
            {
                Console.WriteLine("Enter presses the BPR-2T's Mode button (held 3 s).");
                new Thread(() =>
                {
                    while (Console.ReadLine() != null)
                        bprs.ForEach(bpr => bpr.PressMode());
                }) { IsBackground = true }.Start();
            }
            try
            {
                network.Start();
                Console.WriteLine($"Data recording peer on 127.0.0.1:{NetworkTcpPort}, data to UDP 127.0.0.1:{NetworkUdpPort}");
            }
            catch (SocketException ex)
            {
                Console.WriteLine($"No data recording peer, port {NetworkTcpPort}: {ex.Message}");
            }

            var all = devices.Append(peer).ToList();
            var clock = Stopwatch.StartNew();
            for (long n = 0; ; n++)
            {
                foreach (var device in all)
                {
                    try
                    {
                        device.Tick(n);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[{device.Address}] tick: {ex.Message}");
                    }
                }
                Thread.Sleep((int)Math.Max(0, (n + 1) * 1000 / StandInDevice.TicksPerSecond - clock.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// The device an address:type argument names.
        /// </summary>
        private static StandInDevice Create(string spec, StandLine line)
        {
            var parts = spec.Split(':');
            if (parts.Length != 2 || !byte.TryParse(parts[0], out var address) || !Enum.TryParse(parts[1], true, out DeviceTypes type) || !Enum.IsDefined(type))
                throw new FormatException($"bad device {spec}");
            switch (type)
            {
                case DeviceTypes.BPR_2T:
                    return new BprDevice(address, line);
                case DeviceTypes.Sensor_CurrentLoop_Debug:
                    return new SensorBoardDevice(address, line);
                case DeviceTypes.BPR_2T_Debug:
                    return new BprDebugBoardDevice(address, line);
                case DeviceTypes.Skg2TU:
                    return new SkgDevice(address);
                case DeviceTypes.Dps9A:
                    return new Dps9ADevice(address);
                case DeviceTypes.DistanceMeter:
                    return new DistanceMeterDevice(address);
                case DeviceTypes.StorageDevice:
                    return new RecorderDevice(address);
                default:
                    return new StandInDevice(address, type, type == DeviceTypes.Mdps3 || type == DeviceTypes.Dps7V);
            }
        }
    }
}
