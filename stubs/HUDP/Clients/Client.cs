// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Decoding;
using HUDP.Packets;
using HUDP.Packets.Helper;

namespace HUDP.Common.Clients
{
    public enum ClientStates
    {
        Disconnected = 0,
        NotInitialized = Disconnected,
        Connecting = 1,
        Connected = 2,
        Ready = Connected,
        Online = Connected
    }

    /// <summary>
    /// A bus of devices behind one link. A request gets a new id (TimeStamp) and its answers echo
    /// it; what a device sends unasked has id 0 and is raised as AsyncPacketReceived.
    /// </summary>
    public abstract class Client
    {
        public delegate void StateChangedEventHandler(object sender, ClientStates state);
        public delegate void PacketReceivedEventHandler(object sender, Packet packet);
        public delegate void PacketSendedEventHandler(object sender, Packet packet);
        public delegate void BytesReceivedEventHandler(object sender, byte[] buffer, int length);
        public delegate void DeviceEventHandler(object sender, Device device);

        public const int DefaultTimeout = 1000;
        private const int MissedPingsToDisconnect = 3;

        public event StateChangedEventHandler StateChanged;
        public event EventHandler ScanningStarted;
        public event EventHandler ScanningCompleted;
        public event DeviceEventHandler DeviceConnected;
        public event DeviceEventHandler DeviceDisconnected;
        public event PacketReceivedEventHandler PacketReceived;
        public event PacketReceivedEventHandler AsyncPacketReceived;
        public event PacketReceivedEventHandler UnhandledPacketReceived;
        public event PacketSendedEventHandler PacketSended;
        public event BytesReceivedEventHandler BytesReceived;
        public event HUDPPacketDecoder<Packet, HUDPHelperV2>.InvalidPacketDecodedEventHandler InvalidPacketDecoded;

        protected readonly HUDPPacketDecoder<Packet, HUDPHelperV2> Decoder = new HUDPPacketDecoder<Packet, HUDPHelperV2>();
        private readonly ConcurrentDictionary<long, BlockingCollection<Packet>> _pending = new ConcurrentDictionary<long, BlockingCollection<Packet>>();
        private readonly ConcurrentDictionary<byte, Device> _devices = new ConcurrentDictionary<byte, Device>();
        private readonly object _writeLock = new object();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly bool _usePing;
        private readonly int _pingInterval;
        private Timer _pingTimer;
        private long _lastId;
        private ClientStates _state;
        private int _scans;

        public ClientStates State
        {
            get => _state;
            protected set
            {
                if (_state == value)
                    return;
                _state = value;
                Raise(() => StateChanged?.Invoke(this, value));
            }
        }

        public bool IsScanning => _scans > 0;
        public ClientStatistics Statistics { get; } = new ClientStatistics();

        protected Client(bool usePing, int pingInterval = 2000)
        {
            _usePing = usePing;
            _pingInterval = pingInterval;
            Decoder.PacketDecoded += (s, packet) => HandlePacket(packet);
            Decoder.InvalidPacketDecoded += (s, buffer, ex) =>
            {
                Statistics.AddInvalidPacket();
                Raise(() => InvalidPacketDecoded?.Invoke(this, buffer, ex));
            };
        }

        /// <summary>
        /// Raises an event, in order, on the thread that made the client (in the program, the UI
        /// thread, so that handlers may touch what the views bind), or at once where it has none.
        /// </summary>
        protected void Raise(Action raise)
        {
            if (_context == null)
                raise();
            else
                _context.Post(_ => raise(), null);
        }

        /// <summary>
        /// Writes a whole frame to the link.
        /// </summary>
        protected abstract void Write(byte[] frame);

        /// <summary>
        /// Closes the link.
        /// </summary>
        protected abstract void Close();

        /// <summary>
        /// Called by a transport once its link is open.
        /// </summary>
        protected void OnConnected()
        {
            State = ClientStates.Connected;
            if (_usePing)
                _pingTimer = new Timer(_ => PingDevices(), null, _pingInterval, _pingInterval);
        }

        /// <summary>
        /// Called by a transport for every chunk it reads.
        /// </summary>
        protected void OnBytesReceived(byte[] buffer, int length)
        {
            Statistics.AddBytes(length);
            var bytes = buffer.Take(length).ToArray();
            Raise(() => BytesReceived?.Invoke(this, bytes, bytes.Length));
            Decoder.Decode(buffer, length);
        }

        /// <summary>
        /// Called by a transport when the link is gone, and by Disconnect.
        /// </summary>
        protected void OnLinkLost()
        {
            _pingTimer?.Dispose();
            _pingTimer = null;
            foreach (var address in _devices.Keys.ToList())
                RemoveDevice(address);
            State = ClientStates.Disconnected;
        }

        public void Disconnect()
        {
            try
            {
                Close();
            }
            finally
            {
                OnLinkLost();
            }
        }

        protected void HandlePacket(Packet packet)
        {
            Statistics.AddPacket();
            Raise(() => PacketReceived?.Invoke(this, packet));
            if (packet.TimeStamp != 0 && _pending.TryGetValue(packet.TimeStamp, out var answers))
                answers.Add(packet);
            else if (packet.TimeStamp == 0)
                Raise(() => AsyncPacketReceived?.Invoke(this, packet));
            else
                Raise(() => UnhandledPacketReceived?.Invoke(this, packet));
        }

        private long NextId()
        {
            long id, last;
            do
            {
                last = Interlocked.Read(ref _lastId);
                id = Math.Max(last + 1, DateTime.UtcNow.Ticks);
            } while (Interlocked.CompareExchange(ref _lastId, id, last) != last);
            return id;
        }

        public void SendOneWay(Packet packet, byte destDeviceAddress = 1)
        {
            packet.Address = destDeviceAddress;
            if (packet.TimeStamp == 0)
                packet.TimeStamp = NextId();
            if (State != ClientStates.Connected)
                throw new InvalidOperationException("Нет подключения.");
            var frame = ((HUDPHelper)Helper.Instance).Encode(packet);
            lock (_writeLock)
                Write(frame);
            Raise(() => PacketSended?.Invoke(this, packet));
        }

        /// <summary>
        /// Sends the packet and yields its answers while continueHandlingPredicate holds; each
        /// answer must come within the timeout, else TimeoutException.
        /// </summary>
        public IEnumerable<Packet> Send(Packet packet, Func<Packet, bool> continueHandlingPredicate, byte destDeviceAddress = 1,
            int? timeout = null)
        {
            packet.TimeStamp = NextId();
            var answers = new BlockingCollection<Packet>();
            _pending[packet.TimeStamp] = answers;
            try
            {
                SendOneWay(packet, destDeviceAddress);
                while (true)
                {
                    if (!answers.TryTake(out var answer, timeout ?? DefaultTimeout))
                        throw new TimeoutException($"Устройство {destDeviceAddress} не ответило на {packet.GetType().Name}.");
                    if (answer.Address != destDeviceAddress)
                        continue;
                    yield return answer;
                    if (!continueHandlingPredicate(answer))
                        yield break;
                }
            }
            finally
            {
                _pending.TryRemove(packet.TimeStamp, out _);
            }
        }

        /// <summary>
        /// Sends the packet and returns its first answer; TimeoutException when none comes.
        /// </summary>
        public Packet Send(Packet packet, byte destDeviceAddress = 1, int? timeout = null)
        {
            return Send(packet, p => false, destDeviceAddress, timeout).First();
        }

        /// <summary>
        /// Up to numberOfAttempts tries, delay ms apart, until an answer of type TResponse comes.
        /// </summary>
        public TResponse Send<TRequest, TResponse>(byte destDeviceAddress, int numberOfAttempts, int delay, int? timeout = null)
            where TRequest : Packet, new()
            where TResponse : Packet
        {
            Exception error = null;
            for (var attempt = 0; attempt < numberOfAttempts; attempt++)
            {
                if (attempt > 0)
                    Thread.Sleep(delay);
                try
                {
                    if (Send(new TRequest(), destDeviceAddress, timeout) is TResponse response)
                        return response;
                    error = new InvalidDataException($"Получен неверный ответ на {typeof(TRequest).Name}.");
                }
                catch (TimeoutException ex)
                {
                    error = ex;
                }
            }
            throw error ?? new TimeoutException();
        }

        public void Scan(byte address, int numberOfAttempts, int? timeout = null)
        {
            Scan(address, address, numberOfAttempts, timeout);
        }

        /// <summary>
        /// Asks every address for its Info; each new one that answers becomes a Device.
        /// </summary>
        public void Scan(byte minAddress, byte maxAddress, int numberOfAttempts, int? timeout = null)
        {
            Interlocked.Increment(ref _scans);
            Raise(() => ScanningStarted?.Invoke(this, EventArgs.Empty));
            try
            {
                for (var address = minAddress; address <= maxAddress && State == ClientStates.Connected; address++)
                {
                    if (_devices.ContainsKey(address))
                        continue;
                    try
                    {
                        var info = Send<GetInfo, Info>(address, numberOfAttempts, 0, timeout);
                        var device = new Device(this, address, info.DeviceType) { Info = info };
                        if (_devices.TryAdd(address, device))
                            Raise(() => DeviceConnected?.Invoke(this, device));
                    }
                    catch (Exception)
                    {
                    }
                    if (address == byte.MaxValue)
                        break;
                }
            }
            finally
            {
                Interlocked.Decrement(ref _scans);
                Raise(() => ScanningCompleted?.Invoke(this, EventArgs.Empty));
            }
        }

        private void RemoveDevice(byte address)
        {
            if (_devices.TryRemove(address, out var device))
                Raise(() => DeviceDisconnected?.Invoke(this, device));
        }

        private void PingDevices()
        {
            foreach (var device in _devices.Values.ToList())
            {
                try
                {
                    Send(new Ping(), device.Address);
                    device.MissedPings = 0;
                }
                catch (Exception)
                {
                    if (++device.MissedPings >= MissedPingsToDisconnect)
                        RemoveDevice(device.Address);
                }
            }
        }
    }

    /// <summary>
    /// What the client received over the last whole second.
    /// </summary>
    public class ClientStatistics
    {
        private long _bytes, _packets, _lastBytes, _lastPackets;
        private long _second = CurrentSecond;
        private long _invalidPacketsCount;

        private static long CurrentSecond => DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;

        public double ReceivedPacketRate { get { Roll(); return _lastPackets; } }
        public double ReceivedByteRate { get { Roll(); return _lastBytes; } }
        public long InvalidPacketsCount => Interlocked.Read(ref _invalidPacketsCount);

        public string ReceivedBitRate
        {
            get
            {
                var bits = ReceivedByteRate * 8;
                return bits >= 1e6 ? $"{bits / 1e6:0.##} Мбит/с" : bits >= 1e3 ? $"{bits / 1e3:0.##} Кбит/с" : $"{bits:0} бит/с";
            }
        }

        internal void AddBytes(int count)
        {
            Roll();
            Interlocked.Add(ref _bytes, count);
        }

        internal void AddPacket()
        {
            Roll();
            Interlocked.Increment(ref _packets);
        }

        internal void AddInvalidPacket() => Interlocked.Increment(ref _invalidPacketsCount);

        private void Roll()
        {
            var now = CurrentSecond;
            lock (this)
            {
                if (now == _second)
                    return;
                _lastBytes = now == _second + 1 ? Interlocked.Exchange(ref _bytes, 0) : 0;
                _lastPackets = now == _second + 1 ? Interlocked.Exchange(ref _packets, 0) : 0;
                if (now != _second + 1)
                {
                    _bytes = 0;
                    _packets = 0;
                }
                _second = now;
            }
        }
    }
}
