// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace HUDP.Common.Packets
{
    public enum DeviceTypes : byte
    {
        [Description("Неизвестное устройство")] Unknown = 0,
        [Description("БПР-2Т")] BPR_2T = 1,
        [Description("БПР-2Т")] Bpr2T = BPR_2T,
        [Description("СКГ-2ТУ")] Skg2TU = 2,
        [Description("ДПС-9А")] Dps9A = 3,
        [Description("МДПС-3")] Mdps3 = 4,
        [Description("ДПС-7В")] Dps7V = 5,
        [Description("Накопитель")] StorageDevice = 6,
        [Description("Отладочная плата БПР-2Т")] BPR_2T_Debug = 7,
        [Description("Отладочная плата БПР-2Т")] BprDebug = BPR_2T_Debug,
        [Description("Отладочная плата датчика токовой петли")] Sensor_CurrentLoop_Debug = 8,
        [Description("Дальномер")] DistanceMeter = 9,
        [Description("БПЛА")] Bpla = 10
    }

    public static class DeviceTypesExtensions
    {
        private static readonly Dictionary<DeviceTypes, string> FullNames = new Dictionary<DeviceTypes, string>
        {
            { DeviceTypes.BPR_2T, "Блок питания и регистрации БПР-2Т" },
            { DeviceTypes.Skg2TU, "Сигнализатор контроля герметичности СКГ-2ТУ" },
            { DeviceTypes.Dps9A, "Датчик прохождения скребка ДПС-9А" },
            { DeviceTypes.Mdps3, "Магнитный датчик прохождения скребка МДПС-3" },
            { DeviceTypes.Dps7V, "Датчик прохождения скребка ДПС-7В" },
            { DeviceTypes.StorageDevice, "Накопитель данных" },
            { DeviceTypes.DistanceMeter, "Дальномер" }
        };

        public static string GetFullName(this DeviceTypes deviceType)
        {
            if (FullNames.TryGetValue(deviceType, out var name))
                return name;
            var field = typeof(DeviceTypes).GetField(deviceType.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? deviceType.ToString();
        }
    }
}

namespace HUDP.Common.Packets.Common
{
    public enum AcknowledgeResults : byte
    {
        Ok = 0,
        AcknowledgeOK = Ok,
        Success = Ok,
        TimeIsSet = Ok,
        Error = 1,
        UnknownCommand = 2,
        InvalidParameter = 3
    }

    [Packet(1, 1)]
    public class Ping : Packet
    {
    }

    [Packet(1, 2)]
    public class GetInfo : Packet
    {
    }

    [Packet(1, 3)]
    public class Info : Packet
    {
        public DeviceTypes DeviceType { get; set; }
        public uint SerialNumber { get; set; }
        public ushort DeviceRevision { get; set; }
        public System.DateTime BuildDateTime { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Info info && info.DeviceType == DeviceType && info.SerialNumber == SerialNumber &&
                   info.DeviceRevision == DeviceRevision && info.BuildDateTime == BuildDateTime;
        }

        public override int GetHashCode() => (int)SerialNumber ^ (int)DeviceType << 24;
    }

    [Packet(1, 4)]
    public class Acknowledge : Packet
    {
        public AcknowledgeResults Result { get; set; }
    }

    [Packet(1, 5)]
    public class Reboot : Packet
    {
    }

    [Packet(1, 6)]
    public class SetUpdate : Packet
    {
        public ushort BlockNumber { get; set; }
        public byte[] Data { get; set; }

        private SetUpdate()
        {
        }

        public SetUpdate(ushort blockNumber, byte[] data)
        {
            BlockNumber = blockNumber;
            Data = data;
        }
    }

    [Packet(1, 7)]
    public class Update : Packet
    {
        public ushort BlockNumber { get; set; }
    }

    [Packet(1, 8)]
    public class GetId : Packet
    {
    }

    /// <summary>
    /// Unique id of the device's flash memory; all 0x00 or all 0xFF when it cannot be read.
    /// </summary>
    [Packet(1, 9)]
    public class Id : Packet
    {
        public byte[] Value { get; set; }

        public bool IsValid => Value != null && Value.Length > 0 && Value.Any(b => b != 0) && Value.Any(b => b != 0xFF);

        public override string ToString() => BitConverter.ToString(Value ?? new byte[0]).Replace("-", "");
    }
}

namespace HUDP.Common.Packets.DateTime
{
    [Packet(2, 1)]
    public class GetTime : Packet
    {
    }

    [Packet(2, 2)]
    public class Time : Packet
    {
        public System.DateTime DeviceUTCDateTime { get; set; }

        public override string ToString() => DeviceUTCDateTime.ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss");
    }

    [Packet(2, 3)]
    public class SetTime : Packet
    {
        public System.DateTime DateTime { get; set; }

        private SetTime()
        {
        }

        public SetTime(System.DateTime dateTime)
        {
            DateTime = dateTime;
        }
    }
}

namespace HUDP.Common.Packets.Internal
{
    public enum NoteTags : byte
    {
        Text = 0,
        Date = 1
    }

    /// <summary>
    /// A note written into a recording between the data.
    /// </summary>
    [Packet(9, 1)]
    public class Note : Packet
    {
        public NoteTags Tag { get; set; }
        public string Data { get; set; }
    }
}
