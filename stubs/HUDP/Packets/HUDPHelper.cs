// Part of the plain replacement for the HUDP library (outside code that no registry serves).
//
// The frame layout, shared by the client, the device stand-in and the storage:
//   frame   = 0xC0, escaped content, 0xC0; inside, 0xC0 is sent as 0xDB 0xDC and 0xDB as 0xDB 0xDD.
//   content = id (i64 LE, the packet's TimeStamp) | body | check (u16 LE, CRC-16/CCITT of id and body).
//   body    = address (u8) | unit (u8) | command (u8) | payload       (what ToBinary gives)
//   payload = the packet's public settable properties in declaration order, little-endian:
//             bool and bytes 1 byte, (u)short 2, (u)int and float 4, (u)long and double 8,
//             decimal 16, enums as their underlying type, DateTime and TimeSpan as i64 ticks (UTC),
//             string as u16 length + UTF-8, arrays, lists and dictionaries as u32 count + items,
//             any other class as a presence byte (0 = null) + its own properties.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using HUDP.Common.Packets;

namespace HUDP.Packets
{
    public class HUDPHelper : IPacketHelper
    {
        public const byte FrameEnd = 0xC0;
        public const byte FrameEscape = 0xDB;
        public const byte EscapedEnd = 0xDC;
        public const byte EscapedEscape = 0xDD;
        public const int IdLength = 8;

        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> Fields = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<int, Type> PacketTypes = typeof(Packet).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(Packet).IsAssignableFrom(t) && t.GetCustomAttribute<PacketAttribute>() != null)
            .ToDictionary(t => Key(t.GetCustomAttribute<PacketAttribute>().Unit, t.GetCustomAttribute<PacketAttribute>().Command));

        private static int Key(byte unit, byte command) => unit << 8 | command;

        public static PacketAttribute GetAttribute(Type packetType)
        {
            return packetType.GetCustomAttribute<PacketAttribute>()
                   ?? throw new ArgumentException($"{packetType.Name} is not a packet type");
        }

        public byte GetPacketUnit(Type packetType) => GetAttribute(packetType).Unit;

        public byte GetPacketCommand(Type packetType) => GetAttribute(packetType).Command;

        /// <summary>
        /// Little-endian bytes of a value; length (default 8) cuts or pads them.
        /// </summary>
        public static byte[] ToByteArray(long value, int? length)
        {
            var bytes = BitConverter.GetBytes(value);
            Array.Resize(ref bytes, length ?? bytes.Length);
            return bytes;
        }

        public static PropertyInfo[] GetFields(Type type)
        {
            return Fields.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0
                            && !(typeof(Packet).IsAssignableFrom(t) && p.DeclaringType == typeof(Packet)))
                .OrderBy(p => Depth(p.DeclaringType)).ThenBy(p => p.MetadataToken).ToArray());
        }

        private static int Depth(Type type) => type.BaseType == null ? 0 : Depth(type.BaseType) + 1;

        public byte[] ToBinary(Packet packet)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(packet.Address);
            writer.Write(packet.Unit);
            writer.Write(packet.Command);
            WriteObject(writer, packet);
            return stream.ToArray();
        }

        public Packet FromBinary(byte[] body, int offset, int length)
        {
            var reader = new BinaryReader(new MemoryStream(body, offset, length));
            var address = reader.ReadByte();
            var unit = reader.ReadByte();
            var command = reader.ReadByte();
            if (!PacketTypes.TryGetValue(Key(unit, command), out var type))
                throw new InvalidDataException($"Неизвестный пакет: блок {unit}, команда {command}");
            var packet = (Packet)ReadObject(reader, type);
            if (reader.BaseStream.Position != reader.BaseStream.Length)
                throw new InvalidDataException($"Лишние байты в пакете {type.Name}");
            packet.Address = address;
            return packet;
        }

        /// <summary>
        /// Id, body and check of a packet, unescaped.
        /// </summary>
        public byte[] ToContent(Packet packet)
        {
            var content = ToByteArray(packet.TimeStamp, IdLength).Concat(ToBinary(packet)).ToList();
            content.AddRange(BitConverter.GetBytes(Crc16(content, content.Count)));
            return content.ToArray();
        }

        public Packet FromContent(byte[] content)
        {
            if (content.Length < IdLength + 5)
                throw new InvalidDataException("Слишком короткий пакет");
            if (BitConverter.ToUInt16(content, content.Length - 2) != Crc16(content, content.Length - 2))
                throw new InvalidDataException("Неверная контрольная сумма");
            var packet = FromBinary(content, IdLength, content.Length - IdLength - 2);
            packet.TimeStamp = BitConverter.ToInt64(content, 0);
            return packet;
        }

        /// <summary>
        /// The whole frame, delimited and escaped, ready for the wire.
        /// </summary>
        public byte[] Encode(Packet packet)
        {
            var frame = new List<byte> { FrameEnd };
            foreach (var b in ToContent(packet))
            {
                if (b == FrameEnd)
                    frame.AddRange(new[] { FrameEscape, EscapedEnd });
                else if (b == FrameEscape)
                    frame.AddRange(new[] { FrameEscape, EscapedEscape });
                else
                    frame.Add(b);
            }
            frame.Add(FrameEnd);
            return frame.ToArray();
        }

        public static ushort Crc16(IList<byte> data, int length)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)(crc << 1 ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        private static void WriteObject(BinaryWriter writer, object obj)
        {
            foreach (var field in GetFields(obj.GetType()))
                WriteValue(writer, field.PropertyType, field.GetValue(obj));
        }

        private static object ReadObject(BinaryReader reader, Type type)
        {
            var obj = Activator.CreateInstance(type, true);
            foreach (var field in GetFields(type))
                field.SetValue(obj, ReadValue(reader, field.PropertyType));
            return obj;
        }

        private static void WriteValue(BinaryWriter writer, Type type, object value)
        {
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: writer.Write((bool)value); return;
                case TypeCode.Byte: writer.Write(Convert.ToByte(value)); return;
                case TypeCode.SByte: writer.Write(Convert.ToSByte(value)); return;
                case TypeCode.Int16: writer.Write(Convert.ToInt16(value)); return;
                case TypeCode.UInt16: writer.Write(Convert.ToUInt16(value)); return;
                case TypeCode.Int32: writer.Write(Convert.ToInt32(value)); return;
                case TypeCode.UInt32: writer.Write(Convert.ToUInt32(value)); return;
                case TypeCode.Int64: writer.Write(Convert.ToInt64(value)); return;
                case TypeCode.UInt64: writer.Write(Convert.ToUInt64(value)); return;
                case TypeCode.Single: writer.Write((float)value); return;
                case TypeCode.Double: writer.Write((double)value); return;
                case TypeCode.Decimal: writer.Write((decimal)value); return;
                case TypeCode.DateTime: writer.Write(((DateTime)value).ToUniversalTime().Ticks); return;
                case TypeCode.String:
                    var bytes = Encoding.UTF8.GetBytes((string)value ?? "");
                    writer.Write((ushort)bytes.Length);
                    writer.Write(bytes);
                    return;
            }
            if (type == typeof(TimeSpan))
            {
                writer.Write(((TimeSpan)value).Ticks);
                return;
            }
            if (value is IDictionary dict)
            {
                writer.Write((uint)dict.Count);
                var args = type.GetGenericArguments();
                foreach (DictionaryEntry entry in dict)
                {
                    WriteValue(writer, args[0], entry.Key);
                    WriteValue(writer, args[1], entry.Value);
                }
                return;
            }
            if (value is IList list)
            {
                writer.Write((uint)list.Count);
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                foreach (var item in list)
                    WriteValue(writer, itemType, item);
                return;
            }
            if (type.IsArray || typeof(IEnumerable).IsAssignableFrom(type) && type.IsGenericType)
            {
                writer.Write(0u);
                return;
            }
            writer.Write(value != null);
            if (value != null)
                WriteObject(writer, value);
        }

        private static object ReadValue(BinaryReader reader, Type type)
        {
            var valueType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
            object value;
            switch (Type.GetTypeCode(valueType))
            {
                case TypeCode.Boolean: value = reader.ReadBoolean(); break;
                case TypeCode.Byte: value = reader.ReadByte(); break;
                case TypeCode.SByte: value = reader.ReadSByte(); break;
                case TypeCode.Int16: value = reader.ReadInt16(); break;
                case TypeCode.UInt16: value = reader.ReadUInt16(); break;
                case TypeCode.Int32: value = reader.ReadInt32(); break;
                case TypeCode.UInt32: value = reader.ReadUInt32(); break;
                case TypeCode.Int64: value = reader.ReadInt64(); break;
                case TypeCode.UInt64: value = reader.ReadUInt64(); break;
                case TypeCode.Single: value = reader.ReadSingle(); break;
                case TypeCode.Double: value = reader.ReadDouble(); break;
                case TypeCode.Decimal: value = reader.ReadDecimal(); break;
                case TypeCode.DateTime: return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                case TypeCode.String: return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
                default: return ReadComposite(reader, type);
            }
            return type.IsEnum ? Enum.ToObject(type, value) : value;
        }

        private static object ReadComposite(BinaryReader reader, Type type)
        {
            if (type == typeof(TimeSpan))
                return new TimeSpan(reader.ReadInt64());
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                var args = type.GetGenericArguments();
                for (var count = reader.ReadUInt32(); count > 0; count--)
                {
                    var key = ReadValue(reader, args[0]);
                    dict[key] = ReadValue(reader, args[1]);
                }
                return dict;
            }
            if (type.IsArray)
            {
                var count = reader.ReadUInt32();
                if (count > reader.BaseStream.Length)
                    throw new InvalidDataException("Неверная длина массива");
                var array = Array.CreateInstance(type.GetElementType(), count);
                for (var i = 0; i < count; i++)
                    array.SetValue(ReadValue(reader, type.GetElementType()), i);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                for (var count = reader.ReadUInt32(); count > 0; count--)
                    list.Add(ReadValue(reader, type.GetGenericArguments()[0]));
                return list;
            }
            return reader.ReadBoolean() ? ReadObject(reader, type) : null;
        }
    }
}

namespace HUDP.Packets.Helper
{
    /// <summary>
    /// The helper of the current frame layout (the one described in HUDPHelper).
    /// </summary>
    public class HUDPHelperV2 : HUDPHelper
    {
    }
}
