/*
 * Feeds samples to the chart data sources and checks the points left on the LineSeries after
 * PrepareToRender. DataSource takes device blocks, draws each group of samples as its extremes,
 * inserts a NaN break where a block index is skipped and shifts X so the newest point sits at 0.
 * The fixed-step sources keep a bounded queue of values one step apart, right-aligned in their
 * window, with optional markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HUDPClient.Helpers.Charts;
using HUDPClient.ViewModels.Plots;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace HUDPClient.Tests
{
    public class PlotSourceTests
    {
        private readonly PlotModel _plot = new PlotModel();
        private readonly LineSeries _line = new LineSeries();

        private static (double, double)[] Xy(IEnumerable<DataPoint> points) => points.Select(p => (p.X, p.Y)).ToArray();

        /// <summary>
        /// The fixed-step tests read the series through ItemsSource, and the cast throws unless it
        /// holds DataPoint values.
        /// </summary>
        private (double, double)[] Drawn() => Xy((IEnumerable<DataPoint>)_line.ItemsSource);

        [Fact]
        public void ClientChartDrawsGroupsAsMinAndMaxAndBreaksAtAnIndexGap()
        {
            var first = TestData.Block(5, 1, 1, 3, 2, 0);
            // Uses a group width of 2 and a window of 7 X units, starting from the first block's
            // index and value step.
            var source = new DataSource(first.Index, first.ValueStep, 2, 7, _plot, _line);

            source.HandlePacket(first);
            // Block 6 was lost; it held 2 samples as block 7 does, so x moves on 2 steps past the
            // NaN at x 4.
            source.HandlePacket(TestData.Block(7, 1, 4, 6));
            source.PrepareToRender();

            // Drawn before the shift: (0,1) (2,3) (2,0) (4,2) (4,NaN) (6,4) (8,6); the newest goes
            // to 0 and what lies more than 7 before it is dropped.
            Assert.Equal(new[] { (-6.0, 3.0), (-6, 0), (-4, 2), (-4, double.NaN), (-2, 4), (0, 6) }, Xy(_line.Points));
        }

        [Fact]
        public void GapFlushesThePartialGroupAtItsWidthAndAnIndexWrapIsNoGap()
        {
            // Starting at 65535 makes the next block's index wrap to 0, and the expected points
            // show no break there.
            var source = new DataSource(65535, 1, 3, 100, _plot, _line);

            source.HandlePacket(TestData.Block(65535, 1, 5, 1, 3, 7));
            source.HandlePacket(TestData.Block(0, 1, 2, 9, 4));
            // Block 1 was lost: the lone 4 is drawn as it is, then the break.
            source.HandlePacket(TestData.Block(2, 1, 6));
            source.PrepareToRender();

            Assert.Equal(new[] { (-7.0, 1.0), (-4, 5), (-4, 2), (-1, 9), (-1, 4), (0, double.NaN) }, Xy(_line.Points));
        }

        [Fact]
        public void FilteredSignalKeepsTheNewestValuesAtTheRightWithMarkersOnlyWhereAsked()
        {
            var markers = new ScatterSeries();
            // A step of 0.5 in a window from -2.5 to 0 gives a capacity of 2.5 / 0.5 = 5 values.
            // The constructor adds the marker series to the plot itself.
            var source = new FixedStepPointDataSourceWithMarker("band", _plot, _line, 0.5, -2.5, 0, markers);
            Assert.Contains(markers, _plot.Series);

            source.Add(1, false);
            source.Add(2, true);
            // With no marker flag this value gets no marker, the same as passing false.
            source.Add(3);
            source.PrepareToRender();

            // Only three of the five slots are filled, so the newest value sits at -0.5, one step
            // inside the right edge, and each older value lies one step further left.
            Assert.Equal(new[] { (-1.5, 1.0), (-1, 2), (-0.5, 3) }, Drawn());
            Assert.Equal(new[] { (-1.0, 2.0) }, markers.Points.Select(p => (p.X, p.Y)));

            // Past the capacity of 5 the oldest values go, and their markers with them.
            source.Add(new double[] { 4, 5 });
            source.Add(6, true);
            source.Add(7, false);
            source.PrepareToRender();

            Assert.Equal(new[] { (-2.5, 3.0), (-2, 4), (-1.5, 5), (-1, 6), (-0.5, 7) }, Drawn());
            Assert.Equal(new[] { (-1.0, 6.0) }, markers.Points.Select(p => (p.X, p.Y)));

            source.Clear();
            source.PrepareToRender();
            Assert.Empty(Drawn());
            Assert.Empty(markers.Points);
        }

        [Fact]
        public void CapacityIsTheWholeStepsInTheWindowAndMustNotBeZero()
        {
            // The window holds 10 / 3 = 3.33 steps, so the capacity is 3 whole steps: of five
            // values only 3, 4 and 5 remain, and a full queue starts at the window's minimum, 0.
            var source = new FixedStepPointDataSource("dist", _plot, _line, 3, 0, 10);
            source.Add(new double[] { 1, 2, 3, 4, 5 });
            source.PrepareToRender();

            Assert.Equal(new[] { (0.0, 3.0), (3, 4), (6, 5) }, Drawn());
            // A window of 0.5 with a step of 1 holds no whole step, giving a capacity of 0, which
            // the constructor rejects.
            Assert.Throws<ArgumentException>(() => new FixedStepPointDataSource("dist", _plot, new LineSeries(), 1, 0, 0.5));
        }
    }
}
