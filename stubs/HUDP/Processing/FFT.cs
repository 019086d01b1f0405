// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.ComponentModel;
using System.Linq;

namespace HUDP.Processing.FFT
{
    public enum WindowFunctions
    {
        [Description("Без окна")] None,
        [Description("Ханна")] Hann,
        [Description("Хэмминга")] Hamming,
        [Description("Блэкмана")] Blackman,
        [Description("Бартлетта")] Bartlett
    }

    public enum SpectrumScales
    {
        [Description("Линейная")] Linear,
        [Description("Логарифмическая (дБ)")] Logarithmic
    }

    public static class SpectrumScalesExtensions
    {
        /// <summary>
        /// Lowest value a spectrum on the scale is shown with: amplitude 0, or -20 dB.
        /// </summary>
        public static double Min(this SpectrumScales scale) => scale == SpectrumScales.Linear ? 0 : -20;

        /// <summary>
        /// Highest value shown: a full 12-bit amplitude, or 80 dB.
        /// </summary>
        public static double Max(this SpectrumScales scale) => scale == SpectrumScales.Linear ? 4096 : 80;
    }

    public static class FFTHelper
    {
        /// <summary>
        /// One amplitude spectrum per frame (bins 0..N/2 of the frame zero-padded to a power of
        /// two N): windowed, amplitude 2|X|/N, divided by divider, on the scale (20 lg for
        /// Logarithmic).
        /// </summary>
        public static double[][] Calculate(double[][] frames, WindowFunctions window, double divider, SpectrumScales scale)
        {
            return frames.Select(frame => Calculate(frame, window, divider, scale)).ToArray();
        }

        private static double[] Calculate(double[] frame, WindowFunctions window, double divider, SpectrumScales scale)
        {
            var samples = GetWindow(window)?.Apply(frame) ?? (double[])frame.Clone();
            var length = 1;
            while (length < samples.Length)
                length <<= 1;
            Array.Resize(ref samples, length);
            return FftSharp.FFT.ForwardReal(samples).Select(c =>
            {
                var amplitude = c.Magnitude * 2 / frame.Length / divider;
                return scale == SpectrumScales.Logarithmic ? 20 * Math.Log10(Math.Max(amplitude, 1e-9)) : amplitude;
            }).ToArray();
        }

        private static FftSharp.IWindow GetWindow(WindowFunctions window)
        {
            switch (window)
            {
                case WindowFunctions.Hann:
                    return new FftSharp.Windows.Hanning();
                case WindowFunctions.Hamming:
                    return new FftSharp.Windows.Hamming();
                case WindowFunctions.Blackman:
                    return new FftSharp.Windows.Blackman();
                case WindowFunctions.Bartlett:
                    return new FftSharp.Windows.Bartlett();
                default:
                    return null;
            }
        }
    }
}
