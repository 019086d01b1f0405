/*
 * Checks that ToFriendlyString scales current, frequency, voltage and information to a prefixed
 * Russian unit symbol and throws for other quantities or out-of-range values. It also checks that
 * GetFriendlyInfo formats device types, UTC times and quantities, and returns an int unchanged.
 */
using System;
using System.Globalization;
using HUDP.Common.Packets;
using HUDPClient.Extensions;
using HUDPClient.ViewModels.IO;
using UnitsNet;
using Xunit;

namespace HUDPClient.Tests
{
    public class FriendlyInfoTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the invariant culture is set before every
        /// case and the expected strings can use "." as the decimal separator.
        /// </summary>
        public FriendlyInfoTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Theory]
        [InlineData(0.02, "20 мА")]
        [InlineData(1500.0, "1.5 КА")]
        [InlineData(0.0000025, "2.5 мкА")]
        [InlineData(-0.5, "-500 мА")]
        [InlineData(0.0, "0 А")]
        public void CurrentIsScaledToItsPrefix(double amperes, string expected)
        {
            // For example, 1500 A becomes 1.5 with the kilo prefix and 0.0000025 A becomes 2.5
            // with micro, while zero stays in plain amperes.
            Assert.Equal(expected, ElectricCurrent.FromAmperes(amperes).ToFriendlyString());
        }

        [Fact]
        public void EachUnitFamilyHasItsName()
        {
            Assert.Equal("1.5 КГц", Frequency.FromHertz(1500).ToFriendlyString());
            Assert.Equal("3.3 В", ElectricPotential.FromVolts(3.3).ToFriendlyString());
            // Information goes by 1024 and is counted in bytes.
            Assert.Equal("2 КБ", Information.FromBytes(2048).ToFriendlyString());
            Assert.Equal("1 МБ", Information.FromKibibytes(1024).ToFriendlyString());
        }

        [Fact]
        public void UnsupportedQuantityOrPrefixThrows()
        {
            Assert.Throws<NotImplementedException>(() => Length.FromMeters(1).ToFriendlyString());
            Assert.Throws<NotImplementedException>(() => Frequency.FromHertz(1e13).ToFriendlyString());
        }

        [Fact]
        public void FriendlyInfoDependsOnTheValueKind()
        {
            Assert.Equal(DeviceTypes.BPR_2T.GetFullName(), FriendlyInfoHelper.GetFriendlyInfo(DeviceTypes.BPR_2T));
            var time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.Equal(time.ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss"), FriendlyInfoHelper.GetFriendlyInfo(time));
            Assert.Equal("20 мА", FriendlyInfoHelper.GetFriendlyInfo(ElectricCurrent.FromMilliamperes(20)));
            // The int comes back as the same value, not as text, so the expected value is 42 and
            // not "42".
            Assert.Equal(42, FriendlyInfoHelper.GetFriendlyInfo(42));
        }
    }
}
