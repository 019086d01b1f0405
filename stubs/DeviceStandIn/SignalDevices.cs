// Part of the device stand-in: a plain stand-in for the hardware, serving the HUDP replacement's frames on loopback.
using System;
using System.Linq;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.DPS_9A;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDP.Common.Packets.Signals;
using DistanceMeterData = HUDP.Common.Packets.Devices.DistanceMeter.Data;

namespace DeviceStandIn
{
    /// <summary>
    /// The SKG-2TU: a two-channel spectrum, four filtered levels, test signals and its status.
    /// </summary>
    public class SkgDevice : StandInDevice
    {
        private const double SignalRate = 64000;

        public SkgDevice(byte address) : base(address, DeviceTypes.Skg2TU, true)
        {
        }

        protected override void OnTick(long n)
        {
            var t = (double)n / TicksPerSecond;
            if (n % 3 == 0)
                SendUnasked(NewData(2, DeviceDataTypes.Int16, 1, Enumerable.Range(0, 32).Select(i => i % 2 == 1
                    ? 30 + Random.Shared.Next(20)
                    : i / 2 == 3 ? 2000 + 600 * Math.Sin(t) : i / 2 == 9 ? 700 : 20 + Random.Shared.Next(10))));
            if (n % 5 == 0)
                SendUnasked(NewData(4, DeviceDataTypes.S32, 8, Enumerable.Range(0, 16).Select(i =>
                {
                    var sample = n / 5 * 4 + i / 4;
                    var band = i % 4;
                    return sample % 97 == 0 && sample / 97 % 4 == band
                        ? SKGFilteredSignal.MaxValue
                        : 20000 + 8000 * band + 5000 * Math.Sin(2 * Math.PI * sample / 80 + band);
                })));
            if (n % 5 == 0)
            {
                SendUnasked(new DebugInfo { Signal = Wave(5000, 1000, 100), SampleRate = SignalRate, IsStorageOk = true, SignalSelfControl = 490 + Random.Shared.Next(20), Temperature = 25 });
                SendUnasked(new DebugInfo1 { Signal = Wave(12000, 150, 100), SampleRate = SignalRate });
            }
            if (n % TicksPerSecond == 0)
            {
                SendUnasked(new DebugInfo2 { DeviceUTCDateTime = Clock, Uptime = (uint)(n / TicksPerSecond) });
                SendUnasked(new SKGDebugBuffer { Data = new short[] { (short)(n / TicksPerSecond), 1, 2, 3, 500 } });
            }
        }

        /// <summary>
        /// 512 samples of a sine of the given frequency and amplitude plus noise.
        /// </summary>
        private static short[] Wave(double frequency, double amplitude, int noise)
        {
            return Enumerable.Range(0, 512)
                .Select(i => (short)(amplitude * Math.Sin(2 * Math.PI * frequency * i / SignalRate) + Random.Shared.Next(-noise, noise)))
                .ToArray();
        }
    }

    /// <summary>
    /// The DPS-9A: pulse frames as one-channel DeviceData, and its debug levels.
    /// </summary>
    public class Dps9ADevice : StandInDevice
    {
        private const int BlockLength = 500;
        private const double PulseSample = 2000;
        private uint _firstSample;
        private uint _frameLength = 4000;

        public Dps9ADevice(byte address) : base(address, DeviceTypes.Dps9A, true)
        {
        }

        protected override Packet Answer(Packet request)
        {
            if (!(request is Dps9ASetPulseViewWindow window))
                return base.Answer(request);
            _firstSample = window.FirstSampleIdx;
            _frameLength = Math.Clamp(window.SamplesCount, 100u, 20000u);
            return new Acknowledge { Result = AcknowledgeResults.Success };
        }

        protected override void OnTick(long n)
        {
            if (n % 3 != 0)
                return;
            const byte channel = 0;
            var end = _firstSample + _frameLength;
            for (var first = _firstSample; first < end; first += BlockLength)
            {
                var values = Enumerable.Range((int)first, (int)Math.Min(BlockLength, end - first)).Select(i =>
                {
                    var envelope = Math.Exp(-Math.Pow((i - PulseSample) / 400, 2));
                    var value = 2048 + 1800 * envelope * Math.Sin(2 * Math.PI * i / 40) + Random.Shared.Next(-20, 20);
                    return Math.Clamp(value, 0, 4095);
                });
                var data = NewData(1, DeviceDataTypes.Int16, 10e6, values);
                data.Channel = channel;
                data.FirstValueIndex = (int)first;
                SendUnasked(data);
            }
            if (n % 15 == 0)
                SendUnasked(new DebugData { Signal = 1800 + Random.Shared.Next(50), Noise = 40 + Random.Shared.Next(10), Diameter = 1020 + (int)(n / TicksPerSecond % 20) });
        }
    }

    /// <summary>
    /// The distance meter: I and Q of six channels, slowly turning.
    /// </summary>
    public class DistanceMeterDevice : StandInDevice
    {
        public DistanceMeterDevice(byte address) : base(address, DeviceTypes.DistanceMeter, false)
        {
        }

        protected override void OnTick(long n)
        {
            if (n % 3 != 0)
                return;
            var t = (double)n / TicksPerSecond;
            var data = new DistanceMeterData();
            for (var i = 0; i < 6; i++)
            {
                var amplitude = (i < 3 ? 1000 : 1400) + 100 * i + 50 * Math.Sin(t / 7 + i);
                var phase = (20 * i + 10 * Math.Sin(t / 11)) * Math.PI / 180;
                data.IValues[i] = (int)(amplitude * Math.Sin(phase));
                data.QValues[i] = (int)(amplitude * Math.Cos(phase));
            }
            SendUnasked(data);
        }
    }

    /// <summary>
    /// The storage device: records a slow ramp of its own every second, sending nothing.
    /// </summary>
    public class RecorderDevice : StandInDevice
    {
        public RecorderDevice(byte address) : base(address, DeviceTypes.StorageDevice, true)
        {
        }

        protected override void OnTick(long n)
        {
            if (n % TicksPerSecond == 0)
                SendUnasked(NewData(1, DeviceDataTypes.Int16, 10, Enumerable.Range((int)n, 10).Select(i => (double)(i % 1000))), false);
        }
    }

    /// <summary>
    /// The data recording peer: a storage device at address 1 sending a sine on channel 0 and a ramp on
    /// channel 1, a block of each every tick.
    /// </summary>
    public class NetworkPeerDevice : StandInDevice
    {
        private const int Samples = 100;

        public NetworkPeerDevice() : base(1, DeviceTypes.StorageDevice, false)
        {
        }

        protected override void OnTick(long n)
        {
            var first = n * Samples;
            for (byte channel = 0; channel < 2; channel++)
            {
                var data = new DeviceData
                {
                    Index = (ushort)n, Channel = channel, DataType = DeviceDataTypes.Int16, SampleRate = 1000, FirstValueIndex = (int)first
                };
                data.SetValues(Enumerable.Range(0, Samples).Select(i =>
                    channel == 0 ? 1000 * Math.Sin(2 * Math.PI * 5 * (first + i) / 1000) : (first + i) % 1000));
                SendUnasked(data);
            }
        }
    }
}
