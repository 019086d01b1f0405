// Part of the device stand-in: a device's storage (a ring of sections of recorded frames, and update slots).
using System;
using System.Collections.Generic;
using System.Linq;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Internal;
using HUDP.Common.Packets.Signals;
using HUDP.Common.Packets.Storage;
using HUDP.Common.Packets.StorageData;
using HUDP.IO.Files.Store;
using HUDP.Packets;
using Acknowledge = HUDP.Common.Packets.Common.Acknowledge;
using AcknowledgeResults = HUDP.Common.Packets.Common.AcknowledgeResults;

namespace DeviceStandIn
{
    /// <summary>
    /// SectionsCount sections of SectionSize bytes, each holding records (length u16 | UTC ticks
    /// i64 | frame content) up to an erased (0xFF) rest; the device records into the current
    /// section and moves on in a ring, erasing the next one. A Read past the end answers the bytes
    /// there are and then an empty Data.
    /// </summary>
    public class StandInStorage
    {
        private const int SectionSize = 4096;
        private const int SectionsCount = 64;
        private const int FilledCount = 40;
        private const int SlotsCount = 4;

        private readonly object _sync = new object();
        private readonly byte[] _bytes = new byte[SectionSize * SectionsCount];
        private readonly byte[][] _slots = Enumerable.Repeat(new byte[0], SlotsCount).ToArray();
        private readonly DateTime[] _uploadTimes = new DateTime[SlotsCount];
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        private int _current;
        private int _position;

        /// <summary>
        /// A storage with FilledCount sections recorded two hours apart over the last days (one
        /// second blocks of DeviceData, a Note opening every fourth), ending in the current one;
        /// the others empty. Address goes into the pre-filled frames.
        /// </summary>
        public StandInStorage(DeviceTypes deviceType, byte address = 1)
        {
            var skg = deviceType == DeviceTypes.Skg2TU;
            var random = new Random();
            var start = DateTime.UtcNow.AddHours(-2 * FilledCount);
            var index = 0;
            Array.Fill(_bytes, (byte)0xFF);
            for (var k = 0; k < FilledCount; k++)
            {
                MoveTo((SectionsCount - FilledCount / 2 + k) % SectionsCount);
                var time = start.AddHours(2 * k);
                var recordsLeft = k == FilledCount - 1 ? 5 : int.MaxValue;
                while (recordsLeft-- > 0)
                {
                    Packet packet = new Note { Tag = NoteTags.Text, Data = $"Начало записи {k + 1}" };
                    if (_position > 0 || k % 4 != 0)
                    {
                        var data = new DeviceData
                        {
                            Index = (ushort)index, ChannelCount = (byte)(skg ? 4 : 1), DataType = skg ? DeviceDataTypes.S32 : DeviceDataTypes.Int16,
                            FirstValueIndex = index * 10, SampleRate = skg ? 8 : 10
                        };
                        data.SetValues(Enumerable.Range(0, skg ? 32 : 10)
                            .Select(i => 2000 + 1000 * Math.Sin((index * 10 + i) / 50.0) + random.Next(-50, 50)));
                        packet = data;
                        index++;
                    }
                    packet.Address = address;
                    if (!TryAppend(packet, time))
                        break;
                    time = time.AddSeconds(1);
                }
            }
        }

        /// <summary>
        /// Appends the frame (now) to the current section, or to the next one when it is full;
        /// a frame too long for a whole section is not recorded.
        /// </summary>
        public void Record(Packet packet)
        {
            lock (_sync)
            {
                if (!TryAppend(packet, DateTime.UtcNow) && _position > 0)
                {
                    MoveTo((_current + 1) % SectionsCount);
                    TryAppend(packet, DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Answers a storage request through reply (once per answer) and returns true; false for
        /// any other request.
        /// </summary>
        public bool Handle(Packet request, Action<Packet> reply)
        {
            List<Packet> answers;
            lock (_sync)
                answers = Answer(request);
            if (answers == null)
                return false;
            foreach (var answer in answers)
                reply(answer);
            return true;
        }

        private List<Packet> Answer(Packet request)
        {
            var answers = new List<Packet>();
            switch (request)
            {
                case GetInfo _:
                    answers.Add(new Info { Id = _id, SectionSize = SectionSize, SectionsCount = SectionsCount, CurrentSectionIndex = (uint)_current });
                    break;
                case Read read:
                    var end = Math.Min((long)read.ByteOffset + read.Length, _bytes.Length);
                    for (long offset = read.ByteOffset; offset < end; offset += Read.MaxLength)
                        answers.Add(new Data { ByteOffset = (uint)offset, Bytes = _bytes.AsSpan((int)offset, (int)Math.Min(Read.MaxLength, end - offset)).ToArray() });
                    if (end < (long)read.ByteOffset + read.Length)
                        answers.Add(new Data { ByteOffset = (uint)Math.Max(end, read.ByteOffset), Bytes = new byte[0] });
                    break;
                case GetAllMetadata _:
                    for (var i = 0; i < SectionsCount; i++)
                    {
                        var length = BitConverter.ToUInt16(_bytes, i * SectionSize);
                        var isEmpty = length == 0 || length == 0xFFFF;
                        var ticks = isEmpty ? 0 : BitConverter.ToInt64(_bytes, i * SectionSize + 2);
                        answers.Add(new SectionMetadata { Index = i, IsEmpty = isEmpty, ShortDateTime = { DateTime = new DateTime(ticks, DateTimeKind.Utc) } });
                    }
                    break;
                case GetUpdateInfos _:
                    for (var i = 0; i < SlotsCount; i++)
                        answers.Add(new UpdateInfo { Number = (byte)i, Size = (uint)_slots[i].Length, Crc = HUDPHelper.Crc16(_slots[i], _slots[i].Length), UploadDateTime = _uploadTimes[i] });
                    break;
                case UploadUpdate upload:
                    var result = AcknowledgeResults.Error;
                    if (upload.Number < SlotsCount)
                    {
                        var slot = upload.BlockNumber == 0 ? new byte[0] : _slots[upload.Number];
                        var offset = upload.BlockNumber * UploadUpdate.BlockSize;
                        Array.Resize(ref slot, Math.Max(slot.Length, offset + upload.Bytes.Length));
                        upload.Bytes.CopyTo(slot, offset);
                        _slots[upload.Number] = slot;
                        _uploadTimes[upload.Number] = DateTime.UtcNow;
                        result = AcknowledgeResults.Ok;
                    }
                    answers.Add(new Acknowledge { Result = result });
                    break;
                default:
                    return null;
            }
            return answers;
        }

        /// <summary>
        /// Makes the section current and erases it.
        /// </summary>
        private void MoveTo(int section)
        {
            _current = section;
            _position = 0;
            Array.Fill(_bytes, (byte)0xFF, section * SectionSize, SectionSize);
        }

        /// <summary>
        /// Writes the record at the current position; false when it does not fit there.
        /// </summary>
        private bool TryAppend(Packet packet, DateTime time)
        {
            var record = StorFileWriter.ToRecord(packet, time);
            if (_position + record.Length > SectionSize)
                return false;
            record.CopyTo(_bytes, _current * SectionSize + _position);
            _position += record.Length;
            return true;
        }
    }
}
