// Part of the plain replacement for the HUDP library (outside code that no registry serves).
//
// Reads the .stor file whose layout is at the top of StorFileWriter.cs.
// A file that does not begin with "HSTOR" is read as the older form, whatever its extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Internal;
using HUDP.Common.Packets.Signals;
using HUDP.IO.Files.FileInfo;
using HUDP.IO.Files.Proj;
using HUDP.IO.Files.Proj.Entries;
using HUDP.IO.Files.Proj.Markers;
using HUDP.IO.Streams;
using HUDP.Packets;

namespace HUDP.IO.Files.Store
{
    /// <param name="progress">0..100</param>
    public delegate void ConverterProgressChangedEventHandler(object sender, double progress);

    /// <summary>
    /// Converts storage dumps into project files.
    /// </summary>
    public static class ProjFileHelper
    {
        public static event ConverterProgressChangedEventHandler ConverterProgressChanged;

        /// <summary>
        /// Converts a .stor or .storold file into a .proj in a new folder under the temporary
        /// folder and opens it; errorString gets the conversion statistics. A recording with no
        /// DeviceData gives no file.
        /// </summary>
        public static ProjFile[] ConvertAndOpenInTemporaryFolder(string path, out string errorString)
        {
            var folder = Path.Combine(Path.GetTempPath(), "HUDP_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var converter = new Converter();
                converter.Read(path);
                if (!converter.GetEntries().Any(e => e is RegularValueStream))
                {
                    errorString = converter.Statistics + "\nВ записи нет данных (DeviceData): открывать нечего";
                    Directory.Delete(folder, true);
                    return new ProjFile[0];
                }
                var file = ProjFile.Create(Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + ".proj"),
                    typeof(DateTime), converter.DetailedInfo, converter.GetEntries());
                file.TemporaryFolder = folder;
                errorString = converter.Statistics;
                ConverterProgressChanged?.Invoke(null, 100);
                return new[] { file };
            }
            catch
            {
                Directory.Delete(folder, true);
                throw;
            }
        }

        /// <summary>
        /// One conversion: DeviceData blocks become value streams, one per address and channel,
        /// every other packet type an object stream of table rows, one per address and type.
        /// </summary>
        private class Converter
        {
            private readonly HUDPHelper _helper = (HUDPHelper)Helper.Instance;
            private readonly Dictionary<string, object> _fileGroup = new Dictionary<string, object>();
            private readonly Dictionary<string, object> _recordGroup = new Dictionary<string, object>();
            private readonly Dictionary<(byte Address, int Channel, double SampleRate), Channel> _channels = new Dictionary<(byte, int, double), Channel>();
            private readonly Dictionary<(byte Address, Type Type), List<Point<decimal, TableMarker>>> _markers = new Dictionary<(byte, Type), List<Point<decimal, TableMarker>>>();
            // Per address: the last block index, and how many index jumps so far.
            private readonly Dictionary<byte, ushort> _lastIndex = new Dictionary<byte, ushort>();
            private readonly Dictionary<byte, int> _jumps = new Dictionary<byte, int>();
            private readonly Dictionary<string, int> _packets = new Dictionary<string, int>();
            private int _records;
            private int _badRecords;
            private DateTime? _first;
            private DateTime? _last;

            public Dictionary<string, object> DetailedInfo { get; } = new Dictionary<string, object>();
            public string Statistics { get; private set; }

            public void Read(string path)
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    var length = reader.BaseStream.Length;
                    var isNew = length >= 5 && Encoding.ASCII.GetString(reader.ReadBytes(5)) == "HSTOR";
                    if (length < (isNew ? 20 : 8))
                        throw new InvalidDataException($"{Path.GetFileName(path)}: файл слишком короткий для файла накопителя");
                    DetailedInfo[DetailedInfoGroups.File] = _fileGroup;
                    _fileGroup["Имя"] = Path.GetFileName(path);
                    _fileGroup["Размер (байт)"] = length;
                    if (isNew)
                    {
                        var version = reader.ReadByte();
                        if (version != 1)
                            throw new InvalidDataException($"Неподдерживаемая версия файла .stor: {version}");
                        _fileGroup["Формат"] = $"stor, версия {version}";
                        DetailedInfo[DetailedInfoGroups.Device] = new Dictionary<string, object>
                        {
                            { "Тип", (DeviceTypes)reader.ReadByte() },
                            { "Серийный номер", reader.ReadUInt32() },
                            { "Адрес", reader.ReadByte() }
                        };
                    }
                    else
                    {
                        reader.BaseStream.Position = 0;
                        _fileGroup["Формат"] = "storold (старый, без заголовка)";
                    }

                    var sectionSize = reader.ReadUInt32();
                    var sectionCount = reader.ReadUInt32();
                    var bodyStart = reader.BaseStream.Position;
                    var sectionLength = 13L + sectionSize;
                    var presentCount = (int)Math.Min(sectionCount, (length - bodyStart) / sectionLength);

                    // Section headers first: the storage is a ring, so the sections are converted
                    // in the order of their first record's time.
                    var sections = new List<(int Index, long Time, long Position)>();
                    for (var k = 0; k < presentCount; k++)
                    {
                        reader.BaseStream.Position = bodyStart + k * sectionLength;
                        var index = reader.ReadInt32();
                        var isEmpty = reader.ReadBoolean();
                        var time = reader.ReadInt64();
                        if (!isEmpty)
                            sections.Add((index, time, reader.BaseStream.Position));
                    }
                    sections = sections.OrderBy(s => s.Time).ThenBy(s => s.Index).ToList();
                    for (var k = 0; k < sections.Count; k++)
                    {
                        reader.BaseStream.Position = sections[k].Position;
                        ReadSection(reader.ReadBytes((int)sectionSize));
                        ConverterProgressChanged?.Invoke(null, 100.0 * (k + 1) / sections.Count);
                    }

                    DetailedInfo[DetailedInfoGroups.Record] = _recordGroup;
                    _recordGroup["Секций"] = sectionCount;
                    _recordGroup["Непустых секций"] = sections.Count;
                    if (_first.HasValue)
                    {
                        _recordGroup["Начало"] = _first.Value;
                        _recordGroup["Конец"] = _last.Value;
                    }
                    _recordGroup["Записей"] = _records;

                    var statistics = new StringBuilder();
                    statistics.AppendLine($"Секций: {sectionCount}, непустых: {sections.Count}");
                    if (presentCount < sectionCount)
                        statistics.AppendLine($"Файл обрезан: прочитано секций {presentCount} из {sectionCount}");
                    statistics.AppendLine($"Записей: {_records}");
                    foreach (var packet in _packets.OrderBy(p => p.Key))
                        statistics.AppendLine($"  {packet.Key}: {packet.Value}");
                    statistics.AppendLine($"Не декодировано кадров: {_badRecords}");
                    statistics.AppendLine($"Потоков значений: {_channels.Count}, разрывов в них: {_channels.Values.Sum(c => c.Stream.GapsCount)}");
                    statistics.Append($"Потоков событий: {_markers.Count}");
                    Statistics = statistics.ToString();
                }
            }

            public IEnumerable<ProjectEntry> GetEntries()
            {
                var addresses = _markers.Keys.Select(k => k.Address).Distinct().Count();
                return _channels.Values.Select(c => (ProjectEntry)c.Stream).Concat(_markers.Select(m =>
                {
                    var name = m.Key.Type == typeof(Note) ? "Заметки" : m.Key.Type.Name;
                    return new ObjectStream<TableMarker>(addresses > 1 ? $"{name}, адрес {m.Key.Address}" : name, m.Value);
                }));
            }

            private void ReadSection(byte[] raw)
            {
                var position = 0;
                while (position + 10 <= raw.Length)
                {
                    var length = BitConverter.ToUInt16(raw, position);
                    if (length == 0 || length == 0xFFFF || position + 10 + length > raw.Length)
                        return;
                    var ticks = BitConverter.ToInt64(raw, position + 2);
                    var content = new byte[length];
                    Array.Copy(raw, position + 10, content, 0, length);
                    position += 10 + length;
                    _records++;
                    Packet packet;
                    DateTime time;
                    try
                    {
                        time = new DateTime(ticks, DateTimeKind.Utc);
                        packet = _helper.FromContent(content);
                    }
                    catch (Exception)
                    {
                        _badRecords++;
                        continue;
                    }
                    _first = _first <= time ? _first : time;
                    _last = _last >= time ? _last : time;
                    var typeName = packet.GetType().Name;
                    _packets[typeName] = _packets.TryGetValue(typeName, out var count) ? count + 1 : 1;
                    var x = (decimal)time.ToLocalTime().Ticks;
                    if (packet is DeviceData data)
                        AddData(data, x);
                    else
                        AddMarker(packet, x);
                }
            }

            /// <summary>
            /// The record time is taken as the time of the block's first sample, so sample i lies
            /// at record time + i * ValueStep. A block continues its channel's section unless the
            /// address's block index jumped (the same index again counts as no jump, for devices
            /// that number each channel's blocks) or the record time is later than where the section
            /// would go on by more than max(3 steps, half the block); an early record goes on it.
            /// </summary>
            private void AddData(DeviceData data, decimal x)
            {
                var jumps = _jumps.TryGetValue(data.Address, out var j) ? j : 0;
                if (_lastIndex.TryGetValue(data.Address, out var last) && data.Index != last && data.Index != (ushort)(last + 1))
                    _jumps[data.Address] = ++jumps;
                _lastIndex[data.Address] = data.Index;

                var step = TimeSpan.TicksPerSecond / data.SampleRate;
                for (var c = 0; c < data.ChannelCount; c++)
                {
                    var values = data.GetChannel((byte)c);
                    if (values.Length == 0)
                        continue;
                    var key = (data.Address, data.Channel + c, data.SampleRate);
                    if (!_channels.TryGetValue(key, out var channel))
                    {
                        var name = $"Адрес {data.Address}, канал {data.Channel + c + 1}";
                        if (_channels.Keys.Any(k => k.Address == data.Address && k.Channel == data.Channel + c))
                            name += $" ({data.SampleRate} Гц)";
                        _channels[key] = channel = new Channel { Stream = new RegularValueStream(name, step) };
                    }

                    var tolerance = (decimal)Math.Max(3 * step, values.Length * step / 2);
                    if (channel.SectionCount > 0 && channel.Jumps == jumps && x - channel.NextX <= tolerance)
                        channel.Stream.Add(values);
                    else
                    {
                        // A section never starts before the last one ends (the clock may go back).
                        channel.SectionStart = channel.SectionCount > 0 ? Math.Max(x, channel.NextX) : x;
                        channel.SectionCount = 0;
                        channel.Jumps = jumps;
                        channel.Stream.Add(values, channel.SectionStart);
                    }
                    channel.SectionCount += values.Length;
                    channel.NextX = channel.SectionStart + channel.SectionCount * (decimal)step;
                }
            }

            private void AddMarker(Packet packet, decimal x)
            {
                var header = new List<string>();
                var values = new List<object>();
                Flatten(packet.GetType(), packet, "", header, values, 0);
                var key = (packet.Address, packet.GetType());
                if (!_markers.TryGetValue(key, out var markers))
                    _markers[key] = markers = new List<Point<decimal, TableMarker>>();
                markers.Add(new Point<decimal, TableMarker>(x, new TableMarker(header, values)));
            }

            /// <summary>
            /// One column per field; the fields of a nested object become columns "Field.Sub", so
            /// every packet of a type has the same columns.
            /// </summary>
            private static void Flatten(Type type, object value, string prefix, List<string> header, List<object> values, int depth)
            {
                foreach (var field in HUDPHelper.GetFields(type))
                {
                    var fieldType = field.PropertyType;
                    var fieldValue = value == null ? null : field.GetValue(value);
                    if (fieldType.IsClass && fieldType != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(fieldType) && depth < 4)
                        Flatten(fieldType, fieldValue, prefix + field.Name + ".", header, values, depth + 1);
                    else
                    {
                        header.Add(prefix + field.Name);
                        values.Add(Plain(fieldValue));
                    }
                }
            }

            /// <summary>
            /// A value for a table cell: enums by description, collections as text.
            /// </summary>
            private static object Plain(object value)
            {
                switch (value)
                {
                    case DeviceTypes _:
                        return value;
                    case Enum e:
                        return e.GetType().GetField(e.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? e.ToString();
                    case IDictionary dictionary:
                        return string.Join("; ", dictionary.Keys.Cast<object>().Select(k => $"{Plain(k)}={Plain(dictionary[k])}"));
                    case ICollection collection:
                        return collection.Count <= 16 ? string.Join(" ", collection.Cast<object>().Select(Plain)) : $"[{collection.Count}]";
                    default:
                        return value;
                }
            }

            private class Channel
            {
                public RegularValueStream Stream;
                public int Jumps;
                public decimal SectionStart;
                public long SectionCount;
                public decimal NextX;
            }
        }
    }
}
