// Part of the device stand-in: a plain stand-in for the hardware, serving the HUDP replacement's frames on loopback.
using System;
using System.Collections.Generic;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.DateTime;
using HUDP.Common.Packets.Internal;
using HUDP.Common.Packets.Signals;

namespace DeviceStandIn
{
    /// <summary>
    /// One device on a bus: the answers every device gives, its clock, its storage, and what it
    /// sends unasked on each tick.
    /// </summary>
    public class StandInDevice
    {
        public const int TicksPerSecond = 10;

        private static readonly DateTime BuildDateTime = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly object _sync = new object();
        private readonly DeviceTypes _deviceType;
        private TimeSpan _clockOffset;
        private DateTime _quietUntil;
        private ushort _dataIndex;

        public byte Address { get; }
        public StandInStorage Storage { get; }

        /// <summary>
        /// Where the device's unasked frames go; the program points it at a server.
        /// </summary>
        public Action<Packet> Output { get; set; } = packet => { };

        public DateTime Clock => DateTime.UtcNow + _clockOffset;

        public Info Info => new Info
        {
            DeviceType = _deviceType,
            SerialNumber = (uint)(24000 + (byte)_deviceType * 100 + Address),
            DeviceRevision = 0x0102,
            BuildDateTime = BuildDateTime
        };

        public StandInDevice(byte address, DeviceTypes deviceType, bool hasStorage)
        {
            Address = address;
            _deviceType = deviceType;
            if (hasStorage)
                Storage = new StandInStorage(deviceType, address);
        }

        /// <summary>
        /// Handles a request for this device; reply sends an answer back to whoever asked.
        /// </summary>
        public void Receive(Packet request, Action<Packet> reply)
        {
            Action<Packet> answer = packet =>
            {
                packet.TimeStamp = request.TimeStamp;
                packet.Address = Address;
                reply(packet);
            };
            if (DateTime.UtcNow < _quietUntil || Storage != null && Storage.Handle(request, answer))
                return;
            Packet response;
            lock (_sync)
                response = Answer(request);
            if (response != null)
                answer(response);
        }

        /// <summary>
        /// Called TicksPerSecond times a second with the tick's number.
        /// </summary>
        public void Tick(long n)
        {
            if (DateTime.UtcNow < _quietUntil)
                return;
            lock (_sync)
            {
                if (Storage != null && n % (60 * TicksPerSecond) == 0)
                    SendUnasked(new Note { Tag = NoteTags.Text, Data = $"Заглушка: {Clock:yyyy.MM.dd HH:mm:ss} UTC" });
                OnTick(n);
            }
        }

        /// <summary>
        /// The answer to a request, or null for none.
        /// </summary>
        protected virtual Packet Answer(Packet request)
        {
            switch (request)
            {
                case GetInfo _:
                    return Info;
                case Ping _:
                    return new Ping();
                case GetTime _:
                    return new Time { DeviceUTCDateTime = Clock };
                case SetTime setTime:
                    _clockOffset = setTime.DateTime - DateTime.UtcNow;
                    return new Acknowledge { Result = AcknowledgeResults.TimeIsSet };
                case Reboot _:
                    _quietUntil = DateTime.UtcNow.AddSeconds(1);
                    Console.WriteLine($"[{Address}] {_deviceType} reboots");
                    return null;
                case SetUpdate update:
                    return new Update { BlockNumber = update.BlockNumber };
                case GetId _:
                    return new Id { Value = new byte[] { 0x48, 0x55, 0x44, 0x50, 0x53, 0x49, 0x00, 0x24, 0x03, 0x01, (byte)_deviceType, Address } };
                default:
                    return null;
            }
        }

        protected virtual void OnTick(long n)
        {
        }

        /// <summary>
        /// Sends a frame unasked (id 0), unless send is false; DeviceData and Notes also go into
        /// the storage.
        /// </summary>
        protected void SendUnasked(Packet packet, bool send = true)
        {
            packet.Address = Address;
            if (Storage != null && (packet is DeviceData || packet is Note))
                Storage.Record(packet);
            if (send)
                Output(packet);
        }

        /// <summary>
        /// The next DeviceData block, its channels interleaved in values.
        /// </summary>
        protected DeviceData NewData(byte channelCount, DeviceDataTypes dataType, double sampleRate, IEnumerable<double> values)
        {
            var data = new DeviceData { Index = _dataIndex++, ChannelCount = channelCount, DataType = dataType, SampleRate = sampleRate };
            data.SetValues(values);
            return data;
        }
    }
}
