using System;
using System.Data;
using System.IO;
using System.Linq;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Internal;
using HUDP.IO.Files.Proj;
using HUDP.IO.Files.Store;
using HUDP.IO.Streams;
using HUDPClient.ViewModels.IO;
using HUDPClient.ViewModels.IO.XMapper;
using HUDPClient.ViewModels.Plots;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace HUDPClient.Tests
{
    /// <summary>
    /// A recording at 1000 Hz: blocks 0 and 1 from T0, a lost run of blocks, blocks 5 and 6 from
    /// T0 + 1.1 s (block 5 stamped 100 ms late, block 6 on time), a note inside each part; storage
    /// sections in ring order (the later one first).
    /// </summary>
    public sealed class ViewerDataTests : IDisposable
    {
        private const string Channel = "Адрес 1, канал 1";
        private static readonly DateTime T0 = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        private readonly string _stor = Path.Combine(Path.GetTempPath(), $"viewer_{Guid.NewGuid():N}.stor");
        private readonly ProjFile _file;
        private readonly SectionsMapper _mapper;
        private readonly ValueStreamViewModel _values;
        private readonly ObjectStreamViewModel _notes;

        public ViewerDataTests()
        {
            TestData.WriteStor(_stor, 512,
                new[] { (Ms(1100), Block(5, 20)), (Ms(1010), Block(6, 30)), (Ms(1115), Note("конец")) },
                new (DateTime, Packet)[0],
                new[] { (Ms(0), Block(0, 0)), (Ms(5), Note("начало")), (Ms(10), Block(1, 10)) });
            _file = ProjFileHelper.ConvertAndOpenInTemporaryFolder(_stor, out _)[0];

            // As ProjFileViewModel builds them, on a plain plot model.
            var plot = new PlotModel();
            _mapper = new SectionsMapper(_file);
            _values = new ValueStreamViewModel((IPointStream)_file.Entries[Channel], Channel,
                new PointSeries("rec " + Channel, plot, new LineSeries { Title = Channel }), _mapper);
            _notes = new ObjectStreamViewModel((IPointStream)_file.Entries["Заметки"], "Заметки",
                new MarkerSeries("rec Заметки", plot, new ScatterSeries { TrackerFormatString = "{Tag}" }, 0),
                _file.XType, _mapper);
        }

        public void Dispose()
        {
            _file.Delete();
            File.Delete(_stor);
        }

        private static DateTime Ms(int ms) => T0.AddMilliseconds(ms);

        /// <summary>
        /// Raw X of a sample or note; on the chart the second part starts at X(20).
        /// </summary>
        private static decimal X(int ms) => Ms(ms).ToLocalTime().Ticks;

        private static Packet Block(ushort index, int first) =>
            TestData.Block(index, 1000, Enumerable.Range(first, 10).Select(v => (double)v).ToArray());

        private static Packet Note(string text) => new Note { Address = 1, Tag = NoteTags.Text, Data = text };

        [Fact]
        public void ConvertedRecordingShowsItsValuesAndNotes()
        {
            Assert.Equal(1000, _values.SampleRate, 6);
            Assert.Equal(40, _values.PointsCount);
            Assert.Equal(1, _values.GapsCount);

            var rows = _notes.Table.Rows.Cast<DataRow>().ToList();
            Assert.Equal(new object[] { "начало", "конец" }, rows.Select(r => r["Data"]));
            Assert.Equal(new[] { X(5), X(35) }, rows.Select(r => (decimal)r["Point X"]));
            // The time shown is the note's own, not its place on the chart.
            Assert.Equal(Ms(1115).ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss"), rows[1]["X"]);
        }

        [Fact]
        public void SectionsMapperClosesTheGapAndMapsBack()
        {
            // Out of order on purpose: the mapper resumes its search from the last section found.
            foreach (var x in new[] { X(1112), X(3), X(19), X(1100), X(0), X(1119) })
                Assert.Equal(x, _mapper.ConvertBack(_mapper.Convert(x)));

            Assert.Equal(X(3), _mapper.Convert(X(3)));
            // The second part follows the first one step later instead of 1081 steps later.
            Assert.Equal(X(20), _mapper.Convert(X(1100)));
            Assert.InRange(_mapper.Convert(X(500)), X(19) + 1, X(20) - 1);
        }

        [Fact]
        public void ReadThroughTheMapperGivesConvertedPointsAndAnEmptyPointAtTheGap()
        {
            var points = _values.Read(_values.XMin, Rounding.Forward, _values.XMax);

            Assert.Equal(41, points.Length);
            Assert.True(points[20].IsEmpty);
            var samples = points.Where(p => !p.IsEmpty).ToList();
            Assert.Equal(Enumerable.Range(0, 40).Select(X), samples.Select(p => p.X));
            Assert.Equal(Enumerable.Range(0, 40).Select(v => (object)(double)v), samples.Select(p => p.Y));

            // Starting inside the gap reads the second part alone, with no empty point first.
            var tail = _values.Read(_mapper.Convert(X(500)), Rounding.Forward, _values.XMax);
            Assert.Equal(20, tail.Length);
            Assert.Equal(X(20), tail[0].X);
        }
    }
}
