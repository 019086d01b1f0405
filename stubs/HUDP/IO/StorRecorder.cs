// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.IO;
using HUDP.Common.Packets;

namespace HUDP.IO.Files.Store
{
    /// <summary>
    /// Records packets as they arrive into a .stor file (layout in StorFileWriter.cs): records
    /// fill sections of SectionSize bytes, and Close writes the last one.
    /// </summary>
    public class StorRecorder
    {
        public const int SectionSize = 65536;

        private readonly StorFileWriter _file;
        private readonly MemoryStream _section = new MemoryStream();
        private DateTime _sectionTime;
        private int _sectionsCount;

        public StorRecorder(string fileName, DeviceTypes deviceType, uint serialNumber, byte address)
        {
            _file = new StorFileWriter(fileName, deviceType, serialNumber, address, SectionSize);
        }

        public void Write(Packet packet)
        {
            var record = StorFileWriter.ToRecord(packet, DateTime.UtcNow);
            if (_section.Length + record.Length > SectionSize)
                WriteSection();
            if (_section.Length == 0)
                _sectionTime = DateTime.UtcNow;
            _section.Write(record, 0, record.Length);
        }

        public void Close()
        {
            if (_section.Length > 0)
                WriteSection();
            _file.Dispose();
        }

        private void WriteSection()
        {
            _section.SetLength(SectionSize);
            _file.WriteSection(_sectionsCount++, false, _sectionTime, _section.ToArray());
            _section.SetLength(0);
        }
    }
}
