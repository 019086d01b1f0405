/*
 * Builds test input: device data blocks made from plain values, and .stor files written field by
 * field with section records in the order given.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Signals;
using HUDP.Packets;

namespace HUDPClient.Tests
{
    internal static class TestData
    {
        public static DeviceData Block(ushort index, double sampleRate, params double[] values)
        {
            var data = new DeviceData { Address = 1, Index = index, DataType = DeviceDataTypes.Int16, SampleRate = sampleRate };
            data.SetValues(values);
            return data;
        }

        /// <summary>
        /// A .stor file as the storage device gives it (layout atop stubs/HUDP/IO/StorFileWriter.cs);
        /// sections in file order, an empty array for an empty section.
        /// </summary>
        public static void WriteStor(string path, int sectionSize, params (DateTime Time, Packet Packet)[][] sections)
        {
            // The cast throws if Helper.Instance is any other helper type.
            var helper = (HUDPHelper)Helper.Instance;
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("HSTOR"));
                file.Write((byte)1);
                file.Write((byte)DeviceTypes.StorageDevice);
                file.Write(12345u);
                file.Write((byte)1);
                file.Write((uint)sectionSize);
                file.Write((uint)sections.Length);
                for (var s = 0; s < sections.Length; s++)
                {
                    var raw = new MemoryStream();
                    var records = new BinaryWriter(raw);
                    // Each record is the content length as a ushort, then the time in ticks, then
                    // the packet's content bytes.
                    foreach (var (time, packet) in sections[s])
                    {
                        var content = helper.ToContent(packet);
                        records.Write((ushort)content.Length);
                        records.Write(time.Ticks);
                        records.Write(content);
                    }
                    // SetLength pads the section with zero bytes to exactly sectionSize, or cuts
                    // it if the records run longer, so every section takes the same room in the
                    // file.
                    raw.SetLength(sectionSize);
                    file.Write(s);
                    file.Write(sections[s].Length == 0);
                    // For an empty section FirstOrDefault gives 0 ticks; the flag written just
                    // before marks that section as empty.
                    file.Write(sections[s].Select(r => r.Time.Ticks).FirstOrDefault());
                    file.Write(raw.ToArray());
                }
            }
        }
    }
}
