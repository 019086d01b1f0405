// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using System.Linq;
using HUDP.IO.Streams;
using HUDP.Processing.FFT;

namespace HUDP.Common.Packets.Signals
{
    public enum DeviceDataTypes : byte
    {
        Int16 = 0,
        S32 = 1
    }

    /// <summary>
    /// A block of samples: ChannelCount channels interleaved, little-endian, of DataType.
    /// </summary>
    [Packet(5, 1)]
    public class DeviceData : Packet
    {
        /// <summary>
        /// Number of the block; it grows by one per block, so a jump shows lost blocks.
        /// </summary>
        public ushort Index { get; set; }
        public byte Channel { get; set; }
        public byte ChannelCount { get; set; } = 1;
        public DeviceDataTypes DataType { get; set; }
        /// <summary>
        /// Index of the first sample of the block in the device's signal.
        /// </summary>
        public int FirstValueIndex { get; set; }
        /// <summary>
        /// Samples per second of one channel.
        /// </summary>
        public double SampleRate { get; set; } = 1;
        public byte[] Data { get; set; } = new byte[0];

        /// <summary>
        /// Seconds between two samples of a channel.
        /// </summary>
        public double ValueStep => 1.0 / SampleRate;

        public double[] DoubleData
        {
            get
            {
                var size = DataType == DeviceDataTypes.S32 ? 4 : 2;
                var values = new double[Data.Length / size];
                for (var i = 0; i < values.Length; i++)
                    values[i] = size == 4 ? BitConverter.ToInt32(Data, i * 4) : BitConverter.ToInt16(Data, i * 2);
                return values;
            }
        }

        public void SetValues(IEnumerable<double> values)
        {
            Data = values.SelectMany(v => DataType == DeviceDataTypes.S32 ? BitConverter.GetBytes((int)v) : BitConverter.GetBytes((short)v)).ToArray();
        }

        public double[] GetChannel(byte channel)
        {
            return DoubleData.Where((v, i) => i % ChannelCount == channel).ToArray();
        }
    }
}

namespace HUDP.Common.Packets.Devices.SKG_1
{
    /// <summary>
    /// A sampled test signal with its sample rate, and its spectrum.
    /// </summary>
    public abstract class SKGSignalPacket : Packet
    {
        public short[] Signal { get; set; } = new short[0];
        public double SampleRate { get; set; } = 1;

        /// <summary>
        /// Spectrum of Signal: frequency (Hz) and value on the scale. Mode is the device's
        /// processing mode; 255, the only one the client asks for, is the plain spectrum.
        /// </summary>
        public IEnumerable<Point<double, double>> GetFft(WindowFunctions window, byte mode, SpectrumScales scale)
        {
            var spectrum = FFTHelper.Calculate(new[] { Signal.Select(s => (double)s).ToArray() }, window, 1, scale)[0];
            var step = SampleRate / (2.0 * Math.Max(spectrum.Length - 1, 1));
            return spectrum.Select((v, i) => new Point<double, double>(i * step, v));
        }
    }

    [Packet(5, 2)]
    public class DebugInfo : SKGSignalPacket
    {
        public bool IsStorageOk { get; set; }
        public int SignalSelfControl { get; set; }
        public double Temperature { get; set; }
    }

    [Packet(5, 3)]
    public class DebugInfo1 : SKGSignalPacket
    {
    }

    [Packet(5, 4)]
    public class DebugInfo2 : Packet
    {
        public System.DateTime DeviceUTCDateTime { get; set; }
        public uint Uptime { get; set; }
    }

    [Packet(5, 5)]
    public class SKGDebugBuffer : Packet
    {
        public short[] Data { get; set; } = new short[0];

        public string Text => string.Join(" ", Data);
    }

    /// <summary>
    /// The four-channel S32 DeviceData of the SKG: two bands of each of two channels.
    /// </summary>
    public static class SKGFilteredSignal
    {
        public const ushort MaxValue = 0xFFF0;

        public static string GetBandName(byte channel, byte band)
        {
            return $"Канал {channel + 1} - " + (band == 0 ? "НЧ" : "ВЧ");
        }

        public static bool IsValueOutOfBounds(ushort value) => value >= MaxValue;
    }
}

namespace HUDP.Common.Packets.Devices.DPS_9A
{
    [Packet(5, 6)]
    public class DebugData : Packet
    {
        public int Signal { get; set; }
        public int Noise { get; set; }
        public int Diameter { get; set; }
    }

    /// <summary>
    /// The part of the pulse that the device sends as signal frames.
    /// </summary>
    [Packet(8, 1)]
    public class Dps9ASetPulseViewWindow : Packet
    {
        public uint FirstSampleIdx { get; set; }
        public uint SamplesCount { get; set; }
        public byte Average { get; set; }
        public bool Filter { get; set; }
    }
}

namespace HUDP.Common.Packets.Devices.DistanceMeter
{
    /// <summary>
    /// I and Q of the six channels.
    /// </summary>
    [Packet(5, 7)]
    public class Data : Packet
    {
        public int[] IValues { get; set; } = new int[6];
        public int[] QValues { get; set; } = new int[6];
    }
}
