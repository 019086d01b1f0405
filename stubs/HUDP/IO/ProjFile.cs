// Part of the plain replacement for the HUDP library (outside code that no registry serves).
//
// The .proj file, all little-endian; string = BinaryWriter's (7-bit encoded byte count + UTF-8),
// decimal = BinaryWriter's 16 bytes:
//   proj   = "HPROJ" | version u8 = 1 | X type string (Type.FullName, e.g. "System.DateTime")
//            | group count i32 | group * count | entry count i32 | entry * count
//   group  = name string | item count i32 | (name string | value) * count      (DetailedInfo)
//   value  = tag u8, then: 0 null | 1 string | 2 decimal (integers, decimal) | 3 f64 (float, double)
//            | 4 bool u8 | 5 DateTime as i64 UTC ticks | 6 DeviceTypes u8; anything else is written
//            as 1 with its text (an enum other than DeviceTypes as its name).
//   entry  = kind u8 | name string | 1: value stream | 2: object stream
//   value stream  = X step f64 | section count i32 | (X of the first value decimal | value count i32 | f64 * count) * sections
//   object stream = column count i32 | column name string * count | marker count i32 | (X decimal | value * columns) * markers
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HUDP.Common.IO;
using HUDP.Common.Packets;
using HUDP.IO.Files.Proj.Entries;
using HUDP.IO.Files.Proj.Markers;
using HUDP.IO.Streams;

namespace HUDP.Common.IO
{
    public enum OpenMode
    {
        Read,
        ReadWrite
    }
}

namespace HUDP.IO.Files.FileInfo
{
    /// <summary>
    /// Names of the groups of a converted file's DetailedInfo.
    /// </summary>
    public static class DetailedInfoGroups
    {
        public const string File = "Файл";
        public const string Device = "Устройство";
        public const string Record = "Запись";
    }
}

namespace HUDP.IO.Files.Proj
{
    /// <summary>
    /// A project file: its entries are read into memory on Open, and the file stays open (others
    /// may read it) until Close.
    /// </summary>
    public class ProjFile
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("HPROJ");
        private const byte Version = 1;
        private FileStream _stream;

        private ProjFile()
        {
        }

        public string FilePath { get; private set; }
        public Dictionary<string, ProjectEntry> Entries { get; } = new Dictionary<string, ProjectEntry>();
        public Type XType { get; private set; }

        /// <summary>
        /// Dictionary&lt;string, object&gt; of groups, each a Dictionary&lt;string, object&gt; of
        /// name and value.
        /// </summary>
        public object DetailedInfo { get; private set; }

        /// <summary>
        /// Folder made for this file alone, deleted with it.
        /// </summary>
        internal string TemporaryFolder { get; set; }

        public static ProjFile Open(string path, OpenMode mode)
        {
            var stream = new FileStream(path, FileMode.Open, mode == OpenMode.Read ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read);
            try
            {
                var reader = new BinaryReader(new BufferedStream(stream), Encoding.UTF8);
                if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic) || reader.ReadByte() != Version)
                    throw new InvalidDataException($"{Path.GetFileName(path)} не является файлом проекта");
                var file = new ProjFile { FilePath = Path.GetFullPath(path), _stream = stream };
                file.XType = Type.GetType(reader.ReadString(), true);
                var info = new Dictionary<string, object>();
                for (var groups = reader.ReadInt32(); groups > 0; groups--)
                {
                    var group = new Dictionary<string, object>();
                    info[reader.ReadString()] = group;
                    for (var items = reader.ReadInt32(); items > 0; items--)
                        group[reader.ReadString()] = ReadValue(reader);
                }
                file.DetailedInfo = info;
                for (var entries = reader.ReadInt32(); entries > 0; entries--)
                {
                    var entry = ReadEntry(reader);
                    file.Entries.Add(entry.Name, entry);
                }
                return file;
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes a new project file (replacing one at path) and opens it.
        /// </summary>
        public static ProjFile Create(string path, Type xType, Dictionary<string, object> detailedInfo, IEnumerable<ProjectEntry> entries)
        {
            using (var writer = new BinaryWriter(new BufferedStream(File.Create(path)), Encoding.UTF8))
            {
                writer.Write(Magic);
                writer.Write(Version);
                writer.Write(xType.FullName);
                writer.Write(detailedInfo.Count);
                foreach (var group in detailedInfo)
                {
                    var items = (Dictionary<string, object>)group.Value;
                    writer.Write(group.Key);
                    writer.Write(items.Count);
                    foreach (var item in items)
                    {
                        writer.Write(item.Key);
                        WriteValue(writer, item.Value);
                    }
                }
                var list = entries.ToList();
                writer.Write(list.Count);
                foreach (var entry in list)
                    WriteEntry(writer, entry);
            }
            return Open(path, OpenMode.ReadWrite);
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        /// <summary>
        /// Closes and deletes the file and, for a temporary one, its folder.
        /// </summary>
        public void Delete()
        {
            Close();
            File.Delete(FilePath);
            if (TemporaryFolder != null && Directory.Exists(TemporaryFolder))
                Directory.Delete(TemporaryFolder, true);
        }

        private static void WriteEntry(BinaryWriter writer, ProjectEntry entry)
        {
            if (entry is RegularValueStream values)
            {
                writer.Write((byte)1);
                writer.Write(entry.Name);
                writer.Write(values.XStep);
                writer.Write(values.Starts.Count);
                for (var s = 0; s < values.Starts.Count; s++)
                {
                    writer.Write(values.Starts[s]);
                    writer.Write(values.Values[s].Count);
                    foreach (var value in values.Values[s])
                        writer.Write(value);
                }
            }
            else if (entry is ObjectStream<TableMarker> markers)
            {
                writer.Write((byte)2);
                writer.Write(entry.Name);
                var header = markers.Points.Select(p => p.Y.GetTableHeader()).FirstOrDefault() ?? new string[0];
                writer.Write(header.Count);
                foreach (var column in header)
                    writer.Write(column);
                writer.Write(markers.Points.Count);
                foreach (var point in markers.Points)
                {
                    writer.Write(point.X);
                    foreach (var value in point.Y.GetTableValues())
                        WriteValue(writer, value);
                }
            }
            else
                throw new NotSupportedException($"Запись {entry.GetType().Name} в файл проекта не поддерживается");
        }

        private static ProjectEntry ReadEntry(BinaryReader reader)
        {
            var kind = reader.ReadByte();
            var name = reader.ReadString();
            if (kind == 1)
            {
                var stream = new RegularValueStream(name, reader.ReadDouble());
                for (var sections = reader.ReadInt32(); sections > 0; sections--)
                {
                    var start = reader.ReadDecimal();
                    var values = new double[reader.ReadInt32()];
                    for (var i = 0; i < values.Length; i++)
                        values[i] = reader.ReadDouble();
                    stream.Add(values, start);
                }
                return stream;
            }
            if (kind != 2)
                throw new InvalidDataException($"Неизвестный вид записи {kind} в файле проекта");
            var header = new string[reader.ReadInt32()];
            for (var i = 0; i < header.Length; i++)
                header[i] = reader.ReadString();
            var points = new Point<decimal, TableMarker>[reader.ReadInt32()];
            for (var p = 0; p < points.Length; p++)
            {
                var x = reader.ReadDecimal();
                var values = new object[header.Length];
                for (var i = 0; i < values.Length; i++)
                    values[i] = ReadValue(reader);
                points[p] = new Point<decimal, TableMarker>(x, new TableMarker(header, values));
            }
            return new ObjectStream<TableMarker>(name, points);
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            var code = value is Enum ? TypeCode.Object : Convert.GetTypeCode(value);
            if (value == null)
                writer.Write((byte)0);
            else if (value is DeviceTypes deviceType)
            {
                writer.Write((byte)6);
                writer.Write((byte)deviceType);
            }
            else if (code == TypeCode.Boolean)
            {
                writer.Write((byte)4);
                writer.Write((bool)value);
            }
            else if (code == TypeCode.DateTime)
            {
                writer.Write((byte)5);
                writer.Write(((DateTime)value).ToUniversalTime().Ticks);
            }
            else if (code == TypeCode.Single || code == TypeCode.Double)
            {
                writer.Write((byte)3);
                writer.Write(Convert.ToDouble(value));
            }
            else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                writer.Write((byte)2);
                writer.Write(Convert.ToDecimal(value));
            }
            else
            {
                writer.Write((byte)1);
                writer.Write(value.ToString());
            }
        }

        private static object ReadValue(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case 0: return null;
                case 1: return reader.ReadString();
                case 2: return reader.ReadDecimal();
                case 3: return reader.ReadDouble();
                case 4: return reader.ReadBoolean();
                case 5: return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                case 6: return (DeviceTypes)reader.ReadByte();
                default: throw new InvalidDataException("Неизвестный тип значения в файле проекта");
            }
        }
    }
}
