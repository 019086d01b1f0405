// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.IO;
using System.Text;
using HUDP.Common.Packets;
using HUDP.Packets;

namespace HUDP.IO.Files.Store
{
    /// <summary>
    /// Records packets as they arrive into a .stor file (layout at the top of
    /// StorageComponent.cs): records fill sections of SectionSize bytes, and Close writes the
    /// last one and the section count.
    /// </summary>
    public class StorRecorder
    {
        public const int SectionSize = 65536;

        private readonly BinaryWriter _writer;
        private readonly long _countPosition;
        private readonly MemoryStream _section = new MemoryStream();
        private DateTime _sectionTime;
        private int _sectionsCount;

        public StorRecorder(string fileName, DeviceTypes deviceType, uint serialNumber, byte address)
        {
            _writer = new BinaryWriter(File.Create(fileName));
            _writer.Write(Encoding.ASCII.GetBytes("HSTOR"));
            _writer.Write((byte)1);
            _writer.Write((byte)deviceType);
            _writer.Write(serialNumber);
            _writer.Write(address);
            _writer.Write((uint)SectionSize);
            _countPosition = _writer.BaseStream.Position;
            _writer.Write(0u);
        }

        public void Write(Packet packet)
        {
            var content = ((HUDPHelper)Helper.Instance).ToContent(packet);
            if (_section.Length + 10 + content.Length > SectionSize)
                WriteSection();
            if (_section.Length == 0)
                _sectionTime = DateTime.UtcNow;
            var record = new BinaryWriter(_section);
            record.Write((ushort)content.Length);
            record.Write(DateTime.UtcNow.Ticks);
            record.Write(content);
        }

        public void Close()
        {
            if (_section.Length > 0)
                WriteSection();
            _writer.Seek((int)_countPosition, SeekOrigin.Begin);
            _writer.Write(_sectionsCount);
            _writer.Close();
        }

        private void WriteSection()
        {
            _writer.Write(_sectionsCount++);
            _writer.Write((byte)0);
            _writer.Write(_sectionTime.Ticks);
            _section.SetLength(SectionSize);
            _writer.Write(_section.ToArray());
            _writer.Flush();
            _section.SetLength(0);
        }
    }
}
