// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System.Collections.Generic;

namespace HUDP.Common.Packets.Storage
{
    [Packet(4, 1)]
    public class GetInfo : Packet
    {
    }

    /// <summary>
    /// The device's storage: SectionsCount sections of SectionSize bytes, written in a ring; the
    /// device records into CurrentSectionIndex.
    /// </summary>
    [Packet(4, 2)]
    public class Info : Packet
    {
        public string Id { get; set; }
        public uint SectionSize { get; set; }
        public uint SectionsCount { get; set; }
        public uint CurrentSectionIndex { get; set; }

        public override string ToString() => $"{SectionsCount} x {SectionSize} Б, текущая секция {CurrentSectionIndex}";
    }

    /// <summary>
    /// Asks for Length bytes from ByteOffset; the device answers with as many Data packets as that
    /// takes, each at most MaxLength bytes.
    /// </summary>
    [Packet(4, 3)]
    public class Read : Packet
    {
        public const int MaxLength = 1024;

        public uint ByteOffset { get; set; }
        public uint Length { get; set; }
    }

    [Packet(4, 4)]
    public class Data : Packet
    {
        public uint ByteOffset { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Asks for the metadata of every section; answered with one SectionMetadata a section.
    /// </summary>
    [Packet(4, 5)]
    public class GetAllMetadata : Packet
    {
    }

    [Packet(4, 6)]
    public class GetUpdateInfos : Packet
    {
    }

    /// <summary>
    /// An update slot: the file it holds (empty when Size is 0).
    /// </summary>
    [Packet(4, 7)]
    public class UpdateInfo : Packet
    {
        public byte Number { get; set; }
        public uint Size { get; set; }
        public ushort Crc { get; set; }
        public System.DateTime UploadDateTime { get; set; }

        public override string ToString() => Size == 0 ? $"{Number}: пусто" : $"{Number}: {Size} Б, CRC {Crc:X4}, {UploadDateTime.ToLocalTime():yyyy.MM.dd HH:mm:ss}";
    }

    /// <summary>
    /// One block of a file for an update slot; block 0 empties the slot first. Answered with
    /// Acknowledge.
    /// </summary>
    [Packet(4, 8)]
    public class UploadUpdate : Packet
    {
        public const int BlockSize = 256;

        public byte Number { get; set; }
        public ushort BlockNumber { get; set; }
        public byte[] Bytes { get; set; }
    }
}

namespace HUDP.Common.Packets.StorageData
{
    public class ShortDateTime
    {
        public System.DateTime DateTime { get; set; }

        public override string ToString() => DateTime.ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss");
    }

    /// <summary>
    /// A section's index, and the time of its first record unless it is empty.
    /// </summary>
    [Packet(4, 9)]
    public class SectionMetadata : Packet
    {
        public int Index { get; set; }
        public bool IsEmpty { get; set; }
        public ShortDateTime ShortDateTime { get; set; } = new ShortDateTime();

        public override string ToString() => IsEmpty ? $"{Index}: пусто" : $"{Index}: {ShortDateTime}";
    }
}
