// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;

namespace HUDP.Common.Clients.Devices
{
    /// <summary>
    /// One device on a client's bus: its Info, its address's packets, and sends to it.
    /// </summary>
    public class Device
    {
        public Client UnderlyingClient { get; }
        public byte Address { get; }
        public DeviceTypes DeviceType { get; }
        public Info Info { get; set; }
        public uint SerialNumber => Info?.SerialNumber ?? 0;
        public ushort DeviceRevision => Info?.DeviceRevision ?? 0;
        public string DeviceRevisionString => $"{DeviceRevision >> 8}.{DeviceRevision & 0xFF}";
        public DateTime BuildDateTime => Info?.BuildDateTime ?? DateTime.MinValue;

        internal int MissedPings { get; set; }

        public event Client.PacketReceivedEventHandler PacketReceived;
        public event Client.PacketReceivedEventHandler AsyncPacketReceived;
        public event Client.PacketReceivedEventHandler UnhandledPacketReceived;
        public event Client.PacketSendedEventHandler PacketSended;

        public Device(Client client, byte address, DeviceTypes deviceType)
        {
            UnderlyingClient = client;
            Address = address;
            DeviceType = deviceType;
            client.PacketReceived += (s, p) => { if (p.Address == Address) PacketReceived?.Invoke(this, p); };
            client.AsyncPacketReceived += (s, p) => { if (p.Address == Address) AsyncPacketReceived?.Invoke(this, p); };
            client.UnhandledPacketReceived += (s, p) => { if (p.Address == Address) UnhandledPacketReceived?.Invoke(this, p); };
            client.PacketSended += (s, p) => { if (p.Address == Address) PacketSended?.Invoke(this, p); };
        }

        public void SendOneWay(Packet packet)
        {
            UnderlyingClient.SendOneWay(packet, Address);
        }

        public void SendOneWay<T>() where T : Packet, new()
        {
            SendOneWay(new T());
        }

        public TResponse Send<TRequest, TResponse>(int numberOfAttempts, int delay, int? timeout = null)
            where TRequest : Packet, new()
            where TResponse : Packet
        {
            return UnderlyingClient.Send<TRequest, TResponse>(Address, numberOfAttempts, delay, timeout);
        }

        public Packet Send(Packet packet, int? timeout = null)
        {
            return UnderlyingClient.Send(packet, Address, timeout);
        }

        public IEnumerable<Packet> Send(Packet packet, Func<Packet, bool> continueHandlingPredicate, int? timeout = null)
        {
            return UnderlyingClient.Send(packet, continueHandlingPredicate, Address, timeout);
        }

        public override string ToString() => $"{DeviceType} [{Address}] №{SerialNumber}";
    }
}
