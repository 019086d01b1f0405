using System;
using System.Collections.Generic;
using System.Linq;
using HUDPClient.ViewModels.Clients.Devices.Dps9A;
using Xunit;

namespace HUDPClient.Tests
{
    public class SpectrumTests
    {
        private const double SampleRate = 128;

        /// <summary>
        /// As the DPS-9A signal view feeds it: frequencies up to half the sample rate, X over the
        /// samples' span. 64-sample frames every 16 samples: columns 2 Hz apart.
        /// </summary>
        private static SpecProviderViewModel Provider() => new SpecProviderViewModel
        {
            FFTSize = 64, FFTStep = 16, MinY = 0, MaxY = SampleRate / 2, MinX = 0, MaxX = 159
        };

        /// <summary>
        /// 160 samples: a constant 20, a sine of amplitude 100 at 16 Hz (column 8) and a
        /// half-rate wave of amplitude 10 (the last column).
        /// </summary>
        private static List<double> Signal() => Enumerable.Range(0, 160)
            .Select(k => 20 + 100 * Math.Sin(2 * Math.PI * 16 * k / SampleRate) + (k % 2 == 0 ? 10 : -10)).ToList();

        [Fact]
        public void SignalSpectrumHasAFramePerStepPeakingAtTheSineFrequency()
        {
            var provider = Provider();

            var data = provider.Handle(Signal());

            Assert.Same(provider.Data, data);
            Assert.Equal(7, data.GetLength(0));
            Assert.Equal(33, data.GetLength(1));
            for (var row = 0; row < 7; row++)
            {
                var spectrum = Enumerable.Range(1, 31).Select(c => data[row, c]).ToList();
                Assert.Equal(8, spectrum.IndexOf(spectrum.Max()) + 1);
                Assert.Equal(100, data[row, 8], 6);
            }
        }

        [Fact]
        public void AutoOffsetIsMinusTheMeanWithNaNCountedAsZero()
        {
            var provider = new SpecProviderViewModel { FFTSize = 4, FFTStep = 4, IsAutoOffset = true };

            provider.Handle(new List<double> { double.NaN, 2, 4, 6 });
            Assert.Equal(-3, provider.Offset);

            // A constant less its mean leaves no spectrum at all.
            var data = provider.Handle(Enumerable.Repeat(5.0, 8).ToList());
            Assert.Equal(-5, provider.Offset);
            Assert.Equal(2, data.GetLength(0));
            Assert.All(data.Cast<double>(), v => Assert.Equal(0, v, 9));

            // No samples at all: no spectrum, and the offset stays.
            Assert.Null(provider.Handle(new List<double>()));
            Assert.Equal(-5, provider.Offset);
        }

        [Fact]
        public void TooFewSamplesGiveNoSpectrumAndKeepTheLastOne()
        {
            var provider = Provider();
            var last = provider.Handle(Signal());

            Assert.Null(provider.Handle(Signal().Take(63).ToList()));
            Assert.Same(last, provider.Data);
        }

        [Theory]
        [InlineData(15.2, 8)]
        [InlineData(16.8, 8)]
        [InlineData(-5, 0)]
        [InlineData(500, 32)]
        public void SliceSnapsToTheNearestColumnWithinTheSpectrum(double hertz, int column)
        {
            var provider = Provider();
            var data = provider.Handle(Signal());

            var slice = provider.GetHSpecSlice(hertz);

            Assert.Equal(Enumerable.Range(0, 7).Select(row => data[row, column]), slice.Select(p => p.Y));
            Assert.Equal(0, slice[0].X);
            Assert.Equal(159, slice[6].X, 9);
        }
    }
}
