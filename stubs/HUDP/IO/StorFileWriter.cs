// Part of the plain replacement for the HUDP library (outside code that no registry serves).
//
// The .stor file, all little-endian:
//   .stor    = "HSTOR" (5 ASCII bytes) | version u8 = 1 | device type u8 (DeviceTypes) | serial number u32
//              | device address u8 | body
//   .storold = body alone (the older form: no header, no device block; only read, by the viewer)
//   body     = section size u32 | section count u32 | section * count
//   section  = index i32 | isEmpty u8 | time i64 (UTC ticks of its first record, 0 when empty)
//              | the section's raw bytes (section size bytes)
//   raw      = record, record, ... ; a record length of 0 or 0xFFFF, or too few bytes left, ends the section
//   record   = length u16 (of content) | time i64 (UTC ticks when recorded) | content
//   content  = one HUDP frame's content, unescaped, as HUDPHelper.ToContent gives it
using System;
using System.IO;
using System.Linq;
using System.Text;
using HUDP.Common.Packets;
using HUDP.Packets;

namespace HUDP.IO.Files.Store
{
    /// <summary>
    /// Writes a .stor file section by section; Dispose sets the section count to the sections
    /// written, so an interrupted download still leaves a valid file.
    /// </summary>
    public sealed class StorFileWriter : IDisposable
    {
        private readonly BinaryWriter _writer;
        private readonly long _countPosition;
        private uint _count;

        public StorFileWriter(string fileName, DeviceTypes deviceType, uint serialNumber, byte address, uint sectionSize)
        {
            _writer = new BinaryWriter(File.Create(fileName));
            _writer.Write(Encoding.ASCII.GetBytes("HSTOR"));
            _writer.Write((byte)1);
            _writer.Write((byte)deviceType);
            _writer.Write(serialNumber);
            _writer.Write(address);
            _writer.Write(sectionSize);
            _countPosition = _writer.BaseStream.Position;
            _writer.Write(0u);
        }

        /// <summary>
        /// One record of a section: the packet's frame content, recorded at time.
        /// </summary>
        public static byte[] ToRecord(Packet packet, DateTime time)
        {
            var content = ((HUDPHelper)Helper.Instance).ToContent(packet);
            return BitConverter.GetBytes((ushort)content.Length).Concat(BitConverter.GetBytes(time.ToUniversalTime().Ticks)).Concat(content).ToArray();
        }

        /// <summary>
        /// Writes a section; time is that of its first record, ignored for an empty one.
        /// </summary>
        public void WriteSection(int index, bool isEmpty, DateTime time, byte[] bytes)
        {
            _writer.Write(index);
            _writer.Write(isEmpty);
            _writer.Write(isEmpty ? 0L : time.ToUniversalTime().Ticks);
            _writer.Write(bytes);
            _writer.Flush();
            _count++;
        }

        public void Dispose()
        {
            _writer.BaseStream.Position = _countPosition;
            _writer.Write(_count);
            _writer.Dispose();
        }
    }
}
